// Stand-in for Syncfusion.UI.Xaml.Charts (Syncfusion.SfChart.WPF): members of the series, segments,
// axes and chart parts that the code sets, reads and overrides. Values are held; nothing is drawn.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Syncfusion.UI.Xaml.Charts;

public enum ChartLegendIcon { None, SeriesType, Circle, Rectangle, StraightLine, Cross, Diamond, Pentagon, Triangle, InvertedTriangle }
public enum SortingAxis { X, Y }
public enum Direction { Ascending, Descending }
public enum FinancialPrice { High, Low, Open, Close, None }
public enum ChartFunnelMode { ValueIsHeight, ValueIsWidth }
public enum ChartPyramidMode { Linear, Surface }
public enum TrendlineType { Linear, Exponential, Power, Logarithmic, Polynomial }
public enum DateTimeIntervalType { Auto, Milliseconds, Seconds, Minutes, Hours, Days, Months, Years }
public enum AxisLabelsIntersectAction { None, Hide, MultipleRows, Wrap, Auto }
public enum AxisElementPosition { Inside, Outside }
public enum ConnectorMode { Line, Bezier }
public enum CircularSeriesLabelPosition { Inside, Outside, OutsideExtended }
public enum AdornmentsLabelPosition { Default, Auto, Inner, Outer, Center }
public enum AdornmentsPosition { Top, Bottom, TopAndBottom }
public enum ChartSymbol { Custom, Ellipse, Cross, Diamond, Hexagon, HorizontalLine, InvertedTriangle, Pentagon, Plus, Square, Triangle, VerticalLine }
public enum ChartColorPalette
{
    None, Metro, Custom, AutumnBrights, FloraHues, Pineapple, TomotoSpectrum, TomotoSpectram, RedChrome, PurpleChrome, BlueChrome, GreenChrome, Elite, LightCandy, SandyBeach
}

/// <summary>Brushes of a palette; a custom palette uses CustomBrushes.</summary>
public class ChartColorModel : DependencyObject
{
    public ChartColorModel() { }
    public List<Brush> CustomBrushes { get; set; } = [];

    public Brush GetBrush(int index) =>
        CustomBrushes is { Count: > 0 } ? CustomBrushes[index % CustomBrushes.Count] : null;

    public List<Brush> GetMetroBrushes() => [];
    public List<Brush> GetAutumnBrushes() => [];
    public List<Brush> GetFloraHuesBrushes() => [];
    public List<Brush> GetPineappleBrushes() => [];
    public List<Brush> GetTomotoSpectramBrushes() => [];
    public List<Brush> GetRedChromeBrushes() => [];
    public List<Brush> GetPurpleChromeBrushes() => [];
    public List<Brush> GetBlueChromeBrushes() => [];
    public List<Brush> GetGreenChromeBrushes() => [];
    public List<Brush> GetEliteBrushes() => [];
    public List<Brush> GetLightCandyBrushes() => [];
    public List<Brush> GetSandyBeachBrushes() => [];
}

public class ChartLegend : ContentControl
{
    public double IconWidth { get; set; } = 8;
    public double IconHeight { get; set; } = 8;
    public CornerRadius CornerRadius { get; set; }
    public Orientation Orientation { get; set; }
}

public class ChartLegendCollection : ObservableCollection<ChartLegend>
{
}

public class ChartAdornmentInfo : DependencyObject
{
    public bool ShowLabel { get; set; }
    public bool ShowMarker { get; set; }
    public bool ShowConnectorLine { get; set; }
    public double ConnectorHeight { get; set; }
    public Style ConnectorLineStyle { get; set; }
    public DataTemplate LabelTemplate { get; set; }
    public AdornmentsLabelPosition LabelPosition { get; set; }
    public AdornmentsPosition AdornmentsPosition { get; set; }
    public double LabelRotationAngle { get; set; }
    public ChartSymbol Symbol { get; set; }
    public double SymbolWidth { get; set; }
    public double SymbolHeight { get; set; }
    public Brush SymbolInterior { get; set; }
    public Brush SymbolStroke { get; set; }
}

public class Trendline : DependencyObject
{
    public string Label { get; set; }
    public TrendlineType Type { get; set; }
    public Brush Stroke { get; set; }
    public double StrokeThickness { get; set; }
    public Visibility VisibilityOnLegend { get; set; }
    public ChartLegendIcon LegendIcon { get; set; }
}

