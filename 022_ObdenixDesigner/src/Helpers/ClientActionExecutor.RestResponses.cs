/*
 * Helpers behind the REST data source actions: picking the URL connection a new element will use,
 * turning raw method and delimiter parameters into typed values, deriving XML columns from a
 * downloaded document, removing a connection again, and summarizing raw JSON, XML or CSV responses
 * so the caller can choose a jsonPath, xmlElementPath or delimiter. Most helpers return an Error
 * JsonObject on failure and null on success, with their results in out parameters, so callers must
 * check the return value before using the outputs. Reads and changes of the loaded project package
 * go through RunOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using System.Xml.XPath;
using Obdenix.ExtensionKit;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using JsonException = System.Text.Json.JsonException;

namespace Obdenix.Designer.Helpers;

internal static partial class ClientActionExecutor
{
    /// <summary>
    /// Immutable pair of a JSON content string and a status string.
    /// </summary>
    public sealed class ActionExecutionResult
    {
        public string ContentJson { get; }
        public string Status { get; }

        public ActionExecutionResult(string contentJson, string status)
        {
            ContentJson = contentJson;
            Status = status;
        }
    }

    /// <summary>
    /// Determines the URL connection the new element should use. With sourceElementName we carry
    /// the "carrier" source's (possibly password-carrying) connection over and split the carrier's
    /// host off the full url; otherwise we build a fresh connection from a public absolute URL.
    /// </summary>
    private static JsonObject ResolveUrlTarget(string url, string sourceElementName, out UrlResourceConnectionInfo connection, out string urlPath, out bool connectionIsNew)
    {
        // Outputs are reset first, so every error return leaves connection and urlPath null and
        // connectionIsNew false.
        connection = null;
        urlPath = null;
        connectionIsNew = false;

        if (!string.IsNullOrWhiteSpace(sourceElementName))
        {
            // These locals are written inside the UI-thread delegate and read right after
            // RunOnUiThread, which is how the lookup result and any error leave the delegate.
            UrlResourceConnectionInfo carrierConn = null;
            string error = null;
            RunOnUiThread(() =>
            {
                var package = ObdenixProject.Package;
                if (package?.Data?.Elements == null)
                {
                    error = "No project is currently loaded.";
                    return;
                }
                DataElementInfo element;
                // Any exception from the indexer is treated as a missing element and ends in the
                // 'no data source' error below.
                try { element = package.Data.Elements[sourceElementName]; }
                catch { element = null; }

                if (element is not ListElementInfo carrier)
                {
                    error = $"No data source named '{sourceElementName}' in the current project.";
                    return;
                }
                // Only a ResourceBasedReloadableListElementInfo whose Resource is a
                // UrlResourceInfo yields a connection; any other list element leaves carrierConn
                // null.
                carrierConn = (carrier as ResourceBasedReloadableListElementInfo)?.Resource is UrlResourceInfo carrierRes
                    ? carrierRes.Connection
                    : null;
                if (carrierConn == null)
                {
                    error = $"Data source '{sourceElementName}' is not a URL-based source (got '{carrier.ElementTypeName ?? carrier.GetType().Name}'), so there is no URL connection to reuse. " +
                            "For an authenticated endpoint ask the user to create a JSON/XML/CSV source via open_datasource_dialog (the dialog has the auth options); for a public endpoint just omit sourceElementName.";
                }
            });
            if (error != null)
            {
                return Error(error);
            }
            // The carrier's own connection object is handed out and connectionIsNew stays false,
            // so no second connection is created.
            connection = carrierConn;
            var carrierHost = carrierConn.Host ?? string.Empty;
            if (carrierHost.Length > 0 && url.StartsWith(carrierHost, StringComparison.OrdinalIgnoreCase)
                && (url.Length == carrierHost.Length || carrierHost.EndsWith("/") || "/?#".IndexOf(url[carrierHost.Length]) >= 0))
            {
                urlPath = url.Substring(carrierHost.Length);
            }
            else if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                urlPath = url;
            }
            else
            {
                return Error($"The url's host differs from the carrier connection's host ('{carrierHost}'). Pass a path relative to that host, or omit sourceElementName for a public endpoint on another host.");
            }
            return null;
        }

        // With no carrier, only an absolute http or https URL is accepted.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            return Error("Without 'sourceElementName', 'url' must be an absolute http(s) URL. For authenticated endpoints, ask the user to create a JSON/XML/CSV source via open_datasource_dialog first and pass it as sourceElementName.");
        }
        connectionIsNew = true;
        connection = new UrlResourceConnectionInfo
        {
            Host = uri.GetLeftPart(UriPartial.Authority)
        };
        urlPath = uri.PathAndQuery;
        return null;
    }

    /// <summary>
    /// Downloads and parses the XML document, takes the first element matching the XPath, and
    /// derives one String column per attribute and per child element. When 'columns' is given,
    /// the result is filtered/ordered to exactly those names (ignore-case).
    /// </summary>
    private static async System.Threading.Tasks.Task<(JsonObject error, List<ListElementColumnInfo> columns)> DiscoverXmlColumnsAsync(UrlResourceInfo resource, UrlResourceConnectionInfo connection, string xpath, List<string> requested, System.Threading.CancellationToken ct)
    {
        System.Xml.Linq.XDocument doc;
        // The stream is opened through the given connection and disposed once the document is
        // loaded.
        using (var stream = await resource.GetStream(ct, connection).ConfigureAwait(false))
        {
            doc = System.Xml.Linq.XDocument.Load(stream);
        }

        // Namespace declarations are removed and every element is renamed to its local name before
        // the XPath runs. This lets prefix-free paths such as "/feed/entry" match documents that
        // use a default namespace.
        doc.Descendants().Attributes().Where(x => x.IsNamespaceDeclaration).Remove();
        foreach (var element in doc.Descendants())
        {
            element.Name = element.Name.LocalName;
        }

        System.Xml.Linq.XElement selected;
        try
        {
            // Only the first match serves as the template for the columns.
            selected = doc.XPathSelectElements(xpath).FirstOrDefault();
        }
        catch (Exception ex)
        {
            return (Error($"'{xpath}' is not a valid XPath: {ex.Message}"), null);
        }
        if (selected == null)
        {
            return (Error($"'{xpath}' matches no elements in the document — use inspect_rest_response to check the structure. Nothing was created."), null);
        }

        var columns = new List<ListElementColumnInfo>();
        // Names are compared ignoring case, so an attribute and a child element with the same name
        // produce one column, and the attribute is kept because attributes are added first.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var attribute in selected.Attributes())
        {
            if (seen.Add(attribute.Name.LocalName))
            {
                // Attribute columns get ElementName "element.attribute", so <item id="1"> gives
                // "item.id". Child element columns use the bare child name. Every column is typed
                // String.
                columns.Add(new ListElementColumnInfo
                {
                    Name = attribute.Name.LocalName,
                    ElementName = selected.Name.LocalName + "." + attribute.Name.LocalName,
                    DataType = DataElementInfoTypes.String
                });
            }
        }
        foreach (var child in selected.Elements())
        {
            if (seen.Add(child.Name.LocalName))
            {
                columns.Add(new ListElementColumnInfo
                {
                    Name = child.Name.LocalName,
                    ElementName = child.Name.LocalName,
                    DataType = DataElementInfoTypes.String
                });
            }
        }
        if (columns.Count == 0)
        {
            return (Error($"The element matched by '{xpath}' has no attributes or child elements to map to columns."), null);
        }

        // The result follows the order of the requested names. A single unknown name fails the
        // whole call and lists the available names.
        if (requested != null && requested.Count > 0)
        {
            var byName = columns.ToDictionary(c => c.Name, StringComparer.OrdinalIgnoreCase);
            var matched = new List<ListElementColumnInfo>();
            var missing = new List<string>();
            foreach (var name in requested)
            {
                if (byName.TryGetValue(name, out var column))
                {
                    matched.Add(column);
                }
                else
                {
                    missing.Add(name);
                }
            }
            if (missing.Count > 0)
            {
                return (Error($"Requested columns not found in the document: {string.Join(", ", missing)}. Available: {string.Join(", ", columns.Select(c => c.Name))}."), null);
            }
            columns = matched;
        }

        return (null, columns);
    }

    /// <summary>
    /// Returns null when Params is not an object, the property is absent or not an array, or
    /// reading throws. Non-string and blank entries are dropped, so the result can be an empty
    /// list.
    /// </summary>
    private static List<string> TryGetStringArray(AIApiHelper.ClientActionRequest action, string property)
    {
        try
        {
            if (action.Params.ValueKind == JsonValueKind.Object
                && action.Params.TryGetProperty(property, out var element)
                && element.ValueKind == JsonValueKind.Array)
            {
                return element.EnumerateArray()
                    .Where(e => e.ValueKind == JsonValueKind.String)
                    .Select(e => e.GetString())
                    .Where(s => !string.IsNullOrWhiteSpace(s))
                    .ToList();
            }
        }
        catch
        {
            // ignore
        }
        return null;
    }

    /// <summary>
    /// A null or empty id is a no-op. The removal runs on the UI thread and its exceptions are
    /// swallowed, so a failed rollback does not throw to the caller.
    /// </summary>
    private static void RollbackRestConnection(string connectionId)
    {
        if (string.IsNullOrEmpty(connectionId))
        {
            return;
        }
        RunOnUiThread(() =>
        {
            try
            {
                ObdenixProject.Package?.Connections?.RemoveConnection(connectionId);
            }
            catch
            {
                // best effort
            }
        });
    }

    /// <summary>
    /// A blank method means GET. Matching ignores case and surrounding whitespace, so " patch "
    /// gives PATCH. On an unsupported value, httpMethod stays GET and an error is returned.
    /// </summary>
    private static JsonObject ParseHttpMethod(string method, out HttpMethod httpMethod)
    {
        httpMethod = HttpMethod.Get;
        if (string.IsNullOrWhiteSpace(method))
        {
            return null;
        }
        switch (method.Trim().ToUpperInvariant())
        {
            case "GET": httpMethod = HttpMethod.Get; return null;
            case "POST": httpMethod = HttpMethod.Post; return null;
            case "PUT": httpMethod = HttpMethod.Put; return null;
            case "PATCH": httpMethod = new HttpMethod("PATCH"); return null;
            case "DELETE": httpMethod = HttpMethod.Delete; return null;
            default: return Error($"Unsupported httpMethod '{method}'. Use GET, POST, PUT, PATCH, or DELETE.");
        }
    }

    /// <summary>
    /// An empty value gives a comma. The two-character text "\t", the word "tab" (lower case only)
    /// or a real tab character gives a tab. Any other single character is used as is, so "TAB" is
    /// rejected because it has three characters.
    /// </summary>
    private static JsonObject ParseDelimiter(string delimiter, out char result)
    {
        result = ',';
        if (string.IsNullOrEmpty(delimiter))
        {
            return null;
        }
        if (delimiter == "\\t" || delimiter == "tab" || delimiter == "\t")
        {
            result = '\t';
            return null;
        }
        if (delimiter.Length == 1)
        {
            result = delimiter[0];
            return null;
        }
        return Error($"'delimiter' must be a single character (or 'tab'), got '{delimiter}'.");
    }

    /// <summary>
    /// Finds arrays per jsonPath in a JSON response (depth-limited, up to 50 found). Each entry
    /// lists a sample of the array items' top-level property names — the caller picks the array
    /// matching the user's wish and passes its jsonPath to create JSON datasources.
    /// </summary>
    private static JsonObject SummarizeJsonResponse(string text)
    {
        var result = new JsonObject
        {
            ["detectedKind"] = "json"
        };
        try
        {
            var token = Newtonsoft.Json.Linq.JToken.Parse(text);
            var arrays = new List<(string Path, int Count, string Fields)>();
            CollectJsonArrays(token, string.Empty, arrays, 0);
            var list = new JsonArray();
            foreach (var (path, count, fields) in arrays.Take(20))
            {
                list.Add(new JsonObject { ["jsonPath"] = path, ["itemCount"] = count, ["fields"] = fields });
            }
            result["arrays"] = list;
            result["hint"] = arrays.Count > 0
                ? "Pick the array matching the user's wish and pass its jsonPath to create_rest_datasource (kind 'json')."
                : "No arrays found — the document may be a single object; an empty jsonPath turns it into one row.";
        }
        catch (Exception ex)
        {
            result["parseError"] = ex.Message;
        }
        result["preview"] = text.Length > 800 ? text.Substring(0, 800) + "…" : text;
        return result;
    }

    /// <summary>
    /// Depth-first walk that stops below depth 6 or once 50 arrays are recorded. For an array, it
    /// records the names of the first item's first 15 properties (when that item is an object) and
    /// recurses only into that first item with "[0]" appended. For example,
    /// {"data":{"items":[{"id":1,"tags":[]}]}} yields "$.data.items" with fields "id, tags", then
    /// "$.data.items[0].tags". A root array is reported as "$", and only an object's first 50
    /// properties are visited.
    /// </summary>
    private static void CollectJsonArrays(Newtonsoft.Json.Linq.JToken token, string path, List<(string Path, int Count, string Fields)> arrays, int depth)
    {
        if (depth > 6 || arrays.Count >= 50)
        {
            return;
        }
        if (token is Newtonsoft.Json.Linq.JArray array)
        {
            var firstObject = array.FirstOrDefault() as Newtonsoft.Json.Linq.JObject;
            var fields = firstObject != null
                ? string.Join(", ", firstObject.Properties().Take(15).Select(p => p.Name))
                : string.Empty;
            arrays.Add((path.Length == 0 ? "$" : path, array.Count, fields));
            var first = array.FirstOrDefault();
            if (first != null)
            {
                CollectJsonArrays(first, path + "[0]", arrays, depth + 1);
            }
        }
        else if (token is Newtonsoft.Json.Linq.JObject obj)
        {
            foreach (var property in obj.Properties().Take(50))
            {
                CollectJsonArrays(property.Value, path.Length == 0 ? "$." + property.Name : path + "." + property.Name, arrays, depth + 1);
            }
        }
    }

    /// <summary>
    /// Lists repeating element paths in an XML response. Each entry carries the XPath usable
    /// directly as xmlElementPath.
    /// </summary>
    private static JsonObject SummarizeXmlResponse(string text)
    {
        var result = new JsonObject
        {
            ["detectedKind"] = "xml"
        };
        try
        {
            var doc = System.Xml.Linq.XDocument.Parse(text);
            var counts = new Dictionary<string, (int Count, System.Xml.Linq.XElement First)>(StringComparer.Ordinal);
            CollectXmlPaths(doc.Root, "/" + doc.Root.Name.LocalName, counts, 0);
            var list = new JsonArray();
            foreach (var kv in counts.Where(kv => kv.Value.Count > 1).OrderByDescending(kv => kv.Value.Count).Take(15))
            {
                var first = kv.Value.First;
                var fields = first.Attributes().Select(a => a.Name.LocalName).Concat(first.Elements().Select(e => e.Name.LocalName)).Distinct().Take(15);
                list.Add(new JsonObject
                {
                    ["xmlElementPath"] = kv.Key,
                    ["count"] = kv.Value.Count,
                    ["fields"] = string.Join(", ", fields)
                });
            }
            result["repeatingElements"] = list;
            result["hint"] = list.Count > 0
                ? "Pick the repeating element matching the user's wish and pass its xmlElementPath to create_rest_datasource (kind 'xml'). Namespaces are stripped before the XPath is applied."
                : "No repeating elements found in the inspected part of the document.";
        }
        catch (Exception ex)
        {
            result["parseError"] = ex.Message;
        }
        result["preview"] = text.Length > 800 ? text.Substring(0, 800) + "…" : text;
        return result;
    }

    /// <summary>
    /// Children are grouped by local name, and each group's size is added to its path's count.
    /// Recursion goes only into the first element of each group, so counts for deeper paths reflect
    /// that first instance alone. For example, an RSS channel with 10 items gives
    /// "/rss/channel/item" a count of 10, while the children of item are counted from the first
    /// item only. The walk stops below depth 6 or at 200 paths.
    /// </summary>
    private static void CollectXmlPaths(System.Xml.Linq.XElement element, string path, Dictionary<string, (int Count, System.Xml.Linq.XElement First)> map, int depth)
    {
        if (element == null || depth > 6 || map.Count >= 200)
        {
            return;
        }
        foreach (var group in element.Elements().GroupBy(e => e.Name.LocalName))
        {
            var childPath = path + "/" + group.Key;
            if (map.TryGetValue(childPath, out var existing))
            {
                map[childPath] = (existing.Count + group.Count(), existing.First);
            }
            else
            {
                map[childPath] = (group.Count(), group.First());
            }
            CollectXmlPaths(group.First(), childPath, map, depth + 1);
        }
    }

    /// <summary>
    /// Candidate delimiters (comma, semicolon, tab, pipe) vs. the first lines, guessed by the
    /// counts in the header line.
    /// </summary>
    private static JsonObject SummarizeCsvResponse(string text)
    {
        var result = new JsonObject
        {
            ["detectedKind"] = "csv"
        };
        var lines = text.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).Take(5).ToList();
        var firstLinesArray = new JsonArray();
        foreach (var line in lines)
        {
            firstLinesArray.Add(line.Length > 300 ? line.Substring(0, 300) + "…" : line);
        }
        result["firstLines"] = firstLinesArray;
        if (lines.Count > 0)
        {
            var header = lines[0];
            var counts = new (char Delim, int Count)[]
            {
                (',', header.Count(c => c == ',')),
                (';', header.Count(c => c == ';')),
                ('\t', header.Count(c => c == '\t')),
                ('|', header.Count(c => c == '|'))
            };
            var guess = counts.OrderByDescending(c => c.Count).First();
            if (guess.Count > 0)
            {
                result["delimiterGuess"] = guess.Delim == '\t' ? "tab" : guess.Delim.ToString();
            }
        }
        result["hint"] = "Pass the matching delimiter (and firstRowContainsColumns) to create_rest_datasource (kind 'csv').";
        return result;
    }
}
