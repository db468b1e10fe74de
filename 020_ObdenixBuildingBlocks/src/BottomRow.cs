using Obdenix.Controls;
using System;
using System.Collections.Generic;


namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Last row of a block: holds the next-statement notch and sets the bottom padding.
    /// </summary>
    public class BottomRow : Row
    {
        public double OffsetY { get; protected set; }
        public NextStatementConnector Connector { get; protected set; }


        public BottomRow(Block block) : base(block)
        {
            //---------- Add Next Statement Notch. ---------- 
            if (this.Block.HasNextStatement)
            {
                // Created only when the block has a next statement; Measure and Arrange rely on
                // the same condition.
                this.Connector = new NextStatementConnector(this.Block.NextStatementConnection)
                {
                    MinWidth = Constants.NotchWidth,
                    MinHeight = Constants.NotchHeight,
                };
            }

            // Whether this block has a <statement> element as its last child (not including mutators).
            bool hasTrailingStatementInput = this.Block.Inputs.Last.IsStatementInput();

            // Whether there will be a next-statement notch to connect to at the end of this row.
            if (this.Block.HasNextStatement || hasTrailingStatementInput)
                MinHeight = hasTrailingStatementInput ? Constants.BottomRowAfterStatementMinHeight : Constants.LargePadding - 1;
            // If this has just an output add a little bit of height to the BottomRow computation for display purposes 
            // since it then has a tab.
            else if (this.Block.HasOutput)
                MinHeight = Constants.BottomRowMinHeight;
            // If this block is standalone give it its full height.
            else
                MinHeight = Constants.BottomRowMinHeight + Constants.BottomRowFreeHeight;

            // Places the notch so its bottom lines up with MinHeight, e.g. MinHeight 20 and
            // NotchHeight 5 give 15.
            OffsetY = MinHeight - Constants.NotchHeight;
        }


        public override void Measure(System.Windows.Size availableSize)
        {
            double width = 0;
            double height = 0;

            if (this.Block.HasNextStatement)
            {
                this.Connector.Measure(availableSize);
                // Records the width of the chained blocks below only when something is attached.
                if (this.Connector.IsConnected())
                {
                    ConnectedBlocksWidth = this.Connector.DesiredSize.Width;
                }

                width += this.Connector.MinWidth;
                // The row grows past the notch by the spacing plus the height of the chained
                // stack.
                height += OffsetY + Constants.ConnectionSpacing;
                height += this.Connector.DesiredSize.Height;
            }

            this.Width = Math.Max(MinWidth, width);
            this.Height = Math.Max(MinHeight, height);
        }


        public override void Arrange(System.Windows.Rect finalRect)
        {
            if (this.Block.HasNextStatement)
            {
                // The connector sits below the notch offset, so the blocks chained under it are
                // drawn after this block.
                var arrangeRect = new System.Windows.Rect(
                    finalRect.X,
                    finalRect.Y + OffsetY + Constants.ConnectionSpacing,
                    finalRect.Width,
                    finalRect.Height - OffsetY
                );

                this.Connector.Arrange(arrangeRect);
            }
        }


        public override double GetWidthWithConnectedBlocks()
        {
            if (!this.Block.HasNextStatement)
            {
                return Width;
            }

            // Attached blocks wider than the block itself widen the overall footprint.
            return Math.Max(Width, ConnectedBlocksWidth);
        }


        /// <summary>
        /// Returns the Y location of the connections this row contains.
        /// </summary>
        public virtual double GetBaseline()
        {
            // If this Block has a NextStatement, return the OffsetY value
            // otherwise (it is probably the last Row in the Block) bottom of the row 
            return Y + (this.Block.HasNextStatement ? OffsetY : this.Height);
        }


        //---------- IEnumerable<System.Windows.UIElement> ---------- 
        public override IEnumerable<System.Windows.UIElement> GetControls()
        {
            if (this.Connector != null)
                yield return this.Connector;
        }
    }
}
