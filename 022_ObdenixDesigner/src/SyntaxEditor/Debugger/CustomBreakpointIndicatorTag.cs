/*
 * Draws a breakpoint in the indicator margin as a filled circle with a thin dark outline, in place
 * of the base tag's glyph, and sizes and centers the circle within the glyph bounds.
 */
namespace Obdenix.Designer.SyntaxEditor.Debugger;

using ActiproSoftware.Text.Tagging.Implementation;
using System.Windows;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Windows.Controls.Rendering;
using System;
using System.ComponentModel;
using System.Windows.Media;

public class CustomBreakpointIndicatorTag : BreakpointIndicatorTag
{
    public override void DrawGlyph(ActiproSoftware.Windows.Controls.SyntaxEditor.Implementation.TextViewDrawContext context,
        ActiproSoftware.Windows.Controls.SyntaxEditor.ITextViewLine viewLine, TagSnapshotRange<ActiproSoftware.Text.Tagging.IIndicatorTag> tagRange, Rect bounds)
    {
        SolidColorBrush backgroundBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#5394BF");

        // The value becomes the circle's width and height: the smaller bound minus 2, rounded,
        // then clamped to 8–13. For example, 16×20 bounds give 14, which is clamped to 13, so x is
        // offset by (16−13)/2 = 1.5.
        double radius = Math.Max(8.0, Math.Min(13.0, Math.Round(Math.Min(bounds.Width, bounds.Height) - 2)));
        double x = bounds.X + ((bounds.Width - radius) / 2);
        double y = bounds.Y + ((bounds.Height - radius) / 2);

        context.FillEllipse(new Rect(x, y, radius, radius), (Brush)backgroundBrush);
        context.DrawEllipse(new Rect(x, y, radius, radius), Color.FromArgb(255, 0, 64, 0), LineKind.Solid, 1);
    }
}
