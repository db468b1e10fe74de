/*
 * Colours each column of a series by threshold bands and can draw a line at the matched threshold.
 * ThresholdValues text is parsed into a value-to-brush map when the control template is applied
 * and again on each later change; changes made before that take effect only through
 * OnApplyTemplate. CreateSegments lets the base build the columns, removes its own earlier line
 * annotations, and for each column picks the first map entry whose key is at least the column's Y
 * value. Changes to the line settings only ask the chart area to update. Data-source changes may
 * be redirected through special-source conversion.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Designer.Helpers;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer.Controls.Runtime;

public class ObdenixThresholdColumnSeries : ColumnSeries, IObdenixChartSeries
{
    /// <summary>
    /// Null when no thresholds are set; CreateSegments then leaves column fills as the base set
    /// them.
    /// </summary>
    private IDictionary<double, Brush> _thresholdValuesMap;

    public static readonly DependencyProperty ThresholdValuesProperty = DependencyProperty.Register("ThresholdsValue", typeof(string),
        typeof(ObdenixThresholdColumnSeries), new PropertyMetadata(string.Empty, OnThresholdValuesPropertyChanged));
    public string ThresholdValues
    {
        get { return (string)GetValue(ThresholdValuesProperty); }
        set { SetValue(ThresholdValuesProperty, value); }
    }

    private static void OnThresholdValuesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixThresholdColumnSeries)d).OnThresholdValuesChanged((string)e.OldValue, (string)e.NewValue);
    }

    protected virtual void OnThresholdValuesChanged(string oldValue, string newValue)
    {
        // Before the template is applied the map is not touched here; OnApplyTemplate parses the
        // current value itself.
        if(TemplateApplied)
        {
            UpdateThresholdValues(newValue);
            UpdateArea();
        }
    }

    public static readonly DependencyProperty ShowThresholdLineProperty = DependencyProperty.Register("ShowThresholdLine", typeof(bool),
        typeof(ObdenixThresholdColumnSeries), new PropertyMetadata(false, OnShowThresholdLinePropertyChanged));
    public bool ShowThresholdLine
    {
        get { return (bool)GetValue(ShowThresholdLineProperty); }
        set { SetValue(ShowThresholdLineProperty, value); }
    }

    private static void OnShowThresholdLinePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixThresholdColumnSeries)d).OnShowThresholdLineChanged((bool)e.OldValue, (bool)e.NewValue);
    }

    protected virtual void OnShowThresholdLineChanged(bool oldValue, bool newValue)
    {
        if(TemplateApplied)
        {
            UpdateArea();
        }
    }

    public static readonly DependencyProperty ThresholdLineBrushProperty = DependencyProperty.Register("ThresholdLineBrush", typeof(Brush),
        typeof(ObdenixThresholdColumnSeries), new PropertyMetadata(null, OnThresholdLineBrushPropertyChanged));
    public Brush ThresholdLineBrush
    {
        get { return (Brush)GetValue(ThresholdLineBrushProperty); }
        set { SetValue(ThresholdLineBrushProperty, value); }
    }

    private static void OnThresholdLineBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixThresholdColumnSeries)d).OnThresholdLineBrushChanged((Brush)e.OldValue, (Brush)e.NewValue);
    }

    protected virtual void OnThresholdLineBrushChanged(Brush oldValue, Brush newValue)
    {
        if(TemplateApplied)
        {
            UpdateArea();
        }
    }

    public static readonly DependencyProperty ThresholdLineThicknessProperty = DependencyProperty.Register("ThresholdLineThickness", typeof(double),
        typeof(ObdenixThresholdColumnSeries), new PropertyMetadata(3.0d, OnThresholdLineThicknessPropertyChanged));
    public double ThresholdLineThickness
    {
        get { return (double)GetValue(ThresholdLineThicknessProperty); }
        set { SetValue(ThresholdLineThicknessProperty, value); }
    }

    private static void OnThresholdLineThicknessPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixThresholdColumnSeries)d).OnThresholdLineThicknessChanged((double)e.OldValue, (double)e.NewValue);
    }

    protected virtual void OnThresholdLineThicknessChanged(double oldValue, double newValue)
    {
        if(TemplateApplied)
        {
            UpdateArea();
        }
    }

    /// <summary>
    /// Hides the base indexer; a segment that isn't a ColumnSegment comes back as null.
    /// </summary>
    public new ColumnSegment this[int index] => Segments[index] as ColumnSegment;

    #region Internal members

    /// <summary>
    /// Set at the end of OnApplyTemplate; every change callback checks it before parsing or asking
    /// the area to update.
    /// </summary>
    protected bool TemplateApplied { get; set; }
    protected ChartSeriesPanel SeriesPanel { get; set; }
    protected ChartAdornmentPresenter AdornmentPresenter { get; set; }

    static ObdenixThresholdColumnSeries()
    {
        // Makes the series look up its default style under its own type rather than under
        // ColumnSeries.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ObdenixThresholdColumnSeries),
                new FrameworkPropertyMetadata(typeof(ObdenixThresholdColumnSeries)));
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Template parts are looked up by name; a missing part leaves the property null.
        SeriesPanel = GetTemplateChild("seriesPanel") as ChartSeriesPanel;
        AdornmentPresenter = GetTemplateChild("adornmentPresenter") as ChartAdornmentPresenter;

        // Parsed before TemplateApplied is set, so values assigned before the template existed are
        // picked up here.
        UpdateThresholdValues(ThresholdValues);

        TemplateApplied = true;
    }

    /// <summary>
    /// An empty or null string clears the map, so clearing the text removes the colouring.
    /// </summary>
    protected virtual void UpdateThresholdValues(string value)
    {
        // A whitespace-only string is not empty, so it still goes to the parser.
        if(!value.IsNullOrEmpty())
        {
            _thresholdValuesMap = SfChartHelper.ParseAndConvertThresholdValuesToColorBrushMap(value);
        }
        else
        {
            _thresholdValuesMap = null;
        }
    }

    protected virtual void UpdateArea()
    {
        Area.UpdateArea();
    }

    public override void CreateSegments()
    {
        base.CreateSegments();

        // Annotations carrying the -18872 tag are the ones this series added earlier. They are
        // gathered into a list first so Area.Annotations isn't changed while it is being
        // enumerated.
        List<Annotation> annotationsToRemove = [];
        foreach(var annotation in Area.Annotations.Where(a => a.Tag is -18872))
        {
            annotationsToRemove.Add(annotation);
        }
        foreach(var annotation in annotationsToRemove)
        {
            Area.Annotations.Remove(annotation);
        }

        if(_thresholdValuesMap != null && _thresholdValuesMap.Count > 0)
        {
            bool showThresholdsLines = ShowThresholdLine;

            var columnSegments = Segments.OfType<ColumnSegment>();

            foreach(var columnSegment in columnSegments)
            {
                foreach(var thresholdValueAndBrush in _thresholdValuesMap)
                {
                    // Entries are tried in the map's enumeration order, and the first key at or
                    // above the column's value wins. With entries 10 then 20, a column at 15 skips
                    // 10 and takes the brush for 20; a column at 25 matches neither and keeps its
                    // base fill.
                    if(columnSegment.YData <= thresholdValueAndBrush.Key)
                    {
                        columnSegment.Interior = thresholdValueAndBrush.Value;
                        // Without lines, the first match ends the inner loop right after the fill
                        // is set.
                        if(!showThresholdsLines)
                        {
                            break;
                        }
                        var collection = Area.Annotations;
                        // Each matched column adds one line at its key, running in X from -1 to
                        // the number of segments; ThresholdLineBrush overrides the band brush when
                        // set.
                        var lineAnnotation = new LineAnnotation
                        {
                            Tag = -18872,
                            X1 = -1,
                            X2 = Segments.Count,
                            Y1 = thresholdValueAndBrush.Key,
                            Y2 = thresholdValueAndBrush.Key,
                            StrokeThickness = ThresholdLineThickness,
                            Stroke = ThresholdLineBrush ?? thresholdValueAndBrush.Value
                        };
                        collection.Add(lineAnnotation);
                        break;
                    }
                }
            }
        }
    }

    protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
    {
        // When the helper reports that the source was redirected, the base handler is skipped.
        if(this.MayRedirectBindingForSpecialSource(newValue))
        {
            return;
        }

        base.OnDataSourceChanged(oldValue, newValue);
    }

    /// <summary>
    /// Empty override, so mouse movement over the series does no base processing.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e) { }

    public void UpdateFromSpecialSource(IEnumerable newValue)
    {
        // ItemsSource is left unchanged when conversion fails.
        if(this.TryConvertSpecialSource(newValue, out var converted))
        {
            ItemsSource = converted;
        }
    }

    #endregion
}
