using System;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Provides a set of static methods for <see cref="Double"/> values.
    /// </summary>
    public static class DoubleExtensions
    {
        /// <summary>
        /// Grid spacing used by SnapToGrid; AreClose also uses it as the additive constant in its
        /// tolerance.
        /// </summary>
        private const double GridSize = 10d;
        /// <summary>
        /// This is the double machine epsilon, 2^-52.
        /// </summary>
        private const double Epsilon = 2.220446049250313E-16d;

        /// <summary>
        /// Indicates if the value is about equal to the value provided.
        /// </summary>
        /// <param name="value">The Double value.</param>
        /// <param name="value2">The Double value to determine equality about.</param>
        /// <returns>True if the values are about equal.</returns>
        public static bool AreClose(this double value, double value2)
        {
            // Exact equality is checked first so that equal infinities count as close; their
            // difference would be NaN.
            if (value == value2)
                return true;

            // The tolerance scales with the magnitudes. For 100 and 100.00000000000001 it is (100
            // + 100 + 10) * 2.2e-16, about 4.7e-14, so the two count as close.
            var tolerance = (Math.Abs(value) + Math.Abs(value2) + GridSize) * Epsilon;
            var difference = value - value2;

            return -tolerance < difference && tolerance > difference;
        }

        /// <summary>
        /// Converts degrees into radians.
        /// </summary>
        /// <param name="value">The degrees value.</param>
        /// <returns>The radian value.</returns>
        public static double ToRadians(this double value)
        {
            // For example, 180 degrees gives PI and 90 degrees gives PI/2.
            return Math.PI / 180 * value;
        }

        /// <summary>
        /// Snaps a value to a <see cref="TextViewPreferences.GridSize"/> grid size.
        /// </summary>
        /// <param name="value">The double value.</param>
        /// <returns>The snapped double value.</returns>
        public static double SnapToGrid(this double value)
        {
            return SnapToGrid(value, out _);
        }

        /// <summary>
        /// Snaps a value to a <see cref="TextViewPreferences.GridSize"/> grid size.
        /// </summary>
        /// <param name="value">The double value.</param>
        /// <param name="offset">The offset to snap value.</param>
        /// <returns>The snapped double value.</returns>
        public static double SnapToGrid(this double value, out double offset)
        {
            // The C# % operator keeps the sign of the dividend, so -3 % 10 is -3, not 7.
            var snappedValue = value % GridSize;

            // Remainders up to and including 5 round down and larger ones round up, so a half-way
            // value like 25 snaps to 20. For example, 23 gives an offset of -3 and snaps to 20,
            // while 27 gives an offset of 3 and snaps to 30.
            if (snappedValue <= 5d)
            {
                snappedValue *= -1;
            }
            else
            {
                // For negative values the remainder is never above 5, so they always take the
                // branch above. For -7 the remainder is -7, the offset becomes 7, and the result
                // is 0.
                snappedValue = GridSize -  snappedValue;
            }

            // The offset is the signed amount added to the value, so the value plus the offset
            // equals the snapped result.
            offset = snappedValue;

            snappedValue += value;

            return snappedValue;
        }

        /// <summary>
        /// Indicates if the value is <see cref="double.NaN"/>, <see cref="double.NegativeInfinity"/> or <see cref="double.PositiveInfinity"/>.
        /// </summary>
        /// <param name="value">The double value.</param>
        /// <returns>True if the double value is <see cref="double.NaN"/>, <see cref="double.NegativeInfinity"/> or <see cref="double.PositiveInfinity"/>, otherwise false.</returns>
        public static bool IsInvalid(this double value)
        {
            // This matches !double.IsFinite, so it is true for NaN and for either infinity.
            return double.IsNaN(value) || 
                   double.IsNegativeInfinity(value) || 
                   double.IsPositiveInfinity(value);
        }
    }
}
