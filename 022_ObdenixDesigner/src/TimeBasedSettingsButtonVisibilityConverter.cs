/*
 * Decides a button's Visibility from two bound values. It returns Visible only when the first
 * value is boolean true and the second is the int 1. Any other combination, including values of
 * another type, gives Hidden, which keeps the button's layout space. ConvertBack throws, so the
 * converter supports only one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obdenix.Designer
{
    public class TimeBasedSettingsButtonVisibilityConverter : IMultiValueConverter
    {
        public static TimeBasedSettingsButtonVisibilityConverter Instance = new TimeBasedSettingsButtonVisibilityConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object v1 = values[0];

            if (v1 is bool)
            {
                bool v1b = (bool)v1;

                if (v1b)
                {
                    object v2 = values[1];

                    // The pattern matches only a boxed int, so a long 1 or the string "1" still
                    // yields Hidden.
                    if (v2 is int v2i)
                    {
                        if (v2i == 1)
                        {
                            return Visibility.Visible;
                        }
                    }
                }
            }

            return Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
