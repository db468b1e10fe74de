using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Opc.Ua;
using Opc.Ua.Client;
using Obdenix.Runtime.ConnectionManager;
using static System.Enum;

namespace Obdenix.Runtime
{

    /// <summary>
    /// OPC UA data source for a dashboard table. MessageType chooses the row layout: Simple uses
    /// one row of columns, Advanced a newest-first queue of QueueSize rows, and Dynamic one row per
    /// subscribed NodeId.
    /// </summary>
    public class OpcUaListElement : ReloadableListElement
    {
        #region Fields
        /// <summary>
        /// Store if Initialization Process is finished to prevent unwanted Subscription changes
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Prevents that listening is started multiple times
        /// </summary>
        private bool _listeningStarted;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the maximum number of rows kept in the queue.
        /// </summary>
        public int QueueSize
        {
            get => _queueSize;
            set => SetProperty(value, ref _queueSize, nameof(QueueSize));
        }

        private int _queueSize;

        /// <summary>
        /// Gets or sets the MessageType of the list.
        /// </summary>
        public OpcUaMessageType MessageType
        {
            get => _messageType;
            set => SetProperty(value, ref _messageType, nameof(MessageType));
        }

        private OpcUaMessageType _messageType;

        /// <summary>
        /// Gets or sets the communication information.
        /// </summary>
        public OpcUaListElementCommunication CommunicationInformation
        {
            get => _communicationInformation;
            set => SetProperty(value, ref _communicationInformation, nameof(CommunicationInformation));
        }

        private OpcUaListElementCommunication? _communicationInformation;

        /// <summary>
        /// Gets the underlying OPC UA connection.
        /// </summary>
        public new OpcUaConnection Connection => base.Connection as OpcUaConnection;
        #endregion

        #region Constructor

        public OpcUaListElement()
        {
            RefreshedEventArgName = "e";
            _initialized = false;

            PropertyChanged += OnSelfPropertyChanged;
        }
        #endregion

        #region private Functions

        /// <summary>
        /// Starts or stops listening when IsEnabled changes. Variables mode is skipped because it
        /// is driven by reloads. The old value is taken to be the opposite of the new one.
        /// </summary>
        private void OnSelfPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //if everything is already initialized, a usual listening response to changes in IsEnabled property
            if (e.PropertyName == nameof(IsEnabled) &&
                IsVariablesMode == false)
            {
                // Fire-and-forget call; errors are caught and logged inside EnabledChangedAsync.
                _ = EnabledChangedAsync(IsEnabled, currentValue: !IsEnabled);
            }
        }

        /// <summary>
        /// Initializes the rows and marks the setup as finished, after the other setup methods had been processed
        /// </summary>
        protected override async Task SetupOverrideAsync()
        {
            // Rows must exist before the base setup runs, and _initialized is set only afterwards,
            // so earlier IsEnabled changes do not start listening.
            InitializeData();
            
            await base.SetupOverrideAsync().ConfigureAwait(false);

            //indicate that all initialization processes finished
            _initialized = true;
        }

        /// <summary>
        /// Builds one template row with a typed default for each column: 0 for numbers, false for
        /// booleans, and "" for everything else.
        /// </summary>
        private void InitializeData()
        {
            var column = new ObjectElement
            {
                Name = "OpcUaSimpleRow",
            };

            foreach (var listElementColumn in Columns)
            {
                var columnName = listElementColumn.Name;

                var newValue = listElementColumn.DataType switch
                {
                    ListElementColumnDataType.Number => new NumberElement()
                    {
                        Name = columnName,
                        Value = 0d
                    } as DataElement,
                    ListElementColumnDataType.Boolean => new BooleanElement()
                    {
                        Name = columnName,
                        Value = false
                    },
                    _ => new StringElement()
                    {
                        Name = columnName,
                        Value = ""
                    }
                };

                column.Add(newValue);
            }

            switch (MessageType)
            {
                case OpcUaMessageType.Simple:
                    // Dynamic adds nothing here; its rows are created per node by
                    // InitializeDatarow.
                    Items.Add(column);
                    break;
                case OpcUaMessageType.Advanced:
                    for (var i = 0; i < QueueSize; i++)
                        Items.Add(column);
                    break;
            }
        }

