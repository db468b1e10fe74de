using OpcUaSessionState = Obdenix.Runtime.OpcUaSessionState;
using OpcUAFilterDefinition = Obdenix.Runtime.OpcUAFilterDefinition;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Configuration;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Logging;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;

namespace Obdenix.Designer.Core.DataClients.OPCUA;

public class OpcUaDataClient : IDisposable
{
    private const int _connectionMonitorInterval = 500;

    private Action<NodeId, object> _updateItemsSimple;
    private Action<string, NodeId, object> _updateItemsDynamic;
    private Action<string, NodeId, object> _updateItemsAdvanced;

    private readonly List<OpcUaListElementInfo> _subscribedListElements;
    private readonly Dictionary<Subscription, OpcUaListElementInfo> _subscriptionMap;
    private readonly Dictionary<string, Timer> _variablesMap;

    private NodeId _serverStatusNodeId;
    private bool _isConnected;
    private bool _connect;
    private Timer _connectionMonitorTimer;

    private readonly SemaphoreSlim _modifySubscriptionsLock;
    private readonly SemaphoreSlim _updateVariablesLock;
    private readonly SemaphoreSlim _subscriptionNotificationLock;
    private readonly SemaphoreSlim _sessionObserverLock;

    #region Current Session Information

    private string _sessionName;
    private uint _sessionTimeout;
    private ApplicationConfiguration _applicationConfiguration;
    private ConfiguredEndpoint _endpoint;
    private UserIdentity _userIdentity;
    
    #endregion

    public event EventHandler<OpcUaSessionEventArgs> SessionStateChanged;

