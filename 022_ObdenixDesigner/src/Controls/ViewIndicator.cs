/*
 * A templated control whose default style is looked up under its own type. It takes the template
 * part named "Indicator" as an Ellipse, or null if that part is absent or of another type.
 */
using Obdenix.Controls;
using System.Windows;
using System.Windows.Shapes;

namespace Obdenix.Designer.Controls;

internal class ViewIndicator : TemplateControl
{
    static ViewIndicator()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ViewIndicator), new FrameworkPropertyMetadata(typeof(ViewIndicator)));
    }

    protected Ellipse Indicator { get; set; }

    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();

        Indicator = GetTemplateChild("Indicator") as Ellipse;
    }

    protected override void UpdateVisual()
    {
        base.UpdateVisual();
    }
}
