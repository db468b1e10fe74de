/*
 * Gives scripts an MQTT connection object with Publish and PublishRetain. PublishRetain is Publish
 * with retain set to true, and both return true.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer.Scripting
{
    internal class MqttConnectionUserData : ConnectionUserData<MqttConnectionInfo>
    {
        public MqttConnectionUserData(MqttConnectionInfo connection)
            : base(connection)
        { }

        [MoonSharpVisible(true)]
        public bool Publish(string topic, string message, bool retain = false)
        {
            return true;
        }

        [MoonSharpVisible(true)]
        public bool PublishRetain(string topic, string message)
        {
            return Publish(topic, message, true);
        }
    }
}
