/*
 * Runs SQL through the .NET ODBC provider to read a statement's column schema, to fetch result
 * rows into a DataTable, or to execute commands that return an affected-row count, filling the
 * contract of OdbcDataHelper. The connection-string overloads of GetData and ExecuteNonQuery open
 * their own OdbcConnection, hand it to the matching DbConnection overload, and close it when that
 * call returns. The DbConnection overloads hold the argument checks and need a connection the
 * caller has already opened, which they leave open.
 */
using Obdenix.Designer.DataModels;
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq;
using System.Threading.Tasks;

namespace Obdenix.Designer.Helpers
{
    internal class GenericOdbcDataHelper : OdbcDataHelper
    {
        /// <summary>
        /// Reads only the result's column layout: FillSchema with SchemaType.Source asks the
        /// provider for the statement's columns without adding rows, and the names pass through
        /// ReplaceColumnNames before FromDataTable builds the returned collection.
        /// </summary>
        public override ListElementColumnInfoCollection GetMetadata(string connectionString, string statement)
        {
            using (var dt = new DataTable())
            {
                using (var conn = new OdbcConnection(connectionString))
                using (var adapter = new OdbcDataAdapter(statement, conn))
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

            using (var conn = new OdbcConnection(connectionString))
            {
                // Blocks on OpenAsync until the connection is open; the using block closes it
                // after the delegated call returns, and the filled DataTable keeps its rows apart
                // from the connection.
                conn.OpenAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                return GetData(conn, statement, maxItems);
            }
        }

        public override DataTable GetData(DbConnection connection, string statement, int maxItems = -1)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            // Only the Closed state is rejected; any other state is passed on to the adapter.
            if (connection.State == ConnectionState.Closed)
            {
                throw new ArgumentException("ODBC connection is closed.");
            }

            if (string.IsNullOrEmpty(statement))
            {
                throw new ArgumentNullException(nameof(statement));
            }

            using (var dt = new DataTable())
            {
                // The cast throws InvalidCastException when the connection is not an
                // OdbcConnection.
                using (var adapter = new OdbcDataAdapter(statement, (OdbcConnection)connection))
                {
                    adapter.Fill(dt);
                }

                dt.Columns.ReplaceColumnNames();

                var dataCount = dt.AsEnumerable();
                if (dataCount.Any())
                {
                    // A negative maxItems returns all rows; otherwise at most maxItems rows are returned.
                    var rows = maxItems < 0 ? dataCount : dataCount.Take(maxItems);
                    // Example: 10 fetched rows with maxItems 3 copy 3 rows into a new table; with
                    // maxItems 0 Take is empty, and CopyToDataTable throws on an empty sequence,
                    // so Clone returns the columns with no rows instead.
                    return rows.Any() ? rows.CopyToDataTable() : dt.Clone();
                }
                else
                {
                    // No rows were fetched, so the filled table with its renamed columns is
                    // returned as it is, whatever maxItems holds.
                    return dt;
                }
            }
        }
        public override int ExecuteNonQuery(string connectionString, string statement)
        {
            using (var conn = new OdbcConnection(connectionString))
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
                throw new ArgumentException("ODBC connection is closed.");
            }

            if (string.IsNullOrEmpty(statement))
            {
                throw new ArgumentNullException(nameof(statement));
            }

            using (var cmd = new OdbcCommand(statement, (OdbcConnection)connection))
            {
                // Returns the provider's count of affected rows; the connection stays open for the
                // caller.
                return cmd.ExecuteNonQuery();
            }
        }

        public override Task<int> ExecuteNonQueryAsync(string connectionString, string statement)
        {
            using (var conn = new OdbcConnection(connectionString))
            using (var cmd = new OdbcCommand(statement, conn))
            {
                conn.Open();
                return cmd.ExecuteNonQueryAsync();
            }
        }
    }
}
