namespace Obdenix.Designer.Controls;

using System.Windows;
using Obdenix.Designer.DataModels;

/// <summary>
/// represends a designer item for a balloon path. 
/// </summary>
internal class BalloonPathItem : PathItem<BalloonPathInfo>
{
    /// <summary>
    /// Links this type to its own default style key, so its template is looked up by
    /// BalloonPathItem rather than the base type.
    /// </summary>
    static BalloonPathItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(BalloonPathItem), new FrameworkPropertyMetadata(typeof(BalloonPathItem)));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BalloonPathItem"/> class.
    /// </summary>
    public BalloonPathItem()
        : this(new BalloonPathInfo())
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BalloonPathItem"/> class.
    /// </summary>
    public BalloonPathItem(BalloonPathInfo model)
        : base(model)
    {
    }

    /// <summary>
    /// After inserting into database
    /// </summary>
    /// <returns></returns>
    public static ControlInfo CreateModel()
    {
        // Returns an empty balloon model, as the other items' CreateModel methods do.
        return new BalloonPathInfo();
    }
}
