/*
 * A Designer built around a new ScreenInfo model.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    internal class ScreenDesigner : Designer
    {
        public ScreenDesigner()
            : base(new ScreenInfo())
        {
        }
    }
}
