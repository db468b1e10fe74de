namespace Obdenix.ExtensionKit.Hosting.Core;

using System.Globalization;

/// <summary>
/// Extension method for string parameter checking.
/// </summary>
internal static class StringExtensions
{
    /// <summary>
    /// Throws a <see cref="ArgumentNullException" /> if the string is null or empty.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <param name="paramName">The name of the parameter to check.</param>
    public static void ThrowIfNullOrEmpty(this string value, string paramName)
    {
        // An empty string also throws ArgumentNullException, not ArgumentException.
        if (string.IsNullOrEmpty(value))
            throw new ArgumentNullException(paramName);
    }

    /// <summary>
    /// Throws a <see cref="ArgumentNullException" /> if the string is null, empty or consists only of white-space characters.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <param name="paramName">The name of the parameter to check.</param>
    public static void ThrowIfNullOrWhiteSpace(this string value, string paramName)
    {
        if (value.IsNullOrWhiteSpace())
            throw new ArgumentNullException(paramName);
    }

    /// <summary>
    /// Throws a <see cref="ArgumentNullException" /> if the string is null, empty or consists only of white-space characters.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <param name="paramName">The name of the parameter to check.</param>
    /// <param name="message">The message.</param>
    public static void ThrowIfNullOrWhiteSpace(this string value, string paramName, string message)
    {
        // This applies the same rule as string.IsNullOrWhiteSpace, written out as a per-character
        // check.
        if (value == null || value.Length == 0 || value.All(char.IsWhiteSpace))
            throw new ArgumentNullException(paramName, message);
    }

    /// <summary>
    /// Throws a <see cref="ArgumentNullException" /> if the string is null, empty or consists only of white-space characters.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <param name="paramName">The name of the parameter to check.</param>
    /// <param name="format">The format.</param>
    /// <param name="args">The items to format.</param>
    public static void ThrowIfNullOrWhiteSpace(this string value, string paramName, string format, params object[] args)
    {
        // The message is formatted with the invariant culture.
        if (value == null || value.Length == 0 || value.All(c => char.IsWhiteSpace(c)))
            throw new ArgumentNullException(paramName, format.ReplaceWith(args));
    }

    /// <summary>
    /// Throws a <see cref="ArgumentOutOfRangeException" /> if the string has length greater than the specified length.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="paramName"></param>
    /// <param name="message"></param>
    public static void ThrowIfLengthIsGreaterThan(this string value, int length, string paramName, string message)
    {
        // A null value passes. A length equal to the limit is allowed, and only longer strings
        // throw.
        if (value != null && value.Length > length)
            throw new ArgumentOutOfRangeException(paramName, message);
    }

    /// <summary>
    /// Throws a <see cref="ArgumentOutOfRangeException" /> if the string has length greater than the specified length.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <param name="length">The length to check</param>
    /// <param name="paramName">The name of the parameter to check.</param>
    /// <param name="format">The format.</param>
    /// <param name="args">The items to format.</param>
    public static void ThrowIfLengthIsGreaterThan(this string value, int length, string paramName, string format, params object[] args)
    {
        if (value != null && value.Length > length)
            throw new ArgumentOutOfRangeException(paramName, format.ReplaceWith(args));
    }

    /// <summary>
    /// Throws a <see cref="ArgumentNullException" /> if the string is null or empty.
    /// </summary>
    /// <param name="value">The value to check.</param>
    public static string GetOrThrowIfNullOrEmpty(this string value, string name)
    {
        if (IsNullOrEmpty(value))
            throw new ArgumentNullException(name);
        return value;
    }

    /// <summary>
    /// Throws a <see cref="ArgumentNullException" /> if the string is null or empty.
    /// </summary>
    /// <param name="value">The value to check.</param>
    public static string GetOrThrowIfNullOrEmpty(this string value, string name, string message)
    {
        if (IsNullOrEmpty(value))
            throw new ArgumentNullException(name, message);
        return value;
    }

    /// <summary>
    /// Throws a <see cref="ArgumentNullException" /> if the string is null or empty.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <param name="format">The format.</param>
    /// <param name="args">The items to format.</param>
    public static string GetOrThrowIfNullOrEmpty(this string value, string name, string format, params object[] args)
    {
        if (IsNullOrEmpty(value))
            throw new ArgumentNullException(name, format.ReplaceWith(args));
        return value;
    }

    /// <summary>
    /// Throws a <see cref="ArgumentNullException" /> if the string is null, empty or consists only of white-space characters.
    /// </summary>
    /// <param name="value">The value to check.</param>
    public static string GetOrThrowIfNullOrWhiteSpace(this string value, string paramName)
    {
        if (IsNullOrWhiteSpace(value))
            throw new ArgumentNullException(paramName);
        return value;
    }

