/*
 * Exposes a Lua function, xql.writeTableFormatIfList, that turns a list value into nested
 * parenthesized text of column names and row values. Any other non-nil value is returned unchanged
 * and nil stays nil, so scripts can pass any value through it.
 */
namespace Obdenix.Runtime.Scripting
{
    using System;
    using System.Globalization;
    using System.Text;
    using MoonSharp.Interpreter;

    [MoonSharpModule(Namespace = "xql")]
    public class XqlModule
    {
        /// <summary>
        /// No setup is done when the module is registered.
        /// </summary>
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }

        /// <summary>
        /// Wird zu 'xql.writeTableFormatIfList(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Schreibt eine Liste im Format: ((Spaltenname1, Spaltenname2,...), (Wert1, Wert2,...), (Wert1, Wert2,...),...)</returns>
        [MoonSharpModuleMethod(Name = "writeTableFormatIfList")]
        public static DynValue WriteTableFormatIfList(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Exactly one argument is accepted; zero or several raise a script error.
            if (args.Count != 1)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'writeTableFormatIfList'");
            }

            var input = args[0];
            if (input is null || input.IsNil())
            {
                return DynValue.Nil;
            }

            if (input.Type == DataType.UserData && input.UserData is not null)
            {
                // Only userdata wrapping an IListElementUserData is formatted; other userdata
                // falls through to returning the input as is.
                if (input.UserData.Object is IListElementUserData listData)
                {
                    var cols = listData.ListElement.Columns;
                    var items = listData.ListElement.Items;

                    var sb = new StringBuilder();
                    sb.Append("(");
                    sb.Append("(");

                    // Header tuple: each column name in single quotes, comma-separated, e.g.
                    // ('Name', 'Qty').
                    for (var c = 0; c < cols.Count; c++)
                    {
                        sb.Append("'").Append(cols[c].Name).Append("'");
                        if (c < cols.Count - 1)
                        {
                            sb.Append(", ");
                        }
                    }

                    sb.Append(")");

                    // Rows follow the header only when there are items, so an empty list gives
                    // just "(('Name', 'Qty'))". With rows {A, 1.5} and {B, 2} the result is
                    // "(('Name', 'Qty'), ('A', 1.5), ('B', 2))".
                    if (items.Count > 0)
                    {
                        sb.Append(", ");

                        for (var i = 0; i < items.Count; i++)
                        {
                            sb.Append("(");
                            var item = items[i];
                            var props = item.Properties;

                            // Values are written in column order, looked up by column name in each
                            // item's properties; a missing number is written as 0.
                            for (var ci = 0; ci < cols.Count; ci++)
                            {
                                var currentItem = cols[ci];
                                var value = props[currentItem.Name]?.Value;

                                if (currentItem.DataType == ListElementColumnDataType.String)
                                {
                                    // A missing string value becomes empty quotes ''.
                                    sb.Append("'").Append(value?.ToString() ?? "").Append("'");
                                }
                                else if (currentItem.DataType == ListElementColumnDataType.Number)
                                {
                                    // Numbers are appended with invariant culture formatting, so
                                    // the decimal separator is always '.'.
                                    sb.Append(Convert.ToString(value ?? 0, CultureInfo.InvariantCulture));
                                }
                                else if (currentItem.DataType == ListElementColumnDataType.Boolean)
                                {
                                    // Boolean text is lowercased, so True becomes true; a missing
                                    // value is written as false.
                                    sb.Append((value?.ToString() ?? "false").ToLowerInvariant());
                                }

                                if (ci < cols.Count - 1)
                                {
                                    sb.Append(", ");
                                }
                            }

                            sb.Append(")");

                            if (i < items.Count - 1)
                            {
                                sb.Append(", ");
                            }
                        }
                    }

                    sb.Append(")");

                    // The result is returned as a Lua string, not as a table.
                    return DynValue.NewString(sb.ToString());
                }
            }

            return input;
        }
    }
}
