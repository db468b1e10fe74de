/*
 * Pie chart item that passes its SimplePieChartInfo model to the shared chart base, and
 * CreateModel returns a new default SimplePieChartInfo.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    internal class SimplePieChartItem : SimpleChartItem
    {
        public SimplePieChartItem(Obdenix.Designer.DataModels.SimplePieChartInfo model)
            : base(model)
        {
        }

        public static ControlInfo CreateModel()
        {
            return new Obdenix.Designer.DataModels.SimplePieChartInfo();
        }
    }
}
