/*
 * Layout element for an external input. Its connector starts at the external empty size. During
 * Measure, the width of any attached blocks is stored separately while the element keeps the empty
 * width. Arrange shifts the connector right by one connection spacing, and UpdateConnectionPoint
 * places the connection at the tab width, one spacing above the row top.
 */
using System;
using System.Windows;
using Obdenix.Common;

namespace Obdenix.BuildingBlocks
{
    public class ExternalInputElement : InputElement
    {
        public override double EmptyWidth { get; } = Constants.ExternalInputEmptyWidth;

        public override double EmptyHeight { get; } = Constants.ExternalInputEmptyHeight;

        public ExternalInputElement(Row row, Input input)
            : base(row)
        {
            this.Control = new ExternalInputConnector(input.Connection) { MinWidth = this.EmptyWidth, MinHeight = this.EmptyHeight };
        }


        public override void UpdateConnectionPoint()
        {
            this.Control.Connection.UpdateConnectionPoint(this.X + Constants.TabWidth, this.Row.Y - Constants.ConnectionSpacing);
        }

        public override double GetWidthWithConnectedBlocks()
        {
            // The wider of the element's own empty width and the attached blocks' width.
            return Math.Max(this.Width, this.ConnectedBlocksWidth);
        }

        public override void Measure(Size availableSize)
        {
            // The base call resets ConnectedBlocksWidth to 0 and sets Width to the connector's
            // desired size.
            base.Measure(availableSize);

            if (this.Control.IsConnected())
            {
                // This must come before Width is overwritten, because it reads the measured size.
                // For example, a measured width of 120 plus a spacing of 4 gives 124.
                this.ConnectedBlocksWidth = this.Width + Constants.ConnectionSpacing;
            }
            // The element itself always reports the empty width, so attached blocks count only
            // through GetWidthWithConnectedBlocks.
            this.Width = this.EmptyWidth;
        }

        public override void Arrange(Rect finalRect)
        {
            Rect rect = new Rect(finalRect.X + Constants.ConnectionSpacing, finalRect.Y, finalRect.Width, finalRect.Height);
            base.Arrange(rect);
        }
    }
}
