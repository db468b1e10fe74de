/*
 * Fetches Outlook calendar events through Microsoft Graph, from the default calendar or from a
 * chosen group calendar, and fills a preview table with subject, start, end, body and location.
 * Rows are capped by MaxItems and the preview row count. When a timeframe is selected and both
 * bounds parse, events starting outside it are dropped locally as well. Two further methods load
 * the calendar groups and then the calendars of the selected group into ElementInfo, for choosing
 * a specific calendar. Failures reach callers as MessageException, except that cancellation of the
 * preview passes through unchanged.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using HtmlAgilityPack;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using MailBee;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers;

internal class MicrosoftCalendarListElementInfoHelper : ElementInfoHelper<MicrosoftCalendarList2ElementInfo>
{
    public MicrosoftGraphConnectionInfo Connection { get; set; }

    internal MicrosoftCalendarListElementInfoHelper(MicrosoftCalendarList2ElementInfo elementInfo, MicrosoftGraphConnectionInfo connection)
        : base(elementInfo)
    {
        // A null connection is rejected at construction because every Graph call below uses it.
        Connection = connection ?? throw new ArgumentNullException(nameof(connection));
    }

    public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
    {
        try
        {
            var previewData = new ElementInfoPreviewData();
            previewData.HideQueryLabel = HideQueryLabel;

            var queryResult = new DataTable();
            var result = new JObject();
            var from = ScriptHelper.EvalText(ElementInfo.From);
            var to = ScriptHelper.EvalText(ElementInfo.To);
            // The preview count is forced to at least 1 so that maxRows is never zero or negative.
            var previewRowCount = Math.Max(1, SettingsHelper.ReadPreviewDataCount());
            var clampedMaxItems = StringExtensions.ToInt32(ElementInfo.MaxItems);
            // A positive MaxItems is capped by the preview count: with a preview count of 50, "10"
            // gives 10 and "100" gives 50; zero or a negative value gives 50.
            var maxRows = clampedMaxItems > 0 ? Math.Min(clampedMaxItems, previewRowCount) : previewRowCount;
            if (!ElementInfo.SpecificCalendar)
            {
                result = await new MicrosoftGraphHelper().GetDefaultCalendarEvents(Connection, ElementInfo.SelectTimeframe, from, to, ElementInfo.Timezone, maxRows, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                result = await new MicrosoftGraphHelper().GetSpecificCalendarEvents(Connection, ElementInfo.SelectedGroupID, ElementInfo.SelectedCalendarID, ElementInfo.SelectTimeframe, from, to, ElementInfo.Timezone, maxRows, cancellationToken).ConfigureAwait(false);
            }

            // Graph reports failures inside the JSON body, so an error object stops the preview
            // with its message, or a fixed text when it has none.
            if (result["error"] != null)
            {
                var errorMessage = result["error"]?["message"]?.ToString() ?? "Unknown error occurred while fetching calendar events.";
                throw new MessageException(errorMessage);
            }
               

            // Rows are filled by position 0 to 4 below, so the column list needs at least five
            // entries in the order subject, start, end, body, location.
            foreach (var column in ElementInfo.Columns)
            {
                queryResult.Columns.Add(column.Name);
            }

            DateTime? startTimeframeValue = null;
            DateTime? endTimeframeValue = null;
            // Local filtering needs both bounds to parse; if either is empty or unparsable, every
            // returned event is kept.
            if (ElementInfo.SelectTimeframe &&
            !string.IsNullOrEmpty(from) &&
            !string.IsNullOrEmpty(to) &&
            DateTime.TryParse(from, out var parsedFrom) &&
            DateTime.TryParse(to, out var parsedTo))
            {
                startTimeframeValue = parsedFrom;
                endTimeframeValue = parsedTo;
            }

            foreach (var item in result["value"].Children())
            {
                // The cap is checked before each item, so skipped items do not count toward
                // maxRows.
                if (queryResult.Rows.Count >= maxRows)
                {
                    break;
                }

                // Items without a subject are skipped entirely and produce no row.
                if (item["subject"] != null)
                {
                    // Serializing the token gives a quoted JSON string, and the quotes are
                    // trimmed; the value must match yyyy-MM-ddTHH:mm:ss exactly, or the
                    // FormatException ends up as a MessageException.
                    var startDateTime = DateTime.ParseExact(item["start"]["dateTime"]?.ToString(Formatting.None)?.Trim('\"'), "yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    if (ElementInfo.SelectTimeframe)
                    {
                        // Both bounds are inclusive: an event starting exactly at from or to is
                        // kept.
                        if (startTimeframeValue.HasValue && startDateTime < startTimeframeValue.Value)
                        {
                            continue;
                        }
                        if (endTimeframeValue.HasValue && startDateTime > endTimeframeValue.Value)
                        {
                            continue;
                        }
                    }

                    var endDateTime = DateTime.ParseExact(item["end"]["dateTime"]?.ToString(Formatting.None)?.Trim('\"'), "yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                    var body = string.Empty;
                    if (item["body"] != null && item["body"]["content"] != null)
                    {
                        if (ElementInfo.BodyAsHtml)
                        {
                            body = item["body"]["content"].ToString();
                        }
                        else
                        {
                            // For plain text the HTML is parsed, its inner text is HTML-decoded
                            // and trimmed; without a body content field, bodyPreview is used
                            // instead.
                            string html = item["body"]["content"].ToString();

                            // Load the HTML using HtmlAgilityPack
                            var htmlDocument = new HtmlDocument();
                            htmlDocument.LoadHtml(html);

                            // Decode the HTML and extract the text content
                            body = WebUtility.HtmlDecode(htmlDocument.DocumentNode.InnerText).Trim();
                        }
                    }
                    else if (item["bodyPreview"] != null)
                    {
                        body = item["bodyPreview"].ToString();
                    }

                    var newRow = queryResult.NewRow();
                    newRow[0] = item["subject"];
                    // Start and end are formatted with the element's DateOutputFormat in the
                    // current culture.
                    newRow[1] = startDateTime.ToString(ElementInfo.DateOutputFormat);
                    newRow[2] = endDateTime.ToString(ElementInfo.DateOutputFormat);
                    newRow[3] = body;
                    newRow[4] = item["location"]?["displayName"];
                    queryResult.Rows.Add(newRow);
                }
            }

            previewData.DataTable = queryResult;
            LastPreviewData = previewData;
            UpdatePreviewData(true);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown unchanged so callers can tell it apart from failures.
            throw;
        }
        catch (Exception e)
        {
            // Only one level is unwrapped: the inner exception's message is preferred, and deeper
            // detail and the stack are dropped.
            if (e.InnerException != null)
            {
                throw new MessageException(e.InnerException.Message);
            }

            throw new MessageException(e.Message);
        }
    }

    /// <summary>
    /// Loads the id and displayName of each calendar group into ElementInfo. The collection is
    /// assigned only after every item is read, so on any failure the previous list stays and the
    /// error arrives under a general heading and a blank line.
    /// </summary>
    public async Task GetCalendarGroups(CancellationToken cancellationToken)
    {
        try
        {
            var result = await new MicrosoftGraphHelper().GetCalendarGroups(Connection, cancellationToken).ConfigureAwait(false);
            var resultList = new MicrosoftCalendarGroupInfoCollection();

            foreach (var item in result["value"].Children())
            {
                var microsoftCalendarGroupInfo = new MicrosoftCalendarGroupInfo();
                microsoftCalendarGroupInfo.Id = item["id"].ToString();
                microsoftCalendarGroupInfo.DisplayName = item["displayName"].ToString();
                resultList.Add(microsoftCalendarGroupInfo);
            }

            ElementInfo.MicrosoftCalendarGroupInfoCollection = resultList;
        }
        catch (Exception e)
        {
            var msg = new StringBuilder();
            msg.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
            msg.AppendLine();
            msg.AppendLine(e.Message);
            throw new MessageException(msg.ToString());
        }
    }

    /// <summary>
    /// Reads the calendars of ElementInfo.SelectedGroupID, so a group must be selected first. The
    /// display name comes from the Graph "name" field, and the previous list stays on failure.
    /// </summary>
    public async Task GetCalendars(CancellationToken cancellationToken)
    {
        try
        {
            var result = await new MicrosoftGraphHelper().GetCalendarsOfGroup(Connection, ElementInfo.SelectedGroupID, cancellationToken).ConfigureAwait(false);
            var resultList = new MicrosoftCalendarInfoCollection();

            foreach (var item in result["value"].Children())
            {
                var microsoftCalendarInfo = new MicrosoftCalendarInfo();
                microsoftCalendarInfo.Id = item["id"].ToString();
                microsoftCalendarInfo.DisplayName = item["name"].ToString();
                resultList.Add(microsoftCalendarInfo);
            }

            ElementInfo.MicrosoftCalendarInfoCollection = resultList;
        }
        catch (Exception e)
        {
            var msg = new StringBuilder();
            msg.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
            msg.AppendLine();
            msg.AppendLine(e.Message);
            throw new MessageException(msg.ToString());
        }
    }

    /// <summary>
    /// Copied into each preview in GetPreviewDataAsync; it is virtual so a derived helper can show
    /// the query label.
    /// </summary>
    public virtual bool HideQueryLabel => true;
}
