/*
 * Rewrites designer binding text into a readable "name \ path \ index" form for display, and
 * returns the text unchanged when it is blank or does not parse. ConvertBack passes the value
 * through untouched. The static method can also be called directly.
 */
using Obdenix.Designer.Helpers;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    [ValueConversion(typeof(string), typeof(string))]
    public class DataSourceToUIFormatConverter : IValueConverter
    {
        public static DataSourceToUIFormatConverter Instance = new DataSourceToUIFormatConverter();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertToDataSourceFormat(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public static string ConvertToDataSourceFormat(string input)
        {
            // Null, empty and whitespace input is returned as given, not converted to an empty
            // string.
            if (input.IsNullOrWhiteSpace()) return input;

            var hasIndexFieldValue = input.Contains("[index]");
            // The "[index]" placeholder is swapped for "[0]" only so that parsing succeeds; the
            // flag then restores the word "index" in the output.
            var convertedBinding = DesignerBinding.Parse(hasIndexFieldValue ? input.Replace("[index]", "[0]") : input, false);
            if(convertedBinding != null)
            {
                // The list name or id is simplified by QueryHelper, with "?" passed as its second
                // argument.
                var connectNameOrId = QueryHelper.SimplifyQueryListName(convertedBinding, "?");
                if (convertedBinding.Path.IsNotNullOrEmpty())
                {
                    // Inside these interpolated strings "\\" is one backslash, so with name N and
                    // path P the result is "N \ P \ index".
                    if(hasIndexFieldValue) return $"{connectNameOrId} \\ {convertedBinding.Path} \\ index";
                    else if(convertedBinding.Index >= 0) return $"{connectNameOrId} \\ {convertedBinding.Path} \\ {convertedBinding.Index}";
                    else return $"{connectNameOrId} \\ {convertedBinding.Path}";
                }
                // With no path, only the simplified list name is shown, with no index even when
                // one was parsed.
                return connectNameOrId;
            }
            // Text that does not parse as a binding is shown as typed.
            return input;
        }
    }
}
