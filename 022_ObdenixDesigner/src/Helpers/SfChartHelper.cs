/*
 * Static helpers for a chart designer built on Syncfusion's WPF charts and gauges. A fixed table
 * maps each series-info type name to the series-info types it may be swapped with, and
 * AreCompatibleChartSeriesTypes answers swap questions from that table. The conversion helpers
 * rescale coefficients between a 0–1 and a 1–10 scale, turn palettes into brushes or color
 * strings, parse pipe-delimited threshold and custom-color strings, and build gradient brushes and
 * gauge gradient stops from a solid base color. The SetLineColor overloads copy the first custom
 * color onto line and spline series. The only shared state is the static compatibility table; no
 * method depends on another being called first.
 */
using Obdenix.Designer.DataModels;
using Syncfusion.UI.Xaml.Charts;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Stateless apart from the compatibility table, so its methods can be called in any order.
    /// </summary>
    internal static class SfChartHelper
    {
        /// <summary>
        /// Keys are short class names taken with nameof, and values are Type objects, so a lookup
        /// must use Type.Name, not the full name. Members form separate groups: pie, doughnut,
        /// funnel and pyramid; bar, stacking bar and threshold bar; and the large column, area,
        /// line, bubble, scatter, candle and HiLo group. The three 100% stacking types map to empty
        /// lists, so they match only their own type. A type that is not a key also matches only
        /// itself.
        /// </summary>
        private static Dictionary<string, List<Type>> _compatibleChartSeriesTypes = new Dictionary<string, List<Type>>
        {
            { nameof(SfChartPieSeriesInfo), new List<Type> { typeof(SfChartDoughnutSeriesInfo), typeof(SfChartFunnelSeriesInfo), typeof(SfChartPyramidSeriesInfo) } },
            { nameof(SfChartDoughnutSeriesInfo), new List<Type> { typeof(SfChartPieSeriesInfo), typeof(SfChartFunnelSeriesInfo), typeof(SfChartPyramidSeriesInfo) } },
            { nameof(SfChartFunnelSeriesInfo), new List<Type> { typeof(SfChartPieSeriesInfo), typeof(SfChartDoughnutSeriesInfo), typeof(SfChartPyramidSeriesInfo) } },
            { nameof(SfChartPyramidSeriesInfo), new List<Type> { typeof(SfChartPieSeriesInfo), typeof(SfChartDoughnutSeriesInfo), typeof(SfChartFunnelSeriesInfo) } },
            {
                nameof(SfChartColumnSeriesInfo),
                new List<Type>
                {
                    typeof(SfChartRangeColumnSeriesInfo),
                    typeof(SfChartStackingColumnSeriesInfo),
                    typeof(SfChartThresholdColumnSeriesInfo),

                    typeof(SfChartAreaSeriesInfo),
                    typeof(SfChartSplineAreaSeriesInfo),
                    typeof(SfChartRangeAreaSeriesInfo),
                    typeof(SfChartStackingAreaSeriesInfo),
                    typeof(SfChartStepAreaSeriesInfo),

                    typeof(SfChartLineSeriesInfo),
                    typeof(SfChartSplineSeriesInfo),
                    typeof(SfChartBubbleSeriesInfo),
                    typeof(SfChartScatterSeriesInfo),
                    typeof(SfChartCandleSeriesInfo),
                    typeof(SfChartHiLoOpenCloseSeriesInfo),
                }
            },
            {
                nameof(SfChartRangeColumnSeriesInfo),
                new List<Type>
                {
                    typeof(SfChartColumnSeriesInfo),
                    typeof(SfChartStackingColumnSeriesInfo),
                    typeof(SfChartThresholdColumnSeriesInfo),

                    typeof(SfChartAreaSeriesInfo),
                    typeof(SfChartSplineAreaSeriesInfo),
                    typeof(SfChartRangeAreaSeriesInfo),
                    typeof(SfChartStackingAreaSeriesInfo),
                    typeof(SfChartStepAreaSeriesInfo),

                    typeof(SfChartLineSeriesInfo),
                    typeof(SfChartSplineSeriesInfo),
                    typeof(SfChartBubbleSeriesInfo),
                    typeof(SfChartScatterSeriesInfo),
                    typeof(SfChartCandleSeriesInfo),
                    typeof(SfChartHiLoOpenCloseSeriesInfo),
                }
            },
            {
                nameof(SfChartStackingColumnSeriesInfo),
                new List<Type>
                {
                    typeof(SfChartColumnSeriesInfo),
                    typeof(SfChartRangeColumnSeriesInfo),
                    typeof(SfChartThresholdColumnSeriesInfo),

                    typeof(SfChartAreaSeriesInfo),
                    typeof(SfChartSplineAreaSeriesInfo),
                    typeof(SfChartRangeAreaSeriesInfo),
                    typeof(SfChartStackingAreaSeriesInfo),
                    typeof(SfChartStepAreaSeriesInfo),

                    typeof(SfChartLineSeriesInfo),
                    typeof(SfChartSplineSeriesInfo),
                    typeof(SfChartBubbleSeriesInfo),
                    typeof(SfChartScatterSeriesInfo),
                    typeof(SfChartCandleSeriesInfo),
                    typeof(SfChartHiLoOpenCloseSeriesInfo),
                }
            },
            {
                nameof(SfChartStackingColumn100SeriesInfo),
                new List<Type>()
            },
            {
                nameof(SfChartThresholdColumnSeriesInfo),
                new List<Type>
                {
                    typeof(SfChartColumnSeriesInfo),
                    typeof(SfChartRangeColumnSeriesInfo),

                    typeof(SfChartAreaSeriesInfo),
                    typeof(SfChartSplineAreaSeriesInfo),
                    typeof(SfChartRangeAreaSeriesInfo),
                    typeof(SfChartStackingAreaSeriesInfo),
                    typeof(SfChartStepAreaSeriesInfo),

                    typeof(SfChartLineSeriesInfo),
                    typeof(SfChartSplineSeriesInfo),
                    typeof(SfChartBubbleSeriesInfo),
                    typeof(SfChartScatterSeriesInfo),
                    typeof(SfChartCandleSeriesInfo),
                    typeof(SfChartHiLoOpenCloseSeriesInfo),
                }
            },
            {
                nameof(SfChartBarSeriesInfo),
                new List<Type>
                {
                    typeof(SfChartStackingBarSeriesInfo),
                    typeof(SfChartThresholdBarSeriesInfo),
                }
            },
            {
                nameof(SfChartStackingBarSeriesInfo),
                new List<Type>
                {
                    typeof(SfChartBarSeriesInfo),
                    typeof(SfChartThresholdBarSeriesInfo),
                }
            },
            {
                nameof(SfChartStackingBar100SeriesInfo),
                new List<Type>()
            },
            {
                nameof(SfChartThresholdBarSeriesInfo),
                new List<Type>
                {
                    typeof(SfChartBarSeriesInfo),
                    typeof(SfChartStackingBarSeriesInfo),
                }
            },
            {
                nameof(SfChartAreaSeriesInfo),
                new List<Type>
                {
                    typeof(SfChartColumnSeriesInfo),
                    typeof(SfChartRangeColumnSeriesInfo),
                    typeof(SfChartStackingColumnSeriesInfo),
                    typeof(SfChartThresholdColumnSeriesInfo),

                    typeof(SfChartSplineAreaSeriesInfo),
                    typeof(SfChartRangeAreaSeriesInfo),
                    typeof(SfChartStackingAreaSeriesInfo),
                    typeof(SfChartStepAreaSeriesInfo),

                    typeof(SfChartLineSeriesInfo),
                    typeof(SfChartSplineSeriesInfo),
                    typeof(SfChartBubbleSeriesInfo),
                    typeof(SfChartScatterSeriesInfo),
                    typeof(SfChartCandleSeriesInfo),
                    typeof(SfChartHiLoOpenCloseSeriesInfo),
                }
            },
            {
                nameof(SfChartSplineAreaSeriesInfo),
                new List<Type>
                {
                    typeof(SfChartAreaSeriesInfo),
                    typeof(SfChartColumnSeriesInfo),
                    typeof(SfChartRangeColumnSeriesInfo),
                    typeof(SfChartStackingColumnSeriesInfo),
                    typeof(SfChartThresholdColumnSeriesInfo),

                    typeof(SfChartRangeAreaSeriesInfo),
                    typeof(SfChartStackingAreaSeriesInfo),
                    typeof(SfChartStepAreaSeriesInfo),

                    typeof(SfChartLineSeriesInfo),
                    typeof(SfChartSplineSeriesInfo),
                    typeof(SfChartBubbleSeriesInfo),
                    typeof(SfChartScatterSeriesInfo),
                    typeof(SfChartCandleSeriesInfo),
                    typeof(SfChartHiLoOpenCloseSeriesInfo),
                }
            },
            {
                nameof(SfChartRangeAreaSeriesInfo),
                new List<Type>
                {
                    typeof(SfChartAreaSeriesInfo),
                    typeof(SfChartColumnSeriesInfo),
                    typeof(SfChartRangeColumnSeriesInfo),
                    typeof(SfChartStackingColumnSeriesInfo),
                    typeof(SfChartThresholdColumnSeriesInfo),

                    typeof(SfChartSplineAreaSeriesInfo),
                    typeof(SfChartStackingAreaSeriesInfo),
                    typeof(SfChartStepAreaSeriesInfo),

                    typeof(SfChartLineSeriesInfo),
                    typeof(SfChartSplineSeriesInfo),
                    typeof(SfChartBubbleSeriesInfo),
                    typeof(SfChartScatterSeriesInfo),
                    typeof(SfChartCandleSeriesInfo),
                    typeof(SfChartHiLoOpenCloseSeriesInfo),
                }
            },
            {
                nameof(SfChartStackingAreaSeriesInfo),
                new List<Type>
                {
                    typeof(SfChartAreaSeriesInfo),
                    typeof(SfChartColumnSeriesInfo),
                    typeof(SfChartRangeColumnSeriesInfo),
                    typeof(SfChartStackingColumnSeriesInfo),
                    typeof(SfChartThresholdColumnSeriesInfo),

                    typeof(SfChartSplineAreaSeriesInfo),
                    typeof(SfChartRangeAreaSeriesInfo),
                    typeof(SfChartStepAreaSeriesInfo),

                    typeof(SfChartLineSeriesInfo),
                    typeof(SfChartSplineSeriesInfo),
                    typeof(SfChartBubbleSeriesInfo),
                    typeof(SfChartScatterSeriesInfo),
                    typeof(SfChartCandleSeriesInfo),
                    typeof(SfChartHiLoOpenCloseSeriesInfo),
                }
            },
            {
                nameof(SfChartStackingArea100SeriesInfo),
                new List<Type>()
            },
            {
                nameof(SfChartStepAreaSeriesInfo),
                new List<Type>
                {
                    typeof(SfChartAreaSeriesInfo),
                    typeof(SfChartColumnSeriesInfo),
                    typeof(SfChartRangeColumnSeriesInfo),
                    typeof(SfChartStackingColumnSeriesInfo),
                    typeof(SfChartThresholdColumnSeriesInfo),

                    typeof(SfChartSplineAreaSeriesInfo),
                    typeof(SfChartRangeAreaSeriesInfo),
                    typeof(SfChartStackingAreaSeriesInfo),

                    typeof(SfChartLineSeriesInfo),
                    typeof(SfChartSplineSeriesInfo),
                    typeof(SfChartBubbleSeriesInfo),
                    typeof(SfChartScatterSeriesInfo),
                    typeof(SfChartCandleSeriesInfo),
                    typeof(SfChartHiLoOpenCloseSeriesInfo),
                }
            },
            {
                nameof(SfChartLineSeriesInfo),
                new List<Type>
                {
                    typeof(SfChartAreaSeriesInfo),
                    typeof(SfChartColumnSeriesInfo),
                    typeof(SfChartRangeColumnSeriesInfo),
                    typeof(SfChartStackingColumnSeriesInfo),
                    typeof(SfChartThresholdColumnSeriesInfo),

                    typeof(SfChartSplineAreaSeriesInfo),
                    typeof(SfChartRangeAreaSeriesInfo),
                    typeof(SfChartStackingAreaSeriesInfo),
                    typeof(SfChartStepAreaSeriesInfo),

                    typeof(SfChartSplineSeriesInfo),
                    typeof(SfChartBubbleSeriesInfo),
                    typeof(SfChartScatterSeriesInfo),
                    typeof(SfChartCandleSeriesInfo),
                    typeof(SfChartHiLoOpenCloseSeriesInfo),
                }
            },
            {
                nameof(SfChartSplineSeriesInfo),
                new List<Type>
                {
                    typeof(SfChartAreaSeriesInfo),
                    typeof(SfChartColumnSeriesInfo),
                    typeof(SfChartRangeColumnSeriesInfo),
                    typeof(SfChartStackingColumnSeriesInfo),
                    typeof(SfChartThresholdColumnSeriesInfo),

                    typeof(SfChartSplineAreaSeriesInfo),
                    typeof(SfChartRangeAreaSeriesInfo),
                    typeof(SfChartStackingAreaSeriesInfo),
                    typeof(SfChartStepAreaSeriesInfo),

                    typeof(SfChartLineSeriesInfo),
                    typeof(SfChartBubbleSeriesInfo),
                    typeof(SfChartScatterSeriesInfo),
                    typeof(SfChartCandleSeriesInfo),
                    typeof(SfChartHiLoOpenCloseSeriesInfo),
                }
            },
            {
                nameof(SfChartBubbleSeriesInfo),
                new List<Type>
                {
                    typeof(SfChartAreaSeriesInfo),
                    typeof(SfChartColumnSeriesInfo),
                    typeof(SfChartRangeColumnSeriesInfo),
                    typeof(SfChartStackingColumnSeriesInfo),
                    typeof(SfChartThresholdColumnSeriesInfo),

                    typeof(SfChartSplineAreaSeriesInfo),
                    typeof(SfChartRangeAreaSeriesInfo),
                    typeof(SfChartStackingAreaSeriesInfo),
                    typeof(SfChartStepAreaSeriesInfo),

                    typeof(SfChartSplineSeriesInfo),
                    typeof(SfChartLineSeriesInfo),
                    typeof(SfChartScatterSeriesInfo),
                    typeof(SfChartCandleSeriesInfo),
                    typeof(SfChartHiLoOpenCloseSeriesInfo),
                }
            },
            {
                nameof(SfChartScatterSeriesInfo),
                new List<Type>
                {
                    typeof(SfChartAreaSeriesInfo),
                    typeof(SfChartColumnSeriesInfo),
                    typeof(SfChartRangeColumnSeriesInfo),
                    typeof(SfChartStackingColumnSeriesInfo),
                    typeof(SfChartThresholdColumnSeriesInfo),

                    typeof(SfChartSplineAreaSeriesInfo),
                    typeof(SfChartRangeAreaSeriesInfo),
                    typeof(SfChartStackingAreaSeriesInfo),
                    typeof(SfChartStepAreaSeriesInfo),

                    typeof(SfChartSplineSeriesInfo),
                    typeof(SfChartBubbleSeriesInfo),
                    typeof(SfChartLineSeriesInfo),
                    typeof(SfChartCandleSeriesInfo),
                    typeof(SfChartHiLoOpenCloseSeriesInfo),
                }
            },
            {
                nameof(SfChartCandleSeriesInfo),
                new List<Type>
                {
                    typeof(SfChartAreaSeriesInfo),
                    typeof(SfChartColumnSeriesInfo),
                    typeof(SfChartRangeColumnSeriesInfo),
                    typeof(SfChartStackingColumnSeriesInfo),
                    typeof(SfChartThresholdColumnSeriesInfo),

                    typeof(SfChartSplineAreaSeriesInfo),
                    typeof(SfChartRangeAreaSeriesInfo),
                    typeof(SfChartStackingAreaSeriesInfo),
                    typeof(SfChartStepAreaSeriesInfo),

                    typeof(SfChartSplineSeriesInfo),
                    typeof(SfChartBubbleSeriesInfo),
                    typeof(SfChartScatterSeriesInfo),
                    typeof(SfChartLineSeriesInfo),
                    typeof(SfChartHiLoOpenCloseSeriesInfo),
                }
            },
            {
                nameof(SfChartHiLoOpenCloseSeriesInfo),
                new List<Type>
                {
                    typeof(SfChartAreaSeriesInfo),
                    typeof(SfChartColumnSeriesInfo),
                    typeof(SfChartRangeColumnSeriesInfo),
                    typeof(SfChartStackingColumnSeriesInfo),
                    typeof(SfChartThresholdColumnSeriesInfo),

                    typeof(SfChartSplineAreaSeriesInfo),
                    typeof(SfChartRangeAreaSeriesInfo),
                    typeof(SfChartStackingAreaSeriesInfo),
                    typeof(SfChartStepAreaSeriesInfo),

                    typeof(SfChartSplineSeriesInfo),
                    typeof(SfChartBubbleSeriesInfo),
                    typeof(SfChartScatterSeriesInfo),
                    typeof(SfChartCandleSeriesInfo),
                    typeof(SfChartLineSeriesInfo),
                }
            },
        };

        /// <summary>
        /// Returns the live static dictionary, not a copy, so a caller that edits it changes what
        /// AreCompatibleChartSeriesTypes reports for the rest of the process.
        /// </summary>
        public static IDictionary<string, List<Type>> GetCompatibleChartSeriesTypesMap()
            => _compatibleChartSeriesTypes;

        #region Conversion
        
        /// <summary>
        /// Tells whether series b's type may take the place of series a's type, for example when
        /// the user switches the kind of an existing series.
        /// </summary>
        public static bool AreCompatibleChartSeriesTypes(SfChartSeriesInfo a, SfChartSeriesInfo b)
        {
            // A null on either side makes the answer false, even when both are null.
            if (a != null && b != null)
            {
                var typeA = a.GetType();
                var typeB = b.GetType();
                // Exact type identity is checked first, so any series type, including the 100%
                // stacking types with empty lists and types with no table entry, is compatible
                // with itself.
                if (typeA == typeB)
                    return true;
                // Only a's list is consulted, so argument order matters where the lists differ.
                // For example, StackingColumn's list contains ThresholdColumn, which gives true,
                // while ThresholdColumn's list lacks StackingColumn, which gives false when the
                // arguments are swapped. List.Contains compares Type objects exactly, so a
                // subclass of a listed type does not match.
                if (_compatibleChartSeriesTypes.TryGetValue(typeA.Name, out var compatibleTypes))
                    if (compatibleTypes.Contains(typeB))
                        return true;
            }
            // Reached for null input, for a type with no table entry, or when b's type is not in
            // a's list.
            return false;
        }

        /// <summary>
        /// Maps a coefficient to the 0–1 scale. A value from 1 to 10 is read as tenths, so 5
        /// becomes 0.5. A value strictly between 0 and 1 is already on that scale and passes
        /// through unchanged.
        /// </summary>
        public static double AdjustCoefficientValue(double coefficient)
        {
            // The boundary 1 falls in this branch, so 1 becomes 0.1, not 1.
            if (coefficient >= 1d && coefficient <= 10d)
                return coefficient / 10d;
            else if (coefficient > 0d && coefficient < 1d)
                return coefficient;
            // Zero, negatives, values above 10 and NaN all fall through to the default 0.8.
            return 0.8;
        }
        /// <summary>
        /// Reverse direction of AdjustCoefficientValue: brings a coefficient onto the 1–10 scale,
        /// so 0.8 becomes 8. Math.Round uses banker's rounding, so a product exactly halfway
        /// between two integers rounds to the even one.
        /// </summary>
        public static double AdjustCoefficientValueToNewValue(double coefficient)
        {
            // Here 1 belongs to the 0–1 branch and becomes 10. Zero is accepted too and becomes 0.
            if (coefficient >= 0d && coefficient <= 1d)
                return Math.Round(coefficient * 10);
            else if (coefficient > 1d && coefficient <= 10d)
                return coefficient;
            // Negatives, values above 10 and NaN give 8, which matches the 0.8 default of
            // AdjustCoefficientValue on the other scale.
            return 8;
        }

        /// <summary>
        /// Creates a new ChartColorModel on each call and returns whatever brush list its
        /// palette-specific getter produces.
        /// </summary>
        public static List<Brush> GetPaletteBrushes(ChartColorPalette palette)
        {
            var chartColorModel = new ChartColorModel();
            // Each listed palette member has its own getter, with member and getter names kept
            // exactly as the library spells them.
            switch (palette)
            {
                case ChartColorPalette.AutumnBrights: return chartColorModel.GetAutumnBrushes();
                case ChartColorPalette.BlueChrome: return chartColorModel.GetBlueChromeBrushes();
                case ChartColorPalette.Elite: return chartColorModel.GetEliteBrushes();
                case ChartColorPalette.FloraHues: return chartColorModel.GetFloraHuesBrushes();
                case ChartColorPalette.GreenChrome: return chartColorModel.GetGreenChromeBrushes();
                case ChartColorPalette.LightCandy: return chartColorModel.GetLightCandyBrushes();
                case ChartColorPalette.Metro: return chartColorModel.GetMetroBrushes();
                case ChartColorPalette.Pineapple: return chartColorModel.GetPineappleBrushes();
                case ChartColorPalette.PurpleChrome: return chartColorModel.GetPurpleChromeBrushes();
                case ChartColorPalette.RedChrome: return chartColorModel.GetRedChromeBrushes();
                case ChartColorPalette.SandyBeach: return chartColorModel.GetSandyBeachBrushes();
                case ChartColorPalette.TomotoSpectram: return chartColorModel.GetTomotoSpectramBrushes();

                // Any palette value not listed above yields an empty list rather than an
                // exception, so callers must cope with zero brushes.
                default: return new List<Brush>();
            }
        }

        /// <summary>
        /// Converts the designer's own palette enum with ToChartColorPalette and then uses the
        /// ChartColorPalette overload.
        /// </summary>
        public static List<Brush> GetPaletteBrushes(SfChartSeriesInfoColorPaletteTypes palette)
        {
            return GetPaletteBrushes(palette.ToChartColorPalette());
        }

        /// <summary>
        /// Produces one string per palette brush, in palette order, so the result can be stored or
        /// compared as text.
        /// </summary>
        public static string[] GetPaletteColorsAsStringValues(SfChartSeriesInfoColorPaletteTypes palette)
        {
            var brushes = GetPaletteBrushes(palette.ToChartColorPalette());
            var colorStrings = new List<string> { };

            foreach (var brush in brushes)
            {
                // A gradient brush is represented only by its first gradient stop's color; its
                // later stops are dropped.
                if (brush is LinearGradientBrush lgb)
                {
                    var gradientStops = lgb.GradientStops;
                    colorStrings.Add(gradientStops[0].Color.ToString());
                    continue;
                }
                // A solid brush gives WPF's Color.ToString text, in #AARRGGBB form. Any other
                // brush type makes the cast yield null, so the array gets a null entry at that
                // position and stays the same length as the brush list.
                colorStrings.Add((brush as SolidColorBrush)?.Color.ToString());
            }

            return colorStrings.ToArray();
        }

        /// <summary>
        /// Parses text such as "10:#FFFF0000|50:Blue" into threshold values paired with solid
        /// brushes, here {10: red brush, 50: blue brush}.
        /// </summary>
        public static IDictionary<double, Brush> ParseAndConvertThresholdValuesToColorBrushMap(string value)
        {
            // SortedList keeps keys ascending whatever the input order, so "50:Blue|10:Red" is
            // enumerated 10 first, then 50.
            var dict = new SortedList<double, Brush>(); // default is: contains nothing
            if (!value.IsNullOrEmpty())
            {
                // Empty segments from doubled or trailing separators are dropped, so "10:Red||"
                // yields a single pair.
                foreach (var pair in value.Split(['|'], StringSplitOptions.RemoveEmptyEntries))
                {
                    // A segment must split into exactly two non-empty parts. Parts such as "10",
                    // ":Red" or "1:2:3" are skipped silently, with no log entry.
                    var keyValue = pair.Split([':'], StringSplitOptions.RemoveEmptyEntries);

                    // The key is parsed with the invariant culture, so a dot is the decimal
                    // separator whatever the user's locale. NumberStyles.Any also accepts
                    // thousands separators, signs and currency symbols.
                    if (keyValue.Length == 2 && double.TryParse(keyValue[0], NumberStyles.Any, CultureInfo.InvariantCulture, out double parsedKey))
                    {
                        try
                        {
                            // ColorConverter accepts named colors and hex forms, and throws on
                            // unknown text. The catch below then skips that one pair.
                            System.Windows.Media.Color color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(keyValue[1]);
                            // A duplicate key makes SortedList.Add throw. The catch logs it, keeps
                            // the first brush for that key and goes on with later pairs.
                            dict.Add(parsedKey, new SolidColorBrush(color));
                        }
                        catch (Exception e)
                        {
                            // Errors are logged and swallowed, so the method returns whatever
                            // pairs parsed successfully rather than failing as a whole.
                            LogHelper.Error(e);
                        }
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// Linearly blends two colors channel by channel: offset 0 gives color1 and offset 1 gives
        /// color2.
        /// </summary>
        public static System.Windows.Media.Color ConvertGradientColors(System.Windows.Media.Color color1, System.Windows.Media.Color color2, double offset)
        {
            // Clamping keeps every blended channel within 0–255 before the byte cast. Out-of-range
            // offsets such as −1 or 2 act as 0 or 1.
            offset = Math.Max(0.0, Math.Min(1.0, offset));

            // The byte cast truncates. For example, blending alpha 255 toward 0 at offset 0.25
            // gives 0*0.25 + 255*0.75 = 191.25, which becomes 191.
            return new System.Windows.Media.Color
            {
                A = (byte)(color2.A * offset + color1.A * (1 - offset)),
                R = (byte)(color2.R * offset + color1.R * (1 - offset)),
                G = (byte)(color2.G * offset + color1.G * (1 - offset)),
                B = (byte)(color2.B * offset + color1.B * (1 - offset))
            };
        }

        /// <summary>
        /// Turns a solid brush into a fade from its full color to a fully transparent copy of the
        /// same RGB. Any other brush is returned unchanged.
        /// </summary>
        public static Brush CreateLinearGradientBrushFrom(Brush baseBrush, bool landscape = false)
        {
            if (baseBrush != null)
            {
                if (baseBrush is SolidColorBrush solidBrush)
                {
                    // Portrait runs top to bottom. Landscape runs right to left, which is the
                    // opposite horizontal direction from the two-brush overload below.
                    Point startPoint = landscape ? new Point(1, 0.5) : new Point(0.5, 0);
                    Point endPoint = landscape ? new Point(0, 0.5) : new Point(0.5, 1);

                    System.Windows.Media.Color color1 = solidBrush.Color;
                    // Keeping the RGB and zeroing only alpha fades the color out, instead of
                    // passing through a different hue as a transparent black or white end stop
                    // would.
                    System.Windows.Media.Color color2 = System.Windows.Media.Color.FromArgb(0x00, color1.R, color1.G, color1.B); // default transparent base
                    // Add default transparent variant for applied color for linear brush
                    var lgb = new LinearGradientBrush
                    {
                        StartPoint = startPoint,
                        EndPoint = endPoint,
                        GradientStops = new GradientStopCollection
                        {
                            new GradientStop(color1, 0),
                            new GradientStop(color2, 1)
                        }
                    };

                    // Freezing makes the brush immutable, so WPF can share it across elements and
                    // threads without change tracking.
                    if (lgb.CanFreeze)
                        lgb.Freeze();
                    return lgb;
                }
            }
            // Null or non-solid brushes come back as they came in, so the caller gets no gradient
            // in that case.
            return baseBrush;
        }

        /// <summary>
        /// Builds a gradient from a color near the empty brush's color toward the base brush's
        /// color. Both brushes must be SolidColorBrush; otherwise the base brush is returned
        /// unchanged.
        /// </summary>
        public static Brush CreateLinearGradientBrushFrom(Brush baseBrush, Brush emtpyBrush, bool landscape = false)
        {
            if (baseBrush != null)
            {
                if (baseBrush is SolidColorBrush solidBrush)
                {
                    if (emtpyBrush != null)
                    {
                        if (emtpyBrush is SolidColorBrush emptySolidBrush)
                        {
                            // Landscape here runs left to right and portrait runs top to bottom,
                            // so the base color is reached at the right or bottom end.
                            Point startPoint = landscape ? new Point(0, 0.5) : new Point(0.5, 0);
                            Point endPoint = landscape ? new Point(1, 0.5) : new Point(0.5, 1);

                            var colorEmpty = emptySolidBrush.Color;
                            var colorBase = solidBrush.Color;

                            // The first stop at offset 0 is already 15% of the way from the empty
                            // color toward the base color, so the gradient never shows the pure
                            // empty color.
                            var colorNew = ConvertGradientColors(colorEmpty, colorBase, 0.15);
                            const int steps = 5;
                            double offset = 0.25;
                            // With 5 steps starting at 0.25, stepSize = 0.75 / 4 = 0.1875. The
                            // loop therefore places stops at 0.25, 0.4375, 0.625, 0.8125 and 1.0,
                            // and the stop at 1.0 is the pure base color.
                            double stepSize = (1 - offset) / (steps - 1);

                            // Add custom colored-gradient variant for applied color for linear brush
                            var lgb = new LinearGradientBrush
                            {
                                StartPoint = startPoint,
                                EndPoint = endPoint,
                                GradientStops = new GradientStopCollection
                                {
                                    new GradientStop(colorNew, 0)
                                }
                            };

                            // Each stop's blend fraction equals its position, so the color moves
                            // linearly from the empty color toward the base color along the brush.
                            // There are six stops in total, counting the one at 0.
                            for (int nr = 0; nr < steps; nr++)
                            {
                                colorNew = ConvertGradientColors(colorEmpty, colorBase, offset);
                                lgb.GradientStops.Add(new GradientStop(colorNew, offset));
                                offset += stepSize;
                            }

                            // Frozen for the same sharing reason as in the single-brush overload.
                            if (lgb.CanFreeze)
                                lgb.Freeze();
                            return lgb;
                        }
                    }
                }
            }
            // Reached for a null or non-solid base brush or empty brush, leaving the base brush as
            // given.
            return baseBrush;
        }

        /// <summary>
        /// Builds gauge gradient stops that fade in one color from startValue up to value, using
        /// gauge scale values rather than 0–1 offsets. Null or non-solid brushes give an empty
        /// list.
        /// </summary>
        public static List<Syncfusion.UI.Xaml.Gauges.GaugeGradientStop> CreateGradientStopsFrom(Brush baseBrush, double value, double startValue, double endValue)
        {
            var list = new List<Syncfusion.UI.Xaml.Gauges.GaugeGradientStop>();
            if (baseBrush != null)
            {
                if (baseBrush is SolidColorBrush solidBrush)
                {
                    // The relative distance of value from startValue over the whole scale decides
                    // how many stops are made. For example, start 0, end 100 and value 50 give
                    // 0.5.
                    var range = Math.Abs(value - startValue);
                    var fullRange = Math.Abs(endValue - startValue);
                    // When endValue equals startValue this division has a zero denominator, so
                    // which branch below is taken then depends on floating-point NaN or infinity
                    // rules.
                    var diffToRange = range / fullRange;

                    System.Windows.Media.Color color1 = solidBrush.Color;

                    double[] offsets = null;
                    byte[] alphaValues = null;

                    // A short filled part, 15% of the scale or less, gets only three stops. For
                    // example, start 0 and value 10 give stops at 0, 8 and 9.8, with alphas 17,
                    // 204 and 255.
                    if (diffToRange <= 0.15)
                    {
                        offsets = new double[3] { 0, 0.8, 0.98 };
                        alphaValues = new byte[3] { 17, 204, 255 };
                    }
                    else
                    {
                        // Longer parts get five stops. For example, start 0 and value 50 give
                        // stops at 0, 15, 35, 40 and 49, with alphas rising from 17 to fully
                        // opaque 255.
                        offsets = new double[5] { 0, 0.3, 0.7, 0.8, 0.98 };
                        alphaValues = new byte[5] { 17, 102, 170, 204, 255 };
                    }

                    for (int i = 0; i < offsets.Length; ++i)
                    {
                        // Offsets scale the signed distance value − startValue, so the stops
                        // always lie between startValue and value, never beyond value. If value is
                        // below startValue, the stops run downward.
                        var offsetRange = (value - startValue) * offsets[i];
                        var alpha = alphaValues[i];
                        var color = System.Windows.Media.Color.FromArgb(alpha, color1.R, color1.G, color1.B);

                        // Every stop keeps the base RGB and varies only alpha, so the fill fades
                        // from nearly transparent at startValue to opaque just before value.
                        list.Add(new Syncfusion.UI.Xaml.Gauges.GaugeGradientStop { Color = color, Value = startValue + offsetRange });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Splits a pipe-delimited color list such as "Red| #FF00FF00 " into trimmed strings, here
        /// "Red" and "#FF00FF00". The color texts are not checked.
        /// </summary>
        public static IList<string> ParseAndConvertCustomColorsToColorStringMap(string value)
        {
            var list = new List<string>(); // default is: contains nothing
            if (!value.IsNullOrEmpty())
            {
                foreach (var color in value.Split(['|'], StringSplitOptions.RemoveEmptyEntries))
                {
                    try
                    {
                        // Trimming runs after empty entries are removed, so a whitespace-only
                        // segment such as "Red| |Blue" yields an empty string in the middle of the
                        // list.
                        list.Add(color.Trim());
                    }
                    catch (Exception e)
                    {
                        LogHelper.Error(e);
                    }
                }
            }
            return list;
        }

        #endregion Conversion

        // https://help.syncfusion.com/cr/wpf/Syncfusion.UI.Xaml.Charts.SfChart.html
        // BUT | https://help.syncfusion.com/cr/wpf/Syncfusion.UI.Xaml.Charts.CommonSetters.html
        // => Inherited from https://help.syncfusion.com/cr/wpf/Syncfusion.UI.Xaml.Charts.BaseSetters.html
        // => Inherited from https://help.syncfusion.com/cr/wpf/Syncfusion.UI.Xaml.Charts.BaseSetters.ChartSeriesFactory.html
        public static void SetLineColor(SfChartSeriesInfo series)
        {
            // Only line and spline series take their color from Interior and Stroke here. Other
            // series types are left untouched by this overload.
            bool isLine =
                series is SfChartLineSeriesInfo
                || series is SfChartSplineSeriesInfo
            ;
            if (isLine)
            {
                // Existing colors win: the custom color is applied only when neither Interior nor
                // Stroke has been set yet.
                if (series.Interior == null && series.Stroke == null)
                {
                    // CustomColors uses the same pipe-delimited form parsed by
                    // ParseAndConvertCustomColorsToColorStringMap. Only the first entry is used,
                    // and it is not trimmed.
                    if (series.CustomColors.IsNotNullOrWhiteSpace())
                    {
                        var values = series.CustomColors.Split(['|'], StringSplitOptions.RemoveEmptyEntries);
                        // A string made only of separators, such as "||", passes the whitespace
                        // check but splits into nothing, so no color is assigned.
                        if (values.Length != 0)
                            series.Interior = series.Stroke = values[0]; // set to custom-color based on index pos [0]
                    }
                }
            }
        }
        /// <summary>
        /// Applies a newly chosen custom-color list. Line and spline series take its first color,
        /// and all other series types store the whole list.
        /// </summary>
        public static void SetLineColor(SfChartSeriesInfo series, string? newCustomColors)
        {
            bool isLine =
                series is SfChartLineSeriesInfo
                || series is SfChartSplineSeriesInfo
            ;
            // Unlike the one-argument overload, this overwrites any existing Interior and Stroke,
            // and it leaves the series' CustomColors text unchanged for line and spline series.
            if (isLine)
            {
                // For line and spline series, a null or whitespace-only value changes nothing, so
                // the previous colors stay in place.
                if (newCustomColors.IsNotNullOrWhiteSpace())
                {
                    var values = newCustomColors.Split(['|'], StringSplitOptions.RemoveEmptyEntries);
                    // For example, "#FFFF0000|#FF0000FF" sets both Interior and Stroke to
                    // "#FFFF0000". A value made only of separators leaves both unchanged.
                    if (values.Length != 0)
                        series.Interior = series.Stroke = values[0]; // set to custom-color based on index pos [0]
                }
            }
            else
            {
                // HINT - Further actions to other chart-series types (Color of particular custom-colors will be assigned dynamically by framework when drawn)
                series.CustomColors = newCustomColors;
            }
        }
    }
}
