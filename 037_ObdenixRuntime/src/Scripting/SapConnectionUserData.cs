/*
 * Wraps an ERPConnect R3Connection for Lua scripts. The constructors fill the logon fields, either
 * from separate arguments or from a space-separated KEY=VALUE string, and then copy them onto the
 * connection. Scripts call Open and Close, and Execute runs an XtractQL statement. Execute passes
 * entries of an optional Lua table in as named data. It returns any RETVAL table as a list element
 * and writes the statement's output values back into that same Lua table.
 * CreateListElementFromDataTable converts each DataTable into an ObdenixListElement for both of
 * these results.
 */
using MoonSharp.Interpreter.Interop;
using ERPConnect;
using MoonSharp.Interpreter;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using System;
using System.Data;

namespace Obdenix.Runtime.Scripting
{
    public class SapConnectionUserData : DynamicUserData<R3Connection>, IDisposable
    {
        [MoonSharpVisible(true)]
        public string UserName { get; private set; }

        [MoonSharpVisible(true)]
        public string Password { get; private set; }

        [MoonSharpVisible(true)]
        public string AppServer { get; private set; }

        [MoonSharpVisible(true)]
        public string SystemNumber { get; private set; }

        [MoonSharpVisible(true)]
        public string Language { get; private set; }


        [MoonSharpVisible(true)]
        public string Client { get; private set; }
 

        public SapConnectionUserData(string appServer, string systemNo, string userName, string password, string language, string client) : base(new R3Connection())
        {
            UserName = userName;
            Password = password;
            AppServer = appServer;
            SystemNumber = systemNo;
            Language = language;
            Client = client;

            // Value is the R3Connection handed to the base constructor; the pattern match only
            // guards against it being null.
            if (Value is { } r3Connection)
            {
                UpdateConnection(r3Connection);
            }
        }

        public SapConnectionUserData(string connectionString) : base(new R3Connection())
        {
            // The properties must be parsed before UpdateConnection reads them. Keys absent from
            // the string leave their property null.
            FromConnectionString(connectionString);

            if (Value is { } r3Connection)
            {
                UpdateConnection(r3Connection);
            }
        }


        [MoonSharpVisible(true)]
        public void Open()
        {
            try
            {
                Value.Open();
            }
            catch (Exception e)
            {
                // Any failure from the library is rethrown with its message embedded, so the
                // script receives an ordinary Lua error.
                throw new ScriptRuntimeException($"Unable to connect to the SAP Server. [{e.Message}]");
            }
        }

        [MoonSharpVisible(true)]
        public void Close()
        {
            try
            {
                Value.Close();
            }
            catch (Exception e)
            {
                throw new ScriptRuntimeException($"Unable to connect to the SAP Server. [{e.Message}]");
            }
        }

        [MoonSharpVisible(true)]
        public DynValue Execute(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // The first argument must be a string, or AsType raises a script error. The second
            // argument may be omitted, because allowNil is true, which leaves valueList null.
            var cmd = args.AsType(0, "execute", DataType.String).String;
            var valueList = args.AsType(1, "execute", DataType.Table, true).Table;

            if (cmd.IsNullOrEmpty() || Value is not { } r3connection)
                throw new ScriptRuntimeException("Arguments to 'execute' are invalid");

            // The connection is opened only when Ping fails, so a connection the script opened
            // explicitly is reused.
            if (!r3connection.Ping())
            {
                r3connection.Open();
            }

            var xqlr3 = new ERPConnect.XtractQL.XQL(r3connection);

            if (valueList != null)
            {
                // Only entries with a non-blank string key are passed in, converted by value type.
                // A Lua table or list element becomes a DataTable named after the key; strings,
                // numbers and booleans are copied as they are. For example, {MATNR="100",
                // ITEMS={...}} yields Data["MATNR"]="100" and a DataTable named "ITEMS".
                // Array-style entries with numeric keys, and values of other types, are only
                // logged.
                foreach (var pair in valueList.Pairs)
                {
                    if (pair.Key.Type == DataType.String && !string.IsNullOrWhiteSpace(pair.Key.String))
                    {
                        if (pair.Value.Type == DataType.Table && pair.Value.Table is { } table)
                        {
                            var dataTable = table.ToDataTable(pair.Key.String);
                            xqlr3.Data[pair.Key.String] = dataTable;
                        }
                        else if (pair.Value.Type == DataType.UserData && pair.Value.UserData.Object is ObdenixListElementUserData obdenixListElementUserData && obdenixListElementUserData.Value is { } listElement)
                        {
                            var dataTable = listElement.ToDataTable(pair.Key.String);
                            xqlr3.Data[pair.Key.String] = dataTable;
                        }
                        else if (pair.Value.Type == DataType.String)
                        {
                            xqlr3.Data[pair.Key.String] = pair.Value.String;
                        }
                        else if (pair.Value.Type == DataType.Number)
                        {
                            xqlr3.Data[pair.Key.String] = pair.Value.Number;
                        }
                        else if (pair.Value.Type == DataType.Boolean)
                        {
                            xqlr3.Data[pair.Key.String] = pair.Value.Boolean;
                        }
                        else
                        {
                            Log.Warning($"Key or value is given value list is not valid.");
                        }
                    }
                    else
                    {
                        Log.Warning($"Key or value is given value list is not valid.");
                    }
                }
            }
            xqlr3.Execute(cmd);

            ObdenixListElement retVal = null;

            // RETVAL becomes the return value only when it holds a DataTable; a scalar RETVAL
            // leaves retVal null and Execute returns nil.
            if (xqlr3.Data is not null && xqlr3.Data.ContainsKey("RETVAL") && xqlr3.Data["RETVAL"] is not null && xqlr3.Data["RETVAL"] is DataTable)
            {
                var dataTable = xqlr3.Data["RETVAL"] as DataTable;

                retVal = CreateListElementFromDataTable(dataTable);
            }

            // Output values are written back only when the caller passed a table. Only keys listed
            // in KeysOutput are written, and RETVAL is excluded (compared ignoring case) because
            // it is already the return value.
            if (valueList is not null)
            {
                foreach (string key in xqlr3.Data)
                {
                    if (!string.Equals(key, "RETVAL", StringComparison.OrdinalIgnoreCase) && xqlr3.KeysOutput.Contains(key))
                    {
                        var value = xqlr3.Data[key];
                        if (value is DataTable dataTable)
                        {
                            var table = CreateListElementFromDataTable(dataTable);

                            valueList[key] = UserData.Create(CreateListElementUserData(table));
                        }
                        else if (value is string)
                        {
                            valueList[key] = DynValue.NewString(value as string);
                        }
                        else if (value.IsNumericType())
                        {
                            try
                            {
                                // Any numeric CLR value, for example a decimal 12.5, becomes a Lua
                                // number 12.5. If the conversion throws, the key is set to an
                                // empty string instead.
                                var number = Convert.ToDouble(value);

                                valueList[key] = DynValue.NewNumber(number);
                            }
                            catch
                            {
                                valueList[key] = DynValue.NewString(string.Empty);
                            }
                        }
                        else if (value is bool)
                        {
                            var boolean = (bool)value;

                            valueList[key] = DynValue.NewBoolean(boolean);
                        }
                        else
                        {
                            // Any other type is stored as its string form, and a null value is
                            // stored as an empty string.
                            valueList[key] = DynValue.NewString(value?.ToString() ?? string.Empty);
                        }
                    }
                }
            }

            if (retVal is not null)
            {
                return UserData.Create(CreateListElementUserData(retVal));
            }
            return DynValue.Nil;
        }

