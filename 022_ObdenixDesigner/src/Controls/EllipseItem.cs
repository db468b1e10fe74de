namespace Obdenix.Designer.Controls;

using System.Windows;
using System.Windows.Media;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

/// <summary>
/// Represents a designer item for an ellipse. 
/// </summary>
internal class EllipseItem : DesignerControl<System.Windows.Shapes.Ellipse, EllipseInfo>, IResizeAction
{
    static EllipseItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(EllipseItem), new FrameworkPropertyMetadata(typeof(EllipseItem)));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EllipseItem"/> class.
    /// </summary>
    public EllipseItem()
        : this(new EllipseInfo())
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EllipseItem"/> class.
    /// </summary>
    public EllipseItem(EllipseInfo model)
        : base(model)
    {
    }

    /// <summary>
    /// Called during the initialization of the Template.
    /// </summary>
    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();
    }

    /// <summary>
    /// Updates the visual appearance for this instance.
    /// </summary>
    protected override void UpdateVisual()
    {
        base.UpdateVisual();

        if (this.Model.Fill != null)
        {
            this.BaseControl.Fill = ColorHelper.GetSolidColorOrGradientFromAString(this.Model.Fill);
        }

        // A size of zero or less keeps the stroke thickness already set, but a change to zero in
        // UpdateVisualOnModelChanged does apply it, since that check is >= 0.
        if (this.Model.BorderSize > 0)
        {
            this.BaseControl.StrokeThickness = this.Model.BorderSize;
        }

        if (!string.IsNullOrEmpty(this.Model.BorderBrush))
        {
            // The border color string must be in a form ColorConverter can read; any other string
            // throws.
            this.BaseControl.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.Model.BorderBrush));
        }
    }

    /// <summary>
    /// Updates the visual appearance for the model changes.
    /// </summary>
    /// <param name="propertyName"></param>
    protected override void UpdateVisualOnModelChanged(string propertyName)
    {
        base.UpdateVisualOnModelChanged(propertyName);

        if (propertyName == "Fill" && this.Model.Fill != null)
        {
            this.BaseControl.Fill = ColorHelper.GetSolidColorOrGradientFromAString(this.Model.Fill);
        }
        else if (propertyName == "BorderSize" && this.Model.BorderSize >= 0)
        {
            this.BaseControl.StrokeThickness = this.Model.BorderSize;
        }
        else if (propertyName == "BorderBrush" && !string.IsNullOrEmpty(this.Model.BorderBrush))
        {
            this.BaseControl.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.Model.BorderBrush));
        }
    }

    public virtual void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb)
    {
        // Double-clicking a corner makes the ellipse a circle using the smaller rendered side: for
        // example 120 by 80 becomes 80 by 80.
        if (thumb == ResizeThumbs.TopLeft || thumb == ResizeThumbs.TopRight || thumb == ResizeThumbs.BottomLeft || thumb == ResizeThumbs.BottomRight)
        {
            var value = this.BaseControl.ActualWidth;
            if (this.BaseControl.ActualHeight < value)
            {
                value = this.BaseControl.ActualHeight;
            }

            this.Model.Width = value;
            this.Model.Height = value;
            this.UpdateBounds();
        }
    }

    /// <summary>
    /// Needed for database-update
    /// </summary>
    /// <returns></returns>
    public static ControlInfo CreateModel()
    {
        return new EllipseInfo();
    }
}
