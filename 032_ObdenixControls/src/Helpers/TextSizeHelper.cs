using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Obdenix.Controls.Helpers
{
    /// <summary>
    /// Shared text-measurement utility.
    /// </summary>
    public static class TextSizeHelper
    {
        /// <summary>
        /// Measures the pixel size of <paramref name="text"/> using WPF's <see cref="FormattedText"/>.
        /// </summary>
        public static Size Calculate(string text, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, double fontSize)
        {
            // Stretch is always Normal, so condensed or expanded fonts are measured as normal
            // width.
            var typeface = new Typeface(fontFamily, fontStyle, fontWeight, FontStretches.Normal);
            // Measures in the current culture and left-to-right, so right-to-left text may measure
            // differently from how it is shown. A null text measures as empty.
            var formatted = new FormattedText(
                text ?? string.Empty,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                fontSize,
                Brushes.Black);

            // Height is the line height for the font, so empty text still has a nonzero height.
            return new Size(formatted.Width, formatted.Height);
        }
    }
}
