namespace Obdenix.Controls.Helpers
{
    /// <summary>
    /// Analyzes custom WPF date/time format strings to determine which wheels
    /// (day, month, year, hour, minute, second) should be rendered on picker cards.
    /// </summary>
    internal static class PickerFormatHelper
    {
        private const string DateSpecifiers = "dMy";
        private const string TimeSpecifiers = "Hhmst";

        /// <summary>
        /// Checks whether the format contains any date component (d, M, y).
        /// </summary>
        public static bool HasDateComponent(string format)
        {
            return ContainsSpecifier(format, DateSpecifiers);
        }

        /// <summary>
        /// Checks whether the format contains any time component (H, h, m, s, t).
        /// </summary>
        public static bool HasTimeComponent(string format)
        {
            return ContainsSpecifier(format, TimeSpecifiers);
        }

        /// <summary>
        /// Scans for an unescaped, unquoted specifier character; null or empty format yields false.
        /// Any matching letter counts, so "t" alone reports a time component.
        /// </summary>
        private static bool ContainsSpecifier(string format, string specifiers)
        {
            if (string.IsNullOrEmpty(format))
            {
                return false;
            }

            for (int i = 0; i < format.Length; i++)
            {
                char current = format[i];

                // Skip escaped characters (e.g. \d)
                if (current == '\\')
                {
                    // Skips the escaped character too, so "\d" never counts as a day specifier.
                    i++;
                    continue;
                }

                // Skip literal strings within single or double quotes
                if (current == '\'' || current == '"')
                {
                    char quote = current;
                    i++;
                    // An unterminated quote runs to the end of the format, so nothing after it
                    // counts.
                    while (i < format.Length && format[i] != quote)
                    {
                        if (format[i] == '\\')
                        {
                            // Inside quotes a backslash skips the next character, so an escaped
                            // quote does not end the literal.
                            i++;
                        }

                        i++;
                    }

                    // Here i sits on the closing quote; the loop increment moves past it.
                    continue;
                }

                // Check for actual date/time format specifiers
                if (specifiers.IndexOf(current) >= 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
