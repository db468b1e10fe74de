using System;

namespace Obdenix.Designer.Core;

internal static class StringCompareExtensions
{
    /// <summary>True when both texts are equal ignoring case (ordinal), or both null.</summary>
    public static bool EqualsWithIgnoreCase(this string value, string other)
    {
        return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
    }
}
