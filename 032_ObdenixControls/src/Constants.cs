/*
 * Holds one shared accent color as a hex string, the Color parsed from it, and a brush built from
 * that color.
 */
using System.Windows.Media;

namespace Obdenix.Controls
{
    internal static class Constants
    {
        public static string SystemAccentColorValue = "#FF0078D7";
		public static Color SystemAccentColor = (Color)ColorConverter.ConvertFromString(SystemAccentColorValue);
        public static SolidColorBrush SystemAccentColorBrush = new SolidColorBrush(SystemAccentColor);
	}
}
