/*
 * True when a non-null value's text parses as a double.
 */
namespace Obdenix.HUB.Common.Extensions;

public static class ObjectExtensions
{
    public static bool IsObjectNumericType(this object value)
    {
        return value != null && double.TryParse(value.ToString(), out _);
    }
}