public class ChartStripLine : DependencyObject
{
    public double Start { get; set; }
    public double Width { get; set; }
    public double RepeatEvery { get; set; }
    public double RepeatUntil { get; set; }
    public object Label { get; set; }
    public double LabelAngle { get; set; }
    public HorizontalAlignment LabelHorizontalAlignment { get; set; }
    public VerticalAlignment LabelVerticalAlignment { get; set; }
    public Brush Background { get; set; }
    public Brush BorderBrush { get; set; }
    public Thickness BorderThickness { get; set; }
}

public class Annotation : ContentControl
{
    public object X1 { get; set; }
    public object Y1 { get; set; }
}

public class LineAnnotation : Annotation
{
    public object X2 { get; set; }
    public object Y2 { get; set; }
    public Brush Stroke { get; set; }
    public double StrokeThickness { get; set; }
    public DoubleCollection StrokeDashArray { get; set; }
}

public class ChartSeriesBoundsEventArgs : EventArgs
{
}

public abstract partial class ChartSeriesBase
{
    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeriesBase),
        new PropertyMetadata(null, (d, e) => ((ChartSeriesBase)d).OnDataSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));
    public static readonly DependencyProperty SpacingProperty = DependencyProperty.RegisterAttached("Spacing", typeof(double), typeof(ChartSeriesBase), new PropertyMetadata(0.2));

    public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public string XBindingPath { get; set; }
    public string Label { get; set; }
    public Brush Interior { get; set; }
    public ChartColorPalette Palette { get; set; }
    public ChartColorModel ColorModel { get; set; }
    public bool IsSortData { get; set; }
    public SortingAxis SortBy { get; set; }
    public Direction SortDirection { get; set; }
    public ChartLegendIcon LegendIcon { get; set; }
    public bool ShowEmptyPoints { get; set; }
    public bool EnableAnimation { get; set; }
    public TimeSpan AnimationDuration { get; set; }
    public SfChart Area { get; internal set; }
    public ObservableCollection<ChartSegment> Segments { get; } = [];

    public static double GetSpacing(DependencyObject obj) => (double)obj.GetValue(SpacingProperty);
    public static void SetSpacing(DependencyObject obj, double value) => obj.SetValue(SpacingProperty, value);

    protected virtual void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue) { }

    public virtual void CreateSegments() { }

    protected virtual ChartSegment CreateSegment() => null;

    public virtual void CreateEmptyPointSegments(IList<double> YValues, out List<List<double>> yValList, out List<List<double>> xValList)
    {
        yValList = [];
        xValList = [];
    }
}

public abstract partial class ChartSeries
{
    public Brush Stroke { get; set; }
    public double StrokeThickness { get; set; }
}

public abstract partial class AdornmentSeries
{
    public ChartAdornmentInfo AdornmentsInfo { get; set; }
}

public abstract partial class CartesianSeries
{
    public bool IsTransposed { get; set; }
    public ChartAxis XAxis { get; set; }
    public RangeAxisBase YAxis { get; set; }
    public ObservableCollection<Trendline> Trendlines { get; } = [];
}

public abstract partial class XyDataSeries { public string YBindingPath { get; set; } }
public abstract partial class XyDataSeries3D { public string YBindingPath { get; set; } }
public abstract partial class CircularSeriesBase3D { public string YBindingPath { get; set; } }
public abstract partial class PolarRadarSeriesBase { public string YBindingPath { get; set; } }
public abstract partial class XySegmentDraggingBase { public DataTemplate CustomTemplate { get; set; } }
public partial class AreaSeries { public bool IsClosed { get; set; } = true; }
public partial class ScatterSeries { public double ScatterWidth { get; set; } public double ScatterHeight { get; set; } }

public partial class BubbleSeries
{
    public string Size { get; set; }
    public double MinimumRadius { get; set; }
    public double MaximumRadius { get; set; }
    public bool ShowZeroBubbles { get; set; }
}

public abstract partial class StackingSeriesBase { public DataTemplate CustomTemplate { get; set; } }

public abstract partial class RangeSeriesBase
{
    public string High { get; set; }
    public string Low { get; set; }
}

