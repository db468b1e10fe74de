namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// The way a control is moved or resized from, as a compass direction.
    /// </summary>
    public enum Direction
    {
        None,
        Default,
        North,
        NorthEast,
        East,
        SouthEast,
        South,
        SouthWest,
        West,
        NorthWest
    }

    /// <summary>
    /// Which rows a dataflow's row-range step keeps: the first ones, the last ones, a range, or one.
    /// </summary>
    public enum DataflowRangeDirection
    {
        Top,
        Last,
        Range,
        Get
    }

    /// <summary>
    /// How a background image fills the screen or tile.
    /// </summary>
    public enum BackgroundImageStretches
    {
        None,
        Fill
    }

    /// <summary>
    /// The kinds of value a format selection offers formats for.
    /// </summary>
    public enum FormatSelectionTypes
    {
        All,
        Number,
        DateTime,
        TimeSpan,
        NumberAndTimeSpan,
        DateTimeAndTimeSpan
    }

    /// <summary>
    /// How far the user may edit a request header: not at all, only its value, or fully.
    /// </summary>
    public enum UserEditableHeader
    {
        None,
        Value,
        Full
    }

    /// <summary>
    /// The part a selected control plays in the selection; its resize handles are coloured by it.
    /// </summary>
    public enum SelectionTypes
    {
        Main,
        Primary,
        Secondary
    }

    /// <summary>
    /// How a string constraint limits a value: to a list of values, or by a regular expression.
    /// </summary>
    public enum StringConstraintType
    {
        Values,
        Regex
    }

    /// <summary>
    /// The aggregate functions a dataflow's group step offers; the names are those the runtime
    /// passes to Dynamic LINQ, and DistCount counts distinct values.
    /// </summary>
    public enum AggregateFunctions
    {
        Sum,
        Average,
        Min,
        Max,
        Count,
        DistCount
    }
}
