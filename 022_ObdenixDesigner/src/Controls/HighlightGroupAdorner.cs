/*
 * Adorner holding one HighlightGroupChrome for a set of controls. UpdateControls passes a new
 * control array to that chrome and does nothing if the first visual is missing or of another type.
 */
using System.Windows;

namespace Obdenix.Designer.Controls
{
    internal class HighlightGroupAdorner : DesignerAdorner
    {
        public HighlightGroupAdorner(Designer designer, UIElement surface, DesignerControl[] controls)
            : base(surface, designer)
        {
            Visuals.Add(new HighlightGroupChrome(controls));
        }

        public void UpdateControls(DesignerControl[] controls)
        {
            if (Visuals != null && Visuals.Count > 0)
            {
                var visual = Visuals[0] as HighlightGroupChrome;
                visual?.UpdateControls(controls);
            }
        }
    }
}
