/*
 * Chooses between a decimal and a floating-point number format; Decimal is the default value.
 */
namespace Obdenix.Runtime
{
    public enum DataFormat
    {
        Decimal,
        FloatingPoint
    }
}
