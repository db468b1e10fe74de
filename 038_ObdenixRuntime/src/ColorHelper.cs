/*
 * Converts between strings and WPF colors and brushes. A solid color is written as "#" hex or as a
 * color name. A gradient is a pipe-separated string: start point "x,y", end point "x,y", then
 * "offset,color" stops, and an optional "o:opacity" entry. LinearGradientBrushToString writes that
 * format and StringToLinearGradientBrush reads it back, parsing each stop color through
 * ConvertFromString and applying opacity by scaling stop alpha. Numbers are formatted and parsed
 * with the invariant culture on both sides.
 */
using System;
using System.Reflection;
using System.Windows.Media;
using Obdenix.Common.Logging;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;
using System.Windows;
using System.Globalization;
using System.Text;

namespace Obdenix.Runtime
{
    internal static class ColorHelper
    {
        public static Color ConvertFromString(string value)
        {
            return ConvertFromString(value, Colors.White);
        }

        /// <summary>
        /// Errors inside the try, such as bad hex or a string too short for Substring, are logged
        /// and end in defaultColor rather than propagating. A hex value that is not 8 digits is
        /// read from its first six digits with full alpha, so "#FF0000" gives opaque red.
        /// </summary>
        public static Color ConvertFromString(string value, Color defaultColor)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return defaultColor;
            }

            try
            {
                if (value.StartsWith("#"))
                {
                    var provideValue = (value ?? String.Empty).ToLowerInvariant().Replace("#", String.Empty);

                    if (provideValue.Length == 8)
                    {
                        // The 8-digit form puts alpha first: "#80FF0000" gives alpha 128, red 255,
                        // green 0 and blue 0.
                        var alpha = Convert.ToUInt32(provideValue.Substring(0, 2), 16);
                        var red = (byte)Convert.ToUInt32(provideValue.Substring(2, 2), 16);
                        var green = (byte)Convert.ToUInt32(provideValue.Substring(4, 2), 16);
                        var blue = (byte)Convert.ToUInt32(provideValue.Substring(6, 2), 16);

                        return Color.FromArgb((byte)alpha, red, green, blue);
                    }
                    else
                    {
                        var red = (byte)Convert.ToUInt32(provideValue.Substring(0, 2), 16);
                        var green = (byte)Convert.ToUInt32(provideValue.Substring(2, 2), 16);
                        var blue = (byte)Convert.ToUInt32(provideValue.Substring(4, 2), 16);

                        return Color.FromArgb(255, red, green, blue);
                    }
                }
                else
                {
                    // A name is matched case-insensitively against the static properties of
                    // Colors, so "red" finds Colors.Red. An unmatched name falls through to
                    // defaultColor.
                    foreach (var colorInfo in typeof(Colors).GetRuntimeProperties())
                    {
                        if (colorInfo.Name.Equals(value, StringComparison.OrdinalIgnoreCase))
                        {
                            return (Color)colorInfo.GetValue(null);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Unable to convert color string.");
            }

            return defaultColor;
        }

        public static bool IsGradientString(string color)
        {
            // Any pipe marks a gradient, because the gradient format always separates its start
            // and end points with one.
            return color.Contains("|");
        }

        public static Brush GetSolidColorOrGradientFromAString(string color)
        {
            // Empty input gives a null brush rather than a default white brush.
            if (color.IsNullOrEmpty())
            {
                return null;
            }
            else if (color.Contains("|"))
            {
                return StringToLinearGradientBrush(color);
            }
            else
            {
                return new SolidColorBrush(ConvertFromString(color));
            }
        }


        /// <summary>
        /// A brush from (0,0) to (1,1) with white and black stops at 0 and 1 becomes
        /// "0,0|1,1|0,#FFFFFFFF|1,#FF000000|o:1".
        /// </summary>
        public static string LinearGradientBrushToString(LinearGradientBrush brush, double opacity = 1.0)
        {
            var sb = new StringBuilder();
            sb.Append(brush.StartPoint.X.ToString(CultureInfo.InvariantCulture) + "," + brush.StartPoint.Y.ToString(CultureInfo.InvariantCulture));
            sb.Append("|" + brush.EndPoint.X.ToString(CultureInfo.InvariantCulture) + "," + brush.EndPoint.Y.ToString(CultureInfo.InvariantCulture));
            foreach (var gs in brush.GradientStops)
            {
                sb.Append("|" + gs.Offset.ToString(CultureInfo.InvariantCulture) + "," + gs.Color.ToString());
            }
            sb.Append("|o:" + opacity.ToString(CultureInfo.InvariantCulture));

            return sb.ToString();
        }

        public static double ExtractOpacityFromString(string str)
        {
            if (str.IsNullOrEmpty())
            {
                return 1.0;
            }

            var splits = str.Split('|');


            // Scanning runs from the end, so the last "o:" entry that parses wins. Unparsable
            // entries are skipped, and 1.0 is the fallback.
            for (int k = splits.Length - 1; k >= 0; k--)
            {
                if (splits[k].StartsWith("o:") && double.TryParse(splits[k].Substring(2), NumberStyles.Float, CultureInfo.InvariantCulture, out var opacity))
                {
                    return opacity;
                }
            }

            return 1.0;
        }

        public static Brush StringToLinearGradientBrush(string str)
        {
            var brush = new LinearGradientBrush();
            if (str.IsNullOrEmpty())
            {
                return brush;
            }

            // A "#" string becomes a solid brush through WPF's ColorConverter, which throws on bad
            // input instead of falling back to a default.
            if (str.StartsWith("#"))
            {
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(str));
            }

            // The string needs at least start and end parts, because index 1 is read without a
            // check.
            var splits = str.Split('|');
            var startCoord = splits[0].Split(',');
            var endCoord = splits[1].Split(',');
            var colors = splits.Skip(2).ToArray();

            brush.StartPoint = new Point() { X = Double.Parse(startCoord[0], CultureInfo.InvariantCulture), Y = Double.Parse(startCoord[1], CultureInfo.InvariantCulture) };
            brush.EndPoint = new Point() { X = Double.Parse(endCoord[0], CultureInfo.InvariantCulture), Y = Double.Parse(endCoord[1], CultureInfo.InvariantCulture) };

            brush.GradientStops = new GradientStopCollection();
            foreach (var color in colors)
            {
                // The opacity entry is skipped here and applied only after all stops exist.
                if (!color.StartsWith("o:"))
                {
                    var colorParts = color.Split(',');
                    var offset = colorParts[0];
                    var c = colorParts[1];
                    brush.GradientStops.Add(new GradientStop() { Offset = double.Parse(offset, CultureInfo.InvariantCulture), Color = ColorHelper.ConvertFromString(c) });
                }
            }

            var opacity = ExtractOpacityFromString(str);
            // Only opacity below 1 changes alpha. At 0.5, a stop with alpha 255 becomes
            // Math.Round(127.5), which is 128.
            if (opacity < 1.0)
            {
                foreach (var gs in brush.GradientStops)
                {
                    var c = gs.Color;
                    gs.Color = Color.FromArgb((byte)Math.Round(c.A * opacity), c.R, c.G, c.B);
                }
            }

            return brush;
        }

    }
}
