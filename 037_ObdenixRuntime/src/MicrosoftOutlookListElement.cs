#nullable enable

using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Obdenix.Runtime.ConnectionManager;
using HtmlAgilityPack;
using System.Net;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents the <see cref="ListElement"/> for retrieving data of Microsoft outlook messages.
    /// </summary>
    public class MicrosoftOutlookListElement : ReloadableListElement
    {
        #region (=== Properties ===)

        /// <inheritdoc cref="DataElement.Connection"/>
        public new MicrosoftGraphConnection? Connection
        {
            get { return base.Connection as MicrosoftGraphConnection; }
        }

        /// <summary>
        /// Gets or sets the ID of the selected folder.
        /// </summary>
        public string? SelectedFolderID { get; set; }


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
        /// Gets or sets a value indicating whether to display the body of the messages as Html (true) or as plain text (false).
        /// </summary>
        public bool BodyAsHtml { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use timeframe to retrieve the messages or not.
        /// </summary>
        public bool SelectTimeframe { get; set; }

        #endregion

        /// <summary>
        /// Prepared once on first reload and reused afterwards, so a later change to From or To has
        /// no effect on an instance that has already reloaded.
        /// </summary>
        private PreparedText _fromPreparedText;
        private PreparedText _toPreparedText;

        #region (=== Overrides ===)

        /// <inheritdoc cref="DataElement.ReloadOverrideAsync(Guid?)"/>
        protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
        {
            if (_fromPreparedText == null)
            {
                _fromPreparedText = await ScriptHelper.PrepareEvalTextAsync(From, true);
            }

            if (_toPreparedText == null)
            {
                _toPreparedText = await ScriptHelper.PrepareEvalTextAsync(To, true);
            }

            var from = await ScriptHelper.EvalPreparedTextAsync(_fromPreparedText);
            var to = await ScriptHelper.EvalPreparedTextAsync(_toPreparedText);

            var parsedFrom = DateTime.MinValue;
            var parsedTo = DateTime.MinValue;

            // When SelectTimeframe is true, both bounds must parse as "yyyy-MM-dd HH:mm:ss" in the
            // invariant culture; if either fails, nothing is fetched and the existing Items
            // are kept.
            if (SelectTimeframe && (!DateTime.TryParseExact(from, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsedFrom) ||
                !DateTime.TryParseExact(to, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsedTo)))
            {
                return false;
            }

            // The raw evaluated strings are passed on, not the parsed values, so the helper
            // receives exactly the text that passed the format check.
            var data = await new MicrosoftGraphHelper().GetOutlookEmails(this.Connection, SelectedFolderID, SelectTimeframe, from, to, Timezone);

            var collection = new ObjectElementCollection();

            // A response without a "value" array throws here; only a present array with zero
            // entries yields an empty collection.
            foreach (var message in data["value"].Children())
            {
                var item = new ObjectElement();

                var id = string.Empty;
                if (message["id"] != null)
                {
                    id = message["id"].ToString();
                }

                var receivedTime = string.Empty;
                if (message["receivedDateTime"] != null)
                {
                    // The received time is treated as UTC when converted. For example,
                    // 2024-03-01T08:00:00Z with Timezone "W. Europe Standard Time" becomes
                    // "09:00:00 01.03.2024".
                    if (DateTime.TryParse(message["receivedDateTime"].ToString(), out var outDateTime))
                    {
                        try
                        {
                            var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(Timezone);

                            receivedTime = TimeZoneInfo.ConvertTimeFromUtc(outDateTime, timeZoneInfo).ToString("HH:mm:ss dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            // An unknown or invalid Timezone ID lands here, and the time is shown
                            // unconverted in the same "HH:mm:ss dd.MM.yyyy" layout.
                            receivedTime = outDateTime.ToString("HH:mm:ss dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                }

                var fromEmail = string.Empty;
                if (message["from"] != null && message["from"]["emailAddress"] != null && message["from"]["emailAddress"]["address"] != null)
                {
                    fromEmail = message["from"]["emailAddress"]["address"].ToString();
                }

                var subject = string.Empty;
                if (message["subject"] != null)
                {
                    subject = message["subject"].ToString();
                }

                var messageBody = string.Empty;
                if (message["body"] != null && message["body"]["content"] != null)
                {
                    if (BodyAsHtml)
                    {
                        messageBody = message["body"]["content"].ToString();
                    }
                    else
                    {
                        // In plain-text mode tags are stripped by taking InnerText and entities
                        // are decoded afterwards, so "&amp;lt;" stays as the literal text "&lt;"
                        // rather than becoming a tag.
                        var htmlBody = message["body"]["content"].ToString();
                        var doc = new HtmlDocument();
                        doc.LoadHtml(htmlBody);

                        messageBody = WebUtility.HtmlDecode(doc.DocumentNode.InnerText).Trim();
                    }
                }

                var isRead = false;
                if (message["isRead"] != null)
                {
                    isRead = message["isRead"].ToObject<bool>();
                }

                // These column names must exist in Columns, or the indexer fails for every row.
                item.Add(Columns["Id"].CreateProperty(id));
                item.Add(Columns["ReceivedTime"].CreateProperty(receivedTime));
                item.Add(Columns["From"].CreateProperty(fromEmail));
                item.Add(Columns["Subject"].CreateProperty(subject));
                item.Add(Columns["Content"].CreateProperty(messageBody));
                item.Add(Columns["IsRead"].CreateProperty(isRead));

                collection.Add(item);
            }

            this.Items = collection;

            return true;
        }

        /// <inheritdoc cref="DataElement.LoadDataFromXml(XElement)" />
        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            foreach (var subElement in element.Elements())
            {
                if (subElement.Name.LocalName.Equals(nameof(SelectedFolderID), StringComparison.Ordinal))
                {
                    SelectedFolderID = subElement?.Value;
                }
                else if (subElement.Name.LocalName.Equals(nameof(From), StringComparison.Ordinal))
                {
                    From = subElement?.Value;
                }
                else if (subElement.Name.LocalName.Equals(nameof(To), StringComparison.Ordinal))
                {
                    To = subElement?.Value;
                }
                else if (subElement.Name.LocalName.Equals(nameof(BodyAsHtml), StringComparison.Ordinal))
                {
                    // Only the exact text "True" enables the flag; "true" or "1" read as false.
                    BodyAsHtml = subElement?.Value == "True" ? true : false;
                }
                else if (subElement.Name.LocalName.Equals(nameof(SelectTimeframe), StringComparison.Ordinal))
                {
                    SelectTimeframe = subElement?.Value == "True" ? true : false;
                }
                else if (subElement.Name.LocalName.Equals(nameof(Timezone), StringComparison.Ordinal))
                {
                    // A missing value sets Timezone to null, which later makes every time
                    // conversion fall back to the unconverted time.
                    Timezone = subElement?.Value;
                }
            }
        }

        #endregion

        #region (=== Static Methods ===)

        /// <summary>
        /// Creates a new instance of the <see cref="MicrosoftOutlookListElement"/> class from the specified XML element.
        /// </summary>
        /// <param name="element">The XML element.</param>
        /// <returns>The element.</returns>
        public static MicrosoftOutlookListElement FromXml(XElement element)
        {
            return FromXml(new MicrosoftOutlookListElement(), element, "MicrosoftOutlookList");
        }
        #endregion

        /// <summary>
        /// Reload cannot proceed without a Graph connection that has a token; a connection of
        /// another type also counts as missing.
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
