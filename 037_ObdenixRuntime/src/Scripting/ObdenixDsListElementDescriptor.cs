/*
 * Binds data-source list elements to their script wrapper through the shared list descriptor base,
 * with an optional read-only flag.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obdenix.Runtime.Scripting
{
    [PublicAPI]
    public class ObdenixDsListElementDescriptor : ListElementBaseDescriptor<ObdenixDsListElement, ObdenixDsListElementUserData>
    {
        public ObdenixDsListElementDescriptor(string name) : base(name)
        {
        }

        public ObdenixDsListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {

        }

    }
}
