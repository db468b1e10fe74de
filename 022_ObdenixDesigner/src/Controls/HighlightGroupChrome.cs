/*
 * Draws one frame around the combined bounds of a group of designer controls. The bounds come from
 * ControlHelper.GetControlsRect relative to the containing surface and are multiplied by the
 * designer's content scale.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    internal class HighlightGroupChrome : DesignerGroupChrome
    {
        protected Border Frame { get; set; }

        /// <summary>
        /// This static constructor sets the default name for the class.
        /// </summary>
        static HighlightGroupChrome()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HighlightGroupChrome), new FrameworkPropertyMetadata(typeof(HighlightGroupChrome)));
        }

        public HighlightGroupChrome(DesignerControl[] controls) : base(controls, false) { }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            Frame = GetTemplateChild("Frame") as Border;
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            // Size and offset are both scaled, so a group rect at 10, 20 sized 100 by 50 at scale
            // 2 gives a 200 by 100 frame with margin 20, 40. This relies on InitializeTemplate
            // having found Frame.
            var groupRect = ControlHelper.GetControlsRect(Controls, ContainingSurface);
            var baseScale = ContainingDesigner.ContentScale;

            double width = groupRect.Width * baseScale;
            double height = groupRect.Height * baseScale;
            double left = groupRect.X * baseScale;
            double top = groupRect.Y * baseScale;

            Frame.Width = width;
            Frame.Height = height;
            Frame.Margin = new Thickness(left, top, 0, 0);
        }
    }
}
