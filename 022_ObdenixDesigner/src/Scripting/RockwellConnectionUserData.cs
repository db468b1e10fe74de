using System.Linq;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    /// <summary>
    /// User data that Lua script can access from a Rockwell connection.
    /// </summary>
    internal class RockwellConnectionUserData : EthernetIpConnectionUserData<RockwellConnectionInfo>
    {
        /// <summary>
        /// Gets ReadTag and WriteTag from the EthernetIP base.
        /// </summary>
        public RockwellConnectionUserData(RockwellConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
        }
    }
}
