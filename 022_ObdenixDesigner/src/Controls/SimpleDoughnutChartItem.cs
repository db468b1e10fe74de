/*
 * Doughnut chart item that passes its SimpleDoughnutChartInfo model to the shared chart base, and
 * CreateModel returns a new default SimpleDoughnutChartInfo instance.
 */
using Syncfusion.UI.Xaml.Charts;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    internal class SimpleDoughnutChartItem : SimpleChartItem
    {
        public SimpleDoughnutChartItem(Obdenix.Designer.DataModels.SimpleDoughnutChartInfo model)
            : base(model)
        {
        }

        public static ControlInfo CreateModel()
        {
            return new Obdenix.Designer.DataModels.SimpleDoughnutChartInfo();
        }
    }
}
