/*
 * Draws a 30 by 30 plus icon: a circle of radius 15 around (15, 15) crossed by horizontal and
 * vertical bars from 8 to 22.
 */
using System.Windows;
using System.Windows.Media;

namespace Obdenix.BuildingBlocks;

public class ZoomInButton : PathIconButton
{
	protected override void OnRender(DrawingContext drawingContext)
	{
		Pen pen = new Pen(GetBrush(), 2.0);
		// Freezing the pen makes it immutable before drawing.
		if (pen.CanFreeze)
		{
			pen.Freeze();
		}
		drawingContext.DrawEllipse(Brushes.Transparent, pen, new Point(15.0, 15.0), 15.0, 15.0);
		drawingContext.DrawLine(pen, new Point(8.0, 15.0), new Point(22.0, 15.0));
		drawingContext.DrawLine(pen, new Point(15.0, 8.0), new Point(15.0, 22.0));
	}
}
