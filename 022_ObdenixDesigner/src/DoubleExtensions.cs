/*
 * Layout arithmetic for designer coordinates on a fixed 20-unit grid, plus scaling, proximity and
 * clamping helpers.
 */
using System;

namespace Obdenix.Designer
{
    internal static class DoubleExtensions
    {
        public static double SnapToGrid(this double value)
        {
            return value.SnapToGrid(out _);
        }

        public static double SnapToGrid(this double value, out double offset)
        {
            double grid = 20.0;
            // For a non-negative value, a remainder up to half the grid rounds down and anything
            // above rounds up: 27 gives offset -7 and 20, 33 gives offset 7 and 40, and exactly 10
            // goes down to 0.
            double result = value % grid;
            if (result <= grid / 2)
            {
                result = -result;
            }
            else
            {
                result = grid - result;
            }

            offset = result;
            
            result += value;

            return result;
        }

        public static double Scale(this double value, double factor)
        {
            return value * factor;
        }
        
        /// <summary>
        /// Uses the same 20-unit grid as SnapToGrid and requires an exact zero remainder.
        /// </summary>
        public static bool IsSnapped(this double value)
        {
            return value % 20.0 == 0.0;
        }
        
        public static bool IsCloseTo(this double value, double other, double distanceMaximum, out double distance)
        {
            distance = Math.Abs(value - other);
            // Both bounds are strict, so with value 100 and maximum 5 an other of 105 is not
            // close; distance is set either way.
            return other > value - distanceMaximum && other < value + distanceMaximum;
        }

        public static double OrMin(this double value, double minValue)
        {
            return OrLimit(value, minValue, double.MaxValue);
        }

        public static double OrMax(this double value, double maxValue)
        {
            return OrLimit(value, double.MinValue, maxValue);
        }

        public static double OrLimit(this double value, double minValue = double.MinValue, double maxValue = double.MaxValue)
        {
            if (value < minValue)
            {
                return minValue;
            }
            else if (value > maxValue)
            {
                return maxValue;
            }
            else
            {
                return value;
            }
        }
    }
}
