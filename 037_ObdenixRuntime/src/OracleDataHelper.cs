using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Text;

using Oracle.ManagedDataAccess.Client;

using System.Threading.Tasks;


namespace Obdenix.Runtime
{
    /// <summary>
    /// Oracle variant of the ODBC helper. Queries and commands go through ODP.NET types, so any
    /// DbConnection handed in must be an OracleConnection or the cast fails.
    /// </summary>
    public class OracleDataHelper : OdbcDataHelper
    {
        #region Members: Interface DataHelper

        /// <summary>
        /// Returns the column meta data of a SQL statement result.
        /// </summary>
        /// <param name="connectionString">The Oracle data source connection string.</param>
        /// <param name="statement">The SQL statement.</param>
        /// <returns></returns>
        public override ListElementColumnCollection GetMetadata(string connectionString, string statement)
        {
            using (DataTable tmpTable = new DataTable())
            {
                using (OracleConnection conn = new OracleConnection(connectionString))
                using (OracleDataAdapter adapter = new OracleDataAdapter(statement, conn))
                {
                    conn.Open();
                    // FillSchema reads only the column layout of the statement, so no rows are
                    // transferred to build the metadata.
                    adapter.FillSchema(tmpTable, SchemaType.Source);
                }

                // Column names are rewritten before the metadata is built, so the metadata and
                // GetData results use the same names.
                DataSourceHelper.ReplaceColumnNames(tmpTable.Columns);
                ListElementColumnCollection metadata = new ListElementColumnCollection();
                metadata.FromDataTable(tmpTable);

                return metadata;
            }
        }

        /// <summary>
        /// Gets the result set of an SQL statement.
        /// </summary>
        /// <param name="connectionString">The Oracle data source connection string.</param>
        /// <param name="statement">The SQL statement.</param>
        /// <param name="maxItems">Not used.</param>
        /// <returns></returns>
        public override DataTable GetData(string connectionString, string statement, int maxItems = -1)
        {
            if (string.IsNullOrEmpty(connectionString)) throw new ArgumentNullException("connectionString");
            if (string.IsNullOrEmpty(statement)) throw new ArgumentNullException("statement");

            using (OracleConnection conn = new OracleConnection(connectionString))
            {
                conn.Open();

                // The connection is disposed when this returns, which is safe because the adapter
                // has already copied all rows into the table.
                return this.GetData(conn, statement, maxItems);
            }
        }

        /// <summary>
        /// Gets the result set of an SQL statement.
        /// </summary>
        /// <param name="connection">An open Oracle connection.</param>
        /// <param name="statement">The SQL statement.</param>
        /// <param name="maxItems">Not used.</param>
        /// <returns></returns>
        public override DataTable GetData(DbConnection connection, string statement, int maxItems = -1)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            // Only Closed is rejected. A Broken or Connecting connection gets through and fails
            // later, inside Fill.
            if (connection.State == ConnectionState.Closed) throw new ArgumentException("Oracle connection is closed.");
            if (string.IsNullOrEmpty(statement)) throw new ArgumentNullException("statement");

            DataTable data = new DataTable();
            // The cast throws InvalidCastException for a connection from another provider.
            using (OracleDataAdapter adapter = new OracleDataAdapter(statement, (OracleConnection)connection))
            {
                adapter.Fill(data);
            }
            DataSourceHelper.ReplaceColumnNames(data.Columns);

            return data;
        }

        /// <summary>
        /// Execute a INSERT, UPDATE, DELETE or DDL (e.g. DROP, ALTER or CREATE) statement.
        /// 
        /// The method executes an SQL statement that does not return a result set. For statements other than INSERT, UPDATE and DELETE the return value is
        /// -1. 
        /// </summary>
        /// <param name="connectionString">The Oracle data source connection string.</param>
        /// <param name="statement">The SQL statement.</param>
        /// <returns></returns>
        public override int ExecuteNonQuery(string connectionString, string statement)
        {
            using (OracleConnection conn = new OracleConnection(connectionString))
            {
                conn.Open();

                return this.ExecuteNonQuery(conn, statement);
            }
        }

        /// <summary>
        /// Execute a INSERT, UPDATE, DELETE or DDL (e.g. DROP, ALTER or CREATE) statement.
        /// 
        /// The method executes an SQL statement that does not return a result set. For statements other than INSERT, UPDATE and DELETE the return value is
        /// -1. 
        /// </summary>
        /// <param name="connection">An open Oracle connection.</param>
        /// <param name="statement">The SQL statement.</param>
        /// <returns></returns>
        public override int ExecuteNonQuery(DbConnection connection, string statement)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            if (connection.State == ConnectionState.Closed) throw new ArgumentException("Oracle connection is closed.");
            if (string.IsNullOrEmpty(statement)) throw new ArgumentNullException("statement");

