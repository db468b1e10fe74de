/*
 * Binds OPC UA list data to its script wrapper through the connection list descriptor; the
 * one-argument constructor creates a writable descriptor.
 */
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    internal class OpcUaListElementDescriptor : ConnectionListElementDescriptor<OpcUaListElementInfo, OpcUaListElementUserData>
    {
        public OpcUaListElementDescriptor(string name)
            : this(name, false) { }

        public OpcUaListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }
    }
}
