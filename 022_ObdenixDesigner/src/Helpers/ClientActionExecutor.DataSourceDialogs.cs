/*
 * Handles client action requests that create, edit, inspect or delete data sources in the loaded
 * project, each returning an ActionExecutionResult built from a JSON payload. Each handler does
 * its project and dialog work inside a RunOnUiThread delegate that assigns a captured payload
 * variable. That variable is read as soon as RunOnUiThread returns, to derive the status string
 * and the serialized result, so the code relies on the delegate having finished by then. Creation
 * and editing detect a change by comparing the project before and after the modal dialog: new
 * names for creation, different serialization for editing. The Excel inspector resolves its
 * element inside the delegate, then reads the workbook stream outside it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common.Helpers;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers
{
    internal static partial class ClientActionExecutor
    {
        /// <summary>
        /// Creates a data source through the handler for a supplied elementType or, when none maps,
        /// through a picker dialog. All the work is synchronous, and the result is wrapped in an
        /// already completed task.
        /// </summary>
        private static Task<ActionExecutionResult> OpenDataSourceDialogAsync(AIApiHelper.ClientActionRequest action, CancellationToken ct)
        {
            JsonObject payload = null;

            RunOnUiThread(delegate
            {
                var win = MainWindow.Current;
                var project = ObdenixProject.Package;
                // The window is needed as the dialog owner and view model source, and the element
                // collection is needed for the before-and-after diff.
                if (win == null || project?.Data?.Elements == null)
                {
                    payload = Error("No project is currently loaded in the Designer.");
                    return;
                }

                TryGetString(action, "rationale");
                var elementType = TryGetString(action, "elementType");
                string tag = null;
                if (!string.IsNullOrEmpty(elementType))
                {
                    // An unknown type name maps to null, so it falls through to the picker exactly
                    // as if no elementType had been given.
                    tag = MapElementTypeToTag(elementType);
                }

                // Map the AI-supplied Microsoft Graph kinds to datasource types; when any are
                // given, the wizard is restricted to them while the dialog runs.
                var requiredMsGraphTypes = (TryGetStringList(action, "requiredMsGraphTypes")
                                            ?? new List<string>())
                    .Select(MapMsGraphKindToType)
                    .Where(t => t.HasValue)
                    .Select(t => t.Value)
                    .Distinct()
                    .ToList();

                // Capture the existing data-source names and connection ids before the dialog
                // runs, so the newly created element and connection can be found afterwards.
                var beforeNames = new HashSet<string>(
                    project.Data.Elements.OfType<ListElementInfo>().Select(e => e.Name ?? string.Empty),
                    StringComparer.Ordinal);
                // Connections with a null id are recorded as the empty string, and ids compare
                // case-sensitively.
                var beforeConnIds = new HashSet<string>(
                    project.Connections != null
                        ? project.Connections.Select(c => c.Id ?? string.Empty)
                        : Enumerable.Empty<string>(),
                    StringComparer.Ordinal);

                Action dialogAction;
                // Starts as the mapped tag and is replaced by the picker's choice, so the
                // placeholder name always reflects the type actually being created.
                string resolvedTag = tag;

                if (tag != null)
                {
                    try
                    {
                        // A throw and a null handler are reported as separate errors, so the
                        // message shows whether resolution failed or no handler exists.
                        dialogAction = DataSourceHelper.GetDatasourceCommand(tag, win.ViewModel, GetDataRootNode(win));
                    }
                    catch (Exception ex)
                    {
                        payload = Error($"Could not resolve handler for tag '{tag}' (from elementType '{elementType}'): {ex.Message}");
                        return;
                    }
                    if (dialogAction == null)
                    {
                        payload = Error($"No handler registered for tag '{tag}'.");
                        return;
                    }
                }
                else
                {
                    AddNewDatasourceDialog picker;
                    try
                    {
                        // Owner is set to the main window so the picker is modal over it; a
                        // constructor failure is reported rather than propagated.
                        picker = new AddNewDatasourceDialog(project.Type) { Owner = win };
                    }
                    catch (Exception ex)
                    {
                        payload = Error($"Could not open data-source picker: {ex.Message}");
                        return;
                    }

                    // ShowDialog returns a nullable bool, so a closed window (null) and an
                    // explicit cancel (false) both count as cancelled, as does confirming with no
                    // selection.
                    if (picker.ShowDialog() != true || picker.ResultDatasource == null)
                    {
                        payload = Cancelled();
                        return;
                    }

                    resolvedTag = picker.ResultDatasource.Tag;
                    try
                    {
                        dialogAction = DataSourceHelper.GetDatasourceCommand(picker.ResultDatasource.Tag, win.ViewModel, GetDataRootNode(win));
                    }
                    catch (Exception ex)
                    {
                        payload = Error($"Could not resolve handler for type '{picker.ResultDatasource.Tag}': {ex.Message}");
                        return;
                    }
                }

                try
                {
                    // Pre-fill a placeholder name so the user is not prompted for one.
                    BeginAiDialogNameLock(BuildDummyDataSourceName(resolvedTag, beforeNames));
                    // An empty list, including when the request has no requiredMsGraphTypes,
                    // leaves the wizard unrestricted.
                    if (requiredMsGraphTypes.Count > 0)
                    {
                        BeginAiMsGraphScopeLock(requiredMsGraphTypes);
                    }
                    // The diff below runs right after this call, so the creation flow must have
                    // finished adding its element by the time it returns.
                    dialogAction();
                }
                catch (Exception ex)
                {
                    payload = Error($"Datasource-creation flow crashed: {ex.Message}");
                    return;
                }
                finally
                {
                    // Both locks are ended even when the flow throws, and the scope lock is ended
                    // even when it was never begun in this call, so a later dialog is not left
                    // pre-filled or restricted.
                    EndAiDialogNameLock();
                    EndAiMsGraphScopeLock();
                }

                // Find the element that was actually added by diffing against the pre-dialog
                // snapshot.
                var added = project.Data.Elements.OfType<ListElementInfo>()
                    .FirstOrDefault(e => !beforeNames.Contains(e.Name ?? string.Empty));
                // Only names are compared and only the first new element is reported. A null-named
                // element is treated as "", so it goes undetected if an element named "" already
                // existed.
                if (added == null)
                {
                    // Nothing new in the live project — the dialog was cancelled.
                    payload = Cancelled();
                    return;
                }

                string dataJson;
                try
                {
                    // On failure the new element stays in the project, but the payload reports an
                    // error.
                    dataJson = JsonHelper.SerializeObject(added, false);
                }
                catch (Exception ex)
                {
                    payload = Error($"Failed to serialize new datasource: {ex.Message}");
                    return;
                }

                // Capture the connection that backs this data element if the dialog created a new
                // one (vs reusing an existing one — those already ship with the project).
                string connJson = null;
                string connId = null;
                // Only connection-backed elements with a non-empty ConnectionId can carry a
                // connection.
                if (added is ConnectionListElementInfo connListElement && !string.IsNullOrEmpty(connListElement.ConnectionId))
                {
                    connId = connListElement.ConnectionId;
                    // An id seen in the pre-dialog snapshot means an existing connection was
                    // reused. For example, with "A" already present, choosing "A" gives
                    // connectionId but no connectionJson, while a newly created "B" gives both.
                    if (!beforeConnIds.Contains(connId))
                    {
                        var conn = project.Connections?[connId];
                        if (conn != null)
                        {
                            // A serialization failure only drops connectionJson; the payload still
                            // reports ok.
                            try { connJson = JsonHelper.SerializeObject(conn, false); }
                            catch { /* swallow — connJson stays null */ }
                        }
                    }
                }

                // addedToLiveProject is always true on this path, because the element was found in
                // the live collection.
                payload = new JsonObject
                {
                    ["status"] = "ok",
                    ["elementName"] = added.Name ?? string.Empty,
                    ["elementType"] = added.ElementTypeName ?? added.GetType().Name,
                    ["addedToLiveProject"] = true,
                };
                // connectionId is included whether the connection is new or reused, while
                // connectionJson is included only for new ones.
                if (connId != null) payload["connectionId"] = connId;
                payload["dataElementJson"] = dataJson;
                if (connJson != null) payload["connectionJson"] = connJson;
            });

            // A payload without a string status, or no payload at all, is reported with the status
            // "error".
            var resultJson = payload?["status"]?.GetValue<string>() ?? "error";
            // If no branch assigned a payload, a fixed error JSON is returned instead of null.
            return Task.FromResult(new ActionExecutionResult(payload?.ToJsonString() ?? "{\"status\":\"error\",\"errorMessage\":\"handler produced no payload\"}", resultJson));
        }

        /// <summary>
        /// Opens the edit dialog for an existing data source and reports ok with the new
        /// serialization only when the serialized form changed.
        /// </summary>
        private static Task<ActionExecutionResult> EditDataSourceDialogAsync(AIApiHelper.ClientActionRequest action, CancellationToken ct)
        {
            JsonObject payload = null;

            RunOnUiThread(delegate
            {
                var elementName = TryGetString(action, "elementName");
                if (string.IsNullOrWhiteSpace(elementName))
                {
                    payload = Error("'elementName' is required.");
                    return;
                }

                var win = MainWindow.Current;
                var project = ObdenixProject.Package;
                if (win == null || project?.Data?.Elements == null)
                {
                    payload = Error("No project is currently loaded in the Designer.");
                    return;
                }

                ListElementInfo target;
                // An indexer exception is treated as "not found", and so is an element that is not
                // a ListElementInfo.
                try { target = project.Data.Elements[elementName] as ListElementInfo; }
                catch { target = null; }
                if (target == null)
                {
                    payload = Error($"No data source named '{elementName}' in the current project.");
                    return;
                }

                // Capture the serialized form BEFORE the edit dialog so we can detect whether
                // the user actually changed anything vs cancelled.
                string before;
                // A failure here leaves before as null, which disables the unchanged check further
                // down.
                try { before = JsonHelper.SerializeObject(target, false); }
                catch { before = null; }

                try
                {
                    // Begins the name lock with null instead of a placeholder, since the element
                    // already has a name, and ends it in finally whatever happens.
                    BeginAiDialogNameLock(null);
                    win.EditData(target);
                }
                catch (Exception ex)
                {
                    payload = Error($"Edit dialog crashed: {ex.Message}");
                    return;
                }
                finally
                {
                    EndAiDialogNameLock();
                }

                string after;
                try { after = JsonHelper.SerializeObject(target, false); }
                catch (Exception ex)
                {
                    payload = Error($"Failed to serialize edited datasource: {ex.Message}");
                    return;
                }

                // Ordinal comparison of the two serializations. When before is null, any
                // successful serialization is reported as ok even if nothing changed.
                if (before != null && string.Equals(before, after, StringComparison.Ordinal))
                {
                    payload = Cancelled();
                    return;
                }

                payload = new JsonObject
                {
                    ["status"] = "ok",
                    ["elementName"] = target.Name ?? string.Empty,
                    ["elementType"] = target.ElementTypeName ?? target.GetType().Name,
                    ["dataElementJson"] = after,
                };
            });

            // The status is derived the same way as in the creation handler.
            var resultJson = payload?["status"]?.GetValue<string>() ?? "error";
            return Task.FromResult(new ActionExecutionResult(payload?.ToJsonString() ?? "{\"status\":\"error\",\"errorMessage\":\"handler produced no payload\"}", resultJson));
        }

        /// <summary>
        /// Describes a data source's configured columns as a one-table schema. No window is
        /// required, because no dialog is opened.
        /// </summary>
        private static Task<ActionExecutionResult> ReadDataSourceSchemaAsync(AIApiHelper.ClientActionRequest action, CancellationToken ct)
        {
            JsonObject payload = null;

            RunOnUiThread(delegate
            {
                var elementName = TryGetString(action, "elementName");
                if (string.IsNullOrWhiteSpace(elementName))
                {
                    payload = Error("'elementName' is required.");
                    return;
                }

                var project = ObdenixProject.Package;
                if (project?.Data?.Elements == null)
                {
                    payload = Error("No project is currently loaded.");
                    return;
                }

                ListElementInfo target;
                // Lookup failures and non-list elements both lead to the "no data source" error.
                try { target = project.Data.Elements[elementName] as ListElementInfo; }
                catch { target = null; }
                if (target == null)
                {
                    payload = Error($"No data source named '{elementName}' in the current project.");
                    return;
                }

                // Surface the columns AS CONFIGURED; the data source itself is not queried here.
                var columns = new JsonArray();
                if (target.Columns != null)
                {
                    foreach (var col in target.Columns)
                    {
                        columns.Add(new JsonObject
                        {
                            ["name"] = col.ElementName ?? col.Name ?? string.Empty,
                            ["displayName"] = col.Name ?? col.ElementName ?? string.Empty,
                            ["type"] = col.DataType.ToString(),
                        });
                    }
                }

                // The single table takes the data source's own name.
                var singleTable = new JsonObject
                {
                    ["name"] = target.Name ?? string.Empty,
                    ["columns"] = columns,
                };

                payload = new JsonObject
                {
                    ["status"] = "ok",
                    ["kind"] = "table-schema",
                    ["elementType"] = target.ElementTypeName ?? target.GetType().Name,
                    // Single uniform shape: always an array on `tables`.
                    ["tables"] = new JsonArray { singleTable },
                };
                // Having no columns is not an error: the status stays ok and a notice is added for
                // the caller.
                if (columns.Count == 0)
                {
                    payload["notice"] = "Data source has no configured columns yet — the user may need to open the edit dialog and run a test refresh first.";
                }
            });

            var resultJson = payload?["status"]?.GetValue<string>() ?? "error";
            return Task.FromResult(new ActionExecutionResult(payload?.ToJsonString() ?? "{\"status\":\"error\",\"errorMessage\":\"handler produced no payload\"}", resultJson));
        }

        /// <summary>
        /// Removes a data source from the live project and detaches its tree item; the name is
        /// checked before any UI-thread work.
        /// </summary>
        private static Task<ActionExecutionResult> DeleteDataSourceAsync(AIApiHelper.ClientActionRequest action, CancellationToken ct)
        {
            var elementName = TryGetString(action, "elementName");
            if (string.IsNullOrWhiteSpace(elementName))
            {
                // A missing name returns an error immediately, without entering RunOnUiThread.
                return Task.FromResult(new ActionExecutionResult(Error("'elementName' is required.").ToJsonString(), "error"));
            }

            JsonObject payload = null;

            RunOnUiThread(delegate
            {
                var project = ObdenixProject.Package;
                if (project?.Data?.Elements == null)
                {
                    payload = Error("No project is currently loaded.");
                    return;
                }

                ListElementInfo target;
                // Lookup failures and non-list elements are both treated as not found.
                try { target = project.Data.Elements[elementName] as ListElementInfo; }
                catch { target = null; }

                if (target == null)
                {
                    payload = Error($"No data source named '{elementName}' in the current project.");
                    return;
                }

                try
                {
                    // Mutate the live project collection so AI sees the change immediately.
                    project.Data.Elements.Remove(target);

                    // Detach the matching tree view item, if there is one.
                    var treeItem = FindDataTreeItem(MainWindow.Current, elementName);
                    // When no tree item is found, or it has no parent, nothing is detached and the
                    // delete still succeeds.
                    var parent = treeItem?.Parent;
                    parent?.Children.Remove(treeItem);

                    payload = new JsonObject
                    {
                        ["status"] = "ok",
                        ["deleted"] = elementName,
                        ["remainingDataSources"] = project.Data.Elements.OfType<ListElementInfo>().Count(),
                    };
                }
                catch (Exception ex)
                {
                    payload = Error($"Failed to delete '{elementName}': {ex.Message}");
                }
            });

            var resultJson = payload?["status"]?.GetValue<string>() ?? "error";
            // The fallback "{}" has no status, and resultJson has already defaulted to "error" in
            // that case.
            return Task.FromResult(new ActionExecutionResult(payload?.ToJsonString() ?? "{}", resultJson));
        }

        /// <summary>
        /// Build a placeholder name ("Dummy" + the letters and digits of the tag, made unique
        /// against the existing data-source names).
        /// </summary>
        private static string BuildDummyDataSourceName(string tag, IEnumerable<string> existingNames)
        {
            // Keeps only letters and digits, for example "E-Mail" gives "EMail" and so
            // "DummyEMail". A null tag, or one with no letters or digits, gives the stem "Data".
            var stem = new string((tag ?? string.Empty).Where(char.IsLetterOrDigit).ToArray());
            if (stem.Length == 0)
            {
                stem = "Data";
            }
            // The existing names are copied into an array for NameHelper.CreateUniqueName, which
            // makes the candidate unique against them.
            return NameHelper.CreateUniqueName("Dummy" + stem, existingNames.ToArray(), 0);
        }

        /// <summary>
        /// Maps the type name of a data-source element to the tag the data-source command
        /// factory uses, or null when the type is unknown.
        /// </summary>
        private static string MapElementTypeToTag(string elementTypeName)
        {
            // The match is exact and case-sensitive. Both ODBC element types share the "Odbc" tag,
            // and any other name returns null, which sends the caller to the picker.
            switch (elementTypeName)
            {
                case "TimeElementInfo": return "Time";
                case "FeedListElementInfo": return "RSS";
                case "CsvListElementInfo": return "Csv";
                case "JSonListElementInfo": return "Json";
                case "ODataListElementInfo": return "OData";
                case "XmlListElementInfo": return "Xml";
                case "MailListElementInfo": return "E-Mail";
                case "WebpageListElementInfo": return "WebpageTable";
                case "SapListElementInfo": return "Sap";
                case "SqlServerNativeListElementInfo": return "SqlServer";
                case "OracleListElementInfo": return "OracleServer";
                case "OdbcListElementInfo": return "Odbc";
                case "GenericOdbcListElementInfo": return "Odbc";
                case "ExcelListElementInfo": return "Excel";
                case "GoogleSpreadsheetElementInfo": return "GoogleSheet";
                case "GoogleSpreadsheet2ElementInfo": return "GoogleSheet2";
                case "SharepointListElementInfo": return "SharepointList";
                case "AzureIoTHubListElementInfo": return "AzureIoTHub";
                case "AzureEventHubListElementInfo": return "AzureEventHub";
                case "MqttListElementInfo": return "MQTT";
                case "OpcUaListElementInfo": return "OpcUa";
                case "ModbusListElementInfo": return "Modbus";
                case "S7ListElementInfo": return "SiemensS7";
                case "MitsubishiListElementInfo": return "Mitsubishi";
                case "RockwellListElementInfo": return "Rockwell";
                case "BeckhoffListElementInfo": return "Beckhoff";
                case "BacNetListElementInfo": return "BacNet";
                case "MicrosoftCalendarList2ElementInfo": return "MicrosoftCalendar";
                case "MicrosoftTeamsListElementInfo": return "MicrosoftTeams";
                case "MicrosoftSharepointListElementInfo": return "MicrosoftSharepoint";
                case "MicrosoftOutlookListElementInfo": return "MicrosoftOutlook";
                case "MicrosoftToDoListElementInfo": return "MicrosoftToDo";
                case "ObdenixDsListElementInfo": return "ObdenixBox";
                case "ObdenixHUBDsListElementInfo": return "ObdenixHubList";
                case "ObdenixHUBFilesListElementInfo": return "ObdenixHubFiles";
                default: return null;
            }
        }

        /// <summary>
        /// Read-only inspector for an existing <see cref="ExcelListElementInfo"/> data source.
        /// Opens the workbook and returns a JSON worksheet overview — sheet names, used ranges,
        /// sizes, and a header preview of each sheet.
        /// </summary>
        private static async Task<ActionExecutionResult> InspectExcelWorkbookAsync(AIApiHelper.ClientActionRequest action, CancellationToken ct)
        {
            // Inspects an Excel data source's workbook and returns an overview of its sheets; the
            // request's cancellation token is honoured while the stream is read.
            var elementName = TryGetString(action, "elementName");
            if (string.IsNullOrWhiteSpace(elementName))
            {
                return new ActionExecutionResult(Error("'elementName' is required.").ToJsonString(), "error");
            }

            // Resolve the element, resource and connection on the UI thread; the workbook
            // stream is read afterwards.
            ResourceInfo resource = null;
            // Set inside the delegate; it stays null when the resource does not come from a
            // ConnectionResourceInfo.
            ConnectionInfo connection = null;
            // A non-null prepError after the delegate stops the inspection before any stream is
            // opened.
            string prepError = null;
            RunOnUiThread(delegate
            {
                var project = ObdenixProject.Package;
                if (project?.Data?.Elements == null)
                {
                    prepError = "No project is currently loaded.";
                    return;
                }
                ListElementInfo target;
                try { target = project.Data.Elements[elementName] as ListElementInfo; }
                catch { target = null; }
                if (target == null)
                {
                    prepError = $"No data source named '{elementName}' in the current project.";
                    return;
                }
                // Only ExcelListElementInfo is accepted; any other data source type is named in
                // the error message.
                if (!(target is ExcelListElementInfo excel))
                {
                    prepError = $"Data source '{elementName}' is not an Excel data source (got '{target.ElementTypeName ?? target.GetType().Name}'). inspect_excel_workbook only works on ExcelListElementInfo.";
                    return;
                }
                resource = excel.Resource;
                if (resource == null)
                {
                    prepError = $"Excel data source '{elementName}' has no workbook resource set.";
                    return;
                }
                connection = (resource as ConnectionResourceInfo)?.Connection;
            });

            if (prepError != null)
            {
                // prepError is null only after resource has been assigned a non-null value, which
                // makes the non-null assertion below hold.
                return new ActionExecutionResult(Error(prepError).ToJsonString(), "error");
            }

            try
            {
                // The stream is disposed when the try block exits, and passing ct lets
                // cancellation surface as the OperationCanceledException handled below.
                using var stream = await resource!.GetStream(ct, connection).ConfigureAwait(false);
                // A null stream and a zero-length stream are both reported as unreadable.
                if (stream == null || stream.Length == 0)
                {
                    return new ActionExecutionResult(Error("Workbook file is empty or could not be read.").ToJsonString(), "error");
                }

                // Each returned entry supplies a name, a used range, row and column counts, and
                // header preview values.
                var sheets = ExcelHelper.GetWorkbookOverview(stream);
                var sheetArray = new JsonArray();
                foreach (var s in sheets)
                {
                    var headerArr = new JsonArray();
                    // The header values are copied one by one into a JsonArray for the payload.
                    foreach (var h in s.HeaderPreview)
                    {
                        headerArr.Add(h);
                    }
                    sheetArray.Add(new JsonObject
                    {
                        ["name"] = s.Name ?? string.Empty,
                        ["usedRange"] = s.UsedRange ?? string.Empty,
                        ["rowCount"] = s.RowCount,
                        ["colCount"] = s.ColCount,
                        ["headerPreview"] = headerArr,
                    });
                }

                var payload = new JsonObject
                {
                    ["status"] = "ok",
                    ["elementName"] = elementName,
                    ["worksheetCount"] = sheets.Count,
                    ["worksheets"] = sheetArray,
                };
                return new ActionExecutionResult(payload.ToJsonString(), "ok");
            }
            catch (OperationCanceledException)
            {
                return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
            }
            catch (Exception ex)
            {
                // Any other failure, including one thrown while reading the workbook, is returned
                // as an error payload rather than propagated.
                return new ActionExecutionResult(Error($"Failed to inspect Excel workbook: {FlattenExceptionMessage(ex)}").ToJsonString(), "error");
            }
        }
    }
}
