/*
 * Builds a parameter collection from an element whose expected name is supplied by the caller.
 * Only its direct "Parameter" children are parsed.
 */
using System;
using System.Xml.Linq;

namespace Obdenix.Runtime;

public class OpcUAListElementMethodParameterCollection : DataCollection<OpcUAListElementMethodParameter>
{
    public static OpcUAListElementMethodParameterCollection? FromXml(XElement element, string elementName)
    {
        element.ThrowIfNameAndTypeIsNotValid(elementName);
        var result = new OpcUAListElementMethodParameterCollection();

        foreach (var child in element.Elements())
        {
            if (child.Name.LocalName.Equals("Parameter", StringComparison.Ordinal))
                result.Add(OpcUAListElementMethodParameter.FromXml(child));
        }

        // The result is always a collection, empty when there are no Parameter children, even
        // though the return type allows null.
        return result;
    }
}
