/*
 * Holds one named string setting and converts it to and from a Property XML element, with the name
 * as an attribute and the value as the element's text; a null name or value is written as empty
 * text.
 */
using System.Diagnostics;
using System.Xml.Linq;
using Obdenix.Designer;


namespace Obdenix.Runtime
{
    [DebuggerDisplay("{Name}: {Value}")]
    class Property
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public XElement ToXml()
        {
            return new XElement("Property", new XAttribute("Name", this.Name ?? string.Empty), this.Value ?? string.Empty);
        }

        public static Property FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("Property");
            
            var property = new Property();
            property.Name = element.AttributeValueOrDefault("Name");
            property.Value = element?.Value ?? string.Empty;
            return property;
        }
    }
}
