/*
 * Describes OPC UA list elements for scripts, pairing OpcUaListElement with
 * OpcUaListElementUserData. The one-argument constructor creates a writable descriptor by passing
 * isReadOnly as false.
 */
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Opc.Ua;
using Opc.Ua.Client;

namespace Obdenix.Runtime.Scripting
{
    public class OpcUaListElementDescriptor : ConnectionListElementDescriptor<OpcUaListElement, OpcUaListElementUserData>
    {
        public OpcUaListElementDescriptor(string name) : this(name, false)
        {
        }

        public OpcUaListElementDescriptor(string name, bool isReadOnly) : base(name, isReadOnly)
        {
        }
    }
}
