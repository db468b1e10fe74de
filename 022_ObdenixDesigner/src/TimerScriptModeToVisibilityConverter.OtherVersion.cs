/*
 * WPF converter that shows an element when a bound key/value pair carries the OnSchedule mode and
 * hides it otherwise. A shared Instance can be used instead of a new object. Conversion runs one
 * way only.
 */
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

[ValueConversion(typeof(string), typeof(Visibility))]
public class TimerScriptModeToVisibilityConverter : IValueConverter
{
    public static TimerScriptModeToVisibilityConverter Instance = new TimerScriptModeToVisibilityConverter();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is KeyValuePair<string, TimerScriptInfoModes> mode)
        {
            bool reverse = false;

            // Only the exact string "reverse" swaps the two results; any other parameter keeps the
            // normal mapping.
            if (parameter is string str && (str == "reverse"))
            {
                reverse = true;
            }

            if (mode.Value == TimerScriptInfoModes.OnSchedule)
            {
                // Hidden, not Collapsed, so the element keeps its layout space.
                return reverse ? Visibility.Hidden : Visibility.Visible;
            }
            else
            {
                return reverse ? Visibility.Visible : Visibility.Hidden;
            }
        }
        // A value of any other type hides the element, even when "reverse" is passed.
        return Visibility.Hidden;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
