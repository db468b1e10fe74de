using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Adorner that paints a single full-width line at the top or bottom edge of an item,
/// or frames the whole item as the drop target.
/// </summary>
internal sealed class TemplateExplorerDropAdorner : Adorner
{
  private readonly Pen _pen;
  private bool _atTop;
  private bool _frameWholeRow;

  public TemplateExplorerDropAdorner(UIElement adornedElement) : base(adornedElement)
  {
    // The marker never takes hit tests, so drag-over and drop events still reach the item
    // underneath.
    IsHitTestVisible = false;

    var brush = Application.Current?.TryFindResource("Designer.Brush.Primary") as Brush ?? Brushes.DodgerBlue;
    _pen = new Pen(brush, 2);
    // A frozen pen can be shared across renders without change tracking.
    _pen.Freeze();
  }

  /// <summary>
  /// Only stores the state and requests a repaint; the drawing happens in OnRender.
  /// </summary>
  public void Update(bool atTop, bool frameWholeRow)
  {
    _atTop = atTop;
    _frameWholeRow = frameWholeRow;
    InvalidateVisual();
  }

  protected override void OnRender(DrawingContext drawingContext)
  {
    double width = AdornedElement.RenderSize.Width;
    double height = AdornedElement.RenderSize.Height;

    // Frame the whole row so the container target is unmistakable, instead of
    // only emphasizing the top or bottom edge.
    if (_frameWholeRow)
    {
      // Inset by 1 so the 2-pixel stroke stays inside the item; Math.Max keeps the size from going
      // negative on an item narrower or shorter than 2 pixels.
      drawingContext.DrawRectangle(null, _pen, new Rect(1, 1, Math.Max(0, width - 2), Math.Max(0, height - 2)));
      return;
    }

    // The line is drawn 1 pixel in from the edge so half of the 2-pixel stroke is not clipped
    // outside the item.
    double y = _atTop ? 1 : height - 1;
    drawingContext.DrawLine(_pen, new Point(0, y), new Point(width, y));
  }
}
