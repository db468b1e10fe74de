/*
 * Runs two client actions against OPC UA data sources of the loaded project, and turns Microsoft
 * Graph errors into guidance text. Both actions first resolve the named element and its connection
 * inside a UI-thread callback, recording the first problem in a prepError string, then connect if
 * needed and talk to the server outside that callback. Browsing lists the hierarchical children of
 * one node and batch-reads DataType and Value for its Variable children, returning them as JSON.
 * Updating the subscription reads four attributes per requested node and builds new communication
 * items from them. Only then does it replace the element's item list on the UI thread, optionally
 * on a renamed clone that is added to the project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer.Helpers;

internal static partial class ClientActionExecutor
{
    /// <summary>
    /// Returns the flattened exception text unchanged unless it looks like an authorization
    /// problem. In that case it appends which connection kind backs the source element and lists
    /// other Microsoft Graph list elements whose connections could be tried instead.
    /// </summary>
    private static string DescribeGraphError(Exception ex, string kind, string sourceElementName)
    {
        var msg = FlattenExceptionMessage(ex);
        // A plain substring test over the whole message. For example, "Response 403 Forbidden"
        // matches twice, and any message containing "token" or "scope" anywhere also counts. Only
        // "access" needs a partner word: "denied" must appear as well.
        var scopeRelated =
            msg.IndexOf("401", StringComparison.Ordinal) >= 0 ||
            msg.IndexOf("403", StringComparison.Ordinal) >= 0 ||
            msg.IndexOf("unauthorized", StringComparison.OrdinalIgnoreCase) >= 0 ||
            msg.IndexOf("forbidden", StringComparison.OrdinalIgnoreCase) >= 0 ||
            (msg.IndexOf("access", StringComparison.OrdinalIgnoreCase) >= 0 && msg.IndexOf("denied", StringComparison.OrdinalIgnoreCase) >= 0) ||
            msg.IndexOf("token", StringComparison.OrdinalIgnoreCase) >= 0 ||
            msg.IndexOf("scope", StringComparison.OrdinalIgnoreCase) >= 0;
        if (!scopeRelated) return msg;

        // Both values are filled inside the UI callback and read after it returns. carrierType
        // stays null when the source element is not found or has no connection.
        string? carrierType = null;
        var alternatives = new List<string>();
        RunOnUiThread(() =>
        {
            // A project with no package or no elements leaves both values empty, so only the
            // generic sentence is appended.
            var info = Core.ObdenixProject.Package?.Data?.Elements;
            if (info == null) return;
            var seenConns = new HashSet<string>(StringComparer.Ordinal);
            foreach (var e in info.OfType<MicrosoftGraphListElementInfo>())
            {
                var c = e.Connection;
                if (c == null) continue;
                // The source element itself is never offered as an alternative; it only supplies
                // the connection kind for the message.
                if (string.Equals(e.Name, sourceElementName, StringComparison.Ordinal))
                    carrierType = c.DatasourceType.ToString();
                else if (e.ConnectionId == null || seenConns.Add(e.ConnectionId)) // one entry per connection, not per element
                    alternatives.Add($"'{e.Name}' (connection created for {c.DatasourceType})");
            }
        });

        // Built in a fixed order: the authorization sentence, the optional connection kind, a full
        // stop, the optional alternatives list, and finally the advice to create a new data
        // source.
        msg += $" — the Microsoft 365 connection behind '{sourceElementName}' does not seem to be authorized for '{kind}'";
        if (carrierType != null) msg += $" (it was created for {carrierType}; the token only covers what the user ticked at that authorization)";
        msg += ".";
        // Take(10) caps the list at ten names, however many distinct connections exist.
        if (alternatives.Count > 0)
            msg += " Other Microsoft sources in the project that might have a suitable connection — try one as sourceElementName: " +
                   string.Join(", ", alternatives.Take(10)) + ".";
        msg += " Otherwise ask the user to create a NEW Microsoft data source of the missing kind via open_datasource_dialog — that makes a fresh connection; remind them to tick every data type they'll need when authorizing.";
        return msg;
    }

    /// <summary>
    /// This maps an OPC UA DataType NodeId to a Obdenix type name. It falls back to "String" when
    /// the id is null, the type is unknown to the global factory, or the lookup throws.
    /// </summary>
    private static string MapObdenixType(Opc.Ua.NodeId? dataTypeNodeId)
    {
        if (dataTypeNodeId == null) return "String";
        try
        {
            // Resolves the DataType id through the global encodeable factory. The null check and
            // the catch both fall back to the documented "String".
            var sysType = Opc.Ua.TypeInfo.GetSystemType(dataTypeNodeId, Opc.Ua.EncodeableFactory.GlobalFactory);
            if (sysType == null) return "String";
            // The returned text is later fed to Enum.TryParse<OpcUaDataType> in
            // UpdateOpcUaSubscriptionAsync. A name with no matching member there also ends up as
            // String.
            return TypeExtensions.ToObdenixType(sysType).ToString();
        }
        catch
        {
            return "String";
        }
    }

    /// <summary>
    /// Lists the direct hierarchical children of one node on the element's OPC UA server. The reply
    /// has status, elementName, startNodeId, childCount and a children array. Every error,
    /// including one found on the UI thread, comes back as an "error" result rather than an
    /// exception.
    /// </summary>
    private static async System.Threading.Tasks.Task<ActionExecutionResult> BrowseOpcUaTreeAsync(
        AIApiHelper.ClientActionRequest action,
        System.Threading.CancellationToken ct)
    {
        var elementName = TryGetString(action, "elementName");
        if (string.IsNullOrWhiteSpace(elementName))
            return new ActionExecutionResult(Error("'elementName' is required.").ToJsonString(), "error");

        // Optional parameter. Null or blank means the browse starts at the standard ObjectsFolder.
        var startNodeIdRaw = TryGetString(action, "startNodeId");

        // 1) Resolve element + locate connection on UI thread (defensive cast).
        OpcUaListElementInfo? element = null;
        // Written by the UI callback below. Once prepError is set, the callback returns at once,
        // so later fields may stay null.
        OpcUaConnectionInfo? connection = null;
        string? tempPackageUri = null;
        string? prepError = null;

        RunOnUiThread(() =>
        {
            var pkg = Core.ObdenixProject.Package;
            if (pkg?.Data?.Elements == null)
            {
                prepError = "No project is currently loaded.";
                return;
            }

            ListElementInfo? candidate;
            // A lookup that throws, for example on an unknown name, is treated the same as a
            // missing or non-list element.
            try { candidate = pkg.Data.Elements[elementName] as ListElementInfo; }
            catch { candidate = null; }

            if (candidate == null)
            {
                prepError = $"No data source named '{elementName}' in the current project.";
                return;
            }

            if (candidate is not OpcUaListElementInfo opcElement)
            {
                prepError = $"Data source '{elementName}' is not an OPC UA list element (got '{candidate.ElementTypeName ?? candidate.GetType().Name}'). browse_opc_ua_tree only works on OpcUaListElementInfo.";
                return;
            }
            element = opcElement;

            if (string.IsNullOrEmpty(opcElement.ConnectionId))
            {
                prepError = $"OPC UA data source '{elementName}' has no ConnectionId set.";
                return;
            }
            // A project without a Connections collection, or an id bound to a different connection
            // type, both yield null here.
            connection = pkg.Connections?[opcElement.ConnectionId] as OpcUaConnectionInfo;
            if (connection == null)
            {
                prepError = $"No OPC UA connection bound to '{elementName}'.";
                return;
            }
            // May be null; it is passed as-is to InitializeConnectionAsync.
            tempPackageUri = Obdenix.Designer.MainWindow.Current?.ViewModel?.TempPackageFolderPath;
        });

        // Every early return in the callback sets prepError, so reaching past this line means
        // connection was assigned. That is what the null-forgiving operator below relies on.
        if (prepError != null) return new ActionExecutionResult(Error(prepError).ToJsonString(), "error");

        // 2) Browse on session thread.
        try
        {
            // Reconnects only when there is no client or it is not connected. An already connected
            // client is reused as-is.
            if (connection!.Client == null || !connection.Client.IsConnected)
                await connection.InitializeConnectionAsync(tempPackageUri, ct).ConfigureAwait(false);

            var session = connection.Client?.ClientSession;
            if (session == null)
                return new ActionExecutionResult(Error("Could not obtain OPC UA session.").ToJsonString(), "error");

            // Defaults to ObjectsFolder — pulling an address space is unbounded.
            Opc.Ua.NodeId startNodeId;
            if (string.IsNullOrWhiteSpace(startNodeIdRaw))
            {
                startNodeId = Opc.Ua.ObjectIds.ObjectsFolder;
            }
            else
            {
                try
                {
                    // A malformed id produces an error result naming the raw text. No server call
                    // is made for the browse.
                    startNodeId = Opc.Ua.NodeId.Parse(startNodeIdRaw);
                }
                catch (Exception parseEx)
                {
                    return new ActionExecutionResult(
                        Error($"Invalid startNodeId '{startNodeIdRaw}': {parseEx.Message}").ToJsonString(), "error");
                }
            }

            // Follows forward hierarchical references and their subtypes only, and keeps only
            // Object, Variable and Method targets. Types, data types and views are filtered out by
            // the server.
            var browseDescription = new Opc.Ua.BrowseDescription
            {
                NodeId = startNodeId,
                BrowseDirection = Opc.Ua.BrowseDirection.Forward,
                ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HierarchicalReferences,
                IncludeSubtypes = true,
                NodeClassMask = (uint)(Opc.Ua.NodeClass.Object | Opc.Ua.NodeClass.Variable | Opc.Ua.NodeClass.Method),
                ResultMask = (uint)(Opc.Ua.BrowseResultMask.ReferenceTypeId
                                  | Opc.Ua.BrowseResultMask.IsForward
                                  | Opc.Ua.BrowseResultMask.NodeClass
                                  | Opc.Ua.BrowseResultMask.BrowseName
                                  | Opc.Ua.BrowseResultMask.DisplayName
                                  | Opc.Ua.BrowseResultMask.TypeDefinition),
            };

            // throwOnError makes browse faults reach the outer catch. A null result becomes an
            // empty collection, giving childCount 0 and an empty children array.
            var refs = OpcUaHelper.Browse(session, browseDescription, throwOnError: true)
                       ?? new Opc.Ua.ReferenceDescriptionCollection();

            // 3) For every Variable child, read DataType + Value in one batched Read.
            var dataTypeByChild = new Dictionary<Opc.Ua.NodeId, string>();
            var valueByChild = new Dictionary<Opc.Ua.NodeId, string>();
            // Converts each Variable reference to a local NodeId through the session namespace
            // table so it can key the dictionaries below. Distinct makes a node reached by two
            // references appear only once in the read.
            var variableChildren = refs
                .Where(r => r.NodeClass == Opc.Ua.NodeClass.Variable && r.NodeId != null)
                .Select(r => Opc.Ua.ExpandedNodeId.ToNodeId(r.NodeId, session.NamespaceUris))
                .Where(n => n != null)
                .Distinct()
                .ToList();

            if (variableChildren.Count > 0)
            {
                // Two attributes per node; pair up consecutively after Read.
                var readValues = new Opc.Ua.ReadValueIdCollection();
                foreach (var nid in variableChildren)
                {
                    // Order matters: DataType at even indices, Value at the following odd index.
                    readValues.Add(new Opc.Ua.ReadValueId { NodeId = nid, AttributeId = (uint)Opc.Ua.Attributes.DataType });
                    readValues.Add(new Opc.Ua.ReadValueId { NodeId = nid, AttributeId = (uint)Opc.Ua.Attributes.Value });
                }
                try
                {
                    session.Read(
                        null,
                        0,
                        Opc.Ua.TimestampsToReturn.Neither,
                        readValues,
                        out var results,
                        out var diagnostics);

                    // For child i the DataType result is at i*2 and the Value at i*2+1. With three
                    // variables, six reads are sent and the second child's Value is at index 3.
                    for (int i = 0; i < variableChildren.Count; i++)
                    {
                        var nodeKey = variableChildren[i];
                        var dtResult = results[i * 2];
                        var valResult = results[i * 2 + 1];

                        // Children whose DataType read is bad or not a NodeId simply get no
                        // dataType field.
                        if (Opc.Ua.StatusCode.IsGood(dtResult.StatusCode) && dtResult.Value is Opc.Ua.NodeId dtNodeId)
                            dataTypeByChild[nodeKey] = MapObdenixType(dtNodeId);

                        if (Opc.Ua.StatusCode.IsGood(valResult.StatusCode) && valResult.Value != null)
                        {
                            var s = valResult.Value.ToString() ?? string.Empty;
                            // Keeps the reply bounded. A 250-character value becomes its first 200
                            // characters plus "…", so 201 characters in total.
                            if (s.Length > 200) s = s.Substring(0, 200) + "…";
                            valueByChild[nodeKey] = s;
                        }
                    }
                }
                catch
                {
                    // Best-effort: ignore batch read failures.
                }
            }

            var childrenArr = new System.Text.Json.Nodes.JsonArray();
            // Every reference is emitted, in server order, including Objects and Methods. Only
            // Variables can carry dataType and currentValue.
            foreach (var r in refs)
            {
                var node = new System.Text.Json.Nodes.JsonObject
                {
                    ["nodeId"]         = r.NodeId?.ToString() ?? string.Empty,
                    ["browseName"]     = r.BrowseName?.ToString() ?? string.Empty,
                    ["displayName"]    = r.DisplayName?.Text ?? string.Empty,
                    ["nodeClass"]      = r.NodeClass.ToString(),
                    ["typeDefinition"] = r.TypeDefinition?.ToString() ?? string.Empty,
                };
                if (r.NodeClass == Opc.Ua.NodeClass.Variable)
                {
                    // The same conversion as in the read list, so the key matches the one stored
                    // in dataTypeByChild and valueByChild.
                    var nid = Opc.Ua.ExpandedNodeId.ToNodeId(r.NodeId, session.NamespaceUris);
                    if (nid != null)
                    {
                        if (dataTypeByChild.TryGetValue(nid, out var dt)) node["dataType"]     = dt;
                        if (valueByChild.TryGetValue(nid, out var val))   node["currentValue"] = val;
                    }
                }
                childrenArr.Add(node);
            }

            // childCount counts references, so a node reached twice is counted twice even though
            // it was read once.
            return new ActionExecutionResult(new System.Text.Json.Nodes.JsonObject
            {
                ["status"]       = "ok",
                ["elementName"]  = elementName,
                ["startNodeId"]  = startNodeId.ToString(),
                ["childCount"]   = refs.Count,
                ["children"]     = childrenArr,
            }.ToJsonString(), "ok");
        }
        catch (OperationCanceledException)
        {
            // Cancellation during connect or browse is reported as its own "cancelled" status
            // instead of an error.
            return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
        }
        catch (Exception ex)
        {
            return new ActionExecutionResult(Error($"OPC UA browse failed: {FlattenExceptionMessage(ex)}").ToJsonString(), "error");
        }
    }

    // Empty nodeIds is rejected. Full-list replace: Clear() then re-add.
    private static async System.Threading.Tasks.Task<ActionExecutionResult> UpdateOpcUaSubscriptionAsync(
        AIApiHelper.ClientActionRequest action,
        System.Threading.CancellationToken ct)
    {
        // Required. The same name may be reused as the source when deriveAsName asks for a copy.
        var elementName = TryGetString(action, "elementName");
        if (string.IsNullOrWhiteSpace(elementName))
            return new ActionExecutionResult(Error("'elementName' is required.").ToJsonString(), "error");

        // Params must be a JSON object whose nodeIds property is an array. A string or an object
        // for nodeIds is rejected here.
        if (action.Params.ValueKind != JsonValueKind.Object ||
            !action.Params.TryGetProperty("nodeIds", out var nodeIdsEl) ||
            nodeIdsEl.ValueKind != JsonValueKind.Array)
        {
            return new ActionExecutionResult(Error("'nodeIds' must be an array of NodeId strings.").ToJsonString(), "error");
        }

        var rawNodeIds = new List<string>();
        // Non-string and blank entries are skipped silently. Duplicates are kept, so each becomes
        // its own item. For example, ["ns=2;s=A", 5, ""] leaves one id.
        foreach (var el in nodeIdsEl.EnumerateArray())
        {
            if (el.ValueKind == JsonValueKind.String)
            {
                var s = el.GetString();
                if (!string.IsNullOrWhiteSpace(s)) rawNodeIds.Add(s!);
            }
        }
        if (rawNodeIds.Count == 0)
            return new ActionExecutionResult(Error("'nodeIds' must contain at least one NodeId string.").ToJsonString(), "error");

        // When set, the source element stays untouched and a renamed copy receives the new items.
        var deriveAsName = TryGetString(action, "deriveAsName");

        OpcUaListElementInfo? element = null;
        OpcUaConnectionInfo? connection = null;
        string? tempPackageUri = null;
        string? prepError = null;
        bool isClone = false;
        // The source element's tree node, remembered so the clone's node can be placed relative to
        // it after install.
        Core.TreeViewBaseItem? sourceTreeItem = null;

        RunOnUiThread(() =>
        {
            var pkg = Core.ObdenixProject.Package;
            if (pkg?.Data?.Elements == null) { prepError = "No project is currently loaded."; return; }

            ListElementInfo? candidate;
            try { candidate = pkg.Data.Elements[elementName] as ListElementInfo; }
            catch { candidate = null; }

            if (candidate == null)
            {
                prepError = $"No data source named '{elementName}' in the current project.";
                return;
            }
            if (candidate is not OpcUaListElementInfo opcElement)
            {
                prepError = $"Data source '{elementName}' is not an OPC UA list element (got '{candidate.ElementTypeName ?? candidate.GetType().Name}').";
                return;
            }
            element = opcElement;
            if (string.IsNullOrEmpty(opcElement.ConnectionId))
            {
                prepError = $"OPC UA data source '{elementName}' has no ConnectionId set.";
                return;
            }
            connection = pkg.Connections?[opcElement.ConnectionId] as OpcUaConnectionInfo;
            if (connection == null)
            {
                prepError = $"No OPC UA connection bound to '{elementName}'.";
                return;
            }
            tempPackageUri = Obdenix.Designer.MainWindow.Current?.ViewModel?.TempPackageFolderPath;

            // Defensive clone: deriveAsName set → operate on a fresh copy; installed only after a successful read.
            if (!string.IsNullOrWhiteSpace(deriveAsName))
            {
                // The copy is created on the UI thread but not added to the project here; that
                // happens only in the install step.
                var clone = opcElement.Clone() as OpcUaListElementInfo;
                if (clone == null) { prepError = "Failed to clone the OPC UA data source."; return; }

                var existingNames = new HashSet<string>(
                    pkg.Data.Elements.Select(e => e.Name ?? string.Empty),
                    StringComparer.OrdinalIgnoreCase);
                // The requested name is made unique against all existing element names, compared
                // without case as the Elements lookup does, so an existing element is not
                // overwritten by name.
                clone.Name = MakeUniqueElementName(deriveAsName!, existingNames);

                // Re-points each of the copy's events at the copy's new name. Otherwise they would
                // still name the source element.
                foreach (var evt in clone.Events)
                    evt.DataElementInfoName = clone.Name;

                sourceTreeItem = FindDataTreeItem(Obdenix.Designer.MainWindow.Current, elementName);
                isClone = true;
                // From here on, element refers to the clone, so the install step works on the
                // copy.
                element = clone;
            }
        });

        if (prepError != null) return new ActionExecutionResult(Error(prepError).ToJsonString(), "error");

        try
        {
            if (connection!.Client == null || !connection.Client.IsConnected)
                await connection.InitializeConnectionAsync(tempPackageUri, ct).ConfigureAwait(false);

            var session = connection.Client?.ClientSession;
            if (session == null)
                return new ActionExecutionResult(Error("Could not obtain OPC UA session.").ToJsonString(), "error");

            // Every id is parsed before any server read. The first malformed one aborts the whole
            // call and is reported in failedNodeId.
            var parsedNodeIds = new List<(string raw, Opc.Ua.NodeId nodeId)>();
            foreach (var raw in rawNodeIds)
            {
                try
                {
                    parsedNodeIds.Add((raw, Opc.Ua.NodeId.Parse(raw)));
                }
                catch (Exception parseEx)
                {
                    return new ActionExecutionResult(new System.Text.Json.Nodes.JsonObject
                    {
                        ["status"]       = "error",
                        ["errorMessage"] = $"NodeId '{raw}' is malformed: {parseEx.Message}",
                        ["failedNodeId"] = raw,
                    }.ToJsonString(), "error");
                }
            }

            // Four reads per node, always in this order: DataType, NodeClass, ValueRank,
            // BrowseName.
            var readValues = new Opc.Ua.ReadValueIdCollection();
            foreach (var (_, nodeId) in parsedNodeIds)
            {
                readValues.Add(new Opc.Ua.ReadValueId { NodeId = nodeId, AttributeId = (uint)Opc.Ua.Attributes.DataType });
                readValues.Add(new Opc.Ua.ReadValueId { NodeId = nodeId, AttributeId = (uint)Opc.Ua.Attributes.NodeClass });
                readValues.Add(new Opc.Ua.ReadValueId { NodeId = nodeId, AttributeId = (uint)Opc.Ua.Attributes.ValueRank });
                readValues.Add(new Opc.Ua.ReadValueId { NodeId = nodeId, AttributeId = (uint)Opc.Ua.Attributes.BrowseName });
            }

            // Unlike the browse, this read is not wrapped separately. A service failure reaches
            // the outer catch as an error result.
            session.Read(
                null,
                0,
                Opc.Ua.TimestampsToReturn.Neither,
                readValues,
                out var results,
                out var diagnostics);

            var newItems = new List<OpcUaListElementCommunicationItemInfo>();
            for (int i = 0; i < parsedNodeIds.Count; i++)
            {
                var (rawId, nodeId) = parsedNodeIds[i];
                // For node i the results are at i*4 through i*4+3. For the second node (i = 1),
                // ValueRank is at index 6.
                var dataTypeResult     = results[i * 4    ];
                var nodeClassResult    = results[i * 4 + 1];
                var valueRankResult    = results[i * 4 + 2];
                var browseNameResult   = results[i * 4 + 3];

                // Only a bad DataType status is fatal. Because items are installed later on the UI
                // thread, returning here leaves the element's items and the project as they were,
                // and no clone is added.
                if (!Opc.Ua.StatusCode.IsGood(dataTypeResult.StatusCode))
                {
                    return new ActionExecutionResult(new System.Text.Json.Nodes.JsonObject
                    {
                        ["status"]       = "error",
                        ["errorMessage"] = $"NodeId '{rawId}' could not be resolved against the server (status: {dataTypeResult.StatusCode}). Subscription left unchanged.",
                        ["failedNodeId"] = rawId,
                    }.ToJsonString(), "error");
                }

                var dtNodeId = dataTypeResult.Value as Opc.Ua.NodeId;
                // A DataType value that is not a NodeId, or a mapped name that OpcUaDataType does
                // not define, both end up as String.
                var obdenixType = dtNodeId != null ? MapObdenixType(dtNodeId) : "String";
                if (!Enum.TryParse<OpcUaDataType>(obdenixType, out var mappedDataType))
                    mappedDataType = OpcUaDataType.String;

                // Variable is the default whenever NodeClass cannot be read. The attribute is
                // compared as a boxed int before the cast.
                var nodeClass = Opc.Ua.NodeClass.Variable;
                if (Opc.Ua.StatusCode.IsGood(nodeClassResult.StatusCode))
                {
                    var raw = nodeClassResult.Value;
                    if (raw is int ncInt) nodeClass = (Opc.Ua.NodeClass)ncInt;
                }

                // -1 is the scalar value rank, used when the attribute is unreadable or not an
                // int.
                var valueRank = -1;
                if (Opc.Ua.StatusCode.IsGood(valueRankResult.StatusCode))
                {
                    var raw = valueRankResult.Value;
                    if (raw is int vrInt) valueRank = vrInt;
                }

                // Path holds only the name part of the BrowseName, without its namespace index. It
                // stays empty if the read fails.
                var path = string.Empty;
                if (Opc.Ua.StatusCode.IsGood(browseNameResult.StatusCode))
                {
                    if (browseNameResult.Value is Opc.Ua.QualifiedName qn)
                        path = qn.Name ?? string.Empty;
                }

                var namespaceUri = string.Empty;
                // Namespace 0 keeps NamespaceUri empty. Other indices are resolved through the
                // session's namespace table, and an unknown index also gives an empty string.
                if (nodeId.NamespaceIndex > 0)
                {
                    namespaceUri = session.NamespaceUris?.GetString((uint)nodeId.NamespaceIndex) ?? string.Empty;
                }

                newItems.Add(new OpcUaListElementCommunicationItemInfo
                {
                    NodeClass        = nodeClass,
                    NodeIdentifier   = OpcUaHelper.ToIdentifierString(nodeId),
                    NodeIdentifierType = nodeId.IdType,
                    DataType         = mappedDataType,
                    NodeId           = nodeId,
                    Path             = path,
                    NamespaceUri     = namespaceUri,
                    ValueRank        = valueRank,
                });
            }

            // Filled by the install callback. installError, when set, turns the whole reply into
            // an error.
            string? elementJson = null;
            var columnsArray = new System.Text.Json.Nodes.JsonArray();
            string? installError = null;
            RunOnUiThread(() =>
            {
                try
                {
                    // A missing item collection stops the install before anything is cleared.
                    var itemCollection = element!.CommunicationInformation?.ItemCollection;
                    if (itemCollection == null)
                    {
                        installError = "Element has no CommunicationInformation.ItemCollection — unsupported OPC UA configuration.";
                        return;
                    }
                    // After this point, a later failure is still reported as an error, but the
                    // previous item list is not restored.
                    itemCollection.Clear();
                    foreach (var item in newItems)
                        itemCollection.Add(item);

                    // Rebuilds the columns from the new items. The reply lists them from
                    // element.Columns below.
                    element.InitializeColumns();

                    if (isClone)
                    {
                        // A derived copy is added to the project first. Its tree node is created
                        // only when that add succeeds.
                        if (!Core.ObdenixProject.Package.Data.Elements.AddOrUpdate(element))
                        {
                            installError = "Failed to add the derived data source to the project.";
                            return;
                        }
                        AddDataTreeNode(Obdenix.Designer.MainWindow.Current, sourceTreeItem, element);
                    }

                    try
                    {
                        // The serialized element is returned to the caller as dataElementJson.
                        elementJson = JsonHelper.SerializeObject(element, false);
                    }
                    catch (Exception serEx)
                    {
                        installError = $"Failed to serialize updated element: {serEx.Message}";
                        return;
                    }

                    foreach (var col in element.Columns)
                    {
                        columnsArray.Add(new System.Text.Json.Nodes.JsonObject
                        {
                            ["name"]     = col.Name ?? string.Empty,
                            ["dataType"] = col.DataType.ToString(),
                        });
                    }
                }
                catch (Exception uiEx)
                {
                    // Any other exception on the UI thread is folded into the same error result.
                    installError = $"Install failed: {uiEx.Message}";
                }
            });

            if (installError != null)
                return new ActionExecutionResult(Error(installError).ToJsonString(), "error");

            // For a derived copy, elementName carries the unique name actually given to the clone,
            // and created is true.
            return new ActionExecutionResult(new System.Text.Json.Nodes.JsonObject
            {
                ["status"]         = "ok",
                ["elementName"]    = element?.Name ?? elementName,
                ["itemCount"]      = newItems.Count,
                ["columns"]        = columnsArray,
                ["dataElementJson"]= elementJson,
                ["created"]        = isClone,
            }.ToJsonString(), "ok");
        }
        catch (OperationCanceledException)
        {
            // Cancellation while connecting is reported as "cancelled". The element is not
            // touched, because the install happens only after the read completes.
            return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
        }
        catch (Exception ex)
        {
            return new ActionExecutionResult(Error($"OPC UA subscription update failed: {FlattenExceptionMessage(ex)}").ToJsonString(), "error");
        }
    }
}
