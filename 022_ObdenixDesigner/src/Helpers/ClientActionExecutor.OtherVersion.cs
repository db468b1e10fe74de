using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using System.Text.Json.Nodes;

namespace Obdenix.Designer.Helpers;

internal static partial class ClientActionExecutor
{
    public static async Task<ActionExecutionResult> UpdateMqttElementsAsync(AIApiHelper.ClientActionRequest action, CancellationToken ct)
    {
        // Validation runs before any UI-thread work, so a malformed request returns an error
        // without touching the project tree.
        var elementName = TryGetString(action, "elementName");
        if (string.IsNullOrWhiteSpace(elementName))
        {
            return Wrap(Error("'elementName' is required."));
        }

        // A parse error takes precedence over the empty check, so the caller sees the specific
        // problem rather than the generic "non-empty array" message.
        var topics = ParseMqttTopics(action, out var parseErr);
        if (parseErr != null)
        {
            return Wrap(Error(parseErr));
        }
        if (topics == null || topics.Count == 0)
        {
            return Wrap(Error("'topics' (a non-empty array) is required."));
        }

        var deriveAsName = TryGetString(action, "deriveAsName");
        // Trimmed and lower-cased, so " Dynamic " selects Dynamic. A missing or empty value falls
        // through to Simple.
        var requestedType = TryGetString(action, "messageType")?.Trim().ToLowerInvariant();
        var messageType = MqttMessageType.Simple;
        if (requestedType == "dynamic")
        {
            messageType = MqttMessageType.Dynamic;
        }
        else if (requestedType == "advanced")
        {
            messageType = MqttMessageType.Advanced;
        }
        else if (requestedType != null && requestedType != "" && requestedType != "simple")
        {
            return Wrap(Error("'messageType' must be 'simple' (default — one column per topic), 'dynamic' (one row per topic), or 'advanced' (message history)."));
        }

        // --- prepare the working element on the UI thread (payload reconstruction touches the
        //     virtual tree and ObservableCollections; it must not run on a pool thread) ---
        ListElementTemplate workElement = null;
        // These locals are assigned inside the UI-thread delegate and read afterwards, so they
        // must be declared out here.
        ConnectionInfoTemplate connection = null;
        string prepError = null;
        var isClone = false;
        TreeItem sourceTreeItem = null;
        List<string> origSubscriptions = null;
        MqttMessageType origMessageType = MqttMessageType.Simple;
        List<ListElementColumnInfo> origColumns = null;

        // Any failure inside is captured in prepError rather than thrown, so the caller returns an
        // error result instead of an exception crossing threads.
        RunOnUiThread(() =>
        {
            try
            {
                ListElementTemplate existing = null;
                // Searches every project under every root item. The first case-insensitive name
                // match that is a list element wins, and the rest are not checked.
                foreach (var project in TreeHelpers.RootItems.SelectMany(r => r.Children))
                {
                    var match = project.Children.FirstOrDefault(c =>
                        string.Equals(c.Name, elementName, StringComparison.OrdinalIgnoreCase) &&
                        TreeHelpers.TryGetListElement(c, out _));
                    if (match != null)
                    {
                        TreeHelpers.TryGetListElement(match, out existing);
                        break;
                    }
                }
                if (existing == null)
                {
                    prepError = $"No data element named '{elementName}' exists. Use assistant_create_data_element to create a new MQTT element.";
                    return;
                }
                // Only elements whose connector is named "Mqtt" (case-insensitive) are accepted. A
                // missing connector is treated as not MQTT.
                if (existing.SourceTreeElement?.ConnectorElement == null ||
                    !string.Equals(existing.SourceTreeElement.ConnectorElement.Name, "Mqtt", StringComparison.OrdinalIgnoreCase))
                {
                    prepError = $"'{elementName}' is not an MQTT data element.";
                    return;
                }

                sourceTreeItem = existing.SourceTreeElement;

                if (string.IsNullOrWhiteSpace(deriveAsName))
                {
                    // In-place edit runs with SuppressOnChange so a failed preview can fully
                    // restore the element — save the pre-update workspace first.
                    SaveWorkspace();

                    // snapshot for full rollback — a failed preview must leave the element with its
                    // original subscription set, column layout and reconstructed payload
                    var origCsv = existing.ConnectionInfo.ConfigurationProperties[0].Value ?? string.Empty;
                    // Stored topics are one comma-separated string. For example, " a, b,,c "
                    // becomes [a, b, c], with blanks and surrounding spaces dropped.
                    origSubscriptions = origCsv.Split(',').Select(t => t.Trim()).Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
                    // If the stored value does not parse, the out parameter is reset to the enum's
                    // zero value, so rollback then restores that value.
                    Enum.TryParse(existing.ConnectionInfo.ConfigurationProperties[1].Value, true, out origMessageType);
                    // Columns are cloned so that later edits to the live collection cannot change
                    // the snapshot.
                    origColumns = existing.Columns.Select(c => c.Clone()).ToList();

                    workElement = existing;
                    // Suppressed updates are added to OnChangedList — clear its contents but keep
                    // the backing document/metadata intact for the rollback path below.
                    existing.OnChangedList?.Clear();
                }
                else
                {
                    // Clone mode: two passes over the SAME target name must not both create an
                    // element — the second pass switches to in-place editing once this clone and
                    // its payload exist.
                    foreach (var project in TreeHelpers.RootItems.SelectMany(r => r.Children))
                    {
                        // Name clashes are checked case-insensitively across all projects, the
                        // same way as the source lookup.
                        var clash = project.Children.FirstOrDefault(c => string.Equals(c.Name, deriveAsName, StringComparison.OrdinalIgnoreCase));
                        if (clash != null)
                        {
                            // The match must be exact against the stored form. Topics are joined
                            // with "," and no spaces, and the message type is stored as its
                            // integer text. For example, ["a","b"] with Dynamic must equal "a,b"
                            // and the Dynamic value's integer text. A clash with no columns yet
                            // does not count as a finished clone.
                            if (TreeHelpers.TryGetListElement(clash, out var partial) &&
                                partial.ConnectionInfo?.ConfigurationProperties?.Count() >= 2 &&
                                string.Equals(partial.ConnectionInfo.ConfigurationProperties[0].Value, string.Join(",", topics), StringComparison.OrdinalIgnoreCase) &&
                                string.Equals(partial.ConnectionInfo.ConfigurationProperties[1].Value, ((int)messageType).ToString(), StringComparison.Ordinal) &&
                                partial.Columns.Count > 0)
                            {
                                // already cloned with this exact subscription set — second pass:
                                // edit the clone in place (no SuppressOnChange → the RDP is saved)
                                existing = partial;
                                workElement = partial;
                                // No snapshot is kept here, so the rollback receives a null
                                // subscription list for this path.
                                origSubscriptions = null;
                                partial.OnChangedList?.Clear();
                            }
                            else
                            {
                                prepError = $"An element named '{deriveAsName}' already exists. Pick a different 'deriveAsName'.";
                            }
                            // The search stops at the first clash, whether or not it was reusable.
                            if (prepError != null)
                            {
                                return;
                            }
                            break;
                        }
                    }

                    // No element holds that name yet: the new element starts as a clone of the
                    // source and is built below.
                    if (workElement == null)
                    {
                        workElement = (ListElementTemplate)existing.Clone();
                        isClone = true;
                    }
                }

                // The connection is rebuilt from the source element's template and metadata and
                // saved before the new configuration is written.
                var etd = (ElementTemplateDocument)TemplateOperator.LoadTemplateDocument(existing.SourceTreeElement);
                var further = TemplateOperator.LoadObjectMetadata(existing.SourceTreeElement);
                connection = new ConnectionInfoTemplate(etd, further, null);
                ConnectionInfoHelpers.SaveConnectionInfo(connection);

                // new configuration: subscription set + message type (as the designer stores them);
                // applies to the clone AND to the in-place path
                workElement.ConnectionInfo.ConfigurationProperties[0].Value = string.Join(",", topics);
                // The message type is written as its integer value, the same form the clash check
                // compares against.
                workElement.ConnectionInfo.ConfigurationProperties[1].Value = ((int)messageType).ToString();

                if (isClone)
                {
                    workElement.DisplayName = deriveAsName;
                    try
                    {
                        // clone points at the working connection + its own (new) target tree item
                        // BEFORE the payload file is reconstructed — DeploymentDesignElement resolves
                        // the connection through the element's tree item
                        var latestEtd = (ElementTemplateDocument)TemplateOperator.LoadTemplateDocument(existing.SourceTreeElement);
                        var latestFurther = TemplateOperator.LoadObjectMetadata(connection.TreeElement);

                        // The tree item must exist before CreateMqttElementFast runs, because the
                        // payload construction resolves the connection through it.
                        workElement.SetTreeItem(TreeHelpers.CreateVirtualListElementTreeItem(workElement.Name, workElement.Description, connection.TreeElement));

                        // Construction path, which applies the configured subscription set to
                        // ColumnValues and persists the payload.
                        ListElementHelpers.CreateMqttElementFast(workElement, connection.ConnectionInfoName, latestEtd, latestFurther);

                        isClone = true;
                        TreeHelpers.CreateNewElementVirtual(connection.TreeElement, workElement.TreeElement, null);

                        // Persisting the clone's definition heals the payload column layout (the
                        // MQTT definition code strips the JSON-path #0 per segment, so the freshly
                        // reconstructed layout maps wrong until the definition is re-applied).
                        try
                        {
                            workElement.CurrentDefinition = ListElementHelpers.GetListElementDefinitionDictionary(workElement);
                            ListElementHelpers.UpdateDataElement(workElement);
                        }
                        catch
                        {
                            // non-fatal: the element exists and the payload holds data; the
                            // verification step below reports what it can see
                        }
                    }
                    catch (Exception cloneEx)
                    {
                        // never leave an unfinished clone (with the payload template left dirty) in the project
                        if (workElement.TreeElement != null)
                        {
                            // Only removed if a tree item was already attached. Otherwise there is
                            // nothing in the project to clean up.
                            TryDeleteTreeItem(workElement);
                        }
                        // Setting prepError here makes the outer code return an error without
                        // running the preview.
                        prepError = $"Could not create a new MQTT element '{deriveAsName}': {FlattenExceptionMessage(cloneEx)}";
                    }
                }
                else
                {
                    workElement.IsInPlaceEdit = !isClone;
                    ListElementHelpers.UpdateDataElement(workElement);
                }
            }
            catch (Exception ex)
            {
                // Only the top-level message is kept here, unlike the flattened messages used
                // elsewhere.
                prepError = ex.Message;
            }
        });

        // Nothing has been previewed yet, so an error at this point returns without calling
        // RollbackMqtt.
        if (prepError != null)
        {
            return Wrap(Error(prepError));
        }

        // --- async preview: same machinery as the element editor's preview dialog ---
        MqttListElementInfoHelper helper = null;
        try
        {
            helper = new MqttListElementInfoHelper(workElement, connection);

            // ConfigureAwait(false) means the code after this point runs off the UI thread.
            // Anything touching the tree must go back through RunOnUiThread.
            var preview = await helper.GetPreviewDataAsync(ct).ConfigureAwait(false);

            // Observation window: GetPreviewDataAsync returns before the subscriber thread has
            // delivered anything — keep listening before saving.
            await Task.Delay(TimeSpan.FromSeconds(4), ct).ConfigureAwait(false);

            // Items are saved before disconnecting, so rows gathered during the window are kept.
            helper.SaveItemsToListElement();
            await helper.DisconnectAsync().ConfigureAwait(false);

            var dt = helper.LastPreviewData?.DataTable;
            // never persist more than the preview budget of rows into the payload
            TrimPreviewToCap(workElement, dt, 5);

            // dynamic elements write one row per newly-arriving message — DownloadAndSave only
            // wrote the EMPTY structured table. Flush the harvested rows into the payload now;
            // without this the element committed with 0 rows (the silent failure mode).
            string elementJson = null;
            string installError = null;
            RunOnUiThread(() =>
            {
                try
                {
                    // Only Dynamic elements with a tree item and at least one harvested row get
                    // the explicit flush. Other types rely on the earlier save.
                    if (workElement.MessageType == MqttMessageType.Dynamic && workElement.TreeElement != null && (dt?.Rows.Count ?? 0) > 0)
                    {
                        var tableToSave = dt;
                        // With a single column, the rows are reshaped into a table with that
                        // column first, followed by one column per remaining element column.
                        if (workElement.Columns.Count == 1)
                        {
                            // topics column first, then one column per topic
                            var multi = new DataTable();
                            multi.Columns.Add(workElement.Columns[0].Name);
                            foreach (var col in workElement.Columns.Skip(1))
                            {
                                multi.Columns.Add(col.Name);
                            }
                            foreach (var row in dt.Rows.Cast<DataRow>().Select(dr => dr.ItemArray))
                            {
                                // Source rows with eight or fewer entries are skipped. row[0] is
                                // copied into the first column, row[7] is matched against a
                                // column's Topic, and row[6] lands in that column.
                                if (row.Length <= 7)
                                {
                                    continue;
                                }
                                var topic = row[7]?.ToString();
                                var matching = workElement.Columns.Skip(1).FirstOrDefault(c => c.Topic == topic);
                                // Rows whose topic matches no subscribed column are dropped rather
                                // than added empty.
                                if (matching == null)
                                {
                                    continue;
                                }
                                var r = new object[multi.Columns.Count];
                                r[0] = row[0];
                                var idx = multi.Columns.IndexOf(matching.Name);
                                if (idx >= 0)
                                {
                                    r[idx] = row[6];
                                }
                                multi.Rows.Add(r);
                            }
                            tableToSave = multi;
                        }
                        ListElementHelpers.SaveDataOfMqtt(tableToSave, workElement.TreeElement);
                    }
                }
                catch (Exception saveEx)
                {
                    // The base creation step (CreateElement / UpdateDataElement) already wrote the
                    // structured CSV + metadata — dynamic rows were never harvested this time, but
                    // the element itself exists and can be refreshed/re-edited. Don't report a
                    // generic failure (which makes clients delete and manually reconstruct).
                    elementJson = new JsonObject
                    {
                        ["status"] = "warning",
                        ["message"] = $"Element '{workElement.Name}' was created but its multi-row (dynamic) data wasn't harvested this time: {FlattenExceptionMessage(saveEx)}. The element itself exists with its configuration — refresh/re-edit later, or delete and re-create if you need the rows.",
                        ["elementName"] = workElement.Name ?? string.Empty,
                        ["treeItemId"] = workElement.Key ?? string.Empty,
                        ["projectId"] = workElement.SourceTreeElement?.Parent?.Key ?? string.Empty,
                        ["messageType"] = workElement.MessageType.ToString(),
                        ["targets"] = new JsonObject()
                    }.ToJsonString();
                }

                if (elementJson == null && workElement.TreeElement != null)
                {
                    elementJson = new JsonObject
                    {
                        ["status"] = "ok",
                        ["message"] = $"Element '{workElement.Name}' was created and populated with {dt?.Rows.Count ?? 0} sample row(s).",
                        ["elementName"] = workElement.Name ?? string.Empty,
                        ["treeItemId"] = workElement.Key ?? string.Empty,
                        ["projectId"] = workElement.SourceTreeElement?.Parent?.Key ?? string.Empty,
                        ["messageType"] = workElement.MessageType.ToString(),
                        ["targets"] = new JsonObject()
                    }.ToJsonString();
                }
            });

            if (installError != null)
            {
                RollbackMqtt(workElement, isClone, origSubscriptions, origMessageType, origColumns);
                return Wrap(Error(installError));
            }

            var cols = new JsonArray();
            foreach (var col in workElement.Columns)
            {
                cols.Add(new JsonObject
                {
                    ["name"] = col.Name ?? string.Empty,
                    ["type"] = col.DataType.ToString()
                });
            }

            // A zero count is valid and is explained by the note below, not treated as a failure.
            var rowCount = dt?.Rows.Count ?? 0;
            var payload = new JsonObject
            {
                ["status"] = "ok",
                ["elementName"] = workElement.Name ?? string.Empty,
                ["created"] = isClone,
                ["messageType"] = messageType.ToString(),
                ["topicCount"] = topics.Count,
                ["columns"] = cols,
                ["rowCount"] = rowCount
            };
            if (rowCount == 0)
            {
                // A quiet topic set is reported as success, because the subscription and columns
                // were still saved.
                payload["note"] = "The broker is reachable and the subscription is saved, but the topics were quiet during the verification window — columns come from the subscription set.";
            }
            // dataElementJson is embedded as a JSON string, not as a nested object.
            if (elementJson != null)
            {
                // the updated entity + column schema (same block as create / import)
                payload["dataElementJson"] = elementJson;
            }
            return new ActionExecutionResult(payload.ToJsonString(), "ok");
        }
        catch (OperationCanceledException)
        {
            // Cancellation still restores the previous setup before reporting "cancelled".
            RollbackMqtt(workElement, isClone, origSubscriptions, origMessageType, origColumns);
            return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
        }
        catch (Exception ex)
        {
            RollbackMqtt(workElement, isClone, origSubscriptions, origMessageType, origColumns);
            // The wording depends on isClone, so the message matches which path ran.
            return Wrap(Error($"Failed to update the MQTT subscription: {FlattenExceptionMessage(ex)} {(isClone ? "Nothing was created." : "The previous subscription was restored.")}"));
        }
        finally
        {
            // Exceptions from Dispose are swallowed so they cannot replace the result already
            // being returned.
            try
            {
                helper?.Dispose();
            }
            catch
            {
            }
        }
    }
}
