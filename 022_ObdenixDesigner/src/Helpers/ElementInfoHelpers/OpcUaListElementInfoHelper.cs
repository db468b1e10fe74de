/*
 * Streams OPC UA node values into a preview DataTable and copies that table into the list
 * element's items. GetPreviewDataAsync initializes the columns and builds a fresh typed table in
 * LastPreviewData. Only then does it start listening, with three callbacks keyed by node id.
 * Depending on the message type, the callbacks keep a single row, one row per node id, or a
 * bounded queue of timestamped values. SaveItemsToListElement converts the rows back into items:
 * typed in Simple mode, as text otherwise, with Advanced padded up to QueueSize.
 */
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Opc.Ua;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
    internal class OpcUaListElementInfoHelper : ConnectionElementInfoHelper<OpcUaListElementInfo>
    {
        /// <summary>
        /// Connection that subscribes to the nodes and invokes the Update callbacks.
        /// </summary>
        public OpcUaConnectionInfo InnerConnection { get; set; }

        internal OpcUaListElementInfoHelper(OpcUaListElementInfo elementInfo, OpcUaConnectionInfo connection) : base(elementInfo)
        {
            InnerConnection = connection;
        }

        /// <summary>
        /// GetEmptyDataTable both builds and stores the table, so it must run before
        /// StartListeningAsync; a callback that finds no table throws.
        /// </summary>
        public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
        {
            await base.GetPreviewDataAsync(cancellationToken).ConfigureAwait(false);

            ElementInfo.InitializeColumns();
            GetEmptyDataTable();

            await InnerConnection.StartListeningAsync(ElementInfo, UpdateItemsSimple, UpdateItemsDynamic, UpdateItemsAdvanced, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Column types follow each column's DataType: Number becomes double, Boolean becomes bool,
        /// and anything else string. The previous preview data is disposed before the new one takes
        /// its place.
        /// </summary>
        public void GetEmptyDataTable()
        {
            var dataTable = new DataTable("Result");
            foreach (var columnInfo in ElementInfo.Columns)
            {
                dataTable.Columns.Add(columnInfo.Name, columnInfo.DataType switch
                {
                    DataElementInfoTypes.Number => typeof(double),
                    DataElementInfoTypes.Boolean => typeof(bool),
                    _ => typeof(string)
                });
            }

            LastPreviewData?.Dispose();
            LastPreviewData = new ElementInfoPreviewData { DataTable = dataTable };
        }

        /// <summary>
        /// One notification can feed several columns. Every communication item registered for the
        /// node id writes its own converted value into the single shared row, which the first
        /// notification creates.
        /// </summary>
        private void UpdateItemsSimple(NodeId nodeId, object message)
        {
            var dataTable = LastPreviewData?.DataTable;
            if (dataTable == null)
            {
                throw new System.NullReferenceException(ResourcesHelper.GetValue("_General_CannotFindDataTableForPreviewData"));
            }

            foreach (var communicationItem in ElementInfo.CommunicationInformation.ItemCollection.GetItemsByNodeId(nodeId))
            {
                var dataColumn = dataTable.Columns[communicationItem.Title];

                var result = OpcUaHelper.GetValueFromMessage(message, communicationItem);

                if (dataTable.Rows.Count == 0)
                {
                    var row = dataTable.NewRow();
                    row[dataColumn] = result;
                    dataTable.Rows.Add(row);
                }
                else
                {
                    var row = dataTable.Rows[0];
                    row[dataColumn] = result;
                }
            }
        }

        /// <summary>
        /// Rows are matched by comparing the NodeId cell with nodeId.ToString(). The scan runs to
        /// the end, so if several rows match, the last one is updated. A node id seen for the first
        /// time appends a row, so the table holds one row per distinct node.
        /// </summary>
        private void UpdateItemsDynamic(string timestamp, NodeId nodeId, object message)
        {
            var dataTable = LastPreviewData?.DataTable;
            if (dataTable == null)
            {
                throw new System.NullReferenceException(ResourcesHelper.GetValue("_General_CannotFindDataTableForPreviewData"));
            }

            var timestampColumn = dataTable.Columns["Timestamp"];
            var nodeIdColumn = dataTable.Columns["NodeId"];
            var messageColumn = dataTable.Columns["Message"];

            DataRow currentRow = null;
            foreach (DataRow row in dataTable.Rows)
            {
                if (row[nodeIdColumn].Equals(nodeId.ToString()))
                {
                    currentRow = row;
                }
            }

            // Unlike Simple mode, the value is converted without a communication item, through
            // GetBestFitValueFromMessage.
            var result = OpcUaHelper.GetBestFitValueFromMessage(message);

            if (currentRow != null)
            {
                currentRow[timestampColumn] = timestamp;
                currentRow[nodeIdColumn] = nodeId;
                currentRow[messageColumn] = result;
            }
            else
            {
                currentRow = dataTable.NewRow();
                currentRow[timestampColumn] = timestamp;
                currentRow[nodeIdColumn] = nodeId;
                currentRow[messageColumn] = result;
                dataTable.Rows.Add(currentRow);
            }

        }

        /// <summary>
        /// Advanced mode appends at the end and trims from the front, so rows run oldest to newest.
        /// With QueueSize 2 and two rows present, a third value is appended, the count reaches 3,
        /// and row 0 is removed.
        /// </summary>
        private void UpdateItemsAdvanced(string timestamp, NodeId nodeId, object message)
        {
            var dataTable = LastPreviewData?.DataTable;
            if (dataTable == null)
            {
                throw new System.NullReferenceException(ResourcesHelper.GetValue("_General_CannotFindDataTableForPreviewData"));
            }

            var timestampColumn = dataTable.Columns["Timestamp"];
            var nodeIdColumn = dataTable.Columns["NodeId"];
            var messageColumn = dataTable.Columns["Message"];

            var row = dataTable.NewRow();

            row[timestampColumn] = timestamp;
            row[nodeIdColumn] = nodeId;
            row[messageColumn] = OpcUaHelper.GetBestFitValueFromMessage(message);

            var dataRows = dataTable.Rows;

            dataRows?.Add(row);
            if (dataRows?.Count > ElementInfo.QueueSize)
            {
                dataRows.RemoveAt(0);
            }
        }

        /// <summary>
        /// Items are rebuilt from scratch on every call, and what each row becomes depends on the
        /// message type.
        /// </summary>
        public void SaveItemsToListElement()
        {
            ElementInfo.Items.Clear();

            switch (ElementInfo.MessageType)
            {
                case OpcUaMessageType.Advanced:

                    // Advanced and Dynamic rows are stored as text: any cell whose value is not a
                    // string becomes empty text.
                    if (LastPreviewData?.DataTable?.Rows != null)
                    {
                        foreach (DataRow dataRow in LastPreviewData.DataTable.Rows)
                        {
                            var objectElementInfo = new ObjectElementInfo();
                            foreach (DataColumn dataColumn in LastPreviewData.DataTable.Columns)
                            {
                                objectElementInfo.Add(new StringElementInfo(dataColumn.ColumnName, dataRow[dataColumn] as string ?? string.Empty));
                            }
                            ElementInfo.Items.Add(objectElementInfo);
                        }
                    }

                    // One typed blank item (0, false or empty text) is built, and a copy of it
                    // fills each padding slot up to QueueSize.
                    var objectElementInfoQueue = new ObjectElementInfo();
                    // Padding is typed per column, unlike the string-only rows above. With
                    // QueueSize 4 and one captured row, three clones are added.
                    foreach (var columnInfo in ElementInfo.Columns)
                    {
                        DataElementInfo dataElementInfo = columnInfo.DataType switch
                        {
                            DataElementInfoTypes.Number => new NumberElementInfo(columnInfo.Name, 0),
                            DataElementInfoTypes.Boolean => new BooleanElementInfo(columnInfo.Name, false),
                            _ => new StringElementInfo(columnInfo.Name, ""),
                        };
                        objectElementInfoQueue.Add(dataElementInfo);
                    }

                    // fill remaining fields if the list is not full
                    for (var i = ElementInfo.Items.Count; i < ElementInfo.QueueSize; i++)
                    {
                        ElementInfo.Items.Add(objectElementInfoQueue.Clone() as ObjectElementInfo);
                    }
                    break;

                case OpcUaMessageType.Dynamic:

                    if (LastPreviewData?.DataTable?.Rows != null)
                    {
                        foreach (DataRow dataRow in LastPreviewData.DataTable.Rows)
                        {
                            var objectElementInfo = new ObjectElementInfo();
                            foreach (DataColumn dataColumn in LastPreviewData.DataTable.Columns)
                            {
                                objectElementInfo.Add(new StringElementInfo(dataColumn.ColumnName, dataRow[dataColumn] as string ?? string.Empty));
                            }
                            ElementInfo.Items.Add(objectElementInfo);
                        }
                    }
                    break;

                case OpcUaMessageType.Simple:

                    if (LastPreviewData?.DataTable?.Rows != null)
                    {
                        foreach (DataRow dataRow in LastPreviewData.DataTable.Rows)
                        {
                            var objectElementInfo = new ObjectElementInfo();
                            foreach (DataColumn dataColumn in LastPreviewData.DataTable.Columns)
                            {
                                // Simple mode keeps the column types from GetEmptyDataTable.
                                // Double and bool cells become number and boolean entries, and a
                                // cell still holding DBNull falls back to 0, false or empty text.
                                if (dataColumn.DataType == typeof(double))
                                {
                                    objectElementInfo.Add(new NumberElementInfo(dataColumn.ColumnName, dataRow[dataColumn] as double? ?? 0d));
                                }
                                else if (dataColumn.DataType == typeof(bool))
                                {
                                    objectElementInfo.Add(new BooleanElementInfo(dataColumn.ColumnName, dataRow[dataColumn] as bool? ?? false));
                                }
                                else
                                {
                                    objectElementInfo.Add(new StringElementInfo(dataColumn.ColumnName, dataRow[dataColumn] as string ?? string.Empty));
                                }
                            }
                            ElementInfo.Items.Add(objectElementInfo);
                        }
                    }
                    break;
            }
        }
    }
}
