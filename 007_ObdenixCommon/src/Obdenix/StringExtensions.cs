using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Obdenix
{
    /// <summary>
    /// String helpers shared by the Runtime, the Designer and the services; the same members the
    /// HUB keeps in Obdenix.HUB.Common.StringExtensions.
    /// </summary>
    public static partial class StringExtensions
    {
        /// <summary>
        /// Both patterns are built once as a single character class from the platform's invalid
        /// characters, escaped so that characters such as ']' or '\' stay literal.
        /// </summary>
        private static readonly Regex _invalidPathNameCharsRegex =
            new Regex(("[{0}]").ReplaceWith(Regex.Escape(new string(Path.GetInvalidPathChars()))), RegexOptions.Compiled);

        private static readonly Regex _invalidFileNameCharsRegex =
            new Regex(("[{0}]").ReplaceWith(Regex.Escape(new string(Path.GetInvalidFileNameChars()))), RegexOptions.Compiled);

        /// <summary>
        /// Empty and null both throw ArgumentNullException, so callers cannot tell the two apart by
        /// exception type.
        /// </summary>
        public static void ThrowIfNullOrEmpty(this string value, string paramName)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException(paramName);
            }
        }

        /// <summary>
        /// Whitespace-only strings are rejected like null, but still reported as
        /// ArgumentNullException.
        /// </summary>
        public static void ThrowIfNullOrWhiteSpace(this string value, string paramName)
        {
            if (value.IsNullOrWhiteSpace())
            {
                throw new ArgumentNullException(paramName);
            }
        }

        public static void ThrowIfNullOrWhiteSpace(this string value, string paramName, string message)
        {
            if (value.IsNullOrWhiteSpace())
            {
                throw new ArgumentNullException(paramName, message);
            }
        }

        /// <summary>
        /// The message is built with invariant-culture formatting; if format is itself blank, it is
        /// passed on unformatted.
        /// </summary>
        public static void ThrowIfNullOrWhiteSpace(this string value, string paramName, string format, params object[] args)
        {
            if (value.IsNullOrWhiteSpace())
            {
                throw new ArgumentNullException(paramName, format.ReplaceWith(args));
            }
        }

        /// <summary>
        /// A null value passes this check; only a non-null string longer than length throws.
        /// </summary>
        public static void ThrowIfLengthIsGreaterThan(this string value, int length, string paramName, string message)
        {
            if (value != null && value.Length > length)
            {
                throw new ArgumentOutOfRangeException(paramName, message);
            }
        }

        public static void ThrowIfLengthIsGreaterThan(this string value, int length, string paramName, string format, params object[] args)
        {
            if (value != null && value.Length > length)
            {
                throw new ArgumentOutOfRangeException(paramName, format.ReplaceWith(args));
            }
        }

        /// <summary>
        /// Returns the value unchanged so a check and an assignment fit in one expression.
        /// </summary>
        public static string GetOrThrowIfNullOrEmpty(this string value, string name)
        {
            if (value.IsNullOrEmpty())
            {
                throw new ArgumentNullException(name);
            }

            return value;
        }

        public static string GetOrThrowIfNullOrEmpty(this string value, string name, string message)
        {
            if (value.IsNullOrEmpty())
            {
                throw new ArgumentNullException(name, message);
            }

            return value;
        }

        public static string GetOrThrowIfNullOrEmpty(this string value, string name, string format, params object[] args)
        {
            if (value.IsNullOrEmpty())
            {
                throw new ArgumentNullException(name, format.ReplaceWith(args));
            }

            return value;
        }

        public static string GetOrThrowIfNullOrWhiteSpace(this string value, string paramName)
        {
            if (value.IsNullOrWhiteSpace())
            {
                throw new ArgumentNullException(paramName);
            }

            return value;
        }

        public static string GetOrThrowIfNullOrWhiteSpace(this string value, string paramName, string message)
        {
            if (value.IsNullOrWhiteSpace())
            {
                throw new ArgumentNullException(paramName, message);
            }

            return value;
        }

        public static int ToInt32(this string value)
        {
            return value.ToInt32(0, null);
        }

        /// <summary>
        /// NumberStyles.Any accepts thousands separators, currency symbols and exponents, so
        /// "1,000" parses to 1000 under invariant culture; a fractional value such as "1.5" fails
        /// and yields defaultValue. A null provider means invariant culture, not the current thread
        /// culture.
        /// </summary>
        public static int ToInt32(this string value, int defaultValue, IFormatProvider provider)
        {
            int result;

            return int.TryParse(value, NumberStyles.Any, (provider ?? CultureInfo.InvariantCulture), out result)
               ? result
               : defaultValue;
        }

        /// <summary>
        /// Uses invariant culture, unlike what a bare int.TryParse would do.
        /// </summary>
        public static bool TryConvertToInt32(this string value, out int result)
        {
            return value.TryConvertToInt32(CultureInfo.InvariantCulture, out result);
        }

        public static bool TryConvertToInt32(this string value, IFormatProvider provider, out int result)
        {
            return int.TryParse(value, NumberStyles.Any, (provider ?? CultureInfo.InvariantCulture), out result);
        }

        public static double ToDouble(this string value)
        {
            return value.ToDouble(0, null);
        }

        /// <summary>
        /// Null or unparsable input returns defaultValue rather than throwing.
        /// </summary>
        public static double ToDouble(this string value, double defaultValue, IFormatProvider provider)
        {
            double result;

            return double.TryParse(value, NumberStyles.Any, (provider ?? CultureInfo.InvariantCulture), out result)
               ? result
               : defaultValue;
        }

        public static bool TryConvertToDouble(this string value, out double result)
        {
            return value.TryConvertToDouble(CultureInfo.InvariantCulture, out result);
        }

        public static bool TryConvertToDouble(this string value, IFormatProvider provider, out double result)
        {
            return double
               .TryParse(value, NumberStyles.Any, (provider ?? CultureInfo.InvariantCulture), out result);
        }

        public static bool ToBoolean(this string value)
        {
            return value.ToBoolean(false);
        }

        /// <summary>
        /// Only "true"/"false" (any case, surrounding whitespace allowed) parse; "1", "yes" or null
        /// fall back to defaultValue.
        /// </summary>
        public static bool ToBoolean(this string value, bool defaultValue)
        {
            bool result;

            return bool.TryParse(value, out result)
               ? result : defaultValue;
        }

        public static bool TryConvertToBoolean(this string value, out bool result)
        {
            return bool.TryParse(value, out result);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static bool IsNotNullOrEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        public static bool IsNotNullOrWhiteSpace(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Blank templates are returned as is, so a null or whitespace template never reaches
        /// string.Format. A template with braces that do not match args throws FormatException.
        /// </summary>
        public static string ReplaceWith(this string value, params object[] args)
        {
            return !value.IsNullOrWhiteSpace()
               ? string.Format(CultureInfo.InvariantCulture, value, args) : value;
        }

        /// <summary>
        /// A null argument returns value untouched instead of throwing.
        /// </summary>
        public static string ReplaceCaseInsensitive(this string value, string oldValue, string newValue)
        {
            if (value == null || oldValue == null || newValue == null)
            {
                return value;
            }

            // Matches are found in the original string, but edits happen in the builder; each
            // earlier replacement shifts later positions by gapLength. Example: replacing "ab"
            // with "x" in "abab" gives gapLength 1, so the second match at 2 is edited at 2 - 1*1
            // = 1.
            var result = new StringBuilder(value);
            var i = 0;
            var gapLength = oldValue.Length - newValue.Length;

            foreach (Match match in Regex.Matches(value, Regex.Escape(oldValue), RegexOptions.IgnoreCase))
            {
                // The shift assumes every match has oldValue's length, which holds because the
                // pattern is the escaped literal.
                result.Remove(match.Index - (gapLength * i), match.Length).Insert(match.Index - (gapLength * i), newValue);
                i++;
            }

            return result.ToString();
        }

        /// <summary>
        /// Treats "#{" and "#[" anywhere in the text as markers of embedded script or parameter
        /// code.
        /// </summary>
        public static bool ContainsScriptOrParameterCode(this string value)
        {
            return value != null
                   && (value.Contains("#{") || value.Contains("#["));
        }

        /// <summary>
        /// Ordinal, case-sensitive comparison; a null value never matches, even if values contains
        /// null.
        /// </summary>
        public static bool IsOneOf(this string value, params string[] values)
        {
            return value != null
                   && values.Any(v => string.Equals(v, value, StringComparison.Ordinal));
        }

        public static bool StartsWithLetterOrUnderscore(this string value)
        {
            return value.StartsWithLetterOrUnderscore(out _);
        }

        /// <summary>
        /// Also returns the characters so IsValidName can scan them without a second copy; chars is
        /// null only when value is null.
        /// </summary>
        public static bool StartsWithLetterOrUnderscore(this string value, out char[] chars)
        {
            if (value == null)
            {
                chars = null;
                return false;
            }

            chars = value.ToCharArray();

            return chars.Length > 0
                   && (char.IsLetter(chars[0]) || chars[0] == '_');
        }

        /// <summary>
        /// Accepts letters, digits and '_' only, and the first character must be a letter or '_'.
        /// Lower/upper checks admit cased letters only, so uncased letters such as CJK ideographs
        /// pass the first-character test but fail here.
        /// </summary>
        public static bool IsValidName(this string value)
        {
            if (!value.StartsWithLetterOrUnderscore(out var chars))
            {
                return false;
            }

            foreach (var character in chars)
            {
                if (!char.IsLower(character)
                    && !char.IsUpper(character)
                    && !char.IsDigit(character)
                    && character != '_')
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsNotValidName(this string value)
        {
            return !value.IsValidName();
        }

        /// <summary>
        /// '/' is rejected explicitly in addition to the platform's invalid path characters.
        /// </summary>
        public static bool IsValidFolderName(this string value)
        {
            return value != null
                   && !value.Contains("/")
                   && !_invalidPathNameCharsRegex.IsMatch(value);
        }

        public static bool IsValidFileName(this string value)
        {
            return value != null
                   && !_invalidFileNameCharsRegex.IsMatch(value);
        }

        public static string CleanFileName(this string value)
        {
            return CleanFileName(value, "_");
        }

        /// <summary>
        /// Each invalid character is replaced one for one, e.g. "a:b" becomes "a_b"; a null
        /// replacement removes them instead.
        /// </summary>
        public static string CleanFileName(this string value, string invalidCharReplacementValue)
        {
            return value != null
               ? string.Join(invalidCharReplacementValue ?? string.Empty, value.Split(Path.GetInvalidFileNameChars()))
             : value;
        }

        /// <summary>
        /// Trims in place and returns the same array; null entries are left as null.
        /// </summary>
        public static string[] TrimEach(this string[] value)
        {
            if (value != null)
            {
                for (int i = 0; i < value.Length; i++)
                {
                    if (value[i] != null)
                    {
                        value[i] = value[i].Trim();
                    }
                }
            }

            return value;
        }

        public static string ToStaticResourceString(this string value)
        {
            return "{StaticResource " + (value ?? "UNKNOWN") + "}";
        }

        /// <summary>
        /// Only the first character changes; empty or null input is returned as is.
        /// </summary>
        public static string LowerFirstLetter(this string name)
        {
            return !string.IsNullOrEmpty(name)
               ? char.ToLowerInvariant(name[0]) + name.Substring(1)
             : name;
        }

        public static string ToNullIfEmpty(this string value)
        {
            return value != null && value.Length == 0
               ? null
             : value;
        }

        /// <summary>
        /// Whitespace-only strings also become null, not just empty ones.
        /// </summary>
        public static string ToNullOrWhiteSpaceIfEmpty(this string value)
        {
            return value.IsNullOrWhiteSpace()
               ? null
             : value;
        }

        /// <summary>
        /// A space goes before every uppercase letter except the first, so "ABC" becomes "A B C".
        /// Throws on null.
        /// </summary>
        public static string SplitOnCapitalLetters(this string value)
        {
            var stringBuilder = new StringBuilder();

            foreach (var c in value)
            {
                if (char.IsUpper(c) && stringBuilder.Length > 0)
                {
                    stringBuilder.Append(' ');
                }

                stringBuilder.Append(c);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Removes trimString repeatedly, so "aaab" with "a" becomes "b". Throws on a null target.
        /// </summary>
        public static string TrimStart(this string target, string trimString, StringComparison comparisonType)
        {
            if (string.IsNullOrEmpty(trimString))
            {
                return target;
            }

            var result = target;

            while (result.StartsWith(trimString, comparisonType))
            {
                result = result.Substring(trimString.Length);
            }

            return result;
        }

        /// <summary>
        /// Removes the suffix only once, unlike TrimStart above.
        /// </summary>
        public static string TrimEnd(this string input, string suffixToRemove, StringComparison comparisonType)
        {
            return input != null && suffixToRemove != null && input.EndsWith(suffixToRemove, comparisonType)
                ? input.Substring(0, input.Length - suffixToRemove.Length)
                : input;
        }

        /// <summary>
        /// Parses with invariant culture; text that is no whole number gives defaultValue.
        /// </summary>
        public static int AsInteger(this string value, int defaultValue)
        {
            return value.ToInt32(defaultValue, null);
        }

        /// <summary>
        /// True when value or any of others is null or empty.
        /// </summary>
        public static bool IsAnyNullOrEmpty(this string value, params string[] others)
        {
            return value.IsNullOrEmpty() || (others != null && others.Any(o => o.IsNullOrEmpty()));
        }

        /// <summary>
        /// Line breaks become single spaces; null stays null.
        /// </summary>
        public static string ToSingleLine(this string value)
        {
            return value?.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
        }
    }
}
