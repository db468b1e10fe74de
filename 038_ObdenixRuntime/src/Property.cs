/*
 * A name/value pair stored as a Property element, with a Name attribute and the value as element
 * text.
 */
using System;
using System.Diagnostics;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    [DebuggerDisplay("{Name}: {Value}")]
    internal class Property
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public XElement ToXml()
        {
            // A null name or value is written as empty, so a null Value reads back as an empty
            // string.
            return new XElement("Property", new XAttribute("Name", Name ?? String.Empty), Value ?? String.Empty);
        }

        public static Property FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("Property");

            return new Property { Name = element.AttributeValueOrDefault("Name"), Value = element?.Value ?? String.Empty };
        }
    }
}
