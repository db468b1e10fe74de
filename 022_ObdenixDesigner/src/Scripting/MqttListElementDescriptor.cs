/*
 * Pairs MqttListElementInfo with MqttListElementUserData through the connection list descriptor
 * base; the one-argument constructor makes the descriptor writable.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    internal class MqttListElementDescriptor : ConnectionListElementDescriptor<MqttListElementInfo, MqttListElementUserData>
    {
        public MqttListElementDescriptor(string name)
            : this(name, false)
        { }

        public MqttListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        { }
    }
}
