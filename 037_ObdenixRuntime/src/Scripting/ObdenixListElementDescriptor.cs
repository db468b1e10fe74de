/*
 * Binds plain list elements to their script wrapper through the shared list descriptor base, with
 * an optional read-only flag.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obdenix.Runtime.Scripting
{
    [PublicAPI]
    public class ObdenixListElementDescriptor : ListElementBaseDescriptor<ObdenixListElement, ObdenixListElementUserData>
    {
        public ObdenixListElementDescriptor(string name) : base(name)
        {
        }

        public ObdenixListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {

        }
    }
}
