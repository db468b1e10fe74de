/*
 * Selects a format converter for numbers, date-times or time spans by fixed values.
 */
namespace Obdenix.Runtime
{
    public enum FormatConverterTypes
    {
        Number = 0,
        DateTime = 1,
        TimeSpan = 2
    }
}
