/*
 * Keeps the method entries of an OPC UA list and writes them as one Methods element, leaving each
 * entry's cloning and XML to the method class.
 */
using System;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
  internal class OpcUAListElementMethodInfoCollection : InfoObjectCollection<OpcUAListElementMethodInfo>
  {
    /// <summary>
    /// Clone method information collection
    /// </summary>
    protected override object CloneOverride()
    {
      var clone = new OpcUAListElementMethodInfoCollection();
      foreach (var method in this)
      {
        // Each method is cloned, so the copy shares no entries with the original collection.
        clone.Add(method.Clone() as OpcUAListElementMethodInfo);
      }

      return clone;
    }

    /// <summary>
    /// Convert method information collection to xml
    /// </summary>
    public void ToXml(XmlTextWriter writer)
    {
      // An empty collection writes nothing, not even an empty Methods element.
      if (this.Count > 0)
      {
        writer.WriteStartElement("Methods");

        foreach (var method in this)
        {
          method.ToXml(writer);
        }

        writer.WriteEndElement();
      }
    }
  }
}
