namespace Obdenix.Designer.DataModels
{
  using Core;
  using Helpers;
  using Newtonsoft.Json;
  using Opc.Ua;
  using System;
  using System.Linq;
  using System.Xml;

  /// <summary>
  /// The OPC UA list element subscription item info.
  /// </summary>
  internal class OpcUaListElementCommunicationItemInfo : InfoObject
  {    
    public const string NodeIdDefault = "unknown";
    private NodeId _nodeId;
    private NodeClass _nodeClass;
    private string _lastNodeId;
    private string _nodeIdentifier;
    private IdType _nodeIdentifierType;
    private string _title;
    private OpcUaDataType _dataType;
    private int _valueRank;
    private string _path;
    private string _namespaceUri;    
    private OpcUaListElementSubscriptionItemEventInfoCollection _events;

    /// <summary>
    /// Gets or sets the node id.
    /// </summary>
    /// <value>
    /// The node id.
    /// </value>
    [JsonIgnore]
    public NodeId NodeId
    {
      get => _nodeId;
      set
      {
        if (value != null)
        {
          // LastNodeId keeps the most recent non-null node id as text; assigning null leaves it as
          // it was.
          LastNodeId = value.ToString();
        }

        SetProperty(value, ref _nodeId);
      }
    }

    /// <summary>
    /// Gets or sets the last node id.
    /// </summary>
    /// <value>
    /// The last node id.
    /// </value>
    public string LastNodeId
    {
      get => _lastNodeId;

      set => SetProperty(value, ref _lastNodeId);
    } 

    /// <summary>
    /// Gets or sets the node class.
    /// </summary>
    /// <value>
    /// The node class.
    /// </value>
    public NodeClass NodeClass
    {
      get => _nodeClass;
      set => SetProperty(value, ref _nodeClass);
    }

    /// <summary>
    /// Gets or sets the node identifier.
    /// </summary>
    /// <value>
    /// The node identifier.
    /// </value>
    public string NodeIdentifier
    {
      get => _nodeIdentifier;
      set => SetProperty(value, ref _nodeIdentifier);
    }

    /// <summary>
    /// Gets or sets the type of the node identifier.
    /// </summary>
    /// <value>
    /// The type of the node identifier.
    /// </value>
    public IdType NodeIdentifierType
    {
      get => _nodeIdentifierType;
      set => SetProperty(value, ref _nodeIdentifierType);
    }

    /// <summary>
    /// Gets or sets the data type of the item.
    /// </summary>
    /// <value>
    /// The type of the data.
    /// </value>
    public OpcUaDataType DataType
    {
      get => _dataType;
      set => SetProperty(value, ref _dataType);
    }

    /// <summary>
    /// Gets or sets the value rank of the item.
    /// </summary>
    /// <value>
    /// The value rank.
    /// </value>
    public int ValueRank
    {
      get => _valueRank;
      set => SetProperty(value, ref _valueRank);
    }

    /// <summary>
    /// Gets or sets the namespace URI.
    /// </summary>
    /// <value>
    /// The namespace URI.
    /// </value>
    public string NamespaceUri
    {
      get => _namespaceUri;
      set => SetProperty(value, ref _namespaceUri);
    }

    /// <summary>
    /// Gets or sets the title.
    /// </summary>
    /// <value>
    /// The title.
    /// </value>
    public string Title
    {
      get => _title;
      set
      {
        if (!string.IsNullOrEmpty(value))
        {
          // Titles are normalised into column names, so the stored value can differ from the value
          // assigned.
          value = DataSourceHelper.ReplaceColumnName(value);
        }

        SetProperty(value, ref _title);
      }
    }

    /// <summary>
    /// Gets or sets the path.
    /// </summary>
    /// <value>
    /// The path.
    /// </value>
    public string Path
    {
      get => _path;

      set
      {
        SetProperty(value, ref _path);

        // Add Title
        if (string.IsNullOrEmpty(Title) && _path != null)
        {
          // The title is filled from the path only when it is still empty. For example,
          // "Objects/Plant/Temp" gives the title "Temp".
          Title = _path.Split('/').Last();
        }
      }
    }

