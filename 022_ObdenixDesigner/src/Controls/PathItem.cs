namespace Obdenix.Designer.Controls;

using System.Windows;
using System.Windows.Media;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

/// <summary>
/// Generic base class for all designer items for paths. 
/// For example this class will be the base for triangle, arrow, speech bubble or flash.
/// </summary>
/// <typeparam name="TModel">Model type of inherting class.</typeparam>
internal abstract class PathItem<TModel>
    : DesignerControl<System.Windows.Shapes.Path, TModel>, IResizeAction
    where TModel : PathInfo
{
    /// <summary>
    /// Gets or sets if this PathItem is used as a default element to drop a resource at.
    /// </summary>
    public override bool UseDefaultActionOnDrag => false;

    /// <summary>
    /// Initializes a new instance of the <see cref="PathItem{TModel}"/> class.
    /// </summary>
    public PathItem(TModel model)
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

        // Model.Data has to be valid path markup; Geometry.Parse throws on anything else.
        this.BaseControl.Data = Geometry.Parse(this.Model.Data);

        // An empty string is skipped here, while the change handler below only skips null.
        if (!string.IsNullOrEmpty(this.Model.Fill))
        {
            this.BaseControl.Fill = ColorHelper.GetSolidColorOrGradientFromAString(this.Model.Fill);
        }

        if (this.Model.StrokeThickness > 0)
        {
            this.BaseControl.StrokeThickness = this.Model.StrokeThickness;
        }

        if (!string.IsNullOrEmpty(this.Model.Stroke))
        {
            this.BaseControl.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.Model.Stroke));
        }
    }

    /// <summary>
    /// Updates the visual appearance for the model changes.
    /// </summary>
    /// <param name="propertyName"></param>
    protected override void UpdateVisualOnModelChanged(string propertyName)
    {
        base.UpdateVisualOnModelChanged(propertyName);

        // The geometry is parsed again on every model change, whatever property changed.
        this.BaseControl.Data = Geometry.Parse(this.Model.Data);
        if (propertyName == "Fill" && this.Model.Fill != null)
        {
            this.BaseControl.Fill = ColorHelper.GetSolidColorOrGradientFromAString(this.Model.Fill);
        }
        else if (propertyName == "StrokeThickness" && this.Model.StrokeThickness >= 0)
        {
            this.BaseControl.StrokeThickness = this.Model.StrokeThickness;
        }
        else if (propertyName == "Stroke" && !string.IsNullOrEmpty(this.Model.Stroke))
        {
            this.BaseControl.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.Model.Stroke));
        }
    }
    public virtual void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb)
    {
        // A corner double-click makes the shape's box square using the smaller rendered side; side
        // thumbs change nothing.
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
}
