/*
 * Exposes an MQTT list element to Lua scripts. Scripts can toggle it and publish messages, and
 * they can add or remove subscriptions identified by a title. Every call waits for the element's
 * async operation to finish. The results come back as booleans, and a missing element gives false.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MQTTnet;
using MQTTnet.Protocol;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime.Scripting;

public class MqttListElementUserData : ConnectionListElementUserData<MqttListElement>
{
    /// <summary>
    /// Reads and writes the element's own flag directly, so a script change takes effect on the
    /// shared element at once.
    /// </summary>
    [MoonSharpVisible(true)]
    public bool IsEnabled
    {
        get { return Value.IsEnabled; }
        set { Value.IsEnabled = value; }
    }

    public MqttListElementUserData(MqttListElement value): base(value)
    {
    }

    [MoonSharpVisible(true)]
    public bool Publish(string topic, string message, bool retainFlag = false)
    {
        MqttClientPublishResult? result = null;

        if (Value != null)
            result = Value.PublishAsync(topic, message, retainFlag).Result;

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

    /// <summary>
    /// Adds a subscription under the given title. qosLevel is cast straight to the MQTT
    /// quality-of-service enum, so 0, 1 and 2 select the three standard levels.
    /// </summary>
    [MoonSharpVisible(true)]
    public bool Subscribe(string topicFilter, string title, int qosLevel = 0, string datapath = null)
    {
        bool result = false;

        // A nil datapath from the script is replaced by an empty string before the call.
        if (Value != null)
            result = Value.AddDynamicSubscriptionAsync(topicFilter, title, (MqttQualityOfServiceLevel)qosLevel, datapath ?? string.Empty).Result;

        return result;
    }

    /// <summary>
    /// Removes the dynamic subscription that was added under this title and returns the element's
    /// result, or false when there is no element.
    /// </summary>
    [MoonSharpVisible(true)]
    public bool Unsubscribe(string title)
    {
        bool result = false;

        if (Value != null)
            result = Value.RemoveDynamicSubscriptionAsync(title).Result;

        return result;
    }
}
