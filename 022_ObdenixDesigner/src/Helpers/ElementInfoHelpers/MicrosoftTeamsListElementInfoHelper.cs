/*
 * Builds a preview table of Microsoft Teams channel messages and fills the team and channel pick
 * lists, all through Microsoft Graph calls made via MicrosoftGraphHelper on the stored connection.
 * GetPreviewDataAsync fetches messages in the configured retrieval mode and turns each JSON item
 * into a row with local time text, author name and plain text. In All mode, each message's replies
 * follow it as child rows. The optional time window compares UTC times. GetTeamsMetadata fills the
 * team list, and GetTeamsChannels reads the chosen team ID to fill the channel list, so a team
 * must be selected first.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using Obdenix.Common.Exceptions;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
    class MicrosoftTeamsListElementInfoHelper : ElementInfoHelper<MicrosoftTeamsListElementInfo>
    {
        public MicrosoftGraphConnectionInfo Connection { get; set; }

        internal MicrosoftTeamsListElementInfoHelper(MicrosoftTeamsListElementInfo elementInfo,
            MicrosoftGraphConnectionInfo connection)
            : base(elementInfo)
        {
            // A null connection is rejected here, so every later Graph call can use Connection
            // without checking it.
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
        {
            var elementInfoPreviewData = new ElementInfoPreviewData
            {
                HideQueryLabel = HideQueryLabel
            };

            var dataTable = new DataTable();

            JObject searchresults = null;
            // The mode picks the Graph call. Only Replies needs a message ID, and that ID is first
            // run through ScriptHelper.EvalText, so it may hold script text.
            switch (ElementInfo.MessageRetrievalMode)
            {
                case TeamsMessageMode.ChannelMessages:
                    searchresults = await new MicrosoftGraphHelper()
                        .GetTeamsMessages(Connection, ElementInfo.SelectedTeamsID, ElementInfo.SelectedChannelID, cancellationToken)
                        .ConfigureAwait(false);
                    break;
                case TeamsMessageMode.Replies:
                    searchresults = await new MicrosoftGraphHelper()
                        .GetTeamsReplies(Connection, ElementInfo.SelectedTeamsID, ElementInfo.SelectedChannelID, ScriptHelper.EvalText(ElementInfo.MessageID), cancellationToken)
                        .ConfigureAwait(false);
                    break;
                case TeamsMessageMode.All:
                    searchresults = await new MicrosoftGraphHelper()
                        .GetAllTeamsMessages(Connection, ElementInfo.SelectedTeamsID, ElementInfo.SelectedChannelID, cancellationToken)
                        .ConfigureAwait(false);
                    break;
            }

            // Rows below fill these five columns by index 0 to 4, so adding or reordering columns
            // here shifts every value written later.
            dataTable.Columns.Add("Id");
            dataTable.Columns.Add("Date");
            dataTable.Columns.Add("User");
            dataTable.Columns.Add("Subject");
            dataTable.Columns.Add("Message");

            // Parent and Replies exist only in All mode, and the row code writes them by name only
            // in that mode.
            if (ElementInfo.MessageRetrievalMode == TeamsMessageMode.All)
            {
                dataTable.Columns.Add("Parent");
                dataTable.Columns.Add("Replies", typeof(double));
            }

            DateTime? Timeframe_From = null;
            DateTime? Timeframe_To = null;

            // Both bounds are converted to UTC once, before the loop. The filters below use them
            // only when both have a value, so a missing bound turns the filter off.
            if (ElementInfo.SelectTimeframe)
            {
                Timeframe_From = new MicrosoftGraphHelper().ConvertToUtc(ScriptHelper.EvalText(ElementInfo.From), ElementInfo.Timezone);
                Timeframe_To = new MicrosoftGraphHelper().ConvertToUtc(ScriptHelper.EvalText(ElementInfo.To), ElementInfo.Timezone);
            }

            foreach (var value in searchresults["value"].Children())
            {
                var strDateTime = String.Empty;
                var messageUtc = DateTime.MinValue;
                
                // Sub-second ticks are cut off for the window check. For example, a UTC time of
                // 12:00:05.678 becomes 12:00:05, so a message in that second still passes a To
                // bound of 12:00:05.
                if (value["createdDateTime"] != null && DateTime.TryParse(value["createdDateTime"].ToString(), out DateTime dtUtc))
                {
                    messageUtc = dtUtc.AddTicks(-(dtUtc.Ticks % TimeSpan.TicksPerSecond));
                    // If the time zone ID is not found or the conversion fails, the text falls
                    // back to the UTC time in the same format. The row is still shown, only
                    // without a local offset.
                    try
                    {
                        var tz = TimeZoneInfo.FindSystemTimeZoneById(ElementInfo.Timezone);
                        var dtLocal = TimeZoneInfo.ConvertTimeFromUtc(dtUtc, tz);
                        strDateTime = dtLocal.ToString("HH:mm:ss dd.MM.yyyy", CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        strDateTime = dtUtc.ToString("HH:mm:ss dd.MM.yyyy", CultureInfo.InvariantCulture);
                    }
                }
                
                // A message with no createdDateTime, or one that cannot be parsed, is skipped, and
                // so are all of its replies.
                if (String.IsNullOrEmpty(strDateTime))
                {
                    continue;
                }

                // The text formatted just above is parsed back as a format check. The comparison
                // runs at whole-second precision on the UTC time, the same zone as the bounds.
                if (!DateTime.TryParseExact(strDateTime, "HH:mm:ss dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value_DateTime))
                {
                    continue;
                }

                if (ElementInfo.SelectTimeframe)
                {
                    // Both bounds are inclusive. When a parent message falls outside the window,
                    // this continue also skips its replies loop, so its replies never appear, even
                    // ones inside the window.
                    if (Timeframe_From.HasValue && Timeframe_To.HasValue && (messageUtc < Timeframe_From.Value || messageUtc > Timeframe_To.Value))
                    {
                        continue;
                    }
                }

                var row = dataTable.NewRow();

                var id = string.Empty;

                if (value["id"] != null)
                {
                    id = value["id"].ToString();
                }

                var user = string.Empty;

                // The user's display name wins. The application's display name is used only when
                // there is no user or it is null. Otherwise the column stays empty.
                if (value["from"] != null && value["from"].Type != JTokenType.Null)
                {
                    var from = value["from"];
                    if (from["user"] != null && from["user"].Type != JTokenType.Null)
                    {
                        var user1 = from["user"];
                        if (user1["displayName"] != null && user1["displayName"].Type != JTokenType.Null)
                        {
                            user = user1["displayName"].ToString();
                        }
                    } else if (from["application"] != null && from["application"].Type != JTokenType.Null)
                    {
                        var application = from["application"];
                        if (application["displayName"] != null && application["displayName"].Type != JTokenType.Null)
                        {
                            user = application["displayName"].ToString();
                        }
                    }
                    
                }

                var subject = string.Empty;

                if (value["subject"] != null)
                {
                    subject = value["subject"].ToString();
                }

                var message = string.Empty;

                // The HTML body is reduced to its text, then entities are decoded and the result
                // trimmed. For example, "<p> a &amp; b </p>" becomes "a & b".
                if (value["body"] != null && value["body"]["content"] != null)
                {
                    var htmlMessage = value["body"]["content"].ToString();
                    var htmlDoc = new HtmlDocument();
                    htmlDoc.LoadHtml(htmlMessage);
                    message = WebUtility.HtmlDecode(htmlDoc.DocumentNode.InnerText).Trim();
                }

                row[0] = id;
                row[1] = strDateTime;
                row[2] = user;
                row[3] = subject;
                row[4] = message;

                if (ElementInfo.MessageRetrievalMode == TeamsMessageMode.All)
                {
                    // An empty Parent marks a top-level message. Reply rows hold their parent's id
                    // here instead.
                    row["Parent"] = "";

                    int replyCount = 0;

                    // The count comes from the Graph annotation and defaults to 0 when it is
                    // absent. It can differ from the number of reply rows, which the time window
                    // may trim.
                    if (value["replies@odata.count"] != null)
                    {
                        replyCount = (int)value["replies@odata.count"];
                    }

                    row["Replies"] = replyCount;
                }

                // The parent row is added before its replies, so each reply block directly follows
                // its message.
                dataTable.Rows.Add(row);

                if (ElementInfo.MessageRetrievalMode == TeamsMessageMode.All && value["replies"] != null && value["replies"].Type == JTokenType.Array)
                {
                    // Replies are sorted by ascending creation time. Ones with an unparsable time
                    // sort as DateTime.MinValue, so they come first, and then the empty-date check
                    // below drops them.
                    foreach (var reply in ((JArray)value["replies"]).OrderBy(r => DateTime.TryParse(r["createdDateTime"]?.ToString(), out var dt) ? dt : DateTime.MinValue))
                    {
                        var replyDateTime = String.Empty;
                        var replyUtc = DateTime.MinValue;

                        // Replies follow the same date, fallback and window rules as top-level
                        // messages.
                        if (reply["createdDateTime"] != null && DateTime.TryParse(reply["createdDateTime"].ToString(), out DateTime rdtUtc))
                        {
                            replyUtc = rdtUtc.AddTicks(-(rdtUtc.Ticks % TimeSpan.TicksPerSecond));
                            try
                            {
                                var tz = TimeZoneInfo.FindSystemTimeZoneById(ElementInfo.Timezone);
                                var rdtLocal = TimeZoneInfo.ConvertTimeFromUtc(rdtUtc, tz);
                                replyDateTime = rdtLocal.ToString("HH:mm:ss dd.MM.yyyy", CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                replyDateTime = rdtUtc.ToString("HH:mm:ss dd.MM.yyyy", CultureInfo.InvariantCulture);
                            }
                        }
                        
                        if (String.IsNullOrEmpty(replyDateTime))
                        {
                            continue;
                        }

                        if (!DateTime.TryParseExact(replyDateTime, "HH:mm:ss dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime replyValue_DateTime))
                        {
                            continue;
                        }

                        if (ElementInfo.SelectTimeframe)
                        {
                            if (Timeframe_From.HasValue && Timeframe_To.HasValue && (replyUtc < Timeframe_From.Value || replyUtc > Timeframe_To.Value))
                            {
                                continue;
                            }
                        }

                        var replyRow = dataTable.NewRow();

                        var replyId = string.Empty;

                        if (reply["id"] != null)
                        {
                            replyId = reply["id"].ToString();
                        }

                        var replyUser = string.Empty;

                        if (reply["from"] != null && reply["from"].Type != JTokenType.Null)
                        {
                            var from = reply["from"];
                            if (from["user"] != null && from["user"].Type != JTokenType.Null)
                            {
                                var user1 = from["user"];
                                if (user1["displayName"] != null && user1["displayName"].Type != JTokenType.Null)
                                {
                                    replyUser = user1["displayName"].ToString();
                                }
                            } else if (from["application"] != null && from["application"].Type != JTokenType.Null)
                            {
                                var application = from["application"];
                                if (application["displayName"] != null && application["displayName"].Type != JTokenType.Null)
                                {
                                    replyUser = application["displayName"].ToString();
                                }
                            }
                            
                        }

                        var replySubject = string.Empty;

                        if (reply["subject"] != null)
                        {
                            replySubject = reply["subject"].ToString();
                        }

                        var replyMessage = string.Empty;

                        if (reply["body"] != null && reply["body"]["content"] != null)
                        {
                            var htmlMessage = reply["body"]["content"].ToString();
                            var htmlDoc = new HtmlDocument();
                            htmlDoc.LoadHtml(htmlMessage);
                            replyMessage = WebUtility.HtmlDecode(htmlDoc.DocumentNode.InnerText).Trim();
                        }

                        replyRow[0] = replyId;
                        replyRow[1] = replyDateTime;
                        replyRow[2] = replyUser;
                        replyRow[3] = replySubject;
                        replyRow[4] = replyMessage;
                        // The reply links to its parent by id. Its Replies value is 0 because
                        // nested replies are not expanded.
                        replyRow["Parent"] = id;
                        replyRow["Replies"] = 0;

                        dataTable.Rows.Add(replyRow);
                    }
                }
            }

            // The table is stored in LastPreviewData before UpdatePreviewData runs, so the update
            // sees this result.
            elementInfoPreviewData.DataTable = dataTable;
            LastPreviewData = elementInfoPreviewData;
            UpdatePreviewData();
        }

        public async Task GetTeamsMetadata(CancellationToken cancellationToken)
        {
            try
            {
                var searchresults = await new MicrosoftGraphHelper().GetTeamsMetadata(Connection, cancellationToken).ConfigureAwait(false);
                var store = new MicrosoftTeamsMetadataInfoCollection();

                // Each team needs both id and displayName. If either is missing, ToString on null
                // throws, and the catch below reports it.
                foreach (var value in searchresults["value"].Children())
                {
                    var metadata = new MicrosoftTeamsMetadataInfo();
                    metadata.Id = value["id"].ToString();
                    metadata.DisplayName = value["displayName"].ToString();
                    store.Add(metadata);
                }

                // The collection is replaced only after every item was read, so a failure leaves
                // the previous list in place.
                ElementInfo.MicrosoftTeamsMetadataInfoCollection = store;
            }
            catch (Exception e)
            {
                // Any failure becomes a MessageException: a localized heading, a blank line, then
                // the original error text.
                var message = new StringBuilder();
                message.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                message.AppendLine();
                message.AppendLine(e.Message);
            
                throw new MessageException(message.ToString());
            }
        }

        public async Task GetTeamsChannels(CancellationToken cancellationToken)
        {
            try
            {
                // This uses ElementInfo.SelectedTeamsID, which must already hold a chosen team.
                var searchresults = await new MicrosoftGraphHelper().GetTeamsChannels(Connection, ElementInfo.SelectedTeamsID, cancellationToken).ConfigureAwait(false);
                var store = new MicrosoftTeamsChannelInfoCollection();

                foreach (var value in searchresults["value"].Children())
                {
                    var metadata = new MicrosoftTeamsChannelInfo();
                    metadata.Id = value["id"].ToString();
                    metadata.DisplayName = value["displayName"].ToString();
                    store.Add(metadata);
                }

                ElementInfo.MicrosoftTeamsChannelInfoCollection = store;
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

        /// <summary>
        /// Copied into each preview's HideQueryLabel. It is true here, and subclasses may override
        /// it.
        /// </summary>
        public virtual bool HideQueryLabel => true;
    }
}
