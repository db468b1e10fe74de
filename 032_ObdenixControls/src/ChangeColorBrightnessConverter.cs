using Obdenix.Controls.Helpers;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Obdenix.Controls
{
    /// <summary>
    /// Returns a frozen solid brush whose colour is the input's brightness shifted by the
    /// parameter, a fraction such as "-0.2".
    /// </summary>
    [ValueConversion(typeof(Brush), typeof(Brush))]
    public class ChangeColorBrightnessConverter : IValueConverter
    {
        public static ChangeColorBrightnessConverter Instance = new ChangeColorBrightnessConverter();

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

            float percentage;
            // A missing or unparsable parameter darkens by 20%. Invariant culture means "0.3" is
            // read the same in every locale.
            if (parameter == null || !Single.TryParse(parameter as string, NumberStyles.Any, CultureInfo.InvariantCulture, out percentage))
                percentage = -0.2F;

            newBrush = new SolidColorBrush(ColorTransformHelper.ChangeColorBrightness(color, percentage));
            // Freezing makes the brush immutable so it can be shared across threads and not
            // tracked for changes.
            newBrush.Freeze();
            return newBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
