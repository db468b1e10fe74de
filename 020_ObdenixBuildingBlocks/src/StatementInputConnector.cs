/*
 * A connector with only the base behaviour, so it never shows a quick-add button.
 */
namespace Obdenix.BuildingBlocks
{
    public class StatementInputConnector : Connector
    {
        public StatementInputConnector(Connection connection)
            : base(connection)
        {
        }
    }
}
