using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Obdenix.Runtime.SharePoint
{
    /// <summary>
    /// Reads SharePoint lists through the site's REST API (_api/web/lists): the list's fields and
    /// its items, whose values are kept in field order. On-premises sites sign in with the user's
    /// Windows credentials; SharePoint Online with the account's name and password.
    /// </summary>
    public class SharePointAPI
    {
        public enum SharePointTargetSystem
        {
            ModeSharePointOnline,
            ModeSharePointOnPrem
        }

        private HttpClient _client;
        private string _siteUrl;

        public void Init(string siteUrl, string userName, string password, SharePointTargetSystem targetSystem)
        {
            _siteUrl = siteUrl.TrimEnd('/');
            var handler = new HttpClientHandler();
            _client = new HttpClient(handler);
            if (targetSystem == SharePointTargetSystem.ModeSharePointOnPrem)
            {
                handler.Credentials = new NetworkCredential(userName, password);
            }
            else
            {
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{userName}:{password}")));
            }
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _client.DefaultRequestHeaders.Add("odata", "verbose");
        }

        /// <summary>The list's fields by internal name, in the list's order; hidden fields only when asked for.</summary>
        public Dictionary<string, SharePointField> GetListFields(string listName, bool includeHiddenFields = false, Func<SharePointField, bool> filter = null)
        {
            var json = Get($"/_api/web/lists/getbytitle('{Escape(listName)}')/fields");
            var fields = new Dictionary<string, SharePointField>();
            foreach (var field in Results(json))
            {
                var item = new SharePointField
                {
                    Index = fields.Count,
                    InternalName = (string)field["InternalName"],
                    Title = (string)field["Title"],
                    Type = (string)field["TypeAsString"],
                    PropertyName = (string)field["EntityPropertyName"] ?? (string)field["InternalName"],
                    Description = (string)field["Description"],
                    Hidden = ((bool?)field["Hidden"] ?? false).ToString()
                };
                if ((includeHiddenFields || item.Hidden != bool.TrueString) && (filter?.Invoke(item) ?? true) && item.InternalName != null && !fields.ContainsKey(item.InternalName))
                {
                    item.Index = fields.Count;
                    fields.Add(item.InternalName, item);
                }
            }
            return fields;
        }

        /// <summary>
        /// The list's items by id, each with the values of the given fields in their order;
        /// <paramref name="rowsCount"/> and <paramref name="offset"/> below 1 and 0 mean all rows
        /// from the start.
        /// </summary>
        public Dictionary<string, SharePointItem> GetListItemsCustomColumns(string listName, Dictionary<string, SharePointField> fields, int rowsCount = -1, int offset = -1)
        {
            var query = "?$select=" + string.Join(",", fields.Values.Select(f => f.PropertyName).Append("Id").Append("OData__UIVersionString").Distinct());
            if (rowsCount > 0) query += "&$top=" + rowsCount;
            if (offset > 0) query += "&$skip=" + offset;

            var items = new Dictionary<string, SharePointItem>();
            foreach (var row in Results(Get($"/_api/web/lists/getbytitle('{Escape(listName)}')/items{query}")))
            {
                var item = new SharePointItem
                {
                    AllValues = fields.Values.OrderBy(f => f.Index).Select(f => row[f.PropertyName]?.Type == JTokenType.Null ? string.Empty : (string)row[f.PropertyName] ?? string.Empty).ToArray()
                };
                item.ParseItemsMetaValues((string)row["Id"], (string)row["OData__UIVersionString"]);
                items[item.InternalID.ToString()] = item;
            }
            return items;
        }

        private static string Escape(string name) => name.Replace("'", "''");

        private static IEnumerable<JToken> Results(JObject json) =>
            (json["d"]?["results"] ?? json["value"]) as JArray ?? new JArray();

        private JObject Get(string path)
        {
            if (_client == null)
            {
                throw new InvalidOperationException("The SharePoint connection is not initialized.");
            }

            using var response = _client.GetAsync(_siteUrl + path).GetAwaiter().GetResult();
            var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                throw new InvalidOperationException($"SharePoint request failed: {response.StatusCode} - {body}");
            }
            return JObject.Parse(body);
        }
    }
}
