using System.Linq;

namespace Obdenix.Designer.Views;

internal static class StringTestExtensions
{
    /// <summary>True when the text and every other text given are neither null nor empty.</summary>
    public static bool IsNoneNullOrEmpty(this string value, params string[] values)
    {
        return !string.IsNullOrEmpty(value) && values.All(v => !string.IsNullOrEmpty(v));
    }
}
