/*
 * Runs an XQL statement against SAP over a direct RFC connection, returns the rows as a DataTable,
 * and derives column metadata from such a result. Explicit credentials take precedence over the
 * element's own connection. The statement is passed through ScriptHelper.EvalText before it runs.
 * GetMetadataAsync runs the full query to read the columns of the result.
 */
using ERPConnect;
using ERPConnect.XtractQL;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Obdenix.Designer.Helpers
{
    internal static class XqlHelper
    {
        public static Task<DataTable> ExecuteAsync(SapListElementInfo element, SapDirectRfcConnectionInfo credentials = null)
        {
            // Runs the blocking Execute on a thread-pool thread.
            return Task.Run(() => Execute(element, credentials));
        }

        public static DataTable Execute(SapListElementInfo element, SapDirectRfcConnectionInfo credentials)
        {
            // The connection is disposed when the query ends, whether it succeeds or throws; if
            // CreateConnection returns null, setting Protocol throws a NullReferenceException.
            using (var l2IConnection = CreateConnection(element, credentials))
            {
                l2IConnection.Protocol = ClientProtocol.TCP_IP_RFC;

                var xql = new XQL(l2IConnection);
                var statement = element.XqlStatement;

                try
                {
                    statement = ScriptHelper.EvalText(statement, null, true, false, true);
                    xql.Execute(statement);
                    return XqlValueHelper.CreateTable(xql.Data);
                }
                catch (Exception ex)
                {
                    // Only an XQLException wrapping the ABAP error NO_DATA_SELECTED counts as an
                    // empty result: it is logged and yields a table with no columns, so
                    // GetMetadataAsync then reports none. Any other error is rethrown.
                    if (ex is XQLException xe && xe.InnerException is ERPException erpe && erpe.ABAPException == "NO_DATA_SELECTED")
                    {
                        LogHelper.Error(ex);
                        return new DataTable();
                    }

                    throw;
                }
            }
        }

        public static R3Connection CreateConnection(SapListElementInfo element, SapDirectRfcConnectionInfo credentials)
        {
            // Without explicit credentials the element's connection is used, and null is returned
            // when the element is null or its connection is not a SapDirectRfcConnectionInfo.
            if (credentials == null)
            {
                return (element?.Connection as SapDirectRfcConnectionInfo)?.GenerateSapConnection();
            }

            return credentials.GenerateSapConnection();
        }

        public static async Task<ListElementColumnInfoCollection> GetMetadataAsync(SapListElementInfo element, SapDirectRfcConnectionInfo credentials = null)
        {
            var columns = new ListElementColumnInfoCollection();

            try
            {
                var stable = await ExecuteAsync(element, credentials).ConfigureAwait(false);

                foreach (DataColumn column in stable.Columns)
                {
                    var el = new ListElementColumnInfo();
                    el.Name = column.ColumnName;
                    el.ElementName = column.ColumnName;

                    // Decimal, Double, Int16 and Int32 map to Number and Boolean to Boolean; every
                    // other type, Int64 and DateTime included, becomes String.
                    switch (column.DataType.FullName)
                    {
                        case "System.Decimal":
                        case "System.Double":
                        case "System.Int16":
                        case "System.Int32":
                            el.DataType = DataElementInfoTypes.Number;
                            break;

                        case "System.Boolean":
                            el.DataType = DataElementInfoTypes.Boolean;
                            break;

                        default:
                            el.DataType = DataElementInfoTypes.String;
                            break;
                    }

                    columns.Add(el);
                }

                return columns;
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
                throw;
            }
        }
    }
}
