/*
 * Immutable pair of a data source name and an error message, carried into scripts by
 * GlobalEventDataSourceUpdateFailedUserData.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    internal class GlobalEventDataSourceUpdateFailedContext
    {
        public string DataSourceName { get; }

        public string ErrorMessage { get; }

        public GlobalEventDataSourceUpdateFailedContext(string dataSourceName, string errorMessage)
        {
            DataSourceName = dataSourceName;
            ErrorMessage = errorMessage;
        }
    }
}
