/*
 * Collection of method parameters that clones each item into a new collection and writes them all
 * under one wrapping element whose name the caller chooses.
 */
using System;
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels;

internal class OpcUAListElementMethodParameterInfoCollection : InfoObjectCollection<OpcUAListElementMethodParameterInfo>
{
    protected override object CloneOverride()
    {
        OpcUAListElementMethodParameterInfoCollection clone = new OpcUAListElementMethodParameterInfoCollection();

        foreach (OpcUAListElementMethodParameterInfo item in this)
        {
            clone.Add(item.Clone() as OpcUAListElementMethodParameterInfo);
        } // foreach

        return clone;
    } // CloneOverride

    /// <summary>
    /// An empty collection writes nothing, not even the wrapping element.
    /// </summary>
    public void ToXml(XmlTextWriter writer, String elementName)
    {
        if (Count > 0)
        {
            writer.WriteStartElement(elementName);
            foreach (OpcUAListElementMethodParameterInfo variableDescription in this)
            {
                variableDescription.ToXml(writer);
            } // foreach
            writer.WriteEndElement();
        } // if
    } // ToXml

} // class OpcUAListElementMethodParameterInfoCollection
