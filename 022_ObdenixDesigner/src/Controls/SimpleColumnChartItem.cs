/*
 * Column chart item that passes its SimpleColumnChartInfo model to the shared chart base, and
 * CreateModel returns a new default SimpleColumnChartInfo.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    internal class SimpleColumnChartItem : SimpleChartItem
    {
        public SimpleColumnChartItem(Obdenix.Designer.DataModels.SimpleColumnChartInfo model)
            : base(model)
        {
        }

        public static ControlInfo CreateModel()
        {
            return new Obdenix.Designer.DataModels.SimpleColumnChartInfo();
        }
    }
}
