/*
 * Picks the background colour for a debugger explorer row from a multi-binding. values[0] is the
 * row brush and values[1] the row's StackPanel. An optional values[2] Border wins when its
 * background is a solid, non-transparent colour. Transparent is returned when values[1] is not a
 * StackPanel, when the panel shows nothing except a StackPanel named ShadowsPanel, or when
 * values[0] is not a SolidColorBrush, even if the Border has a colour.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Obdenix.Controls.DataDebugger.Converters
{
    [ValueConversion(typeof(bool), typeof(Color))]
    public class DataDebuggerExplorerBrushToColorConverter : IMultiValueConverter
    {
        public static DataDebuggerExplorerBrushToColorConverter Instance = new DataDebuggerExplorerBrushToColorConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A parameter of "1" keeps the chosen RGB but forces alpha to 0, so 255,10,20,30
            // becomes 0,10,20,30.
            var isCustomColorStatic = parameter?.ToString() == "1";
            if (values[1] is not StackPanel panel)
            {
                return Colors.Transparent;
            }

            // Children are cast to FrameworkElement to read Name; only visible children other than
            // ShadowsPanel count.
            if (!panel.Children
                .Cast<FrameworkElement>()
                .Where(child => child is not StackPanel || child.Name != "ShadowsPanel")
                .Any(child => child.Visibility == Visibility.Visible))
            {
                return Colors.Transparent;
            }

            if (values[0] is not SolidColorBrush brush)
            {
                return Colors.Transparent;
            }
            Color color;
            if (values.Length > 2 && values[2] is Border border && border.Background is SolidColorBrush solidColorBrush && solidColorBrush.Color != Colors.Transparent)
            {
                color = solidColorBrush.Color;
            }
            else if (brush.Color == Colors.Transparent)
            {
                // A transparent row brush falls back to the Debugger.Brush.Background resource, or
                // to opaque RGB 38,38,38 when that lookup finds no SolidColorBrush.
                color = (panel.TryFindResource("Debugger.Brush.Background") as SolidColorBrush)?.Color ?? Color.FromArgb(255, 38, 38, 38);
            }
            else
            {
                color = brush.Color;
            }

            return isCustomColorStatic
                ? Color.FromArgb(0, color.R, color.G, color.B)
                : color;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
