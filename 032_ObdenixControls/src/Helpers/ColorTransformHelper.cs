/*
 * Does colour arithmetic on WPF Color values: dark tests, a perceived brightness score, lightening
 * and darkening by a factor, a grey contrast pick and an opacity change.
 * ChangeColorBrightness(Color, float) picks the direction from GetBrightness, then hands the
 * scaling to ChangeColorBrightness1, which the two-colour overload also calls directly.
 */
using System;
using System.Windows.Media;

namespace Obdenix.Controls.Helpers
{
    public static class ColorTransformHelper
    {
        public static bool IsColorDark(Color color)
        {
            float r = color.R;
            float g = color.G;
            float b = color.B;

            // Luma weights; black gives darkness 1 and white gives 0, and 0.5 or more counts as
            // dark.
            double darkness = 1.0 - ((0.299 * r) + (0.587 * g) + (0.114 * b)) / 255.0;

            return darkness >= 0.5;
        }

        public static int GetBrightness(Color color)
        {
            // Example: 200,200,200 gives sqrt(40000 × 1.0) = 200. The weights sum to 1, so the
            // result stays in 0..255.
            return (int)Math.Sqrt(color.R * color.R * .241 + color.G * color.G * .691 + color.B * color.B * .068);
        }

        public static Color[] ChangeColorBrightness(string colorAsString)
        {
            return ChangeColorBrightness((Color)ColorConverter.ConvertFromString(colorAsString));
        }

        /// <summary>
        /// Get both of the darker and lighter color out of a given color
        /// </summary>
        /// <param name="color">Source color</param>
        /// <returns>Color array with the dark and the light color</returns>
        public static Color[] ChangeColorBrightness(Color color)
        {
            // Index 0 halves each channel and index 1 moves each channel halfway to 255; alpha is
            // kept.
            return new[]
            {
                ChangeColorBrightness1(color, -0.5f),
                ChangeColorBrightness1(color, 0.5f),
            };
        }

        public static Color ChangeColorBrightness(Color color, float correctionFactor)
        {
            // A fully transparent colour is not shaded. Its alpha becomes factor × 200 for factors
            // in 0..1 (0.5 gives 100), and 20 otherwise.
            if (color.A == 0)
            {
                var transparencyValue = (byte)20;
                if (correctionFactor >= 0 && correctionFactor <= 1)
                {
                    transparencyValue = Convert.ToByte(correctionFactor * 100 * 2);
                }

                return Color.FromArgb(transparencyValue, color.R, color.G, color.B);
            }
            else if (color == Colors.Black)
            {
                color = (Color)ColorConverter.ConvertFromString("#FF080808");
            }

            // Below 130 the colour is always lightened, otherwise always darkened; only the
            // factor's magnitude is honoured.
            if (GetBrightness(color) < 130)
            {
                if (correctionFactor < 0)
                {
                    correctionFactor *= -1;
                }
            }
            else 
            {
                if (correctionFactor > 0)
                {
                    correctionFactor *= -1;
                }
            }

            return ChangeColorBrightness1(color, correctionFactor);
        }

        public static Color ChangeColorBrightness1(Color color, float correctionFactor)
        {
            float red = color.R;
            float green = color.G;
            float blue = color.B;

            if (correctionFactor < 0)
            {
                // A negative factor scales toward black, so −0.5 turns 100 into 50. A positive
                // factor moves toward 255, so 0.5 turns 100 into 177.5, which the byte cast
                // truncates to 177.
                correctionFactor = 1 + correctionFactor;
                red *= correctionFactor;
                green *= correctionFactor;
                blue *= correctionFactor;
            }
            else
            {
                red = (255 - red) * correctionFactor + red;
                green = (255 - green) * correctionFactor + green;
                blue = (255 - blue) * correctionFactor + blue;
            }

            return Color.FromArgb(color.A, (byte)red, (byte)green, (byte)blue);
        }

        public static Color ChangeColorBrightness2(Color color)
        {
            float red = color.R;
            float green = color.G;
            float blue = color.B;

            var brightnessValue = red * 0.2126 + green * 0.7152 + blue * 0.0722;

            // Dark inputs get LightGray and light inputs get DarkGray, unless the input already
            // equals the chosen grey.
            if (brightnessValue <= 127)
            {
                if (color == Colors.LightGray)
                {
                    return Colors.DarkGray;
                }

                return Colors.LightGray;
            }

            if (color == Colors.DarkGray)
            {
                return Colors.LightGray;
            }

            return Colors.DarkGray;
        }

        public static Color ChangeColorOpacity(Color color, double opacity)
            => Color.FromArgb((byte)Math.Round(255.0 * opacity, 0), color.R, color.G, color.B);
    }
}
