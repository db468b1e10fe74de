// Stand-in for the Azure Event Hubs SDK (Microsoft.Azure.EventHubs and its .Processor namespace).
// The Event Hub and its storage account are cloud services this machine cannot reach and are not
// rebuilt: sending completes without a hub to receive it, and a registered processor host
// delivers no events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.Azure.EventHubs
{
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

        public string EntityPath
        {
            get => _parts.TryGetValue("EntityPath", out var value) ? value : null;
            set => _parts["EntityPath"] = value;
        }

        public override string ToString() => string.Join(";", _parts.Select(p => $"{p.Key}={p.Value}"));
    }

    public class EventHubClient
    {
        private EventHubClient(string connectionString) => ConnectionString = connectionString;

        public string ConnectionString { get; }

        public static EventHubClient CreateFromConnectionString(string connectionString) =>
            new EventHubClient(new EventHubsConnectionStringBuilder(connectionString).ToString());

        public Task SendAsync(EventData eventData) => Task.CompletedTask;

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

    public class EventProcessorHost
    {
        public EventProcessorHost(string eventHubPath, string consumerGroupName, string eventHubConnectionString, string storageConnectionString, string leaseContainerName)
        {
            EventHubPath = eventHubPath;
        }

        public string EventHubPath { get; }

        public Task RegisterEventProcessorFactoryAsync(IEventProcessorFactory factory, EventProcessorOptions processorOptions) => Task.CompletedTask;

        public Task UnregisterEventProcessorAsync() => Task.CompletedTask;
    }
}
