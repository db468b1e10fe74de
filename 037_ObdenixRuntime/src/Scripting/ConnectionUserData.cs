/*
 * Base for script wrappers that expose a runtime Connection object to MoonSharp Lua scripts as
 * dynamic user data.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix;
using Obdenix.Runtime;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime.Scripting
{
    public class ConnectionUserData<T> : DynamicUserData<T> where T : Connection
    {
        public ConnectionUserData(T connection) : base(connection)
        {

        }
    }
}
