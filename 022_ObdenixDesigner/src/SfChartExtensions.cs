/*
 * Pushes a designer chart model onto a Syncfusion SfChart. UpdateFromModel records the model in
 * ObjectContext, then reuses or replaces the primary axis, secondary axis and legend. Each typed
 * UpdateAxis overload first applies the shared ChartAxis settings (font style, labels, header,
 * line styles, strip lines), then sets its own interval or range values, and returns the same axis
 * so the caller can assign it back. Axis label templates are built by parsing XAML text inside an
 * ObjectContext scope that holds the package and a flag for whether the axis is primary.
 * UpdateArea, CleanSeries and UpdateFromModel run their bodies through TryRun and do nothing on a
 * null chart.
 */
using Obdenix.Designer.Controls.Runtime;
using Obdenix.Runtime.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Syncfusion.UI.Xaml.Charts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;

namespace Obdenix.Designer
{
  internal static class SfChartExtensions
  {
    /// <summary>
    /// Looks up the chart's non-public instance UpdateArea overload that takes one bool, and
    /// invokes it with true; if no such method is found, GetMethod returns null and the ?. skips
    /// the call.
    /// </summary>
    public static void UpdateArea(this SfChart value) => value?.TryRun(() =>
    {
      typeof(SfChart)
        .GetMethod("UpdateArea", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(bool) }, null)?
        .Invoke(value, new object[] { true });
    });

    public static void CleanSeries(this SfChart value) => value?.TryRun(() =>
    {
      if (value.Series.Count > 0)
      {
        // The loop walks a ToArray copy because Remove changes Series while it runs. An
        // ItemsSource binding is cleared before its series is removed.
        foreach (var series in value.Series.ToArray())
        {
          if (BindingOperations.IsDataBound(series, ChartSeriesBase.ItemsSourceProperty))
            BindingOperations.ClearBinding(series, ChartSeriesBase.ItemsSourceProperty);
          // A Remove that throws is swallowed so the other series are still processed; the Clear
          // below then empties whatever is left.
          try
          {
            value.Series.Remove(series);
          }
          catch
          {
          }
        }
      }
      value.Series.Clear();
    });

    /// <summary>
    /// Applies the project's style named <paramref name="font"/> to the chart's text, as the axes
    /// apply theirs; a blank name changes nothing.
    /// </summary>
    public static void SetFontStyle(this SfChart value, string font)
    {
      if (font.IsNotNullOrEmpty())
      {
        // With no package or no style of that name, a null style is passed on as is.
        var style = ObdenixProject.Package?.Styles[font]?.ToStyle();
        XamlHelper.UpdateStylePropertiesForControl(value, style);
      }
    }

    public static void UpdateFromModel(this SfChart value, SfChartInfo model)
      => value?.TryRun(() =>
      {
        if (model is not null)
        {
          // The model is stored before any axis is touched, so it is already in ObjectContext when
          // the axis updates and label-template parsing run.
          ObjectContext.Set(ObjectContextID.ChartModel, model);
          value.UpdatePrimaryAxis(model);
          value.UpdateSecondaryAxis(model);
          value.UpdateLegend(model);
        }
      });

    public static void UpdatePrimaryAxis(this SfChart value, SfChartInfo model)
    {
      // A DateTimeCategory model gets a DateTimeAxis only when its info is date-time info with
      // TimeAxis set; otherwise category info gets a CategoryAxis. Any other combination of type
      // and info leaves PrimaryAxis unchanged.
      if (model.PrimaryAxisType == SfChartAxisInfoTypes.DateTimeCategory)
      {
        if (model.PrimaryAxis is SfChartDateTimeCategoryAxisInfo dateTimeAxis && dateTimeAxis.TimeAxis)
        {
          // An existing axis of the right type is reused, so settings UpdateAxis does not touch
          // are kept; an axis of another type is replaced by a new one.
          var xAxis = (value.PrimaryAxis as DateTimeAxis) ?? new DateTimeAxis();
          value.PrimaryAxis = xAxis.UpdateAxis(dateTimeAxis, true);
        }
        else if (model.PrimaryAxis is SfChartCategoryAxisInfo catAxis)
        {
          var xAxis = (value.PrimaryAxis as CategoryAxis) ?? new CategoryAxis();
          value.PrimaryAxis = xAxis.UpdateAxis(catAxis, true);
        }
      }
      else if (model.PrimaryAxisType == SfChartAxisInfoTypes.Numerical
          && model.PrimaryAxis is SfChartNumericalAxisInfo numAxis0)
      {
        // A new axis is created as ObdenixNumericalAxis, but any existing NumericalAxis is reused
        // as is.
        var xAxis = (value.PrimaryAxis as NumericalAxis) ?? new ObdenixNumericalAxis();
        value.PrimaryAxis = xAxis.UpdateAxis(numAxis0, true);
      }
    }

