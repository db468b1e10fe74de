/*
 * Type tests for Connector values, built like the Connection helpers, plus a check whether a
 * connector's connection is linked. Each named method delegates to the generic Is<T>, so
 * subclasses of a connector type match, and null gives false.
 */
namespace Obdenix.BuildingBlocks
{
    public static class ConnectorExtensions
    {
        #region Methods

        public static bool Is<T>(this Connector value) where T : Connector
        {
            return value is T;
        }

        public static bool Is<T>(this Connector value, out T input) where T : Connector
        {
            // input is always assigned: the cast connector when the type matches, null otherwise.
            return (input = value as T) != null;
        }

        public static bool IsInlineInput(this Connector value)
        {
            return value.Is<InlineInputConnector>();
        }

        public static bool IsInlineInput(this Connector value, out InlineInputConnector input)
        {
            return value.Is(out input);
        }

        public static bool IsExternalInput(this Connector value)
        {
            return value.Is<ExternalInputConnector>();
        }

        public static bool IsExternalInput(this Connector value, out ExternalInputConnector input)
        {
            return value.Is(out input);
        }

        public static bool IsStatementInput(this Connector value)
        {
            return value.Is<StatementInputConnector>();
        }

        public static bool IsStatementInput(this Connector value, out StatementInputConnector input)
        {
            return value.Is(out input);
        }

        public static bool IsNextStatementInput(this Connector value)
        {
            return value.Is<NextStatementConnector>();
        }

        public static bool IsNextStatementInput(this Connector value, out NextStatementConnector input)
        {
            return value.Is(out input);
        }

        public static bool IsConnected(this Connector value)
        {
            // When the connector is null, the null-conditional chain yields null and the result is
            // false; otherwise it is the result of IsConnected on its Connection.
            return value?.Connection.IsConnected() ?? false;
        }
        #endregion
    }
}
