/*
 * Null-argument guards. The ThrowIfNull overloads only throw ArgumentNullException, while
 * GetOrThrowIfNull returns the checked reference, so a check and an assignment fit in one
 * expression. Overloads differ only in the message: none, a fixed text, or a format string filled
 * by ReplaceWith with invariant culture.
 */
namespace Obdenix.ExtensionKit.Process.Core;

public static class ObjectExtensions
{
    public static void ThrowIfNull(this object? value, string paramName)
    {
        if (value == null)
            throw new ArgumentNullException(paramName);
    }

    /// <summary>
    /// A blank format passes through ReplaceWith unformatted, and args are then ignored.
    /// </summary>
    public static void ThrowIfNull(this object? value, string paramName, string format, params object?[] args)
    {
        if (value == null)
            throw new ArgumentNullException(paramName, format.ReplaceWith(args));
    }

    public static void ThrowIfNull(this object? value, string paramName, string message)
    {
        if (value == null)
            throw new ArgumentNullException(paramName, message);
    }

    public static T GetOrThrowIfNull<T>(this T? value, string paramName) where T : class
    {
        if (value == null)
            throw new ArgumentNullException(paramName);

        return value;
    }

    public static T GetOrThrowIfNull<T>(this T? value, string paramName, string format, params object?[] args) where T : class
    {
        if (value == null)
            throw new ArgumentNullException(paramName, format.ReplaceWith(args));

        return value;
    }

    public static T GetOrThrowIfNull<T>(this T? value, string paramName, string message) where T : class
    {
        if (value == null)
            throw new ArgumentNullException(paramName, message);

        return value;
    }
}
