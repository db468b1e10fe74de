/*
 * Hosts one ResizeChrome for a single designer control as the adorner's visual, and passes
 * selection-color changes and disposal on to it.
 */
using System.Windows;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// This class is an adorner which shows the chrome that resizes a control.
    /// </summary>
    internal class ResizeAdorner : DesignerAdorner
    {
        public ResizeAdorner(Designer designer, UIElement surface, DesignerControl control)
            : base(surface, designer)
        {
            IsHitTestVisible = true;
            Visuals.Add(new ResizeChrome(control));
        }

        /// <summary>
        /// Relies on the constructor having put the ResizeChrome at index 0 of Visuals.
        /// </summary>
        public void UpdateThumbsColor(SelectionTypes type)
        {
            (Visuals[0] as ResizeChrome).UpdateThumbsColor(type);
        }

        /// <summary>
        /// Disposes each ResizeChrome among the visuals and skips any other kind.
        /// </summary>
        public void Dispose()
        {
            foreach (object adorner in Visuals)
            {
                if (adorner is ResizeChrome chrome)
                {
                    chrome.Dispose();
                }
            }
        }
    }
}
