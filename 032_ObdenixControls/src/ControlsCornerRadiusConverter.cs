using System;
using System.Windows;
using System.Windows.Data;

namespace Obdenix.Controls
{
    /// <summary>
    /// Keeps the corners on one side of the radius and zeroes the other two, so adjoining parts can
    /// share one rounded outline.
    /// </summary>
    [ValueConversion(typeof(CornerRadius), typeof(CornerRadius))]
    public class ControlsCornerRadiusConverter : IValueConverter
    {
        public static ControlsCornerRadiusConverter Instance = new ControlsCornerRadiusConverter();

        /// <summary>
        /// Converts the value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">Side whose corners are kept (Left, Right, Top, Bottom); any other value keeps all corners</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An unknown parameter, or none, returns the input unchanged, and that includes a
            // value that is not a CornerRadius.
            object target = value;

            CornerRadius cr = new CornerRadius();

            if (value is CornerRadius radius)
                cr = radius;

            if (parameter != null)
            {
                switch (parameter.ToString())
                {
                    case "Left":
                        // For example 4,4,4,4 with "Left" gives 4,0,0,4: top-left and bottom-left
                        // kept.
                        target = new CornerRadius(cr.TopLeft, 0, 0, cr.BottomLeft);
                        break;
                    case "Right":
                        target = new CornerRadius(0, cr.TopRight, cr.BottomRight, 0);
                        break;
                    case "Top":
                        target = new CornerRadius(cr.TopLeft, cr.TopRight, 0, 0);
                        break;
                    case "Bottom":
                        // CornerRadius takes the order TopLeft, TopRight, BottomRight, BottomLeft,
                        // so this keeps the two bottom corners.
                        target = new CornerRadius(0, 0, cr.BottomRight, cr.BottomLeft);
                        break;
                    default:
                        break;
                }
            }

            return target;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
