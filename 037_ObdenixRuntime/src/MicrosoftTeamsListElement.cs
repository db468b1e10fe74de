/*
 * Loads messages from a Microsoft Graph Teams channel into the list's Items, one row per message,
 * with an optional inclusive time window. LoadDataFromXml fills the settings, and each reload
 * evaluates the From and To scripts, then fetches one of three Graph result sets chosen by
 * MessageRetrievalMode. It then walks data["value"], formatting each creation time in Timezone and
 * stripping HTML from each body. In All mode each kept message is followed by its replies sorted
 * by time; these rows carry the parent's id in an extra Parent column and 0 in a Replies column.
 * Validate demands a Graph connection with a token.
 */
#nullable enable

using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Obdenix.Runtime.ConnectionManager;
using HtmlAgilityPack;
using System.Net;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents the <see cref="ListElement"/> for retrieving data of Microsoft teams messages.
    /// </summary>
    public class MicrosoftTeamsListElement : ReloadableListElement
    {
        #region (=== Properties ===)

        /// <inheritdoc cref="DataElement.Connection"/>
        public new MicrosoftGraphConnection? Connection
        {
            // The as-cast yields null when the configured connection is of any other type, which
            // Validate then reports as a missing credential.
            get { return base.Connection as MicrosoftGraphConnection; }
        }

        /// <summary>
        /// Gets or sets the ID of the selected team.
        /// </summary>
        public string? SelectedTeamsID { get; set; }

        /// <summary>
        /// Gets or sets the ID of the selected channel.
        /// </summary>
        public string? SelectedChannelID { get; set; }


        /// <summary>
        /// Gets or sets the date and time from beginning (inclusive) which messages should be retrieved.
        /// </summary>
        public string? From { get; set; }

        /// <summary>
        /// Gets or sets the date and time on end (inclusive) which messages should be retrieved.
        /// </summary>
        public string? To { get; set; }

        /// <summary>
        /// Gets or sets the time zone ID for the dates.
        /// </summary>
        public string Timezone { get; set; } = "UTC";

        /// <summary>
        /// Gets or sets a value indicating whether to use timeframe to retrieve the messages or not.
        /// </summary>
        public bool SelectTimeframe { get; set; }

        /// <summary>
        /// Gets or sets the ID of the message whose replies should be retrieved.
        /// </summary>
        public string? MessageID { get; set; }

        /// <summary>
        /// Gets or sets whether to retrieve the ChannelMessage/Replies/All.
        /// </summary>
        public TeamsMessageMode MessageRetrievalMode { get; set; }

        #endregion

        /// <summary>
        /// Prepared once, on the first reload, and reused by every later reload of this instance;
        /// only the evaluation below runs each time.
        /// </summary>
        private PreparedText _fromPreparedText;
        private PreparedText _toPreparedText;

        #region (=== Overrides ===)

        /// <inheritdoc cref="DataElement.ReloadOverrideAsync(Guid?)"/>
        protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
        {
            // The null checks make preparation lazy, so From and To are read at the first reload,
            // not when they are set from XML.
            if (_fromPreparedText == null)
            {
                _fromPreparedText = await ScriptHelper.PrepareEvalTextAsync(From, true);
            }

            if (_toPreparedText == null)
            {
                _toPreparedText = await ScriptHelper.PrepareEvalTextAsync(To, true);
            }

            // Both bounds are evaluated on every reload, even when SelectTimeframe is false and
            // the results are never used.
            var from = await ScriptHelper.EvalPreparedTextAsync(_fromPreparedText);
            var to = await ScriptHelper.EvalPreparedTextAsync(_toPreparedText);

            var parsedFrom = DateTime.MinValue;
            var parsedTo = DateTime.MinValue;

            // When SelectTimeframe is true, both bounds must parse; if either fails, nothing is
            // fetched and the existing Items are kept.
            if (SelectTimeframe && (!DateTime.TryParseExact(from, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsedFrom) ||
                !DateTime.TryParseExact(to, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsedTo)))
            {
                // Returning false here happens before any Graph request, so a bad bound such as
                // "08:00" without a date leaves the previous rows in place.
                return false;
            }

            JObject data = null;
            // The mode picks the Graph request: ChannelMessages and All read the channel, while
            // Replies reads the thread of one message.
            switch (MessageRetrievalMode)
            {
                case TeamsMessageMode.ChannelMessages:
                    data = await new MicrosoftGraphHelper().GetTeamsMessages(this.Connection, SelectedTeamsID, SelectedChannelID).ConfigureAwait(false);
                    break;

                case TeamsMessageMode.Replies:
                    // Unlike From and To, MessageID is not prepared and cached; it is evaluated
                    // with the element's ConnectionId on every reload in Replies mode.
                    data = await new MicrosoftGraphHelper().GetTeamsReplies(this.Connection, SelectedTeamsID, SelectedChannelID, await ScriptHelper.EvalTextAsync(ConnectionId, MessageID, false).ConfigureAwait(false)).ConfigureAwait(false);
                    break;

                case TeamsMessageMode.All:
                    data = await new MicrosoftGraphHelper().GetAllTeamsMessages(this.Connection, SelectedTeamsID, SelectedChannelID).ConfigureAwait(false);
                    break;

                default:
                    break;
            }
            

            // A fresh collection is built and only assigned to Items at the end, so rows from
            // earlier reloads never mix with new ones.
            var collection = new ObjectElementCollection();

            // Convert the time range selections to the UTC time zone since the retrieved messages are in UTC
            DateTime? utcFrom = null;
            DateTime? utcTo = null;
            // When SelectTimeframe is false both bounds stay null and the filter below
            // short-circuits on !SelectTimeframe, so they are never read. When it is true and
            // either bound has no value, the HasValue checks exclude every message.
            if (SelectTimeframe)
            {
                utcFrom = new MicrosoftGraphHelper().ConvertToUtc(from, Timezone);
                utcTo = new MicrosoftGraphHelper().ConvertToUtc(to, Timezone);
            }

            // Rows are appended in the order Graph returns the top-level messages; only replies
            // are re-sorted.
            foreach (var message in data["value"].Children())
            {
                var createdDateTime = string.Empty;
                // MinValue is only a placeholder: a message without a parseable createdDateTime
                // also leaves createdDateTime empty and is dropped below, so this value never
                // reaches the filter.
                var messageUtc = DateTime.MinValue;
                if (message["createdDateTime"] != null)
                {
                    if (DateTime.TryParse(message["createdDateTime"].ToString(), out var outDateTime))
                    {
                        // Cuts the sub-second part so the comparison matches the one-second
                        // precision of the bounds. For example, 12:30:45.789 becomes 12:30:45 and
                        // still passes an inclusive upper bound of 12:30:45, which the raw value
                        // would fail.
                        messageUtc = outDateTime.AddTicks(-(outDateTime.Ticks % TimeSpan.TicksPerSecond));
                        // Get the time data of the message
                        try
                        {
                            // The zone is looked up for each message. Any exception from the
                            // lookup or the conversion, such as an unknown or empty Timezone, is
                            // caught and the parsed value is formatted without conversion.
                            var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(Timezone);
                            var convertedTime = TimeZoneInfo.ConvertTimeFromUtc(outDateTime, timeZoneInfo);

                            // The time is formatted in the target zone for display; the filter
                            // compares the UTC time with the UTC bounds.
                            createdDateTime = convertedTime.ToString("HH:mm:ss dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            createdDateTime = outDateTime.ToString("HH:mm:ss dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                }

                // A message with a missing or unparseable createdDateTime leaves this string empty
                // and is dropped entirely, replies included, even when SelectTimeframe is false.
                if (!string.IsNullOrEmpty(createdDateTime))
                {
                    if (DateTime.TryParseExact(createdDateTime, "HH:mm:ss dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsedCreatedDateTime))
                    {
                        // Both ends are inclusive and compared on the truncated time. With bounds
                        // 08:00:00 to 09:00:00, messages at 08:00:00.2 and 09:00:00.9 are kept and
                        // one at 09:00:01 is not.
                        if (!SelectTimeframe || (utcFrom.HasValue && utcTo.HasValue && messageUtc >= utcFrom.Value && messageUtc <= utcTo.Value))
                        {
                            var item = new ObjectElement();

                            // Get the ID
                            var id = string.Empty;
                            if (message["id"] != null)
                            {
                                id = message["id"].ToString();
                            }

                            // Get the user
                            var teamsUser = string.Empty;
                            // JSON null must be checked through Type, because "from" can be
                            // present as a null value and indexing into a null JValue would throw.
                            if (message["from"] != null && message["from"].Type != JTokenType.Null)
                            {
                                var fromData = message["from"];
                                // The user is preferred. The application name is only consulted
                                // when "user" is absent or null, so a user without a displayName
                                // leaves the name empty.
                                if (fromData["user"] != null && fromData["user"].Type != JTokenType.Null)
                                {
                                    var fromUser = fromData["user"];
                                    if (fromUser["displayName"] != null && fromUser["displayName"].Type != JTokenType.Null)
                                    {
                                        teamsUser = fromUser["displayName"].ToString();
                                    }
                                }
                                // Service messages are mostly in application:
                                else if (fromData["application"] != null && fromData["application"].Type != JTokenType.Null)
                                {
                                    var fromApplication = fromData["application"];
                                    if (fromApplication["displayName"] != null && fromApplication["displayName"].Type != JTokenType.Null)
                                    {
                                        teamsUser = fromApplication["displayName"].ToString();
                                    }
                                }
                            }

                            // Get the subject
                            var subject = string.Empty;
                            // A JSON null subject converts to an empty string through ToString,
                            // the same as a missing one.
                            if (message["subject"] != null)
                            {
                                subject = message["subject"].ToString();
                            }

                            // Get the message
                            var messageBody = string.Empty;
                            if (message["body"] != null && message["body"]["content"] != null)
                            {
                                // Teams bodies are always reduced to text: tags are dropped by
                                // taking InnerText, and entities are decoded only afterwards, then
                                // surrounding whitespace is trimmed.
                                var htmlBody = message["body"]["content"].ToString();
                                var doc = new HtmlDocument();
                                doc.LoadHtml(htmlBody);

                                messageBody = WebUtility.HtmlDecode(doc.DocumentNode.InnerText).Trim();
                            }

                            item.Add(Columns["Id"].CreateProperty(id));
                            item.Add(Columns["Date"].CreateProperty(createdDateTime));
                            item.Add(Columns["User"].CreateProperty(teamsUser));
                            item.Add(Columns["Subject"].CreateProperty(subject));
                            item.Add(Columns["Message"].CreateProperty(messageBody));
                            // Parent and Replies are added only in All mode, so items from the
                            // other two modes have five properties and All-mode items have seven.
                            if (this.MessageRetrievalMode == TeamsMessageMode.All)
                            {
                                // An empty Parent marks a top-level message; reply rows put the
                                // parent's id here instead.
                                item.Add(Columns["Parent"].CreateProperty(string.Empty));

                                var repliesCount = 0;
                                // The count is read from the Graph annotation, not from the
                                // replies array. It counts every reply, while reply rows below are
                                // filtered by the timeframe, so the two can differ.
                                if (message["replies@odata.count"] != null)
                                {
                                    // Get the count in the "replies@odata.count" property
                                    repliesCount = (int)(message["replies@odata.count"] ?? 0);
                                }
                                item.Add(Columns["Replies"].CreateProperty(repliesCount));
                            }

                            // The parent is added before its replies, so each thread appears as a
                            // contiguous block with the parent first.
                            collection.Add(item);

                            // Handle replies if it is in "All" mode
                            if (this.MessageRetrievalMode == TeamsMessageMode.All &&
                                message["replies"] != null && message["replies"].Type == JTokenType.Array)
                            {
                                // Replies are only reached when their parent passed the timeframe
                                // filter, so a reply inside the window under a parent outside it
                                // is not listed.
                                var repliesArray = (JArray)message["replies"];

                                // OrderBy is stable, so replies with equal timestamps keep their
                                // array order. Replies whose date fails to parse sort first as
                                // MinValue and are then dropped by the empty-date check below.
                                var sortedReplies = repliesArray.OrderBy(r =>
                                {
                                    if (DateTime.TryParse(r["createdDateTime"]?.ToString(), out var dateTime))
                                    {
                                        return dateTime;
                                    }
                                    return DateTime.MinValue;
                                });

                                foreach (var reply in sortedReplies)
                                {
                                    var replyDateTime = string.Empty;
                                    var replyUtc = DateTime.MinValue;
                                    if (reply["createdDateTime"] != null)
                                    {
                                        if (DateTime.TryParse(reply["createdDateTime"].ToString(), out var outReplyDateTime))
                                        {
                                            // Same whole-second truncation as for parents, so a
                                            // reply is tested against the bounds exactly as a
                                            // message would be.
                                            replyUtc = outReplyDateTime.AddTicks(-(outReplyDateTime.Ticks % TimeSpan.TicksPerSecond));
                                            // Get the time data of the reply
                                            try
                                            {
                                                var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(Timezone);
                                                var convertedTime = TimeZoneInfo.ConvertTimeFromUtc(outReplyDateTime, timeZoneInfo);

                                                replyDateTime = convertedTime.ToString("HH:mm:ss dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                                            }
                                            catch
                                            {
                                                replyDateTime = outReplyDateTime.ToString("HH:mm:ss dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                                            }
                                        }
                                    }

                                    // As for parents, a reply without a usable creation time is
                                    // skipped rather than listed with an empty date.
                                    if (!string.IsNullOrEmpty(replyDateTime) &&
                                        DateTime.TryParseExact(replyDateTime, "HH:mm:ss dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsedReplyDateTime))
                                    {
                                        // Check the timeframe for the reply message
                                        if (!SelectTimeframe || (utcFrom.HasValue && utcTo.HasValue && replyUtc >= utcFrom.Value && replyUtc <= utcTo.Value))
                                        {
                                            var replyItem = new ObjectElement();

                                            // Get ID
                                            var replyId = string.Empty;
                                            if (reply["id"] != null)
                                            {
                                                replyId = reply["id"].ToString();
                                            }

                                            // Get the user
                                            var replyTeamsUser = string.Empty;
                                            if (reply["from"] != null && reply["from"].Type != JTokenType.Null)
                                            {
                                                var fromData = reply["from"];
                                                if (fromData["user"] != null && fromData["user"].Type != JTokenType.Null)
                                                {
                                                    var fromUser = fromData["user"];
                                                    if (fromUser["displayName"] != null && fromUser["displayName"].Type != JTokenType.Null)
                                                    {
                                                        replyTeamsUser = fromUser["displayName"].ToString();
                                                    }
                                                }
                                                // Service messages are mostly in application:
                                                else if (fromData["application"] != null && fromData["application"].Type != JTokenType.Null)
                                                {
                                                    var fromApplication = fromData["application"];
                                                    if (fromApplication["displayName"] != null && fromApplication["displayName"].Type != JTokenType.Null)
                                                    {
                                                        replyTeamsUser = fromApplication["displayName"].ToString();
                                                    }
                                                }
                                            }

                                            // Get the subject
                                            var replySubject = string.Empty;
                                            if (reply["subject"] != null)
                                            {
                                                replySubject = reply["subject"].ToString();
                                            }

                                            // Get the message
                                            var replyMessageBody = string.Empty;
                                            if (reply["body"] != null && reply["body"]["content"] != null)
                                            {
                                                var htmlBody = reply["body"]["content"].ToString();
                                                var doc = new HtmlDocument();
                                                doc.LoadHtml(htmlBody);

                                                replyMessageBody = WebUtility.HtmlDecode(doc.DocumentNode.InnerText).Trim();
                                            }
                                            replyItem.Add(Columns["Id"].CreateProperty(replyId));
                                            replyItem.Add(Columns["Date"].CreateProperty(replyDateTime));
                                            replyItem.Add(Columns["User"].CreateProperty(replyTeamsUser));
                                            replyItem.Add(Columns["Subject"].CreateProperty(replySubject));
                                            replyItem.Add(Columns["Message"].CreateProperty(replyMessageBody));
                                            // Links the reply to its thread by the parent's id,
                                            // which is empty if the parent had no "id".
                                            replyItem.Add(Columns["Parent"].CreateProperty(id));
                                            // Replies are not expanded further, so every reply row
                                            // reports zero replies of its own.
                                            replyItem.Add(Columns["Replies"].CreateProperty(0));

                                            collection.Add(replyItem);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Items is replaced only after the whole response has been walked; an exception
            // partway through leaves the previous rows untouched.
            this.Items = collection;

            return true;
        }

        /// <inheritdoc cref="DataElement.LoadDataFromXml(XElement)" />
        public override void LoadDataFromXml(XElement element)
        {
            // The base class reads its shared settings first. The loop then picks out this
            // element's own children by exact, case-sensitive local name, ignores unknown ones,
            // and lets a later duplicate overwrite an earlier one.
            base.LoadDataFromXml(element);

            foreach (var subElement in element.Elements())
            {
                if (subElement.Name.LocalName.Equals(nameof(SelectedTeamsID), StringComparison.Ordinal))
                {
                    SelectedTeamsID = subElement?.Value;
                }
                else if (subElement.Name.LocalName.Equals(nameof(SelectedChannelID), StringComparison.Ordinal))
                {
                    SelectedChannelID = subElement?.Value;
                }
                else if (subElement.Name.LocalName.Equals(nameof(From), StringComparison.Ordinal))
                {
                    From = subElement?.Value;
                }
                else if (subElement.Name.LocalName.Equals(nameof(To), StringComparison.Ordinal))
                {
                    To = subElement?.Value;
                }
                else if (subElement.Name.LocalName.Equals(nameof(SelectTimeframe), StringComparison.Ordinal))
                {
                    // Only the exact text "True" enables the timeframe; "true" or "1" reads as
                    // false.
                    SelectTimeframe = subElement?.Value == "True" ? true : false;
                }
                else if (subElement.Name.LocalName.Equals(nameof(Timezone), StringComparison.Ordinal))
                {
                    // An empty element sets an empty string, which the per-message zone lookup
                    // cannot resolve, so display times fall back to unconverted values.
                    Timezone = subElement?.Value;
                }
                else if (subElement.Name.LocalName.Equals(nameof(MessageID), StringComparison.Ordinal))
                {
                    MessageID = subElement?.Value;
                }
                else if (subElement.Name.LocalName.Equals(nameof(MessageRetrievalMode), StringComparison.Ordinal))
                {
                    // This overload is case-sensitive: "Replies" parses but "replies" does not.
                    // Numeric text is accepted as well.
                    if (Enum.TryParse(subElement?.Value, out TeamsMessageMode retrieveMode))
                    {
                        MessageRetrievalMode = retrieveMode;
                    }
                    else
                    {
                        // Any text that does not parse resets the mode to ChannelMessages instead
                        // of keeping the previous value.
                        MessageRetrievalMode = TeamsMessageMode.ChannelMessages;
                    }
                }
            }
        }

        #endregion

        #region (=== Static Methods ===)

        /// <summary>
        /// Creates a new instance of the <see cref="MicrosoftTeamsListElement"/> class from the specified XML element.
        /// </summary>
        /// <param name="element">The XML element.</param>
        /// <returns>The element.</returns>
        public static MicrosoftTeamsListElement FromXml(XElement element)
        {
            return FromXml(new MicrosoftTeamsListElement(), element, "MicrosoftTeamsList");
        }
        #endregion

        /// <summary>
        /// Runs before data is fetched. A connection that is missing, not a Graph connection, or
        /// without an AuthToken all fail the same way.
        /// </summary>
        protected override void Validate()
        {
            if (this.Connection?.AuthToken == null)
            {
                throw new InvalidOperationException("The credential set is not valid or can not be found.");
            }
        }
    }
}
