using System;

namespace Obdenix.Designer.Core;

/// <summary>
/// Helpers on any object, used by the info classes' CloneProperties.
/// </summary>
internal static class ObjectExtensions
{
    /// <summary>
    /// Casts <paramref name="value"/> to <typeparamref name="T"/>, runs <paramref name="action"/> on it and returns it.
    /// </summary>
    public static T As<T>(this object value, Action<T> action)
    {
        var result = (T)value;
        action?.Invoke(result);
        return result;
    }
}