        public void Dispose()
        {
            try
            {
                // Errors while disposing are swallowed, so Dispose never throws.
                Value?.Dispose();
            }
            catch { }
        }

        private void UpdateConnection(R3Connection r3Connection)
        {
            // The protocol is fixed to NWRFC whatever the inputs are.
            r3Connection.Protocol = ClientProtocol.NWRFC;
            r3Connection.Language = this.Language;
            r3Connection.Client = Client;
            r3Connection.UserName = UserName;
            r3Connection.Password = Password;
            r3Connection.Host = AppServer;
            // Convert.ToInt32 turns "00" into 0 and a null system number into 0. A non-numeric
            // value throws FormatException, which makes the calling constructor fail.
            r3Connection.SystemNumber = Convert.ToInt32(SystemNumber);
        }

        private string CreateConnectionString()
        {
            return CreateConnectionString(AppServer, SystemNumber, UserName, Password, Language, Client);
        }

        private string CreateConnectionString(string server, string sysNo, string userName, string passwd, string lang, string client)
        {
            // Produces the space-separated format that FromConnectionString reads, e.g.
            // "ASHOST=host SYSNR=00 USER=u PASSWD=p LANG=EN CLIENT=100".
            return $"ASHOST={server} SYSNR={sysNo} USER={userName} PASSWD={passwd} LANG={lang} CLIENT={client}";
        }

        private void FromConnectionString(string connectionString)
        {
            var parts = connectionString.Split(' ');

            foreach (var part in parts)
            {
                var key = part.Split('=')[0];
                var value = part.Split('=')[1];

                // Keys are upper-cased with the invariant culture, so "ashost=x" also sets
                // AppServer. Unrecognised keys are ignored.
                switch (key.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                {
                    case "ASHOST":
                        AppServer = value;
                        break;
                    case "SYSNR":
                        SystemNumber = value;
                        break;
                    case "USER":
                        UserName = value;
                        break;
                    case "PASSWD":
                        Password = value;
                        break;
                    case "LANG":
                        Language = value;
                        break;
                    case "CLIENT":
                        Client = value;
                        break;
                }
            }
        }

        public ObdenixListElement CreateListElementFromDataTable(DataTable table)
        {
            // A null table throws here, before any element is built.
            Obdenix.ObjectExtensions.ThrowIfNull(table, nameof(table));

            var element = new ObdenixListElement();
            // A GUID in "N" format (32 hex digits) is appended, so two conversions of a table
            // named "RETVAL" get distinct names such as "RETVAL-" followed by those digits.
            element.Name = table.TableName + "-" + Guid.NewGuid().ToString("N");

            foreach (DataColumn dataColumn in table.Columns)
            {
                var column = new ListElementColumn
                {
                    Name = dataColumn.ColumnName,
                    ElementName = dataColumn.ColumnName
                };

                // Only Decimal, Double, Int16 and Int32 map to Number. Int64, Single and DateTime
                // columns, for example, fall through to String.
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

            // A row whose conversion throws is logged and dropped, so the element can hold fewer
            // items than the table had rows.
            foreach (DataRow row in table.Rows)
            {
                try
                {
                    var itemObj = new ObjectElement();
                    foreach (var col in element.Columns)
                    {
                        // Each column's Name equals its DataColumn name, so the row value is
                        // looked up directly by that name.
                        itemObj.Add(col.CreateProperty(row[col.Name]));
                    }
                    element.Items.Add(itemObj);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }

            return element;
        }

        public ObdenixListElementUserData CreateListElementUserData(ObdenixListElement listElement)
        {
            // Both the RETVAL result and output tables in Execute pass through here to become
            // script user data.
            return new ObdenixListElementUserData(listElement);
        }
 
    }
}
