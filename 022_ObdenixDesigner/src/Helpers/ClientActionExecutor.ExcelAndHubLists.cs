using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Task = System.Threading.Tasks.Task;

namespace Obdenix.Designer.Helpers;

/// <summary>
/// Executes client-side actions requested through the AI API.
/// Caller owns the per-action timeout (cancelToken).
/// </summary>
internal static partial class ClientActionExecutor
{
    /// <summary>
    /// Creates an Excel data source from an existing one: resolve the ExcelListElementInfo element by name,
    /// switch its worksheet/range, re-discover the columns through the element's helper (GetPreviewData),
    /// and — by default — install the refreshed element as a NEW element beside the source.
    ///
    /// Default (replaceSource=false): the source is cloned, the clone is renamed (suggestedName, else the
    /// worksheet name — uniquified against existing names), its data events are rebound, the sheet/columns
    /// are discovered on the CLONE, and only on success is the clone added to the project and given a tree
    /// node. On failure the source stays unchanged.
    ///
    /// replaceSource=true: the source element is refreshed in place and, on failure, restored to its prior state.
    ///
    /// Threading: the lookup/clone and the final install run on the UI thread.
    /// </summary>
    private static async Task<ActionExecutionResult> CreateExcelDataSourceAsync(
        AIApiHelper.ClientActionRequest action, CancellationToken ct)
    {
        var sourceName = TryGetString(action, "sourceElementName");
        if (string.IsNullOrWhiteSpace(sourceName))
            return new ActionExecutionResult(Error("'sourceElementName' is required.").ToJsonString(), "error");
        var worksheetName = TryGetString(action, "worksheetName");
        if (string.IsNullOrWhiteSpace(worksheetName))
            return new ActionExecutionResult(Error("'worksheetName' is required.").ToJsonString(), "error");

        var suggestedName = TryGetString(action, "suggestedName");
        var columnNamesInFirstRow = TryGetBool(action, "columnNamesInFirstRow") ?? true;
        var range = TryGetString(action, "range"); // null/empty = keep Excel's "used range" auto-detection
        var replaceSource = TryGetBool(action, "replaceSource") ?? false;

        // ---- 1. Find the source ExcelListElementInfo, switch worksheet/range, snapshot for rollback.
        ExcelListElementInfo workElement = null;     // the element we discover columns on (clone when replaceSource=false)
        ConnectionInfo connection = null;
        string prepError = null;
        var isClone = false;                          // true → install `workElement` as a NEW element
        Core.TreeViewBaseItem sourceTreeItem = null;   // source's tree node (clone nests under it), if visible
        // Rollback snapshot (replaceSource=true path only, captured after the prep)
        string origSheet = null, origRange = null;
        var origHeader = true;
        ListElementColumnInfo[] origColumns = null;
        // Deep copies of the columns, taken before line 112 changes anything. RollbackExcel clears
        // the column collection and refills it from this array, so it must not share the instances
        // that the refresh replaces.
        RunOnUiThread(() =>
        {
            var package = ObdenixProject.Package;
            if (package?.Data?.Elements == null) { prepError = "No project is currently loaded."; return; }
            ListElementInfo found;
            // The indexer is wrapped in a catch so that a lookup that throws on a missing name
            // gives the same "no data source" error as a null or non-list result.
            try { found = package.Data.Elements[sourceName] as ListElementInfo; }
            catch { found = null; }
            if (found == null) { prepError = $"No data source named '{sourceName}' in the current project."; return; }
            if (found is not ExcelListElementInfo excel)
            {
                prepError = $"Data source '{sourceName}' is not an Excel data source (got '{found.ElementTypeName ?? found.GetType().Name}'). " +
                            "create_excel_datasource only works on ExcelListElementInfo.";
                return;
            }

            if (replaceSource)
            {
                // Explicit replace: operate on the source element itself, remember how to undo on failure
                workElement = excel;
                origSheet = excel.WorkSheetName;
                origRange = excel.Range;
                origHeader = excel.ColumnNamesInFirstRow;
                origColumns = excel.Columns
                    .Select(c => new ListElementColumnInfo { Name = c.Name, ElementName = c.ElementName, DataType = c.DataType, DefaultValue = c.DefaultValue })
                    .ToArray();
            }
            else
            {
                // Default — create a new element: clone the source, rename to the suggested/worksheet name (uniquified),
                // rebind its data events, and discover its columns/preview on the clone; the source stays untouched,
                // so a failure simply discards the clone.
                isClone = true;
                var clone = excel.Clone() as ExcelListElementInfo;
                if (clone == null) { prepError = "Failed to clone the Excel data source."; return; }
                // Every element name in the project counts as taken, whatever the element's kind,
                // and names compare without case, as the Elements lookup does, so the clone never
                // reuses the name of an existing element. Null names become empty strings, so the
                // set never holds a null.
                var taken = new HashSet<string>(
                    package.Data.Elements.Select(e => e.Name ?? string.Empty),
                    StringComparer.OrdinalIgnoreCase);
                var baseName = string.IsNullOrWhiteSpace(suggestedName) ? worksheetName : suggestedName;
                clone.Name = MakeUniqueElementName(baseName, taken);
                // The clone's events still carry the source's element name. They are pointed at
                // the clone's new name so the two elements stay independent.
                foreach (var evt in clone.Events)
                    evt.DataElementInfoName = clone.Name;
                workElement = clone;
                // This may be null when the source has no visible tree node. The node found here
                // is where AddDataTreeNode nests the clone.
                sourceTreeItem = FindDataTreeItem(MainWindow.Current, sourceName);
            }

            // The sheet, header flag and range are applied here, on the UI thread, before the
            // helper reads anything. On the default path they land on the clone and the source
            // keeps its settings. On the replace path they land on the live source, and the
            // origSheet/origRange/origHeader/origColumns snapshot is what restores it.
            workElement.WorkSheetName = worksheetName;
            workElement.ColumnNamesInFirstRow = columnNamesInFirstRow;
            workElement.Range = range ?? string.Empty;
            connection = (workElement.Resource as ConnectionResourceInfo)?.Connection;
        });
        // All prep errors are reported before any I/O. On the clone path the clone is simply
        // dropped, because it was never added to the project.
        if (prepError != null)
            return new ActionExecutionResult(Error(prepError).ToJsonString(), "error");

        // ---- 2. Discover columns via the element's helper path
        DataTable table;
        try
        {
            var helper = new ExcelListElementInfoHelper(workElement, connection);
            // This runs off the UI thread (ConfigureAwait(false)) while it reads the workbook
            // through the helper. Cancellation surfaces as OperationCanceledException, which the
            // catch below maps to the "cancelled" result and a rollback.
            await helper.GetPreviewDataAsync(ct).ConfigureAwait(false);
            table = helper.LastPreviewData?.DataTable;

            // An empty sheet, or a wrong name or range, yields no columns. On the default path
            // nothing has been installed yet, so only the replace path needs a rollback.
            if (table == null || table.Columns.Count == 0)
            {
                if (replaceSource)
                    RollbackExcel(workElement, origSheet, origRange, origHeader, origColumns);
                return new ActionExecutionResult(Error(
                    $"Worksheet '{worksheetName}' returned no columns — it may be empty or the name/range is wrong. " +
                    "Source left unchanged.").ToJsonString(), "error");
            }
            // Cap the stored preview at 5 rows
            TrimPreviewToCap(workElement, table, 5);
            // The columns are rebuilt from the preview table, not kept from the source. Name and
            // ElementName are both the table's column name, and the type comes from mapping the
            // CLR DataType.
            var newColumns = new List<ListElementColumnInfo>();
            foreach (DataColumn col in table.Columns)
                newColumns.Add(new ListElementColumnInfo
                {
                    Name = col.ColumnName,
                    ElementName = col.ColumnName,
                    DataType = col.DataType.ToObdenixType()
                });

            // ---- 3. Install: refresh columns; on the default path add the clone to the project + tree, then snapshot the element JSON
            string elementJson = null;
            string installError = null;
            RunOnUiThread(() =>
            {
                try
                {
                    // The columns are swapped on the UI thread because the element may be bound to
                    // the UI. This happens before AddOrUpdate, so the clone enters the project
                    // already carrying the discovered columns.
                    workElement.Columns.Clear();
                    foreach (var c in newColumns) workElement.Columns.Add(c);

                    if (isClone)
                    {
                        // If AddOrUpdate returns false, no tree node is created and installError
                        // is set. There is nothing to undo for the clone, because it was never
                        // added.
                        if (!ObdenixProject.Package.Data.Elements.AddOrUpdate(workElement))
                        {
                            installError = "Failed to add the new data source to the project.";
                            return;
                        }
                        AddDataTreeNode(MainWindow.Current, sourceTreeItem, workElement);
                    }

                    // A serialization failure leaves elementJson null. The action still succeeds
                    // and simply leaves out "dataElementJson".
                    try { elementJson = JsonHelper.SerializeObject(workElement, false); } catch { /* non-fatal */ }
                }
                catch (Exception ex) { installError = "Install failed: " + ex.Message; }
            });
            // On the default path the clone has had its columns changed but was not added, so it
            // is just discarded.
            if (installError != null)
            {
                if (replaceSource)
                    RollbackExcel(workElement, origSheet, origRange, origHeader, origColumns);
                return new ActionExecutionResult(Error(installError).ToJsonString(), "error");
            }

            var colsJson = new JsonArray();
            foreach (var c in newColumns)
                colsJson.Add(new JsonObject { ["name"] = c.Name ?? string.Empty, ["type"] = c.DataType.ToString() });

            var okResult = new JsonObject
            {
                ["status"] = "ok",
                ["elementName"] = workElement.Name ?? string.Empty,
                ["worksheetName"] = worksheetName,
                ["range"] = string.IsNullOrEmpty(range) ? "(auto: used range)" : range,
                ["replacedSource"] = replaceSource,
                ["columns"] = colsJson,
                ["rowCount"] = table.Rows.Count
            };
            if (elementJson != null) okResult["dataElementJson"] = elementJson;
            return new ActionExecutionResult(okResult.ToJsonString(), "ok");
        }
        catch (OperationCanceledException)
        {
            if (replaceSource)
                RollbackExcel(workElement, origSheet, origRange, origHeader, origColumns);
            return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
        }
        catch (Exception ex)
        {
            // Rollback runs for any failure after prep, including an exception from
            // TrimPreviewToCap or column mapping.
            if (replaceSource)
                RollbackExcel(workElement, origSheet, origRange, origHeader, origColumns);
            return new ActionExecutionResult(Error(
                $"Failed to read worksheet '{worksheetName}': {FlattenExceptionMessage(ex)}. Source left unchanged.").ToJsonString(), "error");
        }
    }

