/*
 * Declares timeline enums for type, label alignment and label orientation, each with no explicit
 * values, so each is numbered from 0 in declaration order.
 */
namespace Obdenix.Designer.DataModels
{
    public enum TimelineType
    {
        Timestamp,
        Duration
    }

    public enum TimelineLabelAlignment
    {
        Left,
        Center,
        Right
    }

    public enum TimelineLabelOrientation
    {
        Horizontal,
        Vertical,
        VerticalCenter,
        Rotated
    }
}
