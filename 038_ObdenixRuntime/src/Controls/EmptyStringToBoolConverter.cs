/*
 * Maps a binding value to true when it is a non-empty string and to false otherwise, and can be
 * used directly in XAML as a markup extension.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Obdenix.Runtime.Controls
{

    public class EmptyStringToBoolConverter : MarkupExtension, IValueConverter
    {
        public static EmptyStringToBoolConverter Instance = new EmptyStringToBoolConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The `as` cast turns non-string values into null, so numbers or objects yield false.
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returns itself, so each XAML use shares the instance holding the conversion.
            return this;
        }
    }
}