    public static void UpdateSecondaryAxis(this SfChart value, SfChartInfo model)
    {
      // Only numerical secondary axes are handled; any other type leaves SecondaryAxis as it is.
      // Passing false marks the axis as secondary for label-template building.
      if (model.SecondaryAxisType == SfChartAxisInfoTypes.Numerical
          && model.SecondaryAxis is SfChartNumericalAxisInfo numAxis)
      {
        var xAxis = (value.SecondaryAxis as NumericalAxis) ?? new ObdenixNumericalAxis();
        value.SecondaryAxis = xAxis.UpdateAxis(numAxis, false);
      }
    }

    /// <summary>
    /// Each typed overload checks both arguments for null and casts to ChartAxis to reach the
    /// shared overload, then returns the same instance, which may be null.
    /// </summary>
    private static CategoryAxis UpdateAxis(this CategoryAxis categoryAxis, SfChartCategoryAxisInfo categoryAxisInfo, bool primary)
    {
      if (categoryAxis is not null && categoryAxisInfo is not null)
      {
        ((ChartAxis)categoryAxis).UpdateAxis(categoryAxisInfo, primary);
      }
      return categoryAxis;
    }

    private static DateTimeAxis UpdateAxis(this DateTimeAxis dateTimeAxis, SfChartDateTimeCategoryAxisInfo dateTimeAxisInfo, bool primary)
    {
      if (dateTimeAxis is not null && dateTimeAxisInfo is not null)
      {
        ((ChartAxis)dateTimeAxis).UpdateAxis(dateTimeAxisInfo, primary);
        // The interval unit and the interval come from the info after the shared settings are
        // applied.
        dateTimeAxis.IntervalType = dateTimeAxisInfo.TimeAxisUnit.ToDateTimeIntervalType();
        dateTimeAxis.Interval = dateTimeAxisInfo.TimeAxisInterval;
      }
      return dateTimeAxis;
    }

    private static NumericalAxis UpdateAxis(this NumericalAxis numericalAxis, SfChartNumericalAxisInfo numericalAxisInfo, bool primary)
    {
      if (numericalAxis is not null && numericalAxisInfo is not null)
      {
        ((ChartAxis)numericalAxis).UpdateAxis(numericalAxisInfo, primary);
        // The range and interval values are copied straight from the info after the shared
        // settings are applied.
        numericalAxis.Minimum = numericalAxisInfo.Minimum;
        numericalAxis.Maximum = numericalAxisInfo.Maximum;
        numericalAxis.Interval = numericalAxisInfo.Interval;
        numericalAxis.StartRangeFromZero = numericalAxisInfo.StartRangeFromZero;
      }
      return numericalAxis;
    }

    /// <summary>
    /// The info is not null-checked here; the typed overloads check it first. A font style is
    /// applied only when a font is named, so a blank font leaves earlier style values on the axis.
    /// A blank LabelFont clears both LabelStyle and LabelTemplate; otherwise a template is built
    /// from the info. An empty Header becomes null, and a missing rotation angle becomes 0.
    /// PlotOffset is only written when it has a value, so the old offset stays otherwise.
    /// </summary>
    private static void UpdateAxis(this ChartAxis chartAxis, SfChartAxisInfo chartAxisInfo, bool primary)
    {
      if (chartAxisInfo.Font.IsNotNullOrEmpty())
      {
        var style = ObdenixProject.Package?.Styles[chartAxisInfo.Font]?.ToStyle();
        XamlHelper.UpdateStylePropertiesForControl(chartAxis, style);
      }
      if (chartAxisInfo.LabelFont.IsNullOrWhiteSpace())
      {
        chartAxis.LabelStyle = null;
        chartAxis.LabelTemplate = null;
      }
      else chartAxis.UpdateAxisLabelTemplate(chartAxisInfo, primary);
      chartAxis.Header = chartAxisInfo.Header.IsNullOrEmpty() ? null : chartAxisInfo.Header;
      chartAxis.LabelRotationAngle = chartAxisInfo.LabelRotationAngle ?? 0;
      chartAxis.LabelsPosition = chartAxisInfo.LabelPosition.ToAxisElementPosition();
      chartAxis.LabelsIntersectAction = chartAxisInfo.LabelIntersectAction.ToAxisLabelsIntersectAction();
      chartAxis.OpposedPosition = chartAxisInfo.OpposedPosition;
      if (chartAxisInfo.PlotOffset.HasValue)
        chartAxis.PlotOffset = chartAxisInfo.PlotOffset.Value;
      chartAxis.UpdateAxisMajorGridLineStyle(chartAxisInfo);
      chartAxis.UpdateAxisMajorTickLineStyle(chartAxisInfo);
      chartAxis.UpdateAxisLineStyle(chartAxisInfo);
      chartAxis.Visibility = chartAxisInfo.Visibility ? Visibility.Visible : Visibility.Collapsed;
      (chartAxis as ChartAxisBase2D).UpdateAxisStripLines(chartAxisInfo);
    }