    /// <summary>Restores an Excel element's sheet/range/header/columns after a failed re-read (replaceSource=true path only).</summary>
    private static void RollbackExcel(ExcelListElementInfo element, string sheet, string range, bool header,
        ListElementColumnInfo[] columns)
    {
        if (element == null) return;
        // The restore goes through the dispatcher because the element's properties belong to the
        // UI. If there is no current Application or Dispatcher, the call silently does nothing.
        Application.Current?.Dispatcher?.Invoke(() =>
        {
            element.WorkSheetName = sheet ?? string.Empty;
            element.Range = range ?? string.Empty;
            element.ColumnNamesInFirstRow = header;
            // A null column array leaves the current columns as they are. Only the sheet, range
            // and header flag are restored in that case.
            if (columns != null)
            {
                element.Columns.Clear();
                foreach (var c in columns) element.Columns.Add(c);
            }
        });
    }

    // =====================================================================
    // Hub data-source tools (list_hub_lists, create hub list data source, browse hub folders)
    // =====================================================================

    /// <summary>
    /// Lists the tenant's Hub variable lists AND flow output lists with their column schemas.
    /// Schema enrichment is capped at 30 lists (one column request each); the overflow keeps
    /// name/kind and a note to re-run list_hub_lists.
    /// </summary>
    private static async Task<ActionExecutionResult> ListHubListsAsync(
        AIApiHelper.ClientActionRequest action, CancellationToken ct)
    {
        var tag = TryGetHubConnection(out var hubUrl, out var userGroupKey, "ObdenixHUBDsListElementInfo");
        if (tag != null) return Wrap(tag);

        try
        {
            // Variable lists first, then flow output lists.
            var lists = new List<(ObdenixHUBDataSource Ds, bool IsFlow)>();
            foreach (var ds in await ObdenixHUBHelper
                .GetVariableListsAsync(hubUrl, userGroupKey, ct).ConfigureAwait(false))
                lists.Add((ds, false));
            // GetFlowVariableListsAsync can throw — keep the variable lists already collected and
            // report the failure instead of failing the whole discovery.
            var notes = new List<string>();
            try
            {
                foreach (var ds in await ObdenixHUBHelper
                    .GetFlowVariableListsAsync(hubUrl, userGroupKey, ct).ConfigureAwait(false))
                    lists.Add((ds, true));
            }
            catch (Exception flowEx)
            {
                notes.Add("Flow output lists could not be enumerated: " + FlattenExceptionMessage(flowEx));
            }
            // Each enriched list costs one column request. With 45 lists, entries 1–30 get
            // "columns" or "columnsError" and entries 31–45 get "columnsOmitted".
            const int schemaLimit = 30;
            if (lists.Count > schemaLimit)
                notes.Add($"Column schemas are included for the first {schemaLimit} of {lists.Count} lists only.");

            var arr = new JsonArray();
            var enriched = 0;
            // Variable lists come before flow lists, so when the cap is reached the schemas go to
            // variable lists first.
            foreach (var (ds, isFlow) in lists)
            {
                ct.ThrowIfCancellationRequested();
                var entry = new JsonObject { ["name"] = ds.Name ?? string.Empty, ["kind"] = isFlow ? "flowList" : "variableList" };
                if (enriched < schemaLimit)
                {
                    enriched++;
                    try
                    {
                        var schema = await ObdenixHUBHelper
                            .GetVariableListColumnsAsync(hubUrl, ds, userGroupKey, ct).ConfigureAwait(false);
                        var cols = new JsonArray();
                        foreach (var c in schema)
                            cols.Add(new JsonObject { ["name"] = c.Name ?? string.Empty, ["type"] = c.Type.ToString() });
                        entry["columns"] = cols;
                    }
                    catch (Exception ex)
                    {
                        entry["columnsError"] = FlattenExceptionMessage(ex);
                    }
                }
                else
                {
                    entry["columnsOmitted"] = true;
                }
                arr.Add(entry);
            }

            var ok = new JsonObject { ["status"] = "ok", ["listCount"] = lists.Count, ["lists"] = arr };
            // Several notes, such as a flow failure and the cap notice, are joined into one string
            // with " | ".
            if (notes.Count > 0) ok["note"] = string.Join(" | ", notes);
            return new ActionExecutionResult(ok.ToJsonString(), "ok");
        }
        catch (OperationCanceledException)
        {
            return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
        }
        catch (Exception ex)
        {
            return new ActionExecutionResult(Error(
                "Failed to enumerate Hub lists: " + DescribeHubError(ex)).ToJsonString(), "error");
        }
    }

