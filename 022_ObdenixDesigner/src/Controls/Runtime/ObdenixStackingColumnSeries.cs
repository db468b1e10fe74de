/*
 * Stacked column series with a corner radius and a corner position held as dependency properties.
 * Changing either one after the template is applied asks the hosting ObdenixChart to refresh
 * segments. Each CreateSegments call rebuilds the segments, marks them as created and, if the
 * series is loaded, requests the same refresh. New data sources first go through a redirect check,
 * and converted sources are assigned via UpdateFromSpecialSource.
 */
using Obdenix.Runtime.Controls;
using Syncfusion.UI.Xaml.Charts;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;

namespace Obdenix.Designer.Controls.Runtime;

/// <summary>
/// Stacked column series with rounded corners; segments are refreshed through the owning
/// ObdenixChart when corner settings change.
/// </summary>
public class ObdenixStackingColumnSeries : StackingColumnSeries, IObdenixChartSeries, IObdenixSegmentHandling, IObdenixRoundedCorner
{
    #region CornerRadius DependencyProperty

    /// <summary>
    /// Defaults to 0, meaning no radius until one is assigned.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.Register("CornerRadius", typeof(double), typeof(ObdenixStackingColumnSeries),
            new PropertyMetadata(0d, OnCornerRadiusPropertyChanged));

    public double CornerRadius
    {
        get { return (double)GetValue(CornerRadiusProperty); }
        set { SetValue(CornerRadiusProperty, value); }
    }

    private static void OnCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixStackingColumnSeries)d).OnCornerRadiusChanged((double)e.OldValue, (double)e.NewValue);
    }

    /// <summary>
    /// Values set before OnApplyTemplate are stored without requesting a chart refresh.
    /// </summary>
    protected virtual void OnCornerRadiusChanged(double oldValue, double newValue)
    {
        if (TemplateApplied)
        {
            UpdateSegments();
        }
    }

    #endregion

    #region RoundedCornersPosition DependencyProperty

    public static readonly DependencyProperty RoundedCornersPositionProperty =
        DependencyProperty.Register("RoundedCornersPosition", typeof(RoundedCornersPosition),
            typeof(ObdenixStackingColumnSeries),
            new PropertyMetadata(RoundedCornersPosition.None, OnRoundedCornersPositionPropertyChanged));

    public RoundedCornersPosition RoundedCornersPosition
    {
        get { return (RoundedCornersPosition)GetValue(RoundedCornersPositionProperty); }
        set { SetValue(RoundedCornersPositionProperty, value); }
    }

    private static void OnRoundedCornersPositionPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixStackingColumnSeries)d).OnRoundedCornersPositionChanged((RoundedCornersPosition)e.OldValue,
            (RoundedCornersPosition)e.NewValue);
    }

    protected virtual void OnRoundedCornersPositionChanged(RoundedCornersPosition oldValue,
        RoundedCornersPosition newValue)
    {
        // Same rule as the radius handler: there is no refresh before the template has been
        // applied.
        if (TemplateApplied)
        {
            UpdateSegments();
        }
    }

    #endregion
    
    #region ChartSegments Properties

    /// <summary>
    /// Returns the base Segments collection itself, so changes made by CreateSegments are visible
    /// through it.
    /// </summary>
    public ObservableCollection<ChartSegment> ChartSegments
    {
        get { return Segments; }
    }

    /// <summary>
    /// Set to true by the first CreateSegments call and never cleared in this class.
    /// </summary>
    public bool ChartSegmentsCreated { get; protected set; }
    
    protected bool TemplateApplied { get; set; }

    #endregion

    #region Overriden Methods

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Set after the base template work, so the change handlers begin refreshing from here on.
        TemplateApplied = true;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Only a ObdenixChart area can refresh segments; any other area type makes this a no-op.
    /// </summary>
    protected virtual void UpdateSegments()
    {
        if (Area is ObdenixChart pbSfChart)
        {
            pbSfChart.UpdateSegments();
        }
    }

    /// <summary>
    /// Segments of this series are ObdenixStackingColumnSegment, which the chart refresh relies on
    /// to draw the corners.
    /// </summary>
    protected override ChartSegment CreateSegment()
    {
        return new ObdenixStackingColumnSegment();
    }

    #endregion

    #region ChartSegment handling

    public override void CreateSegments()
    {
        // The base creates the new segments before the flag is set and the refresh runs.
        base.CreateSegments();

        ChartSegmentsCreated = true;

        // Nothing is refreshed while the series is not loaded.
        if (IsLoaded)
        {
            UpdateSegments();
        }
    }

    #endregion
    
    protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
    {
        // A true result means the base never processes the new source.
        if (this.MayRedirectBindingForSpecialSource(newValue))
        {
            return;
        }

        base.OnDataSourceChanged(oldValue, newValue);
    }

    /// <summary>
    /// Leaving out the base call suppresses the inherited mouse-move handling.
    /// </summary>
    protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
    {

    }

    public void UpdateFromSpecialSource(IEnumerable newValue)
    {
        // A failed conversion leaves ItemsSource untouched.
        if (this.TryConvertSpecialSource(newValue, out var convertedValue))
        {
            ItemsSource = convertedValue;
        }
    }

}
