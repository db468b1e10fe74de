/*
 * Derives one double from two bound values, choosing among 100, the first value plus 100, or the
 * second value.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.Runtime
{
    [ValueConversion(typeof(double), typeof(double))]
    public class ZeroTo100Converter : IMultiValueConverter
    {
        public static ZeroTo100Converter Instance = new();

        /// <summary>
        /// Examples: (5, 0) returns 100.0; (7, 3) returns 107; (2, 3) returns 3. (-1, 0) fails both
        /// tests and returns 0, since values[1] is passed back unchanged and of any type.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is double && (double)values[0] >= 0 && values[1] is double && (double)values[1] == 0)
            {
                return 100.0;
            }
            else if (values[0] is double v1 && values[1] is double v2 && v1 >= v2)
            {
                return v1 + 100;                
            }

            return values[1];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Conversion goes one way only.
            throw new NotImplementedException();
        }
    }
}
