/*
 * Descriptor binding SAP list elements to their SapListElementUserData script wrapper; the
 * one-argument constructor makes it writable.
 */
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.ConnectionManager;
using Obdenix;

namespace Obdenix.Runtime.Scripting
{
    public class SapListElementDescriptor : ListElementBaseDescriptor<SapListElement, SapListElementUserData>
    {
        public SapListElementDescriptor(string name) : this(name, false)
        {
        }

        public SapListElementDescriptor(string name, bool isReadOnly) : base(name, isReadOnly)
        {
        }
    }
}
