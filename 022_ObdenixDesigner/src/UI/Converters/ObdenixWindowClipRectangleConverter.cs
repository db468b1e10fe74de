/*
 * Turns a bound width and height into a clip Rect at the origin, for use in a MultiBinding.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obdenix.Designer.UI.Converters
{
    public class ObdenixWindowClipRectangleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // If the count is not two, or either value is not a boxed double, an empty Rect is
            // returned and no exception is thrown.
            if (values.Length == 2)
            {
                if (values[0] is double width)
                {
                    if (values[1] is double height)
                    {
                        return new Rect(x: 0, y: 0, width: width, height: height);
                    }
                }
            }
            return new Rect(x: 0, y: 0, width: 0, height: 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Conversion works in one direction only.
            throw new NotSupportedException();
        }
    }
}
