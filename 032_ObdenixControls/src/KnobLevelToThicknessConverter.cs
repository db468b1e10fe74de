using System;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obdenix.Controls
{
    /// <summary>
    /// Widens the thickest side of the thickness in the parameter by 2 for every level above 1.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Thickness))]
    public class KnobLevelToThicknessConverter : IValueConverter
    {
        public static KnobLevelToThicknessConverter Instance = new KnobLevelToThicknessConverter();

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
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ThicknessConverter converter = new ThicknessConverter();
            // The parameter uses normal Thickness text such as "1,4,1,1"; a missing one gives zero
            // on every side.
            Thickness currentThickness = (Thickness)converter.ConvertFromInvariantString(null, parameter as string ?? "0");

            double bigVal = currentThickness.Top;
            double myLeft = currentThickness.Left;
            double myRight = currentThickness.Right;
            double myBottom = currentThickness.Bottom;

            if (value is int myInt)
                if (myInt > 1)
                {
                    // For example level 3 with "1,4,1,1" adds 4 to Top, giving 1,8,1,1.
                    int bigger = (myInt - 1) * 2;
                    // Only one side that is strictly larger than all three others is widened; a
                    // tie, or levels of 1 or less, leave the thickness as parsed.
                    if (myLeft > bigVal && myLeft > myRight && myLeft > myBottom) currentThickness.Left += bigger;
                    else if (myRight > bigVal && myRight > myLeft && myRight > myBottom) currentThickness.Right += bigger;
                    else if (bigVal > myLeft && bigVal > myRight && bigVal > myBottom) currentThickness.Top += bigger;
                    else if (myBottom > bigVal && myBottom > myLeft && myBottom > myRight) currentThickness.Bottom += bigger;
                }

            return currentThickness;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
