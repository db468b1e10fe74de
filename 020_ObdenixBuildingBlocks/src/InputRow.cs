using Obdenix.Controls;
using System;
using System.Linq;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Middle row that lays out one input's fields and connection elements from left to right.
    /// </summary>
    public class InputRow : Row
    {
        //---------- Properties ---------- 
        public bool HasJaggedEdge { get; set; }
        /// <summary>
        /// These flags pick the width rule in GetWidthWithConnectedBlocks; inline is checked first,
        /// then external, then statement.
        /// </summary>
        public bool HasDummyInput { get; set; }
        public bool HasInlineInput { get; set; }
        public bool HasExternalInput { get; set; }
        public bool HasStatementInput { get; set; }


        public InputRow(Block block) : base(block)
        {
            this.MinHeight = Constants.MinRowHeight;
        }


        public override void Measure(System.Windows.Size availableSize)
        {
            double width = 0;
            double height = 0;
            double maximumConnectedBlockWidth = 0;

            var isInsertionMarker = this.Block.GetIsInsertionMarker();

            foreach (var elem in Elements)
            {
                // Insertion-marker previews hide fields but keep them measured, so the preview
                // keeps the real size.
                if (isInsertionMarker && 
                    elem.IsField(out FieldElement field))
                {
                    field.Control.Visibility = System.Windows.Visibility.Hidden;
                }

                elem.Measure(availableSize);
                width += elem.Width;
                // The row is as tall as its tallest element, and as wide as all of them together.
                height = Math.Max(height, elem.Height);

                if (elem.IsInlineInput() || elem.IsExternalInput() || elem.IsStatementInput())
                {
                    // Only connectable elements report the width of attached blocks; the widest
                    // one wins.
                    maximumConnectedBlockWidth = Math.Max(maximumConnectedBlockWidth, (elem as InputElement).ConnectedBlocksWidth);
                }
            }

            Width = Math.Max(MinWidth, width);
            Height = Math.Max(MinHeight, height);
            ConnectedBlocksWidth = maximumConnectedBlockWidth;
        }


        public override void Arrange(System.Windows.Rect finalRect)
        {
            foreach (var elem in Elements)
            {
                // Each element uses its own precomputed bounds and ignores finalRect.
                elem.Arrange(elem.BoundsWithConnectedBlocks);
            }
        }


        public override double GetWidthWithConnectedBlocks()
        {
            // Inline inputs already take into account the size of connected blocks. Just return its current width
            if (HasInlineInput)
            {
                return Width;
            }

            // External inputs always have at least Constants.ExternalInputEmptyWidth space for an connected block
            // So adjust the final width only by difference
            if (HasExternalInput)
            {
                // The empty width is already in Width, so only the extra is added; e.g. Width 100,
                // connected 80, empty 30 gives 150.
                return Width + ConnectedBlocksWidth - Constants.ExternalInputEmptyWidth;
            }

            // Statement input have Constants.StatementInputEmptyWidth space for connected blocks. Adjust the final width only by difference.
            if (HasStatementInput)
            {
                // Never narrower than the row itself, even when the connected stack is smaller
                // than the empty slot.
                return Math.Max(Width, Width + ConnectedBlocksWidth - Constants.StatementInputEmptyWidth);
            }

            return Width;
        }

    }
}
