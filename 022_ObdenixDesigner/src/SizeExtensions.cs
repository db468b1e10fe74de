/*
 * Enlarges a Size by margin amounts and treats negative amounts as zero, so the result is never
 * smaller than the input.
 */
using System.Windows;

namespace Obdenix.Designer
{
    internal static class SizeExtensions
    {
        /// <summary>
        /// Adds the length once to each dimension: (100, 50) with 10 gives (110, 60). Size is a
        /// struct, so the caller's variable is unchanged.
        /// </summary>
        public static Size AddMargin(this Size value, double uniformLength)
        {
            if (uniformLength < 0.0) uniformLength = 0.0;

            value.Width += uniformLength;
            value.Height += uniformLength;

            return value;
        }

        public static Size AddMargin(this Size value, double horizontal, double vertical)
        {
            if (horizontal < 0.0) horizontal = 0.0;
            if (vertical < 0.0) vertical = 0.0;

            value.Width += horizontal;
            value.Height += vertical;

            return value;
        }
    }
}
