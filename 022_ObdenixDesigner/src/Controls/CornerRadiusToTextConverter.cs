/*
 * Converts between WPF CornerRadius values and text for bindings. Convert turns a CornerRadius
 * into text through DesignerBinding.ShortenValue. ConvertBack parses text with
 * TryParseCornerRadiusString and falls back to a zero radius.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    public class CornerRadiusToTextConverter : IValueConverter
    {
        public static CornerRadiusToTextConverter Instance = new CornerRadiusToTextConverter();

        /// <summary>
        /// Any value that is not a CornerRadius, including null, yields an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is CornerRadius radius)
            {
                return DesignerBinding.ShortenValue(radius.ToString());
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string str && TryParseCornerRadiusString(str, out CornerRadius radius))
            {
                return radius;
            }
            // default(CornerRadius) has all four corners at zero.
            return default(CornerRadius);
        }

        /// <summary>
        /// Accepts one uniform value or four comma-separated values, none negative. For example,
        /// "4" gives 4 on every corner, "1,2,3,4" gives top-left 1, top-right 2, bottom-right 3 and
        /// bottom-left 4, and "1,2" or "1,-2,3,4" give false.
        /// </summary>
        public static bool TryParseCornerRadiusString(string cornerRadiusString, out CornerRadius cornerRadius)
        {
            try
            {
                // A null string throws here, and the catch below turns that into false.
                var param = cornerRadiusString.Split(",");
                foreach (var v in param)
                {
                    // An empty part, as in "1,,2,3", fails parsing and returns false.
                    if (!double.TryParse(v, out var d))
                    {
                        cornerRadius = default;
                        return false;
                    }
                    else if (d < 0)
                    {
                        cornerRadius = default;
                        return false;
                    }
                }

                switch (param.Length)
                {
                    case 1:
                        cornerRadius = new CornerRadius(double.Parse(param[0]));
                        break;
                    case 4:
                        cornerRadius = new CornerRadius(
                            double.Parse(param[0]),
                            double.Parse(param[1]),
                            double.Parse(param[2]),
                            double.Parse(param[3])
                        );
                        break;
                    default:
                        // Any other count is caught below, so the method returns false instead of
                        // throwing.
                        throw new FormatException();
                }
                return true;
            }
            catch (Exception)
            {
                cornerRadius = default;
                return false;
            }
        }
    }
}
