namespace Obdenix.Designer.Controls;

using System;
using System.Windows;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

/// <summary>
/// Represents a designer item for a line.
/// </summary>
internal class LineItem : DesignerControl<System.Windows.Shapes.Line, LineInfo>
{
    static LineItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(LineItem), new FrameworkPropertyMetadata(typeof(LineItem)));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LineItem"/> class.
    /// </summary>
    public LineItem()
        : this(new LineInfo())
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LineItem"/> class.
    /// </summary>
    public LineItem(LineInfo model)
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

        // A size of zero or less keeps the current thickness, both here and when LineSize changes.
        if (this.Model.LineSize > 0)
        {
            this.BaseControl.StrokeThickness = this.Model.LineSize;
        }

        if (this.Model.LineBrush != null)
        {
            this.BaseControl.Stroke = ColorHelper.GetSolidColorOrGradientFromAString(this.Model.LineBrush);
        }
        // Runs after the stroke is set and again whenever Width or Height changes, so the line
        // always spans the item.
        this.AdjustLine();
    }

    /// <summary>
    /// Updates the visual appearance for the model changes.
    /// </summary>
    /// <param name="propertyName"></param>
    protected override void UpdateVisualOnModelChanged(string propertyName)
    {
        base.UpdateVisualOnModelChanged(propertyName);

        if (propertyName == "LineSize" && this.Model.LineSize > 0)
        {
            this.BaseControl.StrokeThickness = this.Model.LineSize;
        }
        else if (propertyName == "LineBrush" && this.Model.LineBrush != null)
        {
            this.BaseControl.Stroke = ColorHelper.GetSolidColorOrGradientFromAString(this.Model.LineBrush);
        }
        else if(propertyName == "Width" || propertyName == "Height")
        {
            this.AdjustLine();
        }
    }

    /// <summary>
    /// Needed for database-update
    /// </summary>
    /// <returns></returns>
    public static ControlInfo CreateModel()
    {
        return new LineInfo();
    }

    /// <summary>
    /// Updates the end coordinates of the line depending on the direction (vertical or horizontal) if a line gets resized.
    /// </summary>
    private void AdjustLine()
    {
        double x;
        // A taller than wide box gives a vertical line centred on the rounded half width; any
        // other box, including a square, gives a horizontal one. For example, width 10 and height
        // 100 gives a line from (5, 0) to (5, 100).
        if (this.Width < this.Height)
        {
            x = Math.Round(this.Width / 2);
            this.BaseControl.X1 = x;
            this.BaseControl.Y1 = 0;
            this.BaseControl.X2 = x;
            this.BaseControl.Y2 = this.Height;
        }
        else
        {
            var y = Math.Round(this.Height / 2);
            this.BaseControl.X1 = 0;
            this.BaseControl.Y1 = y;
            this.BaseControl.X2 = this.Width;
            this.BaseControl.Y2 = y;
        }
    }
}
