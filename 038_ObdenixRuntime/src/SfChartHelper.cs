/*
 * Builds brushes and gradient stops for Syncfusion charts and gauges from solid colors. Threshold
 * strings are parsed into a map of brushes sorted by value. ConvertGradientColors blends two
 * colors linearly, channel by channel, and drives the stepped gradient of the two-brush overload.
 * The other helpers build gradients by varying the alpha of a SolidColorBrush's color. A null or
 * non-solid brush is returned unchanged, or produces no stops.
 */
namespace Obdenix.Runtime
{
    using Obdenix.Common.Logging;
  using Syncfusion.UI.Xaml.Charts;
  using Syncfusion.UI.Xaml.Gauges;
  using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Numerics;
    using System.Windows;
    using System.Windows.Media;

    internal static class SfChartHelper
    {
        /// <summary>
        /// Parse and convert the threshold string value of syntax "90:#FF0000|120:#00FF00" into a dictionary of value:brush pairs
        /// </summary>
        /// <param name="value">The serialized color brush values to parse and convert</param>
        /// <returns>The thresholds brushes map</returns>
        public static IDictionary<double, Brush> ParseAndConvertThresholdValuesToColorBrushMap(string value)
        {
            // SortedList keeps thresholds in ascending order. A duplicate value makes Add throw,
            // which is caught and logged, so the first entry for a value is the one kept.
            var resultMap = new SortedList<double, Brush>();

            if (!value.IsNullOrEmpty())
            {
                // separate values
                var thresholdValues = value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var thresholdValue in thresholdValues)
                {
                    // Each part must split into exactly a value and a color. For example,
                    // "90:#FF0000" yields 90 and a red brush, while "90" or "90:a:b" is skipped
                    // without logging. Values are parsed with the invariant culture, so '.' is the
                    // decimal separator.
                    var guipair = thresholdValue.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    if (guipair.Length == 2 && double.TryParse(guipair[0] ?? "", NumberStyles.Any, CultureInfo.InvariantCulture, out var x))
                    {
                        try
                        {
                            // ColorConverter accepts color names and hex forms. An unrecognised
                            // color throws, and that pair is logged and dropped.
                            var color = (Color)ColorConverter.ConvertFromString(guipair[1]);
                            SolidColorBrush brush = new(color);
                            resultMap.Add(x, brush);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }
                }
            }

            return resultMap;
        }

        /// <summary>
        /// Mix two colors, where an offset of 0 returns the first and an offset of 1 returns the second color
        /// </summary>
        /// <param name="color1"></param>
        /// <param name="color2"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static Color ConvertGradientColors(Color color1, Color color2, double offset)
        {
            // The offset is clamped to [0,1], and each channel is a weighted sum truncated by the
            // byte cast. For example, R values 0 and 255 at offset 0.5 give 127.5, which is stored
            // as 127.
            offset = Math.Max(0, Math.Min(1, offset));

            return new Color()
            {
                A = (byte)(color2.A * offset + color1.A * (1 - offset)),
                R = (byte)(color2.R * offset + color1.R * (1 - offset)),
                G = (byte)(color2.G * offset + color1.G * (1 - offset)),
                B = (byte)(color2.B * offset + color1.B * (1 - offset))
            };
        }

        /// <summary>
        /// Create a linear gradient from a given <see cref="SolidColorBrush"/> that fades out to transparent
        /// </summary>
        /// <param name="baseBrush"></param>
        /// <param name="landscape"></param>
        /// <returns></returns>
        public static Brush CreateLinearGradientBrushFrom(Brush baseBrush, bool landscape = false)
        {
            if (baseBrush is not null)
            {
                if (baseBrush is SolidColorBrush solidColorBrush)
                {
                    // The gradient runs top to bottom by default and right to left in landscape.
                    // It is opaque at the start, alpha 128 at 80 percent and fully transparent at
                    // the end.
                    var startPoint = landscape ? new Point(1, 0.5) : new Point(0.5, 0);
                    var endPoint = landscape ? new Point(0, 0.5) : new Point(0.5, 1);

                    var mainColor = solidColorBrush.Color;
                    var transparentColor = Color.FromArgb(0, mainColor.R, mainColor.G, mainColor.B);
                    var halfTransparentColor = Color.FromArgb(128, mainColor.R, mainColor.G, mainColor.B);

                    var gradientBrush = new LinearGradientBrush()
                    {
                        StartPoint = startPoint,
                        EndPoint = endPoint
                    };
                    gradientBrush.GradientStops.Add(new GradientStop(mainColor, 0));
                    gradientBrush.GradientStops.Add(new GradientStop(halfTransparentColor, 0.8));
                    gradientBrush.GradientStops.Add(new GradientStop(transparentColor, 1));

                    // A frozen brush is read-only and can be used across threads, so it is
                    // returned frozen whenever freezing is possible.
                    if (gradientBrush.CanFreeze)
                    {
                        gradientBrush.Freeze();
                    }

                    return gradientBrush;
                }
            }

            return baseBrush;
        }

