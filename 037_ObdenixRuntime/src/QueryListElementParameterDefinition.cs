/*
 * Reads a parameter's name, type and default value from a "Parameter" XML element, converting the
 * default text to match the declared type.
 */
using System.Diagnostics;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    [DebuggerDisplay("{Name} ({Type})")]
    public class QueryListElementParameterDefinition
    {
        public string Name { get; set; }
        public QueryListElementParameterTypes Type { get; set; }
        public object DefaultValue { get; set; }

        public static QueryListElementParameterDefinition FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("Parameter");
            var def = new QueryListElementParameterDefinition();
            def.Name = element.AttributeValueOrDefault("Name");
            // String is passed as the fallback type when reading the Type attribute.
            def.Type = element.AttributeValueOrDefault("Type", QueryListElementParameterTypes.String);
            var defaultValueText = element.AttributeValueOrDefault("DefaultValue", (string)null);
            switch (def.Type)
            {
                case QueryListElementParameterTypes.String:
                    def.DefaultValue = defaultValueText;
                    break;
                case QueryListElementParameterTypes.Number:
                    // Number defaults are parsed with the current culture, and missing or
                    // unparsable text gives 0, so "abc" yields 0d.
                    def.DefaultValue = double.TryParse(defaultValueText, out var number) ? number : 0d;
                    break;
                case QueryListElementParameterTypes.Boolean:
                    // Boolean defaults are true only for text that bool.TryParse reads as true,
                    // such as "True"; missing or invalid text gives false.
                    def.DefaultValue = bool.TryParse(defaultValueText, out var b) && b;
                    break;
                default:
                    // Any other type keeps the raw attribute text, which may be null.
                    def.DefaultValue = defaultValueText;
                    break;
            }

            return def;
        }
    }
}
