// Stand-in for the Azure IoT Hub device SDK (Microsoft.Azure.Devices.Client). The IoT Hub is a
// cloud service this machine cannot reach and is not rebuilt: the client keeps the connection
// string, sending completes without a hub to receive it, and receiving waits the given timeout and
// returns null (no cloud-to-device message).
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Azure.Devices.Client
{
    public enum TransportType { Amqp, Http1, Amqp_WebSocket_Only, Amqp_Tcp_Only, Mqtt, Mqtt_WebSocket_Only, Mqtt_Tcp_Only }

    public sealed class Message : IDisposable
    {
        private readonly byte[] _body;

        public Message() : this(Array.Empty<byte>()) { }

        public Message(byte[] byteArray) => _body = byteArray ?? Array.Empty<byte>();

        public string MessageId { get; set; }
        public string To { get; set; }
        public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public byte[] GetBytes() => _body;

        public void Dispose() { }
    }

    public sealed class MethodRequest
    {
        public MethodRequest(string name, byte[] data = null)
        {
            Name = name;
            Data = data ?? Array.Empty<byte>();
        }

        public string Name { get; }
        public byte[] Data { get; }
        public string DataAsJson => Data.Length == 0 ? null : Encoding.UTF8.GetString(Data);
    }

    public sealed class MethodResponse
    {
        public MethodResponse(int status) : this(null, status) { }

        public MethodResponse(byte[] result, int status)
        {
            Result = result;
            Status = status;
        }

        public byte[] Result { get; }
        public int Status { get; }
    }

    public delegate Task<MethodResponse> MethodCallback(MethodRequest methodRequest, object userContext);

    public sealed class DeviceClient : IDisposable
    {
        private readonly Dictionary<string, (MethodCallback Callback, object Context)> _methods = new();

        private DeviceClient(string connectionString, TransportType transportType)
        {
            ConnectionString = connectionString;
            TransportType = transportType;
        }

        public string ConnectionString { get; }
        public TransportType TransportType { get; }
        public uint OperationTimeoutInMilliseconds { get; set; } = 240000;

        public static DeviceClient CreateFromConnectionString(string connectionString, TransportType transportType)
        {
            if (string.IsNullOrWhiteSpace(connectionString) || !connectionString.Contains("HostName=", StringComparison.OrdinalIgnoreCase))
            {
                throw new FormatException("The connection string has no HostName.");
            }

            return new DeviceClient(connectionString, transportType);
        }

        public Task OpenAsync() => Task.CompletedTask;

        public Task CloseAsync() => Task.CompletedTask;

        public Task SendEventAsync(Message message) => Task.CompletedTask;

        public async Task<Message> ReceiveAsync(TimeSpan timeout)
        {
            await Task.Delay(timeout).ConfigureAwait(false);
            return null;
        }

        public Task CompleteAsync(Message message) => Task.CompletedTask;

        public Task SetMethodHandlerAsync(string methodName, MethodCallback methodHandler, object userContext)
        {
            _methods[methodName] = (methodHandler, userContext);
            return Task.CompletedTask;
        }

        public void Dispose() { }
    }
}
