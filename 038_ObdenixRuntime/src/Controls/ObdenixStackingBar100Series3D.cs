using System.Collections;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Runtime.Controls;

/// <summary>
/// StackingBar100Series is a graphical representation in which all the stacked bars are of equal length and
/// have total cumulative value of 100% with different percentage values.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="ObdenixStackingBar100Series3D"/> is used to display 100 percent stacking bars in <see cref="ObdenixChart"/>.
/// </para>
/// <para>
/// Supports both <see cref="Series.ItemsSource"/> and series bindings.
/// </para>
///
/// ## Bindings
///
/// The stacking bar 100 series supports both `ItemsSource` and series `Bindings`.
///
/// ```xml
/// <chart:SfChart>
///     <chart:SfChart.PrimaryAxis>
///         <chart:CategoryAxis/>
///     </chart:SfChart.PrimaryAxis>
///     <chart:SfChart.SecondaryAxis>
///         <chart:NumericalAxis/>
///     </chart:SfChart.SecondaryAxis>
///     <chart:StackingBar100Series XBindingPath="Name" YBindingPath="Price" ItemsSource="{Binding data}"/>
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
///     <chart:StackingBar100Series ItemsSource="{Binding data}">
///         <chart:StackingBar100Series.XBindingPath>Name</chart:StackingBar100Series.XBindingPath>
///         <chart:StackingBar100Series.YBindingPath>Price</chart:StackingBar100Series.YBindingPath>
///     </chart:StackingBar100Series>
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
///    ChartPoint<Model,double,double> pointInfo = (sender as StackingBar100Series).GetDataPoint(e.GetPosition(Chart));
/// }
/// ```
/// The data point holds the current Index, XValue, YValue and Position. The stacked series offers you the extra 
/// **SegmentIndex** property to identify the current segment.
///
/// _**View sample in Obdenix - Design to get the `DataPonit` based on position.**_
///
/// ## See also
///
/// * See [Rounded Corner](https://help.syncfusion.com/wpf/cartesian-charts/series-elements/rounded-corner) how to obtain rounded corners to the segments of stacking bar 100 series.
/// * [Multiple Axes](https://help.syncfusion.com/wpf/cartesian-charts/axes/multi-axes) multiple axes in the chart.
/// * [Stacking Bar 100 Series](https://help.syncfusion.com/wpf/cartesian-charts/series/stacking-bar-100-series) - To know more about getting started with Stacking Bar 100 Series.
/// </remarks>
/// <seealso cref="ObdenixStackingBarSeries3D" />
/// <seealso cref="ObdenixChart" />
public class ObdenixStackingBar100Series3D : StackingBar100Series3D, IObdenixChartSeries
{
    /// <summary>
    /// A redirected special source returns early and is never passed to the base handler. Unlike
    /// the 2D series, this series makes no call to handle other special sources.
    /// </summary>
    protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
    {
        if (this.MayRedirectBindingForSpecialSource(newValue))
            return;
        base.OnDataSourceChanged(oldValue, newValue);
    }

    /// <summary>
    /// Empty override, so the base class's mouse-move handling never runs for this 3D series.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
    }

    /// <summary>
    /// Converts a special source into chart items and assigns them as ItemsSource. A failed
    /// conversion, including null input, leaves the current ItemsSource in place.
    /// </summary>
    public void UpdateFromSpecialSource(IEnumerable? newValue)
    {
        if (this.TryConvertSpecialSource(newValue, out var newItemsSource))
            ItemsSource = newItemsSource;
    }
}
