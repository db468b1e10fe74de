/*
 * Maps a bool to a brush from the main window's resources: true gives the highlight brush, false
 * the lighter primary brush, and ConvertBack is not supported.
 */
using Obdenix.Designer.Helpers;
using System;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    [ValueConversion(typeof(bool), typeof(Brush))]
    public class BoolToScriptDefinedBrushConverter : IValueConverter
    {
        public static BoolToScriptDefinedBrushConverter Instance = new BoolToScriptDefinedBrushConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Brush brush = null;
            try
            {
                // A null or non-bool value fails the unboxing cast, and FindResource throws for a
                // missing key; both end in the catch.
                brush = (bool)value
                    ? (Brush)MainWindow.Current.FindResource("Designer.Brush.Highlight")
                    : (Brush)MainWindow.Current.FindResource("Designer.Brush.Primary.Light2");
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
            // Falls back to light gray so the binding always receives a brush, even after a failed
            // lookup.
            return brush ?? new SolidColorBrush(Colors.LightGray);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
