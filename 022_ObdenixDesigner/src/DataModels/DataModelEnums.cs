namespace Obdenix.Designer
{
    /// <summary>
    /// The value type of a list column; the runtime reads the same names.
    /// </summary>
    public enum ListElementColumnInfoDataType
    {
        String,
        Number,
        Boolean,
        Text
    }

    /// <summary>
    /// The order a list column is sorted in.
    /// </summary>
    public enum ListElementColumnInfoSortOrders
    {
        Ascending,
        Descending
    }

    /// <summary>
    /// The case a dataflow step turns a column's text into.
    /// </summary>
    public enum TextCaseTypes
    {
        Lowercase,
        Uppercase
    }

    /// <summary>
    /// The look of a linear gauge: the first one, or the new one.
    /// </summary>
    public enum LinearGaugeLayouts
    {
        New,
        Legacy
    }

    /// <summary>
    /// The direction a linear gauge's scale runs in.
    /// </summary>
    public enum LinearGaugeOrientation
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// How a live tile changes from one content to the next.
    /// </summary>
    public enum LiveTileInfoTransitionEffects
    {
        None,
        Auto,
        Fade,
        Move,
        MoveToLeft,
        MoveToRight,
        MoveToTop,
        MoveToBottom,
        Bounce,
        BounceToLeft,
        BounceToRight,
        BounceToTop,
        BounceToBottom
    }
}
