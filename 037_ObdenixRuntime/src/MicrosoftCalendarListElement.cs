/*
 * Fills a reloadable list with the signed-in user's calendar events, calling the Microsoft Graph
 * REST API directly over HttpClient. Each reload evaluates the From and To texts and requires both
 * to be in yyyy-MM-dd HH:mm:ss form. It then exchanges the connection's refresh token for an
 * access token and reads the calendar view for that range page by page, merging the pages into one
 * result. Every event becomes a row with Subject, Start, End, Body and Location columns. A refresh
 * token returned by the token endpoint replaces the one stored on the connection.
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
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System.Xml.Linq;
using HtmlAgilityPack;


namespace Obdenix.Runtime
{
    class MicrosoftCalendarListElement : ReloadableListElement
    {
        /// <summary>
        /// Built on the first reload and reused by later ones, which evaluate them again each time.
        /// </summary>
        private PreparedText _fromPreparedText;
        private PreparedText _toPreparedText;

        public MicrosoftCalendarConnection Connection
        {
            get { return base.Connection as MicrosoftCalendarConnection; }
        }

        public string From { get; set; }
        public string To { get; set; }
        public string Timezone { get; set; } = "UTC";
        public string DateOutputFormat { get; set; }
        public bool BodyAsHtml { get; set; }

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

            // Both evaluated texts must match yyyy-MM-dd HH:mm:ss. If either does not, the reload
            // returns false without querying the service or changing Items.
            DateTime res = DateTime.MinValue;
            if (!DateTime.TryParseExact(from, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out res) ||
                !(DateTime.TryParseExact(to, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out res)))
            {
                return false;
            }

            // The range is passed as the evaluated strings and converted to ISO form inside
            // GetCalendarEvents.
            JObject jObject = await GetCalendarEvents(Connection, from, to, Timezone, CancellationToken.None);

            var newItems = new ObjectElementCollection();

            foreach (var entry in jObject["value"].Children())
            {
                string subject = string.Empty;
                if (entry["subject"] != null)
                {
                    subject = entry["subject"].ToString();
                }

                // Quotes from the serialized token are trimmed off, and the value must match
                // yyyy-MM-ddTHH:mm:ss exactly. Otherwise ParseExact throws and the reload stops.
                DateTime dt1 = DateTime.ParseExact(entry["start"]["dateTime"].ToString(Formatting.None).TrimStart('"').TrimEnd('"'), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                string start = dt1.ToString(DateOutputFormat, CultureInfo.InvariantCulture);
                DateTime dt2 = DateTime.ParseExact(entry["end"]["dateTime"].ToString(Formatting.None).TrimStart('"').TrimEnd('"'), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                string end = dt2.ToString(DateOutputFormat, CultureInfo.InvariantCulture);

                string body = string.Empty;
                // HTML content is used only when BodyAsHtml is set and the content exists.
                // Otherwise bodyPreview is taken as is, and with neither the body stays empty.
                if (BodyAsHtml && entry["body"] != null && entry["body"]["content"] != null)
                {
                    body = entry["body"]["content"].ToString();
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
        /// Reads options from child elements. BodyAsHtml becomes true only for the exact text True,
        /// and an absent element leaves its property unchanged.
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
                else if (e.Name.LocalName.Equals("Timezone", StringComparison.Ordinal))
                {
                    Timezone = e?.Value;
                }
            }
        }

        /// <summary>
        /// Creates an instance and fills it through the generic base loader under the
        /// MicrosoftCalendarList element name.
        /// </summary>
        public static MicrosoftCalendarListElement FromXml(XElement element)
        {
            return FromXml<MicrosoftCalendarListElement>(new MicrosoftCalendarListElement(), element, "MicrosoftCalendarList");
        }

        /// <summary>
        /// A null connection, or one without an auth token, is rejected.
        /// GetAccessTokenFromRefreshToken later sends that token as the refresh token.
        /// </summary>
        protected override void Validate()
        {
            if (this.Connection?.AuthToken == null)
            {
                throw new InvalidOperationException("The credential set is not valid or can not be found.");
            }
        }

        /// <summary>
        /// Requests a new access token on every call. Each date text becomes an ISO value by
        /// replacing its space with T and appending Z, so yyyy-MM-dd HH:mm:ss turns into
        /// yyyy-MM-ddTHH:mm:ssZ.
        /// </summary>
        private async Task<JObject> GetCalendarEvents(MicrosoftCalendarConnection calendarConnection, string startDate, string endDate, string timezone, CancellationToken cancellationToken)
        {
            using (var httpClient = new HttpClient())
            {
                var accessToken = await GetAccessTokenFromRefreshToken(calendarConnection, CancellationToken.None).ConfigureAwait(false);

                var url = $"https://graph.microsoft.com/v1.0/me/calendarView/delta?startdatetime={startDate.Replace(' ', 'T')}Z&enddatetime={endDate.Replace(' ', 'T')}Z";

                JObject result = null;
                // Follows @odata.nextLink until a page has none. The first page becomes the
                // result, and the value arrays of later pages are merged into it, so all events
                // end up in one value array.
                while (url != null)
                {
                    using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                    {
                        request.Headers.Add("Authorization", "Bearer " + accessToken);
                        // The Prefer header asks the service to return event times in the given
                        // time zone.
                        request.Headers.Add("Prefer", "outlook.timezone =\"" + timezone + "\"");
                        using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
                        {
                            var page = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                            if (result == null)
                            {
                                result = page;
                            }
                            else
                            {
                                (result["value"] as JArray)?.Merge(page["value"]);
                            }
                            url = page["@odata.nextLink"]?.ToString();
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Exchanges the connection's auth token for an access token with a refresh_token grant,
        /// posted as form data to the token endpoint together with the listed scopes.
        /// </summary>
        private async Task<String> GetAccessTokenFromRefreshToken(MicrosoftCalendarConnection connection, CancellationToken cancellationToken)
        {
            var clientId = "<client-id>";
            var scopes = "offline_access Files.Read Files.Read.Selected Calendars.Read Sites.Read.All User.Read";
            var tenant = "https://login.microsoftonline.com/common/oauth2/v2.0";

            HttpResponseMessage instaResponse = null;

            try
            {
                using (var httpClient = new HttpClient())
                {
                    var credentialRefreshToken = connection.AuthToken;
                    using (var content = new StringContent("&client_id=" + clientId + "&refresh_token=" + credentialRefreshToken + "&grant_type=refresh_token&scope=" + scopes, Encoding.UTF8, "application/x-www-form-urlencoded"))
                    {
                        // According to the link https://stackoverflow.com/questions/9030549/why-does-httpclient-postasync-throw-an-exception-with-an-empty-message-no-inn the error handling should be done on the response and not by using EnsureSuccessStatusCode

                        instaResponse = await httpClient.PostAsync(new Uri($"{tenant}/token"), content, cancellationToken).ConfigureAwait(false);
                        var jsonResponse = await instaResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // A failed status throws MessageException. It carries the service's
                        // error_description when the body contains both error keys, and only the
                        // status code otherwise.
                        if (!instaResponse.IsSuccessStatusCode)
                        {
                            var stringError = "OneDrive returned: " + instaResponse.StatusCode;

                            if (jsonResponse.Contains("error") && jsonResponse.Contains("error_description"))
                            {
                                dynamic jsonResponseObject = JsonConvert.DeserializeObject(jsonResponse);
                                stringError = $"OneDrive returned: {jsonResponseObject["error_description"]}";
                            }
                            throw new MessageException(stringError);
                        }

                        dynamic accessToken = JsonConvert.DeserializeObject(jsonResponse);
                        string newRefreshToken = accessToken["refresh_token"]?.ToString();
                        // The token endpoint may return a new refresh token; storing it on the
                        // connection makes later calls send it. A missing or empty one leaves the
                        // old token in place.
                        if (!string.IsNullOrEmpty(newRefreshToken))
                        {
                            connection.AuthToken = newRefreshToken;
                        }
                        return accessToken["access_token"].ToString();
                    }
                }
            }
            finally
            {
                // The response is disposed here because it is assigned outside any using block,
                // and it must be released on both the success and the exception paths.
                instaResponse?.Dispose();
            }
        }
    }
}
