/*
 * Descriptor binding S7 list elements to their S7ListElementUserData script wrapper; the
 * one-argument constructor makes it writable.
 */
using MoonSharp.Interpreter.Interop;
using Obdenix;

namespace Obdenix.Runtime.Scripting
{
    public class S7ListElementDescriptor : ListElementBaseDescriptor<S7ListElement, S7ListElementUserData>
    {
        public S7ListElementDescriptor(string name) : this(name, false)
        {
        }

        public S7ListElementDescriptor(string name, bool isReadOnly) : base(name, isReadOnly)
        {
        }
    }
}
