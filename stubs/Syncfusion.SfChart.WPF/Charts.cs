// Stand-in for Syncfusion.UI.Xaml.Charts (Syncfusion.SfChart.WPF; paid licence, not served):
// members of the chart, series, segments and axes that the code uses. Plain: they hold values and
// draw nothing. No licence logic.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Charts")]

namespace Syncfusion.UI.Xaml.Charts;

public struct DoubleRange
{
    public DoubleRange(double start, double end)
    {
        Start = Math.Min(start, end);
        End = Math.Max(start, end);
    }

    public double Start { get; }
    public double End { get; }
    public double Delta => End - Start;
    public bool IsEmpty => double.IsNaN(Start) && double.IsNaN(End);
}

public interface IChartTransformer
{
    Size Viewport { get; }
    Point TransformToVisible(double x, double y);
}

public class ChartSeriesPanel : Panel
{
}

public class ChartAdornmentPresenter : Panel
{
}

/// <summary>The chart; the series written as its child elements go into <see cref="Series"/>.</summary>
[ContentProperty(nameof(Series))]
public class SfChart : Control
{
    public SfChart()
    {
        // A series knows the chart it is shown in.
        Series.CollectionChanged += (s, e) =>
        {
            foreach (ChartSeries series in e.NewItems ?? Array.Empty<ChartSeries>()) series.Area = this;
            foreach (ChartSeries series in e.OldItems ?? Array.Empty<ChartSeries>()) series.Area = null;
        };
    }

    public ObservableCollection<ChartSeries> Series { get; } = [];
    public object Header { get; set; }
    public object Legend { get; set; }
    public ChartAxis PrimaryAxis { get; set; }
    public RangeAxisBase SecondaryAxis { get; set; }
    /// <summary>The border around the plot area.</summary>
    public Thickness AreaBorderThickness { get; set; } = new Thickness(1);
    public ObservableCollection<Annotation> Annotations { get; } = [];
    public ObservableCollection<ChartSeries> VisibleSeries => Series;

    public event EventHandler<ChartSeriesBoundsEventArgs> SeriesBoundsChanged;

    /// <summary>Creates the segments of every series again.</summary>
    public void RecreateSegments()
    {
        foreach (var series in Series)
        {
            series.Segments.Clear();
            series.CreateSegments();
        }
    }

    /// <summary>Lays the chart out again; the stand-in draws nothing, so this recreates segments.</summary>
    public void UpdateArea() => RecreateSegments();
}
