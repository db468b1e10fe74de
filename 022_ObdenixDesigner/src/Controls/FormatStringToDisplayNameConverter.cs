/*
 * Turns a stored format string into a name to show in the UI. A string that parses as a known
 * default format gives that format's display name. Any other parseable format is labelled as a
 * custom number or custom date/time format. Empty input gives "None".
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace Obdenix.Designer.Controls
{
    public class FormatStringToDisplayNameConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, a non-string value and the empty string all give "None".
            if (string.IsNullOrEmpty(value as string))
            {
                return "None";
            }

            if (FormatConverter.TryParse(value as string, out var converter))
            {
                // Default formats are matched by name, ignoring case.
                var def = FormatConverter.DefaultConverters.FirstOrDefault(c => c.Name.Equals(converter.Name, StringComparison.OrdinalIgnoreCase));
                if (def != null)
                {
                    return def.DisplayName;
                }

                // Only the Number type gives the number label; every other format type is labelled
                // as a date/time format.
                return converter.Type != FormatConverterTypes.Number ? 
                    "Custom DateTime Format" : 
                    "Custom Number Format";
            }

            // A string that FormatConverter cannot parse is shown as it is.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Markup Extension
            return this;
        }

        public static FormatStringToDisplayNameConverter Instance = new();
    }
}