    /// <summary>
    /// Creates a Hub list element bound to an existing Hub variable list (exact name,
    /// then OrdinalIgnoreCase — variable or flow list), discovers its columns through the element's
    /// own helper and installs it like the Excel tool: add to project, tree node, preview, result JSON.
    /// An empty list still installs, with a note that the columns come from the Hub schema.
    /// </summary>
    private static async Task<ActionExecutionResult> CreateHubListDataSourceAsync(
        AIApiHelper.ClientActionRequest action, CancellationToken ct)
    {
        var hubListName = TryGetString(action, "hubListName");
        if (string.IsNullOrWhiteSpace(hubListName))
            return new ActionExecutionResult(Error("'hubListName' is required.").ToJsonString(), "error");
        var suggestedName = TryGetString(action, "suggestedName");

        var tag = TryGetHubConnection(out var hubUrl, out var userGroupKey, "ObdenixHUBDsListElementInfo");
        if (tag != null) return Wrap(tag);

        string snapErr;
        // The names are captured before any awaits. A data source added while the Hub calls are
        // running is therefore not in this set.
        var existingNames = SnapshotElementNames(out snapErr);
        if (snapErr != null)
            return Wrap(Error(snapErr));

        try
        {
            var variableLists = await ObdenixHUBHelper
                .GetVariableListsAsync(hubUrl, userGroupKey, ct).ConfigureAwait(false);
            var match = FindHubList(variableLists, hubListName);
            var isFlowList = false;
            // Flow lists are only fetched when no variable list matches, so a variable list wins
            // when both kinds share a name.
            if (match == null)
            {
                List<ObdenixHUBDataSource> flowLists;
                try
                {
                    flowLists = await ObdenixHUBHelper
                        .GetFlowVariableListsAsync(hubUrl, userGroupKey, ct).ConfigureAwait(false);
                }
                catch { flowLists = new List<ObdenixHUBDataSource>(); }
                match = FindHubList(flowLists, hubListName);
                isFlowList = match != null;
                if (match == null)
                {
                    // At most 25 names are included, to keep the error short; list_hub_lists gives
                    // the full set.
                    var available = variableLists.Concat(flowLists).Select(l => l.Name)
                        .Where(n => !string.IsNullOrEmpty(n)).Take(25);
                    return new ActionExecutionResult(Error(
                        $"No Hub list named '{hubListName}'. Available: {string.Join(", ", available)}. " +
                        "Call list_hub_lists for the full set with schemas.").ToJsonString(), "error");
                }
            }

            // Schema from the Hub metadata through the element helper.
            var columns = await ObdenixHUBHelper
                .GetVariableListColumnsAsync(hubUrl, match, userGroupKey, ct).ConfigureAwait(false);
            if (columns == null || columns.Count == 0)
                return new ActionExecutionResult(Error(
                    $"Hub list '{match.Name}' reports no columns — nothing was created.").ToJsonString(), "error");

            // A fresh data-source object is built with only Name and FlowListID copied from the
            // match.
            var dsAi = new ObdenixHUBDataSource { Name = match.Name, FlowListID = match.FlowListID };
            var element = new ObdenixHUBDsListElementInfo
            {
                Name = MakeUniqueElementName(
                    string.IsNullOrWhiteSpace(suggestedName) ? hubListName : suggestedName, existingNames),
                DataSource = dsAi,
                LoadedColumns = new List<ObdenixHUBDataSourceColumn>(columns),
                SelectedColumns = new List<ObdenixHUBDataSourceColumn>(columns)
            };

            var helper = new ObdenixHUBDsListElementInfoHelper(element);
            await helper.GetPreviewDataAsync(ct).ConfigureAwait(false);
            var table = helper.LastPreviewData?.DataTable;
            if (table == null || table.Columns.Count == 0)
                return new ActionExecutionResult(Error(
                    $"Hub list '{match.Name}' could not be read (no columns returned). Nothing was created.").ToJsonString(), "error");
            // Cap the stored sample preview at 5 rows like the Excel tool.
            TrimPreviewToCap(element, table, 5);

            var newColumns = new List<ListElementColumnInfo>();
            foreach (DataColumn col in table.Columns)
                newColumns.Add(new ListElementColumnInfo
                {
                    Name = col.ColumnName,
                    ElementName = col.ColumnName,
                    DataType = col.DataType.ToObdenixType()
                });

            string elementJson = null;
            string installError = null;
            RunOnUiThread(() =>
            {
                try
                {
                    element.Columns.Clear();
                    foreach (var c in newColumns) element.Columns.Add(c);
                    if (!ObdenixProject.Package.Data.Elements.AddOrUpdate(element))
                    {
                        installError = "Failed to add the new data source to the project.";
                        return;
                    }
                    // A null parent item is passed, since a Hub list has no source node to nest
                    // under.
                    AddDataTreeNode(MainWindow.Current, null, element);
                    try { elementJson = JsonHelper.SerializeObject(element, false); } catch { /* non-fatal */ }
                }
                catch (Exception ex) { installError = "Install failed: " + ex.Message; }
            });
            if (installError != null)
                return new ActionExecutionResult(Error(installError).ToJsonString(), "error");

            var colsJson = new JsonArray();
            foreach (var c in newColumns)
                colsJson.Add(new JsonObject { ["name"] = c.Name ?? string.Empty, ["type"] = c.DataType.ToString() });

            var ok = new JsonObject
            {
                ["status"] = "ok",
                ["elementName"] = element.Name ?? string.Empty,
                ["hubListName"] = match.Name ?? string.Empty,
                ["kind"] = isFlowList ? "flowList" : "variableList",
                ["columns"] = colsJson,
                ["rowCount"] = table.Rows.Count
            };
            // An empty list still installs, because its columns come from the Hub schema checked
            // above.
            if (table.Rows.Count == 0)
                ok["note"] = "The Hub list is currently empty — columns come from the Hub schema.";
            if (elementJson != null) ok["dataElementJson"] = elementJson;
            return new ActionExecutionResult(ok.ToJsonString(), "ok");
        }
        catch (OperationCanceledException)
        {
            return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
        }
        catch (Exception ex)
        {
            return new ActionExecutionResult(Error(
                $"Failed to read Hub list '{hubListName}': {DescribeHubError(ex)} Nothing was created.").ToJsonString(), "error");
        }
    }

