/*
 * Publishes one MQTT message carrying a value to a variable's topic, opening a new client
 * connection for the call and disconnecting afterwards. The broker login uses the literal username
 * "UserGroupKey", with the topic's first backslash-separated segment as the password. MQTT 5 is
 * requested only when user properties are supplied, because user properties exist only in that
 * protocol version.
 */
using MQTTnet;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.Helpers;

public class MqttVariableHelper
{
    public static async Task SendMqttMessage(MqttVariable variable, string value, string mqttServer, int port,
        IDictionary<string, string> userProperties = null)
    {
        string topic = variable.Topic;

        // For a topic "groupA\sensor" this yields "groupA"; a topic with no backslash yields the
        // whole topic.
        string userGroupKey = topic.Split('\\')[0];

        MqttClientFactory factory = new MqttClientFactory();
        var mqttClient = factory.CreateMqttClient();

        try
        {
            MqttClientOptionsBuilder optionsBuilder = new MqttClientOptionsBuilder()
                .WithTcpServer(mqttServer, port)
                .WithCredentials("UserGroupKey", userGroupKey);
            
            // A null or empty dictionary leaves the client's default protocol version in place.
            if ((userProperties?.Count ?? 0) > 0)
                optionsBuilder.WithProtocolVersion(MQTTnet.Formatter.MqttProtocolVersion.V500);
            
            var mqttOptions = optionsBuilder.Build();

            await mqttClient.ConnectAsync(mqttOptions);

            var payload = value;
            
            var messageBuilder = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(payload);

            if (userProperties != null)
            {
                foreach (KeyValuePair<string, string> userProperty in userProperties)
                {
                    messageBuilder.WithUserProperty(userProperty.Key, userProperty.Value);
                }
            }

            var message = messageBuilder.Build();
            
            
            await mqttClient.PublishAsync(message);

            await mqttClient.DisconnectAsync();
        }
        finally
        {
            // Runs even when connect or publish throws; the exception still propagates to the
            // caller.
            mqttClient?.Dispose();
        }
    }
}
