using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// The rounded-corner bar and column segments' shared work: their visual, their corner radius,
    /// stroke and threshold lines, and the chart's pass that decides which segments get rounded
    /// corners (every segment of a plain series, only the outer segment of a stack).
    /// </summary>
    internal static class ObdenixChartSegmentExtensions
    {
        /// <summary>
        /// A canvas holding a border that shows the segment's rectangle with its fill, stroke and
        /// corner radius; threshold lines are added to the same canvas.
        /// </summary>
        public static Canvas CreateVisual(this IObdenixRoundedCornerSegment segment)
        {
            var border = new Border();
            border.SetBinding(Border.BackgroundProperty, new Binding(nameof(ChartSegment.Interior)) { Source = segment });
            border.SetBinding(Border.BorderBrushProperty, new Binding(nameof(ChartSegment.Stroke)) { Source = segment });
            border.SetBinding(Border.BorderThicknessProperty, new Binding(nameof(ChartSegment.StrokeThickness)) { Source = segment, Converter = DoubleToThicknessConverter.Instance });
            border.SetBinding(Border.CornerRadiusProperty, new Binding(nameof(IObdenixRoundedCornerSegment.CornerRadius)) { Source = segment });
            border.SetBinding(FrameworkElement.WidthProperty, new Binding(nameof(ColumnSegment.Width)) { Source = segment });
            border.SetBinding(FrameworkElement.HeightProperty, new Binding(nameof(ColumnSegment.Height)) { Source = segment });
            border.SetBinding(Canvas.LeftProperty, new Binding(nameof(ColumnSegment.RectX)) { Source = segment });
            border.SetBinding(Canvas.TopProperty, new Binding(nameof(ColumnSegment.RectY)) { Source = segment });
            var canvas = new Canvas();
            canvas.Children.Add(border);
            return canvas;
        }

        /// <summary>
        /// The series' corner radius on the corners the segment's position names. Auto rounds the
        /// end a value grows towards: top (right for bars) for values from zero up, bottom (left)
        /// below zero.
        /// </summary>
        public static CornerRadius CreateCornerRadius(this IObdenixRoundedCornerSegment segment)
        {
            var radius = ((segment as ChartSegment)?.Series as IObdenixRoundedCorner)?.CornerRadius ?? 0d;
            var isBar = segment is BarSegment;
            var position = segment.RoundedCornersPosition;
            if (position == RoundedCornersPosition.Auto)
            {
                position = segment.YData >= 0
                    ? (isBar ? RoundedCornersPosition.Right : RoundedCornersPosition.Top)
                    : (isBar ? RoundedCornersPosition.Left : RoundedCornersPosition.Bottom);
            }

            return position switch
            {
                RoundedCornersPosition.All => new CornerRadius(radius),
                RoundedCornersPosition.Top => new CornerRadius(radius, radius, 0, 0),
                RoundedCornersPosition.Bottom => new CornerRadius(0, 0, radius, radius),
                RoundedCornersPosition.Left => new CornerRadius(radius, 0, 0, radius),
                RoundedCornersPosition.Right => new CornerRadius(0, radius, radius, 0),
                _ => new CornerRadius(0)
            };
        }

        /// <summary>The series' stroke; the segment's own when the series sets none.</summary>
        public static Brush CreateStroke(this IObdenixRoundedCornerSegment segment)
        {
            var chartSegment = (ChartSegment)segment;
            return (chartSegment.Series as ChartSeries)?.Stroke ?? chartSegment.Stroke;
        }

        public static double CreateStrokeThickness(this IObdenixRoundedCornerSegment segment)
        {
            var chartSegment = (ChartSegment)segment;
            return (chartSegment.Series as ChartSeries)?.StrokeThickness ?? chartSegment.StrokeThickness;
        }

        /// <summary>Removes the threshold lines drawn into the segment's canvas; the segment's border stays.</summary>
        public static void RemoveThresholdValueLines(this IObdenixThresholdValueSegment segment, Canvas canvas)
        {
            foreach (var line in canvas?.Children.OfType<Line>().ToList() ?? [])
            {
                canvas.Children.Remove(line);
            }
        }

        public static void HandleBarSeries(this SfChart chart) => chart.HandleSeries<ObdenixBarSeries>(false);
        public static void HandleColumnSeries(this SfChart chart) => chart.HandleSeries<ObdenixColumnSeries>(false);
        public static void HandleRangeColumnSeries(this SfChart chart) => chart.HandleSeries<ObdenixRangeColumnSeries>(false);
        public static void HandleStackingBarSeries(this SfChart chart) => chart.HandleSeries<ObdenixStackingBarSeries>(true);
        public static void HandleStackingBar100Series(this SfChart chart) => chart.HandleSeries<ObdenixStackingBar100Series>(true);
        public static void HandleStackingColumnSeries(this SfChart chart) => chart.HandleSeries<ObdenixStackingColumnSeries>(true);
        public static void HandleStackingColumn100Series(this SfChart chart) => chart.HandleSeries<ObdenixStackingColumn100Series>(true);

        /// <summary>
        /// Gives the segments of the chart's series of one kind their rounded-corner position. In a
        /// plain series every segment takes its series' position; in a stack only the outermost
        /// segment of each category on each side of zero does (the one of the last series), the
        /// others get none.
        /// </summary>
        internal static void HandleSeries<TSeries>(this SfChart chart, bool stacked) where TSeries : ChartSeries, IObdenixRoundedCorner, IObdenixSegmentHandling
        {
            var segments = chart.VisibleSeries.OfType<TSeries>()
                .SelectMany(series => series.ChartSegments.OfType<IObdenixRoundedCornerSegment>().Select(segment => (series, segment)))
                .ToList();

            foreach (var (series, segment) in segments)
            {
                var outermost = !stacked || segments.Last(other => other.segment.XData == segment.XData && other.segment.YData >= 0 == segment.YData >= 0).segment == segment;
                segment.RoundedCornersPosition = outermost ? series.RoundedCornersPosition : RoundedCornersPosition.None;
                segment.UpdateCornerRadius();
            }
        }

        private sealed class DoubleToThicknessConverter : IValueConverter
        {
            public static readonly DoubleToThicknessConverter Instance = new();
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => new Thickness(value is double d ? d : 0d);
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => ((Thickness)value).Left;
        }
    }
}
