// Stand-in for the Azure Event Hubs SDK (Microsoft.Azure.EventHubs and its .Processor namespace).
// The Event Hub and its storage account are cloud services this machine cannot reach and are not
// rebuilt: connection strings are checked, and sending and registering a processor fail as the
// real clients do when the namespace cannot be reached (EventHubsCommunicationException; the
// processor host's EventProcessorConfigurationException while it fetches the partition ids).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Microsoft.Azure.EventHubs
{
    public class EventHubsCommunicationException : Exception
    {
        public EventHubsCommunicationException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>No Event Hubs namespace can be reached from here.</summary>
        internal static EventHubsCommunicationException Unreachable(string endpoint) =>
            new EventHubsCommunicationException($"The Event Hubs namespace {endpoint} could not be reached.",
                new SocketException((int)SocketError.HostUnreachable));
    }

    public class EventData : IDisposable
    {
        public EventData(byte[] array) => Body = new ArraySegment<byte>(array ?? Array.Empty<byte>());

        public ArraySegment<byte> Body { get; }
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public void Dispose() { }
    }

    public class EventHubsConnectionStringBuilder
    {
        private readonly Dictionary<string, string> _parts;

        public EventHubsConnectionStringBuilder(string connectionString)
        {
            _parts = (connectionString ?? string.Empty)
                .Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2))
                .Where(p => p.Length == 2)
                .ToDictionary(p => p[0].Trim(), p => p[1].Trim(), StringComparer.OrdinalIgnoreCase);
            if (!_parts.ContainsKey("Endpoint"))
            {
                throw new ArgumentException("The connection string has no Endpoint.", nameof(connectionString));
            }
        }

        internal string Endpoint => _parts["Endpoint"];

        public string EntityPath
        {
            get => _parts.TryGetValue("EntityPath", out var value) ? value : null;
            set => _parts["EntityPath"] = value;
        }

        public override string ToString() => string.Join(";", _parts.Select(p => $"{p.Key}={p.Value}"));
    }

    public class EventHubClient
    {
        private readonly string _endpoint;

        private EventHubClient(string endpoint) => _endpoint = endpoint;

        public static EventHubClient CreateFromConnectionString(string connectionString) =>
            new EventHubClient(new EventHubsConnectionStringBuilder(connectionString).Endpoint);

        public Task SendAsync(EventData eventData) => Task.FromException(EventHubsCommunicationException.Unreachable(_endpoint));

        public Task CloseAsync() => Task.CompletedTask;
    }

    public class PartitionReceiver
    {
        public const string DefaultConsumerGroupName = "$Default";
    }
}

namespace Microsoft.Azure.EventHubs.Processor
{
    public enum CloseReason { LeaseLost, Shutdown }

    public class PartitionContext
    {
        public string PartitionId { get; set; }

        public Task CheckpointAsync() => Task.CompletedTask;
    }

    public interface IEventProcessor
    {
        Task OpenAsync(PartitionContext context);
        Task CloseAsync(PartitionContext context, CloseReason reason);
        Task ProcessEventsAsync(PartitionContext context, IEnumerable<EventData> messages);
        Task ProcessErrorAsync(PartitionContext context, Exception error);
    }

    public interface IEventProcessorFactory
    {
        IEventProcessor CreateEventProcessor(PartitionContext context);
    }

    public class EventProcessorOptions
    {
        public static EventProcessorOptions DefaultOptions => new EventProcessorOptions();
    }

    public class EventProcessorConfigurationException : Exception
    {
        public EventProcessorConfigurationException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class EventProcessorHost
    {
        private readonly string _endpoint;

        public EventProcessorHost(string eventHubPath, string consumerGroupName, string eventHubConnectionString, string storageConnectionString, string leaseContainerName)
        {
            _endpoint = new EventHubsConnectionStringBuilder(eventHubConnectionString).Endpoint;
        }

        /// <summary>The host first asks the hub for its partitions; no hub answers here.</summary>
        public Task RegisterEventProcessorFactoryAsync(IEventProcessorFactory factory, EventProcessorOptions processorOptions) =>
            Task.FromException(new EventProcessorConfigurationException("Encountered error while fetching the list of EventHub PartitionIds",
                EventHubsCommunicationException.Unreachable(_endpoint)));

        public Task UnregisterEventProcessorAsync() => Task.CompletedTask;
    }
}
