/*
 * Layout element for a statement input. Its connector starts at the statement empty size. Attached
 * blocks are stored as the connected width while the element keeps the empty width. Both the
 * measured height and the arranged position include one connection spacing.
 */
using System;
using System.Windows;
using Obdenix.Common;

namespace Obdenix.BuildingBlocks
{
    public class StatementInputElement : InputElement
    {
        public override double EmptyWidth { get; } = Constants.StatementInputEmptyWidth;

        public override double EmptyHeight { get; } = Constants.StatementInputEmptyHeight;

        #region Constructors

        public StatementInputElement(Row row, Input input)
            : base(row)
        {
            this.Control = new StatementInputConnector(input.Connection) { MinWidth = this.EmptyWidth, MinHeight = this.EmptyHeight };
        }

        #endregion

        public override void UpdateConnectionPoint()
        {
            // The connection point is right of the element by the notch offset plus one spacing,
            // and one spacing below the row top.
            this.Control.Connection.UpdateConnectionPoint(this.X + Constants.NotchOffsetLeft + Constants.ConnectionSpacing, this.Row.Y + Constants.ConnectionSpacing);
        }

        public override void Measure(Size availableSize)
        {
            base.Measure(availableSize);

            if (this.Control.IsConnected())
            {
                // Read before Width is overwritten. For example, a connector width of 150 plus a
                // spacing of 4 gives 154.
                this.ConnectedBlocksWidth = this.Width + Constants.ConnectionSpacing;
            }
            this.Width = this.EmptyWidth;
            // The extra height matches the one-spacing downward shift applied in Arrange.
            this.Height += Constants.ConnectionSpacing;
        }

        public override void Arrange(Rect finalRect)
        {
            // The connector is shifted right and down by one spacing each, with the slot's size
            // unchanged.
            Rect rect = new Rect(finalRect.X + Constants.ConnectionSpacing, finalRect.Y + Constants.ConnectionSpacing, finalRect.Width, finalRect.Height);
            base.Arrange(rect);
        }

        public override double GetWidthWithConnectedBlocks()
        {
            // The wider of the empty width and the attached blocks' width.
            return Math.Max(this.Width, this.ConnectedBlocksWidth);
        }
    }
}
