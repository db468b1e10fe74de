/*
 * Exposes SQL Server access to MoonSharp Lua scripts under the sql namespace. sqlescapestring
 * doubles single quotes, and createconnection builds a SqlConnectionUserData from four strings.
 * execute, executenonquery and executestoredprocedure take that handle and pass its SqlConnection
 * to the static SqlServerDataHelper. execute maps the returned DataTable into a ListElement.
 * executestoredprocedure sends parameters from a script table, copies returned Value entries back
 * into that table and can return the result set as a Lua table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using MoonSharp.Interpreter;

namespace Obdenix.Runtime.Scripting
{
    [MoonSharpModule(Namespace = "sql")]
    public class SqlModule
    {
        /// <summary>
        /// This is the registration hook MoonSharp calls for module types; it adds nothing to the
        /// global or io tables.
        /// </summary>
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }

        [MoonSharpModuleMethod(Name = "sqlescapestring")]
        public static DynValue SqlEscapeString(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count != 1)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'sqlescapestring'");
            }

            var commandText = args.AsType(0, "sqlescapestring", DataType.String).String;
            // Every single quote is doubled, so O'Brien becomes O''Brien; the pattern contains no
            // special regex characters, so this acts as a plain character replacement.
            return DynValue.NewString(Regex.Replace(commandText ?? string.Empty, "'", "''"));
        }

        [Obsolete("CreateConnection is deprecated but still here for backward compatibilities")]
        [MoonSharpModuleMethod(Name = "createconnection")]
        public static DynValue CreateConnection(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Exactly four strings are expected, in the order data source, initial catalog, user
            // id and password.
            if (args.Count != 4)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'createConnection'");
            }

            var dataSource = args.AsType(0, "createConnection", DataType.String).String;
            var initialCatalog = args.AsType(1, "createConnection", DataType.String).String;
            var userId = args.AsType(2, "createConnection", DataType.String).String;
            var password = args.AsType(3, "createConnection", DataType.String).String;
            return UserData.Create(new SqlConnectionUserData(dataSource, initialCatalog, userId, password));
        }

        [Obsolete("Execute is deprecated but still here for backward compatibilities")]
        [MoonSharpModuleMethod(Name = "execute")]
        public static DynValue Execute(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // The command text is read before the handle. AsType raises a script error when either
            // argument is missing or of the wrong type, and further arguments are not read.
            var commandText = args.AsType(1, "execute", DataType.String).String;

            var connectionUserValue = args.AsType(0, "execute", DataType.UserData).UserData?.Object;
            // A handle of another userdata type or an empty command returns nil and a message
            // instead of throwing.
            if (connectionUserValue is not SqlConnectionUserData connectionUserData || commandText.IsNullOrEmpty())
            {
                return DynValue.NewTuple(DynValue.Nil, DynValue.NewString("arguments to 'execute' are invalid"));
            }

            var connection = connectionUserData.SqlConnection;
            // The query goes through the handle's SqlConnection itself, and no record limit is
            // passed, unlike the odbc and oracle versions of execute.
            var dataTable = SqlServerDataHelper.GetData(connection, commandText);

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
                    // The four numeric type codes map to Number, BOOLEAN to Boolean, and any other
                    // column type is exposed as String.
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
                        // The row value is read at the DataTable index whose column name equals
                        // ElementName; the first match wins.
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

            // A null table still yields a wrapper around an empty ListElement.
            return UserData.Create(new ListElementUserData(elements));
        }


        [Obsolete("ExecuteNonQuery is deprecated but still here for backward compatibilities")]
        [MoonSharpModuleMethod(Name = "executenonquery")]
        public static DynValue ExecuteNonQuery(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Two or three arguments pass this check; only the handle and the command text are
            // read.
            if (args.Count is < 2 or > 3)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'executeNonQuery'");
            }

            var connectionUserValue = args.AsType(0, "executeNonQuery", DataType.UserData).UserData?.Object;
            var commandText = args.AsType(1, "executeNonQuery", DataType.String).String;
            if (connectionUserValue is not SqlConnectionUserData connectionUserData || commandText.IsNullOrEmpty())
            {
                return DynValue.NewTuple(DynValue.Nil, DynValue.NewString("arguments to 'executeNonQuery' are invalid"));
            }

            // The helper's return value is passed back as a Lua number.
            return DynValue.NewNumber(SqlServerDataHelper.ExecuteNonQuery(connectionUserData.SqlConnection, commandText));
        }

        [Obsolete("ExecuteStoredProcedure is deprecated but still here for backward compatibilities")]
        [MoonSharpModuleMethod(Name = "executestoredprocedure")]
        public static DynValue ExecuteStoredProcedure(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // At least four arguments are needed: the handle, the procedure name, a parameter
            // table and a boolean saying whether to return the result set.
            if (args.Count < 4)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'executeStoredProcedure'");
            }

            var connectionUserValue = args.AsType(0, "executeStoredProcedure", DataType.UserData).UserData?.Object;
            var commandText = args.AsType(1, "executeStoredProcedure", DataType.String).String;
            var table = args.AsType(2, "executeStoredProcedure", DataType.Table).Table;
            var returnTable = args.AsType(3, "executeStoredProcedure", DataType.Boolean).Boolean;
            if (connectionUserValue is not SqlConnectionUserData connectionUserData || commandText.IsNullOrEmpty())
            {
                return DynValue.NewTuple(DynValue.Nil, DynValue.NewString("arguments to 'executeStoredProcedure' are invalid"));
            }

            // The script table is converted to the dictionary the helper receives as procedure
            // parameters, and the same dictionary is read afterwards to pick up changed values.
            var spParameters = table?.ToDictionary(false, false) ?? new Dictionary<string, object>();

            var dataTable = SqlServerDataHelper.ExecuteStoredProcedure(connectionUserData.SqlConnection, commandText, spParameters);

            //writing back values
            if (spParameters != null)
            {
                // As an example of the write-back, if the script passed { total = { Value = 0 } }
                // and the helper left a dictionary with Value 42 under total, the script's
                // total.Value becomes 42. Keys that are not non-blank strings, values that are not
                // tables and entries without Value stay unchanged.
                foreach (var pair in table.Pairs)
                {
                    if (pair.Key.Type == DataType.String && pair.Key.String.IsNotNullOrWhiteSpace())
                    {
                        if (pair.Value?.Table is Table spp)
                        {
                            if (spParameters.TryGetValue(pair.Key.String, out var value))
                            {
                                if (value is IDictionary<string, object> param)
                                {
                                    if (param.TryGetValue("Value", out var pVal))
                                    {
                                        spp["Value"] = pVal;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // A Lua table is returned only when returnTable is true and the result has at least
            // one column; otherwise the script gets nil even though the procedure ran.
            return returnTable && dataTable is {Columns.Count: > 0}
                ? DynValue.NewTable(dataTable.ToTable(executionContext.OwnerScript))
                : DynValue.NewNil();
        }
    }
}
