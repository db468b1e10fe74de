/*
 * Maps a selected entry of the timer mode list to a Visibility, so XAML can show elements only for
 * the OnSchedule mode, or hide them for it with the reverse parameter.
 */
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obdenix.Designer;

[ValueConversion(typeof(string), typeof(Visibility))]
public class TimerScriptModeToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// A single shared instance, which works because the converter holds no state.
    /// </summary>
    public static TimerScriptModeToVisibilityConverter Instance = new TimerScriptModeToVisibilityConverter();

    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A value that is not a string-to-mode pair, including null, always collapses, whatever
        // the parameter.
        if (value is KeyValuePair<string, TimerScriptInfoModes> mode)
        {
            bool inverse = false;
            // Only the exact string "reverse" inverts the result. For example, OnSchedule with
            // "reverse" gives Collapsed, and Once with it gives Visible.
            if (parameter is string stringParam )
            {
                if (stringParam == "reverse")
                {
                    inverse = true;
                }
            }
            if (mode.Value == TimerScriptInfoModes.OnSchedule)
            {
                return inverse ? Visibility.Collapsed : Visibility.Visible;
            }
            return inverse ? Visibility.Visible : Visibility.Collapsed;
        }
        return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    #endregion
}
