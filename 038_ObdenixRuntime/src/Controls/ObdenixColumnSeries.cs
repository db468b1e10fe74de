using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Runtime.Controls;

/// <summary>
/// Extends the library's column series with threshold annotations, gradient and rounded-corner
/// settings, empty-point display, and conversion of special data sources. Property callbacks do
/// nothing until OnApplyTemplate has resolved the template parts, parsed ThresholdValues and set
/// TemplateApplied. After that, styling changes ask the hosting ObdenixChart to update its
/// segments, and threshold changes reparse the string and refresh the area. Each base segment
/// rebuild is followed in CreateSegments by gradient and interior setup, then by deleting and
/// recreating this instance's annotations under a Guid key.
/// </summary>
public class ObdenixColumnSeries : ColumnSeries, IObdenixChartSeries, IObdenixSegmentHandling, IObdenixRoundedCorner, IObdenixGradientHandling
{
    /// <summary>
    /// Holds the parsed ThresholdValues, or null when the string is null or empty. CreateSegments
    /// reads it on every rebuild.
    /// </summary>
    private ThresholdValueDefinitionCollection _thresholdValues;
    /// <summary>
    /// A fixed per-instance key used by both annotation calls in CreateSegments, so each rebuild
    /// deletes and creates under the same value.
    /// </summary>
    private Guid _code = Guid.NewGuid();

    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
        nameof(CornerRadius), typeof(double), typeof(ObdenixColumnSeries),
        new PropertyMetadata(0.0, OnCornerRadiusPropertyChanged));

    public double CornerRadius
    {
        get => (double)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    private static void OnCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixColumnSeries)d).OnCornerRadiusChanged((double)e.OldValue, (double)e.NewValue);
    }

    /// <summary>
    /// Ignored for rendering until the template is applied, because TemplateApplied is still false
    /// before then.
    /// </summary>
    protected virtual void OnCornerRadiusChanged(double oldValue, double newValue)
    {
        if(TemplateApplied)
            UpdateSegments();
    }


    public static readonly DependencyProperty RoundedCornersPositionProperty = DependencyProperty.Register(
        nameof(RoundedCornersPosition), typeof(RoundedCornersPosition), typeof(ObdenixColumnSeries),
        new PropertyMetadata(RoundedCornersPosition.None, OnRoundedCornersPositionPropertyChanged));

    public RoundedCornersPosition RoundedCornersPosition
    {
        get => (RoundedCornersPosition)GetValue(RoundedCornersPositionProperty);
        set => SetValue(RoundedCornersPositionProperty, value);
    }

    private static void OnRoundedCornersPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixColumnSeries)d).OnRoundedCornersPositionChanged((RoundedCornersPosition)e.OldValue,
            (RoundedCornersPosition)e.NewValue);
    }

    /// <summary>
    /// Same gating as CornerRadius: only a templated series forwards the change to the chart.
    /// </summary>
    protected virtual void OnRoundedCornersPositionChanged(RoundedCornersPosition oldValue, RoundedCornersPosition newValue)
    {
        if(TemplateApplied)
            UpdateSegments();
    }


    /// <summary>
    /// No change callback is registered, so a new Source takes effect only when CreateSegments runs
    /// next.
    /// </summary>
    public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
        nameof(Source), typeof(string), typeof(ObdenixColumnSeries),
        new PropertyMetadata(null));

    public string Source
    {
        get => (string)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    /// <summary>
    /// The empty-string default parses to a null collection in UpdateThresholdValues.
    /// </summary>
    public static readonly DependencyProperty ThresholdValuesProperty = DependencyProperty.Register(
        nameof(ThresholdValues), typeof(string), typeof(ObdenixColumnSeries),
        new PropertyMetadata(string.Empty, OnThresholdValuesPropertyChanged));

    public string ThresholdValues
    {
        get => (string)GetValue(ThresholdValuesProperty);
        set => SetValue(ThresholdValuesProperty, value);
    }

    private static void OnThresholdValuesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixColumnSeries)d).OnThresholdValuesChanged((string)e.OldValue, (string)e.NewValue);
    }


    /// <summary>
    /// Before templating, nothing is parsed here; OnApplyTemplate later parses the value current at
    /// that time. Once templated, the parse precedes the area refresh.
    /// </summary>
    protected virtual void OnThresholdValuesChanged(string oldValue, string newValue)
    {
        if (TemplateApplied)
        {
            UpdateThresholdValues(newValue);
            UpdateArea();
        }
    }

    public static readonly DependencyProperty ThresholdValueStatusProperty = DependencyProperty.Register(
     nameof(ThresholdValueStatus), typeof(int), typeof(ObdenixColumnSeries),
     new PropertyMetadata(0, OnThresholdValueStatusPropertyChanged));

    public int ThresholdValueStatus
    {
        get => (int)GetValue(ThresholdValueStatusProperty);
        set => SetValue(ThresholdValueStatusProperty, value);
    }

    private static void OnThresholdValueStatusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixColumnSeries)d).OnThresholdValueStatusChanged((int)e.OldValue, (int)e.NewValue);
    }

    /// <summary>
    /// Acts as a pulse. Once templated, a positive value recreates the area's segments, and any
    /// nonzero value is reset to 0. Example: setting 2 recreates segments, then the reset re-enters
    /// with 0 and matches neither branch. Since the value returns to 0, the same number can be set
    /// again to trigger another rebuild. A negative value is only reset.
    /// </summary>
    protected virtual void OnThresholdValueStatusChanged(int oldValue, int newValue)
    {
        if (TemplateApplied && newValue > 0)
        {
            Area.RecreateSegments();
        }

        if (newValue != 0)
        {
            ThresholdValueStatus = 0;
        }
    }

    public static readonly DependencyProperty IsGradientProperty = DependencyProperty.Register(
        nameof(IsGradient), typeof(bool), typeof(ObdenixColumnSeries),
        new PropertyMetadata(false, OnIsGradientPropertyChanged));

    public bool IsGradient
    {
        get => (bool)GetValue(IsGradientProperty);
        set => SetValue(IsGradientProperty, value);
    }

    private static void OnIsGradientPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixColumnSeries)d).OnIsGradientChanged((bool)e.OldValue, (bool)e.NewValue);
    }

    /// <summary>
    /// CreateSegments also pushes IsGradient onto each new set of segments, so the value is applied
    /// on rebuilds too.
    /// </summary>
    protected virtual void OnIsGradientChanged(bool oldValue, bool newValue)
    {
        if(TemplateApplied)
            UpdateSegments();
    }

    /// <summary>
    /// Makes the base class's Segments collection available under a public name.
    /// </summary>
    public ObservableCollection<ChartSegment> ChartSegments => Segments;
    /// <summary>
    /// Set to true after the first CreateSegments pass and never reset in this class.
    /// </summary>
    public bool ChartSegmentsCreated { get; protected set; }
    
    /// <summary>
    /// Set last in OnApplyTemplate and never cleared here; every change callback checks it.
    /// </summary>
    protected bool TemplateApplied { get; set; }
    protected ChartSeriesPanel SeriesPanel { get; set; }
    protected ChartAdornmentPresenter AdornmentPresenter { get; set; }

    /// <summary>
    /// Overrides DefaultStyleKey so WPF searches for a default style keyed by this class, not by
    /// ColumnSeries.
    /// </summary>
    static ObdenixColumnSeries()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ObdenixColumnSeries), new FrameworkPropertyMetadata(typeof(ObdenixColumnSeries)));
    }

    /// <summary>
    /// ShowEmptyPoints is switched on for every new instance; a value set in XAML afterwards
    /// replaces it.
    /// </summary>
    public ObdenixColumnSeries()
    {
        ShowEmptyPoints = true;
    }
    
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        
        // These stay null if the template has no part with that name or the part is of another
        // type.
        SeriesPanel = GetTemplateChild("seriesPanel") as ChartSeriesPanel;
        AdornmentPresenter = GetTemplateChild("adornmentPresenter") as ChartAdornmentPresenter;
        // Thresholds assigned before the template existed were skipped by OnThresholdValuesChanged
        // and are parsed here, before TemplateApplied becomes true.
        UpdateThresholdValues(ThresholdValues);
        
        TemplateApplied = true;
    }

    protected virtual void UpdateThresholdValues(string value)
    {
        // A null or empty string clears the previous parsed thresholds.
        if (!value.IsNullOrEmpty())
        {
            _thresholdValues = ThresholdValueDefinitionCollection.FromStringRepresentation(value);
        }
        else
        {
            _thresholdValues = null;
        }
    }

    protected virtual void UpdateArea()
    {
        Area.UpdateArea();
    }

    protected virtual void UpdateSegments()
    {
        // A null Area or a non-ObdenixChart host fails the type pattern, so nothing is updated.
        if(Area is ObdenixChart obdenixChart)
            obdenixChart.UpdateSegments();
    }

    /// <summary>
    /// Produces ObdenixColumnSegment, the type that CreateSegments also passes when creating
    /// annotations.
    /// </summary>
    protected override ChartSegment CreateSegment()
    {
        return new ObdenixColumnSegment();
    }

    public override void CreateSegments()
    {
        // Segments are built by the base pass first, so the calls below act on that fresh set.
        base.CreateSegments();
        {
            this.SetSegmentIsGradient(IsGradient);
            this.ResetSegmentInterior();
            // Deleting before creating keeps this pass from removing the annotations it is about
            // to add.
            this.DeleteAnnotationsForCode(_code);
            // The thresholds passed here are null when ThresholdValues is empty; Source is read at
            // this moment.
            this.CreateAnnotationsForCode<ObdenixColumnSegment>(_thresholdValues, _code, Source);
            
            ChartSegmentsCreated = true;    
            
            // The chart-level update runs only once the series is loaded; before that, only the
            // flag changes.
            if (IsLoaded)
            {
                UpdateSegments();
            }
        }
    }

    protected override void OnDataSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
    {
        // A true result from the redirect helper ends the method, skipping both the other-source
        // step and the base handler.
        if (this.MayRedirectBindingForSpecialSource(newValue))
            return;
        
        this.MayHandleOtherSpecialSources(oldValue, newValue);
        
        base.OnDataSourceChanged(oldValue, newValue);
    }

    /// <summary>
    /// Overridden with an empty body, so the base series' mouse-move handling never runs.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
    }

    public void UpdateFromSpecialSource(System.Collections.IEnumerable newValue)
    {
        // A failed conversion leaves ItemsSource as it was.
        if (this.TryConvertSpecialSource(newValue, out var convertedEnumerable))
            ItemsSource = convertedEnumerable;
    }

    /// <summary>
    /// Passes the y values straight to the base implementation and returns its output lists
    /// unchanged.
    /// </summary>
    public override void CreateEmptyPointSegments(IList<double> YValues, out List<List<double>> yValList, out List<List<double>> xValList)
    {
        base.CreateEmptyPointSegments(YValues, out yValList, out xValList);
    }
}
