/*
 * Concrete script wrapper for Rockwell list elements, adding nothing beyond the EthernetIp list
 * element base.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime.Scripting
{
    public class RockwellListElementUserData : EthernetIpListElementUserData<RockwellListElement>
    {
        public RockwellListElementUserData(RockwellListElement value) : base(value)
        { }
    }
}
