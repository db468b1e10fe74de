/*
 * Three MCP client actions that work on the Designer's loaded project: listing the sources a
 * remote Obdenix Box exposes, creating a new box data source from an existing one, and previewing
 * a query data source's first rows. Each handler first checks its parameters, then reads or
 * changes project objects inside RunOnUiThread, passing results out through captured locals and an
 * error string. Remote calls run off the UI thread with ConfigureAwait(false), and any change to
 * the project goes back through the UI thread. Every outcome becomes an ActionExecutionResult: a
 * JSON body with a status of "ok", "error" or "cancelled".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers;

/// <summary>
/// Designer-side handlers for the MCP client actions. They work directly on
/// the project that is currently loaded in the Designer.
/// </summary>
internal static partial class ClientActionExecutor
{
    /// <summary>
    /// Looks up the named data source, takes its remote device, and returns each exposed source's
    /// name, type and data source type as JSON. The project is only read, never changed.
    /// </summary>
    private static async Task<ActionExecutionResult> BrowseObdenixBoxSourcesAsync(AIApiHelper.ClientActionRequest action, CancellationToken ct)
    {
        // A missing or blank elementName fails here, before the UI thread is touched.
        string elementName = TryGetString(action, "elementName");
        if (string.IsNullOrWhiteSpace(elementName))
        {
            return new ActionExecutionResult(Error("'elementName' is required.").ToJsonString(), "error");
        }

        // Resolve the source element and its remote Obdenix Box.
        // Nothing is mutated and nothing is installed. This tool is a dry
        // run (no project change).
        ObdenixDevice device = null;
        // The UI-thread lambda cannot return a value, so it reports through prepError and device.
        // A non-null prepError means device was never set.
        string prepError = null;
        // prepError is read as soon as this call returns, so the code relies on the lambda having
        // finished by then.
        RunOnUiThread(() =>
        {
            var pkg = ObdenixProject.Package;
            if (pkg?.Data?.Elements == null)
            {
                prepError = "No project is currently loaded.";
                return;
            }
            ListElementInfo source;
            // A lookup that throws is treated like a miss. A missing name and an element that is
            // not a ListElementInfo both get the "No data source named" error below.
            try { source = pkg.Data.Elements[elementName] as ListElementInfo; }
            catch { source = null; }

            if (source == null)
            {
                prepError = $"No data source named '{elementName}' in the current project.";
                return;
            }
            // The error names the actual element type, using the type's class name when
            // ElementTypeName is null.
            if (source is not ObdenixDsListElementInfo obdenixSource)
            {
                prepError = $"Data source '{elementName}' is not a Obdenix Box data source " +
                            $"(got '{source.ElementTypeName ?? source.GetType().Name}'). " +
                            $"browse_obdenix_box_sources only works on ObdenixDsListElementInfo.";
                return;
            }
            // Without a device there is nothing to query. This is checked on the UI thread so the
            // remote call below always gets a device.
            if (obdenixSource.Device == null)
            {
                prepError = $"Obdenix Box data source '{elementName}' has no remote box configured.";
                return;
            }
            // Only the device is needed for the discovery call.
            device = obdenixSource.Device;
        });

        if (prepError != null)
        {
            return new ActionExecutionResult(Error(prepError).ToJsonString(), "error");
        }

        try
        {
            // This is the only remote call. Cancellation through ct lands in the
            // OperationCanceledException handler.
            var discovered = await DeviceHelper.GetExposedDataSourcesAsync(device, ct).ConfigureAwait(false);
            // A null response counts as an empty list, so the result is still "ok" with
            // sourceCount 0 and an empty sources array.
            var sources = discovered?.ExposedDataSources ?? Array.Empty<ObdenixApiDataSource>();

            var arr = new JsonArray();
            foreach (var src in sources)
            {
                // Null names and types become empty strings so every entry has the same three
                // keys.
                arr.Add(new JsonObject
                {
                    ["name"] = src.Name ?? string.Empty,
                    ["type"] = src.Type ?? string.Empty,
                    ["dataSourceType"] = src.DataSourceType.ToString(),
                });
            }
            // sourceCount always equals the number of entries in the sources array.
            return new ActionExecutionResult(new JsonObject
            {
                ["status"] = "ok",
                ["elementName"] = elementName,
                ["sourceCount"] = sources.Length,
                ["sources"] = arr,
            }.ToJsonString(), "ok");
        }
        catch (OperationCanceledException)
        {
            // Cancellation is reported with its own status, not as an error.
            return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
        }
        catch (Exception ex)
        {
            // Any other failure, including one raised by the remote call, is turned into a single
            // error message.
            return new ActionExecutionResult(
                Error("Failed to browse the Obdenix Box: " + FlattenExceptionMessage(ex)).ToJsonString(),
                "error");
        }
    }

    /// <summary>
    /// Clones an existing Obdenix Box source, points the clone at the chosen sources, reads its
    /// columns from the box, then adds it to the project beside the original. A failure before the
    /// install step adds nothing.
    /// </summary>
    private static async Task<ActionExecutionResult> CreateObdenixBoxDataSourceAsync(AIApiHelper.ClientActionRequest action, CancellationToken ct)
    {
        // ── Resolve the parameters ──
        string sourceName = TryGetString(action, "sourceElementName");
        // Checked before anything else so a bad request never touches the project.
        if (string.IsNullOrWhiteSpace(sourceName))
        {
            return new ActionExecutionResult(Error("'sourceElementName' is required.").ToJsonString(), "error");
        }
        // Parsing ignores case, so "list" and "LIST" both give the same enum value.
        if (!Enum.TryParse<ObdenixDataSourceType>(TryGetString(action, "dataSourceType"), ignoreCase: true, out var dataSourceType))
        {
            return new ActionExecutionResult(Error("'dataSourceType' must be 'List' or 'Variable'.").ToJsonString(), "error");
        }

        // Becomes the clone's DataSources list and is also used as the column query's source list,
        // so both refer to the same entries.
        var chosen = new ObdenixApiDataSourceCollection();
        // If params is not a JSON object, chosen stays empty and the request fails with the
        // 'sources' error.
        if (action.Params.ValueKind == JsonValueKind.Object)
        {
            if (action.Params.TryGetProperty("sources", out var sourcesEl) && sourcesEl.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in sourcesEl.EnumerateArray())
                {
                    // Non-object entries and entries without a name are skipped. A missing or
                    // blank type falls back to "ObdenixList". Duplicate entries are kept as
                    // given.
                    if (item.ValueKind != JsonValueKind.Object) continue;
                    // A name given as a number or other non-string value is treated as missing,
                    // and the entry is skipped.
                    string srcName = item.TryGetProperty("name", out var n) && n.ValueKind == JsonValueKind.String ? n.GetString() : null;
                    string srcType = item.TryGetProperty("type", out var t) && t.ValueKind == JsonValueKind.String ? t.GetString() : null;
                    if (!string.IsNullOrWhiteSpace(srcName))
                    {
                        chosen.Add(new ObdenixApiDataSource { Name = srcName, Type = string.IsNullOrWhiteSpace(srcType) ? "ObdenixList" : srcType });
                    }
                }
            }
        }
        // Also reached when sources is absent, not an array, or holds only entries that were
        // skipped.
        if (chosen.Count == 0)
        {
            return new ActionExecutionResult(Error("'sources' must contain at least one { name, type } entry.").ToJsonString(), "error");
        }

        // Optional. It is only used as the base for the new element's name.
        string suggestedName = TryGetString(action, "suggestedName");

        // ── Resolve + clone the source on the UI thread ──
        ObdenixDsListElementInfo clone = null;
        ObdenixDevice device = null;
        string prepError = null;
        // Kept so the new tree node can be placed by the original's node once the element is
        // installed.
        TreeViewBaseItem sourceTreeItem = null;
        RunOnUiThread(() =>
        {
            var pkg = ObdenixProject.Package;
            if (pkg?.Data?.Elements == null)
            {
                prepError = "No project is currently loaded.";
                return;
            }
            ListElementInfo source;
            try { source = pkg.Data.Elements[sourceName] as ListElementInfo; }
            catch { source = null; }
            if (source == null)
            {
                prepError = $"No data source named '{sourceName}' in the current project.";
                return;
            }
            if (source is not ObdenixDsListElementInfo obdenixSource)
            {
                prepError = $"Data source '{sourceName}' is not a Obdenix Box data source " +
                            $"(got '{source.ElementTypeName ?? source.GetType().Name}'). " +
                            $"create_obdenix_box_datasource only works on ObdenixDsListElementInfo.";
                return;
            }
            if (obdenixSource.Device == null)
            {
                prepError = $"Obdenix Box data source '{sourceName}' has no remote box configured.";
                return;
            }
            // The clone keeps the original's device, settings, events and columns. Its name,
            // events, sources and columns are changed below.
            var cloned = obdenixSource.Clone() as ObdenixDsListElementInfo;
            // The clone is checked again because Clone's result is cast with as, which gives null
            // for any other type.
            if (cloned == null)
            {
                prepError = "Failed to clone the Obdenix Box data source.";
                return;
            }

            // Mint a unique name on the clone.
            var existingNames = new HashSet<string>(
                pkg.Data.Elements.Select(e => e.Name ?? string.Empty),
                StringComparer.OrdinalIgnoreCase);
            // Names are compared without case against every element, as the Elements lookup does. A
            // blank suggestedName falls back to the first chosen source's name, e.g. sources [A,
            // B] give the base name "A".
            string baseName = string.IsNullOrWhiteSpace(suggestedName) ? chosen[0].Name : suggestedName;
            // Example: with suggestedName blank and chosen [A, B], the base is "A", which
            // MakeUniqueElementName checks against existingNames.
            cloned.Name = MakeUniqueElementName(baseName, existingNames);

            // Re-point the cloned events at the new element name, so they
            // don't keep referring to the original element.
            foreach (var ev in cloned.Events)
            {
                // Each event gets the final unique name, which is why this loop runs after the
                // name is set.
                ev.DataElementInfoName = cloned.Name;
            }

            // Apply the requested source(s) + variable type.
            cloned.DataSources = chosen;
            // Together with DataSources set above, this decides what the column query below asks
            // the box for.
            cloned.DataSourceType = dataSourceType;

            // The outer locals are set only after every check has passed, so a prepError return
            // leaves clone, device and sourceTreeItem null.
            clone = cloned;
            device = obdenixSource.Device;
            // The tree lookup uses the original's name, not the clone's.
            sourceTreeItem = FindDataTreeItem(MainWindow.Current, sourceName);
        });

        if (prepError != null)
        {
            return new ActionExecutionResult(Error(prepError).ToJsonString(), "error");
        }

        // ── Introspect + install ──
        try
        {
            // 1) Columns: query the remote Obdenix Box FIRST. If this fails
            //    nothing has been installed, so there is no half-created
            //    element to clean up.
            var dt = await DeviceHelper.GetObdenixListDataSourceContentAsync(device, chosen, dataSourceType, maxRows: 5, ct)
                                       .ConfigureAwait(false);
            // An empty or null table ends the request here. The clone was never added to the
            // project and is simply dropped.
            if (dt == null || dt.Columns.Count == 0)
            {
                return new ActionExecutionResult(Error(
                    "The remote box returned no columns for the chosen source(s) — nothing was created.").ToJsonString(), "error");
            }

            // 2) Build the column infos (off-thread, pure).
            var newColumns = new List<ListElementColumnInfo>();
            // Each returned column becomes a column info whose Name and ElementName are both the
            // column name, with its .NET type mapped by ToObdenixType.
            foreach (DataColumn dataColumn in dt.Columns)
            {
                newColumns.Add(new ListElementColumnInfo
                {
                    Name = dataColumn.ColumnName,
                    ElementName = dataColumn.ColumnName,
                    DataType = dataColumn.DataType.ToObdenixType(),
                });
            }

            // 3) Install on the UI thread: seed the preview, swap the column
            //    collection, AddOrUpdate into the catalog, then add the
            //    tree item.
            string elementJson = null;
            string installError = null;
            RunOnUiThread(() =>
            {
                try
                {
                    // The preview is seeded with the same cap of 5 used as maxRows in the column
                    // query.
                    TrimPreviewToCap(clone, dt, cap: 5);

                    // Removes the columns copied from the original so the clone holds only the
                    // columns the box just returned.
                    clone.Columns.Clear();
                    foreach (var col in newColumns) clone.Columns.Add(col);

                    // AddOrUpdate reporting false is treated as failure, and the tree node is then
                    // not added.
                    if (!ObdenixProject.Package.Data.Elements.AddOrUpdate(clone))
                    {
                        installError = "Failed to add the new data source to the project.";
                        return;
                    }

                    // The tree node is added only after the element is in the catalog.
                    AddDataTreeNode(MainWindow.Current, sourceTreeItem, clone);

                    // A serialization failure only drops dataElementJson from the result. The
                    // creation still reports "ok".
                    try { elementJson = JsonHelper.SerializeObject(clone, false); }
                    catch { /* non-fatal */ }
                }
                catch (Exception inst)
                {
                    // Any exception during install is reported as an error using the exception's
                    // own message.
                    installError = "Install failed: " + inst.Message;
                }
            });

            if (installError != null)
            {
                return new ActionExecutionResult(Error(installError).ToJsonString(), "error");
            }

            // Built from newColumns, so the reported columns match what was installed, with types
            // as their enum names.
            var colArr = new JsonArray();
            foreach (var col in newColumns)
            {
                colArr.Add(new JsonObject
                {
                    ["name"] = col.Name ?? string.Empty,
                    ["type"] = col.DataType.ToString(),
                });
            }

            // elementName is the clone's final, possibly changed name, so callers should use it
            // rather than the name they suggested.
            var resultObj = new JsonObject
            {
                ["status"] = "ok",
                ["elementName"] = clone.Name ?? string.Empty,
                ["dataSourceType"] = dataSourceType.ToString(),
                ["columns"] = colArr,
                ["rowCount"] = dt.Rows.Count,
                ["created"] = true,
            };
            if (elementJson != null) resultObj["dataElementJson"] = elementJson;

            return new ActionExecutionResult(resultObj.ToJsonString(), "ok");
        }
        catch (OperationCanceledException)
        {
            // If cancellation reaches here, the install step has not run.
            return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
        }
        catch (Exception ex)
        {
            // Covers failures in the column query and in building column infos. Both happen before
            // install.
            return new ActionExecutionResult(
                Error("Failed to read from the Obdenix Box: " + FlattenExceptionMessage(ex) +
                      ". Nothing was created.").ToJsonString(),
                "error");
        }
    }

    /// <summary>
    /// Fetches up to 5 preview rows from a SQL Server, SAP or ODBC list data source. An optional
    /// overrideQuery temporarily replaces the element's query and is restored in the finally block.
    /// </summary>
    private static async Task<ActionExecutionResult> RunQueryPreviewAsync(AIApiHelper.ClientActionRequest action, CancellationToken ct)
    {
        string elementName = TryGetString(action, "elementName");
        if (string.IsNullOrWhiteSpace(elementName))
        {
            return new ActionExecutionResult(Error("'elementName' is required.").ToJsonString(), "error");
        }

        // Null means no override. Any other value, including an empty string, replaces the query.
        string overrideQuery = TryGetString(action, "overrideQuery");

        // ── UI-thread lookup: find element + its connection ──
        ListElementInfo element = null;
        ConnectionManager.ConnectionInfo connectionInfo = null;
        string originalQuery = null;
        // Despite its name, this holds any lookup error, not only override errors.
        string overrideError = null;
        RunOnUiThread(() =>
        {
            var pkg = ObdenixProject.Package;
            if (pkg?.Data?.Elements == null)
            {
                overrideError = "No project is currently loaded.";
                return;
            }
            // As in the other handlers, a lookup that throws or returns a non-list element ends up
            // as "not found" below.
            try { element = pkg.Data.Elements[elementName] as ListElementInfo; }
            catch { element = null; }

            if (element == null)
            {
                overrideError = $"No data source named '{elementName}' in the current project.";
                return;
            }

            // Resolve connection — only ConnectionListElementInfo subclasses
            // hold a ConnectionId we can look up in the project's connections.
            if (element is ConnectionListElementInfo connElem &&
                !string.IsNullOrEmpty(connElem.ConnectionId))
            {
                // A null Connections collection leaves connectionInfo null, which the type checks
                // below reject.
                connectionInfo = pkg.Connections?[connElem.ConnectionId];
            }

            // If overrideQuery was passed, mutate the query on the resolved
            // element BEFORE we hand it to the helper. Restore in finally.
            if (overrideQuery != null)
            {
                // Only these three element types have their query swapped. For other types
                // originalQuery stays null, and the finally block restores nothing.
                switch (element)
                {
                    case SqlServerNativeListElementInfo sqlInfo:
                        originalQuery = sqlInfo.SQL;
                        sqlInfo.SQL = overrideQuery;
                        break;
                    case SapListElementInfo sapInfo:
                        originalQuery = sapInfo.XqlStatement;
                        sapInfo.XqlStatement = overrideQuery;
                        break;
                    case OdbcListElementInfo odbcInfo:
                        originalQuery = odbcInfo.Statement;
                        odbcInfo.Statement = overrideQuery;
                        break;
                }
            }
        });

        if (overrideError != null)
        {
            return new ActionExecutionResult(Error(overrideError).ToJsonString(), "error");
        }

        try
        {
            // The element's type chooses both the connection type required and the helper class
            // used.
            if (element is SqlServerNativeListElementInfo sqlElem)
            {
                // The preview needs a SQL Server connection.
                if (connectionInfo is not ConnectionManager.SqlServerConnectionInfo)
                {
                    return new ActionExecutionResult(
                        Error("Data source has no SQL Server connection bound.").ToJsonString(),
                        "error");
                }

                // The helper runs the element's current query, which is the override if one was
                // set above.
                var helper = new ElementInfoHelpers.SqlServerNativeListElementInfoHelper(sqlElem);
                await helper.GetPreviewDataAsync(connectionInfo, ct).ConfigureAwait(false);
                // LastPreviewData may be null, so dt can be null when passed to the trim and
                // payload builders.
                var dt = helper.LastPreviewData?.DataTable;

                // Trim to 5 rows BEFORE serializing, so the agent gets a
                // consistent envelope shape regardless of result size.
                TrimPreviewToCap(sqlElem, dt, cap: 5);
                var payload = BuildPreviewPayload(dt, limit: 5);
                // The result status follows the payload's own "status" field, and is "ok" when
                // that field is missing.
                return new ActionExecutionResult(payload.ToJsonString(), payload["status"]?.GetValue<string>() ?? "ok");
            }

            if (element is SapListElementInfo sapElem)
            {
                // SAP preview needs a Direct RFC connection.
            if (connectionInfo is not ConnectionManager.SapDirectRfcConnectionInfo)
{
    // This check runs inside the try, so returning here still runs the finally block and restores
    // an overridden XQL statement.
    return new ActionExecutionResult(
        Error("Data source has no SAP RFC connection bound (Direct RFC required for preview).").ToJsonString(),"error");
}
                // Same steps as the SQL Server branch, using the SAP helper.
                var helper = new ElementInfoHelpers.SapListElementInfoHelper(sapElem);
                await helper.GetPreviewDataAsync(connectionInfo, ct).ConfigureAwait(false);
                var dt = helper.LastPreviewData?.DataTable;

                TrimPreviewToCap(sapElem, dt, cap: 5);
                var payload = BuildPreviewPayload(dt, limit: 5);
                return new ActionExecutionResult(payload.ToJsonString(), payload["status"]?.GetValue<string>() ?? "ok");
            }

            // The ODBC connection check is the same for every element of this type.
            if (element is OdbcListElementInfo odbcElem)
            {
                // Oracle and ODBC data sources both use an ODBC connection.
                if (connectionInfo is not ConnectionManager.OdbcConnectionInfo)
                {
                    return new ActionExecutionResult(
                        Error("Data source has no Oracle/ODBC connection bound.").ToJsonString(),
                        "error");
                }

// Same steps as the other branches, using the ODBC helper and an ODBC connection.
var helper = new ElementInfoHelpers.OdbcListElementInfoHelper(odbcElem);
await helper.GetPreviewDataAsync(connectionInfo, ct).ConfigureAwait(false);
var dt = helper.LastPreviewData?.DataTable;

TrimPreviewToCap(odbcElem, dt, cap: 5);
var payload = BuildPreviewPayload(dt, limit: 5);
return new ActionExecutionResult(payload.ToJsonString(), payload["status"]?.GetValue<string>() ?? "ok");
            }

            // Other element types are not supported.
            return new ActionExecutionResult(
                Error($"run_query_preview is not yet supported for elementType '{element.ElementTypeName ?? element.GetType().Name}'. " +
                      $"SQL Server, SAP RFC, Oracle, and ODBC are implemented; other types follow.").ToJsonString(),
                "error");
        }
        catch (OperationCanceledException)
        {
            // Cancellation still passes through finally, so an overridden query is restored.
            return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
        }
        catch (Exception ex)
        {
            // Any other failure also restores the query before this error is returned.
            return new ActionExecutionResult(
                Error($"Query preview failed: {FlattenExceptionMessage(ex)}").ToJsonString(),
                "error");
        }
        finally
        {
            // Restore the user's original SQL/XQL/Statement on the element.
            if (originalQuery != null)
            {
                // The override was applied only after a successful lookup, and every later exit
                // goes through this block, so the element is restored on the UI thread on every
                // path.
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    if (element is SqlServerNativeListElementInfo sqlInfo)
                    {
                        sqlInfo.SQL = originalQuery;
                    }
                    else if (element is SapListElementInfo sapInfo)
                    {
                        sapInfo.XqlStatement = originalQuery;
                    }
                    else if (element is OdbcListElementInfo odbcInfo)
                    {
                        odbcInfo.Statement = originalQuery;
                    }
                });
            }
        }
    }
}