    /// <summary>
    /// Throws a <see cref="ArgumentNullException" /> if the string is null, empty or consists only of white-space characters.
    /// </summary>
    /// <param name="value">The value to check.</param>
    public static string GetOrThrowIfNullOrWhiteSpace(this string value, string paramName, string message)
    {
        if (IsNullOrWhiteSpace(value))
            throw new ArgumentNullException(paramName, message);
        return value;
    }

    /// <summary>
    /// Returns true, if the string is null or empty.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool IsNullOrEmpty(this string value)
    {
        return string.IsNullOrEmpty(value);
    }

    /// <summary>
    /// Returns true, if the string is null, empty or consists only of white-space characters.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool IsNullOrWhiteSpace(this string value)
    {
        return string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// Returns true, if the string is <b>not</b> null or empty.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool IsNotNullOrEmpty(this string value)
    {
        return !value.IsNullOrEmpty();
    }

    /// <summary>
    /// Returns true, if the string is <b>not</b> null, empty or consists only of white-space characters.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool IsNotNullOrWhiteSpace(this string value)
    {
        return !value.IsNullOrWhiteSpace();
    }

    /// <summary>
    /// Replaces the format items in the string with using the string.Format method.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="args"></param>
    /// <returns></returns>
    public static string ReplaceWith(this string value, params object[] args)
    {
        // A null or whitespace format is returned as is and args are ignored. Otherwise a
        // placeholder without a matching argument makes string.Format throw FormatException.
        return !value.IsNullOrWhiteSpace()
            ? string.Format(CultureInfo.InvariantCulture, value, args)
            : value;
    }

    /// <summary>
    /// Returns a quoted version of the string and replaces all newlines with the specified replacement string.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="replacement"></param>
    /// <returns></returns>
    public static string QuoteAndCleanNewLines(this string value, string replacement = "<newline>")
    {
        // Null or empty values come back unquoted. For example, "it's\r\nok" becomes
        // "'it\'s<newline>ok'". CRLF is replaced first, so it produces one replacement, not two.
        if (value.IsNullOrEmpty())
            return value;

        // Clean newlines.
        value = value.Replace("\r\n", replacement).Replace("\n", replacement).Replace("\r", replacement);

        // Quote literal single quotes in the string.
        value = value.Replace("'", @"\'");

        // Quote it.
        return "'" + value + "'";
    }

    /// <summary>
    /// Cuts off all parts of the string, starting at the right with the specified separator, to get a string representation with a max length of the specified length.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="separator"></param>
    /// <param name="maxLength"></param>
    /// <param name="prefix"></param>
    /// <returns></returns>
    public static string CutOff(this string value, string separator, int maxLength, string? prefix = "…")
    {
        // A null or empty value or separator returns the input unchanged.
        if (value.IsNullOrEmpty() || separator.IsNullOrEmpty())
            return value;

        // Any exception inside returns the original input, because value is reassigned only after
        // the loop.
        try
        {
            // An explicit null prefix behaves like the default ellipsis, so prefix is never null
            // below.
            if (prefix == null)
                prefix = "…";

            // Make sure, the maxLength is always as least as long as the prefix which
            // makes sense because of ellipsis.
            if (maxLength < 0)
                maxLength = prefix.Length;

            // Cut off the parts of the string.
            var result = string.Empty;
            // Parts are taken from the end and grow leftwards. For example, "a/b/c" with "/" and
            // maxLength 4 tries "/c", then "/b/c", then finds no further separator. The whole
            // value has 5 characters and does not fit, so the result is "…/b/c". The prefix is not
            // counted in maxLength.
            var index = value.Length;
            while (true)
            {
                var indexOfSeparator = value.LastIndexOf(separator, index);
                // With no separator left, the whole value is used if it fits. A value with no
                // separator at all is also kept whole and still gets the prefix, so "abc" becomes
                // "…abc".
                if (indexOfSeparator < 0)
                {
                    // No more separators, keep the whole value if it fits or no part fitted.
                    if (result.Length == 0 || value.Length <= maxLength)
                        result = value;
                    break;
                }

                // Get this part of the string including the separator.
                var part = value.Substring(indexOfSeparator);
                // The loop stops at the first part longer than maxLength and keeps the previous
                // part. If even the last part is too long, the result is an empty string with no
                // prefix.
                if (part.Length > maxLength)
                    break;

                // Append it.
                result = part;

                // "Consume" it.
                index = indexOfSeparator - 1;
            }
            value = result;

            // Add prefix if prefix is not null and the value has some characters.
            if (value.Length > 0 && prefix != null)
                value = prefix + value;
        }
        catch
        {
        }

        return value;
    }

    /// <summary>
    /// A null value stays null. maxLength counts characters before the suffix, so "abcdef" with 3
    /// gives "abc…", which is 4 characters.
    /// </summary>
    public static string Truncate(this string value, int maxLength, string? truncationSuffix = "…")
    {
        return value?.Length > maxLength
            ? value.Substring(0, maxLength) + truncationSuffix
            : value;
    }
}
