/*
 * Hides the AND label for the first condition in a list and shows it for every other one; the
 * binding passes the item as value[0] and its containing list as value[1].
 */
namespace Obdenix.Designer.ViewModels
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Collections;
    using System.Globalization;
    [ValueConversion(typeof(object), typeof(Visibility))]
    public class AndTextVisibilityConverter : IMultiValueConverter
    {
        public static AndTextVisibilityConverter Instance = new AndTextVisibilityConverter();

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value?[1] is not IList il) return Visibility.Collapsed;
            // An item not found in the list gives -1, so its label is shown.
            if (il.IndexOf(value[0]) == 0) return Visibility.Collapsed;
            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
