using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Runtime.Controls;

/// <summary>
/// StepAreaSeries is analogous to that of an AreaSeries, but with a vertical and horizontal line segment to join the data. 
/// It is required only when the sequence of values have discrete changes.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="ObdenixStepAreaSeries"/> is used to display step area in <see cref="ObdenixChart"/>.
/// </para>
/// <para>
/// Supports both <see cref="Series.ItemsSource"/> and series bindings.
/// </para>
///
/// ## Bindings
///
/// The step area series supports both `ItemsSource` and series `Bindings`.
///
/// ```xml
/// <chart:SfChart>
///     <chart:SfChart.PrimaryAxis>
///         <chart:CategoryAxis/>
///     </chart:SfChart.PrimaryAxis>
///     <chart:SfChart.SecondaryAxis>
///         <chart:NumericalAxis/>
///     </chart:SfChart.SecondaryAxis>
///     <chart:StepAreaSeries XBindingPath="Name" YBindingPath="Price" ItemsSource="{Binding data}"/>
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
///     <chart:StepAreaSeries ItemsSource="{Binding data}">
///         <chart:StepAreaSeries.XBindingPath>Name</chart:StepAreaSeries.XBindingPath>
///         <chart:StepAreaSeries.YBindingPath>Price</chart:StepAreaSeries.YBindingPath>
///     </chart:StepAreaSeries>
/// </chart:SfChart>
/// ```
///
/// # Tracking point
///
/// You can get the detailed information about a segment at the touched point. Use the `MouseMove` event of 
/// <see cref="ObdenixChart"/> and the `GetDataPoint` method of <see cref="ChartSeries"/> to get the current data point information of the series.
///
/// ```C#
/// private void Chart_MouseMove(object sender, MouseEventArgs e)
/// {
///     // The GetDataPoint method provides information about the current pointer position .
///     ChartPoint<Model,double,double> pointInfo = (sender as StepAreaSeries).GetDataPoint(e.GetPosition(Chart));
/// }
/// ```
/// The data point holds the current Index, XValue, YValue and Position.
///
/// _**View sample in Obdenix - Design to get the `DataPonit` based on position.**_
///
/// ## See also
///
/// * [Multiple Axes](https://help.syncfusion.com/wpf/cartesian-charts/axes/multi-axes) multiple axes in the chart.
/// * [Step Area Series](https://help.syncfusion.com/wpf/cartesian-charts/series/step-area-series) to know more about getting started with Step Area Series.
/// </remarks>
/// <seealso cref="ObdenixStepAreaSeries" />
/// <seealso cref="ObdenixChart" />
public class ObdenixStepAreaSeries : StepAreaSeries, IObdenixChartSeries, IObdenixSegmentHandling, IObdenixGradientHandling
{
    /// <summary>
    /// Whether the step area segments use a gradient fill. Defaults to false; the value is pushed
    /// onto the segments each time they are created.
    /// </summary>
    public static readonly DependencyProperty IsGradientProperty =
        DependencyProperty.Register(nameof(IsGradient), typeof(bool), typeof(ObdenixStepAreaSeries), 
            new PropertyMetadata(false, OnIsGradientPropertyChanged));

    /// <summary>
    /// CLR wrapper over IsGradientProperty, so bindings and styles go through the dependency
    /// property system.
    /// </summary>
    public bool IsGradient
    {
        get { return (bool)GetValue(IsGradientProperty); }
        set { SetValue(IsGradientProperty, value); }
    }

    /// <summary>
    /// Static callback required by PropertyMetadata; it forwards to the virtual instance handler.
    /// </summary>
    private static void OnIsGradientPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixStepAreaSeries)d).OnIsGradientChanged((bool)e.OldValue, (bool)e.NewValue);
    }

    /// <summary>
    /// Refreshes the hosting chart only after the template is applied. Segments created later still
    /// receive the value in CreateSegments.
    /// </summary>
    protected virtual void OnIsGradientChanged(bool oldValue, bool newValue)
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
    /// Set only after the segments have been built and given the gradient flag.
    /// </summary>
    public bool ChartSegmentsCreated { get; protected set; }

    /// <summary>
    /// Stays false until OnApplyTemplate runs and gates the IsGradient change handler.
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
    /// Does nothing unless the series is hosted in a ObdenixChart.
    /// </summary>
    protected virtual void UpdateSegments()
    {
        if (Area is ObdenixChart chart)
        {
            chart.UpdateSegments();
        }
    }

    /// <summary>
    /// Supplies ObdenixStepAreaSegment, so the gradient flag set in CreateSegments targets this
    /// segment type.
    /// </summary>
    protected override ChartSegment CreateSegment()
    {
        return new ObdenixStepAreaSegment();
    }

    public override void CreateSegments()
    {
        base.CreateSegments();

        // Must follow the base call so the freshly built segments receive the current IsGradient
        // value. Unlike the stacking series, this method makes no chart refresh here.
        this.SetSegmentIsGradient(IsGradient);

        ChartSegmentsCreated = true;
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
    /// stays unchanged.
    /// </summary>
    public void UpdateFromSpecialSource(IEnumerable? newValue)
    {
        if (this.TryConvertSpecialSource(newValue, out var newItemsSource))
            ItemsSource = newItemsSource;
    }
}
