/*
 * Lets scripts open an Oracle database connection, run queries and run commands. Every constructor
 * ends in the one taking a runtime OracleConnection, which copies its connection string into a new
 * managed-driver connection. All later calls use that driver connection, so a script must call
 * Open before Execute or ExecuteNonQuery. Execute turns the result table into a list element with
 * typed columns and one object element per row. Dispose releases the driver connection and ignores
 * any error.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime.Scripting
{
    [PublicAPI]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class OracleConnectionUserData : ConnectionUserData<OracleConnection>, IDisposable
    {
        /// <summary>
        /// Driver connection used by Open, Close, Execute, ExecuteNonQuery and Dispose.
        /// </summary>
        public Oracle.ManagedDataAccess.Client.OracleConnection OracleConnection { get; private set; }

        [MoonSharpVisible(true)]
        public string ServerName { get; }

        [MoonSharpVisible(true)]
        public int Port { get; }

        [MoonSharpVisible(true)]
        public string Sid { get; }

        [MoonSharpVisible(true)]
        public string UserName { get; }

        [MoonSharpVisible(true)]
        public string Password { get; }

        [MoonSharpVisible(true)]
        public string ConnectionString { get; }

        /// <summary>
        /// The chained constructor runs first; only this constructor fills ConnectionString, and it
        /// leaves the separate parts unset.
        /// </summary>
        public OracleConnectionUserData(string connectionString) : this(new OracleConnection(connectionString))
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// The parts are combined into a connection string for the chained constructor; this
        /// constructor leaves ConnectionString unset.
        /// </summary>
        public OracleConnectionUserData(string serverName, int port, string sid, string userName, string password) : this(new OracleConnection(new OracleDataHelper().CreateConnectionString(serverName, port, sid, userName, password)))
        {
            ServerName = serverName;
            Port = port;
            Sid = sid;
            UserName = userName;
            Password = password;
        }

        public OracleConnectionUserData(OracleConnection oracleConnection) : base(oracleConnection)
        {
            OracleConnection = new Oracle.ManagedDataAccess.Client.OracleConnection();
            // Only the connection string is carried over; the driver connection starts closed.
            OracleConnection.ConnectionString = oracleConnection.ConnectionString;
        }

        [MoonSharpVisible(true)]
        public void Open()
        {
            OracleConnection.Open();
        }

        [MoonSharpVisible(true)]
        public void Close()
        {
            OracleConnection.Close();
        }

        [MoonSharpVisible(true)]
        public DynValue Execute(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // The first argument must be a string holding the SQL text.
            var sql = args.AsType(0, "execute", DataType.String, false).String;
            var data = new OracleDataHelper().GetData(OracleConnection, sql, -1);
            var le = new ListElement();
            // A null result gives an empty list with no columns.
            if (data != null)
            {
                foreach (DataColumn column in data.Columns)
                {
                    var c = new ListElementColumn();
                    c.Name = column.ColumnName;
                    c.ElementName = column.ColumnName;
                    // Types are mapped by their full name. Decimal, Double, Int16 and Int32 become
                    // Number, so an Int64 column falls to String.
                    switch (column.DataType.FullName)
                    {
                        case "System.Decimal":
                        case "System.Double":
                        case "System.Int16":
                        case "System.Int32":
                            c.DataType = ListElementColumnDataType.Number;
                            break;
                        case "System.Boolean":
                            c.DataType = ListElementColumnDataType.Boolean;
                            break;
                        default:
                            c.DataType = ListElementColumnDataType.String;
                            break;
                    }

                    le.Columns.Add(c);
                }

                foreach (DataRow row in data.Rows)
                {
                    ObjectElement table = new ObjectElement();
                    foreach (ListElementColumn column in le.Columns)
                    {
                        // ElementName equals the result column's name, so the first result column
                        // with that name supplies the cell.
                        for (int i = 0; i < data.Columns.Count; i++)
                        {
                            if (data.Columns[i].ColumnName == column.ElementName)
                            {
                                // The raw cell value goes to the column's property factory.
                                table.Add(column.CreateProperty(row[i]));
                                break;
                            }
                        }
                    }

                    le.Items.Add(table);
                }
            }

            // The result is wrapped so the script receives it as list user data.
            return UserData.Create(new ListElementUserData(le));
        }


        [MoonSharpVisible(true)]
        public DynValue ExecuteNonQuery(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count < 1 && args.Count > 1)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'executeNonQuery'");
            }

            // The SQL must be a string in the first argument.
            var sql = args.AsType(0, "executeNonQuery", DataType.String, false).String;
            // The helper's result is returned to the script as a number.
            return DynValue.NewNumber(new OracleDataHelper().ExecuteNonQuery(OracleConnection, sql));
        }

        public void Dispose()
        {
            // Errors during Dispose are swallowed, so disposing never throws.
            try
            {
                OracleConnection?.Dispose();
            }
            catch
            {
                // ignored
            }
        }
    }
}
