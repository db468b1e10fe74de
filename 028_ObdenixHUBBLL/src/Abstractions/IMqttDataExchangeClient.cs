/*
 * Declares the contract for an outbound MQTT client. It connects to a broker with a chosen auth
 * type, optional credentials and optional TLS certificates, publishes messages, and reports its
 * connection state.
 */
using Obdenix.HUB.Data.Common.Enums;

namespace Obdenix.HUB.BLL.Abstractions
{
    public interface IMqttDataExchangeClient
    {
        bool IsConnected { get; }
        byte[]? PendingServerCertificate { get; }
        Task<string> ConnectAsync(string brokerUrl, int port, MqttDataExchangeAuthType authType, string? username, string? password, byte[]? certificate, bool useTls, byte[]? serverCertificate = null, string? certificatePassword = null);
        Task DisconnectAsync();
        Task PublishAsync(string topic, string payload, MqttDataExchangeQoS qos, bool retain);
        /// <summary>
        /// Unlike PublishAsync, this returns void, so a caller can hand off a message without
        /// awaiting anything.
        /// </summary>
        void EnqueuePublish(string topic, string payload, MqttDataExchangeQoS qos, bool retain);
    }
}
