using System.Data.SqlClient;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer
{
    /// <summary>
    /// Provides a collection of extension methods in order to simplify code snippets.
    /// </summary>
    internal static class ConnectionInfoExtensions
    {
        /// <summary>
        /// Creates the connection string to the data source based on runtime connection information.
        /// </summary>
        public static string CreateConnectionString(this ConnectionInfo connection)
        {
            // Only SQL Server connections produce a string. Every other connection type, including
            // null, returns null, so callers must check the result.
            switch (connection)
            {
                case SqlServerConnectionInfo sqlConnectionInfo:
                    {
                        // Null fields become empty strings, so the builder always gets a value and
                        // the keys still appear in the result. The password is kept in the
                        // returned string.
                        var builder = new SqlConnectionStringBuilder
                        {
                            DataSource = sqlConnectionInfo.Server ?? string.Empty,
                            InitialCatalog = sqlConnectionInfo.Catalog ?? string.Empty,
                            UserID = sqlConnectionInfo.UserName ?? string.Empty,
                            Password = sqlConnectionInfo.Password ?? string.Empty
                        };
                        return builder.ConnectionString;
                    }
                default:
                    return null;
            }
        }
    }
}
