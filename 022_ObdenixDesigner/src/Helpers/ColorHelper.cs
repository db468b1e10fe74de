/*
 * Converts between colors, brushes and their string forms for the designer. The custom palette is
 * rebuilt from the current theme style on every read. Recent colors are kept as one
 * semicolon-separated string in the application settings, written by SetRecentColors and read back
 * by GetRecentColors. Gradient brushes are written by GradientBrushToString and parsed by
 * StringToGradientBrush. During parsing, an "o:" opacity entry is found by
 * ExtractOpacityFromString and baked into each stop's alpha. GetSolidColorOrGradientFromAString
 * picks the solid or gradient path by looking for a "|".
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Media;
using Obdenix.Designer;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Properties;
using Xceed.Wpf.Toolkit;
using Obdenix.Common.Exceptions;
// ReSharper disable StringLiteralTypo

namespace Obdenix.Designer.Helpers
{
    internal class ColorHelper
    {
        private static ObservableCollection<ColorItem> _customAvaliableColors;
        // default color is used for "no color"
        public static Color DefaultColor = Color.FromArgb(0, 255, 255, 255);

        /// <summary>
        /// Each get overwrites the backing field with a new collection built from whatever
        /// GetCurrentThemeStyle returns at that moment, so a theme change shows up on the next
        /// read. The twelve entries run in order: three backgrounds, foreground, primary, three
        /// highlights, three signals and transparent. A theme value that ColorConverter cannot
        /// parse makes the getter throw.
        /// </summary>
        public static ObservableCollection<ColorItem> CustomAvaliableColors
        {
            get
            {
                _customAvaliableColors =
                [
                    new ColorItem((Color)ColorConverter.ConvertFromString(UI.DesignerTemplates.PackageThemeService.GetCurrentThemeStyle().Background1), String.Empty),
                    new ColorItem((Color)ColorConverter.ConvertFromString(UI.DesignerTemplates.PackageThemeService.GetCurrentThemeStyle().Background2), String.Empty),
                    new ColorItem((Color)ColorConverter.ConvertFromString(UI.DesignerTemplates.PackageThemeService.GetCurrentThemeStyle().Background3), String.Empty),
                    new ColorItem((Color)ColorConverter.ConvertFromString(UI.DesignerTemplates.PackageThemeService.GetCurrentThemeStyle().Foreground), String.Empty),
                    new ColorItem((Color)ColorConverter.ConvertFromString(UI.DesignerTemplates.PackageThemeService.GetCurrentThemeStyle().Primary), String.Empty),
                    new ColorItem((Color)ColorConverter.ConvertFromString(UI.DesignerTemplates.PackageThemeService.GetCurrentThemeStyle().Highlight1), String.Empty),
                    new ColorItem((Color)ColorConverter.ConvertFromString(UI.DesignerTemplates.PackageThemeService.GetCurrentThemeStyle().Highlight2), String.Empty),
                    new ColorItem((Color)ColorConverter.ConvertFromString(UI.DesignerTemplates.PackageThemeService.GetCurrentThemeStyle().Highlight3), String.Empty),
                    new ColorItem((Color)ColorConverter.ConvertFromString(UI.DesignerTemplates.PackageThemeService.GetCurrentThemeStyle().Signal1), String.Empty),
                    new ColorItem((Color)ColorConverter.ConvertFromString(UI.DesignerTemplates.PackageThemeService.GetCurrentThemeStyle().Signal2), String.Empty),
                    new ColorItem((Color)ColorConverter.ConvertFromString(UI.DesignerTemplates.PackageThemeService.GetCurrentThemeStyle().Signal3), String.Empty),
                    new ColorItem((Color)ColorConverter.ConvertFromString(UI.DesignerTemplates.PackageThemeService.GetCurrentThemeStyle().Transparent), String.Empty),
                ];
                return _customAvaliableColors;
            }
        }

        public static ObservableCollection<ColorItem> GetRecentColors()
        {
            var colors = new ObservableCollection<ColorItem>();
            // Each ';'-separated piece must be a color string ColorConverter accepts, such as the
            // hex form written by SetRecentColors; a piece it cannot parse makes the whole read
            // throw.
            foreach (var color in Settings.Default.RecentColors.Split(';').ToList()
                         .ConvertAll(c => StringToColors(c)))
                colors.Add(color);
            return colors;
        }

        public static void SetRecentColors(ObservableCollection<ColorItem> recentColors)
        {
            var builder = new StringBuilder();
            foreach (var color in recentColors)
            {
                // Color.ToString gives the "#AARRGGBB" hex form, which StringToColors parses back.
                builder.Append(color.Color.ToString());
                builder.Append(";");
            }

            // Trimming the last separator keeps GetRecentColors from splitting off a trailing
            // empty piece; two colors give "#FFFF0000;#FF0000FF".
            Settings.Default.RecentColors = builder.ToString().TrimEnd(';');
        }

        private static ColorItem StringToColors(string colorHex)
        {
            var color = new ColorItem((Color)ColorConverter.ConvertFromString(colorHex), String.Empty);
            return color;
        }

        public static bool IsGradientString(string color)
        {
            // A string counts as a gradient only if it has a "|" and does not start with "#". So
            // "#FF000000" gives false and "0,0|1,1|0,#FFFF0000" gives true.
            return !color.StartsWith("#") && color.Contains("|");
        }

        /// <summary>
        /// Null or empty gives null, and any "|" routes to the gradient parser. Anything else must
        /// parse as a color, because here a bad value throws, unlike ConvertToBrush, which returns
        /// null.
        /// </summary>
        public static Brush? GetSolidColorOrGradientFromAString(string color)
        {
            if (String.IsNullOrEmpty(color))
            {
                return null;
            }

            if (color.Contains("|"))
            {
                return ColorHelper.StringToGradientBrush(color);
            }

            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
        }

        /// <summary>
        /// The format is "startX,startY|endX,endY|offset,color|...|o:opacity". For example,
        /// "0,0|1,1|0,#FFFF0000|1,#FF0000FF|o:0.5". The points, offsets and opacity are written
        /// invariantly, matching the Double.Parse calls in StringToGradientBrush.
        /// </summary>
        public static string GradientBrushToString(LinearGradientBrush brush, double opacity = 1)
        {
            // Stops are appended in collection order and the opacity entry always comes last. Stop
            // colors use Color.ToString, so they come out in the "#AARRGGBB" form that the parser
            // reads.
            var  builder = new StringBuilder();
            builder.Append(brush.StartPoint.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + ',' + brush.StartPoint.Y.ToString(System.Globalization.CultureInfo.InvariantCulture));
            builder.Append('|' + brush.EndPoint.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + ',' + brush.EndPoint.Y.ToString(System.Globalization.CultureInfo.InvariantCulture));
            foreach (var stop in brush.GradientStops)
            {
                builder.Append('|' + stop.Offset.ToString(System.Globalization.CultureInfo.InvariantCulture) + ',' + stop.Color.ToString());
            }
            builder.Append("|o:" + opacity.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return builder.ToString();
        }

        /// <summary>
        /// The parts are scanned from the end, and the first "o:" part whose number parses is
        /// returned. For "0,0|1,1|0,#FFFF0000|o:0.5" the result is 0.5. An "o:abc" part is passed
        /// over and the scan goes on toward the start. If no entry parses, the result is 1, meaning
        /// fully opaque.
        /// </summary>
        public static double ExtractOpacityFromString(string str)
        {
            if (String.IsNullOrEmpty(str))
            {
                return 1;
            }

            // if there is an opacity save in the string, then it would be the last element of the string
            var parts = str.Split('|');
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (parts[i].StartsWith("o:"))
                {
                    double result;
                    if (Double.TryParse(parts[i].Substring(2), System.Globalization.NumberStyles.Float,
                            System.Globalization.CultureInfo.InvariantCulture, out result))
                    {
                        return result;
                    }
                }

            }

            return 1;
        }

        /// <summary>
        /// Used as the fallback for plain color text such as named colors; any failure in the
        /// conversion becomes null instead of an exception.
        /// </summary>
        public static Brush? ConvertToBrush(string colorName)
        {
            try
            {
                var color = (Color)ColorConverter.ConvertFromString(colorName);
                return new SolidColorBrush(color);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The checks run in a fixed order. Empty input gives an empty LinearGradientBrush, not
        /// null. A leading "#" gives a SolidColorBrush. Text without "|" goes to ConvertToBrush and
        /// may give null. Otherwise part 0 is the start point, part 1 the end point, and the rest
        /// are stops. A point or stop without a comma, or with a number that is not
        /// invariant-formatted, throws.
        /// </summary>
        public static Brush? StringToGradientBrush(string str, bool applyOpacity= true)
        {
            var brush = new LinearGradientBrush();
            if (String.IsNullOrEmpty(str))
            {
                return brush;
            }

            if (str.StartsWith("#"))
            {
                var color = (Color)ColorConverter.ConvertFromString(str);
                return new SolidColorBrush(color);
            }

            var gradientStrings = str.Split('|');
            if (gradientStrings.Length <= 1)
            {
                // there is no linear gradient brush in the string -> try again as named color
                return ConvertToBrush(str);
            }

            var startPointString = gradientStrings[0].Split(',');
            var endPointString = gradientStrings[1].Split(',');
            var stopStrings = gradientStrings.Skip(2).ToArray();

            // set start and end point
            brush.StartPoint = new System.Windows.Point
            {
                X = Double.Parse(startPointString[0], System.Globalization.CultureInfo.InvariantCulture),
                Y = Double.Parse(startPointString[1], System.Globalization.CultureInfo.InvariantCulture)
            };
            brush.EndPoint = new System.Windows.Point
            {
                X = Double.Parse(endPointString[0], System.Globalization.CultureInfo.InvariantCulture),
                Y = Double.Parse(endPointString[1], System.Globalization.CultureInfo.InvariantCulture)
            };

            // parse gradient stops
            brush.GradientStops = new GradientStopCollection();
            foreach (var stopString in stopStrings)
            {
                // The opacity entry sits among the stop parts, so it is skipped here and read
                // separately by ExtractOpacityFromString.
                if (!stopString.StartsWith("o:"))
                {
                    var stopProperties = stopString.Split(',');
                    var stopOffsetString = stopProperties[0];
                    var stopColorString = stopProperties[1];
                    brush.GradientStops.Add(new GradientStop
                    {
                        Offset = Double.Parse(stopOffsetString, System.Globalization.CultureInfo.InvariantCulture),
                        Color = (Color)ColorConverter.ConvertFromString(stopColorString)
                    });
                }
            }

            // With applyOpacity false, stop alphas stay as written, leaving opacity to the caller.
            if (applyOpacity)
            {
                double opacity = ExtractOpacityFromString(str);
                // bake opacity because XamlWriter fails on ImageObjectBackground.Opacity
                if (opacity < 1)
                {
                    foreach (var stop in brush.GradientStops)
                    {
                        var c = stop.Color;
                        // For example, alpha 255 with opacity 0.5 gives 127.5, which Math.Round
                        // rounds to the even value 128. An opacity of 1 or more never reaches this
                        // loop.
                        stop.Color = Color.FromArgb((byte)Math.Round((c.A * opacity)), c.R, c.G, c.B);
                    }
                }
            }

            return brush;
        }

        /// <summary>
        /// Replaces all colors of a gradient brush.
        /// </summary>
        /// <param name="brush">Brush with colors which should be replaced</param>
        /// <param name="colorReplacements">Colors which should be used to replace the colors in the brush</param>
        /// <returns></returns>
        public static LinearGradientBrush GetBrushWithReplacedColors(LinearGradientBrush brush, string[] colorReplacements )
        {
            if (brush == null)
            {
                throw new MessageException("Brush is null");
            }

            if (colorReplacements == null)
            {
                throw new MessageException("colorReplacements are null");
            }

            // Only start point, end point, mapping mode and spread method are copied onto a new
            // brush. The input brush is never modified.
            LinearGradientBrush result = new LinearGradientBrush()
            {
                StartPoint = brush.StartPoint,
                EndPoint = brush.EndPoint,
                MappingMode = brush.MappingMode,
                SpreadMethod = brush.SpreadMethod
            };

            for (int i = 0; i < brush.GradientStops.Count; i++)
            {
                var gradientStop = brush.GradientStops[i];
                var colorResult = gradientStop.Color;
                
                // Replacements are matched to stops by index. Stops past the end of the array keep
                // their own color, and extra replacements are ignored. For example, with three
                // stops and ["#FF00FF00"], only the first stop turns green.
                if (i < colorReplacements.Length)
                {
                    try
                    {
                        colorResult = (Color)ColorConverter.ConvertFromString(colorReplacements[i]);
                    }
                    catch (FormatException)
                    {
                        // Only FormatException is turned into a MessageException; its message is
                        // built by ResourcesHelper.GetValue from a text naming the index and the
                        // rejected value.
                        throw new MessageException(
                            ResourcesHelper.GetValue($"Invalid color value at index {i}", colorReplacements[i]));
                    }
                }

                // Each new stop keeps the original offset, so the gradient's layout is unchanged
                // and only its colors differ.
                result.GradientStops.Add(new GradientStop(colorResult, gradientStop.Offset));
            }
            return result;
        }
    }
}
