using System;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Shows a fraction (an opacity such as 0.5) as a whole percent (50) in a percent spinner and
/// writes the percent back as the fraction. A value that is no number shows as empty.
/// </summary>
internal class PercentToDoubleConverter : IValueConverter
{
    public static readonly PercentToDoubleConverter Instance = new PercentToDoubleConverter();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        double fraction;
        switch (value)
        {
            case double d:
                fraction = d;
                break;
            case string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed):
                fraction = parsed;
                break;
            case IConvertible c when value is not string:
                fraction = c.ToDouble(CultureInfo.InvariantCulture);
                break;
            default:
                return null;
        }

        return (int?)(int)Math.Round(fraction * 100, MidpointRounding.AwayFromZero);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is int percent ? percent / 100d : null;
    }
}
