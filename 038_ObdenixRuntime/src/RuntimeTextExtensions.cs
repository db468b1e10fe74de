using Newtonsoft.Json;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Text helpers of the runtime's controls and management API.
    /// </summary>
    internal static class RuntimeTextExtensions
    {
        /// <summary>Escapes the text for use between the quotes of a JSON string, e.g. a"b gives a\"b.</summary>
        public static string JsonEscape(this string value)
        {
            var quoted = JsonConvert.ToString(value ?? string.Empty);
            return quoted.Substring(1, quoted.Length - 2);
        }

        /// <summary>Turns the typed sequences \r\n and \n of a text property into line breaks.</summary>
        public static string UnescapeNewLines(this string value) =>
            value?.Replace("\\r\\n", "\n").Replace("\\n", "\n");

        /// <summary>True when the text is neither null nor empty.</summary>
        public static bool IsNoneNullOrEmpty(this string value) => !string.IsNullOrEmpty(value);
    }
}
