/*
 * Gives scripts an MQTT list element with publish, subscribe and enabled-state members. Subscribe
 * and Unsubscribe depend on the element's message type: for Simple they throw a MessageException
 * with a localized text, and for any other type they return true. PublishRetain calls Publish with
 * retain set to true. IsEnabled reads from the wrapped element.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.DataModels;
using Obdenix.Localization;

namespace Obdenix.Designer.Scripting
{
    internal class MqttListElementUserData : ConnectionListElementUserData<MqttListElementInfo>
    {
        public MqttListElementUserData(MqttListElementInfo value)
            : base(value)
        {
        }

        [MoonSharpVisible(true)]
        public bool Publish(string topic, string message, bool retain = false)
        {
            return true;
        }

        [MoonSharpVisible(true)]
        public bool PublishRetain(string topic, string message)
        {
            return this.Publish(topic, message, true);
        }

        [MoonSharpVisible(true)]
        public bool Subscribe(string topicFilter, string title)
        {
            // Dynamic subscriptions are rejected for the simple message type, even though nothing is
            // subscribed at design time.
            if (Value.MessageType == MqttMessageType.Simple)
                throw new MessageException(ResourcesHelper.GetValue("_General_DynamicSubscriptionsAreNotPossibleForMessageType_simple_"));

            return true;
        }

        [MoonSharpVisible(true)]
        public bool Unsubscribe(string title)
        {
            // Same guard as Subscribe, so both calls fail the same way on Simple lists.
            if (Value.MessageType == MqttMessageType.Simple)
                throw new MessageException(ResourcesHelper.GetValue("_General_DynamicSubscriptionsAreNotPossibleForMessageType_simple_"));

            return true;
        }

        [MoonSharpVisible(true)]
        public bool IsEnabled
        {
            get => Value.IsEnabled;
            set { }
        }
    }
}
