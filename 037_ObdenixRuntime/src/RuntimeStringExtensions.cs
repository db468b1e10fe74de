using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Obdenix.Runtime
{
    /// <summary>Text conversions used when the runtime reads its XML and script values.</summary>
    public static class RuntimeStringExtensions
    {
        /// <summary>"true"/"false" (any case) or a number (non-zero is true); other text gives the default.</summary>
        public static bool AsBoolean(this string value, bool defaultValue = false)
        {
            if (bool.TryParse(value?.Trim(), out var result))
            {
                return result;
            }

            return double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var number) ? number != 0 : defaultValue;
        }

        public static double AsDouble(this string value, double defaultValue = 0)
            => double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;

        public static byte AsByte(this string value, byte defaultValue = 0)
            => byte.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;

        public static ushort AsUnsignedShortInteger(this string value, ushort defaultValue = 0)
            => ushort.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;

        /// <summary>Drops the characters of <see cref="DataSourceHelper.SpecialChars"/>.</summary>
        public static string RemoveSpecialCharacters(this string value)
            => value == null ? null : new string(value.Where(c => !DataSourceHelper.SpecialChars.Contains(c)).ToArray());

        /// <summary>True when the text parses as a JSON object or array.</summary>
        public static bool IsJsonFormat(this string value)
        {
            var text = value?.Trim();
            if (string.IsNullOrEmpty(text) || !(text.StartsWith('{') && text.EndsWith('}') || text.StartsWith('[') && text.EndsWith(']')))
            {
                return false;
            }

            try
            {
                JToken.Parse(text);
                return true;
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                return false;
            }
        }
    }
}
