/*
 * Static SQL Server helpers built on System.Data.SqlClient: they build connection strings, read
 * result schemas and rows into DataTables, run statements that return no rows, and call stored
 * procedures. Overloads that take a connection string create, open and dispose their own
 * connection. Overloads that take a SqlConnection use it as given and never dispose it. The async
 * GetData overload also turns DBNull in string columns into empty strings and can rewrite column
 * names. ExecuteStoredProcedure reads parameter settings from nested dictionaries and writes
 * output and return values back into those same dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;

using Obdenix.Common.Logging;

namespace Obdenix.Runtime
{
    public static class SqlServerDataHelper
    {
        #region Members: DataHelper

        /// <summary>
        /// Null arguments become empty strings before they reach the builder.
        /// </summary>
        public static string CreateConnectionString(string serverName, string catalog, string userName, string password)
        {
            // Values are quoted by the builder where needed, so a ';' stays inside its value.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                DataSource = serverName ?? string.Empty,
                InitialCatalog = catalog ?? string.Empty,
                UserID = userName ?? string.Empty,
                Password = password ?? string.Empty
            };
            string connectionString = builder.ConnectionString;

            return connectionString;
        }

        public static ListElementColumnCollection GetMetadata(string connectionString, string statement)
        {
            using (DataTable tmpTable = new DataTable())
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                using (SqlDataAdapter adapter = new SqlDataAdapter(statement, conn))
                {
                    conn.Open();

                    // SchemaType.Source makes FillSchema read only the column definitions of the
                    // statement's result, without loading rows. Column names are kept as the
                    // server returns them.
                    adapter.FillSchema(tmpTable, SchemaType.Source);
                }

                ListElementColumnCollection result = new ListElementColumnCollection();
                result.FromDataTable(tmpTable);

                return result;
            }
        }

        public static DataTable GetData(string connectionString, string statement)
        {
            DataTable data = new DataTable();
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlDataAdapter adapter = new SqlDataAdapter(statement, conn))
            {
                conn.Open();

                adapter.Fill(data);
            }

            return data;
        }

        /// <summary>
        /// If the connection is closed, Fill opens it for the query and closes it again afterwards;
        /// an open connection is left open.
        /// </summary>
        public static DataTable GetData(SqlConnection connection, string statement)
        {
            DataTable data = new DataTable();
            using (SqlDataAdapter adapter = new SqlDataAdapter(statement, connection))
            {
                adapter.Fill(data);
            }

            return data;
        }

        public static Task<DataTable> GetDataAsync(string serverName, string catalog, string userName, string password, string statement, CancellationToken cancellationToken, bool useUnicodeColumnNames = false)
        {
            // Builds the connection string from its parts with CreateConnectionString and passes
            // everything else through unchanged.
            return GetDataAsync(CreateConnectionString(serverName, catalog, userName, password), statement, cancellationToken, useUnicodeColumnNames);
        }

        public static async Task<DataTable> GetDataAsync(string connectionString, string statement, CancellationToken cancellationToken, bool useUnicodeColumnNames = false)
        {
            DataTable data = new DataTable();

            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlDataAdapter adapter = new SqlDataAdapter(statement, connection))
            {
                // Only opening the connection is asynchronous and cancellable; the token is not
                // passed to the query, and Fill below runs synchronously.
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                // Gives the query up to 120 seconds before it times out.
                adapter.SelectCommand.CommandTimeout = 120;
                adapter.Fill(data);
            }

            // DBNull in string-typed columns becomes an empty string; columns of other types keep
            // DBNull.
            foreach (DataRow row in data.Rows)
            {
                for (int i = 0; i < data.Columns.Count; ++i)
                {
                    if (data.Columns[i].DataType == typeof(string) && row[i] == DBNull.Value)
                    {
                        row[i] = string.Empty;
                    }
                }
            }
            // Column names are rewritten only on request, after the null replacement above.
            if (useUnicodeColumnNames)
            {
                DataSourceHelper.ReplaceColumnNames(data.Columns);
            }

            return data;
        }

        public static int ExecuteNonQuery(string connectionString, string statement)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand(statement, connection))
            {
                connection.Open();

                return command.ExecuteNonQuery();
            }
        }

        public static int ExecuteNonQuery(SqlConnection connection, string statement)
        {
            using (SqlCommand command = new SqlCommand(statement, connection))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static async Task<int> ExecuteNonQueryAsync(string connectionString, string statement)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand(statement, connection))
            {
                // The connection opens synchronously; only the statement runs asynchronously.
                connection.Open();

                return await command.ExecuteNonQueryAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Each key becomes the parameter "@" + key. A plain value is sent as an input parameter. A
        /// nested dictionary value can hold "ParamType" (a ParameterDirection name), "SqlType" (a
        /// SqlDbType name), "Length" and "Value". Only the first result set is returned, and output
        /// and return values are written back into the nested dictionaries.
        /// </summary>
        public static DataTable ExecuteStoredProcedure(SqlConnection connection, string storedProcedure, IDictionary<string, object> parameters)
        {
            using (SqlCommand command = new SqlCommand(storedProcedure, connection))
            {
                command.CommandType = CommandType.StoredProcedure;

                List<string> outputParameters = new List<string>();

                if (parameters != null && parameters.Count > 0)
                {
                    foreach (var parameter in parameters)
                    {
                        string paramName = "@" + parameter.Key;
                        IDictionary<string, object> subValues = parameter.Value as IDictionary<string, object>;
                        if (subValues != null)
                        {
                            ParameterDirection? paramType = null;
                            object paramTypeValue;
                            if (subValues.TryGetValue("ParamType", out paramTypeValue))
                            {
                                string paramTypeStr = paramTypeValue as string;
                                if (paramTypeStr != null)
                                {
                                    ParameterDirection direction;
                                    // Enum.TryParse is case-sensitive here, so "output" does not
                                    // parse. An unreadable direction leaves paramType null, and
                                    // the parameter is then treated as input.
                                    if (Enum.TryParse<ParameterDirection>(paramTypeStr, out direction))
                                    {
                                        paramType = direction;
                                    }
                                }
                            }

                            SqlDbType? sqlType = null;
                            object sqlTypeValue;
                            if (subValues.TryGetValue("SqlType", out sqlTypeValue))
                            {
                                string sqlTypeStr = sqlTypeValue as string;
                                if (sqlTypeStr != null)
                                {
                                    SqlDbType dbType;
                                    if (Enum.TryParse<SqlDbType>(sqlTypeStr, out dbType))
                                    {
                                        sqlType = dbType;
                                    }
                                }
                            }

                            int? sqlLength = null;
                            object lengthValue;
                            // Length is read when it is a double or an int. Other types are ignored,
                            // and a parameter that needs a length then throws further down.
                            if (subValues.TryGetValue("Length", out lengthValue) && (lengthValue is double || lengthValue is int))
                            {
                                // Convert.ToInt32 rounds to the nearest even number, e.g. 10.5
                                // gives 10 and 11.5 gives 12. A value outside the int range
                                // throws; that exception is swallowed and the length stays unset.
                                double length = Convert.ToDouble(lengthValue);
                                try
                                {
                                    int convertedLength = Convert.ToInt32(length);
                                    sqlLength = convertedLength;
                                }
                                catch { }
                            }

                            object value;
                            subValues.TryGetValue("Value", out value);

                            // Input parameters get an explicit type and size only when both
                            // SqlType and Length were readable. Otherwise SqlClient infers the
                            // type from the value, and null is sent as DBNull.
                            if (paramType == null || (paramType.HasValue && paramType == ParameterDirection.Input))
                            {
                                if (sqlType.HasValue && sqlLength.HasValue)
                                {
                                    var addedParam = command.Parameters.Add(paramName, sqlType.Value, sqlLength.Value);
                                    addedParam.Value = value ?? DBNull.Value;
                                }
                                else
                                {
                                    command.Parameters.Add(new SqlParameter(paramName, value ?? DBNull.Value));
                                }
                            }
                            else if (paramType.HasValue && paramType == ParameterDirection.ReturnValue)
                            {
                                // A return-value parameter is always typed Int, whatever SqlType
                                // says, and it is recorded for write-back.
                                command.Parameters.Add(paramName, SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                                outputParameters.Add(paramName);
                            }
                            else if (paramType.HasValue && (paramType == ParameterDirection.Output || paramType == ParameterDirection.InputOutput)
                                && sqlType.HasValue && sqlLength.HasValue)
                            {
                                // Output and InputOutput parameters need both a type and a length.
                                // A missing value is replaced by a type-specific default from
                                // GetDefaultValue.
                                if (value == null)
                                {
                                    value = GetDefaultValue(sqlType.Value);
                                }

                                var addedParam = command.Parameters.Add(paramName, sqlType.Value, sqlLength.Value);
                                addedParam.Value = value;
                                addedParam.Direction = paramType.Value;
                                outputParameters.Add(paramName);
                            }
                            else
                            {
                                // Reached when an Output or InputOutput parameter lacks a readable
                                // SqlType or Length.
                                throw new InvalidOperationException("Unable to set SQL stored procedure parameter '" + parameter.Key + "'.");
                            }
                        }
                        else
                        {
                            command.Parameters.Add(new SqlParameter(paramName, parameter.Value ?? DBNull.Value));
                        }
                    }
                }

                using SqlDataReader reader = command.ExecuteReader();
                // DataTable.Load consumes the first result set and moves the reader on to the next
                // one.
                DataTable resultTable = new DataTable();
                resultTable.Load(reader);

                // Remaining result sets are loaded and thrown away until Load closes the reader
                // after the last one. Output and return values are available from SqlClient only
                // once the reader is closed, so the write-back below depends on this loop.
                while (reader.IsClosed == false)
                {
                    var discardedTable = new DataTable();
                    discardedTable.Load(reader);
                }

                // Only parameters recorded as output or return value are written back. "Value" is
                // overwritten, or added when the caller left it out, so the caller reads results
                // from its own dictionaries.
                if (parameters != null && parameters.Count > 0)
                {
                    foreach (var parameter in parameters)
                    {
                        string paramName = "@" + parameter.Key;
                        IDictionary<string, object> subValues = parameter.Value as IDictionary<string, object>;
                        if (subValues != null)
                        {
                            if (outputParameters.Contains(paramName))
                            {
                                var sqlParam = command.Parameters[paramName];
                                if (subValues.ContainsKey("Value"))
                                {
                                    subValues["Value"] = sqlParam.Value;
                                }
                                else
                                {
                                    subValues.Add("Value", sqlParam.Value);
                                }
                            }
                        }
                    }
                }

                // The reader is disposed when this block ends, also when loading throws, so the
                // connection is free for the next command.
                return resultTable;
            }
        }

        /// <summary>
        /// Supplies starting values for output parameters that were given no value. The listed date
        /// and time types get the current local time, and the listed binary-like types and
        /// DateTimeOffset get null. Any SqlDbType not listed throws.
        /// </summary>
        private static object GetDefaultValue(SqlDbType sqlType)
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
                    return DateTime.Now;
                case SqlDbType.Time:
                    return DateTime.Now.TimeOfDay;
                case SqlDbType.Decimal:
                case SqlDbType.Money:
                case SqlDbType.SmallMoney:
                    return decimal.Zero;
                case SqlDbType.Float:
                    return 0d;
                case SqlDbType.Int:
                    return 0;
                case SqlDbType.Real:
                    return 0f;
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
                    return null;
                default:
                    throw new ArgumentOutOfRangeException("sqlType");
            }
        }

        #endregion
    }
}
