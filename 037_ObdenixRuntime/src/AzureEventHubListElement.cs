/*
 * Receives messages from an Azure event hub, keeps the latest ones as rows of this list element,
 * and can also send messages to the same hub. SetupOverrideAsync checks the settings read by
 * LoadDataFromXml, registers the optional script, builds a sending client and an
 * EventProcessorHost, and registers this object as the processor factory. The host then calls the
 * IEventProcessor methods on this same instance for every partition. ProcessEventsAsync turns each
 * message into a Timestamp/Message row, trims Items to QueueSize and runs the script once per
 * message. CleanupOverrideAsync closes the client and unregisters the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Azure.EventHubs;
using Microsoft.Azure.EventHubs.Processor;
using Obdenix.Common;
using Obdenix.Common.Core.ThreadHandling;
using Obdenix.Common.Logging;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime
{
    /// <summary>
    /// One instance acts as its own processor factory and as the processor for each partition, so
    /// all partition callbacks share the fields below, including Items and _lock.
    /// </summary>
    public class AzureEventHubListElement : ListElement, IEventProcessorFactory, IEventProcessor
    {
        /// <summary>
        /// Set from ScriptHelper.AddScriptForDataElement during setup and stays null when Script is
        /// empty; ProcessEventsAsync uses it only when Script is set.
        /// </summary>
        private string _scriptFuncName;
        /// <summary>
        /// Used only by the SendEvent overloads, while receiving goes through _eventProcessorHost;
        /// it is created in SetupOverrideAsync, so sending relies on setup having run.
        /// </summary>
        private EventHubClient _eventHubClient;
        private EventProcessorHost _eventProcessorHost;


        public string EventHubConnectionString { get; set; }

        public string EventHubEntityPath { get; set; }

        public string StorageConnectionString { get; set; }

        public string StorageContainerName { get; set; }
        /// <summary>
        /// Largest number of rows kept in Items; values below 1 are replaced by 15 during setup.
        /// </summary>
        public int QueueSize { get; set; }

        public string Script { get; set; }

        protected override async Task SetupOverrideAsync()
        {
            await base.SetupOverrideAsync();
            // Validate runs before anything is built, so a missing setting throws
            // InvalidOperationException before any script is registered or connection is made.
            Validate();

            if (QueueSize < 1)
                QueueSize = 15;

            if (Script.IsNotNullOrEmpty())
                _scriptFuncName = await ScriptHelper.AddScriptForDataElement(GetType().Name, Name, new[] {"message"}, Script);


            // The client needs the entity path inside its connection string, so the builder adds
            // EventHubEntityPath to it; the host below takes the path as a separate argument
            // instead.
            var builder = new EventHubsConnectionStringBuilder(EventHubConnectionString)
            {
                EntityPath = EventHubEntityPath
            };

            _eventHubClient = EventHubClient.CreateFromConnectionString(builder.ToString());
            // Uses the default consumer group, with partition leases and checkpoints kept in
            // StorageContainerName of the storage account.
            _eventProcessorHost = new EventProcessorHost(
                EventHubEntityPath, PartitionReceiver.DefaultConsumerGroupName,
                            EventHubConnectionString, StorageConnectionString, StorageContainerName);

            var entProcFactory = (IEventProcessorFactory)this;
            // After registration the host calls CreateEventProcessor, OpenAsync and
            // ProcessEventsAsync for the partitions it takes.
            await _eventProcessorHost.RegisterEventProcessorFactoryAsync(entProcFactory, EventProcessorOptions.DefaultOptions);
        }

        protected override async Task CleanupOverrideAsync()
        {
            await base.CleanupOverrideAsync();

            // Each shutdown step has its own try block, so a failure while closing the client is
            // logged and the host still unregisters its processor.
            try
            {
                if (_eventHubClient != null)
                {
                    await _eventHubClient.CloseAsync();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            try
            {
                if (_eventProcessorHost != null)
                {
                    await _eventProcessorHost.UnregisterEventProcessorAsync();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Checks the four settings in this order and throws InvalidOperationException for the
        /// first one that is null or empty; QueueSize and Script are optional.
        /// </summary>
        protected void Validate()
        {
            if (EventHubConnectionString.IsNullOrEmpty())
            {
                throw new InvalidOperationException($"EventHubConnectionString is not defined for Azure Event Hub data source.");
            }

            if (EventHubEntityPath.IsNullOrEmpty())
            {
                throw new InvalidOperationException($"EventHubEntityPath is not defined for Azure Event Hub data source.");
            }

            if (StorageConnectionString.IsNullOrEmpty())
            {
                throw new InvalidOperationException($"StorageConnectionString is not defined for Azure Event Hub data source.");
            }

            if (StorageContainerName.IsNullOrEmpty())
            {
                throw new InvalidOperationException($"StorageContainerName is not defined for Azure Event Hub data source.");
            }
        }

        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            // Script comes from an attribute and the rest from child elements matched by exact,
            // case-sensitive local name; unknown children are ignored and a repeated child
            // overwrites the earlier value.
            Script = element.AttributeValueOrDefault("Script");
            foreach (var part in element.Elements())
            {
                if (part.Name.LocalName.Equals("EventHubConnectionString", StringComparison.Ordinal))
                {
                    EventHubConnectionString = part?.Value;
                }
                else if (part.Name.LocalName.Equals("EventHubEntityPath", StringComparison.Ordinal))
                {
                    EventHubEntityPath = part?.Value;
                }
                else if (part.Name.LocalName.Equals("StorageConnectionString", StringComparison.Ordinal))
                {
                    StorageConnectionString = part?.Value;
                }
                else if (part.Name.LocalName.Equals("StorageContainerName", StringComparison.Ordinal))
                {
                    StorageContainerName = part?.Value;
                }
                else if (part.Name.LocalName.Equals("QueueSize", StringComparison.Ordinal))
                {
                    // 15 is passed to AsInteger as the fallback value, and SetupOverrideAsync also
                    // lifts any value below 1 to 15.
                    QueueSize = (part?.Value ?? string.Empty).AsInteger(15);
                }

            }
        }

        public static AzureEventHubListElement FromXml(XElement element)
        {
            return DataElement.FromXml(new AzureEventHubListElement(), element, "AzureEventHubList");
        }


        /// <summary>
        /// Returns this same object for every partition, which is why ProcessEventsAsync serializes
        /// its work with _lock.
        /// </summary>
        public IEventProcessor CreateEventProcessor(PartitionContext context)
        {
            return this;
        }

        public Task OpenAsync(PartitionContext context)
        {
            Log.Verbose(LogMessagesHelper.VerboseObject("OpenAsync", this, "PartitionId=" + context.PartitionId));
            return Task.CompletedTask;
        }

        public Task CloseAsync(PartitionContext context, CloseReason reason)
        {
            Log.Verbose(LogMessagesHelper.VerboseObject("CloseAsync", this, "PartitionId=" + context.PartitionId, "Reason=" + reason));
            return Task.CompletedTask;
        }

        public Task ProcessErrorAsync(PartitionContext context, Exception error)
        {
            // Errors reported by the host are only logged at verbose level and are not rethrown.
            Log.Verbose(LogMessagesHelper.VerboseObject("ProcessErrorAsync", this, "PartitionId=" + context.PartitionId, "Error=" + error.Message));

            return Task.CompletedTask;
        }

        private readonly AsyncLock _lock = new AsyncLock();

        public async Task ProcessEventsAsync(PartitionContext context, IEnumerable<EventData> messages)
        {
            Log.Verbose(LogMessagesHelper.VerboseObject("ProcessEventsAsync", this, "PartitionId=" + context.PartitionId));

            // The lock lets only one partition's batch at a time enter the dispatcher call, since
            // all partitions write the same Items.
            using (await _lock.LockAsync())
            {
                await DispatcherHelper.RunAsyncWithHighPriorityAsync(new Action(async () =>
                {
                    try
                    {
                        foreach (var eventData in messages)
                        {
                            // The row timestamp is the local time at which the message is
                            // processed, formatted down to milliseconds, not a time carried in the
                            // event.
                            var dataTimestamp = DateTime.Now.ToString("yyyyMMdd-HHmmss.fff");

                            // Body is an ArraySegment, so only Count bytes starting at Offset are
                            // decoded as UTF-8.
                            var data = Encoding.UTF8.GetString(eventData.Body.Array, eventData.Body.Offset, eventData.Body.Count);

                            var currentItems = new List<ObjectElement>();

                            // Copies the newest QueueSize - 1 existing rows in their original
                            // order, leaving room for the new row. With QueueSize 15 and 20 rows,
                            // rows 6 to 19 are kept and the new row makes 15; with QueueSize 1 no
                            // old row is kept.
                            var p = Items.Count;
                            var c = QueueSize - 1;
                            while (p > 0 && c > 0)
                            {
                                c--;
                                currentItems.Insert(0, Items[--p]);
                            }

                            var elemCollection = new ObjectElementCollection();
                            foreach (var currentItem in currentItems)
                            {
                                elemCollection.Add(currentItem);
                            }

                            var newRow = new ObjectElement();
                            // The Timestamp and Message columns must exist in Columns for the row
                            // to be built.
                            newRow.Add(Columns["Timestamp"].CreateProperty(dataTimestamp));
                            newRow.Add(Columns["Message"].CreateProperty(data));

                            elemCollection.Add(newRow);

                            // Items is replaced once per message, so in a batch of several
                            // messages the list is trimmed after each one.
                            Items = elemCollection;

                            if (!Script.IsNullOrEmpty())
                            {
                                var app = RuntimeApplication.Current;
                                app.CheckAccess(RA.Data);
                                var dataAccess = RuntimeApplication.Current.Data;

                                var messageContext = new AzureEventHubMessageContext(dataTimestamp, data);
                                // The script receives the same timestamp and text as the row just
                                // added, and by then Items already holds that row.
                                await ScriptHelper.EvalFuncAsync(_scriptFuncName, new AzureEventHubMessageUserData(messageContext)).ConfigureAwait(true);
                            }
                        }

                        // Update runs once after the whole batch rather than per message; an
                        // exception in the loop skips it and is logged instead of thrown.
                        Update();
                    }
                    catch (Exception e)
                    {
                        Log.Error(e);
                    }
                    
                    // The checkpoint is requested after the try block, so it is reached whether or
                    // not processing failed.
                    context.CheckpointAsync();

                }));
            }
        }
        
        public void SendEvent(string message)
        {
            // A null message is sent as an empty body.
            this.SendEvent(new EventData(Encoding.UTF8.GetBytes(message ?? string.Empty)));
        }

        public void SendEvent(string message, IDictionary<string, string> messageProperties)
        {
            var eventData = new EventData(Encoding.UTF8.GetBytes(message ?? string.Empty));

            // A null property dictionary is treated as empty, so the event is sent without
            // properties.
            foreach (var messageProperty in messageProperties ?? new Dictionary<string, string>())
            {
                eventData.Properties.Add(messageProperty.Key, messageProperty.Value);
            }

            SendEvent(eventData);
        }

        /// <summary>
        /// Send failures are caught and logged; the caller gets neither a result nor an exception.
        /// </summary>
        public async void SendEvent(EventData eventData)
        {
            try
            {
                await _eventHubClient.SendAsync(eventData.GetOrThrowIfNull(nameof(eventData)));
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }
    }
}
