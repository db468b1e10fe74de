// Stand-in for Syncfusion.UI.Xaml.Charts (Syncfusion.SfChart.WPF; paid licence, not served): the
// class tree of the chart, its series, segments and axes, as the code derives from and uses them.
// Plain WPF controls with no rendering of their own; members are in Charts.cs. No licence logic.
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.UI.Xaml.Charts;

public abstract partial class ChartSeriesBase : Control
{
}

public abstract partial class ChartSeries : ChartSeriesBase
{
}

public abstract partial class AdornmentSeries : ChartSeries
{
}

public abstract partial class CartesianSeries : AdornmentSeries
{
}

public abstract partial class XyDataSeries : CartesianSeries
{
}

public abstract partial class XySeriesDraggingBase : XyDataSeries
{
}

public abstract partial class XySegmentDraggingBase : XySeriesDraggingBase
{
}

public partial class ColumnSeries : XySegmentDraggingBase
{
}

public partial class BarSeries : XySegmentDraggingBase
{
}

public partial class LineSeries : XySeriesDraggingBase
{
}

public partial class SplineSeries : XySeriesDraggingBase
{
}

public partial class AreaSeries : XyDataSeries
{
}

public partial class SplineAreaSeries : XyDataSeries
{
}

public partial class StepAreaSeries : XyDataSeries
{
}

public partial class ScatterSeries : XySeriesDraggingBase
{
}

public partial class BubbleSeries : XyDataSeries
{
}

public partial class HistogramSeries : XyDataSeries
{
}

public partial class FastLineSeries : XyDataSeries
{
}

public partial class FastLineBitmapSeries : XyDataSeries
{
}

public partial class FastStepLineBitmapSeries : XyDataSeries
{
}

public partial class FastScatterBitmapSeries : XyDataSeries
{
}

public partial class FastColumnBitmapSeries : XyDataSeries
{
}

public partial class FastBarBitmapSeries : XyDataSeries
{
}

public abstract partial class StackingSeriesBase : XyDataSeries
{
}

public partial class StackingColumnSeries : StackingSeriesBase
{
}

public partial class StackingColumn100Series : StackingColumnSeries
{
}

public partial class StackingBarSeries : StackingSeriesBase
{
}

public partial class StackingBar100Series : StackingBarSeries
{
}

public partial class StackingAreaSeries : StackingSeriesBase
{
}

public partial class StackingArea100Series : StackingAreaSeries
{
}

public abstract partial class RangeSeriesBase : CartesianSeries
{
}

public partial class RangeColumnSeries : RangeSeriesBase
{
}

public partial class RangeAreaSeries : RangeSeriesBase
{
}

public partial class SplineRangeAreaSeries : RangeSeriesBase
{
}

public partial class HiLoSeries : RangeSeriesBase
{
}

public partial class FastHiLoBitmapSeries : RangeSeriesBase
{
}

public abstract partial class FinancialSeriesBase : CartesianSeries
{
}

public partial class CandleSeries : FinancialSeriesBase
{
}

public partial class HiLoOpenCloseSeries : FinancialSeriesBase
{
}

public partial class FastCandleBitmapSeries : FinancialSeriesBase
{
}

public partial class FastHiLoOpenCloseBitmapSeries : FinancialSeriesBase
{
}

public abstract partial class AccumulationSeriesBase : AdornmentSeries
{
}

public abstract partial class CircularSeriesBase : AccumulationSeriesBase
{
}

public partial class PieSeries : CircularSeriesBase
{
}

public partial class DoughnutSeries : CircularSeriesBase
{
}

public abstract partial class TriangularSeriesBase : AccumulationSeriesBase
{
}

public partial class FunnelSeries : TriangularSeriesBase
{
}

public partial class PyramidSeries : TriangularSeriesBase
{
}

public abstract partial class PolarRadarSeriesBase : AdornmentSeries
{
}

public partial class PolarSeries : PolarRadarSeriesBase
{
}

public partial class RadarSeries : PolarRadarSeriesBase
{
}

public abstract partial class ChartSeries3D : ChartSeriesBase
{
}

public abstract partial class XyDataSeries3D : ChartSeries3D
{
}

public partial class ColumnSeries3D : XyDataSeries3D
{
}

public partial class BarSeries3D : XyDataSeries3D
{
}

public abstract partial class StackingSeriesBase3D : XyDataSeries3D
{
}

public partial class StackingColumnSeries3D : StackingSeriesBase3D
{
}

public partial class StackingColumn100Series3D : StackingColumnSeries3D
{
}

public partial class StackingBarSeries3D : StackingSeriesBase3D
{
}

public partial class StackingBar100Series3D : StackingBarSeries3D
{
}

public abstract partial class CircularSeriesBase3D : ChartSeries3D
{
}

public partial class PieSeries3D : CircularSeriesBase3D
{
}

public partial class DoughnutSeries3D : CircularSeriesBase3D
{
}

public abstract partial class ChartSegment : DependencyObject
{
}

public partial class ColumnSegment : ChartSegment
{
}

public partial class BarSegment : ColumnSegment
{
}

public partial class AreaSegment : ChartSegment
{
}

public partial class SplineAreaSegment : ChartSegment
{
}

public partial class StepAreaSegment : ChartSegment
{
}

public partial class RangeColumnSegment : ColumnSegment
{
}

public partial class StackingColumnSegment : ColumnSegment
{
}

public partial class StackingBarSegment : BarSegment
{
}

public abstract partial class ChartAxis : Control
{
}

public abstract partial class ChartAxisBase2D : ChartAxis
{
}

public abstract partial class RangeAxisBase : ChartAxisBase2D
{
}

public partial class NumericalAxis : RangeAxisBase
{
}

public partial class DateTimeAxis : RangeAxisBase
{
}

public partial class CategoryAxis : ChartAxisBase2D
{
}
