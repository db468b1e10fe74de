/*
 * String helpers: guards that throw ArgumentNullException for null, empty or blank text and
 * ArgumentOutOfRangeException for overlong text. It also has predicate wrappers over
 * string.IsNullOrEmpty and IsNullOrWhiteSpace, invariant-culture formatting in ReplaceWith, and
 * CutOff for shortening text from its start. Guards taking a format argument build their message
 * through ReplaceWith.
 */
using System.Globalization;

namespace Obdenix.ExtensionKit.Process.Core;

public static class StringExtensions
{
    /// <summary>
    /// An empty string also raises ArgumentNullException, not ArgumentException.
    /// </summary>
    public static void ThrowIfNullOrEmpty(this string? value, string paramName)
    {
        if (string.IsNullOrEmpty(value))
            throw new ArgumentNullException(paramName);
    }

    public static void ThrowIfNullOrWhiteSpace(this string? value, string paramName)
    {
        if (IsNullOrWhiteSpace(value))
            throw new ArgumentNullException(paramName);
    }

    public static void ThrowIfNullOrWhiteSpace(this string? value, string paramName, string message)
    {
        if (IsNullOrWhiteSpace(value))
            throw new ArgumentNullException(paramName, message);
    }

    public static void ThrowIfNullOrWhiteSpace(this string? value, string paramName, string format, params object?[] args)
    {
        if (IsNullOrWhiteSpace(value))
            throw new ArgumentNullException(paramName, format.ReplaceWith(args));
    }

    /// <summary>
    /// Null passes, and a length equal to the limit is allowed: 'abc' with length 3 does not throw.
    /// </summary>
    public static void ThrowIfLengthIsGreaterThan(this string? value, int length, string paramName, string message)
    {
        if (value != null && value.Length > length)
            throw new ArgumentOutOfRangeException(paramName, message);
    }

    public static void ThrowIfLengthIsGreaterThan(this string? value, int length, string paramName, string format, params object?[] args)
    {
        if (value != null && value.Length > length)
            throw new ArgumentOutOfRangeException(paramName, format.ReplaceWith(args));
    }

    /// <summary>
    /// Returns the checked value, so the caller gets a non-null string.
    /// </summary>
    public static string GetOrThrowIfNullOrEmpty(this string? value, string? name)
    {
        if (IsNullOrEmpty(value))
            throw new ArgumentNullException(name);

        return value!;
    }

    public static string GetOrThrowIfNullOrEmpty(this string? value, string? name, string message)
    {
        if (IsNullOrEmpty(value))
            throw new ArgumentNullException(name, message);

        return value!;
    }

    public static string GetOrThrowIfNullOrEmpty(this string? value, string? name, string format, params object?[] args)
    {
        if (IsNullOrEmpty(value))
            throw new ArgumentNullException(name, format.ReplaceWith(args));

        return value!;
    }

    public static string GetOrThrowIfNullOrWhiteSpace(this string? value, string paramName)
    {
        if (IsNullOrWhiteSpace(value))
            throw new ArgumentNullException(paramName);

        return value!;
    }

    public static string GetOrThrowIfNullOrWhiteSpace(this string? value, string paramName, string message)
    {
        if (IsNullOrWhiteSpace(value))
            throw new ArgumentNullException(paramName, message);

        return value!;
    }

    // ReSharper disable once HeapView.BoxingAllocation
    
    public static bool IsNullOrEmpty(this string? value)
    {
        return string.IsNullOrEmpty(value);
    }

    public static bool IsNullOrWhiteSpace(this string? value)
    {
        return string.IsNullOrWhiteSpace(value);
    }

    public static bool IsNotNullOrEmpty(this string? value)
    {
        return !string.IsNullOrEmpty(value);
    }

    public static bool IsNotNullOrWhiteSpace(this string? value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }

    // ReSharper restore HeapView.BoxingAllocation    

    public static string? ReplaceWith(this string? value, params object?[] args)
    {
        // Formats only non-blank text: '{0}-{1}' with 1 and 2 gives '1-2' in every culture. Null
        // or blank text is returned unchanged and args are ignored. Too few args for the
        // placeholders makes string.Format throw FormatException.
        if (value.IsNotNullOrWhiteSpace())
            return string.Format(CultureInfo.InvariantCulture, value!, args);

        return value;
    }

    /// <summary>
    /// Keeps the longest tail that starts at a separator and fits in maxLength, then puts the
    /// prefix before it. Example with '/' and maxLength 5: 'a/bb/ccc' first tries '/ccc' (length 4,
    /// fits), then '/bb/ccc' (7, too long), so the result is '…/ccc'. A null or empty value or
    /// separator returns the value as is.
    /// </summary>
    public static string? CutOff(this string? value, string separator, int maxLength, string? prefix = "…")
    {
        if (value.IsNullOrEmpty() || separator.IsNullOrEmpty())
            return value;

        try
        {
            /* make sure prefix is not null */
            prefix ??= "…";

            /* ensure minimal max length */
            if (maxLength < 0)
                maxLength = prefix.Length;

            /* cut the string starting at the end, until it is shorter than the max length */
            var result = string.Empty;
            // start is the backward search position; each kept tail moves it to just before the
            // separator found.
            var start = value!.Length;

            while (true)
            {
                var i = value.LastIndexOf(separator, start);
                // No separator left before start: the whole value is kept if it fits or no tail
                // fitted, even if longer than maxLength.
                if (i < 0)
                {
                    // Example: 'a/b' with maxLength 10 keeps '/b', finds no earlier separator and,
                    // since the whole value fits, becomes '…a/b'; the prefix is added even then.
                    // 'abc' with maxLength 2 has no separator and no kept tail, so it becomes
                    // '…abc'.
                    if (result.Length == 0 || value.Length <= maxLength)
                        result = value;
                    break;
                }

                var next = value[i..];
                // The first tail that is too long stops the search, leaving the last one that
                // fitted.
                if (next.Length > maxLength)
                    break;

                result = next;
                start = i - 1;
            }

            // Reached only when the loop finishes; if it threw, the catch below leaves value as
            // the input, returned without the prefix.
            value = result;

            /* add prefix */
            if (value.Length > 0 && prefix != null)
                value = prefix + value;
        }
        catch
        {
        }

        /* return cutted string */
        return value;
    }
}
