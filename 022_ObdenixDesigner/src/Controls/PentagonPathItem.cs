namespace Obdenix.Designer.Controls;

using System.Windows;
using Obdenix.Designer.DataModels;

/// <summary>
/// Represents a designer item for a pentagon path.
/// </summary>
internal class PentagonPathItem : PathItem<PentagonPathInfo>
{
    /// <summary>
    /// Links this type to its own default style key, so its template is looked up by
    /// PentagonPathItem.
    /// </summary>
    static PentagonPathItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(PentagonPathItem), new FrameworkPropertyMetadata(typeof(PentagonPathItem)));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PentagonPathItem"/> class.
    /// </summary>
    public PentagonPathItem()
        : this(new PentagonPathInfo())
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PentagonPathItem"/> class.
    /// </summary>
    public PentagonPathItem(PentagonPathInfo model)
        : base(model)
    {
    }

    /// <summary>
    /// After inserting into database
    /// </summary>
    /// <returns></returns>
    public static ControlInfo CreateModel()
    {
        // Returns an empty pentagon model, as the other items' CreateModel methods do.
        return new PentagonPathInfo();
    }
}
