/*
 * String helpers for identifier-like names. ConvertToValidName flattens umlauts and ß, turns every
 * other character outside ASCII letters, digits and underscore into an underscore, and prefixes a
 * leading digit.
 */
using System;
using System.Linq;
using System.Text;

namespace Obdenix.Runtime
{
    public static class ConvertHelper
    {
        public static string ConvertToValidName(this string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return text;
            }

            var resultString = ReplaceUmlauts(text);
            var builder = new StringBuilder();
            foreach (var c in resultString?.ToCharArray())
            {
                // Char.IsDigit also accepts non-ASCII decimal digits, so those survive, while
                // accented letters other than umlauts become underscores.
                builder.Append(
                    (c >= 'a' && c <= 'z') ||
                    (c >= 'A' && c <= 'Z') ||
                    (Char.IsDigit(c)) ||
                    (c == '_')
                        ? c
                        : '_');
            }

            var result = builder.ToString();
            // For example "1. Größe" becomes "1__Grosse" and then "_1__Grosse".
            return Char.IsDigit(result.ToCharArray()[0]) ? "_" + result : result;
        }

        /// <summary>
        /// Umlauts map to their base letter, not an e-suffixed form, and ß maps to "ss"; all other
        /// characters pass through.
        /// </summary>
        public static string ReplaceUmlauts(string value)
        {
            var text = "";

            foreach (var c in value)
            {
                text += c switch
                {
                    'Ä' => "A",
                    'ä' => "a",
                    'Ö' => "O",
                    'ö' => "o",
                    'Ü' => "U",
                    'ü' => "u",
                    'ß' => "ss",
                    _ => (object)c
                };
            }

            return text;
        }

        public static string RemoveSpecialCharacters(string stringToCheck)
        {
            StringBuilder result = new StringBuilder();
            foreach (char c in stringToCheck)
            {
                // Unlike ConvertToValidName this keeps any Unicode letter and drops, rather than
                // replaces, other characters; if nothing remains an underscore is returned.
                if (Char.IsLetterOrDigit(c) || c == '_')
                {
                    result.Append(c);
                }
            }
            if (String.IsNullOrWhiteSpace(result.ToString()))
            {
                result.Append('_');
            }
            return result.ToString();
        }
    }
}
