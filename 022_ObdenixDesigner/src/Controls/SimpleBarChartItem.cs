/*
 * Bar chart item that passes its SimpleBarChartInfo model to the shared chart base, and
 * CreateModel returns a new default SimpleBarChartInfo.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    internal class SimpleBarChartItem : SimpleChartItem
    {
        public SimpleBarChartItem(Obdenix.Designer.DataModels.SimpleBarChartInfo model)
            : base(model)
        {
        }

        public static ControlInfo CreateModel()
        {
            return new Obdenix.Designer.DataModels.SimpleBarChartInfo();
        }
    }
}
