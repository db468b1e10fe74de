/*
 * Lets MoonSharp Lua scripts query SAP through ERPConnect's XtractQL under the sap namespace.
 * createconnection builds a SapConnectionUserData from either one string or six logon values.
 * execute takes that handle and a query string, reopens the connection when a ping fails, runs the
 * query with XQL and converts the DataTable stored under RETVAL into a ListElement. Rows that fail
 * to convert are logged and skipped, so the result may hold fewer items than the table has rows.
 */
using System;
using ERPConnect.Utils;
using ERPConnect.XtractQL;
using MoonSharp.Interpreter;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Scripting
{
    [MoonSharpModule(Namespace = "sap")]
    public class SapModule
    {
        /// <summary>
        /// MoonSharp calls this at registration; nothing is added to either table.
        /// </summary>
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }

        [MoonSharpModuleMethod(Name = "createconnection")]
        public static DynValue CreateConnection(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            SapConnectionUserData userData;
            // One argument is passed whole to the single-string constructor; six arguments are
            // read in order as ashost, sysnr, client, user, passwd and language, and each must be
            // a string.
            if (args.Count == 1)
            {
                userData = new SapConnectionUserData(args.AsType(0, "createConnection", DataType.String).String);
            }
            else if (args.Count == 6)
            {
                var ashost = args.AsType(0, "createConnection", DataType.String).String;
                var sysnr = args.AsType(1, "createConnection", DataType.String).String;
                var client = args.AsType(2, "createConnection", DataType.String).String;
                var user = args.AsType(3, "createConnection", DataType.String).String;
                var passwd = args.AsType(4, "createConnection", DataType.String).String;
                var language = args.AsType(5, "createConnection", DataType.String).String;
                userData = new SapConnectionUserData(ashost, sysnr, client, user, passwd, language);
            }
            else
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'createConnection'");
            }

            return UserData.Create(userData);
        }

        [MoonSharpModuleMethod(Name = "execute")]
        public static DynValue Execute(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Exactly two arguments are needed, the connection handle and the query text; there is
            // no record limit here.
            if (args.Count != 2)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'execute'");
            }

            var connectionUserValue = args.AsType(0, "execute", DataType.UserData).UserData?.Object;
            var commandText = args.AsType(1, "execute", DataType.String).String;
            // A handle of another userdata type or an empty query returns nil and a message
            // instead of throwing.
            if (connectionUserValue is not SapConnectionUserData connectionUserData || commandText.IsNullOrEmpty())
            {
                return DynValue.NewTuple(DynValue.Nil, DynValue.NewString("arguments to 'execute' are invalid"));
            }

            var connection = connectionUserData.Value;
            // The connection is checked before each query, and Open is called on the wrapper only
            // when Ping reports false.
            if (!connection.Ping())
            {
                connectionUserData.Open();
            }

            var xql = new XQL(connection);
            xql.Execute(commandText);

            var elements = new ListElement();
            // A result is read only when Data holds a DataTable under the RETVAL key; any other
            // shape leaves the list empty.
            if (xql.Data != null && xql.Data.ContainsKey("RETVAL") && xql.Data["RETVAL"] != null && xql.Data["RETVAL"] is System.Data.DataTable dataTable)
            {
                foreach (System.Data.DataColumn column in dataTable.Columns)
                {
                    var le = new ListElementColumn
                    {
                        Name = column.ColumnName,
                        ElementName = column.ColumnName
                    };
                    // Column types follow the CLR type name: the four numeric codes give Number,
                    // BOOLEAN gives Boolean, and anything else gives String.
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

                foreach (System.Data.DataRow row in dataTable.Rows)
                {
                    try
                    {
                        var se = new ObjectElement();
                        foreach (var le in elements.Columns)
                        {
                            // Values are read from the row by column name. An exception while
                            // building one row is logged and that row is left out, while later
                            // rows are still processed.
                            se.Add(le.CreateProperty(row[le.Name]));
                        }
                        elements.Items.Add(se);
                    }
                    catch(Exception ex)
                    {
                        Log.Error(ex);
                    }                    
                }
            }

            // This is returned even when no table was found, in which case it wraps an empty list.
            return UserData.Create(new ListElementUserData(elements));
        }
    }
}
