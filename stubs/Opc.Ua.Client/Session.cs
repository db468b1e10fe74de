// Stand-in for the OPC UA .NET client (assembly Opc.Ua.Client): sessions, subscriptions and
// monitored items. No OPC UA server is rebuilt: Session.Create reports that no server answered
// (BadNotConnected), so the runtime's OPC UA data source runs into its own error handling.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Opc.Ua.Client
{
    public class PublishErrorEventArgs : EventArgs
    {
        public PublishErrorEventArgs(ServiceResult status) { Status = status; }
        public ServiceResult Status { get; }
    }

    public delegate void PublishErrorEventHandler(ISession session, PublishErrorEventArgs e);

    public class MonitoredItemNotificationEventArgs : EventArgs
    {
        public MonitoredItemNotificationEventArgs(object notificationValue) { NotificationValue = notificationValue; }
        public object NotificationValue { get; }
    }

    public delegate void MonitoredItemNotificationEventHandler(MonitoredItem monitoredItem, MonitoredItemNotificationEventArgs e);

    public class MonitoredItem
    {
        public MonitoredItem() { }
        public MonitoredItem(MonitoredItem template) : this()
        {
            if (template != null)
            {
                AttributeId = template.AttributeId;
                SamplingInterval = template.SamplingInterval;
                QueueSize = template.QueueSize;
            }
        }

        public NodeId StartNodeId { get; set; }
        public string DisplayName { get; set; }
        public NodeClass NodeClass { get; set; }
        public uint AttributeId { get; set; } = Attributes.Value;
        public int SamplingInterval { get; set; } = -1;
        public uint QueueSize { get; set; }
        public MonitoringFilter Filter { get; set; }
        public object Handle { get; set; }
        public Subscription Subscription { get; internal set; }
        public MonitoredItemStatus Status { get; } = new MonitoredItemStatus();

        public event MonitoredItemNotificationEventHandler Notification;

        internal void RaiseNotification(object value) => Notification?.Invoke(this, new MonitoredItemNotificationEventArgs(value));
    }

    public class MonitoredItemStatus
    {
        public ServiceResult Error { get; internal set; }
        public MonitoringFilter Filter { get; internal set; }
    }

    /// <summary>Browses the references of nodes through a session.</summary>
    public class Browser
    {
        public Browser(Session session) { Session = session; }

        public Session Session { get; }
        public BrowseDirection BrowseDirection { get; set; } = BrowseDirection.Forward;
        public NodeId ReferenceTypeId { get; set; }
        public bool IncludeSubtypes { get; set; } = true;
        public int NodeClassMask { get; set; }
        public uint ResultMask { get; set; } = (uint)BrowseResultMask.All;
        public bool ContinueUntilDone { get; set; }

        public ReferenceDescriptionCollection Browse(NodeId nodeId)
        {
            Session.Browse(null, null, 0, new BrowseDescriptionCollection
            {
                new BrowseDescription { NodeId = nodeId, BrowseDirection = BrowseDirection, ReferenceTypeId = ReferenceTypeId, IncludeSubtypes = IncludeSubtypes, NodeClassMask = (uint)NodeClassMask, ResultMask = ResultMask }
            }, out var results, out _);
            return results.Count > 0 ? results[0].References : new ReferenceDescriptionCollection();
        }
    }

    public class Subscription : IDisposable
    {
        private readonly List<MonitoredItem> _items = new List<MonitoredItem>();

        public Subscription() { }
        public Subscription(Subscription template)
        {
            if (template != null)
            {
                PublishingInterval = template.PublishingInterval;
                KeepAliveCount = template.KeepAliveCount;
                LifetimeCount = template.LifetimeCount;
            }
        }

        public uint Id { get; private set; }
        public string DisplayName { get; set; }
        public bool PublishingEnabled { get; set; }
        public int PublishingInterval { get; set; }
        public byte Priority { get; set; }
        public uint KeepAliveCount { get; set; }
        public uint LifetimeCount { get; set; }
        public uint MaxNotificationsPerPublish { get; set; }
        public MonitoredItem DefaultItem { get; } = new MonitoredItem();
        public IEnumerable<MonitoredItem> MonitoredItems => _items;
        public Session Session { get; internal set; }

        public void AddItem(MonitoredItem item) { item.Subscription = this; _items.Add(item); }
        public void RemoveItem(MonitoredItem item) { _items.Remove(item); item.Subscription = null; }
        public void Create() => throw Session.NotConnected();
        public void CreateItems() => throw Session.NotConnected();
        public void ApplyChanges() => throw Session.NotConnected();
        public void ConditionRefresh() => throw Session.NotConnected();
        public void Dispose() => _items.Clear();
    }

    /// <summary>The client-side cache of the server's nodes; Find reads a node not yet cached from the server.</summary>
    public interface INodeCache
    {
        INode Find(ExpandedNodeId nodeId);
    }

    /// <summary>The node cache of a session that has no server: nothing is cached and nothing can be read.</summary>
    internal sealed class EmptyNodeCache : INodeCache, ITypeTable
    {
        public INode Find(ExpandedNodeId nodeId) => null;

        /// <summary>Without the server's type hierarchy only a type itself counts as its own subtype.</summary>
        public bool IsTypeOf(ExpandedNodeId subTypeId, NodeId superTypeId) =>
            subTypeId != null && superTypeId != null && Equals((NodeId)subTypeId, superTypeId);
    }

    public interface ISession : IDisposable
    {
        bool Connected { get; }
        NamespaceTable NamespaceUris { get; }
    }

    /// <summary>A session with an OPC UA server.</summary>
    public class Session : ISession
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        private Session() { }

        public bool Connected => false;
        public bool KeepAliveStopped => true;
        public NamespaceTable NamespaceUris { get; } = new NamespaceTable();
        public ISystemContext SystemContext { get; } = new SystemContext();
        public Subscription DefaultSubscription { get; } = new Subscription();
        public IEnumerable<Subscription> Subscriptions => _subscriptions;
        public INodeCache NodeCache => _cache;
        public ITypeTable TypeTree => _cache;

        private readonly EmptyNodeCache _cache = new EmptyNodeCache();

        public event PublishErrorEventHandler PublishError;

        internal static ServiceResultException NotConnected() =>
            new ServiceResultException(StatusCodes.BadNotConnected, "No OPC UA server is connected.");

        /// <summary>Opens a session with the server of the endpoint; no server answers this stand-in.</summary>
        public static Task<Session> Create(ApplicationConfiguration configuration, ConfiguredEndpoint endpoint, bool updateBeforeConnect,
            string sessionName, uint sessionTimeout, UserIdentity identity, IList<string> preferredLocales)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            if (endpoint == null) throw new ArgumentNullException(nameof(endpoint));
            return Task.FromException<Session>(new ServiceResultException(StatusCodes.BadNotConnected,
                $"The OPC UA server at '{endpoint.EndpointUrl}' could not be reached."));
        }

        public bool AddSubscription(Subscription subscription)
        {
            subscription.Session = this;
            _subscriptions.Add(subscription);
            return true;
        }

        public bool RemoveSubscription(Subscription subscription)
        {
            subscription.Session = null;
            return _subscriptions.Remove(subscription);
        }

        /// <summary>Reopens the session's connection; no server answers this stand-in.</summary>
        public void Reconnect() => throw NotConnected();

        public Node ReadNode(NodeId nodeId) => throw NotConnected();

        public DataValue ReadValue(NodeId nodeId) => throw NotConnected();

        public void ReadValues(IList<NodeId> variableIds, IList<Type> expectedTypes, out List<object> values, out List<ServiceResult> errors) => throw NotConnected();

        public ResponseHeader Read(RequestHeader requestHeader, double maxAge, TimestampsToReturn timestampsToReturn, ReadValueIdCollection nodesToRead,
            out DataValueCollection results, out DiagnosticInfoCollection diagnosticInfos) => throw NotConnected();

        public IAsyncResult BeginRead(RequestHeader requestHeader, double maxAge, TimestampsToReturn timestampsToReturn, ReadValueIdCollection nodesToRead,
            AsyncCallback callback, object asyncState) => throw NotConnected();

        public ResponseHeader EndRead(IAsyncResult result, out DataValueCollection results, out DiagnosticInfoCollection diagnosticInfos) => throw NotConnected();

        public ResponseHeader Write(RequestHeader requestHeader, WriteValueCollection nodesToWrite, out StatusCodeCollection results,
            out DiagnosticInfoCollection diagnosticInfos) => throw NotConnected();

        public ResponseHeader Browse(RequestHeader requestHeader, ViewDescription view, uint requestedMaxReferencesPerNode, BrowseDescriptionCollection nodesToBrowse,
            out BrowseResultCollection results, out DiagnosticInfoCollection diagnosticInfos) => throw NotConnected();

        public ResponseHeader BrowseNext(RequestHeader requestHeader, bool releaseContinuationPoint, ByteStringCollection continuationPoints,
            out BrowseResultCollection results, out DiagnosticInfoCollection diagnosticInfos) => throw NotConnected();

        public IList<object> Call(NodeId objectId, NodeId methodId, params object[] args) => throw NotConnected();

        public ResponseHeader Cancel(RequestHeader requestHeader, uint requestHandle, out uint cancelCount)
        {
            cancelCount = 0;
            return new ResponseHeader();
        }

        public StatusCode Close() => StatusCodes.Good;

        public void Dispose() => _subscriptions.Clear();
    }
}
