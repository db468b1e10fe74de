/*
 * A named variable read from a "Variable" XML element, with Script passed as the fallback type and
 * an empty string as the fallback value.
 */
using System.Diagnostics;
using System.Xml.Linq;

namespace Obdenix.Runtime;

[DebuggerDisplay("{Name} ({Type})")]
public class QueryListElementVariable
{
    public string Name { get; set; }
    public QueryListElementVariableTypes Type { get; set; }
    public string Value { get; set; }

    public static QueryListElementVariable FromXml(XElement element)
    {
        element.ThrowIfNameAndTypeIsNotValid("Variable");
        var def = new QueryListElementVariable();
        def.Name = element.AttributeValueOrDefault("Name");
        def.Type = element.AttributeValueOrDefault("Type", QueryListElementVariableTypes.Script);
        def.Value = element.AttributeValueOrDefault("Value", string.Empty);
        return def;
    }
}
