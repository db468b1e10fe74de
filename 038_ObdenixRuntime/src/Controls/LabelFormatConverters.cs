using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Obdenix.Designer;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// Formats a chart label (axis label or adornment value) with the format the Designer stored
    /// as the binding's ConverterParameter, as the format engine formats data elements. Without a
    /// format the value's text is shown.
    /// </summary>
    [ValueConversion(typeof(object), typeof(string))]
    public class StringToFormattedStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            string format = parameter as string;
            if (string.IsNullOrEmpty(format))
            {
                return value.ToString();
            }

            switch (value)
            {
                case double number:
                    return FormatEngine.Convert(number, format);
                case float or int or long or short or decimal:
                    return FormatEngine.Convert(System.Convert.ToDouble(value, CultureInfo.InvariantCulture), format);
                case DateTime time:
                    return FormatEngine.Convert(time, format);
                case TimeSpan span:
                    return FormatEngine.Convert(span, format);
                default:
                    return FormatEngine.Convert(value.ToString(), format);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Labels are shown only, never edited.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Hides a chart adornment label that has no value (null, empty text or NaN), for series that
    /// are set not to show null values.
    /// </summary>
    [ValueConversion(typeof(object), typeof(Visibility))]
    public class LabelValueToVisiblityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool hasValue = value switch
            {
                null => false,
                string text => text.Length > 0,
                double number => !double.IsNaN(number),
                _ => true
            };

            return hasValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
