/*
 * Binds edge list elements to their script wrapper through the shared list descriptor base; the
 * one-argument constructor makes the member writable.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obdenix.Runtime.Scripting
{
    [PublicAPI]
    public class EdgeListElementDescriptor : ListElementBaseDescriptor<EdgeListElement, EdgeListElementUserData>
    {
        public EdgeListElementDescriptor(string name)
            : this(name, false)
        {
        }

        public EdgeListElementDescriptor(string name, bool isReadOnly) : base(name, isReadOnly)
        {
        }
    }
}
