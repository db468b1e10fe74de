/*
 * Defines nine gauge header alignments, 0 to 8, with Left as the default 0; each label uses a
 * shared _General_ localization key.
 */
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    public enum SfGaugeHeaderAlignment
    {
        [LocalizedDescription("_General_Left")]
        Left = 0,
        [LocalizedDescription("_General_Right")]
        Right = 1,
        [LocalizedDescription("_General_Center")]
        Center = 2,
        [LocalizedDescription("_General_Top")]
        Top = 3,
        [LocalizedDescription("_General_Bottom")]
        Bottom = 4,
        [LocalizedDescription("_General_TopLeft")]
        TopLeft = 5,
        [LocalizedDescription("_General_TopRight")]
        TopRight = 6,
        [LocalizedDescription("_General_BottomLeft")]
        BottomLeft = 7,
        [LocalizedDescription("_General_BottomRight")]
        BottomRight = 8
    }
}
