/*
 * Descriptor binding time elements to their TimeElementUserData script wrapper, with an optional
 * read-only flag passed to the base.
 */
using MoonSharp.Interpreter.Interop;
using Obdenix;

namespace Obdenix.Runtime.Scripting
{
    public class TimeElementDescriptor : ComplexElementDescriptor<TimeElement, TimeElementUserData>
    {
        public TimeElementDescriptor(string name) : base(name)
        {
        }

        public TimeElementDescriptor(string name, bool isReadOnly) : base(name, isReadOnly)
        {
        }
    }
}
