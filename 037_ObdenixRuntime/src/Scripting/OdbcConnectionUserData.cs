/*
 * Wraps an ODBC connection for Lua scripts. The constructor builds a closed System.Data.Odbc
 * connection from the connection string of a GenericOdbcConnection, and Open and Close are left to
 * the script. Execute runs a query through GenericOdbcDataHelper and turns the resulting table
 * into a ListElement whose columns are typed from the .NET column types. ExecuteNonQuery returns
 * the helper's result as a Lua number, and Dispose releases the ODBC connection.
 */
using System;
using System.Data.Odbc;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime.Scripting
{
    public class OdbcConnectionUserData : ConnectionUserData<GenericOdbcConnection>, IDisposable
    {
        public System.Data.Odbc.OdbcConnection OdbcConnection { get; private set; }

        [MoonSharpVisible(true)]
        public string ConnectionString { get; }

        public OdbcConnectionUserData(string connectionString) : this(new GenericOdbcConnection(connectionString))
        {
        }

        public OdbcConnectionUserData(GenericOdbcConnection odbcConnection) : base(odbcConnection)
        {
            // Only the connection string is copied, and the connection is not opened here; Open
            // does that.
            OdbcConnection = new System.Data.Odbc.OdbcConnection {ConnectionString = odbcConnection.ConnectionString};
        }

        [MoonSharpVisible(true)]
        public void Open()
        {
            OdbcConnection.Open();
        }

        [MoonSharpVisible(true)]
        public void Close()
        {
            OdbcConnection.Close();
        }
        
        [MoonSharpVisible(true)]
        public DynValue Execute(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Only the first argument is read, and it must be a string; further arguments are
            // ignored.
            var sql = args.AsType(0, "execute", DataType.String).String;
            var dataTable = new GenericOdbcDataHelper().GetData(OdbcConnection, sql);

            var list = new ListElement();

            // A null table yields an empty list with no columns or items rather than nil.
            if (dataTable != null)
            {
                foreach (System.Data.DataColumn dataColumn in dataTable.Columns)
                {
                    var column = new ListElementColumn {Name = dataColumn.ColumnName, ElementName = dataColumn.ColumnName};
                    // Decimal, Double, Int16 and Int32 become Number, and Boolean becomes Boolean.
                    // Every other type, for example Int64 or DateTime, falls to String.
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
                    list.Columns.Add(column);
                }

                foreach (System.Data.DataRow dataRow in dataTable.Rows)
                {
                    var row = new ObjectElement();
                    foreach (var column in list.Columns)
                    {
                        // Cells are matched to columns by name. If two result columns share a
                        // name, both list columns take the value of the first one.
                        for (var i = 0; i < dataTable.Columns.Count; i++)
                        {
                            if (dataTable.Columns[i].ColumnName == column.ElementName)
                            {
                                row.Add(column.CreateProperty(dataRow[i]));
                                break;
                            }
                        }
                    }

                    list.Items.Add(row);
                }
            }

            return UserData.Create(new ListElementUserData(list));
        }
        
        [MoonSharpVisible(true)]
        public DynValue ExecuteNonQuery(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Exactly one argument, the SQL text, is accepted.
            if (args.Count < 1 || args.Count > 1)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'executeNonQuery'");
            }

            var sql = args.AsType(0, "executeNonQuery", DataType.String).String;

            return DynValue.NewNumber(new GenericOdbcDataHelper().ExecuteNonQuery(OdbcConnection, sql));
        }

        public void Dispose()
        {
            try
            {
                // Any exception from disposal is swallowed, so Dispose does not throw.
                OdbcConnection?.Dispose();
            }
            catch 
            {
                ;
            }
        }
    }
}
