/*
 * Publishes one value to an MQTT topic with a client created for that call alone, which connects,
 * publishes, disconnects and is disposed in that order. The broker login uses the fixed user name
 * "UserGroupKey" and, as password, the topic text before its first backslash. The cloud-hub path
 * adds TLS 1.2 on top of the same settings. Any failure is logged and swallowed, so callers
 * awaiting the task never see an exception.
 */
using MQTTnet;
using MQTTnet.Adapter;
using Obdenix.HUB.RuntimeWrapper.Database.HubModels;
using Obdenix.Common.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Formatter;
using MQTTnet.Diagnostics;
using System.Security.Authentication;

namespace Obdenix.HUB.RuntimeWrapper.Helpers
{
    class MqttVariableHelper
    {
        public async static Task SendMqttMessageAsync(MqttVariable variable, string value, string mqttServer, int port, bool cloudHub = false)
        {
            try
            {
                var topic = variable.Topic;
                // For topic group1\sensors\temp the key is group1; a topic with no backslash is
                // used whole.
                var userGroupKey = topic.Split('\\')[0];

                var factory = new MqttClientFactory();
                using (var mqttClient = factory.CreateMqttClient())
                {
                    MqttClientOptions options = null;
                    if(!cloudHub)
                    {
                        options = new MqttClientOptionsBuilder()
                            .WithTcpServer(mqttServer, port)
                            .WithCredentials("UserGroupKey", userGroupKey)
                            .Build();
                    }
                    else
                    {
                        options = new MqttClientOptionsBuilder()
                            .WithTcpServer(mqttServer, port)
                            .WithCredentials("UserGroupKey", userGroupKey)
                            .WithTlsOptions(o => o.UseTls().WithSslProtocols(SslProtocols.Tls12))
                            .Build();
                    }
                    
                    await mqttClient.ConnectAsync(options, CancellationToken.None);

                    var message = new MqttApplicationMessageBuilder()
                        .WithTopic(topic)
                        .WithPayload(value)
                        .Build();
                    await mqttClient.PublishAsync(message, CancellationToken.None);

                    var disconnectOptions = new MqttClientDisconnectOptions();
                    disconnectOptions.Reason = MqttClientDisconnectOptionsReason.NormalDisconnection;
                    // The client disconnects explicitly with a normal reason before the using
                    // block disposes it.
                    await mqttClient.DisconnectAsync(disconnectOptions, CancellationToken.None);
                }
            }
            catch (Exception ex)
            {
                // Only the last topic segment is logged, so the example topic above appears as
                // temp.
                Log.Error("Mqtt variable (" + variable.Topic.Split('\\').Last() + ") update could not be sent.", ex);
            }
        }
    }
}
