/*
 * Gives scripts an OPC UA connection object whose CallMethod, ReadValue and WriteValue first
 * validate node id strings through OpcUaHelper.TryParseNodeId. A null, empty or whitespace id is
 * rejected before parsing is tried. A failure raises a MoonSharp bad-argument error naming the
 * argument position and the function.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Opc.Ua;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Scripting
{
    internal class OpcUaConnectionUserData : ConnectionUserData<OpcUaConnectionInfo>
    {
        public OpcUaConnectionUserData(OpcUaConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
        }

        [MoonSharpVisible(true)]
        public string CallMethod(string objectId, string methodId, CallbackArguments args)
        {
            if (string.IsNullOrWhiteSpace(objectId) || !OpcUaHelper.TryParseNodeId(objectId, out _))
            {
                // Position 0 is the object id and position 1 below is the method id; the object id
                // is checked first, so when both are bad only position 0 is reported.
                throw ScriptRuntimeException.BadArgument(0, "CallMethod", "Could not parse nodeId for the object the method is called on.");
            }

            if (string.IsNullOrWhiteSpace(methodId) || !OpcUaHelper.TryParseNodeId(methodId, out _))
            {
                throw ScriptRuntimeException.BadArgument(1, "CallMethod", "Could not parse nodeId for the method is called on.");
            }

            return "";
        }

        [MoonSharpVisible(true)]
        public DynValue ReadValue(string nodeIdString)
        {
            if (string.IsNullOrWhiteSpace(nodeIdString) || !OpcUaHelper.TryParseNodeId(nodeIdString, out _))
            {
                throw ScriptRuntimeException.BadArgument(0, "ReadValue", "node id not valid");
            }

            return new DynValue();
        }

        [MoonSharpVisible(true)]
        public void WriteValue(string nodeIdString, object value)
        {
            if (string.IsNullOrWhiteSpace(nodeIdString) || !OpcUaHelper.TryParseNodeId(nodeIdString, out _))
            {
                throw ScriptRuntimeException.BadArgument(0, "WriteValue", "node id not valid");
            }
        }
    }
}
