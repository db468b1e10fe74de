/*
 * Layout element for an inline input. Its connector starts at the inline empty size. When blocks
 * are attached, the element grows to their measured width instead of keeping the empty width, and
 * it arranges the connector one unit smaller than its slot.
 */
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    public class InlineInputElement : InputElement
    {
        public override double EmptyWidth { get; } = Constants.InlineInputEmptyWidth;

        public override double EmptyHeight { get; } = Constants.InlineInputEmptyHeight;

        public InlineInputElement(Row row, Input input)
            : base(row)
        {
            this.Control = new InlineInputConnector(input.Connection) { MinWidth = this.EmptyWidth, MinHeight = this.EmptyHeight };
        }

        public override void UpdateConnectionPoint()
        {
            // The connection point is at the tab width from the element's left, and at the inline
            // tab offset below the row top, raised by two connection spacings.
            this.Control.Connection.UpdateConnectionPoint(
                this.X + Constants.TabWidth,
                this.Row.Y + Constants.InlineInputTabOffsetFromTop - 2 * Constants.ConnectionSpacing);
        }

        public override void Measure(Size availableSize)
        {
            base.Measure(availableSize);

            if (this.Control.IsConnected())
            {
                // The chained assignment keeps Width at the measured size and copies it into
                // ConnectedBlocksWidth, so both describe the attached blocks.
                this.Width = this.ConnectedBlocksWidth = this.Width;
            }
            else
            {
                // ConnectedBlocksWidth stays at the 0 set by InputElement.Measure when nothing is
                // attached.
                this.Width = this.EmptyWidth;
            }
        }

        public override void Arrange(Rect finalRect)
        {
            // For example, a 40 by 20 slot gives the connector 39 by 19.
            var rect = new Rect(finalRect.X, finalRect.Y, finalRect.Width - 1, finalRect.Height - 1);
            base.Arrange(rect);
        }

        public override double GetWidthWithConnectedBlocks()
        {
            // Width already includes any attached blocks here, so no maximum is taken.
            return this.Width;
        }
    }
}
