namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Where a button's icon stands against its text.
    /// </summary>
    public enum ButtonInfoIconPositions
    {
        Left,
        Top,
        Right,
        Bottom,
        Center,
        TextLeft,
        TextRight
    }

    /// <summary>
    /// The direction a list view lays out its items in.
    /// </summary>
    public enum ListViewInfoOrientations
    {
        Vertical,
        Horizontal
    }

    /// <summary>
    /// A label's vertical alignment, in the order of WPF's <see cref="System.Windows.VerticalAlignment"/>.
    /// </summary>
    public enum LocalizedVerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    /// <summary>
    /// A label's horizontal alignment, in the order of WPF's <see cref="System.Windows.HorizontalAlignment"/>.
    /// </summary>
    public enum LocalizedHorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }

    /// <summary>
    /// The groups the dataflow step menu sorts its steps into.
    /// </summary>
    public enum QueryListStepCategories
    {
        FilterAndSort,
        EditColumnsAndTables,
        ManipulateColumnData,
        Calculations,
        UniteTables,
        ParseTable
    }

    /// <summary>
    /// The kinds of file a HUB files list offers; "all" takes every file.
    /// </summary>
    public enum DocumentType
    {
        all,
        Any,
        Audio,
        Photo,
        Video,
        Text,
        Document
    }

    /// <summary>
    /// A control's font style.
    /// </summary>
    public enum ControlInfoFontStyles
    {
        Normal,
        Italic
    }

    /// <summary>
    /// A control's font weight.
    /// </summary>
    public enum ControlInfoFontWeights
    {
        Normal,
        Light,
        Medium,
        Bold,
        Black
    }
    /// <summary>
    /// How a screen's background image is stretched, in the order of WPF's <see cref="System.Windows.Media.Stretch"/>.
    /// </summary>
    public enum BackgroundImageStretches
    {
        None,
        Fill,
        Uniform,
        UniformToFill
    }

    /// <summary>
    /// Which rows a take-rows step keeps: the first or last n, a range, or a single row.
    /// </summary>
    public enum DataflowRangeDirection
    {
        Top,
        Last,
        Range,
        Get
    }
}
