namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// How a horizontal stack panel aligns its row.
    /// </summary>
    public enum HorizontalFlow
    {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// The side a draggable list view shows its drag handle on.
    /// </summary>
    public enum PbDraggableListViewDragIconPosition
    {
        Left,
        Right
    }

    /// <summary>
    /// The side a text block shows its icon on.
    /// </summary>
    public enum TextBlockWithIconPosition
    {
        Left,
        Right
    }

    /// <summary>
    /// The editor a code text box shows.
    /// </summary>
    public enum CodeTextBoxTypes
    {
        TextBox,
        PasswordBox,
        CheckBox
    }

    /// <summary>
    /// Whether a flow control edits a UI flow or a data flow.
    /// </summary>
    public enum FlowUserControlTypes
    {
        UI,
        Data
    }

    /// <summary>
    /// A direction of the arrow keys.
    /// </summary>
    public enum Directions
    {
        Left,
        Up,
        Right,
        Down
    }
    /// <summary>
    /// The handle of a resize chrome (a compass point), or none.
    /// </summary>
    public enum Direction
    {
        None,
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
    /// How a selected control is marked: the main (primary) selection or one of several.
    /// </summary>
    public enum SelectionTypes
    {
        Main,
        Primary,
        Secondary
    }

    /// <summary>
    /// Which formats a format selection box offers.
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
    /// How a string constraint is given: a list of allowed values or a regular expression.
    /// </summary>
    public enum StringConstraintType
    {
        Values,
        Regex
    }
    /// <summary>
    /// What a guide-list entry does when clicked: open a link, connect a device or update it.
    /// </summary>
    public enum Category
    {
        Connect,
        Uri,
        Update
    }
}
