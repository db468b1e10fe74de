/*
 * Exposes ODBC database access to MoonSharp Lua scripts under the odbc namespace. A script first
 * calls createconnection with a connection string to get a userdata handle. It then passes that
 * handle to execute, which runs a query through GenericOdbcDataHelper and turns the resulting
 * DataTable into a ListElement of typed columns and row objects. It can also pass the handle to
 * executenonquery, which returns the helper's result as a number. A wrong argument count raises a
 * script error, while a wrong handle type or empty command text returns nil plus a message.
 */
using System;
using System.Data;
using MoonSharp.Interpreter;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime.Scripting
{
    [MoonSharpModule(Namespace = "odbc")]
    public class OdbcModule
    {
        /// <summary>
        /// MoonSharp calls this when the module type is registered; it adds nothing to either
        /// table, so only the attributed methods are exposed.
        /// </summary>
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }

        [Obsolete("CreateConnection is deprecated but still here for backward compatibilities")]
        [MoonSharpModuleMethod(Name = "createconnection")]
        public static DynValue CreateConnection(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Exactly one argument is accepted, and AsType raises a script error if it is not a
            // string.
            if (args.Count != 1)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'createConnection'");
            }

            return UserData.Create(new OdbcConnectionUserData(args.AsType(0, "createConnection", DataType.String).String));
        }

        [Obsolete("Execute is deprecated but still here for backward compatibilities")]
        [MoonSharpModuleMethod(Name = "execute")]
        public static DynValue Execute(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // A wrong argument count throws, whereas arguments that are present but unusable are
            // reported through the nil-and-message return below.
            if (args.Count is < 2 or > 3)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'execute'");
            }

            var connectionUserValue = args.AsType(0, "execute", DataType.UserData).UserData?.Object;
            var commandText = args.AsType(1, "execute", DataType.String).String;
            // The third argument may be nil because of the allowNil flag; its number is passed to
            // the helper as the record limit.
            var limit = args.AsType(2, "execute", DataType.Number, true).Number;
            // A userdata that is not an OdbcConnectionUserData, or an empty command text, gives
            // the script a (nil, message) tuple instead of an exception.
            if (connectionUserValue is not OdbcConnectionUserData connectionUserData || commandText.IsNullOrEmpty())
            {
                return DynValue.NewTuple(DynValue.Nil, DynValue.NewString("arguments to 'execute' are invalid"));
            }

            var connection = connectionUserData.Value;
            // A limit of zero or below falls back to 1000 records, and a positive value is
            // truncated by the cast, so 25.9 becomes 25.
            var recordlimit = limit <= 0 ? 1000 : (int)limit;

            var dataTable = new GenericOdbcDataHelper().GetData(connection.ConnectionString, commandText, recordlimit);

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
                    // The column's CLR type name picks the script-side type: the four numeric type
                    // codes become Number, BOOLEAN becomes Boolean, and any other type is treated
                    // as String.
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
                    // Properties are added in the order of elements.Columns, which follows the
                    // DataTable column order, and each is matched back to its DataTable index by
                    // name before the row value is read.
                    foreach (var le in elements.Columns)
                    {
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

            // When the helper returns null, the wrapper still holds an empty ListElement, so
            // scripts receive userdata rather than nil.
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
            if (connectionUserValue is not OdbcConnectionUserData connectionUserData || commandText.IsNullOrEmpty())
            {
                return DynValue.NewTuple(DynValue.Nil, DynValue.NewString("arguments to 'executeNonQuery' are invalid"));
            }

            var connection = connectionUserData.Value;
            // The helper's result is returned to the script as a Lua number.
            return DynValue.NewNumber(new GenericOdbcDataHelper().ExecuteNonQuery(connection.ConnectionString, commandText));
        }
    }
}
