/*
 * Divides a number, or a string holding a number, by the divisor given in the converter parameter.
 * It returns -1 when either value cannot be used.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    [ValueConversion(typeof(double), typeof(double))]
    public class DivideConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double devisor;
            // The parameter must be a string that parses as a double. For example, value "10" with
            // parameter "4" gives 2.5, and parameter "abc" gives -1.
            if (!double.TryParse((string)parameter, out devisor))
            {
                return -1;
            }

            var strVal = value as string;
            double dblVal;
            // String values are parsed with the current culture's number format, because TryParse
            // is called without a culture.
            if (strVal != null && double.TryParse(strVal, out dblVal))
            {
                return dblVal / devisor;
            }

            if (value is int)
            {
                var intVal = (int)value;
                // An int divided by a double gives a floating result, so 7 with parameter "2"
                // gives 3.5, not 3. A zero divisor gives Infinity or NaN rather than an exception.
                return intVal / devisor;
            }
            
            if (value is double)
            {
                var intVal = (double)value;
                return intVal / devisor;
            }

            // Any other value type, including null, falls through to the -1 result.
            return -1;
        }

        public static DivideConverter Instance = new ();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
