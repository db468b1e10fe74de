using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Block colours: a hue becomes the block colour with the standard saturation and value, and
    /// the secondary and tertiary colours are the block colour blended towards white.
    /// </summary>
    internal static class ColorHelper
    {
        /// <summary>
        /// Any value maps onto a hue of 0 to 359 degrees.
        /// </summary>
        public static double ConvertValueToHue(double value)
        {
            return ((value % 360) + 360) % 360;
        }

        public static Color ConvertHsvToColor(double hue)
        {
            return ConvertHsvToColor(hue, Constants.ColourHsvSaturation, Constants.ColourHsvValue);
        }

        public static Color ConvertHsvToColor(double hue, double saturation, double value)
        {
            hue = ConvertValueToHue(hue);
            var chroma = value * saturation;
            var x = chroma * (1 - Math.Abs((hue / 60) % 2 - 1));
            var m = value - chroma;

            (double r, double g, double b) = (int)(hue / 60) switch
            {
                0 => (chroma, x, 0d),
                1 => (x, chroma, 0d),
                2 => (0d, chroma, x),
                3 => (0d, x, chroma),
                4 => (x, 0d, chroma),
                _ => (chroma, 0d, x)
            };

            return Color.FromRgb(ToByte(r + m), ToByte(g + m), ToByte(b + m));
        }

        /// <summary>
        /// 60 % white, 40 % colour.
        /// </summary>
        public static Color CreateSecondaryColour(Color colour)
        {
            return BlendWithWhite(colour, 0.6);
        }

        /// <summary>
        /// 30 % white, 70 % colour.
        /// </summary>
        public static Color CreateTertiaryColour(Color colour)
        {
            return BlendWithWhite(colour, 0.3);
        }

        public static Brush CreateSecondaryBrush(Brush brush)
        {
            return brush is SolidColorBrush solid ? new SolidColorBrush(CreateSecondaryColour(solid.Color)) : brush;
        }

        /// <summary>
        /// The named WPF colours, name to "#rrggbb", for the colour field.
        /// </summary>
        public static Dictionary<string, string> GetColorList2()
        {
            return typeof(Colors).GetProperties()
                .Select(p => (p.Name, Colour: (Color)p.GetValue(null)))
                .Where(c => c.Colour.A == 255)
                .ToDictionary(c => c.Name, c => $"#{c.Colour.R:x2}{c.Colour.G:x2}{c.Colour.B:x2}");
        }

        private static Color BlendWithWhite(Color colour, double white)
        {
            return Color.FromArgb(colour.A,
                ToByte((255 * white + colour.R * (1 - white)) / 255),
                ToByte((255 * white + colour.G * (1 - white)) / 255),
                ToByte((255 * white + colour.B * (1 - white)) / 255));
        }

        private static byte ToByte(double fraction)
        {
            return (byte)Math.Round(Math.Min(Math.Max(fraction, 0), 1) * 255);
        }
    }
}
