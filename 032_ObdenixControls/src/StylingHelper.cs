using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Obdenix.Controls;

/// <summary>
/// Only a SolidColorBrush with alpha 0 is swapped; gradient, image and partly transparent brushes
/// pass through unchanged.
/// </summary>
[ValueConversion(typeof(Brush), typeof(Brush))]
public class TransparentToFallbackColorConverter : IValueConverter
{
    /// <summary>
    /// Convert the input value to a brush, handling transparent cases and allowing a fallback color specified as a parameter.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Checks alpha alone, so any colour channel values with A = 0 count as transparent, unlike
        // the exact Colors.Transparent test in TransparentToWhiteColorConverter.
        if (value is SolidColorBrush brush && brush.Color.A == 0)
        {
            // If the value is transparent, try to convert the parameter to a brush
            if (parameter is string colorString && !string.IsNullOrEmpty(colorString))
            {
                // Parameter is parsed on every call and yields a new unfrozen brush each time,
                // e.g. "#FF336699" or "Red".
                try
                {
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorString));
                }
                catch (FormatException)
                {
                    // If conversion from parameter fails, return the original value
                    return value;
                }
            }
        }
        return value; // return the original value if not transparent or if no valid fallback is provided
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    public static readonly TransparentToFallbackColorConverter Instance = new TransparentToFallbackColorConverter();
}

/// <summary>
/// values[0] is the control's own brush and values[1] the inherited one; a missing or non-Brush
/// entry becomes null.
/// </summary>
public class EmptyBackgroundToFallbackConverter : System.Windows.Data.IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Get the primary value from the control.
        var mainVal = (values != null && values.Length > 0) ? values[0] as Brush : null;

        // Get the inherited fallback value.
        var fallbackVal = (values != null && values.Length > 1) ? values[1] as Brush : null;

        // Check for nullity or a transparent color in the main brush.
        if (mainVal is null || (mainVal is SolidColorBrush mainSolidBrush && mainSolidBrush.Color.A == 0))
        {
            // Return the inherited fallback value (or keep the main brush if fallback is null).
            return fallbackVal ?? mainVal;
        }

        // Any non-solid brush is returned as is, even if it is fully transparent.
        return mainVal;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    public static readonly EmptyBackgroundToFallbackConverter Instance = new EmptyBackgroundToFallbackConverter();
}

/// <summary>
/// Turns alpha 0 into alpha 1 so the area still counts for hit testing while staying visually
/// invisible.
/// </summary>
[ValueConversion(typeof(Brush), typeof(Brush))]
public class TransparentToNearlyTransparentConverter : IValueConverter
{
    public static readonly TransparentToNearlyTransparentConverter Instance = new TransparentToNearlyTransparentConverter();

    // A nearly transparent brush that is effectively invisible.
    private static readonly SolidColorBrush NearlyTransparentBrush = new SolidColorBrush(Color.FromArgb(1, 255, 255, 255));
    /// <summary>
    /// Frozen once in the static constructor because the same brush instance is returned to every
    /// binding.
    /// </summary>
    static TransparentToNearlyTransparentConverter()
    {
        // Freeze it to improve performance if it's shared.
        NearlyTransparentBrush.Freeze();
    }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // If the value is a SolidColorBrush and its alpha is 0, return the nearly transparent brush.
        if (value is SolidColorBrush brush && brush.Color.A == 0)
        {
            return NearlyTransparentBrush;
        }
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
/// <summary>
/// Only exact Colors.Transparent (#00FFFFFF) matches; other colours with alpha 0, such as
/// #00000000, are left unchanged.
/// </summary>
[ValueConversion(typeof(Brush), typeof(Brush))]
public class TransparentToWhiteColorConverter : IValueConverter
{
    public static TransparentToWhiteColorConverter Instance = new();
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        object result = value;

        // Check if the brush is a SolidColorBrush
        if (value is not SolidColorBrush brush)
        {
            return result;
        }
        // Check if the brush color is transparent
        if (brush.Color == Colors.Transparent)
        {
            // Set the result to white brush
            result = new SolidColorBrush(Colors.White);
        }

        return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
