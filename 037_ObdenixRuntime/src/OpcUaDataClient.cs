/*
 * Maintains one OPC UA client session and feeds server data into list elements, either through
 * server subscriptions or by reading variables on demand. InitializeSessionAsync stores the
 * connection parameters and runs one observer pass, which connects. After that, a one-shot timer
 * rearmed after each pass probes the server status node every five seconds, recreates a lost
 * session and subscribes every remembered list element again. Subscribe and unsubscribe calls take
 * a shared semaphore and track which list element owns each server subscription in
 * _subscriptionMap; variables elements get a placeholder entry in _variablesMap keyed by element
 * name. Monitored-item notifications and batch variable reads both pass values to the element's
 * Simple, Dynamic or Advanced update method, chosen by its message type. Changes to IsConnected
 * raise SessionStateChanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Opc.Ua.Client;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Holds at most one live Session at a time, in ClientSession. The connection parameters are
    /// kept so the observer can rebuild the session without the caller.
    /// </summary>
    public class OpcUaDataClient : IDisposable
    {
        #region members

        /// <summary>
        /// Delay in milliseconds before the next observer pass. The timer period is disabled, so
        /// each pass starts five seconds after the previous one finished, and passes never overlap
        /// because of the timer.
        /// </summary>
        private const int _connectionMonitorInterval = 5 * 1000; // 5 seconds
        /// <summary>
        /// List elements that callers asked to subscribe. They are recorded even when no session
        /// exists, so the observer can subscribe them after a (re)connect. Only
        /// UnsubscribeListElementAsync removes entries.
        /// </summary>
        private readonly List<OpcUaListElement> _subscribedListElements;
        /// <summary>
        /// Links each created server subscription to its list element. Lookups by element scan the
        /// values linearly. An entry is added only when the server assigned the subscription a
        /// non-zero Id.
        /// </summary>
        private readonly Dictionary<Subscription, OpcUaListElement> _subscriptionMap;
        /// <summary>
        /// Keyed by list element name. The timers are created disabled with an empty callback, so
        /// an entry only marks a variables element as registered; AddVariablesAsync and
        /// UnsubscribeListElementAsync check for the key.
        /// </summary>
        private readonly Dictionary<string, Timer> _variablesMap;
        /// <summary>
        /// Server_ServerStatus_State node. The observer reads it as a liveness probe.
        /// </summary>
        private Opc.Ua.NodeId _serverStatusNodeId;
        /// <summary>
        /// Backing field for IsConnected. Writes should go through the property so
        /// SessionStateChanged fires on transitions.
        /// </summary>
        private bool _isConnected;
        /// <summary>
        /// Tells the observer whether to reconnect a lost session. InitializeSessionAsync sets it
        /// to true; CloseSessionAsync overwrites it with its reconnect argument, so a plain close
        /// stops reconnect attempts.
        /// </summary>
        private bool _connect;
        /// <summary>
        /// One-shot timer that drives ObserveSession. Each pass disarms it first and rearms it at
        /// the end.
        /// </summary>
        private Timer _connectionMonitorTimer;
        /// <summary>
        /// Each SemaphoreSlim(1,1) serves as an async mutex. This one guards every change to
        /// _subscriptionMap, _variablesMap and the item collections made by the subscribe and
        /// unsubscribe methods.
        /// </summary>
        private readonly SemaphoreSlim _modifySubscriptionsLock;
        /// <summary>
        /// Lets only one batch read of variables run at a time.
        /// </summary>
        private readonly SemaphoreSlim _updateVariablesLock;
        /// <summary>
        /// Makes notification handlers run one at a time, so updates reach a list element in
        /// sequence.
        /// </summary>
        private readonly SemaphoreSlim _subscriptionNotificationLock;
        /// <summary>
        /// Lets only one ObserveSession pass run, whether the timer or InitializeSessionAsync
        /// started it.
        /// </summary>
        private readonly SemaphoreSlim _sessionObserverLock;
        /// <summary>
        /// These five fields are set once by InitializeSessionAsync and reused by ConnectAsync on
        /// every reconnect.
        /// </summary>
        private string _sessionName;
        private uint _sessionTimeout;
        private Opc.Ua.ApplicationConfiguration _applicationConfiguration;
        private Opc.Ua.ConfiguredEndpoint _endpoint;
        private Opc.Ua.UserIdentity _userIdentity;

        #endregion

        #region constructor

        /// <summary>
        /// Builds empty state and a disabled monitor timer. Nothing connects until
        /// InitializeSessionAsync runs the first observer pass, which also arms the timer at its
        /// end.
        /// </summary>
        public OpcUaDataClient()
        {
            _subscribedListElements = new List<OpcUaListElement>();
            _subscriptionMap = new Dictionary<Subscription, OpcUaListElement>();
            _variablesMap = new Dictionary<string, Timer>();
            _modifySubscriptionsLock = new SemaphoreSlim(1, 1);
            _updateVariablesLock = new SemaphoreSlim(1, 1);
            _subscriptionNotificationLock = new SemaphoreSlim(1, 1);
            _sessionObserverLock = new SemaphoreSlim(1, 1);

            _isConnected = false;
            _connect = false;
            _serverStatusNodeId = new Opc.Ua.NodeId(Opc.Ua.Variables.Server_ServerStatus_State);
            // The timer must exist before any ObserveSession call, because each pass calls Change
            // on it.
            CreateSessionObserver();
        }
        #endregion



        #region session

        /// <summary>
        /// Validates the arguments, builds a ConfiguredEndpoint, stores everything for later
        /// reconnects and turns reconnecting on. It then awaits one observer pass: with no session,
        /// IsConnected is false, so that pass closes (a no-op), connects and subscribes the
        /// remembered elements. If a session already exists, the call does nothing and its
        /// arguments are ignored.
        /// </summary>
        public async Task InitializeSessionAsync(string sessionName, uint sessionTimeout,
            Opc.Ua.Configuration.ApplicationInstance applicationInstance, Opc.Ua.EndpointDescription endpointDescription,
            Opc.Ua.UserIdentity userIdentity)
        {
            if (String.IsNullOrEmpty(sessionName)) throw new ArgumentNullException(nameof(sessionName));
            // sessionTimeout is unsigned, so this rejects only 0.
            if (sessionTimeout <= 0) throw new ArgumentOutOfRangeException("sessionTimeout must be greater than 0");
            if (applicationInstance == null) throw new ArgumentNullException(nameof(applicationInstance));
            if (endpointDescription == null) throw new ArgumentNullException(nameof(endpointDescription));
            if (userIdentity == null) throw new ArgumentNullException(nameof(userIdentity));

            if (ClientSession == null)
            {
                var applicationConfiguration = applicationInstance.ApplicationConfiguration;
                var epConfiguration = Opc.Ua.EndpointConfiguration.Create(applicationConfiguration);
                // No endpoint collection is attached. UpdateBeforeConnect asks the SDK to refresh
                // the endpoint description from the server before each connect.
                var endpointConfiguration = new Opc.Ua.ConfiguredEndpoint(null, endpointDescription, epConfiguration);
                endpointConfiguration.UpdateBeforeConnect = true;
                

                _sessionName = sessionName;
                _sessionTimeout = sessionTimeout;
                _endpoint = endpointConfiguration;
                _applicationConfiguration = applicationConfiguration;
                _userIdentity = userIdentity;
                _connect = true;

                // The first observer pass performs the actual connect and starts the monitoring
                // cycle.
                await ObserveSession(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Opens a session from the stored parameters. It throws only when InitializeSessionAsync
        /// has not stored them. CreateSessionAsync logs connection failures instead of throwing, so
        /// callers check IsConnected to learn the outcome.
        /// </summary>
        public async Task ConnectAsync()
        {
            if (String.IsNullOrEmpty(_sessionName) || _applicationConfiguration == null ||
                _endpoint == null || _userIdentity == null)
                throw new InvalidOperationException("Cannot reconnect. Session information missing.");

            Log.Verbose($"Try connecting to OPC UA server '{_endpoint?.EndpointUrl?.ToString() ?? "unknown"}'");

            await CreateSessionAsync(_applicationConfiguration, _endpoint, _sessionName, _sessionTimeout, _userIdentity)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// The callback starts an observer pass. ObserveSession catches its own exceptions and
        /// rearms the timer itself.
        /// </summary>
        private void CreateSessionObserver()
        {
            if (_connectionMonitorTimer == null)
            {
                // A due time and period of -1 (Timeout.Infinite) create the timer disabled.
                _connectionMonitorTimer = new Timer(_ => { ObserveSession(true); }, null, -1, -1);
            }
        }

        /// <summary>
        /// _connect is set first, so the next observer pass knows whether to rebuild the session;
        /// the observer itself passes true. All subscriptions are removed from the server before
        /// closing, and a failure there is logged and does not stop the close.
        /// _subscribedListElements is left intact, so a later reconnect subscribes the same
        /// elements again.
        /// </summary>
        public async Task CloseSessionAsync(bool reconnect = false)
        {
            _connect = reconnect;
            if (ClientSession != null)
            {
                try
                {
                    await UnsubscribeAllAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

                ClientSession.Close();
            }

            await DisposeSessionAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Detaches PublishError before disposing so the old session no longer calls into this
        /// object. Setting IsConnected to false raises SessionClosed only if the client was
        /// connected. Does nothing when no session exists.
        /// </summary>
        private async Task DisposeSessionAsync()
        {
            if (ClientSession != null)
            {
                ClientSession.PublishError -= OnClientSessionPublishError;

                ClientSession?.Dispose();
                ClientSession = null;
                IsConnected = false;
            }
        }
        #endregion


        /// <summary>
        /// Returns the server-assigned Id of the element's subscription, or -1. When no entry
        /// matches, FirstOrDefault yields a default pair with a null Key, so ?.Id gives null and ??
        /// gives -1.
        /// </summary>
        public int GetSubscriptionIdForListElement(OpcUaListElement listElement)
        {
            uint? id = _subscriptionMap.FirstOrDefault(m => m.Value.Equals(listElement)).Key?.Id;
            return (int?)id ?? -1;
        }

        /// <summary>
        /// Requires IsConnected. It throws when the element has no server subscription, which is
        /// the case for variables elements or elements whose subscription was never created;
        /// otherwise it asks the server for a condition refresh on that subscription.
        /// </summary>
        public void ConditionRefresh(OpcUaListElement listElement)
        {
            CheckConnection();

            var subscription = _subscriptionMap.FirstOrDefault(m => m.Value.Equals(listElement)).Key;
            if (subscription == null)
                throw new InvalidOperationException($"Cannot find subscription for OPC UA list {listElement.Name}.");

            subscription.ConditionRefresh();
        }

        #region subscriptions
        /// <summary>
        /// Records the element (once) before checking the session. A call made while disconnected
        /// is therefore not lost: the observer subscribes the element after connecting. With a
        /// session, node ids are resolved and the element is set up as a subscription or as
        /// variables while holding the modify lock.
        /// </summary>
        internal async System.Threading.Tasks.Task SubscribeToListElementAsync(OpcUaListElement listElement)
        {
            if (listElement == null) throw new ArgumentNullException(nameof(listElement));
            if (listElement.CommunicationInformation == null) throw new ArgumentException("Internal error: Provided list element does not feature OPC UA communication information.");

            if (!_subscribedListElements.Contains(listElement))
            {
                _subscribedListElements.Add(listElement);
            }

            if (ClientSession == null)
            {
                return;
            }

            try
            {
                await _modifySubscriptionsLock.WaitAsync().ConfigureAwait(false);

                // Namespace indexes belong to a session's namespace table, so node ids are
                // resolved against the current session on every (re)subscribe.
                listElement.CommunicationInformation.ParseNodeIds(ClientSession.NamespaceUris);
                switch (listElement.CommunicationInformation.CommunicationType)
                {
                    case OpcUaCommunicationType.Subscription:
                        await AddSubscriptionsAsync(listElement).ConfigureAwait(false);
                        break;
                    case OpcUaCommunicationType.Variables:
                        await AddVariablesAsync(listElement).ConfigureAwait(false);
                        break;
                    default:
                        // Unknown communication types throw here; the finally block still releases
                        // the lock.
                        throw new ArgumentOutOfRangeException($"Cannot add subscription for communicationtype {listElement.CommunicationInformation?.CommunicationType.ToString() ?? "unknown"}.");
                }

            }
            finally
            {
                _modifySubscriptionsLock.Release();
            }
        }

        /// <summary>
        /// Adds one node to an element that is already configured. The bool reports whether the
        /// node was added and is active now; see AddSubscriptionAsync and AddVariableAsync for what
        /// counts as success.
        /// </summary>
        internal async Task<bool> SubscribeNodeAsync(OpcUaListElement listElement, Opc.Ua.NodeId nodeId)
        {
            if (listElement == null) throw new ArgumentNullException(nameof(listElement));
            if (nodeId == null) throw new ArgumentNullException(nameof(nodeId));

            try
            {
                await _modifySubscriptionsLock.WaitAsync().ConfigureAwait(false);

                var success = false;

                switch (listElement?.CommunicationInformation?.CommunicationType)
                {
                    case OpcUaCommunicationType.Subscription:
                        success = await AddSubscriptionAsync(listElement, nodeId).ConfigureAwait(false);
                        break;
                    case OpcUaCommunicationType.Variables:
                        success = await AddVariableAsync(listElement, nodeId).ConfigureAwait(false);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException($"Cannot add subscription for communicationtype {listElement.CommunicationInformation?.CommunicationType.ToString() ?? "unknown"}.");
                }
                return success;
            }
            finally
            {
                _modifySubscriptionsLock.Release();
            }
        }

        /// <summary>
        /// Returns true without locking when the element does not hold the node, since there is
        /// nothing to remove. For subscription elements, the node is removed from the configuration
        /// and also from the server subscription: the first monitored item whose StartNodeId equals
        /// the node is removed and the change applied. For variables elements, removing the node
        /// from the collection is enough, because each batch read covers only the current items.
        /// </summary>
        internal async Task<bool> UnsubscribeNodeAsync(OpcUaListElement listElement, Opc.Ua.NodeId nodeId)
        {
            var removeableItem = listElement.CommunicationInformation.ItemCollection.FirstOrDefault(i => i.NodeId.Equals(nodeId));
            if (removeableItem == null) return true;

            try
            {
                await _modifySubscriptionsLock.WaitAsync().ConfigureAwait(false);

                switch (listElement.CommunicationInformation.CommunicationType)
                {
                    case OpcUaCommunicationType.Subscription:
                        var success = listElement.CommunicationInformation.ItemCollection.Remove(removeableItem);

                        var element = _subscriptionMap.FirstOrDefault(p => p.Value.Equals(listElement));
                        Subscription subscription = element.Key;
                        if (subscription != null)
                        {
                            var monitoredItem = subscription.MonitoredItems.FirstOrDefault(m => m.StartNodeId.Equals(nodeId));

                            if (monitoredItem != null)
                            {
                                subscription.RemoveItem(monitoredItem);
                                subscription.ApplyChanges();
                            }
                        }

                        // The result reflects the configuration removal, not whether a monitored
                        // item was found on the server.
                        return success;
                    case OpcUaCommunicationType.Variables:
                        return listElement.CommunicationInformation.ItemCollection.Remove(removeableItem);
                    default:
                        throw new ArgumentOutOfRangeException($"Cannot remove subscription for communicationtype {listElement.CommunicationInformation?.CommunicationType.ToString() ?? "unknown"}.");
                }
            }
            finally
            {
                _modifySubscriptionsLock.Release();
            }
        }

        /// <summary>
        /// Forgets the element so the observer will not subscribe it again, then tears down its
        /// server subscription and variables placeholder. The subscription is detached, unmapped
        /// and disposed only if the session reports that it removed it. Otherwise the map keeps the
        /// entry and the method returns false. It returns true when neither map still refers to the
        /// element.
        /// </summary>
        internal async Task<bool> UnsubscribeListElementAsync(OpcUaListElement listElement)
        {
            try
            {
                await _modifySubscriptionsLock.WaitAsync().ConfigureAwait(false);

                _subscribedListElements.Remove(listElement);

                var element = _subscriptionMap.FirstOrDefault(m => m.Value.Equals(listElement));
                Subscription subscription = element.Key;
                if (subscription != null)
                {
                    if (ClientSession.RemoveSubscription(subscription))
                    {
                        foreach (var item in subscription.MonitoredItems)
                        { item.Notification -= OnSessionSubscriptionNotification; }
                        _subscriptionMap.Remove(subscription);
                        subscription.Dispose();
                    }
                }

                Timer timer;
                if (_variablesMap.TryGetValue(listElement.Name, out timer))
                {
                    timer.Dispose();
                    _variablesMap.Remove(listElement.Name);
                }

                return !(_subscriptionMap.Values.Contains(listElement) || _variablesMap.ContainsKey(listElement.Name));
            }
            finally
            {
                _modifySubscriptionsLock.Release();
            }
        }

        /// <summary>
        /// Removes every mapped subscription from the session and disposes it, and disposes all
        /// variables placeholders. A failure to remove a subscription from the server is logged,
        /// and the local cleanup still proceeds. _subscribedListElements is not touched, so these
        /// elements can be subscribed again after a reconnect.
        /// </summary>
        public async Task<bool> UnsubscribeAllAsync()
        {
            var unsubscribed = new List<Subscription>();

            try
            {
                await _modifySubscriptionsLock.WaitAsync().ConfigureAwait(false);

                foreach (var subscriptionMapItem in _subscriptionMap)
                {
                    try
                    { ClientSession.RemoveSubscription(subscriptionMapItem.Key); }
                    catch (Exception e)
                    {
                        Log.Info($"A Subscription could not be removed. The server may be unreachable.");
                    }
                    // Each subscription is collected whether or not the server removal succeeded,
                    // so it is dropped locally either way.
                    unsubscribed.Add(subscriptionMapItem.Key);
                }

                // This second loop is needed because removing entries from _subscriptionMap while
                // enumerating it would throw InvalidOperationException.
                foreach (var subscription in unsubscribed)
                {
                    _subscriptionMap.Remove(subscription);
                    subscription.Dispose();
                }

                foreach (var variablesMapItem in _variablesMap)
                {
                    variablesMapItem.Value?.Dispose();
                }
                _variablesMap.Clear();

                return !_subscriptionMap.Any() && !_variablesMap.Any();
            }
            finally
            {
                _modifySubscriptionsLock.Release();
            }
        }
        #endregion

        #region subscriptions events
        /// <summary>
        /// Only logs. Recovery from a broken connection is left to the observer's status probe.
        /// </summary>
        private async void OnClientSessionPublishError(ISession session, PublishErrorEventArgs args)
        {
            Log.Error($"OPC UA publishing error. Status: {args.Status}");
        }

        /// <summary>
        /// Converts a monitored-item notification into a value and passes it to the owning list
        /// element. A data change yields the raw value; an event yields "EventTypeDisplayName:
        /// 'Message'"; any other payload yields an empty string. The notification lock makes
        /// handlers update list elements one after another.
        /// </summary>
        private async void OnSessionSubscriptionNotification(MonitoredItem monitoredItem,
            MonitoredItemNotificationEventArgs args)
        {
            await this.TryRunAsync(async () =>
            {
                try
                {
                    await _subscriptionNotificationLock.WaitAsync().ConfigureAwait(false);

                    // The Dictionary indexer throws KeyNotFoundException for a subscription that
                    // is no longer mapped.
                    var listElement = _subscriptionMap[monitoredItem.Subscription];
                    var updateItemsSimple = new Action<Opc.Ua.NodeId, object>(listElement.UpdateItemsSimple);
                    var updateItemsDynamic = new Action<string, Opc.Ua.NodeId, object>(listElement.UpdateItemsDynamic);
                    var updateItemsAdvanced = new Action<string, Opc.Ua.NodeId, object>(listElement.UpdateItemsAdvanced);

                    object value = null;
                    if (args.NotificationValue is Opc.Ua.MonitoredItemNotification notification)
                    {
                        value = notification.Value.Value;
                    }
                    else if (args.NotificationValue is Opc.Ua.EventFieldList eventFieldList)
                    {
                        // Fallback positions for when the item has no EventFilter, or its select
                        // clauses name no EventType or Message. Event fields arrive in
                        // select-clause order, so the real positions come from the filter.
                        // Example: clauses [EventId, EventType, SourceName, Time, Message] give
                        // eventTypeIndex 1 and eventMessageIndex 4.
                        int eventTypeIndex = 2;
                        int eventMessageIndex = 8;
                        if (monitoredItem.Filter is Opc.Ua.EventFilter filter)
                        {
                            // Matches a clause if any segment of its browse path is named exactly
                            // "EventType" (case-sensitive).
                            int tmpIndex = filter.SelectClauses.FindIndex(s => s.BrowsePath.Any(p => p.Name.Equals("EventType", StringComparison.InvariantCulture)));
                            eventTypeIndex = tmpIndex >= 0 ? tmpIndex : eventTypeIndex;

                            tmpIndex = filter.SelectClauses.FindIndex(s => s.BrowsePath.Any(p => p.Name.Equals("Message", StringComparison.InvariantCulture)));
                            eventMessageIndex = tmpIndex >= 0 ? tmpIndex : eventMessageIndex;
                        }

                        Opc.Ua.NodeId eventTypeId = eventFieldList.EventFields[eventTypeIndex].Value as Opc.Ua.NodeId;
                        // A server round trip to get the event type's display name. It requires
                        // IsConnected, so it throws if the client is marked disconnected.
                        Opc.Ua.Node node = ReadNode(eventTypeId);
                        // Example: event type display name AlarmConditionType and message Overheat
                        // produce "AlarmConditionType: 'Overheat'".
                        value = $"{node.DisplayName.Text}: '{eventFieldList.EventFields[eventMessageIndex].Value.ToString()}'";
                    }
                    else
                    {
                        value = string.Empty;
                    }

                    // The string form matches the key used by InitializeDatarow; the casts below
                    // convert it back to a NodeId for the update methods.
                    var nodeId = monitoredItem.StartNodeId.ToString();
                    // Local clock, formatted with the invariant culture so the text does not
                    // depend on machine settings. Only the Dynamic and Advanced updates receive
                    // it.
                    var timeStamp = DateTime.Now.ToString("yyyyMMdd-HHmmss.fff", CultureInfo.InvariantCulture);
                    // For a message type other than these three, the value is dropped.
                    switch (listElement.MessageType)
                    {
                        case OpcUaMessageType.Simple:
                            updateItemsSimple((Opc.Ua.NodeId)nodeId, value);
                            break;
                        case OpcUaMessageType.Dynamic:
                            updateItemsDynamic(timeStamp, (Opc.Ua.NodeId)nodeId, value);
                            break;
                        case OpcUaMessageType.Advanced:
                            updateItemsAdvanced(timeStamp, (Opc.Ua.NodeId)nodeId, value);
                            break;
                    }
                }
                finally
                {
                    _subscriptionNotificationLock.Release();
                }
            }).ConfigureAwait(false);
        }
        #endregion

        #region wrapper methods

        /// <summary>
        /// Throws InvalidOperationException when IsConnected is false. Server errors from ReadNode
        /// reach the caller.
        /// </summary>
        public Opc.Ua.Node ReadNode(Opc.Ua.NodeId nodeId)
        {
            CheckConnection();
            return ClientSession.ReadNode(nodeId);
        }

        /// <summary>
        /// Resolves the namespace URI to this session's index and reads the node, returning null
        /// when the URI is not in the session's table. The identifier must carry its type prefix:
        /// index 2 with "s=Pump1" becomes "ns=2;s=Pump1".
        /// </summary>
        public Opc.Ua.Node ReadNode(string opcnamespace, string identifier)
        {
            CheckConnection();

            int ndx = OpcUaHelper.ConvertNamespaceUriToNamespaceIndex(opcnamespace, ClientSession?.NamespaceUris);
            if (ndx >= 0)
            {
                Opc.Ua.NodeId nodeId = Opc.Ua.NodeId.Parse($"ns={ndx};{identifier}");
                return ClientSession.ReadNode(nodeId);
            }

            return null;
        }

        /// <summary>
        /// Resolves the namespace URI and delegates; a negative index from an unknown URI leads to
        /// a null result there.
        /// </summary>
        public async Task<Opc.Ua.Node> ReadNodeAsync(string opcnamespace, string identifier, CancellationToken? nullableCancellationToken)
        {
            CheckConnection();

            int ndx = OpcUaHelper.ConvertNamespaceUriToNamespaceIndex(opcnamespace, ClientSession.NamespaceUris);
            return await ReadNodeAsync(ndx, identifier, nullableCancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the node with a cancellation hook. While the read runs, cancelling the token calls
        /// Session.Cancel; the registration is disposed once ReadNode returns. ReadNode is
        /// synchronous, so the returned task has already completed. Returns null for a negative
        /// namespace index.
        /// </summary>
        public async Task<Opc.Ua.Node> ReadNodeAsync(int namespaceIndex, string identifier, CancellationToken? nullableCancellationToken)
        {
            CheckConnection();

            if (namespaceIndex >= 0)
            {
                Opc.Ua.NodeId nodeId = Opc.Ua.NodeId.Parse($"ns={namespaceIndex};{identifier}");

                CancellationTokenRegistration? nullableCancellationTask = null;
                if (nullableCancellationToken.HasValue)
                {
                    nullableCancellationTask = nullableCancellationToken.Value.Register(() =>
                    {
                        ClientSession.Cancel(null, 0, out uint noIdea);
                    });
                }

                var node = ClientSession.ReadNode(nodeId);

                if (nullableCancellationTask.HasValue)
                {
                    nullableCancellationTask.Value.Dispose();
                }

                return node;
            }

            return null;
        }

        /// <summary>
        /// Requires IsConnected and returns the DataValue of the node's Value attribute from the
        /// session.
        /// </summary>
        public Opc.Ua.DataValue ReadValue(Opc.Ua.NodeId nodeId)
        {
            CheckConnection();
            return ClientSession.ReadValue(nodeId);
        }

        /// <summary>
        /// Wraps the session's BeginRead/EndRead pair in a Task with Task.Factory.FromAsync. An
        /// ObjectDisposedException from EndRead is logged and gives a null result, so callers must
        /// allow for null. A ServiceResultException becomes a MessageException that carries the
        /// inner result's localized text when present, else the exception message.
        /// </summary>
        public Task<Tuple<Opc.Ua.DataValueCollection, Opc.Ua.DiagnosticInfoCollection>> ReadAsync(Opc.Ua.RequestHeader requestHeader, double maxAge, Opc.Ua.TimestampsToReturn timestampsToReturn, Opc.Ua.ReadValueIdCollection nodesToRead)
        {
            return Task.Factory.FromAsync<Tuple<Opc.Ua.DataValueCollection, Opc.Ua.DiagnosticInfoCollection>>(
                (callback, state) =>
                    ClientSession.BeginRead(requestHeader, maxAge, timestampsToReturn, nodesToRead, callback,
                        state),
                (result) =>
                {
                    try
                    {
                        ClientSession.EndRead(result, out Opc.Ua.DataValueCollection values,
                            out Opc.Ua.DiagnosticInfoCollection diagnosticInfos);

                        return new Tuple<Opc.Ua.DataValueCollection, Opc.Ua.DiagnosticInfoCollection>(values,
                            diagnosticInfos);
                    }
                    catch (ObjectDisposedException oex)
                    {
                        Log.Info($"OPC UA read canceled.\r\n\r\n{oex}");
                        return null;
                    }
                    catch (Opc.Ua.ServiceResultException serviceResultException)
                    {
                        throw new MessageException(
                            "Could not fetch OPC UA node.\r\nError: " + (serviceResultException.InnerResult?.LocalizedText?.Text ?? serviceResultException.Message));
                    }
                }, TaskCreationOptions.DenyChildAttach);
        }

        /// <summary>
        /// Writes one value to the node's Value attribute with a synchronous Write.
        /// ValidateResponse and ValidateDiagnosticInfos check that the server answered once for
        /// each written item. A bad status for the item is thrown as a ServiceResultException built
        /// from its diagnostics.
        /// </summary>
        public void WriteValue(Opc.Ua.NodeId nodeId, object value)
        {
            CheckConnection();

            Opc.Ua.WriteValue valueToWrite = new Opc.Ua.WriteValue();
            valueToWrite.NodeId = nodeId;
            valueToWrite.AttributeId = Opc.Ua.Attributes.Value;
            valueToWrite.Value = new Opc.Ua.DataValue();
            valueToWrite.Value.Value = value;

            Opc.Ua.WriteValueCollection itemsToWrite = new Opc.Ua.WriteValueCollection();
            itemsToWrite.Add(valueToWrite);

            Opc.Ua.StatusCodeCollection results = null;
            Opc.Ua.DiagnosticInfoCollection diagnosticInfos = null;

            var header = ClientSession.Write(
                null,
                itemsToWrite,
                out results,
                out diagnosticInfos);

            Opc.Ua.ClientBase.ValidateResponse(results, itemsToWrite);
            Opc.Ua.ClientBase.ValidateDiagnosticInfos(diagnosticInfos, itemsToWrite);

            // Only one item is written, so its status is results[0].
            if (Opc.Ua.StatusCode.IsBad(results[0]))
            {
                throw Opc.Ua.ServiceResultException.Create(results[0], 0, diagnosticInfos, header.StringTable);
            }
        }

        /// <summary>
        /// Requires IsConnected. The args are sent as the method's input arguments, and the output
        /// arguments are returned.
        /// </summary>
        public IList<object> CallMethod(Opc.Ua.NodeId objectId, Opc.Ua.NodeId methodId, params object[] args)
        {
            CheckConnection();
            return ClientSession.Call(objectId, methodId, args);
        }

        /// <summary>
        /// Works without a session. With a session, it looks the index up in the session's
        /// namespace table. Without one, only index 0, the standard OPC UA namespace, is known; any
        /// other index gives an empty string.
        /// </summary>
        public string GetNamespaceFromIndex(ushort index)
        {
            var namespaceUris = ClientSession?.NamespaceUris;
            if (namespaceUris != null)
                return namespaceUris.GetString(index);

            if (index == 0)
                return "http://opcfoundation.org/UA/";

            return string.Empty;
        }
        #endregion


        #region update subscriptions
        /// <summary>
        /// Runs under the modify lock via SubscribeToListElementAsync. It builds one subscription
        /// from the element's settings, adds one monitored item per usable node, creates everything
        /// on the server and maps the subscription only when the server assigned an Id. It returns
        /// false when the element holds no subscription configuration or the subscription was not
        /// created. Failures of single items are only logged and still allow true.
        /// </summary>
        private async Task<bool> AddSubscriptionsAsync(OpcUaListElement listElement)
        {
            var subscriptionCommunication = listElement.CommunicationInformation as OpcUaListElementSubscription;
            if (subscriptionCommunication == null) return false;

            // The session's default subscription serves as a template; the element's publishing
            // settings override it.
            var subscription = new Subscription(ClientSession.DefaultSubscription)
            {
                PublishingEnabled = true,
                PublishingInterval = subscriptionCommunication.PublishingInterval,
                Priority = subscriptionCommunication.Priority,
                KeepAliveCount = subscriptionCommunication.KeepAliveCount,
                LifetimeCount = subscriptionCommunication.LifetimeCount,
                MaxNotificationsPerPublish = subscriptionCommunication.MaxNotificationsPerPublish,
                DisplayName = $"Subscription {listElement.Name}"
            };

            foreach (var item in subscriptionCommunication.ItemCollection)
            {
                // Items whose node id could not be resolved are skipped with no monitored item and
                // no data row.
                if (item.NodeId == null)
                {
                    Log.Error($"NodeId for {item.Title} not found.");
                    continue;
                }

                try
                {
                    // The node class is stored on the item, so later subscribe passes skip this
                    // read. If the server rejects the read, the class stays Unspecified and the
                    // default case below skips the item.
                    if (item.NodeClass == Opc.Ua.NodeClass.Unspecified)
                    {
                        var node = ReadNode(item.NodeId);
                        item.NodeClass = node.NodeClass;
                    }
                }
                catch (Opc.Ua.ServiceResultException)
                { }

                var monitoredItem = new MonitoredItem(subscription.DefaultItem)
                {
                    StartNodeId = item.NodeId,
                    DisplayName = item.Title,
                    NodeClass = item.NodeClass
                };

                // Variables are monitored for value changes and objects for events. Any other node
                // class is skipped.
                switch (monitoredItem.NodeClass)
                {
                    case Opc.Ua.NodeClass.Variable:
                        monitoredItem.AttributeId = Opc.Ua.Attributes.Value;
                        break;
                    case Opc.Ua.NodeClass.Object:
                        monitoredItem.AttributeId = Opc.Ua.Attributes.EventNotifier;
                        List<Opc.Ua.NodeId> events = null;
                        // With no configured event types, events stays null: the filter gets null
                        // EventTypes and an empty array for its select clauses.
                        if ((item.Events?.Count ?? 0) > 0)
                        {
                            events = new List<Opc.Ua.NodeId>();
                            foreach (OpcUaListElementSubscriptionItemEvent itemEvent in item.Events)
                            {
                                Opc.Ua.NamespaceTable nameSpaceTable = ClientSession.NamespaceUris;
                                // GetIndex returns -1 for a URI the server does not publish. Such
                                // event types are skipped with a warning, and the rest are still
                                // subscribed.
                                int nameSpaceIndex = nameSpaceTable.GetIndex(itemEvent.NamespaceUri);
                                if (nameSpaceIndex > -1)
                                {
                                    // Example: namespace index 3 and identifier "i=1234" parse as
                                    // "ns=3;i=1234".
                                    Opc.Ua.NodeId evntNodeId = Opc.Ua.ExpandedNodeId.Parse($"ns={nameSpaceIndex};{itemEvent.Identifier}", nameSpaceTable);
                                    events.Add(evntNodeId);
                                }
                                else
                                {
                                    Log.Warning($"Could not subscribe to event ns={itemEvent.NamespaceUri} name={itemEvent.Name}");
                                }
                            }
                        }

                        var opcuaFilterDefinition = new OpcUAFilterDefinition() { AreaId = item.NodeId, Severity = Opc.Ua.EventSeverity.Min, EventTypes = events, IgnoreSuppressedOrShelved = true };
                        opcuaFilterDefinition.SelectClauses = opcuaFilterDefinition.BuildSelectClauses(ClientSession, events?.ToArray() ?? new Opc.Ua.NodeId[0]);

                        monitoredItem.Filter = opcuaFilterDefinition.BuildFilter(ClientSession);
                        // The filter definition is kept in Handle, the SDK's slot for caller data
                        // on a monitored item.
                        monitoredItem.Handle = opcuaFilterDefinition;

                        break;
                    default:
                        Log.Error($"Cannot subscribe to node {item.NodeId?.ToString() ?? "unknown"}. Node class {monitoredItem.NodeClass} not supported.");
                        // continue skips attaching the handler, adding the item and creating the
                        // data row.
                        continue;
                }

                monitoredItem.Notification += OnSessionSubscriptionNotification;
                subscription.AddItem(monitoredItem);

                // The row key is the NodeId string, the same form the notification handler uses.
                listElement.InitializeDatarow(item.NodeId.ToString());
            }

            // AddSubscription only registers the subscription with the session; Create then sends
            // it and its items to the server.
            if (ClientSession.AddSubscription(subscription))
            {
                subscription.Create();

                foreach (var item in subscription.MonitoredItems)
                {
                    // Items the server refused are logged here. They stay in the subscription, and
                    // ResubscribeToFaultedItemsAsync retries them on later observer passes.
                    if (item.Status.Error != null)
                    {
                        Log.Warning(
                            $"Subscribing to {item.DisplayName} ({item.StartNodeId}) not possible. Server returned: '{item.Status.Error.StatusCode}'.");
                    }
                }

                // An Id of 0 means the server did not create the subscription, so it is not mapped
                // and the method reports false.
                if (subscription.Id > 0)
                {
                    _subscriptionMap.Add(subscription, listElement);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Variables elements get no server subscription. Each node is read once to confirm it
        /// exists, and a data row is created only for readable nodes. Values are fetched later by
        /// UpdateVariablesAsync. Returns false when the element holds no variables configuration,
        /// has no item collection, or its name is already registered.
        /// </summary>
        private async Task<bool> AddVariablesAsync(OpcUaListElement listElement)
        {
            var variablesCommunication = listElement.CommunicationInformation as OpcUaListElementVariables;
            if (variablesCommunication != null && variablesCommunication.ItemCollection != null && !_variablesMap.ContainsKey(listElement.Name))
            {
                foreach (var item in variablesCommunication.ItemCollection)
                {
                    try
                    {
                        ReadNode(item.NodeId);

                        listElement.InitializeDatarow(item.NodeId.ToString());
                    }
                    catch (Opc.Ua.ServiceResultException ex)
                    {
                        Log.Error($"Could not listen to node '{item.NodeId}'. Server returned: {ex.Message}.");
                    }
                }
                // The disabled timer only marks the name as registered; see _variablesMap.
                _variablesMap.Add(listElement.Name, new Timer(_ => { }, null, -1, -1));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a single node to a subscription element. When the element has a live subscription,
        /// the node class is read first; a server error there returns false before the
        /// configuration changes. The item is then stored in the configuration. Without a live
        /// subscription, the method returns false even though the item was stored;
        /// AddSubscriptionsAsync picks it up when the element is subscribed next.
        /// </summary>
        private async Task<bool> AddSubscriptionAsync(OpcUaListElement listElement, Opc.Ua.NodeId nodeId)
        {
            if (nodeId == null) throw new ArgumentNullException(nameof(nodeId));

            var subscriptionCommunication = listElement.CommunicationInformation as OpcUaListElementSubscription;
            if (subscriptionCommunication == null) throw new ArgumentNullException(nameof(listElement.CommunicationInformation));

            Subscription subscription = _subscriptionMap.FirstOrDefault(p => p.Value.Equals(listElement)).Key;
            Opc.Ua.NodeClass nodeClass = Opc.Ua.NodeClass.Unspecified;
            if (subscription != null)
            {
                try
                {
                    nodeClass = ReadNode(nodeId).NodeClass;
                }
                catch (Opc.Ua.ServiceResultException ex)
                {
                    Log.Error($"Could not subscribe to node '{nodeId}'. Server returned: '{ex.Message}'.");
                    return false;
                }
            }

            // NamespaceUri receives the numeric namespace index as text, for example "2" for ns=2.
            var subscriptionItem = new OpcUaListElementCommunicationItem
            {
                NodeId = nodeId,
                NamespaceUri = nodeId.NamespaceIndex.ToString(),
                NodeIdentifier = OpcUaHelper.ToIdentifierString(nodeId),
                NodeIdentifierType = nodeId.IdType,
                NodeClass = nodeClass,
                Title = nodeId.ToString()
            };

            try
            {
                // A DuplicateNameException from the collection means the node is already present,
                // and the method reports false.
                subscriptionCommunication.ItemCollection.Add(subscriptionItem);
            }
            catch (DuplicateNameException)
            {
                Log.Info($"Datasource '{listElement.Name}' already subscribed to node '{nodeId}'.");
                return false;
            }

            if (subscription != null)
            {
                listElement.InitializeDatarow(nodeId.ToString());

                var monitoredItem = new MonitoredItem(subscription.DefaultItem)
                {
                    StartNodeId = nodeId,
                    AttributeId = Opc.Ua.Attributes.Value
                };

                // The handler is attached before the item is added, so the first notification
                // after ApplyChanges is not missed.
                monitoredItem.Notification += OnSessionSubscriptionNotification;

                subscription.AddItem(monitoredItem);
                subscription.ApplyChanges();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a single node to a variables element. A ServiceResultException while reading the
        /// node returns false. Any other read failure is ignored: the item is still added, with an
        /// Unspecified class, but it gets no data row and no immediate read. Returns true whenever
        /// the item was added.
        /// </summary>
        private async Task<bool> AddVariableAsync(OpcUaListElement listElement, Opc.Ua.NodeId nodeId)
        {
            var variablesCommunication = listElement.CommunicationInformation as OpcUaListElementVariables;
            if (variablesCommunication == null) throw new ArgumentNullException(nameof(listElement.CommunicationInformation));

            Opc.Ua.Node node = null;
            var nodeClass = Opc.Ua.NodeClass.Unspecified;

            try
            {
                node = ReadNode(nodeId);
                nodeClass = node.NodeClass;
            }
            catch (Opc.Ua.ServiceResultException ex)
            {
                Log.Error($"Could not subscribe to node '{nodeId}'. Server returned: '{ex.Message}'.");
                return false;
            }
            catch (Exception ex)
            {
                //not a biggie
            }

            var subscriptionItem = new OpcUaListElementCommunicationItem
            {
                NodeId = nodeId,
                NamespaceUri = nodeId.NamespaceIndex.ToString(),
                NodeIdentifier = OpcUaHelper.ToIdentifierString(nodeId),
                NodeIdentifierType = nodeId.IdType,
                NodeClass = nodeClass,
                Title = nodeId.ToString()
            };

            try
            {
                variablesCommunication.ItemCollection.Add(subscriptionItem);
            }
            catch (DuplicateNameException)
            {
                Log.Info($"Datasource '{listElement.Name}' already listens to node '{nodeId}'.");
                return false;
            }

            if (node != null)
            {
                listElement.InitializeDatarow(nodeId.ToString());
                // Starts a read of all the element's variables and returns without waiting for it.
                UpdateVariablesAsync(listElement);
            }

            return true;
        }

        /// <summary>
        /// Reads the current values of all the element's variables in one ReadValues call and
        /// passes each good value to the update method that matches the message type. Bad results
        /// are logged per node. It returns early with a log entry when the session is missing,
        /// disconnected or its keep-alive has stopped, or when the element has no items. Unexpected
        /// exceptions are logged and rethrown.
        /// </summary>
        private async Task UpdateVariablesAsync(OpcUaListElement listElement)
        {
            var updateItemsSimple = new Action<Opc.Ua.NodeId, object>(listElement.UpdateItemsSimple);
            var updateItemsDynamic = new Action<string, Opc.Ua.NodeId, object>(listElement.UpdateItemsDynamic);
            var updateItemsAdvanced = new Action<string, Opc.Ua.NodeId, object>(listElement.UpdateItemsAdvanced);
            // The early returns happen before the lock is taken, so finally releases it only when
            // WaitAsync succeeded.
            var lockTaken = false;

            try
            {
                if (ClientSession == null || ClientSession.Connected == false || ClientSession.KeepAliveStopped)
                {
                    Log.Error($"The session with server is not active for OPCUA data source '{listElement.Name}'.");
                    return;
                }

                var variablesCollection = listElement.CommunicationInformation.ItemCollection;
                if (variablesCollection?.Any() != true)
                {
                    Log.Warning("No variables found to fetch.");
                    return;
                }

                var variableIds = new List<Opc.Ua.NodeId>();
                var expectedTypes = new List<Type>();

                await _updateVariablesLock.WaitAsync().ConfigureAwait(false);
                lockTaken = true;

                foreach (var variablesCollectionItem in variablesCollection)
                {
                    // Items without a node id are left out, which shifts positions; see the loop
                    // below.
                    if (variablesCollectionItem.NodeId != null)
                    {
                        variableIds.Add(variablesCollectionItem.NodeId);
                        // object as the expected type for every entry lets ReadValues accept any
                        // value type.
                        expectedTypes.Add(typeof(object));
                    }
                }

                // values and results come back in the same order as variableIds.
                ClientSession.ReadValues(variableIds, expectedTypes, out List<object> values,
                    out List<Opc.Ua.ServiceResult> results);

                // Positions follow variableIds, not the item collection. Example: items A, B (no
                // node id), C give variableIds [A, C], so results[1] belongs to C.
                for (int i = 0; i < variableIds.Count; i++)
                {
                    if (Opc.Ua.ServiceResult.IsGood(results[i]))
                    {
                        var nodeId = variableIds[i];
                        var val = values[i];

                        var timeStamp = DateTime.Now.ToString("yyyyMMdd-HHmmss.fff",
                            CultureInfo.InvariantCulture);
                        switch (listElement.MessageType)
                        {
                            case OpcUaMessageType.Simple:
                                updateItemsSimple(nodeId, val);
                                break;
                            case OpcUaMessageType.Dynamic:
                                updateItemsDynamic(timeStamp, nodeId, val);
                                break;
                            case OpcUaMessageType.Advanced:
                                updateItemsAdvanced(timeStamp, nodeId, val);
                                break;
                        }
                    }
                    else
                    {
                        try
                        {
                            // If the status code has no symbolic name or the lookup throws, the
                            // warning is logged without an error text.
                            string error = Opc.Ua.ServiceResult.LookupSymbolicId(results[i].Code);
                            Log.Warning(
                                $"Unable to read value for '{variableIds[i]}' of OPC UA data source '{listElement.Name}'. Error: {error}");
                        }
                        catch
                        {
                            Log.Warning(
                                $"Unable to read value for '{variableIds[i]}' of OPC UA data source '{listElement.Name}'.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to update variables for OPC UA data source '{listElement.Name}'.");
                throw;
            }
            finally
            {
                if (lockTaken)
                    _updateVariablesLock.Release();
            }
        }

        /// <summary>
        /// Entry point for a one-off batch read. It follows the same rules as UpdateVariablesAsync,
        /// including rethrowing unexpected errors.
        /// </summary>
        internal Task ReadVariablesOnceAsync(OpcUaListElement listElement)
        {
            return UpdateVariablesAsync(listElement);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Relies only on the IsConnected flag, which session creation, disposal and observer
        /// passes update, so it can lag behind the real connection by up to one observer interval.
        /// </summary>
        private void CheckConnection()
        {
            if (!IsConnected) throw new InvalidOperationException($"Connection to server could not be established.");
        }

        /// <summary>
        /// One monitoring pass. It retries faulted monitored items, then probes the server status
        /// node while connected. A failed probe marks the client disconnected, and reconnecting
        /// waits for the next pass: if the probe throws in one pass, about five seconds later the
        /// next pass goes to the reconnect branch. That branch closes the old session, connects and
        /// subscribes every remembered element. The timer is rearmed afterwards in all cases.
        /// </summary>
        private async Task ObserveSession(bool timerInvoked = false)
        {
            try
            {
                // stop the timer while observing; it is restarted with _connectionMonitorInterval afterwards
                _connectionMonitorTimer.Change(-1, -1);
                await _sessionObserverLock.WaitAsync().ConfigureAwait(false);

                await ResubscribeToFaultedItemsAsync().ConfigureAwait(false);

                if (ClientSession == null || _serverStatusNodeId == null)
                {
                    IsConnected = false;
                }

                if (IsConnected)
                {
                    try
                    {
                        // The probe checks the DataValue's status code, not the state value; a
                        // good status counts as connected.
                        var isGood = Opc.Ua.StatusCode.IsGood(ClientSession.ReadValue(_serverStatusNodeId).StatusCode);
                        IsConnected = isGood;
                    }
                    catch (Exception)
                    {
                        IsConnected = false;
                        // Errors are logged only while reconnecting is wanted, so failures after
                        // an intentional close stay quiet.
                        if (_connect)
                        {
                            Log.Error(
                                $"Connection to OPC UA server '{_endpoint?.EndpointUrl?.ToString() ?? "unknown"}' failed.");
                        }
                    }
                }
                else
                {
                    if (_connect)
                    {
                        // Passing true keeps _connect set. The old session's subscriptions are
                        // removed and the session disposed before the new one is created.
                        await CloseSessionAsync(true).ConfigureAwait(false);
                        try
                        {
                            await ConnectAsync().ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }

                        if (IsConnected)
                        {
                            // SubscribeToListElementAsync adds an element only when it is absent,
                            // so enumerating the list while it runs does not modify it.
                            foreach (var listElement in _subscribedListElements)
                            {
                                await SubscribeToListElementAsync(listElement);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                _sessionObserverLock.Release();
            }

            // This is outside the try block, so the next pass is scheduled even after a logged
            // exception.
            _connectionMonitorTimer.Change(_connectionMonitorInterval, -1);
        }

        /// <summary>
        /// Retries, for every mapped subscription that has at least one monitored item with an
        /// error, the creation of its items on the server. A failure for one subscription is logged
        /// and does not stop the others. Runs at the start of each observer pass.
        /// </summary>
        private async Task ResubscribeToFaultedItemsAsync()
        {
            var reconnectSubscriptions = _subscriptionMap.Keys.Where(s =>
                s.MonitoredItems.Any(mi => mi.Status.Error != null));
            foreach (var subscription in reconnectSubscriptions)
            {
                try
                {
                    subscription.CreateItems();
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Returns true at once when already connected. Otherwise it creates a session that first
        /// updates the endpoint description and uses no preferred locales, stores it, sets
        /// IsConnected (raising SessionEstablished) and subscribes to publish errors. On failure it
        /// returns false. ServiceResultExceptions are logged with a message chosen by status code;
        /// other exception types are not logged.
        /// </summary>
        private async Task<bool> CreateSessionAsync(Opc.Ua.ApplicationConfiguration configuration,
            Opc.Ua.ConfiguredEndpoint endpoint, string sessionName, uint sessionTimeout,
            Opc.Ua.UserIdentity userIdentity)
        {
            try
            {
                if (IsConnected) return true;

                var session = await Session.Create(
                    configuration,
                    endpoint,
                    true,
                    sessionName,
                    sessionTimeout,
                    userIdentity,
                    null).ConfigureAwait(false);

                ClientSession = session;
                IsConnected = true;

                ClientSession.PublishError += OnClientSessionPublishError;

                Log.Info($"Connected to OPC UA server '{_endpoint?.EndpointUrl?.ToString() ?? "unknown"}'");
                return true;
            }
            catch (Exception ex)
            {
                if (ex is Opc.Ua.ServiceResultException serviceResultException)
                {
                    switch (serviceResultException.StatusCode)
                    {
                        case Opc.Ua.StatusCodes.BadSecurityChecksFailed:
                            Log.Error(
                                $"The server did not trust the client certificate. Add the client certificate to the servers trusted certificates.\r\n\r\n{ex.Message}");
                            break;
                        case Opc.Ua.StatusCodes.BadCertificateInvalid:
                            string errorText = "";
                            // Both strings are uppercased, so the match ignores case. A rejection
                            // reported by the remote host means the server refused the client
                            // certificate; any other message is reported as an invalid server
                            // certificate.
                            if (serviceResultException.Message.ToUpper().Contains("Error received from remote host".ToUpper()))
                            {
                                errorText += $"{serviceResultException.Result.StatusCode}: The client certificate could not be validated.";
                            }
                            else
                            {
                                errorText += $"server certificate invalid: {serviceResultException.Message}";
                            }
                            Log.Error(errorText);
                            break;
                        case Opc.Ua.StatusCodes.BadConfigurationError:
                            Log.Error($"The client certificate could not be found. Most likely this certificate is not valid anymore.");
                            break;
                        default:
                            Log.Error(
                                $"Could not connect to OPC UA server '{_endpoint?.EndpointUrl?.ToString() ?? "unknown"}'\nServer returned: {serviceResultException.Message}.");
                            break;
                    }
                }
            }

            return false;
        }
        #endregion

        #region events

        /// <summary>
        /// Raised only by the IsConnected setter, and only when the value actually changes.
        /// </summary>
        public event EventHandler<OpcUaSessionEventArgs> SessionStateChanged;

        #endregion

        #region properties

        /// <summary>
        /// Set by CreateSessionAsync and cleared by DisposeSessionAsync. Null means no session
        /// exists.
        /// </summary>
        public Session ClientSession { get; private set; }

        /// <summary>
        /// The setter raises SessionEstablished on false to true and SessionClosed on true to
        /// false; assigning the current value raises nothing. Handlers run before the field
        /// changes, so inside a handler IsConnected still returns the old value. Exceptions from
        /// handlers are logged, and the new value is stored anyway.
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                try
                {
                    if (!_isConnected && value == true)
                        this.SessionStateChanged?.Invoke(this, new OpcUaSessionEventArgs(OpcUaSessionState.SessionEstablished));
                    if (_isConnected && value == false)
                        this.SessionStateChanged?.Invoke(this, new OpcUaSessionEventArgs(OpcUaSessionState.SessionClosed));
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }

                _isConnected = value;
            }
        }
        #endregion

        #region iDispose

        /// <summary>
        /// Starts the asynchronous teardown and returns without waiting for the session close to
        /// finish.
        /// </summary>
        public async void Dispose()
        {
            DisposeAsync(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The timer is disposed first so no new observer pass is scheduled. The session is then
        /// closed with reconnect off, which also removes all subscriptions. The semaphores are
        /// disposed last because the close still uses the modify lock.
        /// </summary>
        protected virtual async Task DisposeAsync(bool disposing)
        {
            if (disposing)
            {
                _connectionMonitorTimer.Dispose();
                await CloseSessionAsync().ConfigureAwait(false);

                _modifySubscriptionsLock?.Dispose();
                _subscriptionNotificationLock?.Dispose();
                _updateVariablesLock?.Dispose();

                _sessionObserverLock.Dispose();
            }
        }

        #endregion

    }

}
