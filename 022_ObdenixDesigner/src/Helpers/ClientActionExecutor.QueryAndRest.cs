/*
 * Implements three client actions and their helpers: rewriting the query of an existing SQL
 * Server, SAP or ODBC data source (optionally on a renamed clone), inspecting a REST endpoint's
 * response, and creating a JSON, XML or CSV data source over a URL. Changes to the project model
 * and the tree view run on the UI thread through RunOnUiThread or the dispatcher. Query and HTTP
 * work is awaited with ConfigureAwait(false) and does not return to it. Each action returns an
 * ActionExecutionResult with a JSON string and a status of "ok", "error" or "cancelled". On
 * failure, Rollback restores a query and column snapshot, and RollbackRestConnection is given the
 * id of any connection created for a new REST source.
 */
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.PreviewDataHelper.Json;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using UserEditableHeader = Obdenix.Designer.Controls.UserEditableHeader;

namespace Obdenix.Designer.Helpers
{
    internal static partial class ClientActionExecutor
    {
        /// <summary>
        /// Replaces a data source's query, runs it once for preview, and rebuilds the column list
        /// from the result set. One UI-thread callback does all the preparation and fills the
        /// locals below. The run only starts after that callback returns. When deriveAsName is
        /// given, the edit goes to a clone, and the clone joins the project only after a successful
        /// run.
        /// </summary>
        private static async Task<ActionExecutionResult> UpdateDataSourceQueryAsync(AIApiHelper.ClientActionRequest action, CancellationToken ct)
        {
            // Both required inputs are checked before the project is touched, so a malformed
            // request never reaches the UI thread.
            string elementName = TryGetString(action, "elementName");
            if (string.IsNullOrWhiteSpace(elementName))
            {
                return new ActionExecutionResult(Error("'elementName' is required.").ToJsonString(), "error");
            }

            string newQuery = TryGetString(action, "newQuery");
            if (string.IsNullOrWhiteSpace(newQuery))
            {
                return new ActionExecutionResult(Error("'newQuery' is required.").ToJsonString(), "error");
            }

            // Resolve (and optionally clone) the target data source, update the query, run it.
            string deriveAsName = TryGetString(action, "deriveAsName");
            // These locals are written inside the RunOnUiThread callback and read after it. A
            // non-null prepError means the callback stopped early, and the other values may be
            // partly unset. applyQuery and runHelper are closures bound to the concrete element
            // type, which keeps the run, install and rollback code below independent of that type.
            ListElementInfo workElement = null;
            ConnectionManager.ConnectionInfo connectionInfo = null;
            string originalQuery = null;
            ListElementColumnInfo[] originalColumnsSnapshot = null;
            string prepError = null;
            bool isClone = false;
            TreeViewBaseItem sourceTreeItem = null;
            Action<string> applyQuery = null;
            Func<Task<DataTable>> runHelper = null;

            RunOnUiThread(() =>
            {
                var package = ObdenixProject.Package;
                if (package?.Data?.Elements == null)
                {
                    prepError = "No project is currently loaded.";
                    return;
                }

                ListElementInfo target;
                try
                {
                    // A lookup that throws is treated the same as a name that resolves to nothing,
                    // or to an element that is not a ListElementInfo.
                    target = package.Data.Elements[elementName] as ListElementInfo;
                }
                catch
                {
                    target = null;
                }

                if (target == null)
                {
                    prepError = $"No data source named '{elementName}' in the current project.";
                    return;
                }

                // deriveAsName → edit a clone under a unique name; it is registered
                // as a new data source only after its query ran successfully. The
                // original stays untouched.
                if (!string.IsNullOrWhiteSpace(deriveAsName))
                {
                    var cloned = target.Clone() as ListElementInfo;
                    if (cloned == null)
                    {
                        prepError = "Failed to clone the data source.";
                        return;
                    }

                    // Every element name counts for the uniqueness check, compared without case
                    // as the Elements lookup does.
                    var existingNames = new HashSet<string>(
                        package.Data.Elements.Select(e => e.Name ?? string.Empty),
                        StringComparer.OrdinalIgnoreCase);
                    cloned.Name = MakeUniqueElementName(deriveAsName, existingNames);
                    // Named events reference DataElementInfoName explicitly.
                    foreach (DataEventScriptInfo ev in cloned.Events)
                    {
                        // This is done for every event on the clone, so none of them still names
                        // the source element.
                        ev.DataElementInfoName = cloned.Name;
                    }

                    // The source's tree item is found now, by the original name, so the clone's
                    // node can later be added relative to it through AddDataTreeNode.
                    sourceTreeItem = FindDataTreeItem(MainWindow.Current, elementName);
                    isClone = true;
                    target = cloned;
                }

                var ceInfo = target as ConnectionListElementInfo;
                if (ceInfo != null && !string.IsNullOrEmpty(ceInfo.ConnectionId))
                {
                    // Only connection-bound elements get a connection. Otherwise connectionInfo
                    // stays null, and every supported branch below then fails its connection type
                    // check.
                    connectionInfo = package.Connections?[ceInfo.ConnectionId];
                }

                // Each supported element type requires one matching connection type. Each branch
                // records the current query text, a setter that stores null as an empty string,
                // and a runner that previews through the type's helper using the caller's token.
                if (target is SqlServerNativeListElementInfo sqlElem)
                {
                    if (!(connectionInfo is SqlServerConnectionInfo))
                    {
                        prepError = "Data source has no SQL Server connection bound.";
                        return;
                    }

                    // originalQuery is read before applyQuery runs, and it is the value Rollback
                    // writes back.
                    originalQuery = sqlElem.SQL;
                    applyQuery = q => { sqlElem.SQL = q ?? string.Empty; };
                    runHelper = async () =>
                    {
                        var helper = new SqlServerNativeListElementInfoHelper(sqlElem);
                        await helper.GetPreviewDataAsync(connectionInfo, ct).ConfigureAwait(false);
                        return helper.LastPreviewData?.DataTable;
                    };
                    workElement = sqlElem;
                }
                else if (target is SapListElementInfo sapElem)
                {
                    if (!(connectionInfo is SapDirectRfcConnectionInfo))
                    {
                        prepError = "Data source has no SAP RFC connection bound (Direct RFC required).";
                        return;
                    }

                    originalQuery = sapElem.XqlStatement;
                    applyQuery = q => { sapElem.XqlStatement = q ?? string.Empty; };
                    runHelper = async () =>
                    {
                        var helper = new SapListElementInfoHelper(sapElem);
                        await helper.GetPreviewDataAsync(connectionInfo, ct).ConfigureAwait(false);
                        return helper.LastPreviewData?.DataTable;
                    };
                    workElement = sapElem;
                }
                else if (target is OdbcListElementInfo odbcElem)
                {
                    if (!(connectionInfo is OdbcConnectionInfo))
                    {
                        prepError = "Data source has no Oracle/ODBC connection bound.";
                        return;
                    }

                    originalQuery = odbcElem.Statement;
                    applyQuery = q => { odbcElem.Statement = q ?? string.Empty; };
                    runHelper = async () =>
                    {
                        var helper = new OdbcListElementInfoHelper(odbcElem);
                        await helper.GetPreviewDataAsync(connectionInfo, ct).ConfigureAwait(false);
                        return helper.LastPreviewData?.DataTable;
                    };
                    workElement = odbcElem;
                }
                else
                {
                    // Any other element type is rejected. The message uses its ElementTypeName, or
                    // the CLR type name when that is null.
                    prepError = $"update_datasource_query is not yet supported for elementType '{target.ElementTypeName ?? target.GetType().Name}'.";
                    return;
                }

                // The snapshot copies Name, ElementName, DataType and DefaultValue into new column
                // objects, so it shares no objects with the live collection. Properties other than
                // these four are not carried over.
                originalColumnsSnapshot = workElement.Columns
                    .Select(c => new ListElementColumnInfo
                    {
                        Name = c.Name,
                        ElementName = c.ElementName,
                        DataType = c.DataType,
                        DefaultValue = c.DefaultValue
                    })
                    .ToArray();
                // The new query is written here, inside the UI callback. For an in-place edit the
                // live element therefore already holds newQuery while it runs, and the failure
                // paths below depend on the snapshot to undo it.
                applyQuery(newQuery);
            });

            if (prepError != null)
            {
                return new ActionExecutionResult(Error(prepError).ToJsonString(), "error");
            }

            // Read the new column schema off the preview before committing so a failed query leaves the source untouched.
            try
            {
                // Cancellation through ct surfaces as OperationCanceledException and is handled by
                // the first catch below.
                var dt = await runHelper().ConfigureAwait(false);
                if (dt == null)
                {
                    // A run with no DataTable restores the old query text and columns. For a
                    // clone, this only touches the unregistered copy.
                    Rollback(workElement, applyQuery, originalQuery, originalColumnsSnapshot);
                    return new ActionExecutionResult(Error("Query executed but returned no result set. Saved state kept unchanged.").ToJsonString(), "error");
                }
                TrimPreviewToCap(workElement, dt, 5);

                var newColumns = new List<ListElementColumnInfo>();
                // Result columns map one to one. ColumnName becomes both Name and ElementName, the
                // CLR type goes through TypeExtensions.ToObdenixType, and DefaultValue stays
                // unset. For example, a result with Id (Int32) and Title (String) produces exactly
                // two columns, Id and Title.
                foreach (DataColumn dc in dt.Columns)
                {
                    newColumns.Add(new ListElementColumnInfo
                    {
                        Name = dc.ColumnName,
                        ElementName = dc.ColumnName,
                        DataType = TypeExtensions.ToObdenixType(dc.DataType)
                    });
                }

                string installError = null;
                // For an in-place edit nothing in this callback sets installError, so only the
                // clone path can fail here.
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    workElement.Columns.Clear();
                    foreach (ListElementColumnInfo c in newColumns)
                    {
                        workElement.Columns.Add(c);
                    }

                    // Derived clone → register it in the project and add its tree
                    // node ONLY once execution succeeded; the source query keeps its
                    // original SQL and column schema.
                    if (isClone)
                    {
                        // If AddOrUpdate returns false, the clone is neither registered nor given
                        // a tree node, even though its columns were already replaced.
                        if (!ObdenixProject.Package.Data.Elements.AddOrUpdate(workElement))
                        {
                            installError = "Failed to add the derived data source to the project.";
                            return;
                        }

                        AddDataTreeNode(MainWindow.Current, sourceTreeItem, workElement);
                    }
                });
                if (installError != null)
                {
                    return new ActionExecutionResult(Error(installError).ToJsonString(), "error");
                }

