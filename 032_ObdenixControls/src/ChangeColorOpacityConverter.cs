using Obdenix.Controls.Helpers;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Obdenix.Controls
{
    /// <summary>
    /// Returns a frozen solid brush based on the input colour with its opacity set by the
    /// parameter.
    /// </summary>
    [ValueConversion(typeof(Brush), typeof(Brush))]
    public class ChangeColorOpacityConverter : IValueConverter
    {
        public static ChangeColorOpacityConverter Instance = new ChangeColorOpacityConverter();

        /// <summary>
        /// Converts the value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Brush newBrush;

            var color = Colors.Transparent;

            if (value is SolidColorBrush scBrush)
                color = scBrush.Color;
            else if (value is LinearGradientBrush liBrush)
                color = liBrush.GradientStops[1].Color;

            // Transparent as input or fallback is swapped for black, so the result is always a
            // visible tint of black rather than nothing.
            if (color == Colors.Transparent)
                color = Colors.Black;

            double percentage;
            // A missing or unparsable parameter gives 0.5; parsing uses invariant culture so
            // "0.25" works in every locale.
            if (parameter == null || !Double.TryParse(parameter as string, NumberStyles.Any,
                                                     CultureInfo.InvariantCulture, out percentage))
                percentage = 0.5;

            newBrush = new SolidColorBrush(ColorTransformHelper.ChangeColorOpacity(color, percentage));
            newBrush.Freeze();
            return newBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