    /// <summary>
    /// A fresh Line style replaces the previous one each time. When grid lines are shown, the
    /// stroke is set only if a color string is given, and a negative thickness becomes 1.0 (for
    /// example, -1 gives 1.0, while 2 stays 2). Hidden grid lines get thickness 0.0 rather than
    /// being removed.
    /// </summary>
    private static void UpdateAxisMajorGridLineStyle(this ChartAxis chartAxis, SfChartAxisInfo chartAxisInfo)
    {
      var majorGridsLineStyle = new Style(typeof(System.Windows.Shapes.Line));
      if (chartAxisInfo.ShowGridLines)
      {
        if (chartAxisInfo.GridlinesStroke.IsNotNullOrEmpty())
        {
          var gridlinesStroke = new BrushConverter();
          majorGridsLineStyle.Setters.Add(new Setter(System.Windows.Shapes.Line.StrokeProperty, gridlinesStroke.ConvertFromString(chartAxisInfo.GridlinesStroke) as Brush));
        }
        majorGridsLineStyle.Setters.Add(new Setter(System.Windows.Shapes.Line.StrokeThicknessProperty, chartAxisInfo.GridlinesStrokeThickness < 0 ? 1.0 : chartAxisInfo.GridlinesStrokeThickness));
      }
      else majorGridsLineStyle.Setters.Add(new Setter(System.Windows.Shapes.Line.StrokeThicknessProperty, 0.0));
      chartAxis.MajorGridLineStyle = majorGridsLineStyle;
    }

    /// <summary>
    /// Tick lines and the axis line below read the same LineStroke and LineStrokeThickness, so both
    /// are drawn alike; each one gets its own Style instance. A negative thickness again becomes
    /// 1.0.
    /// </summary>
    private static void UpdateAxisMajorTickLineStyle(this ChartAxis chartAxis, SfChartAxisInfo chartAxisInfo)
    {
      var majorTicksLineStyle = new Style(typeof(System.Windows.Shapes.Line));
      if (chartAxisInfo.LineStroke.IsNotNullOrEmpty())
      {
        var lineStroke = new BrushConverter();
        majorTicksLineStyle.Setters.Add(new Setter(System.Windows.Shapes.Line.StrokeProperty, lineStroke.ConvertFromString(chartAxisInfo.LineStroke) as Brush));
      }
      majorTicksLineStyle.Setters.Add(new Setter(System.Windows.Shapes.Line.StrokeThicknessProperty, chartAxisInfo.LineStrokeThickness < 0 ? 1.0 : chartAxisInfo.LineStrokeThickness));
      chartAxis.MajorTickLineStyle = majorTicksLineStyle;
    }

    private static void UpdateAxisLineStyle(this ChartAxis chartAxis, SfChartAxisInfo chartAxisInfo)
    {
      var majorTicksLineStyle = new Style(typeof(System.Windows.Shapes.Line));
      if (chartAxisInfo.LineStroke.IsNotNullOrEmpty())
      {
        var lineStroke = new BrushConverter();
        majorTicksLineStyle.Setters.Add(new Setter(System.Windows.Shapes.Line.StrokeProperty, lineStroke.ConvertFromString(chartAxisInfo.LineStroke) as Brush));
      }
      majorTicksLineStyle.Setters.Add(new Setter(System.Windows.Shapes.Line.StrokeThicknessProperty, chartAxisInfo.LineStrokeThickness < 0 ? 1.0 : chartAxisInfo.LineStrokeThickness));
      chartAxis.AxisLineStyle = majorTicksLineStyle;
    }

