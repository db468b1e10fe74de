/*
 * Describes one OPC UA node that a list reads or watches: how its id and namespace are written in
 * configuration, the expected data type and value rank, a title used as its key, and its event
 * definitions. ParseNodeId turns the configured identifier and namespace, either of which may be a
 * '#{' script, into an OPC UA NodeId, using the server's namespace table to translate between
 * namespace indexes and URIs. Every setter goes through SetProperty, and LoadDataFromXml fills the
 * fields from child elements of a CommunicationItem element.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Xml.Linq;
using Opc.Ua;

namespace Obdenix.Runtime
{
    public class OpcUaListElementCommunicationItem : DataElement
    {
        /// <summary>
        /// Per-item script ids fixed at construction, so repeated evaluations of this item's
        /// scripts reuse one id that differs from other items' ids.
        /// </summary>
        private readonly string _nodeIdentifierScriptId;
        private readonly string _namespaceUriScriptId;
        private NodeId _nodeId;
        private NodeClass _nodeClass;
        private string _nodeIdentifier;
        private IdType _nodeIdentifierType;
        private string _title;
        private OpcUaDataType _dataType;
        private int _valueRank;
        private string _displayName;
        private string _namespaceUri;
        private OpcUaListElementSubscriptionItemEventCollection _events;

        public NodeId NodeId
        {
            get { return _nodeId; }
            set { SetProperty(value, ref _nodeId); }
        }

        public NodeClass NodeClass
        {
            get { return _nodeClass; }
            set { SetProperty(value, ref _nodeClass); }
        }

        public string NodeIdentifier
        {
            get { return _nodeIdentifier; }
            set { SetProperty(value, ref _nodeIdentifier); }
        }

        public IdType NodeIdentifierType
        {
            get { return _nodeIdentifierType; }
            set { SetProperty(value, ref _nodeIdentifierType); }
        }

        public OpcUaDataType DataType
        {
            get { return _dataType; }
            set { SetProperty(value, ref _dataType); }
        }

        public int ValueRank
        {
            get { return _valueRank; }
            set { SetProperty(value, ref _valueRank); }
        }

        public string NamespaceUri
        {
            get { return _namespaceUri; }
            set { SetProperty(value, ref _namespaceUri); }
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(value, ref _title); }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                SetProperty(value, ref _displayName);
                // Title takes the display name only while it is empty; a Title element later in
                // the XML overrides it, while one earlier keeps its own value.
                if (string.IsNullOrEmpty(Title)) Title = _displayName;
            }
        }

        public OpcUaListElementSubscriptionItemEventCollection Events
        {
            get { return _events; }
            set { SetProperty(value, ref _events); }
        }

        public OpcUaListElementCommunicationItem()
        {
            NodeClass = NodeClass.Unspecified;
            NodeIdentifierType = IdType.String;
            DataType = OpcUaDataType.Undefined;
            // Default value rank, also used when the XML gives non-numeric text.
            ValueRank = -1;
            Events = new OpcUaListElementSubscriptionItemEventCollection();

            // A GUID with its hyphens removed gives a 32-character hex id.
            _nodeIdentifierScriptId = Guid.NewGuid().ToString().Replace("-", string.Empty);
            _namespaceUriScriptId = Guid.NewGuid().ToString().Replace("-", string.Empty);
        }

        public async Task ParseNodeId(NamespaceTable namespaceTable)
        {
            // Both parts are required; if either is empty, any earlier NodeId is cleared.
            if (string.IsNullOrEmpty(NodeIdentifier) || string.IsNullOrEmpty(NamespaceUri))
            {
                NodeId = null;
                return;
            }

            NodeId resultNodeId = null;
            string namespaceUriText;
            object identifier;

            if (NodeIdentifier.StartsWith("#{", StringComparison.InvariantCulture))
            {
                var nodeIdText = await ScriptHelper.EvalTextAsync(_nodeIdentifierScriptId, NodeIdentifier, true).ConfigureAwait(false);
                // A scripted identifier must evaluate to full NodeId text such as 'ns=2;s=Pump1';
                // only its identifier part is kept, and the namespace comes from NamespaceUri
                // below.
                identifier = NodeId.Parse(nodeIdText).Identifier;
            }
            else
            {
                identifier = OpcUaHelper.ToIdentifier(NodeIdentifier, NodeIdentifierType);
            }

            if (NamespaceUri.StartsWith("#{", StringComparison.InvariantCulture))
            {
                namespaceUriText = await ScriptHelper.EvalTextAsync(_namespaceUriScriptId, NamespaceUri, true).ConfigureAwait(false);
            }
            else
            {
                namespaceUriText = NamespaceUri;
            }

            // Namespace text that parses as 0 to 65535 is taken as an index, e.g. '2' gives
            // NodeId(identifier, 2); anything else is treated as a URI.
            if (ushort.TryParse(namespaceUriText, out ushort index))
            {
                resultNodeId = new NodeId(identifier, index);
                // For a literal index, NamespaceUri is overwritten with the URI the table holds at
                // that index, so later calls take the URI branch below instead.
                if (!NamespaceUri.StartsWith("#{", StringComparison.InvariantCulture)) NamespaceUri = namespaceTable != null ? namespaceTable.GetString(index) : NamespaceUri;
            }
            else if (!string.IsNullOrEmpty(namespaceUriText))
            {
                // Without a namespace table a URI cannot be mapped to an index, so NodeId ends up
                // null.
                resultNodeId = namespaceTable != null ? new NodeId(identifier, (ushort)namespaceTable.GetIndex(namespaceUriText)) : null;
            }

            NodeId = resultNodeId;
        }

        public override void LoadDataFromXml(XElement element)
        {
            // The element name is checked first, so a wrong element throws before this method sets
            // anything.
            element.ThrowIfNameAndTypeIsNotValid("CommunicationItem");

            base.LoadDataFromXml(element);

            foreach (XElement dataElement in element.Elements())
            {
                if (dataElement.Name.LocalName.Equals("NodeClass", StringComparison.InvariantCulture))
                {
                    // Enum names are parsed case-sensitively and unknown names throw, for
                    // NodeClass, NodeIdentifierType and DataType alike.
                    NodeClass = (NodeClass)Enum.Parse(typeof(NodeClass), dataElement?.Value ?? "Unspecified");
                }
                else if (dataElement.Name.LocalName.Equals("NodeIdentifier", StringComparison.InvariantCulture))
                {
                    NodeIdentifier = dataElement?.Value ?? string.Empty;
                }
                else if (dataElement.Name.LocalName.Equals("NodeIdentifierType", StringComparison.InvariantCulture))
                {
                    NodeIdentifierType = (IdType)Enum.Parse(typeof(IdType), dataElement?.Value ?? "String");
                }
                else if (dataElement.Name.LocalName.Equals("Title", StringComparison.InvariantCulture))
                {
                    Title = dataElement?.Value ?? string.Empty;
                }
                else if (dataElement.Name.LocalName.Equals("DataType", StringComparison.InvariantCulture))
                {
                    DataType = (OpcUaDataType)Enum.Parse(typeof(OpcUaDataType), dataElement?.Value ?? "Undefined");
                }
                else if (dataElement.Name.LocalName.Equals("ValueRank", StringComparison.InvariantCulture))
                {
                    // Missing or non-integer text gives -1.
                    ValueRank = int.TryParse(dataElement?.Value, out var value) ? value : -1;
                }
                else if (dataElement.Name.LocalName.Equals("DisplayName", StringComparison.InvariantCulture))
                {
                    DisplayName = dataElement?.Value ?? string.Empty;
                }
                else if (dataElement.Name.LocalName.Equals("NamespaceUri", StringComparison.InvariantCulture))
                {
                    NamespaceUri = dataElement?.Value ?? string.Empty;
                }
                else if (dataElement.Name.LocalName.Equals("Events", StringComparison.InvariantCulture))
                {
                    // A new collection per Events element means only the last one is kept.
                    Events = new OpcUaListElementSubscriptionItemEventCollection();
                    Events.LoadDataFromXml(dataElement);
                }
            }
        }

        public override string ToString()
        {
            return NodeIdentifier;
        }
    }
}
