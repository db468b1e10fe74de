using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Reading block XML: attribute values with defaults and the element name check.
    /// </summary>
    internal static class XElementExtensions
    {
        /// <summary>
        /// Compares the local name only and ignores case, so the namespace is not checked.
        /// </summary>
        public static void ThrowIfNameAndTypeIsNotValid(this XElement value, string name)
        {
            value.ThrowIfNull(nameof(value));

            if (!value.Name.LocalName.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                throw new XmlException($"Element must be named '{name}'.");
            }
        }

        /// <summary>
        /// Null when the attribute is missing.
        /// </summary>
        public static string AttributeValueOrDefault(this XElement value, XName name, string defaultValue = null)
        {
            return value.Attribute(name)?.Value ?? defaultValue;
        }

        public static bool AttributeValueOrDefault(this XElement value, XName name, bool defaultValue)
        {
            return bool.TryParse(value.Attribute(name)?.Value, out var result) ? result : defaultValue;
        }

        public static T AttributeValueOrDefault<T>(this XElement value, XName name, T defaultValue, IFormatProvider provider) where T : IConvertible
        {
            var text = value.Attribute(name)?.Value;

            if (string.IsNullOrWhiteSpace(text))
            {
                return defaultValue;
            }

            try
            {
                return (T)Convert.ChangeType(text, typeof(T), provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        public static bool TryGetAttributeValueIfNotEmptyOrWhiteSpace(this XElement value, XName name, out string result)
        {
            result = value.Attribute(name)?.Value;
            return !string.IsNullOrWhiteSpace(result);
        }
    }

    internal static class TypeNameExtensions
    {
        private static readonly Regex ValidTypeName = new Regex("^[A-Za-z_][A-Za-z0-9_]*$", RegexOptions.Compiled);

        /// <summary>
        /// A block or field type name: letters, digits and underscores, not starting with a digit.
        /// </summary>
        public static bool IsValidTypeName(this string value)
        {
            return value != null && ValidTypeName.IsMatch(value);
        }

        /// <summary>
        /// True for the type itself, its subclasses and, for an interface, its implementers.
        /// </summary>
        public static bool InheritsOrImplements(this Type type, Type baseType)
        {
            return type != null && baseType != null && baseType.IsAssignableFrom(type);
        }

        /// <summary>
        /// True only for a subclass, not for the base type itself.
        /// </summary>
        public static bool InheritsFromBaseType(this Type type, Type baseType)
        {
            return type != baseType && type.InheritsOrImplements(baseType);
        }
    }
}
