/*
 * Stores a name and value pair that is written as a Property element with a Name attribute and the
 * value as text. A null name or value is written as an empty string, and reading gives an empty
 * value when the text is missing.
 */
using System.Xml.Linq;

namespace Obdenix.HUB.RuntimeWrapper.ExtensionKit;

internal class Property
{
    public string Name { get; set; }

    public string Value { get; set; }

    public XElement ToXml()
    {
        return new XElement("Property",
            new XAttribute("Name", this.Name ?? string.Empty),
            this.Value ?? string.Empty);
    }

    public static Property FromXml(XElement element)
    {
        element.ThrowIfNameAndTypeIsNotValid("Property");

        return new Property
        {
            Name = element.AttributeValueOrDefault("Name"),
            Value = element?.Value ?? string.Empty,
        };
    }
}
