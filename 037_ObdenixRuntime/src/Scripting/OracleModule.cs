/*
 * Gives MoonSharp Lua scripts Oracle database access under the oracle namespace. createconnection
 * builds an OracleConnectionUserData either from a single string or from five values. execute and
 * executenonquery take that userdata plus command text and run it through a new OracleDataHelper,
 * using the handle's connection string. execute turns the returned DataTable into a ListElement
 * whose column types are chosen from each column's CLR type, while executenonquery returns the
 * helper's result as a number. A wrong argument count throws a script error, and a wrong handle or
 * empty command gives nil and a message.
 */
using System;
using System.Data;
using MoonSharp.Interpreter;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime.Scripting
{
    [MoonSharpModule(Namespace = "oracle")]
    public class OracleModule
    {
        /// <summary>
        /// This is the registration hook MoonSharp calls for module types; it leaves both tables
        /// untouched.
        /// </summary>
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }

        [Obsolete("CreateConnection is deprecated but still here for backward compatibilities")]
        [MoonSharpModuleMethod(Name = "createconnection")]
        public static DynValue CreateConnection(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // The five-argument form is checked first; any count other than five or one reaches
            // the throw at the end.
            if (args.Count == 5)
            {
                var connectionString = args.AsType(0, "createConnection", DataType.String).String;
                // Lua numbers are doubles, so the port goes through Convert.ToInt32, which rounds
                // to the nearest integer with ties to even: 1521.0 gives 1521 and 2.5 gives 2.
                var port = Convert.ToInt32(args.AsType(1, "createConnection", DataType.Number).Number);
                var host = args.AsType(2, "createConnection", DataType.String).String;
                var user = args.AsType(3, "createConnection", DataType.String).String;
                var serviceId = args.AsType(4, "createConnection", DataType.String).String;
                return UserData.Create(new OracleConnectionUserData(connectionString, port, host, user, serviceId));
            }

            if (args.Count == 1)
            {
                // With one argument, the string is handed to the single-parameter constructor.
                return UserData.Create(new OracleConnectionUserData(args.AsType(0, "createConnection", DataType.String).String));
            }

            throw new ScriptRuntimeException("wrong number of arguments to 'createConnection'");
        }

        [Obsolete("Execute is deprecated but still here for backward compatibilities")]
        [MoonSharpModuleMethod(Name = "execute")]
        public static DynValue Execute(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Two or three arguments are allowed; the third is the optional record limit read
            // below.
            if (args.Count is < 2 or > 3)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'execute'");
            }

            var connectionUserValue = args.AsType(0, "execute", DataType.UserData).UserData?.Object;
            var commandText = args.AsType(1, "execute", DataType.String).String;
            var limit = args.AsType(2, "execute", DataType.Number, true).Number;
            // Non-matching userdata or an empty command yields the (nil, message) tuple rather
            // than an exception, so scripts can test the first return value.
            if (connectionUserValue is not OracleConnectionUserData connectionUserData || commandText.IsNullOrEmpty())
            {
                return DynValue.NewTuple(DynValue.Nil, DynValue.NewString("arguments to 'execute' are invalid"));
            }

            var connection = connectionUserData.Value;
            // For example, a limit of 0 or any negative number becomes 1000, while 50.7 is
            // truncated to 50.
            var recordlimit = limit <= 0 ? 1000 : (int)limit;

            var dataTable = new OracleDataHelper().GetData(connection.ConnectionString, commandText, recordlimit);

            var elements = new ListElement();
            if (dataTable != null)
            {
                foreach (DataColumn column in dataTable.Columns)
                {
                    var le = new ListElementColumn
                    {
                        Name = column.ColumnName,
                        ElementName = column.ColumnName
                    };
                    // Matching is on the full CLR type name: only the four numeric codes count as
                    // Number and BOOLEAN as Boolean, and any other column type maps to String.
                    switch (column.DataType.FullName)
                    {
                        case TypeCodes.DECIMAL:
                        case TypeCodes.DOUBLE:
                        case TypeCodes.INT16:
                        case TypeCodes.INT32:
                            le.DataType = ListElementColumnDataType.Number;
                            break;
                        case TypeCodes.BOOLEAN:
                            le.DataType = ListElementColumnDataType.Boolean;
                            break;
                        default:
                            le.DataType = ListElementColumnDataType.String;
                            break;
                    }
                    elements.Columns.Add(le);
                }

                foreach (DataRow row in dataTable.Rows)
                {
                    var se = new ObjectElement();
                    foreach (var le in elements.Columns)
                    {
                        // Each row value is located by finding the DataTable column whose name
                        // equals the element's ElementName and reading that index; the first match
                        // wins.
                        for (var index = 0; index < dataTable.Columns.Count; index++)
                        {
                            if (dataTable.Columns[index].ColumnName == le.ElementName)
                            {
                                se.Add(le.CreateProperty(row[index]));
                                break;
                            }
                        }
                    }
                    elements.Items.Add(se);
                }
            }

            // If no table came back, the result is an empty list wrapper rather than nil.
            return UserData.Create(new ListElementUserData(elements));
        }

        [Obsolete("ExecuteNonQuery is deprecated but still here for backward compatibilities")]
        [MoonSharpModuleMethod(Name = "executenonquery")]
        public static DynValue ExecuteNonQuery(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count is < 2 or > 3)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'executeNonQuery'");
            }

            var connectionUserValue = args.AsType(0, "executeNonQuery", DataType.UserData).UserData?.Object;
            var commandText = args.AsType(1, "executeNonQuery", DataType.String).String;
            if (connectionUserValue is not OracleConnectionUserData connectionUserData || commandText.IsNullOrEmpty())
            {
                return DynValue.NewTuple(DynValue.Nil, DynValue.NewString("arguments to 'executeNonQuery' are invalid"));
            }

            var connection = connectionUserData.Value;
            // The command runs on an OracleDataHelper created for this call, using only the
            // handle's connection string.
            return DynValue.NewNumber(new OracleDataHelper().ExecuteNonQuery(connection.ConnectionString, commandText));
        }
    }
}
