using System;
using System.Windows;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Double Extension methods for better handling.
    /// </summary>
    static class DoubleExtensions
    {
        /// <summary>
        /// Sets the value to the <see cref="minValue"/>, if the value is below the <see cref="minValue"/>.
        /// </summary>
        /// <param name="value">The value to be processed.</param>
        /// <param name="minValue">The minimal value the <see cref="value"/> should be.</param>
        /// <returns>In the case of a <paramref name="value"/> being below the <paramref name="minValue"/> the returned double equals the <paramref name="minValue"/>, otherwise the <paramref name="value"/>.</returns>
        public static double OrMin(this double value, double minValue)
        {
            // Only a lower bound is wanted, so double.MaxValue as the upper bound never clamps.
            // For example, 3.5.OrMin(5) gives 5.
            return OrLimit(value, minValue, double.MaxValue);
        }

        /// <summary>
        /// Sets the value to the <see cref="maxValue"/>, if the value is greater than the <see cref="maxValue"/>.
        /// </summary>
        /// <param name="value">The value to be processed.</param>
        /// <param name="maxValue">The maximum value the <see cref="value"/> should be.</param>
        /// <returns>In the case of a <paramref name="value"/> being greater than the <paramref name="maxValue"/> the returned double equals the <paramref name="maxValue"/>, otherwise the <paramref name="value"/>.</returns>
        public static double OrMax(this double value, double maxValue)
        {
            // double.MinValue is the most negative finite double, so it never clamps from below.
            // For example, 12.0.OrMax(10) gives 10.
            return OrLimit(value, double.MinValue, maxValue);
        }

        /// <summary>
        /// Combines the <see cref="OrMin(System.Double,System.Double)"/> with the <see cref="OrMax(System.Double,System.Double)"/> method, to obtain the double value in a desired range. 
        /// </summary>
        /// <param name="value">The value that should be in range.</param>
        /// <param name="minValue">The minimum value the <see cref="value"/> should be.</param>
        /// <param name="maxValue">The maximum value the <see cref="value"/> shoud be.</param>
        /// <returns>The <paramref name="value"/> after it being in the given range.</returns>
        public static double OrLimit(this double value, double minValue = double.MinValue, double maxValue = double.MaxValue)
        {
            // Every comparison with NaN is false, so NaN falls through both checks and comes back
            // unchanged. If minValue is greater than maxValue, minValue wins for low values, e.g.
            // 0.OrLimit(5, 2) gives 5.
            if (value < minValue)
                return minValue;

            // Infinities are clamped by this check, e.g. double.PositiveInfinity.OrLimit(0, 100)
            // gives 100.
            if (value > maxValue)
                return maxValue;

            return value;
        }
    }
}
