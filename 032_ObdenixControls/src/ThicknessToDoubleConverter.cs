using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obdenix.Controls
{
    /// <summary>
    /// Returns the left side of a Thickness; for any other value it parses the parameter as a
    /// fallback number.
    /// </summary>
    [ValueConversion(typeof(Thickness), typeof(double))]
    public class ThicknessToDoubleConverter : IValueConverter
    {
        public static ThicknessToDoubleConverter Instance = new ThicknessToDoubleConverter();

        /// <summary>
        /// Converts the value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Thickness thick)
            {
                return thick.Left;
            }
            double d;
            // Uses invariant culture; a missing parameter gives 0, and an unparsable one reaches
            // the final return of 0.
            if(double.TryParse(parameter?.ToString() ?? "0",NumberStyles.Any, CultureInfo.InvariantCulture, out d))
            {
                return d;
            }
            // This returns an int 0, not a double, so a target that needs a double may not take
            // it.
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
