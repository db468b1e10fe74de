using System;
using System.Data.SqlTypes;

namespace Obdenix.Designer.Helpers
{
    // ReSharper disable once UnusedType.Global
    internal static class NumberHelper
    {
        public static int GetDecimalDigits(double value)
        {
            value = Math.Abs(value);

            // Subtracting the truncated value keeps only the fractional part, for any magnitude.
            value -= Math.Truncate(value);

            var digits = 0;
            // Binary doubles rarely hold decimal fractions exactly, so 0.1 can report many digits
            // rather than one; a whole number returns 0.
            while (value > 0)
            {
                digits++;
                value *= 10;
                value -= (int)value;
            }

            return digits;
        }
    }
}
