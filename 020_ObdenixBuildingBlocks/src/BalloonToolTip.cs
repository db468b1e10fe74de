/*
 * Tooltip that picks its default style by its own type and has a minimum size of 100 by 50.
 */
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks
{
    public class BalloonToolTip : ToolTip
    {
        public BalloonToolTip()
        {
            DefaultStyleKey = typeof(BalloonToolTip);
            MinWidth = 100;
            MinHeight = 50;
        }
    }
}
