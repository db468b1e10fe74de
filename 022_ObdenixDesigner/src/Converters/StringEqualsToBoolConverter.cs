namespace Obdenix.Designer.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// True when the value's text equals the parameter's text (an empty string when no parameter is given);
    /// <see cref="Reverse"/> negates the result.
    /// </summary>
    public class StringEqualsToBoolConverter : IValueConverter
    {
        public bool Reverse { get; set; }

        public bool IgnoreCase { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var equals = string.Equals(value?.ToString() ?? string.Empty, parameter?.ToString() ?? string.Empty,
                IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
            return equals != Reverse;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
