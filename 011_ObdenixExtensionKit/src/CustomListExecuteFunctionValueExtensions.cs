/*
 * Decodes a function value into a typed .NET object. A function value carries a type name plus a
 * string, object or collection payload. TryGetValue does the decoding: it matches TypeName,
 * ignoring case, against the names of string, double, bool and the two element types, then reads
 * the matching payload. GetValue and GetValueOrDefault are built on it. GetValueOrDefault also
 * checks that the decoded object fits T, and returns the given default when decoding fails or the
 * kinds differ.
 */
using System;

namespace Obdenix.ExtensionKit;

public static class CustomListExecuteFunctionValueExtensions
{
    /// <summary>
    /// Falls back to default(T), so a failed double or bool decode yields 0 or false, which looks
    /// the same as a real zero or false.
    /// </summary>
    public static T GetValueOrDefault<T>(this CustomListExecuteFunctionValue functionValue) =>
        GetValueOrDefault(functionValue, default(T));

    /// <summary>
    /// Only string, double, bool, element and element collection can yield a decoded value; any
    /// other T gets defaultValue. Example: TypeName "Double" with text "2.5" decodes to 2.5, but
    /// GetValueOrDefault&lt;int&gt; still returns the default because int is not handled.
    /// </summary>
    public static T GetValueOrDefault<T>(this CustomListExecuteFunctionValue functionValue, T defaultValue)
    {
        if (functionValue.TryGetValue(out var value))
        {
            if (typeof(T) == typeof(string))
            {
                if (value == null || value is string)
                {
                    return (T)value;
                }
            }
            else if (typeof(T) == typeof(double))
            {
                if (value is double)
                {
                    return (T)value;
                }
            }
            else if (typeof(T) == typeof(bool))
            {
                if (value is bool)
                {
                    return (T)value;
                }
            }
            else if (typeof(T) == typeof(CustomListObjectElement))
            {
                if (value is CustomListObjectElement)
                {
                    return (T)value;
                }
            }
            else if (typeof(T) == typeof(CustomListObjectElementCollection))
            {
                if (value is CustomListObjectElementCollection)
                {
                    return (T)value;
                }
            }
        }

        return defaultValue;
    }

    /// <summary>
    /// Ignores the success flag, so a failed decode, an unknown type name and a missing payload all
    /// come back as null.
    /// </summary>
    public static object GetValue(this CustomListExecuteFunctionValue functionValue)
    {
        functionValue.TryGetValue(out var value);
        return value;
    }

    public static bool TryGetValue(this CustomListExecuteFunctionValue functionValue, out object value)
    {
        // A null function value or an empty TypeName fails at once with value null.
        if (functionValue != null && string.IsNullOrEmpty(functionValue.TypeName) == false)
        {
            if (functionValue.TypeName.Equals(typeof(string).Name, StringComparison.OrdinalIgnoreCase))
            {
                // The string kind always succeeds; a null StringValue becomes an empty string
                // rather than null.
                value = functionValue.StringValue ?? string.Empty;
                return true;
            }

            // Unlike strings, double and bool fail when the text does not parse, dropping to the
            // null/false exit below.
            if (functionValue.TypeName.Equals(typeof(double).Name, StringComparison.OrdinalIgnoreCase))
            {
                if (TryParseDouble(functionValue.StringValue, out var doubleValue))
                {
                    value = doubleValue;
                    return true;
                }
            }
            else if (functionValue.TypeName.Equals(typeof(bool).Name, StringComparison.OrdinalIgnoreCase))
            {
                if (bool.TryParse(functionValue.StringValue, out var boolValue))
                {
                    value = boolValue;
                    return true;
                }
            }
            else if (functionValue.TypeName.Equals(typeof(CustomListObjectElement).Name, StringComparison.OrdinalIgnoreCase))
            {
                // Element kinds need their own payload property set; the string text is not read
                // for them.
                if (functionValue.ObjectValue != null)
                {
                    value = functionValue.ObjectValue;
                    return true;
                }
            }
            else if (functionValue.TypeName.Equals(typeof(CustomListObjectElementCollection).Name, StringComparison.OrdinalIgnoreCase))
            {
                if (functionValue.CollectionValue != null)
                {
                    value = functionValue.CollectionValue;
                    return true;
                }
            }
        }

        // Also reached for any unrecognised TypeName, so unknown kinds read as no value.
        value = null;
        return false;
    }

    private static bool TryParseDouble(string text, out double value)
    {
        // Invariant culture is tried first, so "1.5" parses the same on every machine. The current
        // culture is the fallback, and it also allows thousands separators. Example: "1,000" fails
        // under NumberStyles.Float, then reads as 1000 in a culture that groups with commas, or 1
        // in one that uses a comma as decimal separator.
        return double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ||
               double.TryParse(text, System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowExponent, System.Globalization.CultureInfo.CurrentCulture, out value);
    }
}
