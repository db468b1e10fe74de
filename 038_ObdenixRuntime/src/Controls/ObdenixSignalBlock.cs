namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// The escaping of values inside a signal rule string ("|", "$", "~" and ";" separate its
    /// parts), as the Designer's signal block writes it.
    /// </summary>
    internal static class ObdenixSignalBlock
    {
        public static string Encode(string text)
        {
            return (text ?? string.Empty)
                .Replace("|", "&1*!")
                .Replace("$", "&2*!")
                .Replace("~", "&3*!")
                .Replace(";", "&4*!");
        }

        public static string Decode(string text)
        {
            return (text ?? string.Empty)
                .Replace("&1*!", "|")
                .Replace("&2*!", "$")
                .Replace("&3*!", "~")
                .Replace("&4*!", ";");
        }
    }
}
