/*
 * Binds Rockwell list elements to RockwellListElementUserData through the EthernetIP descriptor
 * chain. The single-argument constructor passes false, since ListElementBaseDescriptor throws for
 * read-only descriptors.
 */
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    /// <summary>
    /// Descriptor for Rockwell data flows with data type information.
    /// </summary>
    internal class RockwellListElementDescriptor : EthernetIpListElementDescriptor<RockwellListElementInfo, RockwellListElementUserData>
    {
        public RockwellListElementDescriptor(string name)
            : this(name, false)
        {
        }

        public RockwellListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }
    }
}
