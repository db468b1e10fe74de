// Stand-in for the Azure IoT Hub device SDK (Microsoft.Azure.Devices.Client). The IoT Hub is a
// cloud service this machine cannot reach and is not rebuilt: the client checks the connection
// string, and every call that needs the hub (open, send, receive, complete, method handler) fails
// as the real client does when its hub cannot be reached, with IotHubCommunicationException
// "Transient network error occurred, please retry."; receiving first waits out its timeout.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Microsoft.Azure.Devices.Client.Exceptions
{
    public sealed class IotHubCommunicationException : Exception
    {
        public IotHubCommunicationException(string message, Exception innerException) : base(message, innerException) { }
    }
}

namespace Microsoft.Azure.Devices.Client
{
    using Microsoft.Azure.Devices.Client.Exceptions;

    public enum TransportType { Amqp, Http1, Amqp_WebSocket_Only, Amqp_Tcp_Only, Mqtt, Mqtt_WebSocket_Only, Mqtt_Tcp_Only }

    public sealed class Message : IDisposable
    {
        private readonly byte[] _body;

        public Message(byte[] byteArray) => _body = byteArray ?? Array.Empty<byte>();

        public string MessageId { get; set; }
        public string To { get; set; }
        public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public byte[] GetBytes() => _body;

        public void Dispose() { }
    }

    /// <summary>A direct method call from the hub; with no hub none arrives.</summary>
    public sealed class MethodRequest
    {
        private readonly byte[] _data = Array.Empty<byte>();

        private MethodRequest()
        {
        }

        public string DataAsJson => _data.Length == 0 ? null : Encoding.UTF8.GetString(_data);
    }

    /// <summary>The answer to a direct method; with no hub nothing carries it back.</summary>
    public sealed class MethodResponse
    {
        public MethodResponse(int status)
        {
        }

        public MethodResponse(byte[] result, int status)
        {
        }
    }

    public delegate Task<MethodResponse> MethodCallback(MethodRequest methodRequest, object userContext);

    public sealed class DeviceClient : IDisposable
    {
        private DeviceClient()
        {
        }

        public uint OperationTimeoutInMilliseconds { get; set; } = 240000;

        public static DeviceClient CreateFromConnectionString(string connectionString, TransportType transportType)
        {
            if (string.IsNullOrWhiteSpace(connectionString) || !connectionString.Contains("HostName=", StringComparison.OrdinalIgnoreCase))
            {
                throw new FormatException("The connection string has no HostName.");
            }

            return new DeviceClient();
        }

        /// <summary>No hub answers here: the error the real client gives when it cannot reach its hub.</summary>
        private IotHubCommunicationException Unreachable() =>
            new IotHubCommunicationException("Transient network error occurred, please retry.",
                new SocketException((int)SocketError.HostUnreachable));

        public Task OpenAsync() => Task.FromException(Unreachable());

        public Task CloseAsync() => Task.CompletedTask;

        public Task SendEventAsync(Message message) => Task.FromException(Unreachable());

        /// <summary>No message can come: the wait runs out and the hub is reported unreachable.</summary>
        public async Task<Message> ReceiveAsync(TimeSpan timeout)
        {
            await Task.Delay(timeout).ConfigureAwait(false);
            throw Unreachable();
        }

        public Task CompleteAsync(Message message) => Task.FromException(Unreachable());

        public Task SetMethodHandlerAsync(string methodName, MethodCallback methodHandler, object userContext) => Task.FromException(Unreachable());

        public void Dispose() { }
    }
}
