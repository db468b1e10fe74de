/*
 * A connector for external value inputs: it enables quick add and pads its top and bottom by
 * Constants.ExternalInputOffsetY.
 */
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    public class ExternalInputConnector : Connector
    {
        public ExternalInputConnector(Connection connection) 
            : base(connection)
        {
            this.Margin = new Thickness(0, Constants.ExternalInputOffsetY, 0, Constants.ExternalInputOffsetY);
        }

        protected override bool IsQuickAddPossible()
        {
            return true;
        }
    }
}
