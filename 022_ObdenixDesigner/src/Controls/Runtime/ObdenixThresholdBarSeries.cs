/*
 * Bar series that colours each bar from a threshold map parsed from the ThresholdValues text, and
 * can draw horizontal annotation lines at the matched thresholds. The text is parsed in
 * OnApplyTemplate and again on each later change, and the threshold and line settings then request
 * an area update. CreateSegments first removes every annotation carrying TagValue. It then gives
 * each bar the brush of the first map entry whose key is at or above the bar's value and, when
 * lines are enabled, adds a tagged line at that key.
 */
using Obdenix.Designer.Helpers;
using Obdenix.Runtime.Controls;
using Syncfusion.UI.Xaml.Charts;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Obdenix.Designer.Controls.Runtime;

public class ObdenixThresholdBarSeries : BarSeries, IObdenixChartSeries
{
    #region ThresholdValues DependencyProperty

    public static readonly DependencyProperty ThresholdValuesProperty =
        DependencyProperty.Register("ThresholdsValue", typeof(string), typeof(ObdenixThresholdBarSeries),
            new PropertyMetadata(string.Empty, OnThresholdValuesPropertyChanged));

    public string ThresholdValues
    {
        get { return (string)GetValue(ThresholdValuesProperty); }
        set { SetValue(ThresholdValuesProperty, value); }
    }

