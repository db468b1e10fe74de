namespace Obdenix.Designer.Controls;

using System.Windows;
using Obdenix.Designer.DataModels;

/// <summary>
/// Represents a designer item for a cloud path or "cloud speech bubble hybrid". 
/// </summary>
internal class CloudPathItem : PathItem<CloudPathInfo>
{
    /// <summary>
    /// Links this type to its own default style key, so its template and path data are looked up by
    /// CloudPathItem.
    /// </summary>
    static CloudPathItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(CloudPathItem), new FrameworkPropertyMetadata(typeof(CloudPathItem)));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CloudPathItem"/> class.
    /// </summary>
    public CloudPathItem()
        : this(new CloudPathInfo())
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CloudPathItem"/> class.
    /// </summary>
    public CloudPathItem(CloudPathInfo model)
        : base(model)
    {
    }

    /// <summary>
    /// After inserting into database
    /// </summary>
    /// <returns></returns>
    public static ControlInfo CreateModel()
    {
        // Returns an empty cloud model, as the other items' CreateModel methods do.
        return new CloudPathInfo();
    }
}
