using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Provides some text helper methods.
    /// </summary>
    public static class TextHelper
    {
        /// <summary>
        /// Calculates the size of the text of the TextBlock.
        /// </summary>
        /// <param name="textBlock">
        /// The TextBlock to measure.
        /// </param>
        /// <returns>
        /// The size of the text that would be used to render.
        /// </returns>
        public static Size CalculateTextSize(TextBlock textBlock)
        {
            // A null TextBlock yields Size.Empty rather than a zero size.
            if (textBlock == null)
            {
                return Size.Empty;
            }

            return TextHelper.CalculateTextSize(textBlock.Text, textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontSize);
        }

        /// <summary>
        /// Calculates the size of the specified text using the specified properties.
        /// </summary>
        /// <param name="text">
        /// The text to measure.
        /// </param>
        /// <param name="fontFamily">
        /// The font to measure.
        /// </param>
        /// <param name="fontStyle">
        /// The font style to measure.
        /// </param>
        /// <param name="fontWeight">
        /// The font weight to measure.
        /// </param>
        /// <param name="fontSize">
        /// The font size to measure.
        /// </param>
        /// <returns>
        /// The size of the text that would be used to render.
        /// </returns>
        public static Size CalculateTextSize(string text, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, double fontSize)
        {
            // Always measures with normal stretch, left-to-right and the current culture, whatever
            // the TextBlock sets.
            var typeface = new Typeface(fontFamily, fontStyle, fontWeight, FontStretches.Normal);
            var ft = new FormattedText(text ?? string.Empty, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, Brushes.Black);

            return new Size(ft.Width, ft.Height);
        }
    }
}
