/*
 * Draws one frame over a single designer control. The frame is placed from the control's left and
 * top margins and sized from its actual width and height, all multiplied by the designer's content
 * scale.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    internal class HighlightSourceChrome : DesignerChrome
    {
        protected Border Frame { get; set; }

        /// <summary>
        /// This static constructor sets the default name for the class.
        /// </summary>
        static HighlightSourceChrome()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HighlightSourceChrome), new FrameworkPropertyMetadata(typeof(HighlightSourceChrome)));
        }

        public HighlightSourceChrome(DesignerControl control) : base(control) { }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            Frame = GetTemplateChild("Frame") as Border;
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            // Position comes from the control's Margin alone. At scale 1.5, a margin of 10, 20 and
            // a size of 100 by 50 give a 150 by 75 frame at 15, 30.
            var baseScale = ContainingDesigner.ContentScale;
            var left = Control.Margin.Left;
            var top = Control.Margin.Top;

            double width = Control.ActualWidth * baseScale;
            double height = Control.ActualHeight * baseScale;
            double realLeft = left * baseScale;
            double realTop = top * baseScale;
            Frame.Width = width;
            Frame.Height = height;
            Frame.Margin = new Thickness(realLeft, realTop, 0, 0);
        }
    }
}