    private static void UpdateAxisLabelTemplate(this ChartAxis chartAxis, SfChartAxisInfo chartAxisInfo, bool primary)
    {
      // The package and the primary flag are set only inside this scope, which ends at the using
      // block, so they are available while XamlReader parses the template text.
      using (ObjectContext.BeginScope(true))
      {
        ObjectContext.Set(ObdenixProject.Package);
        ObjectContext.Set(ObjectContextID.ChartAxisPrimary, primary);
        var strReader = new StringReader(chartAxisInfo.CreateLabelTemplate());
        DataTemplate template = null;
        using (var xmlReader = XmlReader.Create(strReader))
        {
          // If the parsed root is not a DataTemplate, the as cast yields null, and LabelTemplate
          // is set to null.
          template = XamlReader.Load(xmlReader) as DataTemplate;
        }
        chartAxis.LabelTemplate = template;
      }
    }
    private static void UpdateAxisStripLines(this ChartAxisBase2D chartAxis, SfChartAxisInfo chartAxisInfo)
    {
      if ((chartAxis is not null) && (chartAxisInfo is not null))
      {
        // Strip lines are replaced only when the info lists at least one; a null or empty list
        // leaves the axis's existing strip lines in place.
        if ((chartAxisInfo.StripLines?.Count ?? 0) > 0)
        {
          var colorConverter = new BrushConverter();
          chartAxis.StripLines.Clear();
          foreach (var stripLineInfo in chartAxisInfo.StripLines)
          {
            var stripLine = new ChartStripLine();
            stripLine.Start = stripLineInfo.Start;
            stripLine.Width = stripLineInfo.Width;
            if (!stripLineInfo.Background.IsNullOrEmpty())
              stripLine.Background = colorConverter.ConvertFromString(stripLineInfo.Background) as System.Windows.Media.Brush;
            if (!stripLineInfo.Label.IsNullOrEmpty())
              stripLine.Label = stripLineInfo.Label;
            if (stripLineInfo.LabelAngle.HasValue)
              stripLine.LabelAngle = stripLineInfo.LabelAngle.Value;
            // Both alignments are cast from the info by numeric value.
            stripLine.LabelVerticalAlignment = (System.Windows.VerticalAlignment)stripLineInfo.LabelVerticalAlignment;
            stripLine.LabelHorizontalAlignment = (System.Windows.HorizontalAlignment)stripLineInfo.LabelHorizontalAlignment;
            // The strip line is added to the axis before its repeat and border values are set.
            chartAxis.StripLines.Add(stripLine);
            if (stripLineInfo.RepeatEvery.HasValue)
              stripLine.RepeatEvery = stripLineInfo.RepeatEvery.Value;
            if (stripLineInfo.RepeatUntil.HasValue)
              stripLine.RepeatUntil = stripLineInfo.RepeatUntil.Value;
            if (stripLineInfo.BorderThickness.HasValue)
              stripLine.BorderThickness = new Thickness(stripLineInfo.BorderThickness.Value);
            if (!stripLineInfo.BorderBrush.IsNullOrEmpty())
              stripLine.BorderBrush = colorConverter.ConvertFromString(stripLineInfo.BorderBrush) as System.Windows.Media.Brush;
          }
        }
      }
    }

    /// <summary>
    /// When ShowLegend is set, an existing ChartLegend is reused or a new one is made; otherwise
    /// Legend is set to null. Non-positive sizes become 0 (for example, IconWidth -5 gives 0).
    /// Margin, corner radius and border thickness apply one value to every side, and empty color
    /// strings give null brushes.
    /// </summary>
    public static void UpdateLegend(this SfChart value, SfChartInfo model)
    {
      var colorConverter = new BrushConverter();
      var legendInfo = model.Legend;
      if (legendInfo != null && model.Legend.ShowLegend)
      {
        var legend = (value.Legend as ChartLegend) ?? new ChartLegend();
        if (legendInfo.Font.IsNotNullOrEmpty())
        {
          var style = ObdenixProject.Package?.Styles[legendInfo.Font]?.ToStyle();
          XamlHelper.UpdateStylePropertiesForControl(legend, style);
        }
        legend.IconWidth = legendInfo.IconWidth > 0 ? legendInfo.IconWidth : 0;
        legend.IconHeight = legendInfo.IconHeight > 0 ? legendInfo.IconHeight : 0;
        legend.Background = legendInfo.Background.IsNullOrEmpty() ? null : (Brush)colorConverter.ConvertFromString(legendInfo.Background);
        legend.Margin = legendInfo.Margin > 0 ? new Thickness(legendInfo.Margin) : new Thickness(0);
        legend.CornerRadius = legendInfo.CornerRadius > 0 ? new CornerRadius(legendInfo.CornerRadius) : new CornerRadius(0);
        legend.BorderBrush = legendInfo.BorderBrush.IsNullOrEmpty() ? null : (Brush)colorConverter.ConvertFromString(legendInfo.BorderBrush);
        legend.BorderThickness = legendInfo.BorderThickness > 0 ? new Thickness(legendInfo.BorderThickness) : new Thickness(0);
        value.Legend = legend;
      }
      else
      {
        value.Legend = null;
      }
    }
  }
}
