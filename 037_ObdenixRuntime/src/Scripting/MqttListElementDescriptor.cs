/*
 * Registers MqttListElement for scripting through MqttListElementUserData; the one-argument
 * constructor creates a writable descriptor.
 */
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime.Scripting;

public class MqttListElementDescriptor : ConnectionListElementDescriptor<MqttListElement, MqttListElementUserData>
{
    public MqttListElementDescriptor(string name)
        : this(name, false)
    {
    }

    public MqttListElementDescriptor(string name, bool isReadOnly)
        : base(name, isReadOnly)
    {
    }
}
