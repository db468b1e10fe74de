/*
 * Handles three client actions: changing the topics and message type of an MQTT data source,
 * discovering BACnet devices, and listing one BACnet device's objects. The MQTT path validates the
 * request, runs MqttSubscriptionPreparation.Prepare on the UI thread to apply the new subscription
 * to the element or to a renamed clone, listens through MqttListElementInfoHelper to fill a
 * preview, then runs MqttSubscriptionInstall.Install on the UI thread. After Prepare succeeds, any
 * failure or cancellation calls RollbackMqtt with the values Prepare saved. The two BACnet actions
 * each open a UDP BacnetClient on the requested or default port, build a JSON result with counts
 * and a note when nothing is found, and dispose their clients in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO.BACnet;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.DataClients.BacNet;
using Obdenix.Designer.Core.DataClients.BacNet.TreeViewDemo;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers.ElementInfoHelpers;

namespace Obdenix.Designer.Helpers;

internal static partial class ClientActionExecutor
{
    /// <summary>
    /// Sets the topics and message type of an MQTT data source, in place or on a renamed clone,
    /// listens to the broker for a few seconds to fill the preview, and keeps the change; a
    /// failure restores the source's previous subscription.
    /// </summary>
    private static async Task<ActionExecutionResult> UpdateMqttSubscriptionAsync(AIApiHelper.ClientActionRequest action, CancellationToken ct)
    {
        var elementName = TryGetString(action, "elementName");
        if (string.IsNullOrWhiteSpace(elementName))
            return Wrap(Error("'elementName' is required."));

        // A parse problem is checked before the null/empty test, so a malformed topics array gets
        // its specific message rather than the generic one.
        var topics = ParseMqttTopics(action, out var parseErr);
        if (parseErr != null)
            return Wrap(Error(parseErr));
        if (topics == null || topics.Count == 0)
            return Wrap(Error("'topics' (a non-empty array) is required."));

        // Trimming and lowercasing mean " Dynamic " selects Dynamic. A missing or empty value
        // falls back to Simple, and any other text is rejected.
        var requestedType = TryGetString(action, "messageType")?.Trim().ToLowerInvariant();
        var messageType = MqttMessageType.Simple;
        if (requestedType == "dynamic")
            messageType = MqttMessageType.Dynamic;
        else if (requestedType == "advanced")
            messageType = MqttMessageType.Advanced;
        else if (!string.IsNullOrEmpty(requestedType) && requestedType != "simple")
            return Wrap(Error("'messageType' must be 'simple' (default — one column per topic), 'dynamic' (one row per topic), or 'advanced' (message history)."));

        var preparation = new MqttSubscriptionPreparation
        {
            elementName = elementName,
            deriveAsName = TryGetString(action, "deriveAsName"),
            topics = topics,
            messageType = messageType
        };
        // Prepare reads and changes project elements, so it runs on the UI thread. It reports
        // problems through prepError rather than throwing, and every error path returns before any
        // element is modified.
        RunOnUiThread(preparation.Prepare);
        if (preparation.prepError != null)
            return Wrap(Error(preparation.prepError));

        // From here on, workElement already carries the new subscription, so every failure path
        // below restores it. For a clone, the saved originals are null.
        var workElement = preparation.workElement;
        try
        {
            System.Data.DataTable? dt;
            // LastPreviewData is read inside the using block, after the disconnect and before the
            // helper is disposed.
            using (var helper = new MqttListElementInfoHelper(workElement, preparation.connection))
            {
                await helper.GetPreviewDataAsync(ct).ConfigureAwait(false);
                // The subscriber delivers after the preview call returns: listen a while before
                // keeping what arrived.
                await Task.Delay(TimeSpan.FromSeconds(4), ct).ConfigureAwait(false);
                // Saving happens only after the wait, so anything delivered during the listening
                // window is included.
                helper.SaveItemsToListElement();
                await helper.DisconnectAsync().ConfigureAwait(false);
                dt = helper.LastPreviewData?.DataTable;
            }
            // The preview table is trimmed with a cap of 5 before the element is installed.
            TrimPreviewToCap(workElement, dt, 5);

            // Install also runs on the UI thread. If it reports an error, the change is rolled
            // back, because an in-place edit has already altered the element.
            var install = new MqttSubscriptionInstall { preparation = preparation };
            RunOnUiThread(install.Install);
            if (install.installError != null)
            {
                RollbackMqtt(workElement, preparation.isClone, preparation.origSubscriptions, preparation.origMessageType, preparation.origColumns);
                return Wrap(Error(install.installError));
            }

            // These are the columns CreateColumnsFromSubscriptions built in Prepare; a null column
            // name is reported as an empty string.
            var cols = new JsonArray();
            foreach (var col in workElement.Columns)
                cols.Add(new JsonObject { ["name"] = col.Name ?? string.Empty, ["type"] = col.DataType.ToString() });

            // A null preview table counts as zero rows, which adds the quiet-topics note.
            var rowCount = dt?.Rows.Count ?? 0;
            var payload = new JsonObject
            {
                ["status"] = "ok",
                ["elementName"] = workElement.Name ?? string.Empty,
                ["created"] = preparation.isClone,
                ["messageType"] = messageType.ToString(),
                ["topicCount"] = topics.Count,
                ["columns"] = cols,
                ["rowCount"] = rowCount
            };
            if (rowCount == 0)
                payload["note"] = "The broker is reachable and the subscription is saved, but the topics were quiet during the verification window — columns come from the subscription set.";
            // elementJson is null when serialization failed inside Install. The payload then
            // simply omits dataElementJson.
            if (install.elementJson != null)
                payload["dataElementJson"] = install.elementJson;
            return new ActionExecutionResult(payload.ToJsonString(), "ok");
        }
        catch (OperationCanceledException)
        {
            // Cancellation can arrive during the preview call or the four-second wait. Either way,
            // the previous state is restored before reporting "cancelled".
            RollbackMqtt(workElement, preparation.isClone, preparation.origSubscriptions, preparation.origMessageType, preparation.origColumns);
            return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
        }
        catch (Exception ex)
        {
            RollbackMqtt(workElement, preparation.isClone, preparation.origSubscriptions, preparation.origMessageType, preparation.origColumns);
            // The wording depends on isClone: a clone is never added to the project before
            // Install, so nothing is left behind, while an in-place edit gets its old values back.
            return Wrap(Error($"Failed to update the MQTT subscription: {FlattenExceptionMessage(ex)} {(preparation.isClone ? "Nothing was created." : "The previous subscription was restored.")}"));
        }
    }

    /// <summary>
    /// Resolves the MQTT data source an edit targets and applies the requested topics and
    /// message type, either to the element itself or to a renamed clone of it.
    /// </summary>
    private sealed partial class MqttSubscriptionPreparation
    {
        // What the edit asks for: the data source, an optional name for a clone, the topics and
        // the message type.
        public string elementName = null!;
        /// <summary>
        /// A null or blank value means edit in place; any other value makes Prepare work on a clone
        /// with a unique name derived from it.
        /// </summary>
        public string? deriveAsName;
        public IEnumerable<MqttListElementSubscriptionTopicInfo> topics = Array.Empty<MqttListElementSubscriptionTopicInfo>();
        public MqttMessageType messageType;

        // What Prepare found: an error, or the element to change (the source or its clone) and,
        // for an edit in place, the values to restore.
        public string? prepError;
        /// <summary>
        /// Taken from the source element and handed to the preview helper, whether the work element
        /// is the source or its clone.
        /// </summary>
        public ConnectionManager.MqttConnectionInfo? connection;
        /// <summary>
        /// Set only when a clone was made. It decides whether Install adds the element to the
        /// project, the "created" flag, and the error wording.
        /// </summary>
        public bool isClone;
        public MqttListElementInfo workElement = null!;
        /// <summary>
        /// Found only for clones; Install passes it to AddDataTreeNode so the new node can be
        /// placed in relation to the source.
        /// </summary>
        public TreeViewBaseItem? sourceTreeItem;
        /// <summary>
        /// This field and the two after it are filled only for an in-place edit, and they are what
        /// RollbackMqtt restores.
        /// </summary>
        public MqttListElementSubscriptionTopicInfoCollection? origSubscriptions;
        public MqttMessageType origMessageType;
        public ListElementColumnInfo[]? origColumns;

        internal void Prepare()
        {
            PackageInfo package = ObdenixProject.Package;
            if (package?.Data?.Elements == null)
            {
                prepError = "No project is currently loaded.";
                return;
            }

            ListElementInfo? listElement;
            try
            {
                // A lookup that throws is treated like a missing name. A non-list element also
                // becomes null here, so both cases give the "no data source" message.
                listElement = package.Data.Elements[elementName] as ListElementInfo;
            }
            catch
            {
                listElement = null;
            }

            if (listElement == null)
            {
                prepError = "No data source named '" + elementName + "' in the current project.";
                return;
            }

            MqttListElementInfo? mqttElement = listElement as MqttListElementInfo;
            if (mqttElement == null)
            {
                // When ElementTypeName is null, the runtime type name is reported instead.
                prepError = $"Data source '{elementName}' is not an MQTT data source (got '{listElement.ElementTypeName ?? listElement.GetType().Name}').";
                return;
            }

            connection = mqttElement.Connection;
            if (connection == null)
            {
                prepError = "Data source '" + elementName + "' has no MQTT connection bound.";
                return;
            }

            if (!string.IsNullOrWhiteSpace(deriveAsName))
            {
                MqttListElementInfo? clone = mqttElement.Clone() as MqttListElementInfo;
                if (clone == null)
                {
                    prepError = "Failed to clone the MQTT data source.";
                    return;
                }

                // Names of every element kind are collected, with empty strings for null names,
                // before a unique clone name is chosen.
                HashSet<string> existingNames = new HashSet<string>(
                    package.Data.Elements.Select(element => element.Name ?? string.Empty),
                    StringComparer.OrdinalIgnoreCase);
                // Names of every element kind are compared without case, as the Elements lookup
                // does, so an existing element is not overwritten by name.
                clone.Name = MakeUniqueElementName(deriveAsName, existingNames);
                // Each event script on the clone is pointed at the clone's new name rather than
                // the source's.
                foreach (DataEventScriptInfo script in clone.Events)
                {
                    script.DataElementInfoName = clone.Name;
                }

                isClone = true;
                workElement = clone;
                sourceTreeItem = FindDataTreeItem(MainWindow.Current, elementName);
            }
            else
            {
                workElement = mqttElement;
                // The original collection reference is kept. A new collection is assigned below
                // instead of editing this one, so the reference still holds the old topics.
                origSubscriptions = mqttElement.Subscriptions;
                origMessageType = mqttElement.MessageType;
                // Columns are copied into new objects with name, element name, data type and
                // default value, so the saved state does not share column objects with the
                // element.
                origColumns = mqttElement.Columns
                    .Select(column => new ListElementColumnInfo
                    {
                        Name = column.Name,
                        ElementName = column.ElementName,
                        DataType = column.DataType,
                        DefaultValue = column.DefaultValue,
                    })
                    .ToArray();
            }

            // The requested topics go into a fresh collection in request order.
            MqttListElementSubscriptionTopicInfoCollection subscriptions = new MqttListElementSubscriptionTopicInfoCollection();
            foreach (MqttListElementSubscriptionTopicInfo topic in topics)
            {
                subscriptions.Add(topic);
            }

            workElement.Subscriptions = subscriptions;
            workElement.MessageType = messageType;
            // Advanced mode keeps a message history, so a queue size of zero or less is raised to
            // 10; a positive queue size is left as it is.
            if (messageType == MqttMessageType.Advanced && workElement.QueueSize <= 0)
            {
                workElement.QueueSize = 10;
            }

            // Empty titles are filled first, so columns generated from the subscriptions get their
            // names.
            workElement.GenerateEmptySubscriptionTitles();
            workElement.CreateColumnsFromSubscriptions(false);
        }
    }

    /// <summary>
    /// Adds a prepared clone to the project and the data tree, and serializes the resulting element.
    /// </summary>
    private sealed class MqttSubscriptionInstall
    {
        public string? installError;
        public string? elementJson;
        public MqttSubscriptionPreparation preparation = null!;

        /// <summary>
        /// Only a clone is added to the project and the tree. An in-place edit just gets
        /// serialized, because Prepare already changed the element.
        /// </summary>
        internal void Install()
        {
            try
            {
                if (preparation.isClone)
                {
                    // If AddOrUpdate returns false, the method stops before any tree node is
                    // created.
                    if (!ObdenixProject.Package.Data.Elements.AddOrUpdate(preparation.workElement))
                    {
                        installError = "Failed to add the new data source to the project.";
                        return;
                    }

                    AddDataTreeNode(MainWindow.Current, preparation.sourceTreeItem, preparation.workElement);
                }

                // A serialization failure only leaves elementJson null; the subscription change is
                // still kept.
                try
                {
                    elementJson = JsonHelper.SerializeObject(preparation.workElement, false);
                }
                catch
                {
                    // Ignored on purpose.
                }
            }
            catch (Exception ex)
            {
                // Any other exception becomes installError, which makes the caller roll back.
                installError = "Install failed: " + ex.Message;
            }
        }
    }

    /// <summary>
    /// Discovers BACnet devices: broadcasts a Who-Is and collects the I-Am responses
    /// until two seconds pass without a new one.
    /// </summary>
    internal static async Task<ActionExecutionResult> DiscoverBacNetDevicesAsync(AIApiHelper.ClientActionRequest action, CancellationToken ct)
    {
        // When "port" is absent, DefaultBacNetPort is used.
        int port = TryGetInt(action, "port") ?? DefaultBacNetPort;
        BacnetClient? client = null;
        try
        {
            List<(string Address, uint DeviceId, ushort Vendor)> found = new();
            object sync = new();
            // lastEvent starts at the current time, so with no responses at all the loop below
            // ends after about two seconds.
            DateTime lastEvent = DateTime.Now;

            // The client is built with a 1000 ms timeout and 3 retries.
            client = new BacnetClient(new BacnetIpUdpProtocolTransport(port), 1000, 3);
            // The handler can run while the loop below is checking the time, so both the list and
            // the timestamp are guarded by sync.
            client.OnIam += (_, adr, device_id, _, _, vendor_id) =>
            {
                lock (sync)
                {
                    // Responses are appended as they arrive and are not deduplicated; a device
                    // that answers twice is listed twice.
                    found.Add((adr.ToString(), device_id, vendor_id));
                    lastEvent = DateTime.Now;
                }
            };
            client.Start();
            // The handler is attached before Start and WhoIs so that no early I-Am is missed.
            client.WhoIs();

            // Wait until the answers stop coming in: two quiet seconds, nothing more.
            while (true)
            {
                // The loop polls every 100 ms, and ct cancels through OperationCanceledException.
                // Each new I-Am pushes the end back: with answers at 0.5 s and 1.8 s, the loop
                // ends at about 3.8 s.
                await Task.Delay(100, ct).ConfigureAwait(false);
                lock (sync)
                {
                    if ((DateTime.Now - lastEvent).TotalMilliseconds >= 2000)
                    {
                        break;
                    }
                }
            }

            // The list is read under the lock, because late I-Am responses can still arrive until
            // the client is disposed.
            JsonArray devices = new JsonArray();
            lock (sync)
            {
                foreach ((string address, uint deviceId, ushort vendor) in found)
                {
                    devices.Add(new JsonObject
                    {
                        ["address"] = address,
                        ["deviceId"] = deviceId,
                        ["vendorId"] = vendor,
                    });
                }
            }

            JsonObject discoveryResult = new JsonObject
            {
                ["status"] = "ok",
                ["port"] = port,
                ["deviceCount"] = devices.Count,
                ["devices"] = devices,
            };
            // An empty result still returns "ok", with a note suggesting the user supply the
            // address and instance, or check the port.
            if (devices.Count == 0)
            {
                discoveryResult["note"] = "No I-Am responses. The Who-Is broadcast does not cross routers — if the devices sit on another subnet, ask the user for the device's IP address and device instance and continue with browse_bacnet_objects directly. Also worth checking: a non-standard UDP port (default 47808).";
            }

            return new ActionExecutionResult(discoveryResult.ToJsonString(), "ok");
        }
        catch (OperationCanceledException)
        {
            return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
        }
        catch (Exception ex)
        {
            return new ActionExecutionResult(
                Error($"BACnet device discovery failed on port {port}: {FlattenExceptionMessage(ex)}").ToJsonString(),
                "error");
        }
        finally
        {
            // Disposal errors are swallowed so that they cannot replace the result already being
            // returned.
            try { client?.Dispose(); } catch { }
        }
    }

    /// <summary>
    /// Browses the object list of one BACnet device by address and device instance;
    /// at most 200 objects are listed.
    /// </summary>
    internal static async Task<ActionExecutionResult> BrowseBacNetObjectsAsync(AIApiHelper.ClientActionRequest action)
    {
        string? address = TryGetString(action, "address");
        if (string.IsNullOrWhiteSpace(address))
        {
            return new ActionExecutionResult(Error("'address' is required.").ToJsonString(), "error");
        }

        int? rawDeviceId = TryGetInt(action, "deviceId");
        // A null or negative value is rejected, so the cast to uint below only ever sees zero or
        // more.
        if (rawDeviceId is null or < 0)
        {
            return new ActionExecutionResult(Error("'deviceId' (the BACnet device instance number) is required.").ToJsonString(), "error");
        }

        uint deviceId = (uint)rawDeviceId.Value;
        int port = TryGetInt(action, "port") ?? DefaultBacNetPort;
        BacnetClient? client = null;
        BacNetDataClient? dataClient = null;

        try
        {
            client = new BacnetClient(new BacnetIpUdpProtocolTransport(port), 1000, 3);
            client.Start();
            dataClient = new BacNetDataClient(client);

            // A parentless device node is built by hand from the address and instance, so
            // BrowseChildrenAsync can query a device that was never discovered.
            TreeViewBacNetObjectNode deviceNode = new TreeViewBacNetObjectNode(null, $"Device {deviceId}", BacNetNodeType.Device, null)
            {
                BacNetDeviceNodeProperties = new BacNetDeviceNodeProperties
                {
                    Address = address,
                    DeviceId = deviceId,
                },
            };

            List<BacNetObjectReference> objects = await BacNetHelper.BrowseChildrenAsync(dataClient, deviceNode).ConfigureAwait(false);
            JsonArray objectArray = new JsonArray();
            // At most 200 objects are serialized, while objectCount below still reports the full
            // count.
            foreach (BacNetObjectReference objectInfo in objects.Take(200))
            {
                objectArray.Add(new JsonObject
                {
                    ["objectName"] = objectInfo.ObjectName ?? string.Empty,
                    ["typeName"] = objectInfo.TypeName ?? string.Empty,
                    ["objectInstance"] = objectInfo.ObjectInstance,
                });
            }

            JsonObject browseResult = new JsonObject
            {
                ["status"] = "ok",
                ["address"] = address,
                ["deviceId"] = deviceId,
                ["objectCount"] = objects.Count,
                ["objects"] = objectArray,
            };
            // An empty list and a truncated list each get their own note; for example, 250 objects
            // reads "Only the first 200 of 250 objects are listed."
            if (objects.Count == 0)
            {
                browseResult["note"] = "The device answered with an empty object list — wrong device instance, or the device is unreachable on this port.";
            }
            else if (objects.Count > 200)
            {
                browseResult["note"] = $"Only the first {200} of {objects.Count} objects are listed.";
            }

            return new ActionExecutionResult(browseResult.ToJsonString(), "ok");
        }
        catch (OperationCanceledException)
        {
            return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
        }
        catch (Exception ex)
        {
            return new ActionExecutionResult(
                Error($"Failed to browse BACnet device {deviceId} at '{address}': {FlattenExceptionMessage(ex)}").ToJsonString(),
                "error");
        }
        finally
        {
            // dataClient is disposed before the BacnetClient it was built on, and each disposal
            // error is swallowed separately.
            try { dataClient?.Dispose(); } catch { }
            try { client?.Dispose(); } catch { }
        }
    }
}
