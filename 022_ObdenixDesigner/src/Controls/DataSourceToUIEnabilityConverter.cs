/*
 * Enables an input field only when its bound text contains no brace expression, whether a full
 * list binding or a plain parameter. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Text.RegularExpressions;

namespace Obdenix.Designer.Controls
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class DataSourceToUIEnabilityConverter : IValueConverter
    {
        public static DataSourceToUIEnabilityConverter Instance = new DataSourceToUIEnabilityConverter();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return CheckDataSourceFormat(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Blank input returns true, so empty fields stay editable.
        /// </summary>
        private static bool CheckDataSourceFormat(string input)
        {
            if (input.IsNullOrWhiteSpace()) return true;

            // {OfflineList[Table1].Name}
            var patternBindings = @"\{(.*?)\[(.*?)\]\.(.*?)\}";
            // {Setting} does not contain all 3 values for an effective binding
            var patternParameters = @"\{(.*?)\}";

            // Matches "{List[Table].Field}" shapes such as the one in the comment above.
            if (Regex.Match(input, patternBindings).Success) return false;
            // Any single-line "{...}", including "~{x}~", disables the field; "abc" and a lone "{"
            // leave it enabled.
            return !Regex.Match(input, patternParameters).Success;
        }
    }
}
