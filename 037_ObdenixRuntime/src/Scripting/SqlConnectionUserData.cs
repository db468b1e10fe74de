/*
 * Gives Lua scripts access to a SQL Server database described by a SqlServerConnection. The
 * constructor builds one ADO.NET SqlConnection from the server, catalog and credentials. Open and
 * Close act on that connection, and every execute method passes it to SqlServerDataHelper. Execute
 * converts a query result into a list element, and ExecuteNonQuery returns the helper's numeric
 * result. ExecuteStoredProcedure copies parameter values back into the caller's Lua tables and can
 * optionally return the result set as a Lua table.
 */
using System.Data.SqlClient;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix;
using Obdenix.Runtime.ConnectionManager;
using System;
using System.Collections.Generic;
using System.Data;

namespace Obdenix.Runtime.Scripting
{
    public class SqlConnectionUserData : ConnectionUserData<SqlServerConnection>, IDisposable
    {
        /// <summary>
        /// Created once in the constructor and released in Dispose. It is public but carries no
        /// script-visible attribute.
        /// </summary>
        public SqlConnection SqlConnection { get; private set; }

        [MoonSharpVisible(true)]
        public string ServerName
        {
            get
            {
                return Value.Server;
            }
        }

        [MoonSharpVisible(true)]
        public string UserName
        {
            get
            {
                return Value.UserName;
            }
        }

        [MoonSharpVisible(true)]
        public string Password
        {
            get
            {
                return Value.Password;
            }
        }

        [MoonSharpVisible(true)]
        public string DatabaseName
        {
            get
            {
                return Value.Catalog;
            }
        }

        /// <summary>
        /// The argument order differs from SqlServerConnection's own constructor, which takes the
        /// database name second, so the values are reordered here.
        /// </summary>
        public SqlConnectionUserData(string serverName, string userName, string password, string databaseName) : this(new SqlServerConnection(serverName, databaseName, userName, password))
        {
        }

        public SqlConnectionUserData(SqlServerConnection sqlConnection) : base(sqlConnection)
        {
            SqlConnection = new SqlConnection();
            // The connection string comes from the helper, built from the same four fields the
            // script-visible properties return.
            SqlConnection.ConnectionString = SqlServerDataHelper.CreateConnectionString(sqlConnection.Server, sqlConnection.Catalog, sqlConnection.UserName, sqlConnection.Password);
        }

        [MoonSharpVisible(true)]
        public void Open()
        {
            SqlConnection.Open();
        }

        [MoonSharpVisible(true)]
        public void Close()
        {
            SqlConnection.Close();
        }

        [MoonSharpVisible(true)]
        public DynValue Execute(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            var cmd = args.AsType(0, "execute", DataType.String).String;

            // When the helper returns no table, the columns and rows are skipped and an empty list
            // element is returned, not nil.
            var table = SqlServerDataHelper.GetData(SqlConnection, cmd);

            var element = new ListElement();

            if (table != null)
            {
                foreach (DataColumn dataColumn in table.Columns)
                {
                    var column = new ListElementColumn
                    {
                        Name = dataColumn.ColumnName,
                        ElementName = dataColumn.ColumnName
                    };

                    // Same mapping as the SAP wrapper: only Decimal, Double, Int16 and Int32
                    // become Number, Boolean stays Boolean, and everything else, such as Int64 or
                    // DateTime, becomes String.
                    switch (dataColumn.DataType.FullName)
                    {
                        case "System.Decimal":
                        case "System.Double":
                        case "System.Int16":
                        case "System.Int32":
                            column.DataType = ListElementColumnDataType.Number;
                            break;
                        case "System.Boolean":
                            column.DataType = ListElementColumnDataType.Boolean;
                            break;
                        default:
                            column.DataType = ListElementColumnDataType.String;
                            break;
                    }

                    element.Columns.Add(column);
                }

                foreach (DataRow row in table.Rows)
                {
                    var itemObj = new ObjectElement();
                    foreach (var col in element.Columns)
                    {
                        // Finds the table index of the column whose name matches ElementName.
                        // Because the columns were built from this same table, every column finds
                        // its match, and the break stops at the first one.
                        for (int i = 0; i < table.Columns.Count; i++)
                        {
                            if (table.Columns[i].ColumnName == col.ElementName)
                            {
                                itemObj.Add(col.CreateProperty(row[i]));
                                break;
                            }                
                        }
                    }
                    element.Items.Add(itemObj);
                }
            }

            return UserData.Create(new ListElementUserData(element));
        }

        [MoonSharpVisible(true)]
        public DynValue ExecuteNonQuery(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count < 1 && args.Count > 1)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'executeNonQuery'");
            }

            var cmd = args.AsType(0, "executeNonQuery", DataType.String).String;

            return DynValue.NewNumber(SqlServerDataHelper.ExecuteNonQuery(SqlConnection, cmd));
        }

        [MoonSharpVisible(true)]
        public DynValue ExecuteStoredProcedure(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count < 1 && args.Count > 3)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'executeStoredProcedure'");
            }

            var cmd = args.AsType(0, "executeStoredProcedure", DataType.String).String;
            // The parameter table and the return flag are both optional. A missing flag reads as
            // false, so no table is returned unless the script asks for one.
            var parameterTable = args.AsType(1, "executeStoredProcedure", DataType.Table, true).Table;
            var returnAsTable = args.AsType(2, "executeStoredProcedure", DataType.Boolean, true).Boolean;
            var parameterList = parameterTable?.ToDictionary(false, false) ?? new Dictionary<string, object>();


            var parameterValues = SqlServerDataHelper.ExecuteStoredProcedure(SqlConnection, cmd, parameterList);

            // After the call, each Lua entry whose value is itself a table gets its "Value" field
            // overwritten. The new value comes from that parameter's dictionary in parameterList.
            // For example, {["@Total"]={Value=0}} receives whatever "Value" holds for "@Total"
            // once the helper returns.
            if (parameterTable is not null)
            {
                foreach (var parameter in parameterTable.Pairs)
                {
                    if (parameter.Key.Type == DataType.String && !string.IsNullOrWhiteSpace(parameter.Key.String))
                    {
                        var paramTable = parameter.Value?.Table;
                        if (paramTable is not null && parameterList.TryGetValue(parameter.Key.String, out var parameterValue))
                        {
                            if (parameterValue is IDictionary<string, object> dictionaryValue &&
                                dictionaryValue.TryGetValue("Value", out var value))
                            {
                                paramTable["Value"] = value;
                            }
                        }
                    }
                }
            }

            // A table is returned only when requested and when the result has at least one column;
            // in every other case the script gets nil.
            if (returnAsTable && parameterValues is not null && parameterValues.Columns.Count > 0)
            {
                return DynValue.NewTable(parameterValues.ToTable(executionContext.OwnerScript));
            }

            return DynValue.NewNil();
        }

        public void Dispose()
        {
            try
            {
                // Disposal errors are swallowed, so Dispose never throws.
                this.SqlConnection?.Dispose();
            }
            catch { }
        }
    }
}