public partial class RangeColumnSeries { public DataTemplate CustomTemplate { get; set; } }

public abstract partial class FinancialSeriesBase
{
    public string High { get; set; }
    public string Low { get; set; }
    public string Open { get; set; }
    public string Close { get; set; }
    public Brush BullFillColor { get; set; }
    public Brush BearFillColor { get; set; }
    public FinancialPrice ComparisonMode { get; set; }
}

public abstract partial class AccumulationSeriesBase
{
    public string YBindingPath { get; set; }
    public bool ExplodeAll { get; set; }
    public int ExplodeIndex { get; set; } = -1;
}

public abstract partial class CircularSeriesBase
{
    public double StartAngle { get; set; }
    public double EndAngle { get; set; } = 360;
    public double ExplodeRadius { get; set; }
    public bool EnableSmartLabels { get; set; }
    public ConnectorMode ConnectorType { get; set; }
    public CircularSeriesLabelPosition LabelPosition { get; set; }
}

public partial class PieSeries { public double PieCoefficient { get; set; } = 0.8; }

public partial class DoughnutSeries
{
    public double DoughnutCoefficient { get; set; } = 0.8;
    public double DoughnutSize { get; set; } = 1;
}

public abstract partial class TriangularSeriesBase
{
    public double ExplodeOffset { get; set; }
    public double GapRatio { get; set; }
}

public partial class FunnelSeries { public ChartFunnelMode FunnelMode { get; set; } }
public partial class PyramidSeries { public ChartPyramidMode PyramidMode { get; set; } }

public abstract partial class ChartSegment
{
    public Brush Interior { get; set; }
    public Brush Stroke { get; set; }
    public double StrokeThickness { get; set; }
    public ChartSeriesBase Series { get; set; }

    public virtual UIElement CreateVisual(Size size) => null;
    public virtual void Update(IChartTransformer transformer) { }

    /// <summary>Raised when a segment property the visual shows has changed.</summary>
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
}

public partial class ColumnSegment
{
    /// <summary>The element that shows the segment when a custom template is used.</summary>
    protected ContentControl control;
    public double RectX { get; set; }
    public double RectY { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double XData { get; set; }
    public double YData { get; set; }
}

public abstract partial class ChartAxis
{
    public object Header { get; set; }
    public Style LabelStyle { get; set; }
    public DataTemplate LabelTemplate { get; set; }
    public double LabelRotationAngle { get; set; }
    public AxisLabelsIntersectAction LabelsIntersectAction { get; set; }
    public AxisElementPosition LabelsPosition { get; set; }
    public Style AxisLineStyle { get; set; }
    public Style MajorGridLineStyle { get; set; }
    public Style MajorTickLineStyle { get; set; }
    public bool OpposedPosition { get; set; }
    public double PlotOffset { get; set; }
    public DoubleRange VisibleRange { get; protected set; }
    public DoubleRange ActualRange { get; protected set; }

    protected virtual DoubleRange CalculateActualRange() => ActualRange;
    protected virtual void CalculateVisibleRange(Size availableSize) { }
}

public abstract partial class ChartAxisBase2D
{
    public ObservableCollection<ChartStripLine> StripLines { get; } = [];
}

public abstract partial class RangeAxisBase
{
}

public partial class NumericalAxis
{
    public double? Interval { get; set; }
    public double? Minimum { get; set; }
    public double? Maximum { get; set; }
    public bool StartRangeFromZero { get; set; }
}

public partial class DateTimeAxis
{
    public double Interval { get; set; }
    public DateTimeIntervalType IntervalType { get; set; }
    public DateTime? Minimum { get; set; }
    public DateTime? Maximum { get; set; }
}

/// <summary>Series drawn as column or bar segments, which keep a space (the attached Spacing) between neighbouring segments.</summary>
public interface ISegmentSpacing
{
}

public partial class ColumnSeries : ISegmentSpacing { }
public partial class BarSeries : ISegmentSpacing { }
public partial class StackingColumnSeries : ISegmentSpacing { }
public partial class StackingBarSeries : ISegmentSpacing { }
public partial class RangeColumnSeries : ISegmentSpacing { }
public partial class FastColumnBitmapSeries : ISegmentSpacing { }
public partial class FastBarBitmapSeries : ISegmentSpacing { }
