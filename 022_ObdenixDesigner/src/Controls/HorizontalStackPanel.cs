using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// A panel that arranges its visible children horizontally, separated by the ElementSpacing.
    /// Each child gets its desired width. The horizontal position of the whole row depends on the
    /// ElementFlow property (default is Left), the vertical size and position of each child on the
    /// ElementAlignment property.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.Panel" />
    internal class HorizontalStackPanel : Panel
    {
        public static readonly DependencyProperty ElementAlignmentProperty =
            DependencyProperty.Register("ElementAlignment", typeof(VerticalAlignment), typeof(HorizontalStackPanel),
                new PropertyMetadata(OnLayoutChanged));
        /// <summary>
        /// Gets or sets the alignment of the elements relative to the panel.
        /// Defines how an element is alinged to the others if it is shorter then the tallest element.
        /// </summary>
        /// <value>
        /// The element alignment.
        /// </value>
        public VerticalAlignment ElementAlignment
        {
            get
            {
                object alignment = GetValue(ElementAlignmentProperty);
                if (alignment == null)
                {
                    return VerticalAlignment.Stretch;
                }

                return (VerticalAlignment) alignment;
            }
            set
            {
                SetValue(ElementAlignmentProperty, value);
            }
        }

        public static readonly DependencyProperty ElementFlowProperty =
            DependencyProperty.Register("ElementFlow", typeof(HorizontalFlow), typeof(HorizontalStackPanel),
                new PropertyMetadata(OnLayoutChanged));
        /// <summary>
        /// Gets or sets the element flow. Defines how the children are arranged when all of them fit in.
        /// </summary>
        /// <value>
        /// The element flow.
        /// </value>
        public HorizontalFlow ElementFlow
        {
            get
            {
                object elementFlow = GetValue(ElementFlowProperty);
                if (elementFlow == null)
                {
                    return HorizontalFlow.Left;
                }

                return (HorizontalFlow)elementFlow;
            }
            set
            {
                SetValue(ElementFlowProperty, value);
            }
        }
        /// <summary>
        /// The element spacing property
        /// </summary>
        public static readonly DependencyProperty ElementSpacingProperty =
            DependencyProperty.Register("ElementSpacing", typeof(double), typeof(HorizontalStackPanel),
                new PropertyMetadata(OnLayoutChanged));
        /// <summary>
        /// Gets or sets the horizontal space between the elements.
        /// </summary>
        /// <value>
        /// The spacing between the elements.
        /// </value>
        public double ElementSpacing
        {
            get
            {
                object elementSpacing = GetValue(ElementSpacingProperty);
                if (elementSpacing == null)
                {
                    return 0.0;
                }

                return (double)elementSpacing;
            }
            set
            {
                SetValue(ElementSpacingProperty, value);
            }
        }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required for child elements and determines a size for the <see cref="T:System.Windows.FrameworkElement"/> derived class.
        /// </summary>
        /// <param name="availableSize">The available size that parent elements can give to child elements.</param>
        /// <returns>
        /// The size that this element determines it needs during layout, based on its calculations of child element sizes.
        /// </returns>
        protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
        {
            // Unbounded width lets each child report its natural width; the height stays limited
            // to what the panel is offered.
            Size childSize = new Size(double.PositiveInfinity, availableSize.Height);
            Size maxSize = new Size(0, 0);
            bool first = true;
            foreach (UIElement child in Children)
            {
                // Collapsed children are measured too, but add neither width nor spacing.
                child.Measure(childSize);
                if(child.Visibility != Visibility.Collapsed)
                {
                    // Add the ElementSpacing to the width of the element
                    if (!first )
                    {
                        maxSize.Width += this.ElementSpacing;
                    }

                    // Spacing goes only between visible children: widths 40, 60 and 20 with
                    // spacing 5 give 40 + 5 + 60 + 5 + 20 = 130.
                    maxSize.Width += child.DesiredSize.Width;
                    // Keep the height of the tallest element
                    maxSize.Height = Math.Max(maxSize.Height, child.DesiredSize.Height);
                    first = false;
                }
               
            }
            return maxSize;
        }
        /// <summary>
        /// When overridden in a derived class, positions child elements and determines a size for a <see cref="T:System.Windows.FrameworkElement"/> derived class.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            Rect arrangedBounds = new Rect();
            double width = 0;
            
            // Shifts the whole row by the free space; Left keeps 0. With a final width of 200 and
            // a desired width of 130, Center starts at 35 and Right at 70. If the final width is
            // smaller than the desired width, the start becomes negative.
            switch (ElementFlow)
            {
                case HorizontalFlow.Center:
                    arrangedBounds.X = (finalSize.Width - DesiredSize.Width) / 2;
                    break;
                case HorizontalFlow.Right:
                    arrangedBounds.X = finalSize.Width - DesiredSize.Width;
                    break;
            }

            bool first = true;

            foreach (UIElement child in Children)
            {
                if (child.Visibility != Visibility.Collapsed)
                {
                    // The same Rect is reused, so X advances by the previous child's width plus
                    // spacing: with the widths above and Left flow, children start at 0, 45 and
                    // 110.
                    arrangedBounds.X += width;
                    // Add the ElementSpacing to the width of the element
                    if (!first)
                    {
                        arrangedBounds.X += this.ElementSpacing;
                    }

                    width = arrangedBounds.Width = child.DesiredSize.Width;

                    // Size the elements according to the alignment
                    switch (this.ElementAlignment)
                    {
                        case VerticalAlignment.Stretch:
                            // Stretch gives the full panel height, or the child's desired height
                            // when that is larger.
                            arrangedBounds.Height = Math.Max(finalSize.Height, child.DesiredSize.Height);
                            break;
                        // Top, Bottom and Center cap the height at the panel height. Top leaves Y
                        // at 0, which holds because Y is only moved by Bottom and Center and one
                        // alignment applies to every child in a pass.
                        case VerticalAlignment.Top:
                            arrangedBounds.Height = Math.Min(finalSize.Height, child.DesiredSize.Height);
                            break;
                        case VerticalAlignment.Bottom:
                            arrangedBounds.Height = Math.Min(finalSize.Height, child.DesiredSize.Height);
                            arrangedBounds.Y = finalSize.Height - arrangedBounds.Height;
                            break;
                        case VerticalAlignment.Center:
                            arrangedBounds.Height = Math.Min(finalSize.Height, child.DesiredSize.Height);
                            arrangedBounds.Y = (finalSize.Height - arrangedBounds.Height) / 2;
                            break;
                    }

                    // Arrange the element
                    child.Arrange(arrangedBounds);
                    first = false;
                }
            }
            // The panel claims the whole final size, however wide the row is.
            return finalSize;
        }


        private static void OnLayoutChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HorizontalStackPanel panel = d as HorizontalStackPanel;
            // Invalidating measure also leads to a new arrange, so flow and alignment changes,
            // which only affect arranging, are covered too.
            panel.InvalidateMeasure();
        }
    }
}
