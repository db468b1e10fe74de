/*
 * Adorner holding one MarginGroupChrome built from a group of controls. UpdateControls hands a new
 * control array to that chrome.
 */
using System.Windows;

namespace Obdenix.Designer.Controls
{
    internal class MarginGroupAdorner : DesignerAdorner
    {
        /// <summary>
        /// Intialize class
        /// </summary>
        /// <param name="designer"></param>
        /// <param name="surface"></param>
        /// <param name="controls"></param>
        public MarginGroupAdorner(Designer designer, UIElement surface, DesignerControl[] controls)
            : base(surface, designer)
        {
            Visuals.Add(new MarginGroupChrome(controls));
        }

        /// <summary>
        /// Does nothing unless the first visual exists and is a MarginGroupChrome. Any other
        /// visuals are left untouched.
        /// </summary>
        public void UpdateControls(DesignerControl[] groupControls)
        {
            if (Visuals != null && Visuals.Count > 0)
            {
                if (Visuals[0] is MarginGroupChrome visual)
                    visual?.UpdateControls(groupControls);
            }
        }
    }
}
