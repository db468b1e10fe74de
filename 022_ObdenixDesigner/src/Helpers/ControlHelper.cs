/*
 * Computes rectangles for designer controls: one per control, taken from its margin offset and
 * actual size or from bounds relative to an element, and a single bounding box enclosing a set of
 * them.
 */
using System.Windows;
using Obdenix.Designer.Controls;
using System.Linq;
using System;

namespace Obdenix.Designer.Helpers;

internal static class ControlHelper
{
    public static string[] ReservedControlNames = new[] { "NamedControlCount", "Background", "Exists", "Animate", "CreateControl", "AddControl", "Remove" };

    public static Rect[] GetControlRects(DesignerControl[] controls)
    {
        if(controls == null)
        {
            return null;
        }

        // Position comes from the margin's top-left corner and size from ActualWidth and
        // ActualHeight.
        return controls.ForEach(c => new Rect(new Point(c.Margin.Left, c.Margin.Top), new Size(c.ActualWidth, c.ActualHeight))).ToArray();
    }

    public static Rect[] GetControlRects(DesignerControl[] controls, UIElement relativeTo)
    {
        if(controls == null)
        {
            return null;
        }

        return controls.ForEach(c => c.GetBoundsRelativeTo(relativeTo.GetOrThrowIfNull(nameof(relativeTo)))).ToArray();
    }

    public static Rect GetControlsRect(DesignerControl[] controls)
    {
        return ControlHelper.GetControlsRect(ControlHelper.GetControlRects(controls));
    }

    public static Rect GetControlsRect(DesignerControl[] controls, UIElement relativeTo)
    {
        return ControlHelper.GetControlsRect(ControlHelper.GetControlRects(controls, relativeTo));
    }

    /// <summary>
    /// Builds the bounding box from the smallest X and Y and the furthest right and bottom edges.
    /// For example, (10,10,20,20) and (40,5,10,10) give X 10, Y 5, width max(20,40)=40, height
    /// max(25,10)=25. An empty array throws from Min.
    /// </summary>
    public static Rect GetControlsRect(Rect[] controlRects)
    {
        Rect bounds = new Rect(Double.MaxValue, Double.MaxValue, 0, 0);
        bounds.X = controlRects.Min(r => r.X);
        bounds.Y = controlRects.Min(r => r.Y);
        bounds.Width = controlRects.Max(r => (r.X - bounds.X) + r.Width);
        bounds.Height = controlRects.Max(r => (r.Y - bounds.Y) + r.Height);

        return bounds;
    }
}
