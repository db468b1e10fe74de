/*
 * Builds a method collection from a "Methods" element by parsing each direct "Method" child, in
 * document order.
 */
using System;
using System.Xml.Linq;

namespace Obdenix.Runtime;

public class OpcUAListElementMethodCollection : DataCollection<OpcUAListElementMethod>
{
    public static OpcUAListElementMethodCollection FromXml(XElement element)
    {
        element.ThrowIfNameAndTypeIsNotValid("Methods");
        var result = new OpcUAListElementMethodCollection();
            
        foreach (var e in element.Elements())
        {
            // Other child names are skipped without error, and the match is case-sensitive.
            if (e.Name.LocalName.Equals("Method", StringComparison.Ordinal))
                result.Add(OpcUAListElementMethod.FromXml(e));
        }
            
        return result;
    }
}
