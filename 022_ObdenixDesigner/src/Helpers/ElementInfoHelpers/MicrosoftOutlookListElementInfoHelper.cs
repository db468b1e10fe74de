/*
 * Loads Outlook mail for the element's selected folder and timeframe through MicrosoftGraphHelper
 * and turns it into a six-column preview table with one row per message. GetPreviewDataAsync
 * evaluates the From and To expressions with ScriptHelper.EvalText and fetches the messages. It
 * maps each JSON item to a row, using empty or false defaults for absent fields, then stores the
 * table in LastPreviewData and calls UpdatePreviewData(true). GetOutlookFolders fills the
 * element's folder collection, from which SelectedFolderID is chosen.
 */
using System;
using System.Data;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
    internal class MicrosoftOutlookListElementInfoHelper : ElementInfoHelper<MicrosoftOutlookListElementInfo>
    {
        public MicrosoftGraphConnectionInfo Connection { get; set; }

        internal MicrosoftOutlookListElementInfoHelper(MicrosoftOutlookListElementInfo elementInfo, MicrosoftGraphConnectionInfo connection) : base(elementInfo)
        {
            // A null connection is rejected at construction, so both fetch methods pass Connection
            // on without checking it, unless the public setter later replaces it.
            this.Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
        {
            var previewData = new ElementInfoPreviewData();
            
            previewData.HideQueryLabel = HideQueryLabel;

            var dataTable = new DataTable();

            var data = await new MicrosoftGraphHelper().GetOutlookEmails(Connection, ElementInfo.SelectedFolderID, ElementInfo.SelectTimeframe, ScriptHelper.EvalText(ElementInfo.From, null, true, false, false), ScriptHelper.EvalText(ElementInfo.To, null, true, false, false), ElementInfo.Timezone, cancellationToken).ConfigureAwait(false);

            // Rows are filled by index below, so this column order must stay in step with row[0]
            // to row[5]; only IsRead is typed, and the rest hold strings.
            dataTable.Columns.Add("Id");
            dataTable.Columns.Add("ReceivedTime");
            dataTable.Columns.Add("From");
            dataTable.Columns.Add("Subject");
            dataTable.Columns.Add("Content");
            dataTable.Columns.Add("IsRead", typeof(bool));

            // Each element of the response's value array becomes one row; a field missing from an
            // item leaves its empty-string or false default.
            foreach (var item in data["value"].Children())
            {
                var row = dataTable.NewRow();

                var id = string.Empty;
                if (item["id"] != null)
                {
                    id = item["id"].ToString();
                }

                var receiveDateTime = string.Empty;

                // An absent or unparseable receivedDateTime leaves the cell empty; if the time
                // zone lookup or conversion throws, the parsed time is written unconverted in the
                // same layout, time first and then day.month.year.
                if (item["receivedDateTime"] != null && DateTime.TryParse(item["receivedDateTime"].ToString(), out DateTime time))
                {
                    try
                    {
                        var tz = TimeZoneInfo.FindSystemTimeZoneById(ElementInfo.Timezone);
                        receiveDateTime = TimeZoneInfo.ConvertTimeFromUtc(time, tz).ToString("HH:mm:ss dd.MM.yyyy", CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        receiveDateTime = time.ToString("HH:mm:ss dd.MM.yyyy", CultureInfo.InvariantCulture);
                    }
                }

                var from = string.Empty;
                // Each level of from.emailAddress.address is checked, so a message without a
                // sender yields an empty string instead of throwing.
                if (item["from"] != null && item["from"]["emailAddress"] != null && item["from"]["emailAddress"]["address"] != null)
                {
                    from = item["from"]["emailAddress"]["address"].ToString();
                }

                var subject = string.Empty;
                if (item["subject"] != null)
                {
                    subject = item["subject"].ToString();
                }

                var content = string.Empty;
                if (item["body"] != null && item["body"]["content"] != null)
                {
                    // BodyAsHtml keeps the body markup as delivered; otherwise the HTML is parsed
                    // and reduced to its trimmed text.
                    if (ElementInfo.BodyAsHtml)
                    {
                        content = item["body"]["content"].ToString();
                    }
                    else
                    {
                        var html = item["body"]["content"].ToString();
                        var htmlDoc = new HtmlDocument();

                        htmlDoc.LoadHtml(html);
                        // InnerText keeps entities such as "&amp;" encoded, so it is decoded after
                        // tag stripping; decoding first would let "&lt;b&gt;" be parsed as a tag.
                        content = WebUtility.HtmlDecode(htmlDoc.DocumentNode.InnerText).Trim();
                    }
                }

                var isRead = false;
                if (item["isRead"] != null)
                {
                    isRead = item["isRead"].ToObject<bool>();
                }

                row[0] = id;
                row[1] = receiveDateTime;
                row[2] = from;
                row[3] = subject;
                row[4] = content;
                row[5] = isRead;

                dataTable.Rows.Add(row);
            }


            previewData.DataTable = dataTable;
            // The whole table is replaced on each call and kept in LastPreviewData before
            // UpdatePreviewData runs.
            this.LastPreviewData = previewData;

            this.UpdatePreviewData(true);
        }

        public async Task GetOutlookFolders(CancellationToken cancellationToken)
        {
            try
            {
                var data = await new MicrosoftGraphHelper().GetOutlookFolders(Connection, cancellationToken).ConfigureAwait(false);


                var microsoftOutlookFolderInfoCollection = new MicrosoftOutlookFolderInfoCollection();

                foreach (var item in data["value"].Children())
                {
                    var microsoftOutlookFolderInfo = new MicrosoftOutlookFolderInfo();
                    microsoftOutlookFolderInfo.Id = item["id"].ToString();
                    microsoftOutlookFolderInfo.DisplayName = item["displayName"].ToString();

                    microsoftOutlookFolderInfoCollection.Add(microsoftOutlookFolderInfo);
                }

                // The collection is assigned only after every folder has been read, so any failure
                // leaves the previous collection in place.
                ElementInfo.MicrosoftOutlookFolderInfoCollection = microsoftOutlookFolderInfoCollection;
            }
            catch (Exception ex)
            {
                var sb = new StringBuilder();

                sb.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                sb.AppendLine();
                sb.AppendLine(ex.Message);

                // Every failure, including a folder without id or displayName, surfaces as a
                // MessageException whose text is the localized heading, a blank line and the
                // original message text.
                throw new MessageException(sb.ToString());
            }
        }

        /// <summary>
        /// Virtual so a derived helper can show the query label; this class always hides it.
        /// </summary>
        public virtual bool HideQueryLabel { get { return true; } }
    }
}