        /// <summary>
        /// Adds a row for nodeId only in Dynamic mode and only if no row for it exists yet, so a
        /// repeated call does not add a duplicate.
        /// </summary>
        internal void InitializeDatarow(string nodeId)
        {
            if (MessageType != OpcUaMessageType.Dynamic ||
                Items.Any(d => d != null && d.GetDataElement("NodeId").Value.Equals(nodeId)))
            {
                return;
            }
            
            var column = new ObjectElement();

            column.Add(Columns["Timestamp"].CreateProperty(string.Empty));
            column.Add(Columns["NodeId"].CreateProperty(nodeId));
            column.Add(Columns["Message"].CreateProperty(string.Empty));

            Items.Add(column);
        }

        /// <summary>
        /// Triggers functionality when Enabled Property is changed
        /// </summary>
        /// <param name="newValue">new boolean value</param>
        /// <param name="currentValue">current boolean value</param>
        private async Task EnabledChangedAsync(bool newValue, bool currentValue)
        {
            try
            {
                // Changes that arrive before setup finishes are dropped; ReloadOverrideAsync does
                // the first start instead.
                if (!_initialized)
                    return;   //do not process anything  before Setup is finished

                if (newValue && !currentValue)
                {
                    //true is the new value, but not active before, so start listening
                    await Connection.StartListeningAsync(this).ConfigureAwait(false);
                }
                else if (!newValue & currentValue)
                {
                    //false is new value and true was active, so stop listening
                    await Connection.StopListeningAsync(this).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Common.Logging.Log.Error(ex);
            }
        }

        /// <summary>
        /// Resolve Connection to give request to subscribe a node
        /// </summary>
        /// <param name="nodeIdString">Identifier of the node that should be subscribed</param>
        /// <returns>Returns if subscribing succeeded</returns>
        /// <exception cref="Exception">Thrown if underlying Connection could not be resolved</exception>
        public async Task<bool> SubscribeNode(string nodeIdString)
        {
            var client = Connection?.Client;

            if (client == null)
                throw new Exception($"Dynamic subscribing for datasource '{Name}' not possible. Underlying connection not found.");

            if (MessageType == OpcUaMessageType.Dynamic || MessageType == OpcUaMessageType.Advanced)
            {
                var nodeId = NodeId.Parse(nodeIdString);
                
                return await client.SubscribeNodeAsync(this, nodeId).ConfigureAwait(false);
            }
            throw new Exception("Subscribing at runtime is only possible if the 'dynamic' or 'advanced' message type is used.");
        }


        /// <summary>
        /// Resolve Connection to give request to unsubscribe a node
        /// </summary>
        /// <param name="nodeIdString">Identifier of the node that should be unsubscribed</param>
        /// <returns>Returns if unsubscribing succeeded</returns>
        /// <exception cref="Exception">Thrown if underlying Connection could not be resolved</exception>
        public async Task<bool> UnsubscribeNode(string nodeIdString)
        {
            var client = Connection?.Client;

            if (client == null)
                throw new Exception($"Dynamic unsubscribing for datasource '{Name}' not possible. Underlying connection not found.");

            if (MessageType == OpcUaMessageType.Dynamic || MessageType == OpcUaMessageType.Advanced)
            {
                var result = await client.UnsubscribeNodeAsync(this, NodeId.Parse(nodeIdString)).ConfigureAwait(false);

                // Only Dynamic mode keeps one row per node, so its row is removed after a
                // successful unsubscribe. The id is matched against the text as passed in.
                if (result == true && 
                    MessageType == OpcUaMessageType.Dynamic)
                {
                    ObjectElement foundItem = null;
                    
                    foreach (var currentDataElement in Items)
                    {
                        if(currentDataElement.GetDataElement("NodeId").Value.Equals(nodeIdString))
                        {
                            foundItem = currentDataElement;
                            break;
                        }
                    }
                    
                    if (foundItem != null)
                        Items.Remove(foundItem);
                }

                return result;
            }
            throw new Exception("Unsubscribing at runtime is only possible if the 'dynamic' or 'advanced' message type is used.");
        }

        /// <summary>
        /// Updates the items.
        /// </summary>
        /// <param name="message">The message.</param>
        public void UpdateItemsSimple(NodeId nodeId, object? message)
        {
            var triggerChangedEventValue = Items.TriggerChangedEvent;
            //by setting flag to false, no refreshed event will be send
            //main reason: if added, it would cause a deadlock of notifications because it's send from Event:MonitoringNotification
            Items.TriggerChangedEvent = false;

            try
            {
                var itemsForNodeId = CommunicationInformation.ItemCollection.GetItemsByNodeId(nodeId);

                var changedColumnNames = new List<string>();

                foreach (var currentItem in itemsForNodeId)
                {
                    var value = OpcUaHelper.GetValueFromMessage(message, currentItem);

                    try
                    {
                        if (Items.Count == 0)
                        {
                            var newRow = new ObjectElement
                            {
                                Name = "OpcUaSimpleRow",
                            };

                            foreach (var listElementColumn in Columns)
                            {
                                var newValue = string.Empty as object;

                                // Only the column matching this item gets the value; every other
                                // column of a new row starts as an empty string.
                                if (listElementColumn.Name.Equals(currentItem.Title, StringComparison.InvariantCulture))
                                    newValue = value ?? string.Empty;

                                newRow.Add(listElementColumn.CreateProperty(newValue));
                            }

                            changedColumnNames.Add(currentItem.Title);

                            Items.AddOrUpdate(newRow);
                        }
                        else
                        {
                            var currentRow = Items.First();

                            if (currentRow != null)
                            {
                                var targetColumn = currentRow.GetDataElement(currentItem.Title);

                                if (targetColumn == null)
                                {
                                    Common.Logging.Log.Error($"No column with matching name found for '{currentItem.Title}'. To solve this try the listener in the Obdenix Designer and refresh the columns of associated controls.");
                                    // A missing column is skipped after logging, so the remaining
                                    // items for this node still update.
                                    continue;
                                }

                                //Is the value a valid value?
                                targetColumn.SetValue(value);

                                changedColumnNames.Add(currentItem.Title);
                                Items.AddOrUpdate(currentRow);
                            }
                            else
                            {
                                Common.Logging.Log.Error($"Could not update data for OPC UA datasource {Name}.");
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        Common.Logging.Log.Error(ex);
                    }
                }

                // One notification per message lists every column that changed for the node.
                Update(new OpcUaPropertyChangedEventArgs(Name, nodeId.ToString(), changedColumnNames.ToArray(), message ?? string.Empty));

            }
            finally
            {
                // Restores the caller's flag even if an update throws.
                Items.TriggerChangedEvent = triggerChangedEventValue;
            }
        }

        /// <summary>
        /// Updates the existing row for nodeId. A node without a row is not added, though the
        /// change is still reported through Update.
        /// </summary>
        public void UpdateItemsDynamic(string timestamp, NodeId nodeId, object? message)
        {
            var triggerChangedEventValue = Items.TriggerChangedEvent;
            //by setting flag to false, no refreshed event will be send
            //main reason: if added, it would cause a deadlock of notifications because it's send from Event:MonitoringNotification
            Items.TriggerChangedEvent = false;

            try
            {
                ObjectElement foundItem = null;
            
                foreach (var currentDataElement in Items)
                {
                    if(currentDataElement.GetDataElement("NodeId").Value.Equals(nodeId.ToString()))
                    {
                        foundItem = currentDataElement;
                        break;
                    }
                }

                var value = OpcUaHelper.GetBestFitValueFromMessage(message);

                if (foundItem != null)
                {
                    foundItem.GetDataElement("Timestamp")?.SetValue(timestamp);
                    foundItem.GetDataElement("Message")?.SetValue(value);

                    Items.AddOrUpdate(foundItem);
                }

                Update(new OpcUaPropertyChangedEventArgs(Name, nodeId.ToString(), value));
            }
            finally
            {
                Items.TriggerChangedEvent = triggerChangedEventValue;
            }
        }

        /// <summary>
        /// Inserts the newest value at the top and trims the oldest row. For example, with
        /// QueueSize 15 and 16 rows, row index 15 is removed. A QueueSize of 0 or less lets the
        /// list grow without limit.
        /// </summary>
        public void UpdateItemsAdvanced(string timestamp, NodeId nodeId, object? message)
        {
            var triggerChangedEventValue = Items.TriggerChangedEvent;
            //by setting flag to false, no refreshed event will be send
            //main reason: if added, it would cause a deadlock of notifications because it's send from Event:MonitoringNotification
            Items.TriggerChangedEvent = false;

            try
            {
                var newRow = new ObjectElement();
                var value = OpcUaHelper.GetBestFitValueFromMessage(message);

                newRow.Add(Columns["Timestamp"].CreateProperty(timestamp));
                newRow.Add(Columns["NodeId"].CreateProperty(nodeId.ToString()));
                newRow.Add(Columns["Message"].CreateProperty(value));

                Items.Insert(0, newRow);

                if (QueueSize > 0 && Items.Count > QueueSize)
                    Items.RemoveAt(Items.Count - 1);

                Update(new OpcUaPropertyChangedEventArgs(Name, nodeId.ToString(), value));
            }
            finally
            {
                Items.TriggerChangedEvent = triggerChangedEventValue;
            }
        }
        #endregion

        /// <summary>
        /// Loads the data from XML element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            foreach (var e in element.Elements())
            {
                if (e.Name.LocalName.Equals(nameof(QueueSize), StringComparison.InvariantCulture))
                    QueueSize = (e?.Value ?? string.Empty).AsInteger(15);
                else if (e.Name.LocalName.Equals(nameof(MessageType), StringComparison.InvariantCulture))
                    MessageType = Parse<OpcUaMessageType>(e?.Value ?? "Advanced");
                else if (e.Name.LocalName.Equals(nameof(CommunicationInformation), StringComparison.InvariantCulture))
                    CommunicationInformation = OpcUaListElementCommunication.FromXml(e);
                else if (e.Name.LocalName.Equals(nameof(IsEnabled), StringComparison.InvariantCultureIgnoreCase))
                    IsEnabled = (e?.Value ?? string.Empty).AsBoolean(true);
            }

            // Must run after CommunicationInformation is loaded, because the reload mode depends
            // on its type.
            SyncReloadSettingsFromCommunication();
        }

        /// <summary>
        /// Copies over reload settings from communication instance, so that the internal
        /// DataSource Reloading feature of the framework can mess with these values.
        /// </summary>
        private void SyncReloadSettingsFromCommunication()
        {
            // Variables mode copies its interval and switches to automatic reload unless reloading
            // is disabled. Any other communication type marks reloading invalid, and null changes
            // nothing.
            switch (CommunicationInformation)
            {
                case OpcUaListElementVariables variables:
                    ReloadInterval =
                        variables.ReloadInterval.ToString(CultureInfo.InvariantCulture);

                    if (ReloadState != Common.DataReload.ReloadState.Disabled &&
                        ReloadState != Common.DataReload.ReloadState.RuntimeDisabled)
                    {
                        ReloadState = Common.DataReload.ReloadState.Automatic;
                    }

                    break;
                case not null:
                    ReloadState = Common.DataReload.ReloadState.Invalid;
                    break;
            }

        }

        /// <summary>
        /// Returns a <see cref="OpcUaListElement" /> from XML element.
        /// </summary>
        /// <param name="element">The XML element.</param>
        /// <returns>Created <see cref="OpcUaListElement" />.</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public static OpcUaListElement FromXml(XElement element)
        {
            return FromXml<OpcUaListElement>(new OpcUaListElement(), element, "OpcUaList");
        }

        #region ReloadableListElement overrides

        protected override void Validate()
        {

        }

        /// <summary>
        /// The first call starts listening when enabled. After that, only variables mode reads
        /// values, once per call; subscriptions report false because their values arrive through
        /// notifications.
        /// </summary>
        protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
        {
            var conn = Connection;

            if (conn == null)
            {
                Common.Logging.Log.Error($"Could not subscribe to OPC UA List {Name}");
                return false;
            }

            // before we can read variables, we have to subscribe to the values updates
            // StartListening only enables data changes subscriptions, also if they
            // are configured in the connection, hence we need to do it manually here.
            if (_listeningStarted == false) // only do initial subscription at start
            {
                if (IsEnabled)
                    await conn.StartListeningAsync(this).ConfigureAwait(false);
                // Set even when disabled, so a later enable goes through the IsEnabled handler and
                // not through here.
                _listeningStarted = true;
                if (!IsVariablesMode)
                    return false; // normal subscriptions will get updates via MonitoredItem_notification
            }

            // read values
            if (IsVariablesMode)
            {
                await conn.ReadVariablesOnceAsync(this).ConfigureAwait(false);
                return true;
            }

            // case: normal subscription
            return false;
        }





        private bool IsVariablesMode => CommunicationInformation is OpcUaListElementVariables;

        protected override async Task CleanupOverrideAsync()
        {
            await base.CleanupOverrideAsync().ConfigureAwait(false);
        }

        #endregion
    }
}
