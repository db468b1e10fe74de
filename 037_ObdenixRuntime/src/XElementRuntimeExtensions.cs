using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    /// <summary>XML reading helpers the runtime's data elements use beside the shared ones.</summary>
    internal static class XElementRuntimeExtensions
    {
        /// <summary>Throws unless the element's local name is one of the names (ignoring case).</summary>
        public static void ThrowIfNameAndTypeIsNotValid(this XElement value, string displayName, string name, params string[] otherNames)
            => value.ThrowIfNameAndTypeIsNotValid(displayName, otherNames.Prepend(name).ToArray());

        /// <summary>Throws unless the element's local name is one of the names (ignoring case).</summary>
        public static void ThrowIfNameAndTypeIsNotValid(this XElement value, string displayName, string[] names)
        {
            value.ThrowIfNull(nameof(value));

            if (value.NodeType != XmlNodeType.Element)
            {
                throw new XmlException("Node must be of type Element.");
            }

            if (!names.Any(n => value.Name.LocalName.Equals(n, StringComparison.OrdinalIgnoreCase)))
            {
                throw new XmlException("Element must be named '{0}'.".ReplaceWith(displayName ?? "?"));
            }
        }

        /// <summary>The attribute as a whole number (invariant culture); missing or other text gives the default.</summary>
        public static int AttributeValueOrDefault(this XElement value, XName name, int defaultValue)
            => int.TryParse(value?.Attribute(name)?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;

        /// <summary>Reads an array attribute written as "{a,b,c}"; a missing attribute gives the default.</summary>
        public static int[] ReadArrayAttributeOrDefault(this XElement value, XName name, int[] defaultValue)
        {
            var text = value.Attribute(name)?.Value;
            if (text == null)
            {
                return defaultValue;
            }

            return text.Trim().TrimStart('{').TrimEnd('}')
                .Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(s => int.Parse(s.Trim(), CultureInfo.InvariantCulture))
                .ToArray();
        }
    }
}
