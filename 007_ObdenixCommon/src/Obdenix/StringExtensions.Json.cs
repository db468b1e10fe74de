using Newtonsoft.Json;

namespace Obdenix
{
    public static partial class StringExtensions
    {
        /// <summary>
        /// Escapes the text for use between the quotes of a JSON string, e.g. a"b gives a\"b.
        /// </summary>
        public static string JsonEscape(this string value)
        {
            var quoted = JsonConvert.ToString(value ?? string.Empty);
            return quoted.Substring(1, quoted.Length - 2);
        }
    }
}
