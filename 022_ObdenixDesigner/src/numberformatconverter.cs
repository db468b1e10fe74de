/*
 * Binding converter that shows doubles as text and parses typed text back into a double clamped to
 * Min and Max and snapped to TickSize steps counted from Min.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.Designer
{

    public class NumberFormatConverter : IValueConverter
    {
        /// <summary>
        /// Min and Max both default to 0, so unless they are set every parsed value clamps to 0.
        /// </summary>
        public double Min { get; set; }
        public double Max { get; set; }
        public double TickSize { get; set; } = 1;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double vd)
            {
                // A fractional value uses the general format, e.g. 2.5 shows as "2.5", while a
                // whole value drops its decimals, e.g. 5.0 shows as "5".
                if (vd % 1 != 0)
                {
                    return vd.ToString("G", culture);
                }
                return vd.ToString("F0", culture);
            }
            
            return value?.ToString();

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (double.TryParse(value?.ToString(), System.Globalization.NumberStyles.Any, culture, out var parsed))
            {
                if (parsed < Min) parsed = Min;
                else if (parsed > Max) parsed = Max;
                if (TickSize > 0)
                {
                    // Example with Min 0, Max 10 and TickSize 0.5: "3.7" gives 7.4 steps, which
                    // rounds to 7, so the result is 3.5.
                    var tickMultiples = System.Math.Round((parsed - Min) / TickSize);
                    parsed = Min + tickMultiples * TickSize;
                }
                return parsed;
            }

            // Unparsable text leaves the bound source value unchanged.
            return Binding.DoNothing;
        }
    }
}
