/*
 * Declares script-side mock enums for aggregates, control types, easing, font stretch and style,
 * alignment, orientation, pointer devices, text layout, visibility and web modes, plus a
 * FontWeightMock struct holding a numeric weight.
 */
namespace Obdenix.Designer.Scripting.Mocks
{
    internal enum AggregateTypesMock
    {
        Min,
        Max,
        Sum
    }

    internal enum ControlTypesMock
    {
        Image,
        TextBlock,
        Rectangle
    }

    internal enum EasingModeMock
    {
        EaseOut,
        EaseIn,
        EaseInOut
    }

    internal enum FontStretchMock
    {
        Undefined,
        UltraCondensed,
        ExtraCondensed,
        Condensed,
        SemiCondensed,
        Normal,
        SemiExpanded,
        Expanded,
        ExtraExpanded,
        UltraExpanded
    }

    /// <summary>
    /// Italic is 2 and no member is 1, so casting 1 gives a value with no name.
    /// </summary>
    internal enum FontStyleMock
    {
        Normal = 0,
        Italic = 2
    }

    /// <summary>
    /// Weight is the only field, so a default instance has weight 0.
    /// </summary>
    internal struct FontWeightMock
    {
        #region Fields

        public ushort Weight;

        #endregion
    }

    internal enum HorizontalAlignmentMock
    {
        Left,
        Center,
        Right,
        Stretch
    }

    internal enum OrientationMock
    {
        Vertical,
        Horizontal
    }

    public enum PointerDeviceTypeMock
    {
        Touch,
        Pen,
        Mouse
    }

    /// <summary>
    /// Center is declared first, so it is 0 and the default.
    /// </summary>
    internal enum TextAlignmentMock
    {
        Center,
        Left,
        Right,
        Justify,
        DetectFromContent
    }

    internal enum TextTickerDirectionMock
    {
        Left,
        Right
    }

    internal enum TextTrimmingMock
    {
        None,
        CharacterEllipsis,
        WordEllipsis,
        Clip
    }

    /// <summary>
    /// NoWrap starts at 1, so Wrap is 2 and WrapWholeWords is 3; default(TextWrappingMock) is 0 and
    /// matches no member.
    /// </summary>
    internal enum TextWrappingMock
    {
        NoWrap = 1,
        Wrap,
        WrapWholeWords
    }

    internal enum VerticalAlignmentMock
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    internal enum VisibilityMock
    {
        Visible,
        Collapsed
    }

    /// <summary>
    /// Phone is 0 and Desktop is 1, the same numbers as in WebModes.
    /// </summary>
    internal enum WebModesMock
    {
        Phone,
        Desktop
    }
}
