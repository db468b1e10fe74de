using System.Collections;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Opc.Ua;
using Opc.Ua.Client;
using Obdenix.Designer.Core.DataClients.OPCUA;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// The browse state one OPC UA browse dialog shares with <see cref="Helpers.OpcUaHelper"/> and the tree nodes:
    /// the connected client and its session, a hierarchical forward browser, the node cache and the selection.
    /// </summary>
    public sealed class OpcUaContext : IDisposable
    {
        private OpcUaContext()
        {
        }

        public Window Window { get; private set; }

        public OpcUaDataClient Client { get; private set; }

        public Session Session => Client?.ClientSession;

        public Browser Browser { get; private set; }

        public SelectOpcUaObjectModelNodeDialogBrowseType BrowseType { get; private set; }

        public ObservableCollection<TreeViewObjectNode> TreeCache { get; private set; }

        public Dictionary<NodeId, OpcUANodeObject> NodeObjectCache { get; private set; }

        /// <summary>
        /// Nodes selected before the dialog opened; each is removed once it is met in the tree.
        /// </summary>
        public List<NodeId> AlreadySelected { get; private set; }

        /// <summary>
        /// True for the multiple-selection dialogs, which show unsuitable nodes disabled.
        /// </summary>
        public bool MultipleActivated { get; private set; }

        public bool StopReconnecting { get; set; }

        public static OpcUaContext Create(Window window, OpcUaDataClient client)
        {
            return new OpcUaContext
            {
                Window = window,
                Client = client,
                Browser = CreateBrowser(client),
                TreeCache = new ObservableCollection<TreeViewObjectNode>(),
                NodeObjectCache = new Dictionary<NodeId, OpcUANodeObject>(),
                AlreadySelected = new List<NodeId>()
            };
        }

        public static OpcUaContext Create(Window window, OpcUaDataClient client, SelectOpcUaObjectModelNodeDialogBrowseType browseType,
            ObservableCollection<TreeViewObjectNode> treeCache, Dictionary<NodeId, OpcUANodeObject> nodeObjectCache, List<NodeId> alreadySelected)
        {
            var context = Create(window, client);
            context.BrowseType = browseType;
            context.TreeCache = treeCache ?? context.TreeCache;
            context.NodeObjectCache = nodeObjectCache ?? context.NodeObjectCache;
            context.AlreadySelected = alreadySelected != null ? new List<NodeId>(alreadySelected) : context.AlreadySelected;
            context.MultipleActivated = true;
            return context;
        }

        private static Browser CreateBrowser(OpcUaDataClient client)
        {
            return new Browser(client?.ClientSession)
            {
                BrowseDirection = BrowseDirection.Forward,
                ReferenceTypeId = ReferenceTypeIds.HierarchicalReferences,
                IncludeSubtypes = true,
                ContinueUntilDone = false
            };
        }

        public void Dispose()
        {
            NodeObjectCache = null;
            Browser = null;
            Window = null;
        }
    }

    /// <summary>
    /// One attribute or property value read from a node.
    /// </summary>
    public class OpcUANodeProperty
    {
        public ReadValueId ValueId { get; set; }

        public string Name { get; set; }

        public object Value { get; set; }

        public StatusCode StatusCode { get; set; }

        public DiagnosticInfo DiagnosticInfo { get; set; }
    }

    /// <summary>
    /// A node's attributes and properties shown in a property grid: each added property becomes a read-only
    /// descriptor under its category.
    /// </summary>
    public class OpcUANodeObject : ICustomTypeDescriptor
    {
        private readonly List<OpcUANodePropertyDescriptor> _descriptors = new List<OpcUANodePropertyDescriptor>();

        /// <summary>
        /// True when the node could not be read again and the cached values are shown.
        /// </summary>
        public bool CachedRead { get; set; }

        public OpcUANodeProperty this[string name] => _descriptors.FirstOrDefault(d => d.NodeProperty.Name == name)?.NodeProperty;

        public void AddProperty(OpcUANodeProperty property, string category, int order)
        {
            _descriptors.Add(new OpcUANodePropertyDescriptor(property, category, order));
        }

        /// <summary>Takes over a property of another node object (the dialogs refill one shown object).</summary>
        public void AddProperty(PropertyDescriptor property)
        {
            if (property is OpcUANodePropertyDescriptor descriptor)
                _descriptors.Add(descriptor);
        }

        public void ClearProperties()
        {
            _descriptors.Clear();
        }

        /// <summary>The names the property grid shows, in the order of the properties.</summary>
        public IList GetNodeObjectPropertyNames()
        {
            return _descriptors.Select(d => d.DisplayName).ToList();
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return new PropertyDescriptorCollection(_descriptors.Cast<PropertyDescriptor>().ToArray(), true);
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes) => GetProperties();

        public AttributeCollection GetAttributes() => AttributeCollection.Empty;

        public string GetClassName() => nameof(OpcUANodeObject);

        public string GetComponentName() => null;

        public TypeConverter GetConverter() => null;

        public EventDescriptor GetDefaultEvent() => null;

        public PropertyDescriptor GetDefaultProperty() => null;

        public object GetEditor(Type editorBaseType) => null;

        public EventDescriptorCollection GetEvents() => EventDescriptorCollection.Empty;

        public EventDescriptorCollection GetEvents(Attribute[] attributes) => EventDescriptorCollection.Empty;

        public object GetPropertyOwner(PropertyDescriptor pd) => this;
    }

    /// <summary>
    /// A node picked in a browse dialog, with its object parent and, for methods, their parameters.
    /// </summary>
    internal class OpcUaNodeData
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public string DisplayName { get; set; }

        public NodeClass NodeClass { get; set; }

        public NodeId NodeId { get; set; }

        public string Identifier { get; set; }

        public string NamespaceUri { get; set; }

        public NodeId ObjectId { get; set; }

        public string ObjectIdentifier { get; set; }

        public string ObjectNamespaceUri { get; set; }

        public OpcUaDataType DataType { get; set; }

        public int ValueRank { get; set; }

        public OpcUAListElementMethodParameterInfoCollection MethodInputParameters { get; set; }

        public OpcUAListElementMethodParameterInfoCollection MethodOutputParameters { get; set; }
    }

    /// <summary>
    /// A method a building block calls, with the object it belongs to and its arguments; stored as JSON in the block.
    /// </summary>
    public class OpcUaMethodInfo
    {
        public NodeId MethodId { get; set; }

        public string MethodName { get; set; }

        public string MethodNamespaceUri { get; set; }

        public NodeId ObjectId { get; set; }

        public List<OpcUaArgumentInfo> InputArguments { get; set; } = new List<OpcUaArgumentInfo>();

        public List<OpcUaArgumentInfo> OutputArguments { get; set; } = new List<OpcUaArgumentInfo>();
    }
}
