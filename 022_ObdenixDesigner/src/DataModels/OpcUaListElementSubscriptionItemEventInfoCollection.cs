namespace Obdenix.Designer.DataModels
{
  using System.Xml;

  /// <summary>
  /// The OPC UA list element subscription item event info collection.
  /// </summary>
  internal class OpcUaListElementSubscriptionItemEventInfoCollection : InfoObjectCollection<OpcUaListElementSubscriptionItemEventInfo>
  {
    /// <summary>
    /// {@inheritDoc}
    /// </summary>
    protected override object CloneOverride()
    {
      var result = new OpcUaListElementSubscriptionItemEventInfoCollection();

      foreach (OpcUaListElementSubscriptionItemEventInfo item in this)
      {
        result.Add(item.Clone() as OpcUaListElementSubscriptionItemEventInfo);
      }

      return result;
    }

    /// <summary>
    /// Converts the subscription item event info to XML.
    /// </summary>
    /// <param name="writer">The XML writer.</param>
    public void ToXml(XmlTextWriter writer)
    {
      // An empty collection writes no Events element at all.
      if (Count > 0)
      {
        writer.WriteStartElement("Events");

        foreach (OpcUaListElementSubscriptionItemEventInfo item in this)
        {
          item.ToXml(writer);
        }

        writer.WriteEndElement();
      }
    }
  }
}
