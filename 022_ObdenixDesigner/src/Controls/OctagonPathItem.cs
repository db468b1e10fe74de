namespace Obdenix.Designer.Controls;

using System.Windows;
using Obdenix.Designer.DataModels;

/// <summary>
/// Designer item for an octagon path; its shape, fill and stroke come from PathItem.
/// </summary>
internal class OctagonPathItem : PathItem<OctagonPathInfo>
{
    static OctagonPathItem()
    {
        // Links this type to its own default style key, so its template is looked up by
        // OctagonPathItem.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(OctagonPathItem), new FrameworkPropertyMetadata(typeof(OctagonPathItem)));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OctagonPathItem"/> class.
    /// </summary>
    public OctagonPathItem()
        : this(new OctagonPathInfo())
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OctagonPathItem"/> class.
    /// </summary>
    public OctagonPathItem(OctagonPathInfo model)
        : base(model)
    {
    }

    /// <summary>
    /// Needed for database-update
    /// </summary>
    /// <returns></returns>
    public static ControlInfo CreateModel()
    {
        return new OctagonPathInfo();
    }
}