            using (OracleCommand cmd = new OracleCommand(statement, (OracleConnection)connection))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Async version of ExecuteNonQuery.
        /// </summary>
        /// <param name="connectionString">The Oracle data source connection string.</param>
        /// <param name="statement">The SQL statement.</param>
        /// <returns>Returns a task with a integer as return value. See also remarks for method ExecuteNonQuery.</returns>
        public override async Task<int> ExecuteNonQueryAsync(string connectionString, string statement)
        {
            using (OracleConnection conn = new OracleConnection(connectionString))
            using (OracleCommand cmd = new OracleCommand(statement, conn))
            {
                conn.Open();
                return await cmd.ExecuteNonQueryAsync();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates an Oracle connection string.
        /// </summary>
        /// <param name="serverName">Oracle server name or machine name.</param>
        /// <param name="port">Port of the Oracle database connection.</param>
        /// <param name="sid">Oracle instance to connect to.</param>
        /// <param name="userName">The username for the connection.</param>
        /// <param name="password">The password for the connection.</param>
        /// <returns>The Oracle connection string based on Oracle Data Provider for .Net (ODP.NET).</returns>
        public string CreateConnectionString(string serverName, int port, string sid, string userName = "", string password = "")
        {
            if (string.IsNullOrEmpty(serverName))
                throw new ArgumentNullException("serverName");

            if (port < 0)
                throw new ArgumentException("The port cannot be negative");

            if (string.IsNullOrEmpty(sid))
                throw new ArgumentNullException("sid");

			// A non-negative int always gives a non-empty string, so the port block below always
			// runs. Port 0 becomes ":0".
			string portStr = port.ToString();

            StringBuilder builder = new StringBuilder();
            builder.Append("Data Source=");
            builder.Append(serverName);

            // This check never fails for the string above, and the sid check below never fails
            // after the guard, so the result is always "host:port/sid".
            if (!String.IsNullOrWhiteSpace(portStr))
            {
                builder.Append(':');
                builder.Append(portStr);
            }

            if (!String.IsNullOrWhiteSpace(sid))
            {
                builder.Append('/');
                builder.Append(sid);
            }

            builder.Append(';');

            // User and password are quoted where needed, so a value containing ';' or '=' stays
            // one value.
            DbConnectionStringBuilder.AppendKeyValuePair(builder, "User Id", userName);
            DbConnectionStringBuilder.AppendKeyValuePair(builder, "Password", password);

            return builder.ToString();

        }

        /// <summary>
        /// Restores the incoming information from a Oracle connection string.
        /// </summary>
        /// <param name="connectionString">The Oracle connection string.</param>
        /// <param name="serverName">The restored Oracle server name.</param>
        /// <param name="port">The restored port.</param>
        /// <param name="sid">The restored sid.</param>
        /// <param name="userName">The restored userName.</param>
        /// <param name="password">The restored password.</param>
        public void RestoreFromOracleConnectionString(string connectionString, out string serverName, out int port, out string sid, out string userName, out string password)
        {
            if (string.IsNullOrEmpty(connectionString)) throw new ArgumentNullException("connectionString");

            var conBuilder = new OracleConnectionStringBuilder(connectionString);

            // DataSource is expected in the "host[:port][/sid]" form that CreateConnectionString
            // writes. Other descriptor formats get split at ':' and '/' in the same way.
            string dataSource = conBuilder.DataSource;

            // try to restore port/sid from DataSource(old behavior)
            int portIndex = -1;
            int sidIndex = -1;

            portIndex = dataSource.IndexOf(':'); // port start index
            if (portIndex != -1)
            {
                // end index must be directly before sid info (index-var might be -1)
                int end = dataSource.IndexOf('/') - 1; 
                // if no sid, port is at the end of DataSource
                if (end == -2)
                    end = dataSource.Length - 1;

                // Int32.Parse throws on an empty or non-numeric port, such as "db:/ORCL".
                port = Int32.Parse(dataSource.Substring(portIndex + 1, end - portIndex));
            }
            else
                port = -1;

            sidIndex = dataSource.IndexOf('/');
            sid = string.Empty;
            if (sidIndex != -1)
            {
                // Everything after the first '/' is the sid. For "db/ORCL" that is "ORCL", and
                // port stays -1.
                sid = dataSource.Substring(sidIndex + 1, dataSource.Length - sidIndex - 1);
            }
            
            password = conBuilder.Password;
            userName = conBuilder.UserID;

            // Now dataSource only cuts off the server name.
            // so when port not set in DataSource, just use it.. (sid already resolved at previous block
            if (portIndex != -1)
                serverName = conBuilder.DataSource.Substring(0, portIndex);
            else if (sidIndex != -1)
                serverName = conBuilder.DataSource.Substring(0, sidIndex);
            else
                serverName = conBuilder.DataSource;
        }

        #endregion
    }
}
