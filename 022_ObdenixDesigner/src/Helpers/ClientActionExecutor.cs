/*
 * Turns one cloud-proposed client action into a change to the open Designer project or a read of
 * it, and always returns a JSON payload plus a status string for the backend. ExecuteAsync picks a
 * handler by the action's type string, and cancellation or an unhandled exception becomes a
 * "cancelled" or "error" payload. Handlers read their inputs through the TryGet helpers, which
 * return null for a missing or wrongly typed value. Any step that touches the project or the
 * package-explorer tree goes through RunOnUiThread. The static name-lock and Microsoft Graph
 * scope-lock properties are shared state that stays set from each Begin call until the matching
 * End call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.DataClients.BacNet.TreeViewDemo;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.Common;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Runs a client-action proposed by the cloud LLM, modifying the live
    /// Designer project (open, edit, delete, create datasources) and/or
    /// opening dialogs for the user to interact with.
    ///
    /// Entry point: <see cref="ExecuteAsync"/>. Returns an
    /// <see cref="ActionExecutionResult"/> with the JSON payload to send
    /// back to the backend and a status string the caller can store on
    /// the request.
    /// </summary>
    internal static partial class ClientActionExecutor
    {
        // Default BACnet/IP device port when the caller doesn't override it.
        private const int DefaultBacNetPort = 47808;

        /// <summary>
        /// <c>create_bacnet_datasource</c>: two modes.
        ///
        /// SINGLE-DEVICE mode: caller passes <c>ipAddress</c> +
        /// <c>deviceId</c> (+ optional <c>suggestedName</c>). Subscribes the
        /// whole device (<see cref="BacNetSubscriptionType.SingleDevice"/>).
        ///
        /// MULTI-OBJECT mode: caller passes <c>objects</c> (a JSON array
        /// of <c>{address,deviceId,typeName,objectInstance,objectName?}</c>)
        /// and optional <c>suggestedName</c>. Subscribes only those
        /// objects (<see cref="BacNetSubscriptionType.MultipleDevices"/>).
        ///
        /// Both modes write the new data source into the project.
        /// </summary>
        private static async Task<ActionExecutionResult> CreateBacNetDataSourceAsync(AIApiHelper.ClientActionRequest action, CancellationToken ct)
        {
            // Determine mode: ipAddress + deviceId (single device) or an
            // `objects` array (selected objects).
            string ipAddress = TryGetString(action, "ipAddress");
            // A deviceId that is missing, fractional or beyond the Int32 range comes back null,
            // and then single-device mode cannot be chosen.
            int? deviceIdReq = TryGetInt(action, "deviceId");
            // The port falls back to 47808 when it is absent or not a whole Int32, so "port":
            // 47809.5 yields 47808.
            int port = TryGetInt(action, "port") ?? DefaultBacNetPort;
            string? suggestedName = TryGetString(action, "suggestedName");

            // A malformed 'objects' array ends the action here with the parser's message, before
            // any mode check or device access.
            var objectRefs = ParseBacNetObjectRefs(action, out string objectsParseError);
            if (objectsParseError != null)
                return new(Error(objectsParseError).ToJsonString(), "error");

            // Single-device mode needs both a non-blank ipAddress and a deviceId. An ipAddress
            // without a deviceId, sent together with 'objects', falls into multi-object mode and
            // the address is ignored.
            bool singleDevice = !string.IsNullOrWhiteSpace(ipAddress) && deviceIdReq != null;

            // Exactly one mode must be selected. Both-or-neither is a caller error.
            if (!singleDevice && (objectRefs == null || objectRefs.Count == 0))
                return new(Error("Pass either 'ipAddress' + 'deviceId' (subscribe a whole device) OR a non-empty 'objects' array (selected objects across devices).").ToJsonString(), "error");
            // An empty 'objects' array counts as absent, so ipAddress + deviceId + [] is still
            // accepted as single-device mode.
            if (singleDevice && objectRefs != null && objectRefs.Count > 0)
                return new(Error("Pass 'ipAddress' + 'deviceId' OR 'objects' — not both.").ToJsonString(), "error");

            // The names already in the project are captured once, so the uniqueness check below
            // runs against a single baseline. If the snapshot fails, its error is returned and
            // nothing is read from the device.
            var existingNames = SnapshotElementNames(out string snapErr);
            if (snapErr != null) return Wrap(Error(snapErr));

            try
            {
                // The subscription type chosen here is set on both the element and the helper, so
                // the preview read and the stored element use the same mode.
                var subscriptionType = singleDevice ? BacNetSubscriptionType.SingleDevice : BacNetSubscriptionType.MultipleDevices;
                // Without a suggested name, single-device mode with deviceId 5 gets
                // "BacNet_Device5" and multi-object mode gets "BacNet". Either name is then made
                // unique.
                string baseName = !string.IsNullOrWhiteSpace(suggestedName)
                    ? suggestedName!
                    : (singleDevice ? $"BacNet_Device{deviceIdReq}" : "BacNet");
                // With "BacNet_Device5" and "BacNet_Device5_2" already taken, this returns
                // "BacNet_Device5_3".
                string name = MakeUniqueElementName(baseName, existingNames);

                // In single-device mode the address and device instance identify the target and
                // SelectedProperties starts null. In multi-object mode the address is empty, the
                // device id is 0 and the parsed references carry the addressing.
                var element = new BacNetListElementInfo
                {
                    Name = name,
                    Port = port,
                    SubscriptionType = subscriptionType,
                    IpAddress = singleDevice ? ipAddress! : string.Empty,
                    DeviceId = singleDevice ? (uint)deviceIdReq!.Value : 0u,
                    SelectedProperties = singleDevice ? null : objectRefs
                };

                // The helper gets the same element plus the mode and object list, so that its
                // preview read can fill the element.
                var helper = new BacNetElementInfoHelper(element)
                {
                    BacNetSubscriptionType = subscriptionType,
                    SelectedObjects = singleDevice ? null : objectRefs
                };

                // The device is read before anything is added to the project, so an unreachable
                // device or a bad selection leaves the project untouched.
                await helper.GetPreviewDataAsync(ct).ConfigureAwait(false);
                // LastPreviewData may be null after the read, and that case is handled the same as
                // a table with no columns.
                var dt = helper.LastPreviewData?.DataTable;
                // A table with columns but zero rows still passes this check and is installed.
                if (dt == null || dt.Columns.Count == 0)
                {
                    return new(Error("The BACnet read returned no data — device unreachable, wrong device instance, or empty object selection. Nothing was created.").ToJsonString(), "error");
                }

                // Cap preview at 5 rows.
                TrimPreviewToCap(element, dt, 5);

                // In single-device mode, objects the helper holds after the preview read are
                // copied onto the element, so the saved data source lists them explicitly.
                if (singleDevice && helper.SelectedObjects is { Count: > 0 })
                {
                    element.SelectedProperties = helper.SelectedObjects;
                }

                // These locals are written inside the UI-thread delegate. Dispatcher.Invoke runs
                // synchronously, so they hold their final values once RunOnUiThread returns.
                string? elementJson = null;
                string? installError = null;
                // Adding to the project and adding the tree leaf both touch UI-bound objects, so
                // they run on the dispatcher thread.
                RunOnUiThread(() =>
                {
                    try
                    {
                        // A false result from AddOrUpdate stops before a tree leaf is created, so
                        // the explorer never shows an element that is not in the project.
                        if (Obdenix.Designer.Core.ObdenixProject.Package.Data.Elements.AddOrUpdate(element) == false)
                        {
                            installError = "Failed to add the new data source to the project.";
                            return;
                        }
                        // Passing no source item places the new leaf under the Data root folder.
                        AddDataTreeNode(MainWindow.Current, sourceItem: null, element);
                        // A serialization failure is swallowed on purpose. elementJson stays null,
                        // and the success payload just leaves out dataElementJson.
                        try { elementJson = JsonHelper.SerializeObject(element, false); } catch { }
                    }
                    catch (Exception ex) { installError = "Install failed: " + ex.Message; }
                });

                // An install failure reports an error even though the preview read succeeded.
                if (installError != null)
                    return new(Error(installError).ToJsonString(), "error");

                // Column names and types come from the element after the preview, and rowCount is
                // read after trimming, so it is at most 5.
                var colArr = new JsonArray();
                foreach (var c in element.Columns)
                    colArr.Add(new JsonObject { ["name"] = c.Name ?? string.Empty, ["type"] = c.DataType.ToString() });
                var elementObj = new JsonObject
                {
                    ["status"] = "ok",
                    ["elementName"] = element.Name ?? string.Empty,
                    ["subscriptionType"] = subscriptionType.ToString(),
                    ["port"] = port,
                    ["columns"] = colArr,
                    ["rowCount"] = dt.Rows.Count
                };
                // The serialized element is embedded as a JSON string value, not as a nested
                // object.
                if (elementJson != null) elementObj["dataElementJson"] = elementJson;
                // Both exits of this try block give an explicit status, so the caller never has to
                // infer it from the payload.
                return new(elementObj.ToJsonString(), "ok");
            }
            catch (OperationCanceledException) { return new(Cancelled().ToJsonString(), "cancelled"); }
            catch (Exception ex) { return new(Error("Failed to create the BACnet data source: " + FlattenExceptionMessage(ex) + " Nothing was created.").ToJsonString(), "error"); }
        }

        /// <summary>
        /// Parse the optional <c>objects</c> parameter into typed
        /// <see cref="BacNetObjectReference"/> entries. Returns null when the
        /// parameter is absent (caller falls back to single-device mode).
        /// Returns null + sets <paramref name="error"/> on malformed input.
        /// </summary>
        private static List<BacNetObjectReference>? ParseBacNetObjectRefs(AIApiHelper.ClientActionRequest action, out string? error)
        {
            // Clearing the error first means a null return without an error means "not supplied",
            // which is different from "supplied but invalid".
            error = null;
            // Any exception thrown while walking the JSON is reported as a parse error instead of
            // escaping to the dispatcher.
            try
            {
                // Params that are not a JSON object are treated as "no objects" and give no error.
                if (action.Params.ValueKind != JsonValueKind.Object) return null;
                // An 'objects' value that is present but not an array is treated as absent, not as
                // malformed.
                if (!action.Params.TryGetProperty("objects", out var el) || el.ValueKind != JsonValueKind.Array)
                    return null;

                // An empty array yields an empty list. The caller then treats it as no objects,
                // not as an error.
                var list = new List<BacNetObjectReference>();
                // One bad entry rejects the whole array, so a partially parsed selection is never
                // returned.
                foreach (var item in el.EnumerateArray())
                {
                    // Every required-field failure sets the same message, which lists the full
                    // expected entry shape.
                    if (item.ValueKind != JsonValueKind.Object)
                    { error = "Each entry in 'objects' needs: address (string), deviceId (number), typeName (string, e.g. 'AnalogInput'), objectInstance (number). Optional: objectName."; return null; }
                    if (!item.TryGetProperty("address", out var ad) || ad.ValueKind != JsonValueKind.String)
                    { error = "Each entry in 'objects' needs: address (string), deviceId (number), typeName (string, e.g. 'AnalogInput'), objectInstance (number). Optional: objectName."; return null; }
                    // TryGetUInt32 rejects negative, fractional and too-large ids, so deviceId -1
                    // fails the entry.
                    if (!item.TryGetProperty("deviceId", out var did) || !did.TryGetUInt32(out var deviceId))
                    { error = "Each entry in 'objects' needs: address (string), deviceId (number), typeName (string, e.g. 'AnalogInput'), objectInstance (number). Optional: objectName."; return null; }
                    if (!item.TryGetProperty("typeName", out var tn) || tn.ValueKind != JsonValueKind.String)
                    { error = "Each entry in 'objects' needs: address (string), deviceId (number), typeName (string, e.g. 'AnalogInput'), objectInstance (number). Optional: objectName."; return null; }
                    // objectInstance follows the same unsigned 32-bit rule as deviceId.
                    if (!item.TryGetProperty("objectInstance", out var oi) || !oi.TryGetUInt32(out var objectInstance))
                    { error = "Each entry in 'objects' needs: address (string), deviceId (number), typeName (string, e.g. 'AnalogInput'), objectInstance (number). Optional: objectName."; return null; }

                    // objectName is optional, and a non-string value is treated as missing.
                    string? objectName = item.TryGetProperty("objectName", out var onEl) && onEl.ValueKind == JsonValueKind.String
                        ? onEl.GetString()
                        : null;

                    // Each reference is built as an Object node. The display name falls back to
                    // the type name, so an entry without objectName and with typeName
                    // "AnalogInput" is named "AnalogInput".
                    list.Add(new BacNetObjectReference(
                        ad.GetString()!,
                        deviceId,
                        BacNetNodeType.Object,
                        objectInstance,
                        tn.GetString()!,
                        objectName ?? tn.GetString()!));
                }
                // On success the list keeps the order of the input array.
                return list;
            }
            catch (Exception ex)
            {
                // Only the exception message is returned, wrapped with the parameter name.
                error = "Could not parse 'objects': " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Quick check: is the given action type one of the client-opened-
        /// dialog actions?
        /// </summary>
        public static bool RequiresUserInteraction(AIApiHelper.ClientActionRequest action)
        {
            // A null action gives false. Only the two exact, case-sensitive dialog type strings
            // give true.
            return action?.Type is "open_datasource_dialog"
                or "edit_datasource_dialog";
        }

        /// <summary>
        /// True while an AI-driven datasource dialog flow holds the
        /// placeholder name lock.
        /// </summary>
        internal static bool AiDialogNameLocked { get; private set; }

        /// <summary>Expected placeholder name while <see cref="AiDialogNameLocked"/>.</summary>
        internal static string? AiDialogDummyName { get; private set; }

        /// <summary>
        /// Begin stores the placeholder name first and then raises the flag. The lock stays set
        /// until EndAiDialogNameLock is called, and calls are not counted.
        /// </summary>
        internal static void BeginAiDialogNameLock(string dummyName)
        {
            // Writing the name before the flag means that, on this thread, the flag is never seen
            // set without a name.
            AiDialogDummyName = dummyName;
            AiDialogNameLocked = true;
        }

        /// <summary>
        /// End clears the flag and then the name, so the state returns to unlocked with no
        /// placeholder, whatever came before.
        /// </summary>
        internal static void EndAiDialogNameLock()
        {
            AiDialogNameLocked = false;
            AiDialogDummyName = null;
        }

        /// <summary>
        /// The Microsoft Graph datasource types required for the entity the
        /// AI is setting up, or <c>null</c> when no scope lock is active.
        /// </summary>
        internal static IReadOnlyList<MicrosoftGraphDatasourceType>? AiRequiredMsGraphTypes { get; private set; }

        /// <summary>
        /// The list is stored as passed, and a non-null value is what marks the scope lock as
        /// active.
        /// </summary>
        internal static void BeginAiMsGraphScopeLock(IReadOnlyList<MicrosoftGraphDatasourceType> requiredTypes)
        {
            AiRequiredMsGraphTypes = requiredTypes;
        }

        /// <summary>
        /// Setting the list back to null ends the lock. This matches the property's documented "no
        /// scope lock" meaning.
        /// </summary>
        internal static void EndAiMsGraphScopeLock()
        {
            AiRequiredMsGraphTypes = null;
        }

        /// <summary>
        /// Executes the action and prepares the JSON payload to send
        /// back to the cloud.
        /// </summary>
        public static async Task<ActionExecutionResult> ExecuteAsync(AIApiHelper.ClientActionRequest action, CancellationToken ct)
        {
            // A null action still produces a well-formed error payload, so the caller always gets
            // JSON back.
            if (action == null)
                return Wrap(Error("Action payload was null."));

            // Every handler runs inside this try, so an exception a handler does not catch still
            // becomes a status the caller can store.
            try
            {
                // Matching is on the exact, case-sensitive type string. A type with a different
                // case falls through to the unknown-type error.
                switch (action.Type)
                {
                    case "list_existing_datasources":
                        return await ListExistingDataSourcesAsync(action, ct).ConfigureAwait(false);

                    case "open_datasource_dialog":
                        return await OpenDataSourceDialogAsync(action, ct).ConfigureAwait(false);

                    case "edit_datasource_dialog":
                        return await EditDataSourceDialogAsync(action, ct).ConfigureAwait(false);

                    case "read_datasource_schema":
                        return await ReadDataSourceSchemaAsync(action, ct).ConfigureAwait(false);

                    case "run_query_preview":
                        return await RunQueryPreviewAsync(action, ct).ConfigureAwait(false);

                    case "update_datasource_query":
                        return await UpdateDataSourceQueryAsync(action, ct).ConfigureAwait(false);

                    case "browse_opc_ua_tree":
                        return await BrowseOpcUaTreeAsync(action, ct).ConfigureAwait(false);

                    case "update_opc_ua_subscription":
                        return await UpdateOpcUaSubscriptionAsync(action, ct).ConfigureAwait(false);

                    case "inspect_excel_workbook":
                        return await InspectExcelWorkbookAsync(action, ct).ConfigureAwait(false);

                    case "create_excel_datasource":
                        return await CreateExcelDataSourceAsync(action, ct).ConfigureAwait(false);

                    case "delete_datasource":
                        return await DeleteDataSourceAsync(action, ct).ConfigureAwait(false);

                    case "list_hub_lists":
                        return await ListHubListsAsync(action, ct).ConfigureAwait(false);

                    case "create_hub_list_datasource":
                        return await CreateHubListDataSourceAsync(action, ct).ConfigureAwait(false);

                    case "browse_hub_folders":
                        return await BrowseHubFoldersAsync(action, ct).ConfigureAwait(false);

                    case "create_hub_files_datasource":
                        return await CreateHubFilesDataSourceAsync(action, ct).ConfigureAwait(false);

                    case "browse_bacnet_devices":
                        return await DiscoverBacNetDevicesAsync(action, ct).ConfigureAwait(false);

                    case "browse_bacnet_objects":
                        // Unlike the other handlers, this one is called without the cancellation
                        // token.
                        return await BrowseBacNetObjectsAsync(action).ConfigureAwait(false);

                    case "create_bacnet_datasource":
                        return await CreateBacNetDataSourceAsync(action, ct).ConfigureAwait(false);

                    case "list_msgraph_entities":
                        return await ListMsGraphEntitiesAsync(action, ct).ConfigureAwait(false);

                    case "create_msgraph_datasource":
                        return await CreateMsGraphDataSourceAsync(action, ct).ConfigureAwait(false);

                    case "inspect_rest_response":
                        return await InspectRestResponseAsync(action, ct).ConfigureAwait(false);

                    case "create_rest_datasource":
                        return await CreateRestDataSourceAsync(action, ct).ConfigureAwait(false);

                    case "browse_mqtt_topics":
                        return await BrowseMqttTopicsAsync(action, ct).ConfigureAwait(false);

                    case "update_mqtt_subscription":
                        return await UpdateMqttSubscriptionAsync(action, ct).ConfigureAwait(false);

                    case "browse_obdenix_box_sources":
                        return await BrowseObdenixBoxSourcesAsync(action, ct).ConfigureAwait(false);

                    case "create_obdenix_box_datasource":
                        return await CreateObdenixBoxDataSourceAsync(action, ct).ConfigureAwait(false);

                    // Unknown types return an error payload that names the type instead of
                    // throwing.
                    default:
                        return Wrap(Error("Unknown client-action type: " + action.Type));
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation from any handler maps to a payload with status "cancelled" and no
                // message.
                return Wrap(Cancelled());
            }
            catch (Exception ex)
            {
                // Only the outermost exception message is kept here, unlike the flattened chain
                // used by the BACnet handler.
                return Wrap(Error("Handler crashed: " + ex.Message));
            }
        }

        /// <summary>
        /// Wrap takes the status string from the payload itself, so the status it returns always
        /// matches the JSON it serializes.
        /// </summary>
        private static ActionExecutionResult Wrap(JsonObject payload)
        {
            // A payload without a string "status" is reported as "error". A null payload gives
            // "{}" with status "error".
            string status = payload?["status"]?.GetValue<string>() ?? "error";
            return new(payload?.ToJsonString() ?? "{}", status);
        }

        /// <summary>
        /// Run a block of code on the UI thread if we are a background
        /// invoker, otherwise run it inline. WPF objects require the UI thread.
        /// </summary>
        private static void RunOnUiThread(Action action)
        {
            // Invoke is used only when a dispatcher exists and the current thread has no access to
            // it. Without an Application, or when already on the UI thread, the delegate runs
            // inline.
            if (Application.Current?.Dispatcher is { } d && !d.CheckAccess())
            {
                // Invoke blocks until the delegate finishes, so callers can read values it
                // assigned right after this call.
                d.Invoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Returns the string value, or null when Params is not an object, the key is missing or
        /// the value is not a JSON string. Numbers are not converted.
        /// </summary>
        private static string? TryGetString(AIApiHelper.ClientActionRequest action, string property)
        {
            try
            {
                // Any exception while reading is swallowed and the result is null, the same as
                // "not supplied".
                if (action.Params.ValueKind == JsonValueKind.Object &&
                    action.Params.TryGetProperty(property, out var el) &&
                    el.ValueKind == JsonValueKind.String)
                {
                    return el.GetString();
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns only the string entries of the array and skips the rest, so ["a", 1, "b"]
        /// becomes ["a", "b"]. A missing key or a non-array value gives null.
        /// </summary>
        private static List<string>? TryGetStringList(AIApiHelper.ClientActionRequest action, string property)
        {
            try
            {
                if (action.Params.ValueKind == JsonValueKind.Object &&
                    action.Params.TryGetProperty(property, out var el) &&
                    el.ValueKind == JsonValueKind.Array)
                {
                    return el.EnumerateArray()
                        .Where(e => e.ValueKind == JsonValueKind.String)
                        .Select(e => e.GetString()!)
                        .ToList();
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Map the cloud-side <c>kind</c> parameter on a
        /// <c>create_msgraph_datasource</c> call to the typed enum the
        /// Designer's helpers consume. Returns <c>null</c> for an
        /// unrecognised kind so the caller can error out cleanly.
        /// </summary>
        internal static MicrosoftGraphDatasourceType? MapMsGraphKindToType(string? kind)
        {
            // The kind is trimmed and lower-cased before matching, so " Teams " maps to
            // MicrosoftTeams. A null kind and any unlisted kind both give null.
            return kind?.Trim().ToLowerInvariant() switch
            {
                "calendar" => MicrosoftGraphDatasourceType.MicrosoftCalendar,
                "outlook" => MicrosoftGraphDatasourceType.MicrosoftOutlook,
                "teams" => MicrosoftGraphDatasourceType.MicrosoftTeams,
                "todo" => MicrosoftGraphDatasourceType.MicrosoftToDo,
                "sharepoint" => MicrosoftGraphDatasourceType.MicrosoftSharepointLists,
                _ => null
            };
        }

        /// <summary>
        /// Trims the element's Items list and the shared DataTable down
        /// to <paramref name="cap"/> rows after a preview fetch.
        /// </summary>
        private static void TrimPreviewToCap(ListElementInfo element, System.Data.DataTable? dt, int cap)
        {
            // Both trims run in one UI-thread delegate, so the element's Items and the table
            // shrink together.
            RunOnUiThread(() =>
            {
                // Rows are removed from the end, so the first cap rows are kept. With 12 items and
                // cap 5, the last 7 are removed.
                if (element?.Items != null)
                {
                    while (element.Items.Count > cap)
                        element.Items.RemoveAt(element.Items.Count - 1);
                }
                // The table is trimmed separately from Items, so the two counts match only when
                // both started with at least cap rows.
                if (dt?.Rows != null)
                {
                    while (dt.Rows.Count > cap)
                        dt.Rows.RemoveAt(dt.Rows.Count - 1);
                }
            });
        }

        /// <summary>
        /// De-duplicate a proposed data-source name against a snapshot
        /// of names already in the project. Appends _2, _3, … until
        /// free. Caller supplies the snapshot so the check and the add
        /// happen against the same baseline.
        /// </summary>
        private static string MakeUniqueElementName(string baseName, HashSet<string> existing)
        {
            // A blank base name falls back to "Excel". A non-blank one is trimmed before it is
            // compared.
            string safe = string.IsNullOrWhiteSpace(baseName) ? "Excel" : baseName.Trim();
            if (!existing.Contains(safe))
                return safe;
            // Suffixes start at _2, so the first duplicate of "Sales" becomes "Sales_2" and the
            // plain name stands for the first copy.
            int n = 2;
            // The loop ends because the snapshot is finite and each step tries a new suffix. The
            // returned name is not added to the set.
            while (true)
            {
                string candidate = $"{safe}_{n}";
                if (!existing.Contains(candidate))
                    return candidate;
                n++;
            }
        }

        /// <summary>
        /// Locate the package-explorer node whose Data equals
        /// <paramref name="name"/>, or null when not present.
        /// </summary>
        private static TreeViewBaseItem? FindDataTreeItem(MainWindow? mainWindow, string name)
        {
            // Without a window, view model or explorer collection, the search returns null instead
            // of throwing.
            var roots = mainWindow?.ViewModel?.PackageExplorerItems;
            if (roots == null) return null;

            // The tree is walked depth-first with an explicit stack instead of recursion. Because
            // roots are pushed in order, the last root is examined first.
            var stack = new Stack<TreeViewBaseItem>();
            foreach (var root in roots) stack.Push(root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                // Matching compares each node's Data with the name ordinally and returns the first
                // node popped. Only TreeViewNodeItem nodes have their children explored.
                if (string.Equals(node.Data, name, StringComparison.Ordinal))
                    return node;
                if (node is TreeViewNodeItem n)
                {
                    foreach (TreeViewBaseItem child in n.Children)
                        stack.Push(child);
                }
            }
            return null;
        }

        /// <summary>
        /// Attach a TreeViewLeafItem for the freshly-registered data
        /// source so it shows up in the package explorer.
        ///
        /// <paramref name="sourceItem"/> is the node we are replacing
        /// or adjacent to; its parent receives the new leaf. Without one
        /// the leaf goes under the Data root.
        /// </summary>
        private static void AddDataTreeNode(MainWindow? mainWindow, TreeViewBaseItem? sourceItem, ListElementInfo element)
        {
            // The new leaf becomes a sibling of the source item. Without a source item, it goes
            // under the Data folder found by GetDataRootNode.
            var parent = sourceItem?.Parent ?? GetDataRootNode(mainWindow);
            // When no parent can be found, no leaf is added and nothing is reported. The element
            // stays in the project but is not shown in the explorer.
            if (parent == null) return;

            // The element's name is used both as the leaf label and as its Data, which is the
            // value FindDataTreeItem matches on.
            var leaf = new TreeViewLeafItem(element.Name!, TreeViewLeafItemTypes.Data, element.Name!)
            {
                Parent = parent,
                IconName = element.GetDisplayIcon(),
                Object = element,
                ToolTip = element.ToTypeName()
            };
            // The leaf is appended at the end of the parent's children, not inserted in sorted
            // order.
            parent.Children.Add(leaf);
        }

        /// <summary>
        /// Only JSON true and false are accepted. The string "true", a number, a missing key or
        /// non-object Params all give null.
        /// </summary>
        private static bool? TryGetBool(AIApiHelper.ClientActionRequest action, string property)
        {
            try
            {
                if (action.Params.ValueKind == JsonValueKind.Object &&
                    action.Params.TryGetProperty(property, out var el))
                {
                    if (el.ValueKind == JsonValueKind.True) return true;
                    if (el.ValueKind == JsonValueKind.False) return false;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Walk the Exception.InnerException chain (up to five levels) and
        /// flatten the messages into a single readable string, skipping
        /// consecutive duplicates.
        /// </summary>
        private static string FlattenExceptionMessage(Exception ex)
        {
            // At most five exceptions are read, starting with the outer one and following
            // InnerException.
            var messages = new List<string>();
            var cur = ex;
            int depth = 0;
            while (cur != null && depth < 5)
            {
                // Blank messages are skipped. A message equal to the one just added is dropped, so
                // "A", "A", "B" becomes "A | B".
                var msg = cur.Message?.Trim();
                if (!string.IsNullOrEmpty(msg))
                {
                    // Only adjacent repeats are removed, so "A", "B", "A" stays as three entries.
                    if (messages.Count == 0 || !string.Equals(messages[^1], msg, StringComparison.Ordinal))
                        messages.Add(msg);
                }
                cur = cur.InnerException;
                depth++;
            }
            return string.Join(" | ", messages);
        }

        /// <summary>
        /// Returns the first child node of the first package-explorer
        /// root — the "Data" folder. Returns null when the package
        /// structure can't be resolved.
        /// </summary>
        private static TreeViewNodeItem? GetDataRootNode(MainWindow? mainWindow)
        {
            // This relies on the first explorer root being the package and its first child being
            // the Data folder.
            var roots = mainWindow?.ViewModel?.PackageExplorerItems;
            if (roots == null || roots.Count == 0) return null;
            var package = roots[0];
            if (package.Children.Count == 0) return null;
            // If that first child is a leaf rather than a TreeViewNodeItem, the result is null.
            return package.Children[0] as TreeViewNodeItem;
        }

        /// <summary>
        /// A number that fails TryGetInt32, such as 3.5 or a value beyond Int32, gives null, so
        /// callers can use their own default.
        /// </summary>
        private static int? TryGetInt(AIApiHelper.ClientActionRequest action, string property)
        {
            try
            {
                if (action.Params.ValueKind == JsonValueKind.Object &&
                    action.Params.TryGetProperty(property, out var el) &&
                    el.ValueKind == JsonValueKind.Number &&
                    el.TryGetInt32(out int n))
                {
                    return n;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// A cancelled payload holds only the status, so Wrap reads "cancelled" from it.
        /// </summary>
        private static JsonObject Cancelled() => new()
        {
            ["status"] = "cancelled"
        };

        /// <summary>
        /// Every error payload has this two-field shape, which Wrap and the direct constructors all
        /// rely on.
        /// </summary>
        private static JsonObject Error(string message) => new()
        {
            ["status"] = "error",
            ["errorMessage"] = message
        };

        /// <summary>
        /// The work is synchronous, so the handler returns a completed task and ignores the token.
        /// </summary>
        private static Task<ActionExecutionResult> ListExistingDataSourcesAsync(
            AIApiHelper.ClientActionRequest action, CancellationToken ct)
        {
            JsonObject? payload = null;
            // The project element collection is read on the UI thread, and the payload is assigned
            // inside the delegate before Invoke returns.
            RunOnUiThread(() =>
            {
                var package = Obdenix.Designer.Core.ObdenixProject.Package;
                // With no project or element list loaded, an empty list with status "ok" and a
                // note is returned instead of an error.
                if (package?.Data?.Elements == null)
                {
                    payload = new JsonObject
                    {
                        ["status"] = "ok",
                        ["datasources"] = new JsonArray(),
                        ["note"] = "No project loaded."
                    };
                    return;
                }

                var arr = new JsonArray();
                // Only ListElementInfo elements are listed. Other element kinds in the collection
                // are skipped.
                foreach (var element in package.Data.Elements.OfType<ListElementInfo>())
                {
                    // ElementTypeName is used when it is set, and otherwise the runtime class
                    // name.
                    var elementObj = new JsonObject
                    {
                        ["name"] = element.Name ?? string.Empty,
                        ["elementType"] = element.ElementTypeName ?? element.GetType().Name
                    };
                    // connectionId is included only for connection-based elements with a non-empty
                    // id, and is left out otherwise.
                    if (element is ConnectionListElementInfo conn && !string.IsNullOrEmpty(conn.ConnectionId))
                        elementObj["connectionId"] = conn.ConnectionId;
                    arr.Add(elementObj);
                }

                payload = new JsonObject
                {
                    ["status"] = "ok",
                    ["datasources"] = arr
                };
            });

            // The returned status is "ok" regardless of the fallback text used when payload is
            // null.
            return Task.FromResult(new ActionExecutionResult(
                payload?.ToJsonString() ?? "{\"status\":\"error\",\"errorMessage\":\"reader produced no payload\"}",
                "ok"));
        }
    }
}
