/*
 * Adorner holding one MarginChrome for a control. Dispose walks its visuals and disposes each one
 * that is a MarginChrome.
 */
using System.Windows;

namespace Obdenix.Designer.Controls
{
    internal class MarginAdorner : DesignerAdorner
    {
        public MarginAdorner(Designer designer, UIElement surface, DesignerControl control)
            : base(surface, designer)
        {
            Visuals.Add(new MarginChrome(control));
        }

        public void Dispose()
        {
            foreach (var visual in base.Visuals)
            {
                if (visual is MarginChrome chrome)
                    chrome.Dispose();
            }
        }
    }
}
