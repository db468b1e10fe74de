/*
 * Maps a log level to a solid brush for bindings that colour log entries, using one fixed hex
 * colour per level. The shared Instance lets XAML reference one converter without declaring it as
 * a resource. Conversion is one-way only.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Controls;

[ValueConversion(typeof(LogLevel), typeof(Brush))]
public class LogLevelToColorBrushConverter : IValueConverter
{
    public static LogLevelToColorBrushConverter Instance = new();

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // The value is cast directly, so the binding source must be a LogLevel.
        var severity = (LogLevel)value;

        var colorHex = "";
        switch (severity)
        {
            case LogLevel.Debug:
                colorHex = "#3C96A6";
                break;
            case LogLevel.Verbose:
                colorHex = "#BBB9B9";
                break;
            case LogLevel.Warning:
                colorHex = "#FFA500";
                break;
            case LogLevel.Error:
                colorHex = "#FF6124";
                break;
            case LogLevel.Critical:
                colorHex = "#CD2009";
                break;
            case LogLevel.Info:
                colorHex = "#54A470";
                break;
        }

        // A new brush is created on every conversion. Levels without a case here keep the empty
        // colour string.
        return new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorHex));
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
