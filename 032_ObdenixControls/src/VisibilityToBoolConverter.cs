/*
 * Converts Visibility to bool and back for bindings, with one converter mapping directly and one
 * inverted. Each exposes a shared Instance for use from XAML.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Obdenix.Controls;

[ValueConversion(typeof(Visibility), typeof(bool))]
public class VisibilityToBoolConverter : IValueConverter
{
    public static VisibilityToBoolConverter Instance = new VisibilityToBoolConverter();

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is Visibility)
        {
            var visibility = (Visibility) value;
            return visibility == Visibility.Visible;
        }
        // Hidden and any non-Visibility value, null included, give false.
        return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is bool && (bool) value)
        {
            return Visibility.Visible;
        }
        // False, null or any non-bool input gives Collapsed.
        return Visibility.Collapsed;
    }
}

[ValueConversion(typeof(Visibility), typeof(bool))]
public class VisibilityToNegateBoolConverter : IValueConverter
{
    public static VisibilityToNegateBoolConverter Instance = new VisibilityToNegateBoolConverter();

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is Visibility)
        {
            var visibility = (Visibility) value;
            // Only Collapsed gives true; Visible and Hidden both give false.
            return visibility == Visibility.Collapsed;
        }
        return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is bool && (bool) value)
        {
            return Visibility.Collapsed;
        }
        // False, null or any non-bool input gives Visible.
        return Visibility.Visible;
    }
}
