/*
 * Common base for the simple chart items: it forwards the chart model to SfChartItem and offers
 * overridable sample data plus an empty sample-series hook that subclasses may fill in.
 */
using Syncfusion.UI.Xaml.Charts;
using System.Collections.Generic;

namespace Obdenix.Designer.Controls
{
    internal abstract class SimpleChartItem : SfChartItem
    {
        public SimpleChartItem(Obdenix.Designer.DataModels.SimpleChartInfo model)
            : base(model)
        {
        }

        /// <summary>
        /// Builds a new list of five fixed category and number pairs on each call, so a caller can
        /// change it without affecting later calls.
        /// </summary>
        public virtual IList<SampleData> CreateSampleData()
        {
            return new List<SampleData>
            {
                new SampleData() {Category = "Category 1", Number = 652},
                new SampleData() {Category = "Category 2", Number = 1214},
                new SampleData() {Category = "Category 3", Number = 317},
                new SampleData() {Category = "Category 4", Number = 1878},
                new SampleData() {Category = "Category 5", Number = 745},
            };
        }

        public virtual void UpdateSampleSeries(ChartSeries chartSeries)
        {
        }
    }
}
