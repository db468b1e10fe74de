/*
 * Tells whether a text input should be enabled. It is enabled only when the bound text holds no
 * brace expression, which covers location markers, list bindings and plain parameters. ConvertBack
 * is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Text.RegularExpressions;

namespace Obdenix.Designer.Controls
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class DataSourceOrParameterToUIEnabilityConverter : IValueConverter
    {
        public static DataSourceOrParameterToUIEnabilityConverter Instance = new DataSourceOrParameterToUIEnabilityConverter();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value becomes a null string and so counts as enabled.
            return CheckDataSourceOrParameterFormat(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Examples: "abc" or a lone "{" gives true; "{Setting}", "~{x}~" and
        /// "{OfflineList[Table1].Name}" give false.
        /// </summary>
        private static bool CheckDataSourceOrParameterFormat(string input)
        {
            if (input.IsNullOrWhiteSpace()) return true;

            var patternLocations = @"~\{(.*?)\}~";

            // The lazy ".*?" does not cross line breaks, so a brace pair split over two lines is
            // not matched by any of these patterns.
            if (Regex.Match(input, patternLocations).Success) return false;

            // {OfflineList[Table1].Name}
            var patternBindings = @"\{(.*?)\[(.*?)\]\.(.*?)\}";
            // {Setting} does not contain all 3 values for an effective binding
            var patternParameters = @"\{(.*?)\}";

            if (Regex.Match(input, patternBindings).Success) return false;
            // Any remaining single-line "{...}" marks the input as bound and disables the field.
            return !Regex.Match(input, patternParameters).Success;
        }
    }
}