    private static void OnThresholdValuesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixThresholdBarSeries)d).OnThresholdValuesChanged((string)e.OldValue, (string)e.NewValue);
    }

    /// <summary>
    /// The map is rebuilt before the area update so the update sees the new thresholds; before the
    /// template is applied nothing happens here, and OnApplyTemplate parses the text instead.
    /// </summary>
    protected virtual void OnThresholdValuesChanged(string oldValue, string newValue)
    {
        if (TemplateApplied)
        {
            UpdateThresholdValues(newValue);
            UpdateArea();
        }
    }

    #endregion

    #region ShowThresholdLine Dependency property

    public static readonly DependencyProperty ShowThresholdLineProperty = DependencyProperty.Register(
        "ShowThresholdLine", typeof(bool), typeof(ObdenixThresholdBarSeries),
        new PropertyMetadata(false, OnShowThresholdLinePropertyChanged));

    public bool ShowThresholdLine
    {
        get { return (bool)GetValue(ShowThresholdLineProperty); }
        set { SetValue(ShowThresholdLineProperty, value); }
    }

    private static void OnShowThresholdLinePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixThresholdBarSeries)d).OnShowThresholdLineChanged((bool)e.OldValue, (bool)e.NewValue);
    }

    /// <summary>
    /// CreateSegments is what reads this flag; this handler only requests an area update once the
    /// template exists.
    /// </summary>
    protected virtual void OnShowThresholdLineChanged(bool oldValue, bool newValue)
    {
        if (TemplateApplied)
        {
            UpdateArea();
        }
    }

    #endregion

    #region ThresholdLineBrush DependencyProperty

    /// <summary>
    /// Null by default, in which case each line takes the brush of its own threshold.
    /// </summary>
    public static readonly DependencyProperty ThresholdLineBrushProperty =
        DependencyProperty.Register("ThresholdLineBrush", typeof(Brush), typeof(ObdenixThresholdBarSeries),
            new PropertyMetadata(null, OnThresholdLineBrushPropertyChanged));

    public Brush ThresholdLineBrush
    {
        get { return (Brush)GetValue(ThresholdLineBrushProperty); }
        set { SetValue(ThresholdLineBrushProperty, value); }
    }

    private static void OnThresholdLineBrushPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixThresholdBarSeries)d).OnThresholdLineBrushChanged((Brush)e.OldValue, (Brush)e.NewValue);
    }

    protected virtual void OnThresholdLineBrushChanged(Brush oldValue, Brush newValue)
    {
        if (TemplateApplied)
        {
            UpdateArea();
        }
    }

    #endregion

    #region ThresholdLineThickness DependencyProperty

    public static readonly DependencyProperty ThresholdLineThicknessProperty =
        DependencyProperty.Register("ThresholdLineThickness", typeof(double), typeof(ObdenixThresholdBarSeries),
            new PropertyMetadata(3d, OnThresholdLineThicknessPropertyChanged));

    public double ThresholdLineThickness
    {
        get { return (double)GetValue(ThresholdLineThicknessProperty); }
        set { SetValue(ThresholdLineThicknessProperty, value); }
    }

    private static void OnThresholdLineThicknessPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixThresholdBarSeries)d).OnThresholdLineThicknessChanged((double)e.OldValue, (double)e.NewValue);
    }

    protected virtual void OnThresholdLineThicknessChanged(double oldValue, double newValue)
    {
        if (TemplateApplied)
        {
            UpdateArea();
        }
    }

    #endregion

    #region Private Members

    /// <summary>
    /// Marks the annotations that CreateSegments adds so that its next run can find and remove
    /// them; the same value is used by every instance of this class.
    /// </summary>
    private const int TagValue = -18872;

    /// <summary>
    /// Maps a threshold value to a brush; it is null when the text is empty, and it is searched in
    /// the dictionary's enumeration order.
    /// </summary>
    private IDictionary<double, Brush> _thresholdValuesMap;

    #endregion

    #region ChartSegments Properties

    /// <summary>
    /// Returns null when the segment at that index is not a BarSegment; an index out of range fails
    /// in the Segments collection.
    /// </summary>
    public BarSegment this[int index] => Segments[index] as BarSegment;

    #endregion

    #region Template Properties

    protected bool TemplateApplied { get; set; }

    /// <summary>
    /// Filled from template parts in OnApplyTemplate; it is null when the template has no part of
    /// that name and type.
    /// </summary>
    protected ChartSeriesPanel SeriesPanel { get; set; }

    protected ChartAdornmentPresenter AdornmentPresenter { get; set; }

    #endregion

    #region Theme styling

    static ObdenixThresholdBarSeries()
    {
        // Makes WPF look up a style keyed to this class instead of the BarSeries one.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ObdenixThresholdBarSeries),
            new FrameworkPropertyMetadata(typeof(ObdenixThresholdBarSeries)));
    }

    #endregion

    #region Overriden Methods

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        SeriesPanel = GetTemplateChild("seriesPanel") as ChartSeriesPanel;
        AdornmentPresenter = GetTemplateChild("adornmentPresenter") as ChartAdornmentPresenter;

        // Parsed before TemplateApplied is set, so thresholds assigned before the template
        // existed, which the change handler skipped, are picked up here.
        UpdateThresholdValues(ThresholdValues);

        TemplateApplied = true;
    }

    #endregion

    #region Methods

    /// <summary>
    /// An empty or null value clears the map, so clearing the text clears the colours.
    /// </summary>
    protected virtual void UpdateThresholdValues(string value)
    {
        if (!StringExtensions.IsNullOrEmpty(value))
        {
            // The returned map replaces the previous one entirely; the parsing rules are in
            // SfChartHelper.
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

    #endregion

    #region ChartSegment handling

    public override void CreateSegments()
    {
        base.CreateSegments();

        List<Annotation> annotationToRemove = new List<Annotation>();

        // Matches are collected into a list first, because removing from Area.Annotations while
        // the Where query enumerates it would change the collection mid-enumeration.
        foreach (Annotation annot in Area.Annotations.Where(a => a.Tag is int n && n == TagValue))
        {
            annotationToRemove.Add(annot);
        }

        foreach (Annotation annnotation in annotationToRemove)
        {
            Area.Annotations.Remove(annnotation);
        }

        // With no thresholds, the old lines have still been removed above, and bars keep the
        // interior the base gave them.
        if (_thresholdValuesMap != null && _thresholdValuesMap.Count > 0)
        {
            bool showThresholdLine = ShowThresholdLine;
            foreach (BarSegment segment in Segments.OfType<BarSegment>())
            {
                // The first entry whose key is at or above the bar's value wins, and break ends
                // the search. With entries 10→green then 20→red, a bar of 15 fails 15 <= 10,
                // passes 15 <= 20 and turns red; a bar of 25 matches nothing and keeps its base
                // interior.
                foreach (var threshold in _thresholdValuesMap)
                {
                    
                    if (segment.YData <= threshold.Key)
                    {
                        segment.Interior = threshold.Value;

                        if (showThresholdLine)
                        {
                            var anns = Area.Annotations;
                            // One line is added for each matching bar, tagged so that the next
                            // CreateSegments removes it. With 4 bars at x positions 0 to 3, X1 of
                            // -1 and X2 of Segments.Count (4) extend the line one step past both
                            // ends.
                            var line = new LineAnnotation { Tag = TagValue };
                            line.X1 = -1;
                            line.X2 = Segments.Count;
                            line.Y1 = threshold.Key;
                            line.Y2 = threshold.Key;
                            line.StrokeThickness = ThresholdLineThickness;
                            // Falls back to the threshold's own brush when no line brush is set.
                            line.Stroke = ThresholdLineBrush ?? threshold.Value;
                            anns.Add(line);
                        }

                        break;
                    }
                }
            }
        }
        
    }

    #endregion

    protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
    {
        // A true result skips the base data-source handling.
        if (this.MayRedirectBindingForSpecialSource(newValue))
        {
            return;
        }

        base.OnDataSourceChanged(oldValue, newValue);
    }

    /// <summary>
    /// No base call, so the inherited mouse-move handling does not run.
    /// </summary>
    protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
    {

    }

    public void UpdateFromSpecialSource(IEnumerable newValue)
    {
        // A failed conversion leaves ItemsSource as it was.
        if (this.TryConvertSpecialSource(newValue, out var convertedValue))
        {
            ItemsSource = convertedValue;
        }
    }
}
