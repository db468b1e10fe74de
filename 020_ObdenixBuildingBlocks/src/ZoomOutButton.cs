/*
 * Draws a 30 by 30 minus icon: a circle of radius 15 around (15, 15) with one horizontal bar from
 * 8 to 22.
 */
using System.Windows;
using System.Windows.Media;

namespace Obdenix.BuildingBlocks;

public class ZoomOutButton : PathIconButton
{
	protected override void OnRender(DrawingContext drawingContext)
	{
		Pen pen = new Pen(GetBrush(), 2.0);
		if (pen.CanFreeze)
		{
			pen.Freeze();
		}
		drawingContext.DrawEllipse(Brushes.Transparent, pen, new Point(15.0, 15.0), 15.0, 15.0);
		drawingContext.DrawLine(pen, new Point(8.0, 15.0), new Point(22.0, 15.0));
	}
}
