/*
 * Turns a double or string into display text, using an optional format key supplied as the second
 * binding value.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.Runtime
{
    public class ValueToFormattedStringConverter : IMultiValueConverter
    {
        /// <summary>
        /// One shared instance that bindings can reuse.
        /// </summary>
        public static ValueToFormattedStringConverter Instance = new();

        /// <summary>
        /// Needs exactly two values. Example: values {3.5, key} with a key that
        /// FormatConverter.Parse accepts returns that converter's output. With a null or unparsed
        /// key, 3.5 under de-DE culture gives "3,5".
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null && values.Length == 2)
            {
                var formatKey = values[1] as string;
                if (formatKey != null)
                {
                    // A null result falls through to the plain formatting below.
                    var formatConverter = FormatConverter.Parse(formatKey);
                    if (formatConverter != null)
                    {
                        if (values[0] is double)
                        {
                            var doubleValue = (double)values[0];
                            return formatConverter.Convert(doubleValue);
                        }
                        else
                        {
                            // For a value that is neither double nor string, nothing is returned
                            // here and it ends up as an empty string.
                            var stringValue = values[0] as string;
                            if (stringValue != null)
                            {
                                return formatConverter.Convert(stringValue);
                            }
                        }
                    }
                }
                // Fallback: doubles use the binding culture, strings are returned unchanged, and
                // anything else becomes an empty string.
                if (values[0] is double)
                {
                    var doubleValue = (double)values[0];
                    return doubleValue.ToString(culture);
                }
                else if (values[0] is string)
                {
                    return values[0];
                }
            }
            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Conversion goes one way only.
            throw new NotImplementedException();
        }
    }
}
