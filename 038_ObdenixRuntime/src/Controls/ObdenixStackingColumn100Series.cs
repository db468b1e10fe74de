using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Runtime.Controls;

/// <summary>
/// StackingColumn100Series is a graphical representation in which the cumulative values of all the adjacent 
/// columns are 100 percentage. It is called as 100% StackingColumn Chart.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="ObdenixStackingColumn100Series"/> is used to display 100 percent stacking columns in <see cref="ObdenixChart"/>.
/// </para>
/// <para>
/// Supports both <see cref="Series.ItemsSource"/> and series bindings.
/// </para>
///
/// ## Bindings
///
/// The stacking column 100 series supports both `ItemsSource` and series `Bindings`.
///
/// ```xml
/// <chart:SfChart>
///     <chart:SfChart.PrimaryAxis>
///         <chart:CategoryAxis/>
///     </chart:SfChart.PrimaryAxis>
///     <chart:SfChart.SecondaryAxis>
///         <chart:NumericalAxis/>
///     </chart:SfChart.SecondaryAxis>
///     <chart:StackingColumn100Series XBindingPath="Name" YBindingPath="Price" ItemsSource="{Binding data}"/>
/// </chart:SfChart>
/// ```
///
/// ```xml
/// <chart:SfChart>
///     <chart:SfChart.PrimaryAxis>
///         <chart:CategoryAxis/>
///     </chart:SfChart.PrimaryAxis>
///     <chart:SfChart.SecondaryAxis>
///         <chart:NumericalAxis/>
///     </chart:SfChart.SecondaryAxis>
///     <chart:StackingColumn100Series ItemsSource="{Binding data}">
///         <chart:StackingColumn100Series.XBindingPath>Name</chart:StackingColumn100Series.XBindingPath>
///         <chart:StackingColumn100Series.YBindingPath>Price</chart:StackingColumn100Series.YBindingPath>
///     </chart:StackingColumn100Series>
/// </chart:SfChart>
/// ```
/// # Tracking point
///
/// You can get the detailed information about a segment at the touched point. Use the `MouseMove` event of 
/// <see cref="ObdenixChart"/> and the `GetDataPoint` method of <see cref="ChartSeries"/> to get the current data 
/// point information of the series.
///
/// ```C#
/// private void Chart_MouseMove(object sender, MouseEventArgs e)
/// {
///     // The GetDataPoint method provides information about the current pointer position .
///    ChartPoint<Model,double,double> pointInfo = (sender as StackingColumn100Series).GetDataPoint(e.GetPosition(Chart));
/// }
/// ```
/// The data point holds the current Index, XValue, YValue and Position. The stacked series offers you the extra 
/// **SegmentIndex** property to identify the current segment.
///
/// _**View sample in Obdenix - Design to get the `DataPonit` based on position.**_
///
/// ## See also
///
/// * See [Rounded Corner](https://help.syncfusion.com/wpf/cartesian-charts/series-elements/rounded-corner) how to obtain rounded corners to the segments of stacking column 100 series.
/// * [Multiple Axes](https://help.syncfusion.com/wpf/cartesian-charts/axes/multi-axes) multiple axes in the chart.
/// * [Stacking Column 100 Series](https://help.syncfusion.com/wpf/cartesian-charts/series/stacking-column-100-series) - To know more about getting started with Stacking Column 100 Series.
/// </remarks>
/// <seealso cref="ObdenixStackingColumnSeries" />
/// <seealso cref="ObdenixChart" />
public class ObdenixStackingColumn100Series : StackingColumn100Series, IObdenixChartSeries, IObdenixSegmentHandling, IObdenixRoundedCorner
{
    /// <summary>
    /// Corner radius applied to the column segments. Defaults to 0.0; a change refreshes segments
    /// on the hosting chart once the template has been applied.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.Register("CornerRadius", typeof(double), typeof(ObdenixStackingColumn100Series), 
            new PropertyMetadata(0.0, OnCornerRadiusPropertyChanged));

    /// <summary>
    /// CLR wrapper over CornerRadiusProperty, so bindings, styles and XAML setters all go through
    /// the dependency property system.
    /// </summary>
    public double CornerRadius
    {
        get { return (double)GetValue(CornerRadiusProperty); }
        set { SetValue(CornerRadiusProperty, value); }
    }

    /// <summary>
    /// Static callback required by PropertyMetadata; it forwards to the virtual instance handler so
    /// derived types can react to the change.
    /// </summary>
    private static void OnCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixStackingColumn100Series)d).OnCornerRadiusChanged((double)e.OldValue, (double)e.NewValue);
    }

    /// <summary>
    /// Changes made before OnApplyTemplate, such as XAML initialisation, do not refresh the chart.
    /// Segments created later still pick up the current value.
    /// </summary>
    protected virtual void OnCornerRadiusChanged(double oldValue, double newValue)
    {
        if (TemplateApplied)
        {
            UpdateSegments();
        }
    }

    /// <summary>
    /// Which corners receive the radius. Defaults to RoundedCornersPosition.None; a change
    /// refreshes segments only after the template is applied.
    /// </summary>
    public static readonly DependencyProperty RoundedCornersPositionProperty =
        DependencyProperty.Register("RoundedCornersPosition", typeof(RoundedCornersPosition), typeof(ObdenixStackingColumn100Series),
            new PropertyMetadata(RoundedCornersPosition.None, OnRoundedCornersPositionPropertyChanged));

    public RoundedCornersPosition RoundedCornersPosition
    {
        get => (RoundedCornersPosition)GetValue(RoundedCornersPositionProperty);
        set => SetValue(RoundedCornersPositionProperty, value);
    }

    /// <summary>
    /// Forwards the static change notification to the overridable instance handler.
    /// </summary>
    private static void OnRoundedCornersPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixStackingColumn100Series)d).OnRoundedCornersPositionChanged((RoundedCornersPosition)e.OldValue, (RoundedCornersPosition)e.NewValue);
    }

    /// <summary>
    /// Guarded by TemplateApplied for the same reason as the corner radius handler: no chart
    /// refresh during initialisation.
    /// </summary>
    protected virtual void OnRoundedCornersPositionChanged(RoundedCornersPosition oldValue, RoundedCornersPosition newValue)
    {
        if (TemplateApplied)
        {
            UpdateSegments();
        }
    }

    /// <summary>
    /// Exposes the base Segments collection through the segment handling interface rather than a
    /// separate list.
    /// </summary>
    public ObservableCollection<ChartSegment> ChartSegments => Segments;

    /// <summary>
    /// Set only after the base class has built the segments, so callers can tell whether
    /// ChartSegments holds real segments yet.
    /// </summary>
    public bool ChartSegmentsCreated { get; protected set; }

    /// <summary>
    /// Stays false until OnApplyTemplate runs and gates the property change handlers; nothing in
    /// this class resets it.
    /// </summary>
    protected bool TemplateApplied { get; set; }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // Set after the base call so the flag only becomes true once the base template work has
        // finished.
        TemplateApplied = true;
    }

    /// <summary>
    /// Does nothing unless the series is hosted in a ObdenixChart, for example when Area is null
    /// or is a plain chart area.
    /// </summary>
    protected virtual void UpdateSegments()
    {
        if (Area is ObdenixChart chart)
        {
            chart.UpdateSegments();
        }
    }

    /// <summary>
    /// Supplies ObdenixStackingColumnSegment, the column variant, instead of the library's default
    /// segment, so every segment built by the base class is of this type.
    /// </summary>
    protected override ChartSegment CreateSegment()
    {
        return new ObdenixStackingColumnSegment();
    }

    public override void CreateSegments()
    {
        // The base call must run first; the flag and the chart refresh below depend on the
        // segments it builds.
        base.CreateSegments();

        ChartSegmentsCreated = true;

        // Skipped before the series is loaded, so segment builds during startup do not refresh the
        // hosting chart.
        if (IsLoaded)
        {
            UpdateSegments();
        }
    }

    protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
    {
        // A redirected special source returns early, so the base handler never sees that value.
        if (this.MayRedirectBindingForSpecialSource(newValue))
            return;
        // Runs before the base handler, so any handling of the old and new sources completes
        // before the base class processes the new source.
        this.MayHandleOtherSpecialSources(oldValue, newValue);
        base.OnDataSourceChanged(oldValue, newValue);
    }

    /// <summary>
    /// Empty override, so the base class's mouse-move handling never runs for this series.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
    }

    /// <summary>
    /// ItemsSource is assigned only when conversion succeeds; for null or unconvertible input it
    /// stays unchanged. The assignment re-enters OnDataSourceChanged.
    /// </summary>
    public void UpdateFromSpecialSource(IEnumerable? newValue)
    {
        if (this.TryConvertSpecialSource(newValue, out var newItemsSource))
            ItemsSource = newItemsSource;
    }
}
