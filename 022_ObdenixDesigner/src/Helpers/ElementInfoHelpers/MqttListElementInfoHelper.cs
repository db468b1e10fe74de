/*
 * Streams live MQTT messages into a preview DataTable, then copies that table into the list
 * element's items. GetPreviewDataAsync rebuilds the columns from the subscriptions and stores an
 * empty string-typed table in LastPreviewData. Only then does it start listening, handing the
 * connection three callbacks. Each callback rewrites LastPreviewData.DataTable according to the
 * message type: one shared row, one row per subscription, or a bounded queue of raw messages.
 * SaveItemsToListElement later turns the rows present into string items, and Dispose releases the
 * client connection held by InnerConnection.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core.DataClients.MQTT;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
    [SuppressMessage("ReSharper", "LocalVariableHidesMember")]
    internal class MqttListElementInfoHelper : ElementInfoHelper<MqttListElementInfo>, IDisposable
    {
        /// <summary>
        /// Connection that receives the subscriptions and calls back into the Update methods;
        /// DisconnectAsync and Dispose both act on it.
        /// </summary>
        public MqttConnectionInfo InnerConnection { get; set; }

        internal MqttListElementInfoHelper(MqttListElementInfo elementInfo, MqttConnectionInfo connection) : base(elementInfo)
        {
            InnerConnection = connection;
        }

        /// <summary>
        /// The table must be in LastPreviewData before StartListeningAsync is awaited, because a
        /// message may arrive at once and every callback throws when it finds no table. Columns are
        /// regenerated first so the new table's columns reflect the current subscriptions.
        /// </summary>
        public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
        {
            await base.GetPreviewDataAsync(cancellationToken).ConfigureAwait(false);

            ElementInfo.CreateColumnsFromSubscriptions(true);
            var dataTable = GetEmptyDataTable();
            LastPreviewData = new ElementInfoPreviewData { DataTable = dataTable };

            await InnerConnection.StartListeningAsync(ElementInfo, UpdateItemsSimple, UpdateItemsDynamic, UpdateItemsAdvanced, cancellationToken).ConfigureAwait(false);
        }

        public async Task DisconnectAsync()
        {
            await InnerConnection.DisconnectAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Creates one string column per entry of ElementInfo.Columns, in that order, so every cell
        /// the callbacks write is text. Two columns with the same name make DataTable.Columns.Add
        /// throw DuplicateNameException.
        /// </summary>
        public DataTable GetEmptyDataTable()
        {
            var dataTable = new DataTable("Result");
            foreach (var columnInfo in ElementInfo.Columns)
            {
                dataTable.Columns.Add(columnInfo.Name, typeof(string));
            }
            return dataTable;
        }

        /// <summary>
        /// For the Dynamic type, running the dynamic callback with an empty payload gives each
        /// subscription its own row up front, keyed by its title, with an empty timestamp. For
        /// other message types it does nothing.
        /// </summary>
        private void InitializeDataRows()
        {
            // this is for testing if the formula works
            if (ElementInfo.MessageType == MqttMessageType.Dynamic)
            {
                //There are no rows yet, so we will simulate a actual payload only to simplify reading datapath directly
                UpdateItemsDynamic(string.Empty, ElementInfo.Subscriptions.ToList(), string.Empty);
            }
        }

        /// <summary>
        /// Simple mode keeps the whole preview in a single row: the first message creates row 0,
        /// and later messages only overwrite the cells of the subscriptions passed in. Every
        /// subscription in the list reads its value from the same payload through its own datapath,
        /// so two subscriptions give two cells of one row.
        /// </summary>
        private void UpdateItemsSimple(string resultMessage,
            System.Collections.Generic.List<MqttListElementSubscriptionTopicInfo> subscriptions)
        {
            var dataTable = LastPreviewData?.DataTable;
            if (dataTable == null)
            {
                throw new NullReferenceException(
                    ResourcesHelper.GetValue("_General_CannotFindCurrentMQTTPreviewData_DataTableOfLastPreviewDataI"));
            }

            foreach (var subscription in subscriptions)
            {
                var dataColumn = dataTable.Columns[subscription.Title];

                // A datapath that yields null is stored as empty text rather than left as DBNull.
                var result = MqttClientConnection.CleanAndApplyDatapathToMessage(subscription.Datapath, resultMessage) ?? string.Empty;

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
        /// Dynamic mode keeps one row per subscription title. The linear scan finds the row whose
        /// Title cell equals the subscription's title, and a new row is appended only if none
        /// exists. Repeated messages therefore refresh Timestamp and Message in place instead of
        /// growing the table.
        /// </summary>
        private void UpdateItemsDynamic(string resultMessage,
            System.Collections.Generic.List<MqttListElementSubscriptionTopicInfo> subscriptions, string timestamp)
        {
            var dataTable = LastPreviewData?.DataTable;
            if (dataTable == null)
            {
                throw new NullReferenceException(
                    ResourcesHelper.GetValue("_General_CannotFindCurrentMQTTPreviewData_DataTableOfLastPreviewDataI"));
            }

            var timestampColumn = dataTable.Columns["Timestamp"];
            var titleColumn = dataTable.Columns["Title"];
            var messageColumn = dataTable.Columns["Message"];

            foreach (var subscription in subscriptions)
            {
                DataRow currentRow = null;
                foreach (DataRow row in dataTable.Rows)
                {
                    if (row[titleColumn].Equals(subscription.Title))
                    {
                        currentRow = row;
                        break;
                    }
                }

                var result = MqttClientConnection.CleanAndApplyDatapathToMessage(subscription.Datapath, resultMessage) ?? string.Empty;

                if (currentRow != null)
                {
                    currentRow[timestampColumn] = timestamp;
                    currentRow[messageColumn] = result;
                }
                else
                {
                    currentRow = dataTable.NewRow();
                    currentRow[titleColumn] = subscription.Title;
                    currentRow[timestampColumn] = timestamp;
                    currentRow[messageColumn] = result;
                    dataTable.Rows.Add(currentRow);
                }
            }
        }

        /// <summary>
        /// Advanced mode stores the raw payload without applying any datapath and records the topic
        /// it came from; AddRowAdvanced then places the row in the bounded queue.
        /// </summary>
        private void UpdateItemsAdvanced(string resultMessage, string topic, string timestamp)
        {
            var dataTable = LastPreviewData?.DataTable;
            if (dataTable == null)
            {
                throw new NullReferenceException(
                    ResourcesHelper.GetValue("_General_CannotFindCurrentMQTTPreviewData_DataTableOfLastPreviewDataI"));
            }

            var timestampColumn = dataTable.Columns["Timestamp"];
            var topicColumn = dataTable.Columns["Topic"];
            var messageColumn = dataTable.Columns["Message"];

            var row = dataTable.NewRow();
            row[timestampColumn] = timestamp;
            row[topicColumn] = topic;
            row[messageColumn] = resultMessage;
            AddRowAdvanced(row);
        }

        /// <summary>
        /// Newest rows go to index 0, and the bottom row is dropped once the count passes
        /// QueueSize. With QueueSize 3 and three rows present, a fourth message is inserted at the
        /// top, the count becomes 4, and the oldest row at the bottom is removed. When
        /// LastPreviewData is null the row is discarded without error.
        /// </summary>
        private void AddRowAdvanced(DataRow row)
        {
            var dataRows = LastPreviewData?.DataTable.Rows;
            if (dataRows != null)
            {
                
                dataRows.InsertAt(row, 0);

                if (dataRows.Count > ElementInfo.QueueSize)
                {
                    dataRows.RemoveAt(dataRows.Count - 1);
                }
            }
        }

        /// <summary>
        /// Replaces the element's items with one object per preview row, each holding one string
        /// entry per table column. A cell whose value is not a string, such as DBNull, becomes
        /// empty text. With no preview table, only the Advanced padding below is added.
        /// </summary>
        public void SaveItemsToListElement()
        {
            ElementInfo.Items.Clear();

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

            if (ElementInfo.MessageType == MqttMessageType.Advanced)
            {
                // One blank item is built, and a copy of it fills each padding slot.
                var objectElementInfo = new ObjectElementInfo();
                foreach (var columnInfo in ElementInfo.Columns)
                {
                    objectElementInfo.Add(new StringElementInfo(columnInfo.Name, ""));
                }

                // fill remaining fields if the list is not full
                for (int i = ElementInfo.Items.Count; i < ElementInfo.QueueSize; i++)
                {
                    // With QueueSize 5 and two captured rows, three blank clones are appended;
                    // when the rows already reach QueueSize, nothing is added.
                    ElementInfo.Items.Add(objectElementInfo.Clone() as ObjectElementInfo);
                }
            }
        }

        /// <summary>
        /// Releases the client connection through DisposeAsync(true); disconnecting is the separate
        /// DisconnectAsync call.
        /// </summary>
        public async void Dispose()
        {
            await DisposeAsync(true).ConfigureAwait(false);
            GC.SuppressFinalize(this); //NOSONAR
        }

        protected virtual async Task DisposeAsync(bool disposing)
        {
            if (disposing)
            {
                InnerConnection.DisposeClientConnection();
            }
        }
    }
}
