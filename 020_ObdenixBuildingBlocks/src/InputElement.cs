/*
 * Base for elements that host an input connector. It retypes Control as Connector and clears the
 * connected-blocks width before each measure. Subclasses must supply the empty size and place the
 * connection point.
 */
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    public abstract class InputElement : ControlElement
    {
        public abstract double EmptyWidth { get; }

        public abstract double EmptyHeight { get; }

        public new Connector Control
        {
            // Gives null when the stored control is not a Connector.
            get => base.Control as Connector;
            set => base.Control = value;
        }

        public InputElement(Row row)
            : base(row)
        {
        }

        public override void Measure(Size availableSize)
        {
            // Cleared first so that a width from an earlier pass does not remain when nothing is
            // attached now.
            this.ConnectedBlocksWidth = 0;

            base.Measure(availableSize);
        }

        public abstract void UpdateConnectionPoint();
    }
}