                // Each column's type is reported with its ToString form. For a clone, elementName
                // is the unique name actually given, which can differ from deriveAsName, and
                // created is true only in that case.
                var colsOut = new JsonArray();
                foreach (ListElementColumnInfo c in newColumns)
                {
                    colsOut.Add(new JsonObject { ["name"] = c.Name, ["type"] = c.DataType.ToString() });
                }

                return new ActionExecutionResult(
                    new JsonObject
                    {
                        ["status"] = "ok",
                        ["elementName"] = workElement.Name ?? string.Empty,
                        ["newQuery"] = newQuery,
                        ["columns"] = colsOut,
                        ["rowCount"] = dt.Rows.Count,
                        ["created"] = isClone
                    }.ToJsonString(),
                    "ok");
            }
            catch (OperationCanceledException)
            {
                // Roll back a cancelled run so a half-run query never leaves the
                // model in a broken state. Clones are fresh objects — there is
                // nothing to roll back and the source must stay untouched.
                if (!isClone)
                {
                    Rollback(workElement, applyQuery, originalQuery, originalColumnsSnapshot);
                }
                return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
            }
            catch (Exception ex)
            {
                // Roll back a failed run so a half-run query never leaves the
                // model in a broken state. Clones are fresh objects — there is
                // nothing to roll back and the source must stay untouched.
                if (!isClone)
                {
                    Rollback(workElement, applyQuery, originalQuery, originalColumnsSnapshot);
                }

                // The message tells the caller which outcome applied: for a clone nothing was
                // created, and for an in-place edit the change was undone.
                string rolled = isClone
                    ? "No data source was created; the source was left untouched."
                    : "Query and columns rolled back to the previous saved state.";
                return new ActionExecutionResult(
                    Error($"Query failed: {FlattenExceptionMessage(ex)}. {rolled}").ToJsonString(),
                    "error");
            }
        }

        // Restore a data source's query text and column schema to a snapshot taken
        // before a preview run — used to undo a failed/cancelled
        // update_datasource_query so no half-run SQL survives. Runs on the UI thread
        // like the rest of the model mutation.
        private static void Rollback(ListElementInfo element, Action<string> applyQuery, string originalQuery, ListElementColumnInfo[] originalColumns)
        {
            // With no element there is nothing to restore, and the dispatcher is not called.
            if (element == null)
            {
                return;
            }

            Application.Current?.Dispatcher?.Invoke(() =>
            {
                // applyQuery writes through the type-specific setter captured during preparation.
                // A null originalQuery is restored as an empty string.
                applyQuery?.Invoke(originalQuery ?? string.Empty);
                // A null snapshot leaves the current columns in place instead of emptying them.
                if (originalColumns != null)
                {
                    element.Columns.Clear();
                    foreach (ListElementColumnInfo c in originalColumns)
                    {
                        element.Columns.Add(c);
                    }
                }
            });
        }

        /// <summary>
        /// Turns a DataTable into an "ok" preview object with column names and types and at most
        /// limit rows. Every cell is rendered as a string.
        /// </summary>
        private static JsonObject BuildPreviewPayload(DataTable dt, int limit)
        {
            // A null table gives an empty, successful preview rather than an error.
            if (dt == null)
            {
                return new JsonObject
                {
                    ["status"] = "ok",
                    ["columns"] = new JsonArray(),
                    ["rows"] = new JsonArray(),
                    ["totalCount"] = 0,
                    ["truncated"] = false
                };
            }

            var cols = new JsonArray();
            foreach (DataColumn c in dt.Columns)
            {
                cols.Add(new JsonObject
                {
                    ["name"] = c.ColumnName,
                    ["type"] = c.DataType?.Name ?? "object"
                });
            }

            var rows = new JsonArray();
            int total = dt.Rows.Count;
            // For example, 120 rows with limit 50 give take 50 and truncated true, while 30 rows
            // with limit 50 give take 30 and truncated false.
            int take = Math.Min(total, limit);
            for (int i = 0; i < take; i++)
            {
                var row = dt.Rows[i];
                var arr = new JsonArray();
                foreach (DataColumn c in dt.Columns)
                {
                    var v = row[c];
                    // DBNull and null become JSON null. Every other value goes through ToString,
                    // so numbers and dates arrive as text in the current culture's format.
                    arr.Add(v == DBNull.Value || v == null ? null : JsonValue.Create(v.ToString()));
                }
                rows.Add(arr);
            }

            // totalCount holds the number of rows emitted (take). truncated compares that with the
            // table's full row count.
            return new JsonObject
            {
                ["status"] = "ok",
                ["columns"] = cols,
                ["rows"] = rows,
                ["totalCount"] = take,
                ["truncated"] = total > take
            };
        }

        /// <summary>
        /// Fetches a URL once through a resolved connection and summarizes the body without adding
        /// anything to the project. The format is chosen from the body's first non-blank character.
        /// </summary>
        private static async Task<ActionExecutionResult> InspectRestResponseAsync(AIApiHelper.ClientActionRequest action, CancellationToken ct)
        {
            string url = TryGetString(action, "url");
            if (string.IsNullOrWhiteSpace(url))
            {
                return Wrap(Error("'url' is required."));
            }

            string sourceElementName = TryGetString(action, "sourceElementName");
            // ParseHttpMethod returns an error object or null, and passes the parsed method out
            // through httpMethod.
            var methodError = ParseHttpMethod(TryGetString(action, "httpMethod"), out HttpMethod httpMethod);
            if (methodError != null)
            {
                return Wrap(methodError);
            }

            string body = TryGetString(action, "body");
            // ResolveUrlTarget yields the connection to request through and the path handed to the
            // resource, optionally using the connection of sourceElementName. connectionIsNew goes
            // unused because nothing is stored.
            var targetError = ResolveUrlTarget(url, sourceElementName, out UrlResourceConnectionInfo connection, out string urlPath, out bool connectionIsNew);
            if (targetError != null)
            {
                return Wrap(targetError);
            }

            try
            {
                var resource = BuildRestResource(urlPath, httpMethod, body);
                string raw;
                // The whole body is read into memory, and both the stream and the reader are
                // disposed afterwards.
                using (var stream = await resource.GetStream(ct, connection).ConfigureAwait(false))
                using (var reader = new StreamReader(stream))
                {
                    raw = await reader.ReadToEndAsync().ConfigureAwait(false);
                }

                // 512 * 1000 is 512,000 characters. A longer body is cut to that length before
                // summarizing, and a note reports the cut.
                const int maxChars = 512 * 1000;
                bool shortened = raw.Length > maxChars;
                if (shortened)
                {
                    raw = raw.Substring(0, maxChars);
                }

                // Only the leading character decides the format: "{" or "[" means JSON, "<" means
                // XML, and anything else, an empty body included, goes to the CSV summarizer.
                string probe = raw.TrimStart();
                JsonObject summary;
                if (probe.StartsWith("{", StringComparison.Ordinal) || probe.StartsWith("[", StringComparison.Ordinal))
                {
                    summary = SummarizeJsonResponse(raw);
                }
                else if (probe.StartsWith("<", StringComparison.Ordinal))
                {
                    summary = SummarizeXmlResponse(raw);
                }
                else
                {
                    summary = SummarizeCsvResponse(raw);
                }

                // status and url are written onto the summarizer's object, replacing any keys of
                // the same name it returned.
                summary["status"] = "ok";
                summary["url"] = url;
                if (shortened)
                {
                    summary["note"] = $"Response longer than {maxChars} chars — the summary covers the first part only.";
                }
                return new ActionExecutionResult(summary.ToJsonString(), "ok");
            }
            catch (OperationCanceledException)
            {
                return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
            }
            catch (Exception ex)
            {
                return Wrap(Error($"Failed to fetch '{url}': {FlattenExceptionMessage(ex)}"));
            }
        }

        /// <summary>
        /// Creates a REST-backed list data source of kind json, xml or csv, previews it, then
        /// registers it and adds a tree node. The order is: validate the inputs, snapshot the
        /// existing names, build the resource and element, bind the connection on the UI thread,
        /// preview, install on the UI thread. Every failure path after validation passes
        /// registeredConnectionId to RollbackRestConnection.
        /// </summary>
        private static async Task<ActionExecutionResult> CreateRestDataSourceAsync(AIApiHelper.ClientActionRequest action, CancellationToken ct)
        {
            // kind is trimmed and lower-cased, so " JSON " is accepted. A missing kind stays null
            // and is rejected.
            string kind = TryGetString(action, "kind")?.Trim().ToLowerInvariant();
            if (kind != "json" && kind != "xml" && kind != "csv")
            {
                return Wrap(Error("'kind' is required: one of 'json', 'xml', 'csv'."));
            }

            string url = TryGetString(action, "url");
            if (string.IsNullOrWhiteSpace(url))
            {
                return Wrap(Error("'url' is required."));
            }

            string sourceElementName = TryGetString(action, "sourceElementName");
            string suggestedName = TryGetString(action, "suggestedName");
            var methodError = ParseHttpMethod(TryGetString(action, "httpMethod"), out HttpMethod httpMethod);
            if (methodError != null)
            {
                return Wrap(methodError);
            }

            string body = TryGetString(action, "body");
            var targetError = ResolveUrlTarget(url, sourceElementName, out UrlResourceConnectionInfo connection, out string urlPath, out bool connectionIsNew);
            if (targetError != null)
            {
                return Wrap(targetError);
            }

            // Existing names are captured once, before any element is built, and only
            // MakeUniqueElementName uses them.
            var existingNames = SnapshotElementNames(out string enumError);
            if (enumError != null)
            {
                return Wrap(Error(enumError));
            }

            // This stays null unless a new connection receives an id below. Rollback calls for a
            // reused connection, or calls made before binding, therefore receive null.
            string registeredConnectionId = null;
            try
            {
                var resource = BuildRestResource(urlPath, httpMethod, body);
                ResourceBasedReloadableListElementInfo element;
                List<ListElementColumnInfo> fixedColumns = null;
                Func<CancellationToken, Task> getPreviewData;
                Func<DataTable> getPreviewTable;
                string defaultName;

                // Each case yields an element, a preview call and a table getter bound to the
                // kind's helper, plus the base name used when suggestedName is blank.
                switch (kind)
                {
                    case "json":
                    {
                        // An absent jsonPath leaves JPath empty.
                        var jsonElement = new JSonListElementInfo { JPath = TryGetString(action, "jsonPath") ?? string.Empty };
                        var helper = new JsonListElementInfoHelper(jsonElement, connection);
                        element = jsonElement;
                        getPreviewData = helper.GetPreviewDataAsync;
                        getPreviewTable = () => helper.LastPreviewData?.DataTable;
                        defaultName = "Json";
                        break;
                    }
                    case "xml":
                    {
                        string xmlPath = TryGetString(action, "xmlElementPath");
                        if (string.IsNullOrWhiteSpace(xmlPath))
                        {
                            // This returns before any connection is bound, so no rollback call is
                            // needed.
                            return Wrap(Error("'xmlElementPath' (the XPath selecting the repeating elements, e.g. '//item') is required for kind 'xml' — inspect_rest_response suggests candidates."));
                        }

                        // The XML columns are discovered before the preview by reading the
                        // resource through the connection with the given XPath and the optional
                        // columns array. Any error returned ends the action.
                        var (xmlError, columns) = await DiscoverXmlColumnsAsync(resource, connection, xmlPath, TryGetStringArray(action, "columns"), ct).ConfigureAwait(false);
                        if (xmlError != null)
                        {
                            return Wrap(xmlError);
                        }

                        var xmlElement = new XmlListElementInfo { ElementName = xmlPath };
                        foreach (var c in columns)
                        {
                            xmlElement.Columns.Add(c);
                        }

                        // A non-null fixedColumns marks the XML case, and these columns are
                        // written back after the preview.
                        fixedColumns = columns;
                        var helper = new XmlListElementInfoHelper(xmlElement, connection);
                        element = xmlElement;
                        getPreviewData = helper.GetPreviewDataAsync;
                        getPreviewTable = () => helper.LastPreviewData?.DataTable;
                        defaultName = "Xml";
                        break;
                    }
                    default:
                    {
                        var delimiterError = ParseDelimiter(TryGetString(action, "delimiter"), out char delimiter);
                        if (delimiterError != null)
                        {
                            return Wrap(delimiterError);
                        }

                        var csvElement = new CsvListElementInfo
                        {
                            Delimiter = delimiter,
                            FirstRowContainsColumns = TryGetBool(action, "firstRowContainsColumns") ?? true
                        };
                        var helper = new CsvListElementInfoHelper(csvElement, connection);
                        element = csvElement;
                        getPreviewData = helper.GetPreviewDataAsync;
                        getPreviewTable = () => helper.LastPreviewData?.DataTable;
                        defaultName = "Csv";
                        break;
                    }
                }

                // For example, kind csv with a blank suggestedName uses "Csv" as the base, which
                // is then made unique against the snapshot.
                element.Name = MakeUniqueElementName(string.IsNullOrWhiteSpace(suggestedName) ? defaultName : suggestedName, existingNames);
                element.MaxItems = "0";
                element.Resource = resource;

                RunOnUiThread(() =>
                {
                    if (connectionIsNew)
                    {
                        // A new connection is named after the element plus the local date, and its
                        // id is derived from the element name. The id is kept so the failure paths
                        // can pass it on.
                        connection.Name = $"{element.Name} ({DateTime.Now:yyyy-MM-dd})";
                        connection.Id = ConnectionManagerHelper.CreateUniqueIdFromString(element.Name);
                        registeredConnectionId = connection.Id;
                    }

                    // The resource and the element are bound to the connection whether it is new
                    // or reused.
                    resource.Connection = connection;
                    element.ConnectionId = connection.Id;
                });

                await getPreviewData(ct).ConfigureAwait(false);
                var dt = getPreviewTable();
                // A table with zero columns counts as a failed read, just like no table. The
                // message adds a hint for the kind, such as a jsonPath that does not point at an
                // array of objects.
                if (dt == null || dt.Columns.Count == 0)
                {
                    RollbackRestConnection(registeredConnectionId);
                    return Wrap(Error($"The {kind.ToUpperInvariant()} read returned no columns — " +
                                      (kind == "json" ? "the jsonPath may not point at an array of objects." :
                                       kind == "xml" ? "the xmlElementPath may not match any elements." :
                                       "the response may not be CSV or the delimiter is wrong.") +
                                      " Use inspect_rest_response to check the structure. Nothing was created."));
                }
                TrimPreviewToCap(element, dt, 5);

                string elementJson = null;
                string installError = null;
                RunOnUiThread(() =>
                {
                    try
                    {
                        if (fixedColumns != null) // XML: the discovered schema is fixed — keep it regardless of what the sampling read returned
                        {
                            element.Columns.Clear();
                            foreach (var c in fixedColumns)
                            {
                                element.Columns.Add(c);
                            }
                        }

                        // A false result becomes installError, and the connection rollback runs
                        // after this callback has returned.
                        if (!ObdenixProject.Package.Data.Elements.AddOrUpdate(element))
                        {
                            installError = "Failed to add the new data source to the project.";
                            return;
                        }

                        // A null parent item is passed, since this source is not derived from an
                        // existing tree node.
                        AddDataTreeNode(MainWindow.Current, null, element);
                        try
                        {
                            elementJson = JsonHelper.SerializeObject(element, false);
                        }
                        catch
                        {
                            // Serialization is best-effort — the element still exists.
                        }
                    }
                    catch (Exception installEx)
                    {
                        // Exceptions in the install are captured into installError instead of
                        // escaping RunOnUiThread, so they reach the connection rollback below.
                        installError = $"Install failed: {installEx.Message}";
                    }
                });

                if (installError != null)
                {
                    RollbackRestConnection(registeredConnectionId);
                    return Wrap(Error(installError));
                }

                // Columns are read from element.Columns after install. For XML these are the
                // discovered columns, and for JSON and CSV they are whatever the preview left on
                // the element.
                var colsOut = new JsonArray();
                foreach (var c in element.Columns)
                {
                    colsOut.Add(new JsonObject { ["name"] = c.Name ?? string.Empty, ["type"] = c.DataType.ToString() });
                }

                var ok = new JsonObject
                {
                    ["status"] = "ok",
                    ["elementName"] = element.Name ?? string.Empty,
                    ["kind"] = kind,
                    ["url"] = url,
                    ["columns"] = colsOut,
                    ["rowCount"] = dt.Rows.Count
                };
                // An empty result is still a success, because the columns come from the response
                // structure.
                if (dt.Rows.Count == 0)
                {
                    ok["note"] = "The endpoint currently returns no rows — columns come from the response structure.";
                }
                if (elementJson != null)
                {
                    ok["dataElementJson"] = elementJson; // the serialized data source model
                }
                return new ActionExecutionResult(ok.ToJsonString(), "ok");
            }
            catch (OperationCanceledException)
            {
                // Cancellation at any point in the try, the preview included, passes the recorded
                // id to the connection rollback.
                RollbackRestConnection(registeredConnectionId);
                return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
            }
            catch (Exception ex)
            {
                // Any other failure in the try also passes the recorded id on, and the message
                // says that nothing was created.
                RollbackRestConnection(registeredConnectionId);
                return Wrap(Error($"Failed to create the {kind} data source on '{url}': {FlattenExceptionMessage(ex)} Nothing was created."));
            }
        }

        /// <summary>
        /// Builds a URL resource for the given path, HTTP method and optional body,
        /// carrying the default headers.
        /// </summary>
        private static UrlResourceInfo BuildRestResource(string urlPath, HttpMethod httpMethod, string body)
        {
            var resource = new UrlResourceInfo
            {
                ID = string.Empty,
                UrlPath = urlPath,
                HttpMethod = httpMethod
            };
            // An empty or null body leaves Body as UrlResourceInfo initializes it.
            if (!string.IsNullOrEmpty(body))
            {
                resource.Body = body;
            }
            // Each default header is stored through the indexer with UserEditableHeader.Full,
            // replacing any existing entry with the same key.
            foreach (var kv in UrlResourceInfo.DefaultHeaders)
            {
                resource.Headers[kv.Key] = new Tuple<string, UserEditableHeader>(kv.Value, UserEditableHeader.Full);
            }
            return resource;
        }
    }
}
