using System.Windows.Media;

namespace Obdenix
{
    /// <summary>
    /// The Designer's one WPF-only string extension; the others are the common library's
    /// <see cref="StringExtensions"/>.
    /// </summary>
    internal static class StringBrushExtensions
    {
        /// <summary>
        /// Converts a color name or hex text to a brush; blank text gives null.
        /// </summary>
        public static SolidColorBrush ToSolidColorBrush(this string value)
        {
            if (value.IsNotNullOrWhiteSpace())
            {
                // The ColorConverter throws on text that is not a known color name or hex form, so
                // invalid input gives an exception, not null.
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(value));
            }
            return null;
        }
    }
}
