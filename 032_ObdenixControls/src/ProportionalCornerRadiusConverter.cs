using System;
using System.Windows;
using System.Windows.Data;

namespace Obdenix.Controls
{
    /// <summary>
    /// Scales the corner radius by size/fullsize so a smaller inner element keeps the outer shape's
    /// proportions.
    /// </summary>
    public class ProportionalCornerRadiusConverter : IMultiValueConverter
    {
        public static ProportionalCornerRadiusConverter Instance = new ProportionalCornerRadiusConverter();

        /// <summary>
        /// Converts the value.
        /// </summary>
        /// <param name="values">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bindings must be ordered full size (double), radius, size (double); any other
            // input gives a zero radius.
            if (values.Length == 3 && values[0] is double fullsize && values[1] is CornerRadius cr && values[2] is double size)
            {
                // For example radius 10, fullsize 100 and size 50 gives 5. A fullsize of 0 divides
                // by zero and gives an infinite or NaN radius.
                var topLeft = size / fullsize * cr.TopLeft;
                var topRight = size / fullsize * cr.TopRight;
                var bottomLeft = size / fullsize * cr.BottomLeft;
                var bottomRight = size / fullsize * cr.BottomRight;

                return new CornerRadius(topLeft, topRight, bottomRight, bottomLeft);
            }

            return new CornerRadius(0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
