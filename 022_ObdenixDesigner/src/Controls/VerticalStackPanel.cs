/*
 * A panel that stacks its visible children top to bottom, with ElementSpacing between neighbours
 * and each child measured at its natural size. ElementFlow shifts the whole stack to the top,
 * middle or bottom of its space, and ElementAlignment sets every child's width and horizontal
 * position. Changing any of these properties lays the panel out again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    public class VerticalStackPanel : Panel
    {
        public HorizontalAlignment ElementAlignment
        {
            get { return (HorizontalAlignment)(GetValue(ElementAlignmentProperty) ?? HorizontalAlignment.Stretch); }
            set { SetValue(ElementAlignmentProperty, value); }
        }

        public static readonly DependencyProperty ElementAlignmentProperty = DependencyProperty.Register("ElementAlignment", typeof(HorizontalAlignment), typeof(VerticalStackPanel), new PropertyMetadata(OnLayoutChanged));


        public VerticalFlow ElementFlow
        {
            get { return (VerticalFlow)(GetValue(ElementFlowProperty) ?? VerticalFlow.Top); }
            set { SetValue(ElementFlowProperty, value); }
        }

        public static readonly DependencyProperty ElementFlowProperty = DependencyProperty.Register("ElementFlow", typeof(VerticalFlow), typeof(VerticalStackPanel), new PropertyMetadata(OnLayoutChanged));


        public double ElementSpacing
        {
            get { return (double)(GetValue(ElementSpacingProperty) ?? 0.0); }
            set { SetValue(ElementSpacingProperty, value); }
        }

        public static readonly DependencyProperty ElementSpacingProperty = DependencyProperty.Register("ElementSpacing", typeof(double), typeof(VerticalStackPanel), new PropertyMetadata(OnLayoutChanged));


        protected override Size MeasureOverride(Size availableSize)
        {
            // Infinite constraints let each child report its natural size. Collapsed children are
            // still measured but add nothing, and spacing goes only between visible children.
            // Heights 20, 30 (collapsed) and 40 with spacing 5 give a height of 65 and the widest
            // child's width.
            var childconstraint = new Size(double.PositiveInfinity, double.PositiveInfinity);
            var size = new Size(0, 0);
            bool first = true;

            foreach (UIElement child in Children)
            {
                child.Measure(childconstraint);
                if (child.Visibility != Visibility.Collapsed)
                {
                    if (!first)
                    {
                        size.Height += ElementSpacing;
                    }

                    size.Height += child.DesiredSize.Height;
                    size.Width = Math.Max(size.Width, child.DesiredSize.Width);
                    first = false;
                }
            }
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var bounds = new Rect();
            var y = 0.0;
            var first = true;

            // set the y
            switch (ElementFlow)
            {
                // Center starts the stack half the spare height down and Bottom starts it the full
                // spare height down, where spare is the final height minus the desired height.
                // With 200 and 65, Center starts at 67.5 and Bottom at 135; Top stays at 0.
                case VerticalFlow.Center:
                    {
                        bounds.Y = (finalSize.Height - DesiredSize.Height) / 2;
                        break;
                    }
                case VerticalFlow.Bottom:
                    {
                        bounds.Y = (finalSize.Height - DesiredSize.Height);
                        break;
                    }
            }

            foreach (UIElement child in Children)
            {
                if (child.Visibility != Visibility.Collapsed)
                {
                    // line it up
                    bounds.Y += y;
                    // space it out
                    if (!first)
                    {
                        bounds.Y += ElementSpacing;
                    }


                    // y keeps this child's height so the next visible child starts below it. With
                    // heights 20 and 40 and spacing 5, the tops are 0 and 25.
                    y = bounds.Height = child.DesiredSize.Height;

                    // horizontal alignment
                    switch (ElementAlignment)
                    {
                        case System.Windows.HorizontalAlignment.Stretch:
                            // Stretch takes the larger of the panel width and the child width, so
                            // a wider child keeps its full width. The other cases cap the width at
                            // the panel's.
                            bounds.Width = Math.Max(finalSize.Width, child.DesiredSize.Width);
                            break;
                        case System.Windows.HorizontalAlignment.Left:
                            bounds.Width = Math.Min(finalSize.Width, child.DesiredSize.Width);
                            break;
                        case System.Windows.HorizontalAlignment.Right:
                            bounds.Width = Math.Min(finalSize.Width, child.DesiredSize.Width);
                            bounds.X = finalSize.Width - bounds.Width;
                            break;
                        case System.Windows.HorizontalAlignment.Center:
                            bounds.Width = Math.Min(finalSize.Width, child.DesiredSize.Width);
                            // A 40-wide child centred in a 100-wide panel is placed at x 30.
                            bounds.X = (finalSize.Width - bounds.Width) / 2;
                            break;
                    }

                    child.Arrange(bounds);
                    first = false;
                }
            }
            // The panel claims all the space it was given, whatever the children used.
            return finalSize;
        }

        /// <summary>
        /// Invalidating measure also brings a new arrange pass.
        /// </summary>
        static void OnLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as VerticalStackPanel)).InvalidateMeasure();
        }
    }
    /// <summary>
    /// Top places the stack at the panel's top edge; Center and Bottom offset it in
    /// ArrangeOverride.
    /// </summary>
    public enum VerticalFlow
    {
        Top,
        Center,
        Bottom
    }

}