    /// <summary>
    /// The client session, if there is one
    /// </summary>
    public Session ClientSession { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether the underlying client is connected to the server
    /// </summary>
    public bool IsConnected
    {
        get
        {
            return _isConnected;
        }

        set
        {
            try
            {
                // The event fires only on an actual change of state, and a handler that throws is
                // logged so the state update still happens.
                if (!_isConnected && value)
                {
                    SessionStateChanged?.Invoke(this, new OpcUaSessionEventArgs(OpcUaSessionState.SessionEstablished));
                }
                else if (_isConnected && !value)
                {
                    SessionStateChanged?.Invoke(this, new OpcUaSessionEventArgs(OpcUaSessionState.SessionClosed));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            _isConnected = value;
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OpcUaDataClient"/> class
    /// </summary>
    public OpcUaDataClient()
    {
        _subscribedListElements = [];
        _subscriptionMap = [];
        _variablesMap = [];

        _modifySubscriptionsLock = new SemaphoreSlim(1, 1);
        _updateVariablesLock = new SemaphoreSlim(1, 1);
        _subscriptionNotificationLock = new SemaphoreSlim(1, 1);
        _sessionObserverLock = new SemaphoreSlim(1, 1);

        _isConnected = false;
        _connect = false;
        // Node ids are fixed per namespace index, so the standard server state variable is always
        // read from namespace 0.
        _serverStatusNodeId = new NodeId(Opc.Ua.Variables.Server_ServerStatus_State, 0);

        CreateSessionObserver();
    }

    /// <summary>
    /// Initializes the OPC UA session. Each <see cref="OpcUaDataClient"/> can only own one session
    /// on the server, so no second session is supported.
    /// </summary>
    /// <param name="sessionName">The name of the session</param>
    /// <param name="sessionTimeout">The session timeout in seconds</param>
    /// <param name="applicationInstance">The application instance</param>
    /// <param name="endpointDescription">The endpoint to connect to</param>
    /// <param name="userIdentity">The user to connect as</param>
    public async Task InitializeSessionAsync(string sessionName, uint sessionTimeout, ApplicationInstance applicationInstance, EndpointDescription endpointDescription, UserIdentity userIdentity)
    {
        if (string.IsNullOrEmpty(sessionName))
        {
            throw new ArgumentNullException(nameof(sessionName));
        }

        // Because the value is unsigned, this check only rejects 0.
        if (sessionTimeout <= 0)
        {
            throw new ArgumentOutOfRangeException("sessionTimeout must be greater than 0");
        }

        if (applicationInstance == null)
        {
            throw new ArgumentNullException(nameof(applicationInstance));
        }

        if (endpointDescription == null)
        {
            throw new ArgumentNullException(nameof(endpointDescription));
        }

        if (userIdentity == null)
        {
            throw new ArgumentNullException(nameof(userIdentity));
        }

        // Check if there's already an established session
        if (ClientSession == null)
        {
            var configuration = applicationInstance.ApplicationConfiguration;
            var endpointConfiguration = EndpointConfiguration.Create(configuration);
            var endpoint = new ConfiguredEndpoint(null, endpointDescription, endpointConfiguration)
                {
                    UpdateBeforeConnect = true
                };

            _sessionName = sessionName;
            _sessionTimeout = sessionTimeout;
            _endpoint = endpoint;
            _applicationConfiguration = configuration;
            _userIdentity = userIdentity;
            _connect = true;

            // Observe Session (using Timer)
            await ObserveSession(false).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Connect the session
    /// </summary>
    /// <exception cref="InvalidOperationException">No current session information accessible</exception>
    public async Task ConnectAsync()
    {
        if (string.IsNullOrEmpty(_sessionName) || _applicationConfiguration == null || _endpoint == null || _userIdentity == null)
        {
            throw new InvalidOperationException("Cannot reconnect. Session information missing.");
        }

        await CreateSessionAsync(_applicationConfiguration, _endpoint, _sessionName, _sessionTimeout, _userIdentity).ConfigureAwait(false);
    }

    /// <summary>
    /// Create timer to cyclically (default: every 500ms) observe (and re-establish if necessary) the current session
    /// </summary>
    private void CreateSessionObserver()
    {
        if (_connectionMonitorTimer == null)
        {
            _connectionMonitorTimer = new Timer(s => { ObserveSession(timerInvoked: true); }, null, Timeout.Infinite, Timeout.Infinite);
        }
    }

    /// <summary>
    /// Closes the current session (if available)
    /// </summary>
    /// <param name="reconnect">If true: Session will automatically reconnect next time session is being observed</param>
    public async Task CloseSessionAsync(bool reconnect = false)
    {
        // This flag tells the observer whether to bring the session back on its next tick.
        _connect = reconnect;

        if (ClientSession != null)
        {
            try
            {
                await UnsubscribeAllAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            ClientSession.Close();
        }

        await DisposeSessionAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Dispose the current session (and unregister PublishError)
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

    /// <summary>
    /// Subscribes to the node(s) specified by the list element
    /// </summary>
    /// <param name="listElement">The list element</param>
    /// <param name="updateItemsSimple">The Execute method of the calling entry point. Needed to execute actions on incoming changed events.</param>
    /// <param name="updateItemsDynamic">The Execute method of the calling entry point. Needed to execute actions on incoming changed events.</param>
    /// <param name="updateItemsAdvanced">The Execute method of the calling entry point. Needed to execute actions on incoming changed events.</param>
    /// <param name="cancellationToken">The cancellation token</param>
    internal async Task SubscribeToListElementAsync(OpcUaListElementInfo listElement, Action<NodeId, object> updateItemsSimple, Action<string, NodeId, object> updateItemsDynamic, Action<string, NodeId, object> updateItemsAdvanced, CancellationToken cancellationToken)
    {
        // The dynamic callback is not checked here, yet the overload below requires it, so a null
        // value passes this check and then fails there.
        if (updateItemsSimple == null || updateItemsAdvanced == null)
        {
            throw new ArgumentNullException("UpdateItemsFunctions");
        }

        _updateItemsSimple = updateItemsSimple;
        _updateItemsDynamic = updateItemsDynamic;
        _updateItemsAdvanced = updateItemsAdvanced;

        await SubscribeToListElementAsync(listElement).ConfigureAwait(false);
    }

    /// <summary>
    /// Subscribes to the node(s) specified by the list element
    /// </summary>
    /// <param name="listElement">The list element</param>
    internal async Task SubscribeToListElementAsync(OpcUaListElementInfo listElement)
    {
        if (listElement == null)
        {
            throw new ArgumentNullException(nameof(listElement));
        }

        if (listElement.CommunicationInformation == null)
        {
            throw new ArgumentException(ResourcesHelper.GetValue("OpcUaDataClient_InternalError_ProvidedListElementDoesNotFeatureOPCUACommunic"));
        }

        if (_updateItemsSimple == null || _updateItemsDynamic == null || _updateItemsAdvanced == null)
        {
            throw new InvalidOperationException(ResourcesHelper.GetValue("OpcUaDataClient_InternalError_CouldNotFindFunctionsToUpdateShownTable_TryRec"));
        }

        // The element is remembered even without a session, so the observer can subscribe it once
        // a session exists.
        if (!_subscribedListElements.Contains(listElement))
        {
            _subscribedListElements.Add(listElement);
        }

        // Check if there is an active session
        if (ClientSession == null)
        {
            return;
        }

        try
        {
            // Wait is called inside the try, so a failure while waiting would still reach the
            // Release in finally.
            await _modifySubscriptionsLock.WaitAsync().ConfigureAwait(false); 

            // needed to convert namespaces from uri to index (example ns2)
            listElement.CommunicationInformation.ParseNodeIds(ClientSession.NamespaceUris);

            switch (listElement.CommunicationInformation.CommunicationType)
            {
                case OpcUaCommunicationType.Subscription:
                    // Register Publish to subscription
                    await AddSubscriptionsAsync(listElement).ConfigureAwait(false);
                    break;
                case OpcUaCommunicationType.Variables:
                    await AddVariablesAsync(listElement).ConfigureAwait(false);

                    break;
                default:
                    throw new ArgumentOutOfRangeException(ResourcesHelper.GetValue("OpcUaDataClient_SubscriptionForCommunicationType_0_IsNotSupported_", (listElement.CommunicationInformation == null ? null : EnumHelper.GetAttributeOfType<System.ComponentModel.DataAnnotations.DisplayAttribute>(listElement.CommunicationInformation.CommunicationType)?.Name) ?? "unknown"));
            }
        }
        finally
        {
            _modifySubscriptionsLock.Release();
        }
    }

    /// <summary>
    /// Remove the watcher for the provided nodes
    /// </summary>
    /// <param name="listElement">The list element</param>
    /// <returns>task results</returns>
    internal async Task<bool> UnsubscribeListElementAsync(OpcUaListElementInfo listElement)
    {
        try
        {
            await _modifySubscriptionsLock.WaitAsync().ConfigureAwait(false); 

            _subscribedListElements.Remove(listElement);

            // If there is a subscription: try to remove it from the watch points
            var subscription = _subscriptionMap.FirstOrDefault(m => m.Value.Equals(listElement)).Key;
            // Notification handlers are detached and the subscription disposed only if the session
            // actually removed it. Otherwise the subscription stays in the map.
            if (subscription != null && ClientSession.RemoveSubscription(subscription))
            {
                foreach (var monitoredItem in subscription.MonitoredItems)
                {
                    monitoredItem.Notification -= OnSessionSubscriptionNotification;
                }

                _subscriptionMap.Remove(subscription);
                subscription.Dispose();
            }

            // If there are variables active: try to remove them from the parse map
            if (_variablesMap.TryGetValue(listElement.Name, out Timer timer))
            {
                timer.Dispose();
                _variablesMap.Remove(listElement.Name);
            }

            // Returns true only when neither a subscription nor a polling timer remains for this
            // element.
            return !_subscriptionMap.Values.Contains(listElement) && !_variablesMap.ContainsKey(listElement.Name);
        }
        finally
        {
            _modifySubscriptionsLock.Release();
        }
    }

    public async Task<bool> UnsubscribeAllAsync()
    {
        List<Subscription> unsubscribed = [];

        try
        {
            await _modifySubscriptionsLock.WaitAsync().ConfigureAwait(false); 

            // Removal is done against the session first and the map is cleaned afterwards, because
            // the dictionary cannot be changed while it is being enumerated. If the server fails,
            // the first failing subscription stops the loop and the rest stay mapped.
            foreach (var subscriptionMapElement in _subscriptionMap)
            {
                try
                {
                    ClientSession.RemoveSubscription(subscriptionMapElement.Key);
                }
                catch (Exception)
                {
                    throw new MessageException(ResourcesHelper.GetValue("OpcUaDataClient_ASubscriptionCouldNotBeRemoved_TheServerMayBeUnreachable_"));
                }

                unsubscribed.Add(subscriptionMapElement.Key);
            }

            foreach (var subscription in unsubscribed)
            {
                _subscriptionMap.Remove(subscription);
                subscription.Dispose();
            }

            foreach (var v in _variablesMap)
            {
                v.Value?.Dispose();
            }

            _variablesMap.Clear();

            return !_subscriptionMap.Any() && !_variablesMap.Any();
        }
        finally
        {
            _modifySubscriptionsLock.Release();
        }
    }

    #region Event Handlers

    /// <summary>
    /// Handles session publication error events
    /// </summary>
    /// <param name="session">The session</param>
    /// <param name="args">Event informations</param>
    private async void OnClientSessionPublishError(ISession session, PublishErrorEventArgs args)
    {
    }

    /// <summary>
    /// Handles monitored item notification events
    /// </summary>
    /// <param name="monitoredItem">The notified monitored item</param>
    /// <param name="args">Event informations</param>
    private async void OnSessionSubscriptionNotification(MonitoredItem monitoredItem, MonitoredItemNotificationEventArgs args)
    {
        // This is an async void event handler, so TryRunAsync must contain every failure; an
        // exception escaping here would surface on the publishing thread.
        await global::Obdenix.ObjectExtensions.TryRunAsync(this, async () =>
        {
            try
            {
                await _subscriptionNotificationLock.WaitAsync().ConfigureAwait(false);

                // Monitored items carry no list element of their own, so it is looked up through
                // the owning subscription. The subscription is added to the map only after Create
                // succeeds, so a notification that arrives before that would miss the lookup.
                OpcUaListElementInfo listElement = _subscriptionMap[monitoredItem.Subscription];
                // The callbacks are copied first, so that a later SubscribeToListElementAsync call
                // that replaces them cannot swap them out partway through one notification.
                Action<NodeId, object> updateItemsSimple = _updateItemsSimple;
                Action<string, NodeId, object> updateItemsDynamic = _updateItemsDynamic;
                Action<string, NodeId, object> updateItemsAdvanced = _updateItemsAdvanced;
                object value = null;
                if (args.NotificationValue is MonitoredItemNotification monitoredItemNotification)
                {
                    value = monitoredItemNotification.Value.Value;
                }
                else if (args.NotificationValue is EventFieldList)
                {
                    EventFieldList eventFieldList = (EventFieldList)args.NotificationValue;
                    VariantCollection eventFields = eventFieldList.EventFields;
                    int eventTypeIndex = 2;
                    int messageIndex = 8;
                    if (monitoredItem.Filter is EventFilter)
                    {
                        EventFilter eventFilter = (EventFilter)monitoredItem.Filter;
                        // The event field positions follow the order of the filter's select
                        // clauses, so the "EventType" and "Message" fields are located by browse
                        // name. When no clause matches, the fixed positions 2 and 8 are used
                        // instead.
                        int eventTypeClauseIndex = eventFilter.SelectClauses.FindIndex((SimpleAttributeOperand s) => s.BrowsePath.Any((QualifiedName p) => p.Name.Equals("EventType", StringComparison.InvariantCulture)));
                        eventTypeIndex = ((eventTypeClauseIndex >= 0) ? eventTypeClauseIndex : 2);
                        int messageClauseIndex = eventFilter.SelectClauses.FindIndex((SimpleAttributeOperand s) => s.BrowsePath.Any((QualifiedName p) => p.Name.Equals("Message", StringComparison.InvariantCulture)));
                        messageIndex = ((messageClauseIndex >= 0) ? messageClauseIndex : 8);
                    }

                    // The event type NodeId is read back from the server so the text shows its
                    // display name, e.g. "<event type name>: '<message>'". This needs a connected
                    // session, because ReadNode calls CheckConnection first.
                    NodeId nodeId = eventFields[eventTypeIndex].Value as NodeId;
                    value = ReadNode(nodeId).DisplayName.Text + ": '" + eventFields[messageIndex].Value.ToString() + "'";
                }
                else
                {
                    value = string.Empty;
                }

                string nodeIdAsString = monitoredItem.StartNodeId.ToString();
                // A local timestamp with millisecond precision is the row key for Dynamic and
                // Advanced lists, e.g. 2024-03-05 14:07:09.123 gives "20240305-140709.123". Two
                // notifications within the same millisecond get the same key.
                string sequenceNumber = DateTime.Now.ToString("yyyyMMdd-HHmmss.fff", CultureInfo.InvariantCulture);
                switch (listElement.MessageType)
                {
                    case OpcUaMessageType.Simple:
                        updateItemsSimple.Invoke(nodeIdAsString, value);

                        break;
                    case OpcUaMessageType.Dynamic:
                        updateItemsDynamic.Invoke(sequenceNumber, nodeIdAsString, value);
                        break;
                    case OpcUaMessageType.Advanced:
                        updateItemsAdvanced.Invoke(sequenceNumber, nodeIdAsString, value);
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

    #region Forwarded Methods
    /// <summary>
    /// Forwards the request from the session
    /// </summary>
    /// <param name="nodeId">The node id</param>
    /// <returns>The node of the provided gatecontroller</returns>
    public Node ReadNode(NodeId nodeId)
    {
        CheckConnection();

        return ClientSession.ReadNode(nodeId);
    }

    /// <summary>
    /// Forwards the request from the session
    /// </summary>
    /// <param name="opcnamespace">The namespace</param>
    /// <param name="identifier">The identifier</param>
    /// <returns>The node of the provided gatecontroller</returns>
    public Node ReadNode(string opcnamespace, string identifier)
    {
        CheckConnection();

        // The namespace URI is turned into this session's index. A negative result means the URI
        // is unknown to the server, and null is returned.
        var nsIndex = OpcUaHelper.ConvertNamespaceUriToNamespaceIndex(opcnamespace, ClientSession?.NamespaceUris);
        if (nsIndex >= 0)
        {
            var fullNodeId = NodeId.Parse($"ns={nsIndex};{identifier}");

            return ClientSession.ReadNode(fullNodeId);
        }

        return null;
    }

    /// <summary>
    /// Forwards the request from the session
    /// </summary>
    /// <param name="opcnamespace">The namespace</param>
    /// <param name="identifier">The identifier</param>
    public async Task<Node> ReadNodeAsync(string opcnamespace, string identifier, CancellationToken? nullableCancellationToken)
    {
        CheckConnection();

        int nsIndex = OpcUaHelper.ConvertNamespaceUriToNamespaceIndex(opcnamespace, ClientSession.NamespaceUris);

        return await ReadNodeAsync(nsIndex, identifier, nullableCancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Forwards the request from the session
    /// </summary>
    /// <param name="namespaceIndex">The index of the namespace</param>
    /// <param name="identifier">The identifier</param>
    public async Task<Node> ReadNodeAsync(int namespaceIndex, string identifier, CancellationToken? nullableCancellationToken)
    {
        CheckConnection();

        if (namespaceIndex >= 0)
        {
            var fullNodeId = NodeId.Parse($"ns={namespaceIndex};{identifier}");

            // Cancelling sends a cancel request to the session. The registration is disposed only
            // after a read that completes without an exception.
            CancellationTokenRegistration? cancellationTokenRegistration =
                nullableCancellationToken?.Register(() =>
                {
                    ClientSession.Cancel(null, 0, out uint _);
                });

            var node = ClientSession.ReadNode(fullNodeId);

            cancellationTokenRegistration?.Dispose();

            return node;
        }

        return null;
    }

    /// <summary>
    /// Forwards the request from the session
    /// </summary>
    /// <param name="nodeId">The node id</param>
    /// <returns>The node of the provided gatecontroller</returns>
    public DataValue ReadValue(NodeId nodeId)
    {
        CheckConnection();

        return ClientSession.ReadValue(nodeId);
    }

    /// <summary>
    /// Forwards the request from the session
    /// </summary>
    public Task<Tuple<DataValueCollection, DiagnosticInfoCollection>> ReadAsync(RequestHeader requestHeader, double maxAge, TimestampsToReturn timestampsToReturn, ReadValueIdCollection nodesToRead)
    {
        return Task.Factory.FromAsync(
           (callback, state) => ClientSession.BeginRead(
              requestHeader,
              maxAge,
              timestampsToReturn,
              nodesToRead,
              callback,
              state),
           (result) =>
           {
               try
               {
                   ClientSession.EndRead(result, out DataValueCollection results, out DiagnosticInfoCollection diagnosticInfos);
                   return new Tuple<DataValueCollection, DiagnosticInfoCollection>(results, diagnosticInfos);
               }
               catch (ObjectDisposedException ex)
               {
                   // A session disposed in the middle of a read is treated as a cancellation and
                   // gives a null result.
                   LogHelper.Info(ResourcesHelper.GetValue("OpcUaDataClient_OPCUAReadCanceled_r_r_0_", ex));
                   return null;
               }
               catch (ServiceResultException ex)
               {
                   throw new MessageException(ResourcesHelper.GetValue("OpcUaDataClient_CouldNotFetchOPCUANode_rError_0_", ex.InnerResult?.LocalizedText?.Text ?? ex.Message));
               }
           },
           TaskCreationOptions.DenyChildAttach);
    }

    public void WriteValue(NodeId nodeId, object value)
    {
        CheckConnection();

        WriteValue nodeToWrite = new WriteValue();
        nodeToWrite.NodeId = nodeId;
        nodeToWrite.AttributeId = Attributes.Value;
        nodeToWrite.Value = new DataValue();
        nodeToWrite.Value.Value = value;

        WriteValueCollection nodesToWrite = new WriteValueCollection();
        nodesToWrite.Add(nodeToWrite);

        // call write service.
        ResponseHeader responseHeader = ClientSession.Write(
            null,
            nodesToWrite,
            out StatusCodeCollection results,
            out DiagnosticInfoCollection diagnosticInfos);

        // check for error.
        ClientBase.ValidateResponse(results, nodesToWrite);
        ClientBase.ValidateDiagnosticInfos(diagnosticInfos, nodesToWrite);

        // Only one value is written, so the status at index 0 is the whole result.
        if (StatusCode.IsBad(results[0]))
        {
            throw ServiceResultException.Create(results[0], 0, diagnosticInfos, responseHeader.StringTable);
        }
    }

    public IList<object> CallMethod(NodeId objectId, NodeId methodId, params object[] args)
    {
        CheckConnection();

        return ClientSession.Call(objectId, methodId, args);
    }
    #endregion

    public string GetNamespaceFromIndex(ushort index)
    {
        var v = ClientSession?.NamespaceUris;
        if (v != null)
            return v.GetString(index);

        // Without a session only namespace 0 can be resolved, to the standard OPC UA namespace
        // URI. Any other index gives an empty string.
        if (index == 0)
            return "http://opcfoundation.org/UA/";

        return string.Empty;
    }

    #region Session Management
    /// <summary>
    /// Adds subscription informations for the provided list element
    /// </summary>
    /// <param name="listElement">The list element</param>
    /// <returns>True if a point was added, false otherwise</returns>
    private async Task<bool> AddSubscriptionsAsync(OpcUaListElementInfo listElement)
    {
        // Check if the communication informations could be retrieved for the list element
        if (listElement.CommunicationInformation is not OpcUaListElementSubscriptionInfo subscriptionCommunicationInfo)
        {
            return false;
        }

        // The subscription copies the session defaults and then overrides them with the values
        // configured for the list element.
        var subscription = new Subscription(ClientSession.DefaultSubscription)
        {
            PublishingEnabled = true,
            PublishingInterval = subscriptionCommunicationInfo.PublishingInterval,
            Priority = subscriptionCommunicationInfo.Priority,
            KeepAliveCount = subscriptionCommunicationInfo.KeepAliveCount,
            LifetimeCount = subscriptionCommunicationInfo.LifetimeCount,
            MaxNotificationsPerPublish = subscriptionCommunicationInfo.MaxNotificationsPerPublish,
            DisplayName = "Subscription " + listElement.Name,
        };

        foreach (var itemCollection in subscriptionCommunicationInfo.ItemCollection)
        {
            if (itemCollection.NodeId == null)
            {
                throw new MessageException(ResourcesHelper.GetValue("OpcUaDataClient_NodeIdFor_0_NotFound_", itemCollection.Title));
            }

            // Check the node class before creating the monitor
            try
            {
                // The node class is read from the server only when it is unspecified. The result
                // is stored on the item, so later resubscribes skip this read.
                if (itemCollection.NodeClass == NodeClass.Unspecified)
                {
                    var item = ReadNode(itemCollection.NodeId);
                    itemCollection.NodeClass = item.NodeClass;
                }
            }
            catch (ServiceResultException ex)
            {
                throw new MessageException($"Datasource '{listElement.Name}' cannot subscribe to node '{itemCollection.NodeId}'. Server returned: {ex.Message}.");
            }

            var monitoredItem = new MonitoredItem(subscription.DefaultItem)
            {
                StartNodeId = itemCollection.NodeId,
                DisplayName = itemCollection.Title,
                NodeClass = itemCollection.NodeClass
            };

            switch (monitoredItem.NodeClass)
            {
                case NodeClass.Variable:
                    // Variables are monitored for value changes, objects for the events they
                    // notify. Every other node class is rejected.
                    monitoredItem.AttributeId = Attributes.Value;

                    break;
                case NodeClass.Object:
                    {
                        monitoredItem.AttributeId = Attributes.EventNotifier;

                        List<NodeId> eventTypeIdList = null;
                        if (itemCollection.Events?.Count > 0)
                        {
                            eventTypeIdList = [];
                            foreach (OpcUaListElementSubscriptionItemEventInfo uaEvent in itemCollection.Events)
                            {
                                var namespaceInformations = ClientSession.NamespaceUris;
                                // GetIndex returns -1 for a URI that is not in the session's
                                // namespace table, and that case is reported as an error for this
                                // event.
                                var nsIndex = namespaceInformations.GetIndex(uaEvent.NamespaceUri);
                                if (nsIndex > -1)
                                {
                                    var itemId = ExpandedNodeId.Parse($"ns={nsIndex};{uaEvent.Identifier}", namespaceInformations);
                                    eventTypeIdList.Add(itemId);
                                }
                                else
                                {
                                    throw new MessageException(ResourcesHelper.GetValue("OpcUaDataClient_CouldNotSubscribeToEventNs_0_Name_1_", uaEvent.NamespaceUri, uaEvent.Name));
                                }
                            }
                        }

                        var subscriptionFilter = new OpcUAFilterDefinition
                        {
                            AreaId = itemCollection.NodeId,
                            Severity = EventSeverity.Min,
                            EventTypes = eventTypeIdList,
                            IgnoreSuppressedOrShelved = true
                        };

                        // An empty event type array is passed when no events are configured,
                        // instead of null.
                        subscriptionFilter.SelectClauses = subscriptionFilter.BuildSelectClauses(ClientSession, eventTypeIdList?.ToArray() ?? []);

                        monitoredItem.Filter = subscriptionFilter.BuildFilter(ClientSession);
                        // The filter definition is kept on the monitored item's Handle, so the
                        // item can be matched back to the filter that produced it.
                        monitoredItem.Handle = subscriptionFilter;
                        break;
                    }
                default:
                    throw new MessageException(ResourcesHelper.GetValue("OpcUaDataClient_CannotSubscribeToNode_0_", itemCollection.NodeId ?? "unknown"));
            }

            // Register notification event
            monitoredItem.Notification += OnSessionSubscriptionNotification;
            subscription.AddItem(monitoredItem);
        }

        // Add subscription
        if (ClientSession.AddSubscription(subscription))
        {
            // Create subscription
            subscription.Create();

            // Create reports per-item failures only through Status, so every item is checked. The
            // first failing item aborts with a message, and the subscription is left on the
            // session without being added to the map.
            foreach (var monitoredItem in subscription.MonitoredItems)
            {
                if (monitoredItem.Status.Error != null)
                {
                    throw new MessageException(ResourcesHelper.GetValue("OpcUaDataClient_CouldNotSubscribeToNode_0_ServerReturned_1_", monitoredItem.StartNodeId, monitoredItem.Status.Error.StatusCode));
                }
            }

            // Add subscription to addresses map if subscription was created successfully
            if (subscription.Id > 0)
            {
                _subscriptionMap.Add(subscription, listElement);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adds variables watcher point for the provided list element
    /// </summary>
    /// <param name="listElement">The list element</param>
    /// <returns>True if a point was added, false otherwise</returns>
    private async Task<bool> AddVariablesAsync(OpcUaListElementInfo listElement)
    {
        // Check if the communication informations could be retrieved for the list element
        if (listElement.CommunicationInformation is OpcUaListElementVariablesInfo variablesCommunicationInfo && variablesCommunicationInfo.ItemCollection != null && !_variablesMap.ContainsKey(listElement.Name))
        {
            foreach (OpcUaListElementCommunicationItemInfo communicationItemInfo in variablesCommunicationInfo.ItemCollection)
            {
                try
                {
                    // Each node is read once up front so that a missing or inaccessible node fails
                    // the subscribe call instead of the later background poll.
                    ReadNode(communicationItemInfo.NodeId);
                }
                catch (ServiceResultException ex)
                {
                    throw new MessageException($"Could not listen to node '{communicationItemInfo.NodeId}'. Server returned: {ex.Message}.");
                }
            }

            // A due time of 0 with no period gives one immediate read. UpdateVariablesAsync rearms
            // the timer itself after each read. The timer is keyed by list element name, so a
            // second element with the same name is not added.
            _variablesMap.Add(listElement.Name, new Timer(s => { UpdateVariablesAsync(listElement); }, null, 0, Timeout.Infinite));

            return true;
        }

        return false;
    }

    /// <summary>
    /// Updates the variables for the specified list element
    /// </summary>
    /// <param name="listElement">The list element</param>
    /// <returns>A task</returns>
    /// <exception cref="MessageException"></exception>
    private async Task UpdateVariablesAsync(OpcUaListElementInfo listElement)
    {
        // Ensure the repeat timer pauses while fetching the variables
        _variablesMap[listElement.Name].Change(Timeout.Infinite, Timeout.Infinite);

        // Cache the provided actions for calling the execute method
        var updateItemsSimple = _updateItemsSimple;
        var updateItemsDynamic = _updateItemsDynamic;
        var updateItemsAdvanced = _updateItemsAdvanced;

        await _updateVariablesLock.WaitAsync().ConfigureAwait(false);

        try
        {
            if (ClientSession == null || !ClientSession.Connected || ClientSession.KeepAliveStopped)
            {
                throw new MessageException(ResourcesHelper.GetValue("OpcUaDataClient_NoConnectedSessionFoundForOPCUAList_0_", listElement.Name));
            }

            var variablesCollection = listElement.CommunicationInformation.ItemCollection;
            if (variablesCollection == null || !variablesCollection.Any())
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("OpcUaDataClient_NoVariablesFoundToFetch_"));
            }

            var variableIds = new List<NodeId>();
            var expectedTypes = new List<Type>();

            foreach (var item in variablesCollection)
            {
                if (item.NodeId != null)
                {
                    variableIds.Add(item.NodeId);
                    expectedTypes.Add(typeof(object));
                }
            }

            // Values and errors come back in the same order as variableIds. Items with a null
            // NodeId are skipped, so index i matches variablesCollection[i] only when no NodeId in
            // the collection is null.
            ClientSession.ReadValues(variableIds, expectedTypes, out List<object> values, out List<ServiceResult> errors);

            // Call the Execute method of the calling class for each variable
            for (int i = 0; i < variableIds.Count; i++)
            {
                // Check if reading the value was successful
                if (ServiceResult.IsGood(errors[i]))
                {
                    var nodeId = variablesCollection[i].NodeId;
                    var value = values[i];
                    var id = DateTime.Now.ToString("yyyyMMdd-HHmmss.fff", CultureInfo.InvariantCulture);

                    switch (listElement.MessageType)
                    {
                        case OpcUaMessageType.Simple:
                            updateItemsSimple.Invoke(nodeId, value);
                            break;
                        case OpcUaMessageType.Dynamic:
                            updateItemsDynamic.Invoke(id, nodeId, value);
                            break;
                        case OpcUaMessageType.Advanced:
                            updateItemsAdvanced.Invoke(id, nodeId, value);
                            break;
                    }
                }
                else
                {
                    // The inner throw is always caught by the bare catch below, so the message
                    // without the symbolic id is the one that leaves this block. The outer catch
                    // then replaces it with a generic message for the whole data source.
                    try
                    {
                        string errorMessageSymbolicId = ServiceResult.LookupSymbolicId(errors[i].Code);


                        throw new MessageException(ResourcesHelper.GetValue("OpcUaDataClient_UnableToReadValueFor_0_OfOPCUADataSource_1_Error_2_", variableIds[i], listElement.Name, errorMessageSymbolicId));
                    }
                    catch
                    {
                        throw new MessageException(ResourcesHelper.GetValue("OpcUaDataClient_UnableToReadValueFor_0_OfOPCUADataSource_1_", variableIds[i], listElement.Name));
                    }
                }
            }
        }
        catch (Exception)
        {
            LogHelper.Error(new MessageException(ResourcesHelper.GetValue("OpcUaDataClient_UnableToUpdateVariablesForOPCUADataSource_0_", listElement.Name)));
        }
        finally
        {
            _updateVariablesLock.Release();
        }

        // Unpause the periodical timer
        if (listElement.CommunicationInformation is OpcUaListElementVariablesInfo variablesCommunicationInfo)
        {
            // ReloadInterval is in seconds, e.g. 5 gives a 5000 ms delay before the next single
            // read.
            _variablesMap[listElement.Name].Change(variablesCommunicationInfo.ReloadInterval * 1000, Timeout.Infinite);
        }
    }

    /// <summary>
    /// Checks the current connection
    /// </summary>
    /// <exception cref="InvalidOperationException"></exception>
    private void CheckConnection()
    {
        if (!IsConnected)
        {
            throw new InvalidOperationException(ResourcesHelper.GetValue("OpcUaDataClient_ConnectionToServerCouldNotBeEstablished_"));
        }
    }

    /// <summary>
    /// Invokes the session observation, using the Timer chain.
    /// In case of an error while resolving the session status the error will be logged.
    /// In case the method is invoked manually, the exception will be re-thrown (e.g. server connection can't be established initially).
    /// </summary>
    private async Task ObserveSession(bool timerInvoked = false)
    {
        try
        {
            // Stop timer as long as the session will be validated (otherwise the methods will be fired twice)
            _connectionMonitorTimer.Change(Timeout.Infinite, Timeout.Infinite);

            await _sessionObserverLock.WaitAsync().ConfigureAwait(false);

            // Reactivate faulted items
            await ResubscribeToFaultedItemsAsync().ConfigureAwait(false);

            // If session is invalid: session has no or a garbage server status node id
            if (ClientSession == null || _serverStatusNodeId == null)
            {
                IsConnected = false;
            }

            // If session is expected to be valid: test connection
            if (IsConnected)
            {
                try
                {
                    if (StatusCode.IsGood(ClientSession.ReadValue(_serverStatusNodeId).StatusCode))
                    {
                        IsConnected = true;
                    }
                    else
                    {
                        IsConnected = false;
                    }
                }
                catch (Exception ex)
                {
                    IsConnected = false;

                    if (_connect)
                    {
                        if (timerInvoked) // Log exception if invoked by timer, otherwise: re-throw
                        {
                            LogHelper.Error(ex);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
            else
            {
                // If session is expected to be valid but is not: try establishing session and restore subscriptions as set
                if (_connect)
                {
                    // The old session and its server subscriptions are removed first. The
                    // reconnect flag keeps _connect true, so the next tick still tries to
                    // reconnect if this attempt fails.
                    await CloseSessionAsync(reconnect: true).ConfigureAwait(false);
                    try
                    {
                        await ConnectAsync().ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        if (timerInvoked) // Log exception if invoked by timer, otherwise: re-throw
                        {
                            LogHelper.Error(ex);
                        }
                        else
                        {
                            throw;
                        }
                    }

                    if (IsConnected) // Restore subscriptions
                    {
                        // _subscribedListElements keeps every element ever subscribed, even ones
                        // added while no session existed. Each one is rebuilt on the new session
                        // with the same callbacks.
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
            // A timer-invoked check only logs failures, because rethrowing inside the timer
            // callback would be lost. A manual call, such as the first connect, rethrows so the
            // caller sees why the connection failed.
            if (timerInvoked) // Log exception if invoked by timer, otherwise: re-throw
            {
                LogHelper.Error(ex);
            }
            else
            {
                throw;
            }
        }
        finally
        {
            _sessionObserverLock.Release();
        }

        // Re-activate session timer
        _connectionMonitorTimer.Change(_connectionMonitorInterval, Timeout.Infinite);
    }

    /// <summary>
    /// Resubscribes all faulted items
    /// </summary>
    /// <returns>A task</returns>
    private async Task ResubscribeToFaultedItemsAsync()
    {
        // Only subscriptions in the map are checked, so one whose items are all healthy is left
        // alone. Errors from CreateItems are logged per subscription so one failing subscription
        // does not stop the others from being retried.
        var faultedSubscriptions = _subscriptionMap.Keys.Where(s => s.MonitoredItems.Any(mi => mi.Status.Error != null));
        foreach (var subscription in faultedSubscriptions)
        {
            try
            {
                subscription.CreateItems();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
    }
    #endregion

    #region Deprecated

    /// <summary>
    /// Creates the session
    /// </summary>
    /// <param name="configuration">The configuration</param>
    /// <param name="endpoint">The endpoint</param>
    /// <param name="sessionName">Name of the session (has to be unique per session)</param>
    /// <param name="sessionTimeout">The session timeout</param>
    /// <param name="userIdentity">The user</param>
    /// <exception cref="MessageException">
    /// The client certificate validation errors are catched and rethrown.
    /// </exception>
    private async Task<bool> CreateSessionAsync(ApplicationConfiguration configuration, ConfiguredEndpoint endpoint, string sessionName, uint sessionTimeout, UserIdentity userIdentity)
    {
        try
        {
            // When a session is already connected, no second one is created.
            if (IsConnected) // Only create session if none is available
            {
                return true;
            }

            // Create the session
            var clientSession = await Session.Create(
                configuration,
                endpoint,
                true,
                sessionName,
                sessionTimeout,
                userIdentity,
                null).ConfigureAwait(false);

            ClientSession = clientSession as Session;
            IsConnected = true;

            ClientSession.PublishError += OnClientSessionPublishError;

            Log.Info($"Connected to OPC UA server '{_endpoint?.EndpointUrl?.ToString() ?? "unknown"}'");

            return true;
        }
        catch (Exception ex)
        {
            if (ex is ServiceResultException srex)
            {
                switch (srex.StatusCode)
                {
                    // The server did not trust the clients certificate
                    case 0x80130000:
                        {
                            throw new MessageException(ResourcesHelper.GetValue("OpcUaDataClient_TheServerDidNotTrustTheClientCertificate_AddTheClientCertifi") + "\r\n\r\n" + ex.Message);
                        }

                    // This status code is rethrown unchanged instead of being wrapped in a
                    // MessageException.
                    case 0x801A0000:
                        {
                            throw;
                        }

                    // Server or client certificate could not be validated
                    case 0x80140000:
                        {
                            var errorString = "";
                            // The text check separates a rejection reported by the remote host
                            // from a local check of the server certificate failing.
                            if (srex.Message.ToUpper().Contains("Error received from remote host".ToUpper()))
                            {
                                errorString += $"{srex.Result.StatusCode}: {ResourcesHelper.GetValue("OpcUaDataClient_TheClientCertificateCouldNotBeValidated_")}";
                            }
                            else
                            {
                                errorString += $"{ResourcesHelper.GetValue("OpcUaDataClient_ServerCertificateInvalid")}: {srex.Message}";
                            }
                            throw new MessageException(errorString);
                        }

                    // The client certificate cannot be validated
                    case 0x80890000:
                        {
                            throw new MessageException(ResourcesHelper.GetValue("OpcUaDataClient_TheClientCertificateCannotBeValidated_CheckIfItIsStillValid_"));
                        }

                    // Other exception
                    default:
                        {
                            throw new MessageException(ResourcesHelper.GetValue("OpcUaDataClient_CouldNotConnectToOPCUAServer_0_", _endpoint?.EndpointUrl?.ToString() ?? "-") + "\n" + srex.Message);
                        }
                }
            }

            return false;
        }
    }
    #endregion

    #region IDisposable Support
    /// <summary>
    /// Dispose the object (sync)
    /// </summary>
    public async void Dispose()
    {
        // The task is not awaited, so Dispose returns before the session is closed and the locks
        // are disposed.
        DisposeAsync(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Executes tasks needed when Dispose or DisposeAsync is invoked
    /// </summary>
    /// <param name="disposing">Dispose underlying objects (if true)</param>
    protected virtual async Task DisposeAsync(bool disposing)
    {
        if (disposing)
        {
            // The monitor timer is stopped first so it cannot reconnect while the session is being
            // closed.
            _connectionMonitorTimer.Dispose();
            await CloseSessionAsync(reconnect: false).ConfigureAwait(false);

            _modifySubscriptionsLock?.Dispose();
            _subscriptionNotificationLock?.Dispose();
            _updateVariablesLock?.Dispose();
            _sessionObserverLock.Dispose();
        }
    }
    #endregion
}
