/*
 * Builds a definition from a "Definition" XML element: Source and Script come from attributes, and
 * child Variables and Parameters elements are each parsed into a variable collection.
 */
using System;
using System.Xml.Linq;

namespace Obdenix.Runtime;

public class QueryListElementDefiniton
{
    public string Source { get; set; }
    public string Script { get; set; }
    public QueryListElementVariableCollection Variables { get; set; }
    public QueryListElementVariableCollection Parameters { get; set; }

    public static QueryListElementDefiniton FromXml(XElement element)
    {
        element.ThrowIfNameAndTypeIsNotValid("Definition");

        var def = new QueryListElementDefiniton();
        def.Source = element.AttributeValueOrDefault("Source", string.Empty);
        def.Script = element.AttributeValueOrDefault("Script", string.Empty);
        // If a child name repeats, the last occurrence wins, because each match overwrites the
        // property.
        foreach (var el in element.Elements())
        {
            if (el.Name.LocalName.Equals("Variables", StringComparison.Ordinal))
            {
                def.Variables = QueryListElementVariableCollection.FromXml(el);
            }
            if (el.Name.LocalName.Equals("Parameters", StringComparison.Ordinal))
            {
                def.Parameters = QueryListElementVariableCollection.FromXml(el);
            }
        }

        // Absent sections become empty collections, so callers can enumerate Variables and
        // Parameters without null checks.
        if (def.Variables == null)
        {
            def.Variables = new QueryListElementVariableCollection();
        }

        if (def.Parameters == null)
        {
            def.Parameters = new QueryListElementVariableCollection();
        }

        return def;
    }
}
