/*
 * A connector with only the base behaviour, so it never shows a quick-add button.
 */
namespace Obdenix.BuildingBlocks
{
    public class NextStatementConnector : Connector
    {
        public NextStatementConnector(Connection connection)
            : base(connection)
        {
        }
    }
}
