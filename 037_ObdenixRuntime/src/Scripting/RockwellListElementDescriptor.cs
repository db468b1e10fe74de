/*
 * Concrete descriptor for Rockwell list elements and their user data; the name-only constructor
 * makes it writable by passing isReadOnly false to the EthernetIp base.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    public class RockwellListElementDescriptor : EthernetIpListElementDescriptor<RockwellListElement, RockwellListElementUserData>
    {
        public RockwellListElementDescriptor(string name) 
            : this (name, false)
        { }

        public RockwellListElementDescriptor(string name, bool isReadOnly) 
            : base(name, isReadOnly)
        { }
    }
}
