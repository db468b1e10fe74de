/*
 * Collection of variables that clones each item into a new collection and writes them all inside a
 * Variables element.
 */
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels;

internal class OpcUAListElementVariablesInfoCollection : InfoObjectCollection<OpcUAListElementVariableInfo>
{
    protected override object CloneOverride()
    {
        OpcUAListElementVariablesInfoCollection clone = new OpcUAListElementVariablesInfoCollection();

        foreach (OpcUAListElementVariableInfo item in this)
        {
            clone.Add(item.Clone() as OpcUAListElementVariableInfo);
        } // foreach

        return clone;
    } // CloneOverride

    public void ToXml(XmlTextWriter writer)
    {
        // An empty collection writes nothing, not even the Variables element.
        if (Count > 0)
        {
            writer.WriteStartElement("Variables");
            foreach (OpcUAListElementVariableInfo variableDescription in this)
            {
                variableDescription.ToXml(writer);
            } // foreach
            writer.WriteEndElement();
        } // if
    } // ToXml
} // OpcUAListElementVariablesInfoCollection
