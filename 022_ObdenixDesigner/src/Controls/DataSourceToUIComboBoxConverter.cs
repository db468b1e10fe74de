/*
 * Shows a data source binding in a combo box as its element name and turns a chosen name back into
 * braced binding text.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    [ValueConversion(typeof(string), typeof(string))]
    public class DataSourceToUIComboBoxConverter : IValueConverter
    {
        public static DataSourceToUIComboBoxConverter Instance = new DataSourceToUIComboBoxConverter();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Yields null when the text does not parse as a binding, which leaves the combo box
            // without a selection.
            return DesignerBinding.Parse(value?.ToString(), false)?.ElementName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // "Table1" becomes "{Table1}", and a null selection becomes "{}".
            return "{" + value + "}";
        }
    }
}
