namespace Obdenix.Designer.DataModels
{
  using Core;
  using Helpers;
  using Opc.Ua;
  using System;
  using System.Xml;

  /// <summary>
  /// The base class of OPC UA list element communication information.
  /// </summary>
  internal abstract class OpcUaListElementCommunicationInfo : InfoObject
  {    
    private OpcUaListElementCommunicationItemInfoCollection _itemCollection;

    /// <summary>
    /// Gets or sets the item collection.
    /// </summary>
    /// <value>
    /// The item collection.
    /// </value>
    public virtual OpcUaListElementCommunicationItemInfoCollection ItemCollection
    {
      get => _itemCollection;
      set => SetProperty(value, ref _itemCollection);
    }

    /// <summary>
    /// Gets the name of the communication information type.
    /// </summary>
    /// <value>
    /// The name of the communication info type.
    /// </value>
    public string CommunicationInfoTypeName => GetType().Name;

    /// <summary>
    /// Gets the communication type associated with the communication type.
    /// </summary>
    /// <value>
    /// The communiation type of the communication type.
    /// </value>
    public abstract OpcUaCommunicationType CommunicationType { get; }

    /// <summary>
    /// Parses the node ids of all items with the given namespace table.
    /// </summary>
    /// <param name="namespaceTable">The namespace table.</param>
    public void ParseNodeIds(NamespaceTable namespaceTable)
    {
      // A null item collection is skipped here, whereas ContainsTitle throws and
      // CreateSimpleListElementColumns would fail on it.
      if (ItemCollection != null)
      {
        foreach (OpcUaListElementCommunicationItemInfo item in ItemCollection)
        {
          item.ParseNodeId(namespaceTable);
        }
      }
    }

    /// <summary>
    /// Determines whether the specified title is contained in the current collection.
    /// </summary>
    /// <param name="title">The title that will be searched.</param>
    /// <returns>
    /// True if the title is found in the collection else false.
    /// </returns>
    public bool ContainsTitle(string title)
    {
      // Both null and empty titles are rejected with ArgumentNullException.
      if (string.IsNullOrEmpty(title))
      {
        throw new ArgumentNullException("title");
      }

      if (ItemCollection == null)
      {
        throw new InvalidOperationException("ItemCollection is null");
      }

      // The indexer returns null when no item has this title.
      return ItemCollection[title] != null;
    }

    /// <summary>
    /// Creates the simple list element columns.
    /// </summary>
    /// <returns>
    /// The list element columns.
    /// </returns>
    internal ListElementColumnInfoCollection CreateSimpleListElementColumns()
    {
      var columns = new ListElementColumnInfoCollection();

      // Items that return no column are left out, so the column count can be lower than the item
      // count.
      foreach (var item in ItemCollection)
      {
        var column = item.CreateSimpleListElementColumn();
        if (column != null)
        {
          columns.Add(column);
        }
      }

      return columns;
    }

    /// <summary>
    /// Clones all details of the given clone object.
    /// </summary>
    /// <param name="clone">The clone object that should be cloned.</param>
    /// <returns>
    /// The cloned communication info.
    /// </returns>
    protected override object CloneProperties(object clone)
    {
      return base.CloneProperties(clone.As<OpcUaListElementCommunicationInfo>(c =>
      {
        // The items are cloned, not shared, so editing the clone's items leaves this instance
        // untouched.
        c.ItemCollection = ItemCollection.Clone() as OpcUaListElementCommunicationItemInfoCollection;
      }));
    }

    /// <summary>
    /// Converts the list communication info to XML.
    /// </summary>
    /// <param name="writer">The XML writer.</param>
    public virtual void ToXml(XmlTextWriter writer)
    {
      // The start element is left open on purpose; each derived ToXml writes its own settings and
      // then closes it.
      writer.WriteStartElement("CommunicationInformation");
      writer.WriteElementString("CommunicationType", CommunicationType.ToString());
      ItemCollection.ToXml(writer);
    }
  }
}
