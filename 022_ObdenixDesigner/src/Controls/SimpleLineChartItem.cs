/*
 * Line chart item that passes its SimpleLineChartInfo model to the shared chart base, and
 * CreateModel returns a new default SimpleLineChartInfo.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    internal class SimpleLineChartItem : SimpleChartItem
    {
        public SimpleLineChartItem(Obdenix.Designer.DataModels.SimpleLineChartInfo model)
            : base(model)
        {
        }

        public static ControlInfo CreateModel()
        {
            return new Obdenix.Designer.DataModels.SimpleLineChartInfo();
        }
    }
}
