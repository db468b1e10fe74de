/*
 * Turns two bound values into one visibility. The result is Visible only when the first value is
 * Category.Update and the second is already Visible; every other pair gives Collapsed. Both values
 * are cast directly, so each must be a boxed Category and a boxed Visibility.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    [ValueConversion(typeof(Category), typeof(Visibility))]
    public class CategoryTypeToVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// A shared instance that bindings can reference, so no new converter is built per use.
        /// </summary>
        public static CategoryTypeToVisibilityConverter Instance = new CategoryTypeToVisibilityConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if ((Category)values[0] == Category.Update && (Visibility)values[1] == Visibility.Visible)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            // The conversion only goes one way, so any two-way binding that writes back through
            // this converter throws.
            throw new NotSupportedException();
        }
    }
}
