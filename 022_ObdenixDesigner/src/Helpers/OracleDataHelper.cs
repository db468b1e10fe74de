/*
 * Provides the same schema, query and command operations as the ODBC helper through the Oracle
 * managed ADO.NET provider, and builds or takes apart connection strings whose data source has the
 * form server:port/SID. The connection-string overloads of GetData and ExecuteNonQuery open an
 * OracleConnection, pass it to the DbConnection overloads that do the checks and the work, and
 * close it afterwards. CreateConnectionString and RestoreFromOracleConnectionString work as a
 * pair: the first writes the data source, user and password, and the second reads them back
 * through OracleConnectionStringBuilder, splitting the data source at the colon and the slash.
 */
using Obdenix.Designer.DataModels;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Obdenix.Designer.Helpers
{
    internal class OracleDataHelper : OdbcDataHelper
    {
        /// <summary>
        /// The same schema-only read as the ODBC version, made through the Oracle adapter and
        /// connection; no rows are fetched.
        /// </summary>
        public override ListElementColumnInfoCollection GetMetadata(string connectionString, string statement)
        {
            using (var dt = new DataTable())
            {
                using (var conn = new Oracle.ManagedDataAccess.Client.OracleConnection(connectionString))
                using (var adapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(statement, conn))
                {
                    conn.Open();
                    adapter.FillSchema(dt, SchemaType.Source);
                }

                dt.Columns.ReplaceColumnNames();
                var infoColl = new ListElementColumnInfoCollection();
                infoColl.FromDataTable(dt);
                return infoColl;
            }
        }

        public override DataTable GetData(string connectionString, string statement, int maxItems = -1)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException(nameof(connectionString));
            }
            if (string.IsNullOrEmpty(statement))
            {
                throw new ArgumentNullException(nameof(statement));
            }

            using (var conn = new Oracle.ManagedDataAccess.Client.OracleConnection(connectionString))
            {
                conn.Open();
                return GetData(conn, statement, maxItems);
            }
        }

        public override DataTable GetData(DbConnection connection, string statement, int maxItems = -1)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            // Only the Closed state is rejected; the cast at the adapter throws
            // InvalidCastException for a connection that is not an OracleConnection.
            if (connection.State == ConnectionState.Closed)
            {
                throw new ArgumentException("Oracle connection is closed.");
            }

            if (string.IsNullOrEmpty(statement))
            {
                throw new ArgumentNullException(nameof(statement));
            }

            // This table is not wrapped in a using block: when it has rows a copy is returned,
            // otherwise this table itself.
            var dt = new DataTable();
            using (var adapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(statement, (Oracle.ManagedDataAccess.Client.OracleConnection)connection))
            {
                adapter.Fill(dt);
            }

            dt.Columns.ReplaceColumnNames();

            var dataCount = dt.AsEnumerable();
            if (dataCount.Any())
            {
                // The row cap is the preview count from SettingsHelper.ReadPreviewDataCount.
                // Example: 500 rows with a preview count of 50 copy the first 50 into a new table;
                // a count of 0 leaves Take empty and CopyToDataTable throws
                // InvalidOperationException.
                return dataCount.Take(SettingsHelper.ReadPreviewDataCount()).CopyToDataTable();
            }
            else
            {
                return dt;
            }
        }

        public override int ExecuteNonQuery(string connectionString, string statement)
        {
            using (var conn = new Oracle.ManagedDataAccess.Client.OracleConnection(connectionString))
            {
                conn.Open();
                return ExecuteNonQuery(conn, statement);
            }
        }

        public override int ExecuteNonQuery(DbConnection connection, string statement)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (connection.State == ConnectionState.Closed)
            {
                throw new ArgumentException("Oracle connection is closed.");
            }

            if (string.IsNullOrEmpty(statement))
            {
                throw new ArgumentNullException(nameof(statement));
            }

            using (var cmd = new Oracle.ManagedDataAccess.Client.OracleCommand(statement, (Oracle.ManagedDataAccess.Client.OracleConnection)connection))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public override async Task<int> ExecuteNonQueryAsync(string connectionString, string statement)
        {
            using (var conn = new Oracle.ManagedDataAccess.Client.OracleConnection(connectionString))
            using (var cmd = new Oracle.ManagedDataAccess.Client.OracleCommand(statement, conn))
            {
                conn.Open();
                // Awaiting inside the using blocks keeps the connection and the command alive
                // until the command finishes; Open itself runs synchronously.
                return await cmd.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Generates a connection string.
        /// </summary>
        /// <param name="serverName">Server name.</param>
        /// <param name="port">Port.</param>
        /// <param name="sid">SID.</param>
        /// <param name="userName">User name.</param>
        /// <param name="password">Password.</param>
        /// <returns>Connection string.</returns>
        public string CreateConnectionString(string serverName, int port, string sid, string userName = "", string password = "")
        {
            // serverName and sid must be non-empty and port non-negative; userName and password
            // may be empty.
            if (string.IsNullOrEmpty(serverName))
            {
                throw new ArgumentNullException(nameof(serverName));
            }

            if (port < 0)
            {
                throw new ArgumentException("The port cannot be negative");
            }

            if (string.IsNullOrEmpty(sid))
            {
                throw new ArgumentNullException(nameof(sid));
            }

            // An int always formats to digits, so the colon and the port are always written, and
            // port 0 gives "server:0".
            var portStr = port.ToString();

            var connectionString = new StringBuilder();
            connectionString.Append("Data Source=");
            connectionString.Append(serverName);
            if (!string.IsNullOrWhiteSpace(portStr))
            {
                connectionString.Append(':');
                connectionString.Append(portStr);
            }

            if (!string.IsNullOrWhiteSpace(sid))
            {
                connectionString.Append('/');
                connectionString.Append(sid);
            }

            // Example: server db1, port 1521, SID ORCL, user u1 and password p1 give "Data
            // Source=db1:1521/ORCL;User Id=u1;Password=p1".
            connectionString.Append(';');
            // User name and password are quoted where needed, and empty defaults produce "User
            // Id=;Password=".
            DbConnectionStringBuilder.AppendKeyValuePair(connectionString, "User Id", userName);
            DbConnectionStringBuilder.AppendKeyValuePair(connectionString, "Password", password);
            return connectionString.ToString();
        }

        /// <summary>
        /// Restores parameters from a connection string.
        /// </summary>
        /// <param name="connectionString">Connection string.</param>
        /// <param name="serverName">Server name.</param>
        /// <param name="port">Port.</param>
        /// <param name="sid">SID.</param>
        /// <param name="userName">User name.</param>
        /// <param name="password">Password.</param>
        public void RestoreFromOracleConnectionString(string connectionString, out string serverName, out int port, out string sid, out string userName, out string password)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException(nameof(connectionString));
            }

            // The builder parses the whole string; only Data Source, User Id and Password are read
            // from it below.
            var connStrBuilder = new Oracle.ManagedDataAccess.Client.OracleConnectionStringBuilder(connectionString);
            
            // serverName:port/SID;

            var dataSource = connStrBuilder.DataSource;
            var posDblDot = -1;
            var posSID = -1;

            //read port if available
            posDblDot = dataSource.IndexOf(':');
            // port stays -1 when the data source has no colon.
            port = -1;
            if (posDblDot != -1)
            {
                // The port ends just before the slash, or at the end of the string when there is
                // no slash (IndexOf gives -1, minus 1 gives -2). Example: "db1:1521/ORCL" has the
                // colon at 3 and the slash at 8, so resultLength is 7 and Substring(4, 4) is
                // "1521"; "db1:1521" has length 8, so resultLength is again 7. A port that is not
                // digits makes int.Parse throw FormatException.
                var resultLength = dataSource.IndexOf('/') - 1;
                if (resultLength == -2) resultLength = dataSource.Length - 1;

                port = int.Parse(dataSource.Substring(posDblDot + 1, resultLength - posDblDot));
            }

            //read sid if available
            posSID = dataSource.IndexOf('/');
            sid = string.Empty;
            if (posSID != -1)
            {
                // Everything after the first slash is the SID, so "db1:1521/ORCL" gives "ORCL";
                // with no slash the SID stays empty.
                sid = dataSource.Substring(posSID + 1, dataSource.Length - posSID - 1);
            }

            password = connStrBuilder.Password;
            userName = connStrBuilder.UserID;
          

            //read server name
            if (posDblDot != -1)
            {
                // The server name is the text before the colon if there is one, otherwise the text
                // before the slash, otherwise the whole data source; "db1/ORCL" gives db1 with
                // port -1.
                serverName = connStrBuilder.DataSource.Substring(0, posDblDot);
            }
            else if (posSID != -1)
            {
                serverName = connStrBuilder.DataSource.Substring(0, posSID);
            }
            else
            {
                serverName = connStrBuilder.DataSource;
            }

        }
    }
}
