using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.ExtensionKit.Hosting;
using Syncfusion.UI.Xaml.Charts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// Provides extensions / helpers for dealiang with Syncfusion chart series
    /// </summary>
    internal static class SfChartSeriesExtensions
    {
        #region Public methods

        /// <summary>
        /// Sets the <see cref="IObdenixGradientHandling.IsGradient"/> property of all the series's segments that
        /// implement the <see cref="IObdenixGradientHandling"/> interface to the specified value
        /// </summary>
        /// <param name="chartSeries">The chart series to work with</param>
        /// <param name="isGradient">The value to set the <see cref="IObdenixGradientHandling.IsGradient"/> property to</param>
        public static void SetSegmentIsGradient(this ChartSeries chartSeries, bool isGradient)
        {
            // Only series that expose their segments through IObdenixSegmentHandling are touched;
            // any other series is left unchanged without an error.
            if (chartSeries is IObdenixSegmentHandling customChartSeries)
            {
                var segments = customChartSeries.ChartSegments;
                for (var i = 0; i < segments.Count; i++)
                {
                    // Segments that don't implement IObdenixGradientHandling are skipped, so a
                    // series can mix segment types and only the gradient-aware ones change.
                    if (segments[i] is IObdenixGradientHandling gradientSegment)
                    {
                        gradientSegment.IsGradient = isGradient;
                    }
                }
            }
        }

        /// <summary>
        /// Resets the interior of the series's segments
        /// </summary>
        /// <param name="chartSeries">The chart series to work with</param>
        public static void ResetSegmentInterior(this ChartSeries chartSeries)
        {
            if (chartSeries is IObdenixSegmentHandling customChartSeries)
            {
                // With no palette or no colour model there is no per-index brush to restore, so
                // the segment interiors are left as they are.
                if (chartSeries.Palette != ChartColorPalette.None && chartSeries.ColorModel != null)
                {
                    var segments = customChartSeries.ChartSegments;
                    for (var i = 0; i < segments.Count; i++)
                    {
                        // The brush is chosen by segment index, so segment 0 gets palette brush 0,
                        // segment 1 gets brush 1 and so on. This undoes any threshold colouring
                        // done by CreateAnnotationsForCode.
                        segments[i].Interior = chartSeries.ColorModel.GetBrush(i);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes all chart annotations that have the specified code / id as tag
        /// </summary>
        /// <param name="chartSeries">The chart series to work with</param>
        /// <param name="code">The code / id to search annotations for</param>
        public static void DeleteAnnotationsForCode(this ChartSeries chartSeries, Guid code)
        {
            // Guid.Empty is never used as a tag here, so an empty code removes nothing.
            if (chartSeries != null && code != Guid.Empty)
            {
                // Matches are gathered first and removed afterwards, because removing items from
                // Annotations while the Where query is still enumerating it would change the
                // collection under the enumerator.
                var toRemove = new List<Syncfusion.UI.Xaml.Charts.Annotation>();
                foreach (var a in chartSeries.Area.Annotations.Where(a => a.Tag is Guid g && g == code))
                {
                    toRemove.Add(a);
                }
                foreach (var a in toRemove)
                {
                    chartSeries.Area.Annotations.Remove(a);
                }
            }
        }

        /// <summary>
        /// Creates chart annotations for the specified annotation values and marks that can be identified with the
        /// specified code / id and changes the color of segments which match the threshold's condition.
        /// </summary>
        /// <typeparam name="TSegmentType">The type of the chart's segments</typeparam>
        /// <param name="chartSeries">The chart series to work with</param>
        /// <param name="thresholdValues">The annotation values</param>
        /// <param name="code">The code to identify the annotations that this method creates</param>
        public static void CreateAnnotationsForCode<TSegmentType>(this ChartSeries chartSeries, ThresholdValueDefinitionCollection thresholdValues, Guid code, string source) where TSegmentType : ChartSegment, IObdenixRoundedCornerSegment
        {
            // Annotations are tagged with this code so that DeleteAnnotationsForCode can later
            // remove exactly this set.
            if (chartSeries != null && code != Guid.Empty)
            {
                if (chartSeries is IObdenixSegmentHandling customChartSeries)
                {
                    if (thresholdValues != null && thresholdValues.Count > 0)
                    {
                        // Bound threshold values are read from the list element named by source.
                        // If the data or that list is missing, nothing is coloured and no lines
                        // are drawn.
                        var data = RuntimePage.Current.ViewerEngine.Obdenix.Data;
                        if (data == null || !(data[source] is ListElement listElement))
                        {
                            return;
                        }

                        var segments = customChartSeries.ChartSegments;

                        // i is the index of the current segment and is used to pick the matching
                        // row in listElement.Items. This relies on the segments of TSegmentType
                        // being in the same order as the list items and no more numerous.
                        var i = 0;
                        // Holds the distinct threshold values seen for each definition across all
                        // segments. A definition with exactly one distinct value can be drawn as a
                        // single horizontal line.
                        var dict = new Dictionary<ThresholdValueDefinition, List<double>>();

                        // The line runs from -1 to the segment count by default, so it reaches
                        // past the first and last category. The loop below only widens this range
                        // when a segment's XData lies outside it.
                        double xmin = -1d;
                        double xmax = segments.Count;

                        // Holds, for each segment, the threshold value that each definition
                        // resolved to at that segment. It is used below to hand per-segment values
                        // to segments that can draw them.
                        var thresholdsBySegment = new Dictionary<TSegmentType, Dictionary<ThresholdValueDefinition, double>>();

                        foreach (var seg in segments.OfType<TSegmentType>())
                        {
                            foreach (var td in thresholdValues)
                            {
                                double thresholdValue;
                                // A literal number is parsed with the invariant culture, so "1.5"
                                // means one and a half on every machine. Any text that is not a
                                // number is treated as a possible binding to a property of the
                                // current row.
                                if (!double.TryParse(td.ValueOrBinding, NumberStyles.Any, CultureInfo.InvariantCulture, out thresholdValue))
                                {
                                    // An unparseable value or a failed binding lookup falls back
                                    // to 0, so the condition is still evaluated against zero.
                                    thresholdValue = 0d;
                                    if (DesignerBinding.TryParse(td.ValueOrBinding, out DesignerBinding binding))
                                    {
                                        var row = listElement.Items[i];
                                        if (row != null)
                                        {
                                            var element = row.Properties[binding.ElementName];
                                            if (element != null)
                                            {
                                                if (element is ObdenixNumberElement obdenixNumberElement)
                                                {
                                                    // The element is cast to DataElement before its
                                                    // Value is converted to double. Only the two number
                                                    // element types are read; any other element type
                                                    // leaves the value at 0.
                                                    thresholdValue = (double)((DataElement)obdenixNumberElement).Value;
                                                }
                                                else if (element is NumberElement numberElement)
                                                {
                                                    thresholdValue = (double)((DataElement)numberElement).Value;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (!dict.TryGetValue(td, out var list))
                                {
                                    dict.Add(td, list = new List<double>());
                                }
                                // Equal values from different rows count only once, so a constant
                                // bound value still ends up with a count of one and gets a line.
                                if (!list.Contains(thresholdValue))
                                {
                                    list.Add(thresholdValue);
                                }
                                if (seg.XData < xmin)
                                {
                                    xmin = seg.XData;
                                }
                                if (seg.XData > xmax)
                                {
                                    xmax = seg.XData;
                                }

                                // When several definitions match the same segment, the last
                                // matching definition in the collection sets the brush.
                                if (td.IsConditionFulfilled(thresholdValue, seg.YData))
                                {
                                    seg.Interior = td.SegmentBrush;
                                }
                                if (!thresholdsBySegment.TryGetValue(seg, out var segmentThresholds))
                                {
                                    thresholdsBySegment.Add(seg, segmentThresholds = new Dictionary<ThresholdValueDefinition, double>());
                                }
                                // Add throws if the same definition appears twice for one segment,
                                // so the threshold collection must not hold duplicate definitions.
                                segmentThresholds.Add(td, thresholdValue);
                            }
                            // The row index advances once per segment, not once per definition, so
                            // every definition of a segment reads the same row.
                            ++i;
                        }

                        // Create threshold annotations (ThresholdValueDefinition.ShowLine property on)
                        var thresholdValuesWithShowLine = dict.Where(kvp => kvp.Value.Count == 1).ToArray();
                        // Only definitions whose value is the same on every segment are drawn
                        // here. For example, a value of 50 on every row gives one line at Y=50
                        // spanning xmin to xmax.
                        if (thresholdValuesWithShowLine.Length > 0)
                        {
                            foreach (var kvp in thresholdValuesWithShowLine)
                            {
                                // A definition with a single value but ShowLine off is still
                                // coloured above; it just gets no line.
                                if (kvp.Key.ShowLine)
                                {
                                    var yValue = kvp.Value[0];
                                    var color = kvp.Key.LineBrush;
                                    var thickness = kvp.Key.LineThickness;
                                    var colLines = chartSeries.Area.Annotations;
                                    colLines.Add(new LineAnnotation
                                    {
                                        Tag = code,
                                        X1 = xmin,
                                        X2 = xmax,
                                        Y1 = yValue,
                                        Y2 = yValue,
                                        Stroke = color,
                                        StrokeThickness = Math.Max(0d, thickness)
                                    });
                                }
                            }
                        }

                        // Update existing threshold value annotations where necessary i.e. if any two segments (chart bars / points / etc)
                        // match different threshold values that have ThresholdValueDefinition.ShowLine property enabled. For such chart
                        // segments the annotations can't be created in the code above because no single annotation can be created for the
                        // same threshold value if two different values are bound to it / if it needs to be rendered at different places
                        var haveShowLineSet = thresholdValuesWithShowLine.Select(kvp => kvp.Key).ToList();
                        // Definitions that resolved to different values on different segments
                        // can't share one line. Each such segment instead gets its own values to
                        // render.
                        foreach (var kvp in thresholdsBySegment)
                        {
                            // Segments that can't render per-segment threshold values are skipped,
                            // so those definitions draw no line for that segment.
                            if (kvp.Key is IObdenixThresholdValueSegment obdenixThresholdValueSegment)
                            {
                                var stringRep = new ThresholdValueDefinitionCollection();
                                var j = 0;
                                foreach (var td in kvp.Value)
                                {
                                    var definition = td.Key;
                                    // Definitions already drawn as a shared line are excluded here
                                    // so that the same line isn't drawn twice.
                                    if (definition.ShowLine && !haveShowLineSet.Contains(definition))
                                    {
                                        var cloned = definition.CloneWithValue(td.Value);
                                        stringRep.Add(cloned);
                                        ++j;
                                    }
                                }
                                // ThresholdValues is only assigned when at least one value
                                // applies. A segment with none keeps whatever it held before.
                                if (j > 0)
                                {
                                    obdenixThresholdValueSegment.ThresholdValues = stringRep.ToStringRepresentation();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether the chart series' <see cref="ChartSeriesBase.ItemsSource"/> property is being assigned a special source
        /// (i.e. <see cref="DateTimeSource"/> or a list element) and performs extra steps if so i.e. in case of the date time source the
        /// reference to the chart series in the date time source is updated
        /// </summary>
        /// <param name="chartSeries">The chart series to work with</param>
        /// <param name="oldValue">The old value of the <see cref="ChartSeriesBase.ItemsSource"/> property</param>
        /// <param name="newValue">The new value of the <see cref="ChartSeriesBase.ItemsSource"/> property</param>
        public static void MayHandleOtherSpecialSources(this ChartSeriesBase chartSeries, IEnumerable oldValue, IEnumerable newValue)
        {
            if (chartSeries != null)
            {
                // The series is passed to the DateTimeSource so that the source can refer back to
                // the series. oldValue is not used in this step.
                if (newValue is DateTimeSource dateTimeSource)
                {
                    dateTimeSource.ChartSeries = chartSeries;
                    return;
                }
            }
        }

        /// <summary>
        /// Checks whether the <see cref="ChartSeriesBase.ItemsSource"/> property is bound and if so whether the new source
        /// has a special type that requires conversion, i.e. when updated from Obdenix's event broker. If all conditions
        /// match then the series' bindings get rerouted to go through the <see cref="ObdenixXaml.ObdenixChartSeriesItemsSourceProperty"/>
        /// dependency property instead.
        /// </summary>
        /// <param name="chartSeries">The chart series on which to perform the operation</param>
        /// <param name="source">The source to check</param>
        /// <returns>Whether the rerouting was performed</returns>
        public static bool MayRedirectBindingForSpecialSource(this XyDataSeries chartSeries, IEnumerable source)
        {
            // Rerouting only happens for an ObjectElementCollection that reached ItemsSource
            // through a binding. A directly assigned collection returns false and is handled by
            // the caller.
            if (IsSpecialSource(source))
            {
                var bindingExpression = (chartSeries as FrameworkElement)?.GetBindingExpression(ChartSeriesBase.ItemsSourceProperty);
                if (bindingExpression != null)
                {
                    // The original member paths are saved before they are overwritten.
                    // TryConvertSpecialSource later reads them to pull values out of each item,
                    // while the series itself binds to the fixed names on the converted data
                    // points.
                    ObdenixXaml.SetObdenixChartSeriesBindingPaths(chartSeries, new string[] { chartSeries.XBindingPath, chartSeries.YBindingPath });
                    chartSeries.XBindingPath = "XValue";
                    chartSeries.YBindingPath = "YValue";
                    // The new binding goes to the Obdenix items-source property, not to
                    // ItemsSource. Updates then arrive there and can be converted before they
                    // reach the series.
                    Rebind(chartSeries, bindingExpression);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks whether the <see cref="ChartSeriesBase.ItemsSource"/> property is bound and if so whether the new source
        /// has a special type that requires conversion, i.e. when updated from Obdenix's event broker. If all conditions
        /// match then the series' bindings get rerouted to go through the <see cref="ObdenixXaml.ObdenixChartSeriesItemsSourceProperty"/>
        /// dependency property instead.
        /// </summary>
        /// <param name="chartSeries">The chart series on which to perform the operation</param>
        /// <param name="source">The source to check</param>
        /// <returns>Whether the rerouting was performed</returns>

        public static bool MayRedirectBindingForSpecialSource(this PolarRadarSeriesBase chartSeries, IEnumerable source)
        {
            if (IsSpecialSource(source))
            {
                var bindingExpression = (chartSeries as FrameworkElement)?.GetBindingExpression(ChartSeriesBase.ItemsSourceProperty);
                if (bindingExpression != null)
                {
                    ObdenixXaml.SetObdenixChartSeriesBindingPaths(chartSeries, new string[] { chartSeries.XBindingPath, chartSeries.YBindingPath });
                    chartSeries.XBindingPath = "XValue";
                    chartSeries.YBindingPath = "YValue";
                    Rebind(chartSeries, bindingExpression);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks whether the <see cref="ChartSeriesBase.ItemsSource"/> property is bound and if so whether the new source
        /// has a special type that requires conversion, i.e. when updated from Obdenix's event broker. If all conditions
        /// match then the series' bindings get rerouted to go through the <see cref="ObdenixXaml.ObdenixChartSeriesItemsSourceProperty"/>
        /// dependency property instead.
        /// </summary>
        /// <param name="chartSeries">The chart series on which to perform the operation</param>
        /// <param name="source">The source to check</param>
        /// <returns>Whether the rerouting was performed</returns>
        public static bool MayRedirectBindingForSpecialSource(this AccumulationSeriesBase chartSeries, IEnumerable source)
        {
            if (IsSpecialSource(source))
            {
                var bindingExpression = (chartSeries as FrameworkElement)?.GetBindingExpression(ChartSeriesBase.ItemsSourceProperty);
                if (bindingExpression != null)
                {
                    ObdenixXaml.SetObdenixChartSeriesBindingPaths(chartSeries, new string[] { chartSeries.XBindingPath, chartSeries.YBindingPath });
                    chartSeries.XBindingPath = "XValue";
                    chartSeries.YBindingPath = "YValue";
                    Rebind(chartSeries, bindingExpression);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks whether the <see cref="ChartSeriesBase.ItemsSource"/> property is bound and if so whether the new source
        /// has a special type that requires conversion, i.e. when updated from Obdenix's event broker. If all conditions
        /// match then the series' bindings get rerouted to go through the <see cref="ObdenixXaml.ObdenixChartSeriesItemsSourceProperty"/>
        /// dependency property instead.
        /// </summary>
        /// <param name="chartSeries">The chart series on which to perform the operation</param>
        /// <param name="source">The source to check</param>
        /// <returns>Whether the rerouting was performed</returns>
        public static bool MayRedirectBindingForSpecialSource(this HistogramSeries chartSeries, IEnumerable source)
        {
            if (IsSpecialSource(source))
            {
                var bindingExpression = (chartSeries as FrameworkElement)?.GetBindingExpression(ChartSeriesBase.ItemsSourceProperty);
                if (bindingExpression != null)
                {
                    ObdenixXaml.SetObdenixChartSeriesBindingPaths(chartSeries, new string[] { chartSeries.XBindingPath, chartSeries.YBindingPath });
                    chartSeries.XBindingPath = "XValue";
                    chartSeries.YBindingPath = "YValue";
                    Rebind(chartSeries, bindingExpression);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks whether the <see cref="ChartSeriesBase.ItemsSource"/> property is bound and if so whether the new source
        /// has a special type that requires conversion, i.e. when updated from Obdenix's event broker. If all conditions
        /// match then the series' bindings get rerouted to go through the <see cref="ObdenixXaml.ObdenixChartSeriesItemsSourceProperty"/>
        /// dependency property instead.
        /// </summary>
        /// <param name="chartSeries">The chart series on which to perform the operation</param>
        /// <param name="source">The source to check</param>
        /// <returns>Whether the rerouting was performed</returns>
        public static bool MayRedirectBindingForSpecialSource(this BubbleSeries chartSeries, IEnumerable source)
        {
            if (IsSpecialSource(source))
            {
                var bindingExpression = (chartSeries as FrameworkElement)?.GetBindingExpression(ChartSeriesBase.ItemsSourceProperty);
                if (bindingExpression != null)
                {
                    // Bubble series also save and remap the size path, giving three saved paths in
                    // the order X, Y, size.
                    ObdenixXaml.SetObdenixChartSeriesBindingPaths(chartSeries, new string[] { chartSeries.XBindingPath, chartSeries.YBindingPath, chartSeries.Size });
                    chartSeries.XBindingPath = "XValue";
                    chartSeries.YBindingPath = "YValue";
                    chartSeries.Size = "SizeValue";
                    Rebind(chartSeries, bindingExpression);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks whether the <see cref="ChartSeriesBase.ItemsSource"/> property is bound and if so whether the new source
        /// has a special type that requires conversion, i.e. when updated from Obdenix's event broker. If all conditions
        /// match then the series' bindings get rerouted to go through the <see cref="ObdenixXaml.ObdenixChartSeriesItemsSourceProperty"/>
        /// dependency property instead.
        /// </summary>
        /// <param name="chartSeries">The chart series on which to perform the operation</param>
        /// <param name="source">The source to check</param>
        /// <returns>Whether the rerouting was performed</returns>
        public static bool MayRedirectBindingForSpecialSource(this RangeSeriesBase chartSeries, IEnumerable source)
        {
            if (IsSpecialSource(source))
            {
                var bindingExpression = (chartSeries as FrameworkElement)?.GetBindingExpression(ChartSeriesBase.ItemsSourceProperty);
                if (bindingExpression != null)
                {
                    // Range series save their paths in the order X, High, Low, and the data point
                    // type reads them in that order.
                    ObdenixXaml.SetObdenixChartSeriesBindingPaths(chartSeries, new string[] { chartSeries.XBindingPath, chartSeries.High, chartSeries.Low });
                    chartSeries.XBindingPath = "XValue";
                    chartSeries.High = "HighValue";
                    chartSeries.Low = "LowValue";
                    Rebind(chartSeries, bindingExpression);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks whether the <see cref="ChartSeriesBase.ItemsSource"/> property is bound and if so whether the new source
        /// has a special type that requires conversion, i.e. when updated from Obdenix's event broker. If all conditions
        /// match then the series' bindings get rerouted to go through the <see cref="ObdenixXaml.ObdenixChartSeriesItemsSourceProperty"/>
        /// dependency property instead.
        /// </summary>
        /// <param name="chartSeries">The chart series on which to perform the operation</param>
        /// <param name="source">The source to check</param>
        /// <returns>Whether the rerouting was performed</returns>
        public static bool MayRedirectBindingForSpecialSource(this FinancialSeriesBase chartSeries, IEnumerable source)
        {
            if (IsSpecialSource(source))
            {
                var bindingExpression = (chartSeries as FrameworkElement)?.GetBindingExpression(ChartSeriesBase.ItemsSourceProperty);
                if (bindingExpression != null)
                {
                    // Financial series save their paths in the order X, Open, High, Low, Close.
                    ObdenixXaml.SetObdenixChartSeriesBindingPaths(chartSeries, new string[] { chartSeries.XBindingPath, chartSeries.Open, chartSeries.High, chartSeries.Low, chartSeries.Close });
                    chartSeries.XBindingPath = "XValue";
                    chartSeries.Open = "OpenValue";
                    chartSeries.High = "HighValue";
                    chartSeries.Low = "LowValue";
                    chartSeries.Close = "CloseValue";
                    Rebind(chartSeries, bindingExpression);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks whether the <see cref="ChartSeriesBase.ItemsSource"/> property is bound and if so whether the new source
        /// has a special type that requires conversion, i.e. when updated from Obdenix's event broker. If all conditions
        /// match then the series' bindings get rerouted to go through the <see cref="ObdenixXaml.ObdenixChartSeriesItemsSourceProperty"/>
        /// dependency property instead.
        /// </summary>
        /// <param name="chartSeries">The chart series on which to perform the operation</param>
        /// <param name="source">The source to check</param>
        /// <returns>Whether the rerouting was performed</returns>
        public static bool MayRedirectBindingForSpecialSource(this XyDataSeries3D chartSeries, IEnumerable source)
        {
            if (IsSpecialSource(source))
            {
                var bindingExpression = (chartSeries as FrameworkElement)?.GetBindingExpression(ChartSeriesBase.ItemsSourceProperty);
                if (bindingExpression != null)
                {
                    ObdenixXaml.SetObdenixChartSeriesBindingPaths(chartSeries, new string[] { chartSeries.XBindingPath, chartSeries.YBindingPath });
                    chartSeries.XBindingPath = "XValue";
                    chartSeries.YBindingPath = "YValue";
                    Rebind(chartSeries, bindingExpression);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks whether the <see cref="ChartSeriesBase.ItemsSource"/> property is bound and if so whether the new source
        /// has a special type that requires conversion, i.e. when updated from Obdenix's event broker. If all conditions
        /// match then the series' bindings get rerouted to go through the <see cref="ObdenixXaml.ObdenixChartSeriesItemsSourceProperty"/>
        /// dependency property instead.
        /// </summary>
        /// <param name="chartSeries">The chart series on which to perform the operation</param>
        /// <param name="source">The source to check</param>
        /// <returns>Whether the rerouting was performed</returns>
        public static bool MayRedirectBindingForSpecialSource(this CircularSeriesBase3D chartSeries, IEnumerable source)
        {
            if (IsSpecialSource(source))
            {
                var bindingExpression = (chartSeries as FrameworkElement)?.GetBindingExpression(ChartSeriesBase.ItemsSourceProperty);
                if (bindingExpression != null)
                {
                    ObdenixXaml.SetObdenixChartSeriesBindingPaths(chartSeries, new string[] { chartSeries.XBindingPath, chartSeries.YBindingPath });
                    chartSeries.XBindingPath = "XValue";
                    chartSeries.YBindingPath = "YValue";
                    Rebind(chartSeries, bindingExpression);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tries to convert the passed special source to a generic data point list for consumption by the chart.
        /// </summary>
        /// <param name="chartSeries">The chart series for which to create the data point list.</param>
        /// <param name="source">The source object to convert.</param>
        /// <param name="convertedSource">The converted data point list. <c>null</c> if the <paramref name="source"/> wasn't a special source or
        /// if the conversion was not successful.</param>
        /// <returns>Whether the passed special source could be converted to a generic data point list for consumption by the chart.</returns>
        public static bool TryConvertSpecialSource(this XyDataSeries chartSeries, IEnumerable source, out IEnumerable convertedSource)
        {
            // The paths come from the values saved during rerouting. If rerouting never happened,
            // the item lookup fails, the list comes back empty and it is still returned as
            // converted.
            convertedSource = IsSpecialSource(source) && chartSeries != null ? chartSeries.ToDataPointList<XyDataSeriesDataPoint>(source, ObdenixXaml.GetObdenixChartSeriesBindingPaths(chartSeries)) : null;
            return convertedSource != null;
        }

        /// <summary>
        /// Tries to convert the passed special source to a generic data point list for consumption by the chart.
        /// </summary>
        /// <param name="chartSeries">The chart series for which to create the data point list.</param>
        /// <param name="source">The source object to convert.</param>
        /// <param name="convertedSource">The converted data point list. <c>null</c> if the <paramref name="source"/> wasn't a special source or
        /// if the conversion was not successful.</param>
        /// <returns>Whether the passed special source could be converted to a generic data point list for consumption by the chart.</returns>
        public static bool TryConvertSpecialSource(this PolarRadarSeriesBase chartSeries, IEnumerable source, out IEnumerable convertedSource)
        {
            convertedSource = IsSpecialSource(source) && chartSeries != null ? chartSeries.ToDataPointList<PolarRadarSeriesDataPoint>(source, ObdenixXaml.GetObdenixChartSeriesBindingPaths(chartSeries)) : null;
            return convertedSource != null;
        }

        /// <summary>
        /// Tries to convert the passed special source to a generic data point list for consumption by the chart.
        /// </summary>
        /// <param name="chartSeries">The chart series for which to create the data point list.</param>
        /// <param name="source">The source object to convert.</param>
        /// <param name="convertedSource">The converted data point list. <c>null</c> if the <paramref name="source"/> wasn't a special source or
        /// if the conversion was not successful.</param>
        /// <returns>Whether the passed special source could be converted to a generic data point list for consumption by the chart.</returns>
        public static bool TryConvertSpecialSource(this AccumulationSeriesBase chartSeries, IEnumerable source, out IEnumerable convertedSource)
        {
            convertedSource = IsSpecialSource(source) && chartSeries != null ? chartSeries.ToDataPointList<AccumulationSeriesDataPoint>(source, ObdenixXaml.GetObdenixChartSeriesBindingPaths(chartSeries)) : null;
            return convertedSource != null;
        }

        /// <summary>
        /// Tries to convert the passed special source to a generic data point list for consumption by the chart.
        /// </summary>
        /// <param name="chartSeries">The chart series for which to create the data point list.</param>
        /// <param name="source">The source object to convert.</param>
        /// <param name="convertedSource">The converted data point list. <c>null</c> if the <paramref name="source"/> wasn't a special source or
        /// if the conversion was not successful.</param>
        /// <returns>Whether the passed special source could be converted to a generic data point list for consumption by the chart.</returns>
        public static bool TryConvertSpecialSource(this HistogramSeries chartSeries, IEnumerable source, out IEnumerable convertedSource)
        {
            convertedSource = IsSpecialSource(source) && chartSeries != null ? chartSeries.ToDataPointList<HistogramSeriesDataPoint>(source, ObdenixXaml.GetObdenixChartSeriesBindingPaths(chartSeries)) : null;
            return convertedSource != null;
        }

        /// <summary>
        /// Tries to convert the passed special source to a generic data point list for consumption by the chart.
        /// </summary>
        /// <param name="chartSeries">The chart series for which to create the data point list.</param>
        /// <param name="source">The source object to convert.</param>
        /// <param name="convertedSource">The converted data point list. <c>null</c> if the <paramref name="source"/> wasn't a special source or
        /// if the conversion was not successful.</param>
        /// <returns>Whether the passed special source could be converted to a generic data point list for consumption by the chart.</returns>
        public static bool TryConvertSpecialSource(this BubbleSeries chartSeries, IEnumerable source, out IEnumerable convertedSource)
        {
            convertedSource = IsSpecialSource(source) && chartSeries != null ? chartSeries.ToDataPointList<BubbleSeriesDataPoint>(source, ObdenixXaml.GetObdenixChartSeriesBindingPaths(chartSeries)) : null;
            return convertedSource != null;
        }

        /// <summary>
        /// Tries to convert the passed special source to a generic data point list for consumption by the chart.
        /// </summary>
        /// <param name="chartSeries">The chart series for which to create the data point list.</param>
        /// <param name="source">The source object to convert.</param>
        /// <param name="convertedSource">The converted data point list. <c>null</c> if the <paramref name="source"/> wasn't a special source or
        /// if the conversion was not successful.</param>
        /// <returns>Whether the passed special source could be converted to a generic data point list for consumption by the chart.</returns>
        public static bool TryConvertSpecialSource(this RangeSeriesBase chartSeries, IEnumerable source, out IEnumerable convertedSource)
        {
            convertedSource = IsSpecialSource(source) && chartSeries != null ? chartSeries.ToDataPointList<RangeSeriesDataPoint>(source, ObdenixXaml.GetObdenixChartSeriesBindingPaths(chartSeries)) : null;
            return convertedSource != null;
        }

        /// <summary>
        /// Tries to convert the passed special source to a generic data point list for consumption by the chart.
        /// </summary>
        /// <param name="chartSeries">The chart series for which to create the data point list.</param>
        /// <param name="source">The source object to convert.</param>
        /// <param name="convertedSource">The converted data point list. <c>null</c> if the <paramref name="source"/> wasn't a special source or
        /// if the conversion was not successful.</param>
        /// <returns>Whether the passed special source could be converted to a generic data point list for consumption by the chart.</returns>
        public static bool TryConvertSpecialSource(this FinancialSeriesBase chartSeries, IEnumerable source, out IEnumerable convertedSource)
        {
            convertedSource = IsSpecialSource(source) && chartSeries != null ? chartSeries.ToDataPointList<FinancialSeriesDataPoint>(source, ObdenixXaml.GetObdenixChartSeriesBindingPaths(chartSeries)) : null;
            return convertedSource != null;
        }

        /// <summary>
        /// Tries to convert the passed special source to a generic data point list for consumption by the chart.
        /// </summary>
        /// <param name="chartSeries">The chart series for which to create the data point list.</param>
        /// <param name="source">The source object to convert.</param>
        /// <param name="convertedSource">The converted data point list. <c>null</c> if the <paramref name="source"/> wasn't a special source or
        /// if the conversion was not successful.</param>
        /// <returns>Whether the passed special source could be converted to a generic data point list for consumption by the chart.</returns>
        public static bool TryConvertSpecialSource(this XyDataSeries3D chartSeries, IEnumerable source, out IEnumerable convertedSource)
        {
            convertedSource = IsSpecialSource(source) && chartSeries != null ? chartSeries.ToDataPointList<XyDataSeriesDataPoint>(source, ObdenixXaml.GetObdenixChartSeriesBindingPaths(chartSeries)) : null;
            return convertedSource != null;
        }

        /// <summary>
        /// Tries to convert the passed special source to a generic data point list for consumption by the chart.
        /// </summary>
        /// <param name="chartSeries">The chart series for which to create the data point list.</param>
        /// <param name="source">The source object to convert.</param>
        /// <param name="convertedSource">The converted data point list. <c>null</c> if the <paramref name="source"/> wasn't a special source or
        /// if the conversion was not successful.</param>
        /// <returns>Whether the passed special source could be converted to a generic data point list for consumption by the chart.</returns>
        public static bool TryConvertSpecialSource(this CircularSeriesBase3D chartSeries, IEnumerable source, out IEnumerable convertedSource)
        {
            // The 3D circular series reuses the XY data point type, since it saves only X and Y
            // paths.
            convertedSource = IsSpecialSource(source) && chartSeries != null ? chartSeries.ToDataPointList<XyDataSeriesDataPoint>(source, ObdenixXaml.GetObdenixChartSeriesBindingPaths(chartSeries)) : null;
            return convertedSource != null;
        }

        /// <summary>
        /// Converts the specified special source to a generic collection of values that can be used with a chart.
        /// </summary>
        /// <typeparam name="T">The type of generic items to create</typeparam>
        /// <param name="chartSeries">The chart series</param>
        /// <param name="source">The source to convert</param>
        /// <param name="propertyNames">The property names with which the resulting generic items should be filled</param>
        /// <returns>The converted source</returns>
        public static IEnumerable ToDataPointList<T>(this ChartSeriesBase chartSeries, IEnumerable source, string[] propertyNames) where T : ChartSeriesDataPoint, new()
        {
            var list = new List<T>();
            foreach (var item in source)
            {
                // Conversion stops at the first item that can't be read. The items converted so
                // far are still returned, so a partial list is possible and only one warning is
                // logged.
                if (TryGetValuesFromCustomPropertyProvider(item, propertyNames, out var propertyValues))
                {
                    var generic = new T();
                    generic.SetValues(propertyValues);
                    list.Add(generic);
                }
                else
                {
                    Log.Warning("Unable to create data point list for chart control (series type '" + ((chartSeries as object)?.GetType().Name ?? "?") + "').");
                    break;
                }
            }
            return list;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Checks whether the passed object is a special collection
        /// </summary>
        /// <param name="source">The object to check</param>
        /// <returns>Whether the object is a special collection</returns>
        private static bool IsSpecialSource(IEnumerable source)
        {
            return source is ObjectElementCollection;
        }

        /// <summary>
        /// Performs rebinding for the <see cref="ObdenixXaml.ObdenixChartSeriesItemsSourceProperty"/> dependency
        /// property on the <see cref="ChartSeriesBase.ItemsSource"/> dependency property using the data context from the specified
        /// binding expression
        /// </summary>
        /// <param name="chartSeries">The chart series to work with</param>
        /// <param name="bindingExpression">The binding expression that contains the information used to perform the rebinding</param>
        private static void Rebind(ChartSeriesBase chartSeries, BindingExpression bindingExpression)
        {
            // The new binding uses the same path as the original, but its Source is fixed to the
            // original data item. This keeps the rerouted property pointing at the same object
            // even if the DataContext later changes.
            var newBinding = new Binding(bindingExpression.ParentBinding.Path.Path)
            {
                Source = bindingExpression.DataItem,
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            BindingOperations.SetBinding(chartSeries, ObdenixXaml.ObdenixChartSeriesItemsSourceProperty, newBinding);
        }

        /// <summary>
        /// Checks whether the instance is of type <see cref="ICustomTypeDescriptor"/>, has all of the specified property names
        /// and, if so, tries to fetch property values.
        /// </summary>
        /// <param name="instance">The object to fetch the values from</param>
        /// <param name="propertyNames">The names of the properties</param>
        /// <param name="propertyValues">Gets the property values if retrieved successfully</param>
        /// <returns>Whether the instance is a <see cref="ICustomTypeDescriptor"/>, has all of the specified property names,
        /// and the values could be fetched successfully</returns>
        private static bool TryGetValuesFromCustomPropertyProvider(object instance, string[] propertyNames, out object[] propertyValues)
        {
            // Only items that describe themselves through ICustomTypeDescriptor are read. A null
            // or empty list of names fails every item.
            if (instance is ICustomTypeDescriptor customTypeDescriptor && propertyNames?.Length > 0)
            {
                propertyValues = new object[propertyNames.Length];
                var i = 0;
                // i is declared outside the loop so that, after a break, the check below can tell
                // whether every name was resolved.
                for (; i < propertyNames.Length; i++)
                {
                    var name = propertyNames[i];
                    if (name == null || string.IsNullOrWhiteSpace(name))
                    {
                        break;
                    }
                    // Properties are looked up by name through the descriptor. A name the
                    // descriptor doesn't know ends the loop and makes the whole item fail.
                    var pd = customTypeDescriptor.GetProperties()[name];
                    if (pd == null)
                    {
                        break;
                    }
                    var val = pd?.GetValue(instance);
                    // Infinite values and values that aren't doubles in double-typed properties
                    // become NaN, so an infinite Y doesn't reach the chart as a number. Values of
                    // other property types are passed through as they are.
                    if (pd.PropertyType == typeof(double))
                    {
                        if (!(val is double) || double.IsInfinity((double)val))
                        {
                            // Fix invalid double
                            val = double.NaN;
                        }
                    }
                    propertyValues[i] = val;
                }
                if (i == propertyNames.Length)
                {
                    return true;
                }
            }
            propertyValues = null;
            return false;
        }

        #endregion

    }
}
