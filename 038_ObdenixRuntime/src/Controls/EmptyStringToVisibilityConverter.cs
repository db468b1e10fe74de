/*
 * Turns a string binding value into Visible or Collapsed, for one-way use only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obdenix.Runtime.Controls
{
    [ValueConversion(typeof(string), typeof(Visibility))]
    public class EmptyStringToVisibilityConverter : IValueConverter
    {
        public static EmptyStringToVisibilityConverter Instance = new EmptyStringToVisibilityConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = value as string;
            // Non-string values, and strings that Obdenix.StringExtensions.IsNullOrWhiteSpace
            // accepts, give Collapsed, which also frees the element's layout space; any other
            // string gives Visible.
            return ((!(value is string) || (Obdenix.StringExtensions.IsNullOrWhiteSpace(str))) ? Visibility.Collapsed : Visibility.Visible);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotSupportedException();
        }
    }
}
