/*
 * Lets Lua scripts publish MQTT messages over the wrapped connection and reports success as a
 * boolean instead of throwing.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MQTTnet;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime.Scripting;

public class MqttConnectionUserData : ConnectionUserData<MqttConnection>
{
    public MqttConnectionUserData(MqttConnection connection) : base(connection)
    {
    }

    [MoonSharpVisible(true)]
    public bool Publish(string topic, string message, bool retainFlag = false)
    {
        MqttClientPublishResult? result = null;

        if (Value != null)
            result = Value.PublishAsync(topic, message, retainFlag).Result;

        // Only the Success reason code counts as a successful publish. Any other code is logged
        // together with its reason text, and a missing connection is logged separately; both
        // return false.
        if (result != null && result.ReasonCode == MqttClientPublishReasonCode.Success)
            return true;

        if (result != null)
        {
            Log.Warning($"MQTT-Publish for topic {topic} and message \"{message}\" failed.\r\n\r\n Reason Code: {result.ReasonCode}\r\nReason Message: {result.ReasonString}");
        }
        else
        {
            Log.Warning($"Could not execute MQTT-Publish for topic {topic} and message \"{message}\"");
        }

        return false;
    }

    [MoonSharpVisible(true)]
    public bool PublishRetain(string topic, string message)
    {
        return Publish(topic, message, true);
    }
}
