using Obdenix.Designer.DataModels;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Common contract for the data-source helpers. Both the ODBC helper and the Oracle helper
    /// derive from it, although the Oracle helper uses the Oracle managed client instead of ODBC.
    /// Overloads that take a connection string open and close their own connection. Overloads that
    /// take a DbConnection reject a closed one and leave it open for the caller.
    /// </summary>
    internal abstract class OdbcDataHelper
    {
        /// <summary>
        /// Returns the schema information from the statement.
        /// </summary>
        /// <param name="connectionString">Connection string.</param>
        /// <param name="statement">SQL statement.</param>
        /// <returns>Schema information.</returns>
        public abstract Designer.DataModels.ListElementColumnInfoCollection GetMetadata(string connectionString, string statement);

        /// <summary>
        /// Executes a SELECT statement and returns a table.
        /// </summary>
        /// <param name="connectionString">Connection string.</param>
        /// <param name="statement">SQL statement.</param>
        /// <param name="maxItems">Limit the maximum number records returned. Negative values 
        /// mean unlimited.</param>
        /// <returns>Data table.</returns>
        public abstract DataTable GetData(string connectionString, string statement, int maxItems = -1);

        /// <summary>
        /// Executes a SELECT statement and returns a table.
        /// </summary>
        /// <param name="connection">Open database connection.</param>
        /// <param name="statement">SQL statement.</param>
        /// <param name="maxItems">Limit the maximum number records returned. Negative values 
        /// mean unlimited.</param>
        /// <returns>Data table.</returns>
        public abstract DataTable GetData(DbConnection connection, string statement, int maxItems = -1);

        /// <summary>
        /// Executes a statement that changes something in the database (INSERT, UPDATE, DELETE).
        /// </summary>
        /// <param name="connectionString">Connection string.</param>
        /// <param name="statement">SQL statement.</param>
        /// <returns>The number of rows affected.</returns>
        public abstract int ExecuteNonQuery(string connectionString, string statement);

        /// <summary>
        /// Executes a statement that changes something in the database (INSERT, UPDATE, DELETE).
        /// </summary>
        /// <param name="connection">Open database connection.</param>
        /// <param name="statement">SQL statement.</param>
        /// <returns>The number of rows affected.</returns>
        public abstract int ExecuteNonQuery(DbConnection connection, string statement);

        /// <summary>
        /// Executes a statement that changes something in the database (INSERT, UPDATE, DELETE).
        /// </summary>
        /// <param name="connectionString">Connection string.</param>
        /// <param name="statement">SQL statement.</param>
        /// <returns>The number of rows affected.</returns>
        public abstract Task<int> ExecuteNonQueryAsync(string connectionString, string statement);
    }
}
