/*
 * Builds a preview table of Microsoft To Do tasks for the selected list and fills the task-list
 * picker, both through MicrosoftGraphHelper on the stored Graph connection. GetPreviewDataAsync
 * makes one call for the list in SelectedListID and copies each task's fields into a ten-column
 * table, with no filtering. GetToDoTaskList fetches the available lists and stores their IDs and
 * names on the element info. It should run first, so that a list ID can be chosen.
 */
using System;
using System.Data;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using Obdenix.Common.Exceptions;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
    class MicrosoftToDoListElementInfoHelper : ElementInfoHelper<MicrosoftToDoListElementInfo>
    {
        public MicrosoftGraphConnectionInfo Connection { get; set; }

        internal MicrosoftToDoListElementInfoHelper(MicrosoftToDoListElementInfo elementInfo,
            MicrosoftGraphConnectionInfo connection)
            : base(elementInfo)
        {
            // The connection is required up front, so the Graph calls below never see a null one.
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
        {
            var elementInfoPreviewData = new ElementInfoPreviewData
            {
                HideQueryLabel = HideQueryLabel
            };

            var dataTable = new DataTable();

            // A single call returns the tasks of ElementInfo.SelectedListID. Items are read from
            // its "value" array.
            var searchresults = await new MicrosoftGraphHelper()
                .GetToDoTask(Connection, ElementInfo.SelectedListID, cancellationToken)
                .ConfigureAwait(false);

            // Row cells below are set by index 0 to 9 in this exact column order. Only "Has
            // Attachments" is typed, as bool.
            dataTable.Columns.Add("Id");
            dataTable.Columns.Add("Title");
            dataTable.Columns.Add("Status");
            dataTable.Columns.Add("Importance");
            dataTable.Columns.Add("Content");
            dataTable.Columns.Add("Created Date");
            dataTable.Columns.Add("Completed Date");
            dataTable.Columns.Add("Due Date");
            dataTable.Columns.Add("Categories");
            dataTable.Columns.Add("Has Attachments", typeof(bool));

            foreach (var value in searchresults["value"].Children())
            {
                var row = dataTable.NewRow();

                var id = string.Empty;

                if (value["id"] != null)
                {
                    id = value["id"].ToString();
                }

                var title = string.Empty;

                if (value["title"] != null)
                {
                    title = value["title"].ToString();
                }

                var status = string.Empty;

                if (value["status"] != null)
                {
                    status = value["status"].ToString();
                }

                var importance = string.Empty;

                if (value["importance"] != null)
                {
                    importance = value["importance"].ToString();
                }

                var content = string.Empty;

                // The body content is copied as is. Unlike the Teams preview, no HTML stripping or
                // decoding happens here.
                if (value["body"] != null && value["body"]["content"] != null)
                {
                    content = value["body"]["content"].ToString();
                }

                var createdDate = string.Empty;

                // Dates are copied as token text, with no time-zone conversion or reformatting.
                if (value["createdDateTime"] != null)
                {
                    createdDate = value["createdDateTime"].ToString();
                }

                var completedDate = string.Empty;

                // Completed and due dates are nested objects whose "dateTime" field is read. When
                // either level is missing, the cell stays empty.
                if (value["completedDateTime"] != null && value["completedDateTime"]["dateTime"] != null)
                {
                    completedDate = value["completedDateTime"]["dateTime"].ToString();
                }

                var dueDate = string.Empty;

                if (value["dueDateTime"] != null && value["dueDateTime"]["dateTime"] != null)
                {
                    dueDate = value["dueDateTime"]["dateTime"].ToString();
                }

                var categories = string.Empty;

                if (value["categories"] != null)
                {
                    // A JSON array's ToString yields its JSON text, so categories appear with
                    // brackets and quotes rather than as a joined list.
                    categories = value["categories"].ToString();
                }

                object hasAttachments = DBNull.Value;

                if (value["hasAttachments"] != null && value["hasAttachments"].Type != JTokenType.Null)
                {
                    // If the key is missing or null, the bool column keeps DBNull for this row.
                    hasAttachments = value["hasAttachments"].ToString();
                }

                row[0] = id;
                row[1] = title;
                row[2] = status;
                row[3] = importance;
                row[4] = content;
                row[5] = createdDate;
                row[6] = completedDate;
                row[7] = dueDate;
                row[8] = categories;
                row[9] = hasAttachments;

                dataTable.Rows.Add(row);
            }

            elementInfoPreviewData.DataTable = dataTable;
            LastPreviewData = elementInfoPreviewData;
            UpdatePreviewData();
        }

        public async Task GetToDoTaskList(CancellationToken cancellationToken)
        {
            try
            {
                var searchresults = await new MicrosoftGraphHelper().GetToDoTaskList(Connection, cancellationToken).ConfigureAwait(false);
                var store = new MicrosoftToDoTaskInfoCollection();

                // Each list needs id and displayName. A missing key makes ToString throw, which
                // the catch wraps into a MessageException.
                foreach (var value in searchresults["value"].Children())
                {
                    var metadata = new MicrosoftToDoTaskInfo();
                    metadata.Id = value["id"].ToString();
                    metadata.DisplayName = value["displayName"].ToString();
                    store.Add(metadata);
                }

                // The collection is swapped in only after all lists were read, so a failed call
                // keeps the old one.
                ElementInfo.MicrosoftToDoTaskInfoCollection = store;
            }
            catch (Exception e)
            {
                var message = new StringBuilder();
                message.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                message.AppendLine();
                message.AppendLine(e.Message);
            
                throw new MessageException(message.ToString());
            }
        }

        public virtual bool HideQueryLabel => true;
    }
}
