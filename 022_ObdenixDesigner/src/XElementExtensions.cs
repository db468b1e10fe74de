/*
 * Reads attributes of LINQ to XML elements with fallbacks, and checks an element's name. Each
 * AttributeValueOrDefault overload returns the caller's default when the element is null or the
 * attribute is missing. The typed overloads also return it when the text does not parse.
 * TryGetAttributeValueIfNotEmptyOrWhiteSpace builds on the string overload.
 */
using System.Xml;
using System.Xml.Linq;

namespace Obdenix.Designer;

public static class XElementExtensions
{
    public static void ThrowIfNameAndTypeIsNotValid(this XElement value, string name)
    {
        value.ThrowIfNull(nameof(value));

        if (value.NodeType != XmlNodeType.Element)
        {
            throw new XmlException("Node must be of type Element.");
        }

        // Only the local name is compared, case-insensitively, so the namespace is ignored and
        // "item" matches an element named ITEM; a null name never matches, so it throws with "?".
        if (!value.Name.LocalName.Equals(name, StringComparison.OrdinalIgnoreCase))
        {
            throw new XmlException("Element must be named '{0}'.".ReplaceWith(name ?? "?"));
        }
    }

    public static string AttributeValueOrDefault(this XElement value, XName name)
    {
        return value.AttributeValueOrDefault(name, string.Empty);
    }

    public static string AttributeValueOrDefault(this XElement value, XName name, string defaultValue)
    {
        if (value != null)
        {
            var xat = value.Attribute(name);
            if (xat != null)
            {
                return xat.Value;
            }
        }
        return defaultValue;
    }

    public static bool AttributeValueOrDefault(this XElement value, XName name, bool defaultValue)
    {
        if (value != null)
        {
            //try to read value as bool
            var xat = value.Attribute(name);
            // bool.TryParse accepts "true" or "False" in any casing, but "1" fails and falls back
            // to the default.
            if (xat != null && bool.TryParse(xat.Value, out var result))
            {
                return result;
            }
        }
        return defaultValue;
    }

    public static TimeSpan AttributeValueOrDefault(this XElement value, XName name, TimeSpan defaultValue)
    {
        if (value != null)
        {
            var xat = value.Attribute(name);
            var result = TimeSpan.Zero;
            // TimeSpan.TryParse uses the current culture; for example "01:30:00" gives 90 minutes.
            if (xat != null && TimeSpan.TryParse(xat.Value, out result))
            {
                return result;
            }
        }
        return defaultValue;
    }

    public static TEnum AttributeValueOrDefault<TEnum>(this XElement value, XName name, TEnum defaultValue) where TEnum : struct
    {
        if (value != null)
        {
            var xat = value.Attribute(name);
            var result = defaultValue;
            // A failed TryParse sets result to default(TEnum), so the fallback below returns the
            // caller's value and not that one; numeric text such as "2" also parses.
            if (xat != null && Enum.TryParse<TEnum>(xat.Value, out result))
            {
                return result;
            }
        }
        return defaultValue;
    }

    public static bool TryGetAttributeValueIfNotEmptyOrWhiteSpace(this XElement value, XName name, out string result)
    {
        if (value != null)
        {
            // A null default tells a missing attribute apart, and whitespace-only text counts as
            // absent too.
            var resultString = value.AttributeValueOrDefault(name, (string)null);
            if (!resultString.IsNullOrWhiteSpace())
            {
                result = resultString;
                return true;
            }
        }
        result = null;
        return false;
    }
}
