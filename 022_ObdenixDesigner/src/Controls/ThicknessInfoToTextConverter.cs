using Obdenix.Designer.DataModels;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Converts between a ThicknessInfo and its text for bindings, with one shared Instance for use
/// from markup.
/// </summary>
public class ThicknessInfoToTextConverter : IValueConverter
{
    public static ThicknessInfoToTextConverter Instance = new ThicknessInfoToTextConverter();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is ThicknessInfo thickness)
        {
            // The ThicknessInfo's own string form is passed through DesignerBinding.ShortenValue;
            // any other value, including null, becomes an empty string.
            return DesignerBinding.ShortenValue(thickness.ToString());
        }

        return string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is string s && TryParseThicknessInfoString(s, out var thickness))
        {
            return thickness;
        }

        // Non-string input and any text that fails to parse give ThicknessInfo.NaN rather than an
        // exception.
        return ThicknessInfo.NaN;
    }

    /// <summary>
    /// Accepts one, two or four comma-separated numbers. For example, "4,8" splits into two parts
    /// and becomes ThicknessInfo(4, 8), while three parts or more than four throw FormatException
    /// and are reported as false.
    /// </summary>
    private static bool TryParseThicknessInfoString(string thicknessString, out ThicknessInfo thickness)
    {
        try
        {
            var thicknessValues = thicknessString.Split(',');

            switch (thicknessValues.Length)
            {
                case 1:
                    // double.Parse without a provider uses the current culture, and any parse
                    // failure lands in the catch below.
                    thickness = new ThicknessInfo(double.Parse(thicknessValues[0]));
                    break;

                case 2:
                    thickness = new ThicknessInfo(double.Parse(thicknessValues[0]), double.Parse(thicknessValues[1]));
                    break;

                case 4:
                    thickness = new ThicknessInfo(double.Parse(thicknessValues[0]), double.Parse(thicknessValues[1]), double.Parse(thicknessValues[2]), double.Parse(thicknessValues[3]));
                    break;

                default:
                    throw new FormatException();
            }

            return true;
        }
        catch (Exception)
        {
            thickness = ThicknessInfo.NaN;

            return false;
        }
    }
}
