/*
 * Reads a named attribute from a System.Xml node, falling back to a default or throwing when the
 * attribute is required.
 */
using System.Xml;

namespace Obdenix.Designer.Helpers
{
    internal static class XmlHelper
    {
        /// <summary>
        /// An optional lookup: a missing attribute yields defaultValue rather than an exception.
        /// </summary>
        public static string GetXmlAttributeValue(XmlNode node, string name, string defaultValue)
        {
            return GetXmlAttributeValue(node, name, false, defaultValue);
        }

        /// <exception cref="System.InvalidOperationException">An attribute is mandatory etc.</exception>
        public static string GetXmlAttributeValue(XmlNode node, string name, bool mandatory, string defaultValue)
        {
            var attr = node.Attributes[name];
            if (attr != null)
            {
                return attr.Value;
            }

            if (mandatory)
            {
                throw new System.InvalidOperationException($"Attribute '{ name }' missing for element '{ node.Name }'.");
            }

            return defaultValue;
        }
    }
}
