/*
 * Lays out a block's top row. The constructor picks a taller minimum height when the first input
 * is a statement input and the block is not collapsed. Measure adds half the corner radius for
 * blocks without an output and reserves the notch width and height for a previous statement.
 * Arrange places nothing.
 */
using System;
using Obdenix.Controls;


namespace Obdenix.BuildingBlocks
{
    public class TopRow : Row
    {
        public TopRow(Block block) : base(block)
        {
            // Assign minimum height. Taller if first input is a <statement> element.
            this.MinHeight = this.Block.Inputs.First.IsStatementInput() && !this.Block.Collapsed
                ? Constants.TopRowPrecedesStatementMinHeight
                : Constants.TopRowMinHeight;
        }


        public override void Measure(System.Windows.Size availableSize)
        {
            double width = 0;
            double height = 0;

            if (!this.Block.HasOutput)
            {
                // The half corner radius is added only when the block has no output.
                height += Constants.CornerRadius / 2;
            }

            //---------- Add And Measure Previous Statement Notch. ---------- 
            if (this.Block.HasPreviousStatement)
            {
                // The reserved width is the notch's left offset, its width and its right padding;
                // the height is raised to at least the notch height.
                width += Constants.NotchOffsetLeft + Constants.NotchWidth + Constants.NotchPaddingRight;
                height = Math.Max(height, Constants.NotchHeight);
            }

            this.Width = Math.Max(MinWidth, width);
            this.Height = Math.Max(MinHeight, height);
        }


        public override void Arrange(System.Windows.Rect finalRect)
        {
        }
    }
}
