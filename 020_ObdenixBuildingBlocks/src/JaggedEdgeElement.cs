/*
 * Fixed-size element for the jagged teeth edge. Measure always sets the teeth constants, and
 * Arrange does nothing because this element hosts no control.
 */
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    public class JaggedEdgeElement: Element
    {
        public JaggedEdgeElement(Row row)
            : base(row)
        {
        }

        public override void Measure(Size availableSize)
        {
            this.Width = Constants.JaggedTeethWidth;
            this.Height = Constants.JaggedTeethHeight;
        }

        public override void Arrange(Rect finalRect)
        {
        }
    }
}