    /// <summary>
    /// Gets or sets the events.
    /// </summary>
    /// <value>
    /// The events.
    /// </value>
    public OpcUaListElementSubscriptionItemEventInfoCollection Events
    {
      get => _events;

      set => SetProperty(value, ref _events);
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="OpcUaListElementCommunicationItemInfo"/> class.
    /// </summary>
    public OpcUaListElementCommunicationItemInfo()
    {
      NodeClass = NodeClass.Unspecified;
      NodeIdentifierType = IdType.String;
      LastNodeId = NodeIdDefault;
      DataType = OpcUaDataType.Undefined;
      ValueRank = ValueRanks.Scalar;
      Events = new OpcUaListElementSubscriptionItemEventInfoCollection();
      // Marks the defaults above as unchanged, so a new item does not count as modified.
      SetUnchanged();
    }

    /// <summary>
    /// Creates a simple list element column.
    /// </summary>
    /// <returns>A list element column.</returns>
    public virtual ListElementColumnInfo CreateSimpleListElementColumn()
    {
      var type = OpcUaHelper.ParseDataElementInfoType(DataType, ValueRank);
      return new ListElementColumnInfo
      {
        Name = Title,
        ElementName = Title,
        DataType = type
      };
    }

    /// <summary>
    /// Parses the node identifier with the given namespace table.
    /// </summary>
    /// <param name="namespaceTable">The namespace table.</param>
    public void ParseNodeId(NamespaceTable namespaceTable)
    {
      // Without both an identifier and a namespace, no node id can be built, so any previous node
      // id is cleared.
      if (string.IsNullOrEmpty(NodeIdentifier) || string.IsNullOrEmpty(NamespaceUri))
      {
        NodeId = null;
        return;
      }

      NodeId nodeId = null;

      // A scripted identifier is evaluated and then parsed as a full node id, and only its
      // identifier part is kept. A plain identifier is converted according to NodeIdentifierType.
      var nodeIdentifier = ScriptHelper.ContainsCode(NodeIdentifier) ? NodeId.Parse(ScriptHelper.EvalText(NodeIdentifier)).Identifier : OpcUaHelper.ToIdentifier(NodeIdentifier, NodeIdentifierType);
      var nameSpace = ScriptHelper.ContainsCode(NamespaceUri) ? (string)ScriptHelper.EvalText(NamespaceUri) : NamespaceUri;

      // A namespace given as a number is used directly as the namespace index, for example "2"
      // gives index 2.
      if (ushort.TryParse(nameSpace, out var nameSpaceInt))
      {
        nodeId = new NodeId(nodeIdentifier, nameSpaceInt);

        // A literal numeric namespace is replaced by its URI from the table. A scripted namespace
        // is kept, so the script is not lost.
        if (!ScriptHelper.ContainsCode(NamespaceUri))
        {
          NamespaceUri = namespaceTable?.GetString(nameSpaceInt) ?? NamespaceUri;
        }
      }
      else if (!string.IsNullOrEmpty(nameSpace) && namespaceTable != null)
      {
        // A URI is turned into an index through the table, which requires that table to be
        // present; without one, the node id stays null.
        nodeId = new NodeId(nodeIdentifier, (ushort)namespaceTable.GetIndex(nameSpace));
      }

      if (nodeId != null)
      {
        LastNodeId = nodeId.ToString();
      }

      // Assigned last, so that LastNodeId from a successful parse is not overwritten with
      // different text.
      NodeId = nodeId;
    }

    /// <summary>
    /// Updates the with the specified monitored item.
    /// </summary>
    /// <param name="communicationItem">The communication item.</param>
    public void Update(OpcUaListElementCommunicationItemInfo communicationItem)
    {
      NodeId = communicationItem.NodeId;
      LastNodeId = communicationItem.LastNodeId;
      NodeClass = communicationItem.NodeClass;
      NodeIdentifier = communicationItem.NodeIdentifier;
      NodeIdentifierType = communicationItem.NodeIdentifierType;
      DataType = communicationItem.DataType;
      ValueRank = communicationItem.ValueRank;
      NamespaceUri = communicationItem.NamespaceUri;
      // Title is set before Path, so the setter on Path does not derive a new title when the
      // source already has one.
      Title = communicationItem.Title;
      Path = communicationItem.Path;
      // The events collection is shared with the source item, not copied, unlike in
      // CloneProperties.
      Events = communicationItem.Events;
    }

    /// <summary>
    /// Clones all details of the given clone object.
    /// </summary>
    /// <param name="clone">The clone object that should be cloned.</param>
    /// <returns>
    /// The cloned OPC UA list element subscription item info.
    /// </returns>
    protected override object CloneProperties(object clone)
    {
      return base.CloneProperties(clone.As<OpcUaListElementCommunicationItemInfo>(c =>
      {
        c.NodeId = NodeId;
        c.LastNodeId = LastNodeId;
        c.NodeClass = NodeClass;
        c.NodeIdentifier = NodeIdentifier;
        c.NodeIdentifierType = NodeIdentifierType;
        c.DataType = DataType;
        c.ValueRank = ValueRank;
        c.NamespaceUri = NamespaceUri;
        // Title is copied before Path so that the Path setter keeps this title.
        c.Title = Title;
        c.Path = Path;
        c.Events = (OpcUaListElementSubscriptionItemEventInfoCollection)Events.Clone();
      }));
    }

    /// <summary>
    /// {@inheritDoc}
    /// </summary>
    protected override object CloneOverride()
    {
      return new OpcUaListElementCommunicationItemInfo();
    }

    /// <summary>
    /// Validates the subscription element item.
    /// </summary>
    /// <param name="messages">The collection of validation results.</param>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override void Validate(ValidationResultCollection messages)
    {
      base.Validate(messages);

      if (NodeIdentifier.IsNullOrWhiteSpace())
      {
        messages.AddError(ResourcesHelper.GetValue("_General_IdentifierIsNotDefined_"));
      }

      if (NamespaceUri.IsNullOrWhiteSpace())
      {
        messages.AddError(ResourcesHelper.GetValue("_General_SpecifyNamespaceURI_"));
      }
      else
      {
        // A namespace that is neither a number, an absolute URI nor script code is only a warning,
        // not an error.
        if (!ushort.TryParse(NamespaceUri, out _) && !Uri.TryCreate(NamespaceUri, UriKind.Absolute, out _) && !ScriptHelper.ContainsCode(NamespaceUri))
        {
          messages.AddWarning(ResourcesHelper.GetValue("OpcUaListElementCommunicationItemInfo_OPCUANamespaceIsInvalid_NamespacesMustBeDefinedAsURIOrNumber"));
        }
      }

      if (string.IsNullOrWhiteSpace(Title))
      {
        messages.AddError(ResourcesHelper.GetValue("OpcUaListElementCommunicationItemInfo_TheTitleForTheSubscriptionItemMustBeDefined_"));
      }
      else if (!DataSourceHelper.IsValidColumnName(Title))
      {
        messages.AddError(ResourcesHelper.GetValue("OpcUaListElementCommunicationItemInfo_TitleMustNotContainSpecialCharacters_"));
      }
    }

    /// <summary>
    /// Converts the item to XML.
    /// </summary>
    /// <param name="writer">The XML writer.</param>
    public virtual void ToXml(XmlTextWriter writer)
    {
      writer.WriteStartElement("CommunicationItem");
      writer.WriteElementString("NodeClass", NodeClass.ToString());
      writer.WriteElementString("NodeIdentifier", NodeIdentifier);
      writer.WriteElementString("NodeIdentifierType", NodeIdentifierType.ToString());
      writer.WriteElementString("Title", Title);
      writer.WriteElementString("DataType", DataType.ToString());
      writer.WriteElementString("ValueRank", ValueRank.ToString());
      writer.WriteElementString("Path", Path);
      writer.WriteElementString("NamespaceUri", NamespaceUri);

      if (Events != null)
      {
        Events.ToXml(writer);
      }

      // This closes the CommunicationItem element that was opened at the top of this method.
      writer.WriteEndElement();      
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      // A scripted identifier is shown as its evaluated value, and a plain identifier is shown as
      // it stands.
      return !ScriptHelper.ContainsCode(NodeIdentifier) ? NodeIdentifier : ScriptHelper.EvalText(NodeIdentifier);
    }
  }
}
