/*
 * Reads a block of values from a Modbus device and shows them as a one-column preview of at most
 * 50 rows. After the base preview step, GetPreviewDataAsync connects with the stored server, port
 * and unit ID, then reads with the element's function code, start address, count, format, sign and
 * byte order. Any failure is reported as a MessageException, and the client is closed whether the
 * read succeeds or fails.
 */
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core.DataClients.Modbus;
using Obdenix.Designer.DataModels;
using Obdenix.Common.Exceptions;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
    class ModbusListElementInfoHelper : ElementInfoHelper<ModbusListElementInfo>
    {
        public ModbusConnectionInfo InnerConnection { get; set; }

        internal ModbusListElementInfoHelper(ModbusListElementInfo elementInfo,
            ModbusConnectionInfo connection) : base(elementInfo)
        {
            InnerConnection = connection;
        }

        public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
        {
            // The base preview step runs before the device is contacted.
            await base.GetPreviewDataAsync(cancellationToken).ConfigureAwait(false);
            var elementInfoPreviewData = new ElementInfoPreviewData();

            using (var dataClient = new ModbusDataClient())
            {
                float[] data = null;
                try
                {
                    // The server text is evaluated by ScriptHelper only when it is not empty. An
                    // empty server is passed on as an empty string.
                    var server = !String.IsNullOrEmpty(InnerConnection.Server) ? ScriptHelper.EvalText(InnerConnection.Server) : String.Empty;
                    await dataClient.ConnectAsync(server, InnerConnection.Port, InnerConnection.UnitId).ConfigureAwait(false);
                    data = await dataClient.ReadAsync((ushort)ElementInfo.FunctionCode, ElementInfo.StartMemoryAddress, ElementInfo.NumberOfDatapoints, ElementInfo.DataFormat, ElementInfo.DataSigned, ElementInfo.DataByteOrder).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // A MessageException passes through unchanged. Any other error is rewrapped
                    // with only its message kept.
                    if (ex is MessageException)
                        throw;
                    throw new MessageException(ex.Message);
                }
                finally
                {
                    // The client is closed even when the connection or the read fails, before the
                    // using block disposes it.
                    dataClient.Close();
                }

                var previewTable = new DataTable();
                // A null or empty read produces a table with no columns, and that table is still
                // published.
                if (data != null && data.Length > 0)
                {
                    var column = previewTable.Columns.Add($"Data_From_{ElementInfo.StartMemoryAddress}", typeof(double));
                    var counter = 0;
                    var maxRowCount = 50;
                    foreach (var value in data)
                    {
                        // The post-increment checks the count before adding to it, so the loop
                        // stops on the 51st value. For example, 120 datapoints yield 50 rows.
                        if (counter++ == maxRowCount) break;

                        var newRow = previewTable.NewRow();
                        newRow[column] = value;
                        previewTable.Rows.Add(newRow);
                    }
                }

                elementInfoPreviewData.DataTable = previewTable;
                LastPreviewData = elementInfoPreviewData;
                UpdatePreviewData();
            }
        }
    }
}
