/*
 * Converts a filter condition value for its text box: when ScriptHelper.ContainsCode reports code,
 * the "enable" parameter yields false and any other parameter yields the fixed placeholder text.
 * Otherwise "enable" yields true and any other parameter returns the value unchanged. Non-string
 * input yields null, and ConvertBack returns its value untouched.
 */
using System;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Views.Data.ObdenixHUBDataFilter
{
    public class DataSourceTextBoxPropertiesConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Shared stateless instance, so one converter can be reused wherever it is needed.
        /// </summary>
        public static DataSourceTextBoxPropertiesConverter Instance = new DataSourceTextBoxPropertiesConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both the parameter and the value must be strings; any other input, including a null
            // value, falls through to null.
            if (parameter is string param && value is string val)
            {
                if (ScriptHelper.ContainsCode(val))
                {
                    if (param == "enable")
                    {
                        return false;
                    }
                    else
                    {
                        // Shows the placeholder instead of the script text, so raw code is not
                        // displayed as an editable value.
                        return ObdenixHUBDataFilterSourceSelector.DefaultCodePlaceholderText;
                    }
                }
                else if (param == "enable")
                {
                    return true;
                }
                else
                {
                    return val;
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
