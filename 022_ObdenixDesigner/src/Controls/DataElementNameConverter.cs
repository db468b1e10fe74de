using System;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Shows a binding to a data element ("{Orders}") as the element's name ("Orders") and writes
    /// an entered name back as the binding; empty text stays empty, text that is no binding is
    /// shown as it is.
    /// </summary>
    public class DataElementNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            return DesignerBinding.Parse(text)?.ElementName ?? text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = (value as string)?.Trim();
            return string.IsNullOrEmpty(name) ? string.Empty : "{" + name + "}";
        }
    }
}
