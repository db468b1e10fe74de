namespace Obdenix.Runtime
{
    /// <summary>
    /// Text helpers of the runtime's controls and management API.
    /// </summary>
    internal static class RuntimeTextExtensions
    {
        /// <summary>Turns the typed sequences \r\n and \n of a text property into line breaks.</summary>
        public static string UnescapeNewLines(this string value) =>
            value?.Replace("\\r\\n", "\n").Replace("\\n", "\n");

        /// <summary>True when the text is neither null nor empty.</summary>
        public static bool IsNoneNullOrEmpty(this string value) => !string.IsNullOrEmpty(value);
    }
}
