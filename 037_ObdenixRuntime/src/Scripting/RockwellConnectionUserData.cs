/*
 * Binds the EthernetIp connection wrapper, with its ReadTag and WriteTag, to Rockwell connections
 * without adding members.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using Obdenix.Common;
using Obdenix.Runtime.ConnectionManager;


namespace Obdenix.Runtime.Scripting
{
    public class RockwellConnectionUserData : EthernetIpConnectionUserData<RockwellConnection> 
    {
        public RockwellConnectionUserData(RockwellConnection connectionInfo) 
            : base(connectionInfo)
        { }
    }
}
