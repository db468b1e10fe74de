using Obdenix.Designer.Controls;
using System.Windows;
using System.Windows.Media;

namespace Obdenix.Designer.Helpers;

public static class ControlHelper
{
    /// <summary>
    /// Returns the position and size of the given designer controls.
    /// </summary>
    /// <param name="controls">The target controls.</param>
    /// <param name="relativeTo">The visual the positions and sizes should be relative to.</param>
    public static System.Windows.Rect[] GetControlRects(DesignerControl[] controls, System.Windows.Media.Visual relativeTo)
    {
        var rects = new System.Windows.Rect[controls.Length];

        for (int i = 0; i < controls.Length; i++)
        {
            DesignerControl control = controls[i];
            var topLeft = control.TransformToVisual(relativeTo).Transform(new System.Windows.Point(0.0, 0.0));
            rects[i] = new System.Windows.Rect(
                topLeft,
                new System.Windows.Size(control.ActualWidth, control.ActualHeight));
        }

        return rects;
    }
}
