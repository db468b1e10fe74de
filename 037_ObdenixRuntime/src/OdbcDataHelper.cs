/*
 * Defines ODBC operations for reading column metadata, filling tables and running non-query
 * statements, with GenericOdbcDataHelper implementing them through System.Data.Odbc. Each overload
 * that takes a connection string opens its own connection and, except for GetMetadata, passes it
 * to the overload that takes a DbConnection. Those overloads need a connection that is not closed
 * and cast it to OdbcConnection. Column names in returned tables go through
 * DataSourceHelper.ReplaceColumnNames first.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Threading.Tasks;

namespace Obdenix.Runtime;

/// <summary>
/// Provides helper methods for Odbc data.
/// </summary>
public abstract class OdbcDataHelper
{
    public abstract ListElementColumnCollection GetMetadata(string connectionString, string statement);

    public abstract System.Data.DataTable GetData(string connectionString, string statement, int maxItems = -1);

    public abstract System.Data.DataTable GetData(DbConnection connection, string statement, int maxItems = -1);
    
    public abstract int ExecuteNonQuery(string connectionString, string statement);
    public abstract int ExecuteNonQuery(DbConnection connection, string statement);
    public abstract Task<int> ExecuteNonQueryAsync(string connectionString, string statement);
}

public class GenericOdbcDataHelper : OdbcDataHelper
{
    public override ListElementColumnCollection GetMetadata(string connectionString, string statement)
    {
        // FillSchema with SchemaType.Source reads only column definitions as the source reports
        // them. No rows are loaded.
        using (var metadataTable = new DataTable())
        {
            using (var connection = new OdbcConnection(connectionString))
            {
                using (var adapter = new OdbcDataAdapter(statement, connection))
                {
                    connection.Open();
                    adapter.FillSchema(metadataTable, SchemaType.Source);
                }
            }

            // Names are rewritten after the connection is disposed, because the schema stays in
            // the DataTable.
            DataSourceHelper.ReplaceColumnNames(metadataTable.Columns);
            var columns = new ListElementColumnCollection();
            columns.FromDataTable(metadataTable);
            return columns;
        }
    }

    public override DataTable GetData(string connectionString, string statement, int maxItems = -1)
    {
        // Null and empty both raise ArgumentNullException, for the connection string and for the
        // statement.
        if (string.IsNullOrEmpty(connectionString))
        {
            throw new ArgumentNullException(nameof(connectionString));
        }
        if (string.IsNullOrEmpty(statement))
        {
            throw new ArgumentNullException(nameof(statement));
        }

        using (var connection = new OdbcConnection(connectionString))
        {
            // Opens asynchronously but blocks the calling thread until the connection is open.
            connection.OpenAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            return this.GetData(connection, statement, maxItems);
        }
    }

    public override DataTable GetData(DbConnection connection, string statement, int maxItems = -1)
    {
        if (connection == null)
        {
            throw new ArgumentNullException(nameof(connection));
        }
        // Only the Closed state is rejected; any other state, such as Broken, passes this check.
        if (connection.State == ConnectionState.Closed)
        {
            throw new ArgumentException("ODBC connection is closed.");
        }
        if (string.IsNullOrEmpty(statement))
        {
            throw new ArgumentNullException(nameof(statement));
        }

        using (var dataTable = new DataTable())
        {
            // Any DbConnection that is not an OdbcConnection makes this cast throw
            // InvalidCastException.
            using (var adapter = new OdbcDataAdapter(statement, (OdbcConnection)connection))
            {
                adapter.Fill(dataTable);
            }
            DataSourceHelper.ReplaceColumnNames(dataTable.Columns);
            return dataTable;
        }
    }
    
    /// <summary>
    /// No arguments are checked here; the statement is validated by the overload it delegates to,
    /// after the connection has been opened.
    /// </summary>
    public override int ExecuteNonQuery(string connectionString, string statement)
    {
        using (var connection = new OdbcConnection(connectionString))
        {
            connection.Open();

            return this.ExecuteNonQuery(connection, statement);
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
            // Returns the number of affected rows as ADO.NET reports it, which is -1 for
            // statements that change no rows.
            return cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// The connection is opened synchronously, and the task comes straight from the command without
    /// being awaited in this method.
    /// </summary>
    public override Task<int> ExecuteNonQueryAsync(string connectionString, string statement)
    {
        using (var connection = new OdbcConnection(connectionString))
        {
            using (var cmd = new OdbcCommand(statement, connection))
            {
                connection.Open();

                return cmd.ExecuteNonQueryAsync();
            }
        }
    }
}
