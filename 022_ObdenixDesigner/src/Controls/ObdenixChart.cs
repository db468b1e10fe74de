/*
 * Extends the Syncfusion chart so that each change of series bounds re-runs the custom segment
 * handling for the visible series. The handling runs only once every participating series has
 * built its segments.
 */
namespace Obdenix.Designer.Controls
{
    using Syncfusion.UI.Xaml.Charts;
    using System.Linq;
    using Obdenix.Designer.Controls.Runtime;

    public class ObdenixChart : SfChart
    {
        public ObdenixChart()
        {
            this.SeriesBoundsChanged += this.OnSeriesBounds;
            this.IsTabStop = false;
        }

        private void OnSeriesBounds(object? sender, Syncfusion.UI.Xaml.Charts.ChartSeriesBoundsEventArgs e)
        {
            this.UpdateSegments();
        }

        public void UpdateSegments()
        {
            // Only series that implement IObdenixSegmentHandling take part in the readiness check;
            // any other series is ignored.
            var obdenixSegmentedSeries = this.VisibleSeries.OfType<IObdenixSegmentHandling>().ToArray();

            var allSegmentsCreated = true;

            foreach (var pSeries in obdenixSegmentedSeries)
            {
                if (!pSeries.ChartSegmentsCreated)
                    allSegmentsCreated = false;
            }

            // The handlers run only when every such series reports its segments as created, and
            // not at all when there are none. A partly built chart is left alone until a later
            // bounds change.
            if (allSegmentsCreated && obdenixSegmentedSeries.Length > 0)
            {
                this.HandleBarSeries();
                this.HandleColumnSeries();
                this.HandleRangeColumnSeries();
                this.HandleStackingBarSeries();
                this.HandleStackingBar100Series();
                this.HandleStackingColumnSeries();
                this.HandleStackingColumn100Series();
            }
        }
    }
}