        /// <summary>
        /// Create a linear gradient that blends from the empty brush towards the base brush
        /// </summary>
        /// <param name="baseBrush"></param>
        /// <param name="emtpyBrush"></param>
        /// <param name="landscape"></param>
        /// <returns></returns>
        public static Brush CreateLinearGradientBrushFrom(Brush baseBrush, Brush emtpyBrush, bool landscape = false)
        {
            if (baseBrush is not null)
            {
                if (baseBrush is SolidColorBrush solidColorBrush && emtpyBrush is not null && emtpyBrush is SolidColorBrush emptyColorBrush)
                {
                    // In landscape this overload runs left to right, the opposite of the
                    // single-brush overload.
                    var startPoint = landscape ? new Point(0, 0.5) : new Point(0.5, 0);
                    var endPoint = landscape ? new Point(1, 0.5) : new Point(0.5, 1);

                    var emptyColor = emptyColorBrush.Color;
                    var mainColor = solidColorBrush.Color;
                    // The stop at offset 0 sits 15 percent of the way from the empty color to the
                    // main color.
                    var color = ConvertGradientColors(emptyColor, mainColor, 0.15);

                    // There are five stops starting at 0.25, stepping by (1 - 0.25) / 4 = 0.1875,
                    // which gives offsets 0.25, 0.4375, 0.625, 0.8125 and 1.0. Each stop's mix
                    // fraction equals its offset, so the gradient ends exactly on the main color.
                    var stopCount = 5;
                    var firstOffset = 0.25;
                    var offset = firstOffset;
                    var offsetStep = (1 - firstOffset) / (stopCount - 1);

                    var gradientBrush = new LinearGradientBrush()
                    {
                        StartPoint = startPoint,
                        EndPoint = endPoint
                    };
                    gradientBrush.GradientStops.Add(new GradientStop(color, 0));

                    for (var i = 0; i < stopCount; i++)
                    {
                        color = ConvertGradientColors(emptyColor, mainColor, offset);
                        gradientBrush.GradientStops.Add(new GradientStop(color, offset));
                        offset += offsetStep;
                    }

                    if (gradientBrush.CanFreeze)
                    {
                        gradientBrush.Freeze();
                    }

                    return gradientBrush;
                }
            }

            return baseBrush;
        }

        /// <summary>
        /// Create a list of gauge gradient stops from a given <see cref="Brush"/>.
        /// Starts almost transparent at the start value and becomes more opaque towards the current value
        /// </summary>
        /// <param name="baseBrush"></param>
        /// <param name="value"></param>
        /// <param name="startValue"></param>
        /// <param name="endValue"></param>
        /// <returns></returns>
        public static List<GaugeGradientStop> CreateGradientStopsFrom(Brush baseBrush, double value, double startValue, double endValue)
        {
            // A null or non-solid brush yields an empty list.
            List<GaugeGradientStop> gradientStops = [];
            // Create gauge gradient
            if (baseBrush is not null)
            {
                if (baseBrush is SolidColorBrush solidColorBrush)
                {
                    // relative is how far value lies through the range. For example, start 0, end
                    // 200 and value 20 give 0.1, which selects the three-stop pattern. If endValue
                    // equals startValue the ratio is infinite, or NaN when value also equals
                    // startValue, and both cases fall to the five-stop branch.
                    var startAbsolute = Math.Abs(value - startValue);
                    var endAbsolute = Math.Abs(endValue - startValue);
                    var relative = startAbsolute / endAbsolute;

                    
                    var mainColor = solidColorBrush.Color;

                    double[] stopOffsets;
                    byte[] alphaValues;

                    if (relative <= 0.15)
                    {
                        stopOffsets = [ 0, 0.8, 0.98 ];
                        alphaValues = [ 0x11, 0xCC, 0xFF ];
                    }
                    else
                    {
                        stopOffsets = [ 0, 0.30, 0.7, 0.8, 0.98 ];
                        alphaValues = [ 0x11, 0x66, 0xAA, 0xCC, 0xFF ];
                    }

                    for (var i = 0; i < stopOffsets.Length; i++)
                    {
                        // Stops span only startValue to value, not the whole range. With start 0
                        // and value 20, the three-stop case places stops at 0, 16 and 19.6, with
                        // alpha rising from 0x11 to 0xFF.
                        var stopOffset = (value - startValue) * stopOffsets[i];
                        Color color = Color.FromArgb(alphaValues[i], mainColor.R, mainColor.G, mainColor.B);
                        gradientStops.Add(new GaugeGradientStop()
                        {
                            Color = color,
                            Value = startValue + stopOffset
                        });
                    }
                }
            }

            return gradientStops;
        }
    }
}
