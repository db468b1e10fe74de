/*
 * Provides two agent actions for Microsoft 365 (Graph) data sources: one lists the entities a
 * source could bind to, the other builds, previews and installs a configured data source element.
 * Both first call ResolveGraphCarrier, which looks up the named project element on the UI thread
 * and takes its MicrosoftGraphConnectionInfo and connection id, so the existing connection is
 * reused. For each kind an ElementInfo object and a matching helper are built over that
 * connection; the helper's awaited calls fill collections or preview data that the code then reads
 * back from the info object or the helper. Every outcome is returned as a JSON string inside an
 * ActionExecutionResult with status ok, error or cancelled. The error messages point the agent to
 * the listing action to obtain the ids that the create action requires.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers.ElementInfoHelpers;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Executes Designer actions requested by the Client agent.
    /// </summary>
    internal static partial class ClientActionExecutor
    {
        // List the entities of a Microsoft 365 connection that can be bound as a data
        // source — the same data the property dropdowns of the native Microsoft editors
        // show: teams/channels (opening a store needs teamId + channelId),
        // calendars/calendar groups, mail folders, To-Do lists, SharePoint sites/lists.
        // sourceElementName names any existing data source in the project; its connection
        // is reused, so no new OAuth login is triggered. 'kind' picks the entity type;
        // optional 'teamId' / 'calendarGroupId' / 'siteId' go one level deeper (without
        // teamId, kind 'teams' lists the user's teams themselves).
        private static async Task<ActionExecutionResult> ListMsGraphEntitiesAsync(AIApiHelper.ClientActionRequest action, CancellationToken ct)
        {
            // The source name is checked before the kind, so a request missing both reports only
            // the missing name.
            var sourceName = TryGetString(action, "sourceElementName");
            if (string.IsNullOrWhiteSpace(sourceName))
            {
                return Wrap(Error("'sourceElementName' is required."));
            }
            // The kind is trimmed and lowercased, so " Teams " is accepted as "teams"; a missing
            // kind stays null and fails the check below.
            var kind = TryGetString(action, "kind")?.Trim().ToLowerInvariant();
            if (kind != "calendar" && kind != "outlook" && kind != "teams" && kind != "todo" && kind != "sharepoint")
            {
                return Wrap(Error("'kind' is required: one of 'calendar', 'outlook', 'teams', 'todo', 'sharepoint'."));
            }
            // All three optional ids are read for every kind, but each is consulted only by its
            // own branch: teamId by "teams", calendarGroupId by "calendar", siteId by
            // "sharepoint".
            var teamId = TryGetString(action, "teamId");
            var calendarGroupId = TryGetString(action, "calendarGroupId");
            var siteId = TryGetString(action, "siteId");

            // Resolution happens outside the try block; its failures, such as no loaded project or
            // a source without a Graph connection, come back as a ready error object.
            var carrierError = ResolveGraphCarrier(sourceName, out var connection, out var connId);
            if (carrierError != null)
            {
                return Wrap(carrierError);
            }

            try
            {
                // Entries are collected as (id, name) pairs whatever the kind, so the JSON output
                // below is built the same way for all five kinds.
                var entities = new List<(string id, string name)>();
                string note = null;
                switch (kind)
                {
                    case "calendar":
                    {
                        // The helper is given the info object and its fetch methods are awaited;
                        // the results are then read from that same info object's collections.
                        var info = new MicrosoftCalendarList2ElementInfo();
                        var helper = new MicrosoftCalendarListElementInfoHelper(info, connection);
                        if (!string.IsNullOrWhiteSpace(calendarGroupId))
                        {
                            // The group id is placed on the shared info object before the fetch,
                            // and the calendars are read back from that object afterwards.
                            info.SelectedGroupID = calendarGroupId;
                            await helper.GetCalendars(ct).ConfigureAwait(false);
                            // A null collection adds an empty sequence, so an unpopulated result
                            // yields count 0 instead of a null reference failure.
                            entities.AddRange(info.MicrosoftCalendarInfoCollection?.Select(c => (c.Id, c.DisplayName)) ?? Enumerable.Empty<(string, string)>());
                            note = "These are the calendars of the given group — pass calendarGroupId + calendarId to create_msgraph_datasource.";
                        }
                        else
                        {
                            // Without a group id, the listing is one level higher: the calendar
                            // groups.
                            await helper.GetCalendarGroups(ct).ConfigureAwait(false);
                            entities.AddRange(info.MicrosoftCalendarGroupInfoCollection?.Select(g => (g.Id, g.DisplayName)) ?? Enumerable.Empty<(string, string)>());
                            note = "These are calendar GROUPS — call again with calendarGroupId to list a group's calendars, or skip all ids in create_msgraph_datasource to use the user's default calendar.";
                        }
                        break;
                    }
                    case "outlook":
                    {
                        var info = new MicrosoftOutlookListElementInfo();
                        var helper = new MicrosoftOutlookListElementInfoHelper(info, connection);
                        await helper.GetOutlookFolders(ct).ConfigureAwait(false);
                        entities.AddRange(info.MicrosoftOutlookFolderInfoCollection?.Select(f => (f.Id, f.DisplayName)) ?? Enumerable.Empty<(string, string)>());
                        break;
                    }
                    case "teams":
                    {
                        var info = new MicrosoftTeamsListElementInfo();
                        var helper = new MicrosoftTeamsListElementInfoHelper(info, connection);
                        if (!string.IsNullOrWhiteSpace(teamId))
                        {
                            info.SelectedTeamsID = teamId;
                            await helper.GetTeamsChannels(ct).ConfigureAwait(false);
                            entities.AddRange(info.MicrosoftTeamsChannelInfoCollection?.Select(c => (c.Id, c.DisplayName)) ?? Enumerable.Empty<(string, string)>());
                            note = "These are the channels of the given team — pass teamId + channelId to create_msgraph_datasource.";
                        }
                        else
                        {
                            // Without a teamId the teams themselves are listed; their ids are the
                            // input for the channel listing.
                            await helper.GetTeamsMetadata(ct).ConfigureAwait(false);
                            entities.AddRange(info.MicrosoftTeamsMetadataInfoCollection?.Select(t => (t.Id, t.DisplayName)) ?? Enumerable.Empty<(string, string)>());
                            note = "These are the user's TEAMS — call again with teamId to list a team's channels.";
                        }
                        break;
                    }
                    case "todo":
                    {
                        var info = new MicrosoftToDoListElementInfo();
                        var helper = new MicrosoftToDoListElementInfoHelper(info, connection);
                        await helper.GetToDoTaskList(ct).ConfigureAwait(false);
                        entities.AddRange(info.MicrosoftToDoTaskInfoCollection?.Select(t => (t.Id, t.DisplayName)) ?? Enumerable.Empty<(string, string)>());
                        break;
                    }
                    case "sharepoint":
                    {
                        // The list type is set to SharepointList for both the site listing and the
                        // list listing.
                        var info = new MicrosoftSharepointListElementInfo
                        {
                            MicrosoftSharepointListType = MicrosoftSharepointListType.SharepointList
                        };
                        var helper = new MicrosoftSharepointListElementInfoHelper(info, connection);
                        if (!string.IsNullOrWhiteSpace(siteId))
                        {
                            info.SelectedSiteID = siteId;
                            await helper.GetSharepointLists(ct).ConfigureAwait(false);
                            entities.AddRange(info.MicrosoftSharepointListInfoCollection?.Select(l => (l.Id, l.DisplayName)) ?? Enumerable.Empty<(string, string)>());
                            note = "These are the SharePoint LISTS of the given site — pass siteId + listId to create_msgraph_datasource.";
                        }
                        else
                        {
                            await helper.GetSharepointSites(ct).ConfigureAwait(false);
                            entities.AddRange(info.MicrosoftSharepointSiteInfoCollection?.Select(s => (s.Id, s.DisplayName)) ?? Enumerable.Empty<(string, string)>());
                            note = "These are SharePoint SITES — call again with siteId to list a site's lists.";
                        }
                        break;
                    }
                }

                // Null ids or names become empty strings, so every entry has both fields present.
                var arr = new JsonArray();
                foreach (var (id, name) in entities)
                {
                    arr.Add(new JsonObject { ["id"] = id ?? "", ["name"] = name ?? "" });
                }
                // For example, three channels found for a team give status "ok", kind "teams",
                // count 3, the three entries and the channel note.
                var responseNode = new JsonObject
                {
                    ["status"] = "ok",
                    ["kind"] = kind,
                    ["count"] = arr.Count,
                    ["entities"] = arr
                };
                if (note != null) responseNode["note"] = note;
                return new ActionExecutionResult(responseNode.ToJsonString(), "ok");
            }
            catch (OperationCanceledException)
            {
                // Cancellation is reported with its own "cancelled" status; this clause comes
                // before the general one because OperationCanceledException is itself an
                // Exception.
                return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
            }
            catch (Exception ex)
            {
                // DescribeGraphError receives the kind and source name alongside the exception
                // when building the message text.
                return Wrap(Error($"Failed to enumerate Microsoft {kind} entities: {DescribeGraphError(ex, kind, sourceName)}"));
            }
        }

        // Create (or replace) a Microsoft 365 (Graph) data source mirroring the native
        // editors: reuse the connection of an existing source (sourceElementName), let
        // the editor's own helper fetch the preview — that both authorizes the OAuth scopes
        // of the chosen endpoint and yields the exact native schema — then install the
        // configured element under a collision-free name and report its columns.
        // kind-specific params mirror each editor's pickers (a calendar may be left out
        // for the user's default calendar; Teams messages default to channel messages).
        private static async Task<ActionExecutionResult> CreateMsGraphDataSourceAsync(AIApiHelper.ClientActionRequest action, CancellationToken ct)
        {
            var sourceName = TryGetString(action, "sourceElementName");
            if (string.IsNullOrWhiteSpace(sourceName))
            {
                return Wrap(Error("'sourceElementName' is required."));
            }
            var kind = TryGetString(action, "kind")?.Trim().ToLowerInvariant();
            if (kind != "calendar" && kind != "outlook" && kind != "teams" && kind != "todo" && kind != "sharepoint")
            {
                return Wrap(Error("'kind' is required: one of 'calendar', 'outlook', 'teams', 'todo', 'sharepoint'."));
            }
            // The suggested name is optional; when blank, the per-kind default base chosen in the
            // switch is used instead.
            var suggestedName = TryGetString(action, "suggestedName");

            var carrierError = ResolveGraphCarrier(sourceName, out var connection, out var connId);
            if (carrierError != null)
            {
                return Wrap(carrierError);
            }
            // Existing names are captured once, before any element is built, and are used later to
            // make the new name collision-free.
            var existingNames = SnapshotElementNames(out var namesError);
            if (namesError != null)
            {
                return Wrap(Error(namesError));
            }

            // Each switch branch either returns an error or assigns all four of these, so they are
            // definitely assigned after the switch.
            Func<CancellationToken, Task> getPreviewData;
            Func<DataTable> getPreviewTable;
            string defaultMaskBase;
            ConnectionListElementInfo element;
            try
            {
                switch (kind)
                {
                    case "calendar":
                    {
                        var calendarGroupId = TryGetString(action, "calendarGroupId");
                        var calendarId = TryGetString(action, "calendarId");
                        // Either id marks a specific calendar, and then both are required. For
                        // example, calendarGroupId "g1" without calendarId fails below; with
                        // neither id, the ids stay null and the user's default calendar is used.
                        var specificCalendar = !string.IsNullOrWhiteSpace(calendarGroupId) || !string.IsNullOrWhiteSpace(calendarId);
                        if (specificCalendar && (string.IsNullOrWhiteSpace(calendarGroupId) || string.IsNullOrWhiteSpace(calendarId)))
                        {
                            return Wrap(Error("For a specific calendar pass BOTH 'calendarGroupId' and 'calendarId' (from list_msgraph_entities); omit both for the user's default calendar."));
                        }
                        var info = new MicrosoftCalendarList2ElementInfo
                        {
                            SpecificCalendar = specificCalendar,
                            SelectedGroupID = specificCalendar ? calendarGroupId : null,
                            SelectedCalendarID = specificCalendar ? calendarId : null
                        };
                        var localHelper = new MicrosoftCalendarListElementInfoHelper(info, connection);
                        element = info;
                        // The method group and the lambda both capture this branch's helper; the
                        // table lambda is only useful after the preview fetch has filled
                        // LastPreviewData.
                        getPreviewData = localHelper.GetPreviewDataAsync;
                        getPreviewTable = () => localHelper.LastPreviewData?.DataTable;
                        defaultMaskBase = "Calendar";
                        break;
                    }
                    case "outlook":
                    {
                        var folderId = TryGetString(action, "folderId");
                        if (string.IsNullOrWhiteSpace(folderId))
                        {
                            return Wrap(Error("'folderId' is required for kind 'outlook' — get it from list_msgraph_entities(kind: 'outlook')."));
                        }
                        var info = new MicrosoftOutlookListElementInfo { SelectedFolderID = folderId };
                        var localHelper = new MicrosoftOutlookListElementInfoHelper(info, connection);
                        element = info;
                        getPreviewData = localHelper.GetPreviewDataAsync;
                        getPreviewTable = () => localHelper.LastPreviewData?.DataTable;
                        defaultMaskBase = "Outlook";
                        break;
                    }
                    case "teams":
                    {
                        var teamId = TryGetString(action, "teamId");
                        var channelId = TryGetString(action, "channelId");
                        if (string.IsNullOrWhiteSpace(teamId) || string.IsNullOrWhiteSpace(channelId))
                        {
                            return Wrap(Error("'teamId' and 'channelId' are required for kind 'teams' — get them from list_msgraph_entities(kind: 'teams')."));
                        }
                        var messageMode = TryGetString(action, "messageMode");
                        // Teams retrieval defaults to channel messages. "all" in any letter case
                        // selects All; any other non-blank value, such as "replies", is rejected.
                        var retrievalMode = TeamsMessageMode.ChannelMessages;
                        if (!string.IsNullOrWhiteSpace(messageMode))
                        {
                            if (string.Equals(messageMode, "all", StringComparison.OrdinalIgnoreCase)) retrievalMode = TeamsMessageMode.All;
                            else if (!string.Equals(messageMode, "channelMessages", StringComparison.OrdinalIgnoreCase))
                            {
                                return Wrap(Error("'messageMode' must be 'channelMessages' (default) or 'all' (messages incl. replies)."));
                            }
                        }
                        var info = new MicrosoftTeamsListElementInfo
                        {
                            SelectedTeamsID = teamId,
                            SelectedChannelID = channelId,
                            MessageRetrievalMode = retrievalMode
                        };
                        var localHelper = new MicrosoftTeamsListElementInfoHelper(info, connection);
                        element = info;
                        getPreviewData = localHelper.GetPreviewDataAsync;
                        getPreviewTable = () => localHelper.LastPreviewData?.DataTable;
                        defaultMaskBase = "Teams";
                        break;
                    }
                    case "todo":
                    {
                        var taskListId = TryGetString(action, "taskListId");
                        if (string.IsNullOrWhiteSpace(taskListId))
                        {
                            return Wrap(Error("'taskListId' is required for kind 'todo' — get it from list_msgraph_entities(kind: 'todo')."));
                        }
                        var info = new MicrosoftToDoListElementInfo { SelectedListID = taskListId };
                        var localHelper = new MicrosoftToDoListElementInfoHelper(info, connection);
                        element = info;
                        getPreviewData = localHelper.GetPreviewDataAsync;
                        getPreviewTable = () => localHelper.LastPreviewData?.DataTable;
                        defaultMaskBase = "ToDo";
                        break;
                    }
                    // The default branch can only be "sharepoint", because kind was already
                    // checked against the five allowed values.
                    default: // sharepoint
                    {
                        var siteId = TryGetString(action, "siteId");
                        var listId = TryGetString(action, "listId");
                        if (string.IsNullOrWhiteSpace(siteId) || string.IsNullOrWhiteSpace(listId))
                        {
                            return Wrap(Error("'siteId' and 'listId' are required for kind 'sharepoint' — get them from list_msgraph_entities(kind: 'sharepoint')."));
                        }
                        var info = new MicrosoftSharepointListElementInfo
                        {
                            SelectedSiteID = siteId,
                            SelectedListID = listId,
                            MicrosoftSharepointListType = MicrosoftSharepointListType.SharepointList
                        };
                        var localHelper = new MicrosoftSharepointListElementInfoHelper(info, connection);
                        element = info;
                        getPreviewData = localHelper.GetPreviewDataAsync;
                        getPreviewTable = () => localHelper.LastPreviewData?.DataTable;
                        defaultMaskBase = "SharepointList";
                        break;
                    }
                }

                // The base name is either the suggestion or the kind default, made unique against
                // the names captured earlier.
                element.Name = MakeUniqueElementName(string.IsNullOrWhiteSpace(suggestedName) ? defaultMaskBase : suggestedName, existingNames);
                // The new element carries the same connection id as the source it was resolved
                // from.
                element.ConnectionId = connId;

                // One preview fetch both authorizes the OAuth scopes and yields the native schema.
                await getPreviewData(ct).ConfigureAwait(false);
                // The table is read only after the awaited fetch. A null table or a table with
                // zero columns stops here, before anything is installed.
                var table = getPreviewTable();
                if (table == null || table.Columns.Count == 0)
                {
                    return Wrap(Error($"The Microsoft {kind} read returned no data table — wrong ids or missing authorization. Nothing was created."));
                }
                // Trimming runs with a cap of 5 on the element and the table; the row count
                // reported below is read from the table after this call.
                TrimPreviewToCap(element, table, 5);

                string elementJson = null;
                string installError = null;
                // Installation runs on the UI thread; its outcome is passed out through the
                // captured elementJson and installError locals.
                RunOnUiThread(delegate
                {
                    try
                    {
                        // AddOrUpdate returning false ends the delegate early, so no tree node is
                        // added and no JSON is produced.
                        if (!ObdenixProject.Package.Data.Elements.AddOrUpdate(element))
                        {
                            installError = "Failed to add the new data source to the project.";
                            return;
                        }
                        // A node is added to the data tree only after the project has accepted the
                        // element.
                        AddDataTreeNode(MainWindow.Current, null, element);
                        try
                        {
                            // If serialization throws, the failure is swallowed and the response
                            // simply leaves out dataElementJson.
                            elementJson = JsonHelper.SerializeObject(element, false);
                        }
                        catch
                        {
                            // Serialization is a convenience for the agent's bookkeeping only.
                        }
                    }
                    catch (Exception ex)
                    {
                        installError = "Install failed: " + ex.Message;
                    }
                });
                // The install error is inspected after RunOnUiThread returns, and any message set
                // inside the delegate becomes the action's error.
                if (installError != null)
                {
                    return Wrap(Error(installError));
                }

                var columns = new JsonArray();
                // Columns are reported from the installed element, not from the preview table,
                // with each data type given as its ToString form.
                foreach (var c in element.Columns)
                {
                    columns.Add(new JsonObject { ["name"] = c.Name ?? "", ["type"] = c.DataType.ToString() });
                }
                var rowCount = table.Rows.Count;
                var responseNode = new JsonObject
                {
                    ["status"] = "ok",
                    ["elementName"] = element.Name ?? "",
                    ["kind"] = kind,
                    ["columns"] = columns,
                    ["rowCount"] = rowCount
                };
                // An empty source still returns columns; the note tells the agent they are the
                // fixed schema for this type.
                if (rowCount == 0)
                {
                    responseNode["note"] = "The source is currently empty — the columns are the fixed schema for this type.";
                }
                if (elementJson != null) responseNode["dataElementJson"] = elementJson;
                return new ActionExecutionResult(responseNode.ToJsonString(), "ok");
            }
            catch (OperationCanceledException)
            {
                return new ActionExecutionResult(Cancelled().ToJsonString(), "cancelled");
            }
            catch (Exception ex)
            {
                // As with listing, DescribeGraphError receives the kind and source name, and the
                // text states that nothing was created.
                return Wrap(Error($"Failed to create the Microsoft {kind} data source: {DescribeGraphError(ex, kind, sourceName)} Nothing was created."));
            }
        }

        // Shared by both Graph actions: the project element must be a ConnectionListElementInfo
        // whose Connection is a MicrosoftGraphConnectionInfo. The error strings double as the
        // Client's instructions (e.g. how to obtain a connection via the GUI dialog).
        private static JsonObject ResolveGraphCarrier(string sourceElementName, out MicrosoftGraphConnectionInfo connection, out string connectionId)
        {
            // Local copies are used because C# forbids using out parameters inside an anonymous
            // delegate; they are copied to the out parameters after RunOnUiThread.
            MicrosoftGraphConnectionInfo conn = null;
            string connId = null;
            string error = null;
            RunOnUiThread(delegate
            {
                var package = ObdenixProject.Package;
                // A missing package, data or element collection is reported as no project loaded.
                if (package?.Data?.Elements == null)
                {
                    error = "No project is currently loaded.";
                    return;
                }
                ListElementInfo element;
                // An exception from the indexer is treated as not found, and so is an element that
                // is not a ListElementInfo.
                try { element = package.Data.Elements[sourceElementName] as ListElementInfo; }
                catch { element = null; }
                if (element == null)
                {
                    error = "No data source named '" + sourceElementName + "' in the current project.";
                    return;
                }
                var listEl = element as ConnectionListElementInfo;
                // An element that is not a ConnectionListElementInfo, or whose connection is not a
                // Graph connection, leaves conn null and produces the error below.
                conn = listEl?.Connection as MicrosoftGraphConnectionInfo;
                connId = listEl?.ConnectionId;
                if (conn == null)
                {
                    // The message names the element's type name, or its runtime type name when
                    // that is null, and tells the agent how the user can create a connection.
                    error = $"Data source '{sourceElementName}' has no Microsoft 365 connection (got '{element.ElementTypeName ?? element.GetType().Name}'). " +
                            "Ask the user to create one via open_datasource_dialog (e.g. elementType 'MicrosoftCalendarList2ElementInfo') — the dialog performs the Microsoft login.";
                }
            });
            connection = conn;
            connectionId = connId;
            // Null means success. The out parameters are always assigned, but they are null when
            // the lookup fails before finding a list element.
            return error == null ? null : Error(error);
        }
    }
}
