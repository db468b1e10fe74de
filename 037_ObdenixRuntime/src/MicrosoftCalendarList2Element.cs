/*
 * Fills a reloadable list with calendar events read through Microsoft Graph, one row per event
 * with Subject, Start, End, Body and Location columns. LoadDataFromXml sets the options, and
 * Validate requires a connection with an auth token. Each reload evaluates the From and To texts
 * and asks MicrosoftGraphHelper for the events of either a chosen calendar or the default
 * calendar. It filters the events locally by start time when SelectTimeframe is on, then replaces
 * Items with the new rows.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using System.Xml.Linq;
using HtmlAgilityPack;

namespace Obdenix.Runtime
{
    public class MicrosoftCalendarList2Element : ReloadableListElement
    {
        /// <summary>
        /// Prepared forms of From and To are built on the first reload and reused afterwards. Each
        /// reload evaluates them again, so their parameters give fresh values.
        /// </summary>
        private PreparedText _fromPreparedText;
        private PreparedText _toPreparedText;

        public MicrosoftGraphConnection Connection
        {
            get { return base.Connection as MicrosoftGraphConnection; }
        }

        public string From { get; set; }
        public string To { get; set; }
        public string DateOutputFormat { get; set; }
        public bool BodyAsHtml { get; set; }
        public bool SelectTimeframe { get; set; }
        public bool SpecificCalendar { get; set; }
        public string SelectedGroupID { get; set; }
        public string SelectedCalendarID { get; set; }
        public string Timezone { get; set; } = "UTC";

        protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
        {
            if (_fromPreparedText == null)
            {
                _fromPreparedText = await ScriptHelper.PrepareEvalTextAsync(From, evalParameters: true);
            }

            if (_toPreparedText == null)
            {
                _toPreparedText = await ScriptHelper.PrepareEvalTextAsync(To, evalParameters: true);
            }

            var from = await ScriptHelper.EvalPreparedTextAsync(_fromPreparedText);
            var to = await ScriptHelper.EvalPreparedTextAsync(_toPreparedText);

            JObject jObject = new JObject();
            // The chosen calendar is used only when SpecificCalendar is set and a group ID is
            // present; otherwise the default calendar is queried. Both calls receive the timeframe
            // flag, the evaluated range, the time zone and MaxItems.
            if (SpecificCalendar && SelectedGroupID != null)
            {
                jObject = await new MicrosoftGraphHelper().GetSpecificCalendarEvents(Connection, SelectedGroupID, SelectedCalendarID, SelectTimeframe, from, to, Timezone, MaxItems, CancellationToken.None);
            }
            else
            {
                jObject = await new MicrosoftGraphHelper().GetDefaultCalendarEvents(Connection, SelectTimeframe, from, to, Timezone, MaxItems, CancellationToken.None);
            }


            DateTime? fromDateTime = default(DateTime?);
            DateTime? toDateTime = default(DateTime?);

            // The local bounds stay null unless SelectTimeframe is set and both evaluated texts
            // parse as dates.
            if (SelectTimeframe && DateTime.TryParse(from, out var _fromDateTime) && DateTime.TryParse(to, out var _toDateTime))
            {
                fromDateTime = _fromDateTime;
                toDateTime = _toDateTime;
            }


            var newItems = new ObjectElementCollection();

            // Each element of the response's value array becomes at most one row.
            foreach (var entry in jObject["value"].Children())
            {
                string subject = string.Empty;
                if (entry["subject"] != null)
                {
                    subject = entry["subject"].ToString();
                }

                // The start value is serialized with quotes, which are trimmed off. It must then
                // match yyyy-MM-ddTHH:mm:ss exactly, or ParseExact throws a FormatException and
                // the reload stops.
                DateTime d1 = DateTime.ParseExact(entry["start"]["dateTime"].ToString(Formatting.None).TrimStart('"').TrimEnd('"'), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

                // Events that start before the from bound or after the to bound are skipped. When
                // the bounds are null, both comparisons are false and nothing is skipped.
                if (SelectTimeframe && (d1 < fromDateTime || d1 > toDateTime))
                {
                    continue;
                }


                // A null DateOutputFormat makes ToString fall back to the general G pattern.
                string start = d1.ToString(DateOutputFormat, CultureInfo.InvariantCulture);
                DateTime d2 = DateTime.ParseExact(entry["end"]["dateTime"].ToString(Formatting.None).TrimStart('"').TrimEnd('"'), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                string end = d2.ToString(DateOutputFormat, CultureInfo.InvariantCulture);

                string body = string.Empty;
                // With BodyAsHtml set, body content is kept as HTML. Otherwise the HTML is parsed,
                // its inner text is taken without tags, and entities are decoded and trimmed.
                // Without body content, bodyPreview is used, and with neither the body stays
                // empty.
                if (entry["body"] != null && entry["body"]["content"] != null)
                {
                    if (BodyAsHtml)
                    {
                        body = entry["body"]["content"].ToString();
                    }
                    else
                    {
                        var html = entry["body"]["content"].ToString();
                        HtmlDocument doc = new HtmlDocument();
                        doc.LoadHtml(html);
                        body = WebUtility.HtmlDecode(doc.DocumentNode.InnerText).Trim();
                    }
                }
                else if (entry["bodyPreview"] != null)
                {
                    body = entry["bodyPreview"].ToString();
                }

                string location = string.Empty;
                if (entry["location"] != null && entry["location"]["displayName"] != null)
                {
                    location = entry["location"]["displayName"].ToString();
                }

                // The columns must include Subject, Start, End, Body and Location, or the indexer
                // lookup fails for that row.
                var objEl = new ObjectElement();
                objEl.Add(Columns["Subject"].CreateProperty(subject));
                objEl.Add(Columns["Start"].CreateProperty(start));
                objEl.Add(Columns["End"].CreateProperty(end));
                objEl.Add(Columns["Body"].CreateProperty(body));
                objEl.Add(Columns["Location"].CreateProperty(location));
                newItems.Add(objEl);
            }

            Items = newItems;

            return true;
        }

        /// <summary>
        /// Reads every option from child elements. The three flags become true only for the exact
        /// text True and false for any other text, and an absent element leaves its property
        /// unchanged.
        /// </summary>
        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);
            foreach (var e in element.Elements())
            {
                if (e.Name.LocalName.Equals("From", StringComparison.Ordinal))
                {
                    this.From = e?.Value;
                }
                else if (e.Name.LocalName.Equals("To", StringComparison.Ordinal))
                {
                    this.To = e?.Value;
                }
                else if (e.Name.LocalName.Equals("DateOutputFormat", StringComparison.Ordinal))
                {
                    this.DateOutputFormat = e?.Value;
                }
                else if (e.Name.LocalName.Equals("BodyAsHtml", StringComparison.Ordinal))
                {
                    this.BodyAsHtml = e?.Value == "True" ? true : false;
                }
                else if (e.Name.LocalName.Equals("SelectTimeframe", StringComparison.Ordinal))
                {
                    this.SelectTimeframe = e?.Value == "True" ? true : false;
                }
                else if (e.Name.LocalName.Equals("Timezone", StringComparison.Ordinal))
                {
                    Timezone = e?.Value;
                }
                else if (e.Name.LocalName.Equals("SpecificCalendar", StringComparison.Ordinal))
                {
                    this.SpecificCalendar = e?.Value == "True" ? true : false;
                }
                else if (e.Name.LocalName.Equals("SelectedGroupID", StringComparison.Ordinal))
                {
                    this.SelectedGroupID = e?.Value;
                }
                else if (e.Name.LocalName.Equals("SelectedCalendarID", StringComparison.Ordinal))
                {
                    this.SelectedCalendarID = e?.Value;
                }
            }
        }

        public static MicrosoftCalendarList2Element FromXml(XElement element)
        {
            return FromXml<MicrosoftCalendarList2Element>(new MicrosoftCalendarList2Element(), element, "MicrosoftCalendarList2");
        }

        /// <summary>
        /// Only the presence of the connection's auth token is checked; the date texts and columns
        /// are not checked here.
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
