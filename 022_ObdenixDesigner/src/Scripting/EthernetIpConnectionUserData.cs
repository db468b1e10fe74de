/*
 * Gives Lua scripts ReadTag and WriteTag on EthernetIP connections, layered over
 * ConnectionUserData for any EthernetIpConnectionInfo type. Both methods are registered through
 * their MoonSharpVisible attributes, and both reject a null, empty or whitespace tag name with a
 * bad-argument script error.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer.Scripting
{
    /// <summary>
    /// Implements methods that are inherited by EthernetIP connections (e.g. Rockwell).
    /// </summary>
    internal class EthernetIpConnectionUserData<TConnection> : ConnectionUserData<TConnection>
        where TConnection : EthernetIpConnectionInfo
    {
        public EthernetIpConnectionUserData(TConnection connectionInfo)
            : base(connectionInfo)
        {
        }

        [MoonSharpVisible(true)]
        public DynValue ReadTag(string programName, string tagName)
        {
            if (string.IsNullOrWhiteSpace(tagName))
            {
                throw ScriptRuntimeException.BadArgument(1, "ReadTag", "Tag name must be specified.");
            }

            // Each call wraps a new BlackHoleUserData instance for the script.
            return UserData.Create(new BlackHoleUserData());
        }

        [MoonSharpVisible(true)]
        public void WriteTag(string programName, string tagName, object value)
        {
            if (string.IsNullOrWhiteSpace(tagName))
            {
                throw ScriptRuntimeException.BadArgument(1, "WriteTag", "Tag name must be specified.");
            }
        }
    }
}
