namespace Obdenix.Designer.DataModels
{
  using Helpers;
  using System.Collections.Generic;
  using System.Linq;
  using System.Xml;

  /// <summary>
  /// The OPC UA list element variables info.
  /// </summary>
  internal class OpcUaListElementVariablesInfo : OpcUaListElementCommunicationInfo
  {
    /// <summary>
    /// Gets the communication type associated with the communication type.
    /// </summary>
    /// <value>
    /// The communiation type of the communication type.
    /// </value>
    public override OpcUaCommunicationType CommunicationType => OpcUaCommunicationType.Variables;

    /// <summary>
    /// Gets or sets the reload interval.
    /// </summary>
    /// <value>
    /// The reload interval.
    /// </value>
    public int ReloadInterval { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="OpcUaListElementVariablesInfo"/> class.
    /// </summary>
    public OpcUaListElementVariablesInfo()
    {
      ItemCollection = new OpcUaListElementCommunicationItemInfoCollection();
      // The default reload interval is 90.
      ReloadInterval = 90;
      SetUnchanged();
    }

    /// <summary>
    /// Verifies the item collection. Verifies all items are of node class "Variable".
    /// </summary>
    public bool VerifyItemCollection()
    {
      // An empty collection counts as valid.
      foreach (OpcUaListElementCommunicationItemInfo item in ItemCollection)
      {
        if (item.NodeClass != Opc.Ua.NodeClass.Variable)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Cleans the item collection by removing all items that are not "Variable".
    /// </summary>
    public void CleanItemCollection()
    {
      // Matching items are collected into an array first, so the collection is not modified while
      // it is being enumerated.
      var items = ItemCollection.Where(i => i.NodeClass != Opc.Ua.NodeClass.Variable).ToArray();
      foreach (var item in items)
      {
        ItemCollection.Remove(item);
      }
    }

    /// <summary>
    /// {@inheritDoc}
    /// </summary>
    protected override object CloneOverride()
    {
      return new OpcUaListElementVariablesInfo();
    }

    /// <summary>
    /// {@inheritDoc}
    /// </summary>
    protected override object CloneProperties(object clone)
    {
      return base.CloneProperties(clone.As<OpcUaListElementVariablesInfo>(c =>
      {
        c.ReloadInterval = ReloadInterval;
        // The base class clones ItemCollection too, so this second clone replaces the one made
        // there.
        c.ItemCollection = (OpcUaListElementCommunicationItemInfoCollection)ItemCollection.Clone();
      }));
    }

    /// <summary>
    /// Converts the item to XML.
    /// </summary>
    /// <param name="writer">The XML writer.</param>
    public override void ToXml(XmlTextWriter writer)
    {
      base.ToXml(writer);

      writer.WriteElementString("ReloadInterval", ReloadInterval.ToString());
      // This closes the CommunicationInformation element that the base class opened.
      writer.WriteEndElement();
    }
  }
}