    private static ObdenixHUBDataSource FindHubList(List<ObdenixHUBDataSource> lists, string name)
    {
        // Exact case wins first. The case-insensitive fallback returns the first of several lists
        // that differ only by case.
        return lists.FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.Ordinal))
            ?? lists.FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Flat folder+file listing for one Hub folder (GetFilesFlatAsync). Folders carry their path;
    /// files carry name, type and the size label, capped at 20 entries.
    /// </summary>
    private static async Task<ActionExecutionResult> BrowseHubFoldersAsync(
        AIApiHelper.ClientActionRequest action, CancellationToken ct)
    {
        var path = TryGetString(action, "path");
        // A missing or blank path means the root folder.
        if (string.IsNullOrWhiteSpace(path)) path = "/";
        // The hubUrl and userGroupKey values are not used here. Calling this only checks the Hub
        // connection, and the file listing relies on HubFilesHelper.
        var tag = TryGetHubConnection(out var hubUrl, out var userGroupKey, "ObdenixHUBFilesListElementInfo");
        if (tag != null) return Wrap(tag);

        try
        {
            var entries = await HubFilesHelper.GetFilesFlatAsync(path, ct).ConfigureAwait(false);
            var folders = new JsonArray();
            var files = new JsonArray();
            var fileCount = 0;
            foreach (var e in entries)
            {
                if (e.isDirectory)
                    folders.Add(new JsonObject { ["name"] = e.name, ["path"] = e.path.EndsWith("/", StringComparison.Ordinal) ? e.path : e.path + "/" });
                else
                {
                    fileCount++;
                    // fileCount counts every file, but only the first 20 are listed. With 57
                    // files, 20 are listed and the note reports 57.
                    if (files.Count < 20)
                        files.Add(new JsonObject { ["name"] = e.name, ["type"] = e.type, ["size"] = HubFilesHelper.FormatFileSize(e.size) });
                }
            }
            var ok = new JsonObject { ["status"] = "ok", ["path"] = path, ["folders"] = folders, ["fileCount"] = fileCount, ["files"] = files };
            if (fileCount > 20) ok["note"] = $"Only the first {20} of {fileCount} files are listed.";
            return new ActionExecutionResult(ok.ToJsonString(), "ok");
        }
        catch (OperationCanceledException)
        {
            return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
        }
        catch (Exception ex)
        {
            return new ActionExecutionResult(Error(
                $"Failed to browse Hub folder '{path}': " + DescribeHubError(ex)).ToJsonString(), "error");
        }
    }
}
