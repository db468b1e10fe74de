/*
 * Handles three AI client actions on this partial class: creating a Hub-files data source from a
 * folder path, sampling live topics from an existing MQTT data source's broker, and parsing or
 * restoring MQTT subscription settings. Project and window state is read and changed only inside
 * RunOnUiThread delegates, which hand results back through captured locals that are read after the
 * call returns. Network work, such as listing the Hub folder and the MQTT connect, subscribe and
 * wait, runs outside those delegates. The handlers return an ActionExecutionResult holding a JSON
 * string and a status, and turn cancellation into a "cancelled" result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using MQTTnet;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.RestClient;

namespace Obdenix.Designer.Helpers
{
    internal static partial class ClientActionExecutor
    {
        /// <summary>
        /// Input checks, the Hub login check and the name snapshot all come before any network
        /// call, so a bad request fails fast. A preview listing of the folder then supplies the
        /// column schema, and the element is added to the project only after that listing yields
        /// columns.
        /// </summary>
        private static async Task<ActionExecutionResult> CreateHubFilesDataSourceAsync(AIApiHelper.ClientActionRequest action, System.Threading.CancellationToken ct)
        {
            string hubPath = TryGetString(action, "hubPath");
            if (string.IsNullOrWhiteSpace(hubPath))
            {
                return new ActionExecutionResult(Error("'hubPath' is required.").ToJsonString(), "error");
            }
            string suggestedName = TryGetString(action, "suggestedName");
            string documentTypeText = TryGetString(action, "documentType");
            bool? checkSubfoldersNullable = TryGetBool(action, "checkSubfolders");

            // An empty documentType keeps the default 'all'. Parsing ignores case, so a value that
            // differs from an enum name only in case is accepted.
            DocumentType documentType = DocumentType.all;
            if (!string.IsNullOrWhiteSpace(documentTypeText) && !Enum.TryParse(documentTypeText, true, out documentType))
            {
                return new ActionExecutionResult(Error(
                    $"Unknown documentType '{documentTypeText}'. Valid values: {string.Join(", ", Enum.GetNames(typeof(DocumentType)))}.").ToJsonString(), "error");
            }
            // A missing or non-boolean checkSubfolders counts as false.
            bool checkSubfolders = checkSubfoldersNullable == true;

            // The URL and key are discarded here. The call only checks that a login exists, and
            // the type name is passed so the error can point to the matching dialog.
            JsonObject? hubError = TryGetHubConnection(out _, out _, "ObdenixHUBFilesListElementInfo");
            if (hubError != null)
            {
                return Wrap(hubError);
            }

            string? elementSnapshotError;
            HashSet<string> registeredNames = SnapshotElementNames(out elementSnapshotError);
            if (elementSnapshotError != null)
            {
                return Wrap(Error(elementSnapshotError));
            }

            try
            {
                // Takes the last path segment as a name candidate: "/Shared/Invoices/" trims to
                // "Shared/Invoices" and gives "Invoices". A path of "/" trims to "", so the
                // fallback name "HubFiles" is used.
                string folderLeaf = hubPath.Trim('/').Split('/').LastOrDefault() ?? string.Empty;
                string baseName = string.IsNullOrWhiteSpace(suggestedName) ? (string.IsNullOrWhiteSpace(folderLeaf) ? "HubFiles" : folderLeaf) : suggestedName!;
                ObdenixHUBFilesListElementInfo element = new ObdenixHUBFilesListElementInfo
                {
                    Name = MakeUniqueElementName(baseName, registeredNames),
                    HubPath = hubPath,
                    DocumentType = documentType,
                    CheckSubfolders = checkSubfolders
                };
                ObdenixHUBFilesListElementInfoHelper helper = new ObdenixHUBFilesListElementInfoHelper(element);
                // The preview runs on the element before it is registered, so a failed listing
                // leaves the project untouched.
                await helper.GetPreviewDataAsync(ct).ConfigureAwait(false);
                DataTable? table = helper.LastPreviewData?.DataTable;
                // No columns means the listing gave nothing usable. Because nothing has been added
                // yet, there is nothing to undo.
                if (table == null || table.Columns.Count == 0)
                {
                    return new ActionExecutionResult(Error(
                        $"Hub folder '{hubPath}' could not be listed. Nothing was created.").ToJsonString(), "error");
                }
                // The cap of 5 is applied before columns and rowCount are read, so both reflect
                // the table after this call.
                TrimPreviewToCap(element, table, 5);

                // Columns are built here, outside the UI thread, from the preview table. Each
                // column's name serves as both Name and ElementName, and its CLR type is mapped
                // with ToObdenixType.
                List<ListElementColumnInfo> newColumns = new List<ListElementColumnInfo>();
                foreach (DataColumn column in table.Columns)
                {
                    newColumns.Add(new ListElementColumnInfo
                    {
                        Name = column.ColumnName,
                        ElementName = column.ColumnName,
                        DataType = column.DataType.ToObdenixType()
                    });
                }

                string? elementJson = null;
                string? installError = null;
                // Every project change happens inside this delegate. Failures are caught inside it
                // and passed out through installError, because an exception thrown there would not
                // reach the surrounding try as a normal return.
                RunOnUiThread(delegate
                {
                    try
                    {
                        // Clearing first makes the element's columns exactly the preview set, with
                        // no duplicates.
                        element.Columns.Clear();
                        foreach (ListElementColumnInfo column in newColumns)
                        {
                            element.Columns.Add(column);
                        }

                        // When AddOrUpdate reports failure, the method stops before a tree node is
                        // added for an element the project does not hold.
                        if (!Core.ObdenixProject.Package.Data.Elements.AddOrUpdate(element))
                        {
                            installError = "Failed to add the new data source to the project.";
                            return;
                        }

                        MainWindow currentWindow = MainWindow.Current;
                        AddDataTreeNode(currentWindow, null, element);
                        // A serialization failure is ignored on purpose. The result then just
                        // lacks dataElementJson, while the element stays installed.
                        try
                        {
                            elementJson = JsonHelper.SerializeObject(element, format: false);
                        }
                        catch { }
                    }
                    catch (Exception ex)
                    {
                        installError = "Install failed: " + ex.Message;
                    }
                });
                if (installError != null)
                {
                    return new ActionExecutionResult(Error(installError).ToJsonString(), "error");
                }

                // The summary is built from newColumns rather than element.Columns, so it needs no
                // UI-thread access.
                JsonArray columnSummary = new JsonArray();
                foreach (ListElementColumnInfo column in newColumns)
                {
                    columnSummary.Add(new JsonObject
                    {
                        ["name"] = column.Name ?? string.Empty,
                        ["type"] = column.DataType.ToString()
                    });
                }
                JsonObject result = new JsonObject
                {
                    ["status"] = "ok",
                    ["elementName"] = element.Name ?? string.Empty,
                    ["hubPath"] = hubPath,
                    ["documentType"] = documentType.ToString(),
                    ["checkSubfolders"] = checkSubfolders,
                    ["columns"] = columnSummary,
                    ["rowCount"] = table.Rows.Count
                };
                // An empty folder still counts as success. The note explains that the columns come
                // from the fixed schema, not from the files.
                if (table.Rows.Count == 0)
                {
                    result["note"] = "The folder has no matching files yet — columns are the fixed Hub-files schema.";
                }
                if (elementJson != null)
                {
                    result["dataElementJson"] = elementJson;
                }
                return new ActionExecutionResult(result.ToJsonString(), "ok");
            }
            catch (OperationCanceledException)
            {
                return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
            }
            catch (Exception ex)
            {
                return new ActionExecutionResult(Error(
                    $"Failed to create a Hub files data source on '{hubPath}': {DescribeHubError(ex)} Nothing was created.").ToJsonString(), "error");
            }
        }

        /// <summary>
        /// Reads the current Designer Hub login (url + group key) on the UI thread.
        /// </summary>
        private static JsonObject? TryGetHubConnection(out string? hubUrl, out string? userGroupKey, string fallbackElementType)
        {
            string? url = null;
            string? key = null;
            RunOnUiThread(delegate
            {
                ObdenixHubInfo? hub = MainWindow.Current?.ViewModel?.Package?.ObdenixHubInfo;
                url = hub?.HubUrl;
                key = hub?.UserGroupKey;
            });
            hubUrl = url;
            userGroupKey = key;
            // A missing window, view model, package or Hub info leaves url or key null, which
            // gives the same "not connected" error. Null is returned only when both values are
            // present.
            if (string.IsNullOrWhiteSpace(url) || string.IsNullOrWhiteSpace(key))
            {
                return Error(
                    "The Designer is not connected to a Obdenix Hub (no Hub URL / group key configured). " +
                    "Fall back to open_datasource_dialog(elementType: '" + fallbackElementType +
                    "') — that dialog includes the Hub login.");
            }
            return null;
        }

        /// <summary>
        /// Snapshot of registered element names (UI thread only) for
        /// collision-free auto-naming.
        /// </summary>
        private static HashSet<string> SnapshotElementNames(out string? error)
        {
            HashSet<string>? names = null;
            string? err = null;
            RunOnUiThread(delegate
            {
                PackageInfo? package = Core.ObdenixProject.Package;
                if (package?.Data?.Elements == null)
                {
                    err = "No project is currently loaded.";
                    return;
                }
                // Names compare without case, as the Elements lookup does, and every element takes
                // part whatever its kind. Null names count as empty.
                names = new HashSet<string>(
                    package!.Data!.Elements!.Select(e => e.Name ?? string.Empty),
                    StringComparer.OrdinalIgnoreCase);
            });
            // When no project is loaded, names stays null and err is set. Callers must check the
            // error before using the set.
            error = err;
            return names;
        }

        /// <summary>
        /// The hint is added when the exception type matches, and also when the flattened message
        /// text contains "unauthorized" in any case, which covers errors of other types.
        /// </summary>
        private static string DescribeHubError(Exception ex)
        {
            string message = FlattenExceptionMessage(ex);
            if (ex is UnauthorizedRequestException || message.IndexOf("unauthorized", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                message += " — the Hub session may have expired; ask the user to log in to the Obdenix Hub in the Designer, then retry.";
            }
            return message;
        }

        #region browse_mqtt_topics

        /// <summary>
        /// Connects a short-lived client with the data source's own connection options, subscribes
        /// to a filter, and counts messages per topic for a fixed time. MQTT has no topic listing,
        /// so only topics that publish during that time show up.
        /// </summary>
        private static async Task<ActionExecutionResult> BrowseMqttTopicsAsync(AIApiHelper.ClientActionRequest action, System.Threading.CancellationToken ct)
        {
            string? elementName = TryGetString(action, "elementName");
            if (string.IsNullOrWhiteSpace(elementName))
            {
                return Wrap(Error("'elementName' is required."));
            }
            string topicFilter = TryGetString(action, "topicFilter") ?? string.Empty;
            if (string.IsNullOrWhiteSpace(topicFilter)) topicFilter = "#";
            // A missing duration gives 4 seconds. Others are clamped to the range 1 to 15, so 30
            // becomes 15 and 0 becomes 1.
            int duration = Math.Clamp(TryGetInt(action, "durationSeconds") ?? 4, 1, 15);

            // The carrier is resolved on the UI thread. A non-null return means no usable
            // connection, and nothing touches the network.
            JsonObject? carrierError = ResolveMqttCarrier(elementName!, out ConnectionManager.MqttConnectionInfo? connection);
            if (carrierError != null)
            {
                return Wrap(carrierError);
            }

            MQTTnet.IMqttClient? client = null;
            try
            {
                MQTTnet.MqttClientOptions options;
                // The receive handler can run on client threads while results are read here, so
                // every access to seen is under this lock. Keys compare ordinally, so topics that
                // differ only in case are counted apart.
                object sync = new object();
                Dictionary<string, (int Count, string LastPayload)> seen = new Dictionary<string, (int Count, string LastPayload)>(StringComparer.Ordinal);
                try
                {
                    options = connection!.CreateClientOptions();

                    MQTTnet.MqttClientFactory factory = new MQTTnet.MqttClientFactory();
                    client = factory.CreateMqttClient();
                    // The handler is attached before connecting and subscribing, so messages that
                    // arrive right after the subscription are counted.
                    client.ApplicationMessageReceivedAsync += args =>
                    {
                        string? topic = args.ApplicationMessage?.Topic;
                        if (string.IsNullOrEmpty(topic)) return Task.CompletedTask;
                        string text = args.ApplicationMessage.ConvertPayloadToString() ?? string.Empty;
                        // Payloads longer than 200 characters are cut to 200 and end in an
                        // ellipsis, which keeps the result small.
                        if (text.Length > 200) text = text.Substring(0, 200) + "…";
                        lock (sync)
                        {
                            // For a new topic, TryGetValue leaves previous as its default with
                            // Count 0, so the first message stores a count of 1.
                            seen.TryGetValue(topic, out var previous);
                            seen[topic] = (previous.Count + 1, text);
                        }
                        return Task.CompletedTask;
                    };
                    await client.ConnectAsync(options, ct).ConfigureAwait(false);
                    // The subscription uses QoS AtMostOnce.
                    await client.SubscribeAsync(
                    new MQTTnet.MqttTopicFilterBuilder().WithTopic(topicFilter).WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtMostOnce).Build()
                    ).ConfigureAwait(false);

                    // Cancelling ct during this wait throws OperationCanceledException, which the
                    // handler below turns into a "cancelled" result.
                    await Task.Delay(TimeSpan.FromSeconds(duration), ct).ConfigureAwait(false);
                    // Disconnect errors are ignored so the topics gathered so far can still be
                    // reported.
                    try { await client.DisconnectAsync().ConfigureAwait(false); } catch { }
                    JsonArray topics = new JsonArray();
                    lock (sync)
                    {
                        // The busiest topics come first, and at most 100 are listed.
                        foreach (KeyValuePair<string, (int Count, string LastPayload)> kv in seen
                            .OrderByDescending(kv => kv.Value.Count)
                            .Take(100))
                        {
                            topics.Add(new JsonObject
                            {
                                ["topic"] = kv.Key,
                                ["messageCount"] = kv.Value.Count,
                                ["lastPayload"] = kv.Value.LastPayload
                            });
                        }
                    }
                    // topicCount is the total number of distinct topics seen, which can be larger
                    // than the number listed.
                    JsonObject result = new JsonObject
                    {
                        ["status"] = "ok",
                        ["topicFilter"] = topicFilter,
                        ["durationSeconds"] = duration,
                        ["topicCount"] = seen.Count,
                        ["topics"] = topics
                    };
                    if (seen.Count == 0)
                    {
                        result["note"] = $"No messages arrived within {duration}s — MQTT only reveals topics that are actively published. " +
                                         "Try a longer durationSeconds, a narrower topicFilter, or ask the user for the topic names.";
                    }
                    else if (seen.Count > 100)
                    {
                        result["note"] = $"Only the {100} busiest of {seen.Count} topics are listed.";
                    }
                    return new ActionExecutionResult(result.ToJsonString(), "ok");
                }
                catch (OperationCanceledException)
                {
                    return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
                }
                catch (Exception ex)
                {
                    return Wrap(Error($"MQTT topic discovery failed: {FlattenExceptionMessage(ex)}"));
                }
            }
            finally
            {
                // Disposal sits in the outer finally so it runs on every path. client stays null
                // if creating the options throws before a client exists.
                try { (client as IDisposable)?.Dispose(); } catch { }
            }
        }

        #endregion

        /// <summary>
        /// Puts captured MQTT settings back onto the element on the UI thread. Nothing happens when
        /// element is null or isClone is true. A null subscriptions or columns argument leaves that
        /// part unchanged, while the message type is always restored when the method proceeds.
        /// </summary>
        private static void RollbackMqtt(MqttListElementInfo? element, bool isClone, MqttListElementSubscriptionTopicInfoCollection? subscriptions, MqttMessageType messageType, ListElementColumnInfo[]? columns)
        {
            if (element == null || isClone) return;
            RunOnUiThread(delegate
            {
                if (subscriptions != null) element.Subscriptions = subscriptions;
                element.MessageType = messageType;
                if (columns != null)
                {
                    element.Columns.Clear();
                    foreach (ListElementColumnInfo column in columns) element.Columns.Add(column);
                }
            });
        }

        /// <summary>
        /// Resolves the element and the MQTT connection it points at.
        /// </summary>
        private static JsonObject? ResolveMqttCarrier(string elementName, out ConnectionManager.MqttConnectionInfo? connection)
        {
            ConnectionManager.MqttConnectionInfo? conn = null;
            string? error = null;
            RunOnUiThread(delegate
            {
                PackageInfo? package = Core.ObdenixProject.Package;
                if (package?.Data?.Elements == null)
                {
                    error = "No project is currently loaded.";
                    return;
                }
                ListElementInfo? element = null;
                try { element = package!.Data!.Elements![elementName] as ListElementInfo; } catch { }
                if (element == null)
                {
                    error = $"No data source named '{elementName}' in the current project.";
                    return;
                }
                conn = (element as MqttListElementInfo)?.Connection;
                if (conn == null)
                {
                    error = $"Data source '{elementName}' is not an MQTT data source with a broker connection (got '{element.ElementTypeName ?? element.GetType().Name}'). " +
                            $"Ask the user to create one via open_datasource_dialog (elementType 'MqttListElementInfo') — broker and credentials live in that dialog.";
                }
            });
            // On success connection is non-null and null is returned. On error connection is null.
            connection = conn;
            return error != null ? Error(error) : null;
        }

        /// <summary>
        /// "topics": an array of topic strings and/or
        /// {topic, title?, datapath?} objects describing the desired set.
        /// </summary>
        private static List<MqttListElementSubscriptionTopicInfo>? ParseMqttTopics(AIApiHelper.ClientActionRequest action, out string? error)
        {
            error = null;
            try
            {
                if (action.Params.ValueKind != JsonValueKind.Object ||
                    !action.Params.TryGetProperty("topics", out JsonElement topicsElement) ||
                    topicsElement.ValueKind != JsonValueKind.Array)
                {
                    return null;
                }
                List<MqttListElementSubscriptionTopicInfo> result = new List<MqttListElementSubscriptionTopicInfo>();
                foreach (JsonElement item in topicsElement.EnumerateArray())
                {
                    string? topic = null;
                    string? title = null;
                    string? datapath = null;
                    if (item.ValueKind == JsonValueKind.String)
                    {
                        topic = item.GetString();
                    }
                    else if (item.ValueKind == JsonValueKind.Object)
                    {
                        if (item.TryGetProperty("topic", out JsonElement topicProperty) && topicProperty.ValueKind == JsonValueKind.String)
                        {
                            topic = topicProperty.GetString();
                        }
                        if (item.TryGetProperty("title", out JsonElement titleProperty) && titleProperty.ValueKind == JsonValueKind.String)
                        {
                            title = titleProperty.GetString();
                        }
                        if (item.TryGetProperty("datapath", out JsonElement datapathProperty) && datapathProperty.ValueKind == JsonValueKind.String)
                        {
                            datapath = datapathProperty.GetString();
                        }
                    }
                    // A string entry that is blank, an object without a string "topic", or an
                    // entry of any other JSON kind all land here.
                    if (string.IsNullOrWhiteSpace(topic))
                    {
                        error = "Each entry in 'topics' must be a topic string or an object with at least a 'topic' property (optional: title, datapath).";
                        return null;
                    }
                    MqttListElementSubscriptionTopicInfo subscription = new MqttListElementSubscriptionTopicInfo
                    {
                        TopicFilter = topic!,
                        QosLevel = MQTTnet.Protocol.MqttQualityOfServiceLevel.AtMostOnce,
                        Datapath = datapath ?? string.Empty
                    };
                    // If no title is given, the title comes from CreateTitle on the subscription
                    // after its topic and datapath are set.
                    subscription.Title = string.IsNullOrWhiteSpace(title) ? subscription.CreateTitle() : title!;
                    result.Add(subscription);
                }
                return result;
            }
            catch (Exception ex)
            {
                // Exceptions from reading the JSON are reported as a parse error, and no partial
                // list is returned.
                error = "Could not parse 'topics': " + ex.Message;
                return null;
            }
        }
    }
}
