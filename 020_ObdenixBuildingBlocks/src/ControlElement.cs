/*
 * Layout element whose size comes from a hosted WPF UIElement. Measure asks the control for its
 * desired size and rounds it up, and Arrange places the control in the given rectangle.
 */
using System;
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    public abstract class ControlElement : Element
    {
        public UIElement Control { get; protected set; }

        public ControlElement(Row row)
            : base(row)
        {
        }

        public override void Measure(Size availableSize)
        {
            // Size is reset first so that an element without a control measures as 0 by 0.
            this.Width = 0;
            this.Height = 0;

            if (this.Control != null)
            {
                this.Control.Measure(availableSize);
                var size = this.Control.DesiredSize;
                // Rounding up keeps sizes whole, e.g. a desired width of 20.3 is stored as 21.
                this.Width = Math.Ceiling(size.Width);
                this.Height = Math.Ceiling(size.Height);
            }
        }

        public override void Arrange(Rect finalRect)
        {
            if (this.Control != null)
            {
                this.Control.Arrange(finalRect);
            }
        }
    }
}
