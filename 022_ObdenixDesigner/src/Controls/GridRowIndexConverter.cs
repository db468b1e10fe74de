/*
 * Shifts an integer down by one, for example 3 becomes 2; the bound value must be a boxed int.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    public class GridRowIndexConverter : IValueConverter
    {
        public static GridRowIndexConverter Instance = new GridRowIndexConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The direct cast throws for a null or non-int value.
            return ((int)value) - 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
