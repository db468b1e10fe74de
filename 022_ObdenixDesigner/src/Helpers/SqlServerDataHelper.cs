using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers;

/// <summary>
/// Static helpers around SqlConnection; each method that takes a connection string opens and
/// disposes its own connection, while the overloads taking a SqlConnection expect it already open
/// and leave it open.
/// </summary>
internal static class SqlServerDataHelper
{
  public static string CreateConnectionString(string serverName, string catalog, string userName, string password)
  {
    // Values are quoted by the builder where needed, so a semicolon stays inside its value.
    return new SqlConnectionStringBuilder
    {
      DataSource = serverName ?? string.Empty,
      InitialCatalog = catalog ?? string.Empty,
      UserID = userName ?? string.Empty,
      Password = password ?? string.Empty
    }.ConnectionString;
  }

  /// <summary>
  /// Reads only the schema of the statement's result (column names and types), never its rows.
  /// </summary>
  public static ListElementColumnInfoCollection GetMetadata(string connectionString, string statement)
  {
    using var table = new DataTable();
    using (var conn = new SqlConnection(connectionString))
    using (var dataAdapter = new SqlDataAdapter(statement, conn))
    {
      conn.Open();
      // SchemaType.Source keeps the column definitions as the server reports them, without
      // applying any table mappings.
      dataAdapter.FillSchema(table, SchemaType.Source);
    }

    var columns = new ListElementColumnInfoCollection();
    columns.FromDataTable(table);
    return columns;
  }


  public static DataTable GetData(string connectionString, string statement)
  {
    var results = new DataTable();
    using (var conn = new SqlConnection(connectionString))
    using (var dataAdapter = new SqlDataAdapter(statement, conn))
    {
      conn.Open();
      dataAdapter.Fill(results);
    }
    return results;
  }

  /// <summary>
  /// The caller owns the connection and its lifetime; nothing here opens or closes it.
  /// </summary>
  public static DataTable GetData(SqlConnection connection, string statement)
  {
    var results = new DataTable();
    using (var dataAdapter = new SqlDataAdapter(statement, connection))
    {
      dataAdapter.Fill(results);
    }
    return results;
  }

  public static Task<DataTable> GetDataAsync(string serverName, string catalog, string userName, string password, string statement, CancellationToken cancellationToken, bool useUnicodeColumnNames = false)
  {
    return GetDataAsync(CreateConnectionString(serverName, catalog, userName, password), statement, cancellationToken, useUnicodeColumnNames);
  }

  /// <summary>
  /// The result is capped at the preview row count from settings, so this is meant for previews,
  /// not full exports.
  /// </summary>
  public static async Task<DataTable> GetDataAsync(string connectionString, string statement, CancellationToken cancellationToken, bool useUnicodeColumnNames = false)
  {
    var table = new DataTable();

    using (var connection = new SqlConnection(connectionString))
    using (var adapter = new SqlDataAdapter(statement, connection))
    {
      await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
      // Set after opening but before Fill, so the 120-second limit applies to the query itself;
      // the open honours the cancellation token, the Fill does not.
      adapter.SelectCommand.CommandTimeout = 120;

      adapter.Fill(table);
    }

    // String columns get empty strings in place of DBNull so bound views show blanks instead of
    // nulls; other column types keep DBNull.
    foreach (DataRow row in table.Rows)
    {
      for (int i = 0; i < table.Columns.Count; i++)
      {
        if (table.Columns[i].DataType == typeof(string) && row[i] == DBNull.Value)
          row[i] = string.Empty;
      }
    }

    if (useUnicodeColumnNames)
      DataSourceHelper.ReplaceColumnNames(table.Columns);

    var dataRows = table.AsEnumerable();

    // CopyToDataTable throws on an empty sequence, so an empty table is returned as is; otherwise
    // Take keeps at most the preview count, e.g. 1,000 rows with a setting of 100 gives 100.
    return dataRows.Any() == false
      ? table
      : dataRows.Take(SettingsHelper.ReadPreviewDataCount()).CopyToDataTable();
  }

