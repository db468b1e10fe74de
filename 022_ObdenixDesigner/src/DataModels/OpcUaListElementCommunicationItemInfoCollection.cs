namespace Obdenix.Designer.DataModels
{
  using Opc.Ua;
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Xml;

  /// <summary>
  /// The OPC UA list element subscription item info collection.
  /// </summary>
  internal class OpcUaListElementCommunicationItemInfoCollection : InfoObjectCollection<OpcUaListElementCommunicationItemInfo>
  {
    /// <summary>
    /// Gets the <see cref="OpcUaListElementCommunicationItemInfo"/> with the specified title.
    /// </summary>
    /// <value>The subscription item info.</value>
    public OpcUaListElementCommunicationItemInfo this[string title]
    {
      // Returns null when no item has this title.
      get { return GetByStringSelector(title, i => i.Title); }
    }

    /// <summary>
    /// Gets the subscription items by node id.
    /// </summary>
    /// <param name="nodeId">The node id.</param>
    /// <returns>A list of subscripton item infos.</returns>
    public List<OpcUaListElementCommunicationItemInfo> GetItemsByNodeId(NodeId nodeId)
    {
      if (nodeId == null)
      {
        throw new ArgumentNullException("nodeId");
      }

      var result = new List<OpcUaListElementCommunicationItemInfo>();

      foreach (OpcUaListElementCommunicationItemInfo item in this)
      {
        // Node ids have to be parsed before the lookup; one unparsed item makes the whole lookup
        // throw.
        if (item.NodeId == null)
        {
          throw new NullReferenceException(ResourcesHelper.GetValue("OpcUaListElementCommunicationItemInfoCollection_TheNodeIdOfTheSubscription_0_CouldNotBeFound_", item.Title));
        }

        if (item.NodeId.Equals(nodeId))
        {
          result.Add(item);
        }
      }

      return result;
    }

    /// <summary>
    /// {@inheritDoc}
    /// </summary>
    public new void Add(OpcUaListElementCommunicationItemInfo item)
    {
      // Adding an item whose title is already taken renames it with a numeric suffix. For example,
      // a second "Temp" becomes "Temp_1", and a third becomes "Temp_2".
      if (this[item.Title] == null)
      {
        base.Add(item);
      }
      else
      {
        var origTitle = item.Title;

        for (var i = 1; i < int.MaxValue; i++)
        {
          item.Title = $"{origTitle}_{i}";
          if (this[item.Title] == null)
          {
            base.Add(item);
            return;
          }
        }

        // The original title is restored before the exception, so a failed add leaves the item
        // unchanged.
        item.Title = origTitle;
        throw new DuplicateNameException(ResourcesHelper.GetValue("_General_AddingASecondItemWithTheSameTitleIsNotPossible_"));
      }
    }

    /// <summary>
    /// {@inheritDoc}
    /// </summary>
    protected override object CloneOverride()
    {
      var result = new OpcUaListElementCommunicationItemInfoCollection();
      foreach (OpcUaListElementCommunicationItemInfo item in this)
      {
        // Clones are added through the renaming Add, so their titles stay unique in the new
        // collection.
        result.Add(item.Clone() as OpcUaListElementCommunicationItemInfo);
      }

      return result;
    }

    /// <summary>
    /// Converts the collection to XML.
    /// </summary>
    /// <param name="writer">The XML writer.</param>
    public virtual void ToXml(XmlTextWriter writer)
    {
      // An empty collection writes no CommunicationItems element at all.
      if (Count > 0)
      {
        writer.WriteStartElement("CommunicationItems");

        foreach (OpcUaListElementCommunicationItemInfo item in this)
        {
          item.ToXml(writer);
        }

        writer.WriteEndElement();
      }
    }
  }
}
