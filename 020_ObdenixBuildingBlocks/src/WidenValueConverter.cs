/*
 * Binding converter that widens a double by a number passed as a string parameter, clamps the
 * result at zero and rounds up; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.BuildingBlocks
{
    [ValueConversion(typeof(double), typeof(double))]
    public class WidenValueConverter : IValueConverter
    {
        public static WidenValueConverter Instance = new WidenValueConverter();

        /// <summary>
        /// A non-string or unparsable parameter leaves widenSize at 0. Example: value 10.3 with "4"
        /// gives Math.Ceiling(14.3) = 15, and value 3 with "-5" gives 0. Values that are not
        /// doubles pass through unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double widenSize = 0;

            if (parameter == null || !double.TryParse(parameter as string, out widenSize))
            {
                parameter = 0.0;
            }

            if (value is double) // => Convert
            {
                double size = (double)value;

                return Math.Ceiling(Math.Max(0, size + widenSize));
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
