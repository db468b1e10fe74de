/*
 * Removes the braces around a string for display and puts them back when the value goes to the
 * source. Values that are not strings pass through unchanged in both directions.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    public class ListSourceValueConverter : IValueConverter
    {
        public static ListSourceValueConverter Instance = new ListSourceValueConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Trim removes every leading and trailing brace, so "{{a}}" becomes "a".
            if (value is string str && str.StartsWith("{") && str.EndsWith("}"))
                return str.Trim('{', '}');

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Wraps the string only when neither end has a brace, so "{a" and "a}" are returned as
            // they are.
            if (value is string str && !str.StartsWith("{") && !str.EndsWith("}"))
                return "{" + str + "}";

            return value;
        }
    }
}