  /// <summary>
  /// Executes the specified statement.
  /// </summary>
  /// <returns></returns>
  public static int ExecuteNonQuery(string connectionString, string statement)
  {
    using (var conn = new SqlConnection(connectionString))
    using (var cmd = new SqlCommand(statement, conn))
    {
      conn.Open();
      return cmd.ExecuteNonQuery();
    }
  }

  /// <summary>
  /// Executes the specified statement.
  /// </summary>
  /// <returns></returns>
  public static int ExecuteNonQuery(SqlConnection connection, string statement)
  {
    using (var cmd = new SqlCommand(statement, connection))
    {
      return cmd.ExecuteNonQuery();
    }
  }

  /// <summary>
  /// Executes the specified statement asynchronous.
  /// </summary>
  /// <returns></returns>
  public static async Task<int> ExecuteNonQueryAsync(string connectionString, string statement)
  {
    using (var conn = new SqlConnection(connectionString))
    using (var cmd = new SqlCommand(statement, conn))
    {
      conn.Open();
      return await cmd.ExecuteNonQueryAsync();
    }
  }

  /// <summary>
  /// Runs a stored procedure on an already open connection and returns its first result set.
  /// Entries whose value is itself a dictionary also receive output and return values back into
  /// their "Value" key afterwards.
  /// </summary>
  public static DataTable ExecuteStoredProcedure(SqlConnection connection, string storedProcedure, IDictionary<string, object> parameters)
  {
    using (var cmd = new SqlCommand(storedProcedure, connection))
    {
      cmd.CommandType = CommandType.StoredProcedure;

      List<string> outputParams = new List<string>();

      if (parameters != null && parameters.Count > 0)
      {
        foreach (var kvp in parameters)
        {
          // Parameter keys are given without the "@" prefix; it is added here and again when
          // reading outputs, so both places must agree.
          var id = "@" + kvp.Key;

          if (kvp.Value is IDictionary<string, object> paramData)
          {
            // Parameter data is provided in form of a dictionary - this indicates a call coming from 
            // the new VariableParameterSelector user control.

            ParameterDirection? paramType = null;
            SqlDbType? sqlType = null;
            int? length = null;
            object? value = null;

            if (paramData.TryGetValue("ParamType", out var paramTypeObj) && paramTypeObj is string sParamType && Enum.TryParse(sParamType, out ParameterDirection direction))
              paramType = direction;

            if (paramData.TryGetValue("SqlType", out var sqlTypeObj) && sqlTypeObj is string sSqlType && Enum.TryParse(sSqlType, out SqlDbType type))
              sqlType = type;

            if (paramData.TryGetValue("Length", out var lengthObj) && lengthObj is double dLength)
            {
              // For some reason the json deserialization delivers doubles rather than int.
              // We therefore cast to double and then convert to int via System.Convert.ToInt32()
              // in an attempt to fix a very nasty roundoff issue occurring when casting from 
              // double to int directly.
              try
              {
                // This cast unboxes the same double the pattern already matched; Convert.ToInt32
                // rounds to the nearest integer, e.g. 49.9999 becomes 50 where a cast would give
                // 49. Overflow is swallowed, leaving length null.
                var length64 = (double)lengthObj; // Json.NET deserializes to double rather than int...
                length = Convert.ToInt32(length64);
              }
              catch
              {
                // ignored
              }
            }

            paramData.TryGetValue("Value", out var valueObj);

            // A missing or unparsable ParamType is treated as Input.
            if (!paramType.HasValue || paramType.HasValue && paramType.Value == ParameterDirection.Input)
            {
              // With an explicit type a null value can still be sent as DBNull of that type;
              // without one, SqlParameter infers the type from the value.
              if (sqlType != null && length != null)
              {
                // Type and length are specified - make sure to pass those as well as we may have DBNull values...
                cmd.Parameters.Add(id, sqlType.Value, length.Value).Value = valueObj ?? DBNull.Value;
              }
              else
              {
                cmd.Parameters.Add(new SqlParameter(id, valueObj ?? DBNull.Value));
              }
            }
            else if (paramType.HasValue && paramType.Value == ParameterDirection.ReturnValue)
            {
              // The return value is always typed Int, whatever SqlType says.
              cmd.Parameters.Add(id, SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
              outputParams.Add(id);
            }
            else if (paramType.HasValue && (paramType.Value == ParameterDirection.Output || paramType.Value == ParameterDirection.InputOutput) && sqlType != null && length != null)
            {
              // An output parameter with no supplied value is seeded with a type-specific default
              // so it isn't sent as null.
              if (valueObj == null)
                valueObj = GetDefaultValue(sqlType.Value);

              var output = cmd.Parameters.Add(id, sqlType.Value, length.Value);
              output.Value = valueObj;
              output.Direction = paramType.Value;

              outputParams.Add(id);
            }
            else
            {
              throw new InvalidOperationException($"Unable to set SQL stored procedure parameter '{kvp.Key}'.");
            }
          }
          else
          {
            // Simple dictionary of parameter names and values was provided - this indicates a call coming from 
            // the standard designer data connections dialog.
            cmd.Parameters.Add(new SqlParameter(id, kvp.Value ?? DBNull.Value));
          }
        }
      }


      // The reader is disposed when this block ends, also when loading throws.
      using var reader = cmd.ExecuteReader();
      var results = new DataTable();
      results.Load(reader);

      // Load may already have closed the reader; only when it hasn't, further result sets are
      // consumed and discarded so output parameters become readable.
      while (!reader.IsClosed)
      {
        // load all data sets into temporary tables, because we don't know
        // how to handle multiple tables...
        var dc = new DataTable();
        dc.Load(reader);
      }

      // Output parameters must be set, since they are not in our parameter collection
      // (i.e. are not referenced).

      if (parameters != null && parameters.Count > 0)
      {
        // Output and return values are only populated after all results are consumed, hence this
        // second pass after reading.
        foreach (var kvp in parameters)
        {
          var id = "@" + kvp.Key;

          if (kvp.Value is IDictionary<string, object> paramData && outputParams.Contains(id))
          {
            var param = cmd.Parameters[id];
            if (paramData.ContainsKey("Value"))
              paramData["Value"] = param.Value; // null values are OK since we get null then
            else
              paramData.Add("Value", param.Value);
          }
        }
      }

      return results;
    }
  }

  /// <summary>
  /// Default sent for an Output or InputOutput parameter when none is given; null for binary and
  /// structured types, and an exception for any type not listed.
  /// </summary>
  private static object? GetDefaultValue(SqlDbType sqlType)
  {
    switch (sqlType)
    {
      case SqlDbType.BigInt:
        return 0L;
      case SqlDbType.Bit:
        return false;
      case SqlDbType.Char:
      case SqlDbType.NChar:
      case SqlDbType.NText:
      case SqlDbType.NVarChar:
      case SqlDbType.Text:
      case SqlDbType.VarChar:
      case SqlDbType.Xml:
        return string.Empty;
      case SqlDbType.DateTime:
      case SqlDbType.SmallDateTime:
      case SqlDbType.Date:
      case SqlDbType.DateTime2:
        // Date and time types default to the current local time, not to a fixed value.
        return DateTime.Now;
      case SqlDbType.Time:
        return DateTime.Now.TimeOfDay;
      case SqlDbType.Decimal:
      case SqlDbType.Money:
      case SqlDbType.SmallMoney:
        return decimal.Zero;
      case SqlDbType.Float:
        return 0.0d;
      case SqlDbType.Int:
        return 0;
      case SqlDbType.Real:
        return 0.0f;
      case SqlDbType.SmallInt:
        return (short)0;
      case SqlDbType.TinyInt:
        return (byte)0;


      case SqlDbType.Binary:
      case SqlDbType.Image:
      case SqlDbType.UniqueIdentifier:
      case SqlDbType.Timestamp:
      case SqlDbType.VarBinary:
      case SqlDbType.Variant:
      case SqlDbType.Udt:
      case SqlDbType.Structured:
      case SqlDbType.DateTimeOffset:
        return null; // whereever we have a binary stream we are screwed anyway...

      default:
        throw new ArgumentOutOfRangeException(nameof(sqlType));
    }

  }

}
