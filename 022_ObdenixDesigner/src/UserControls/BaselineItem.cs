/*
 * A value type that pairs an element's Bounds with the BaselineItemTypes it is recorded under.
 */
using System.Diagnostics;

namespace Obdenix.Designer.UserControls
{
    [DebuggerDisplay("{Type}: {Bounds.Value}")]
    internal struct BaselineItem
    {
        public Bounds Bounds;
        public BaselineItemTypes Type;

        public BaselineItem(Bounds bounds, BaselineItemTypes type)
        {
            this.Bounds = bounds;
            this.Type = type;
        }
    }
}
