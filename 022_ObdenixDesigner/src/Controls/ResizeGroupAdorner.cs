using System.Windows;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// This class is the adorner which shows the chrome that resizes a group of controls.
    /// </summary>
    internal class ResizeGroupAdorner : DesignerAdorner
    {
        /// <summary>
        /// Hit testing is enabled so the group thumbs inside the chrome can take mouse input.
        /// </summary>
        public ResizeGroupAdorner(Designer designer, UIElement surface, DesignerControl[] controls) : base(surface, designer)
        {
            IsHitTestVisible = true;
            this.Visuals.Add(new ResizeGroupChrome(controls));
        }

        /// <summary>
        /// Forwards the new control set to the group chrome when it is present; otherwise this does
        /// nothing.
        /// </summary>
        public void UpdateControls(DesignerControl[] groupControls)
        {
            if (this.Visuals != null && this.Visuals.Count > 0)
            {
                if (this.Visuals[0] is ResizeGroupChrome adorner)
                {
                    adorner.UpdateControls(groupControls);
                }
            }
        }
    }
}
