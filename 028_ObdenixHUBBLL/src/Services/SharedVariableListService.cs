/*
 * Serves shared variable lists for the calling user. It lists a user group's folders and lists
 * together with their MQTT exchange settings, moves lists between folders and user groups in bulk,
 * creates folders, and counts or deletes list rows or whole lists. Ownership and membership checks
 * use the caller's UserID from the injected session. Every database call goes through the shared
 * database object, and each change is saved before the method returns. After rows or lists are
 * removed, MQTT variable bindings are unbound first, then the change is published over MQTT, then
 * SignalR clients are told. Public methods catch every exception, log it with Serilog and return
 * it as an error ResponseResult rather than throwing.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.BLL.Abstractions;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists;
using Obdenix.HUB.BLL.SignalR.Services.List;
using Obdenix.HUB.Common;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Common.Models.InstructionModels;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Data.Repositories;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using System.Data;
using System.Reflection.Metadata;
using Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;
using Obdenix.HUB.Common.Resources;

#nullable disable
namespace Obdenix.HUB.BLL.Services;

public partial class SharedVariableListService : ISharedVariableListService
{
    private readonly IMqttHubServer _mqttHubServer;
    private readonly ISignalrListNotificationService _signalrNotificationService;
    private readonly IServiceProvider _serviceProvider;
    private readonly IMediator _mediator;
    private readonly IMqttDataExchangeService _mqttDataExchangeService;
    /// <summary>
    /// Upper limit on the number of IDs in one MoveListToGroupAsync call. It is checked before
    /// duplicates are removed, so 101 IDs are rejected even if only 50 are distinct.
    /// </summary>
    private const int MaxBulkListOperationCount = 100;

    /// <summary>
    /// Database access and the caller's session; UserID from _session scopes every ownership,
    /// membership and per-user table query in this class.
    /// </summary>
    private IObdenixHUBDatabase _obdenixDatabase { get; set; }
    private IAuthSessionService _session { get; set; }

    /// <summary>
    /// Only stores the injected dependencies and does no validation of them.
    /// </summary>
    public SharedVariableListService(IObdenixHUBDatabase obdenixDatabase, IAuthSessionService session, IMqttHubServer hubServer, ISignalrListNotificationService signalrNotificationService, IServiceProvider serviceProvider, IMediator mediator, IMqttDataExchangeService mqttDataExchangeService)
    {
        _obdenixDatabase = obdenixDatabase;
        _session = session;

        _mqttHubServer = hubServer;
        _signalrNotificationService = signalrNotificationService;
        _serviceProvider = serviceProvider;
        _mediator = mediator;
        _mqttDataExchangeService = mqttDataExchangeService;
    }

    /// <summary>
    /// The request is optional. A null request or a UserGroupId that is missing or not positive
    /// returns empty folder and list collections, not an error.
    /// </summary>
    public async Task<ResponseResult<DTO.Response.SharedVariableLists.GetVariableListsResponse>> GetVariableListsAsync(DTO.Request.SharedVariableLists.GetVariableListsRequest request = null)
    {
        try
        {
            // Example: UserGroupId 0 goes to the else branch and returns empty collections,
            // leaving MqttDataExchangeBaseTopic unset. The thrown ApplicationException is caught
            // below, so a non-member gets "User not found in group!" as the error.
            if (request?.UserGroupId != null && request.UserGroupId > 0)
            {
                var currentUser = _session.UserID;
                if (!await _obdenixDatabase.UserGroupUserRepository.IsUserInGroup(request.UserGroupId.Value,currentUser))
                    throw new ApplicationException("User not found in group!");

                // Fetch the filtered list of user group SharedVariableList
                var listGroups = await _obdenixDatabase.SharedVariableListGroupRepository.FindAsync(x=>x.UserGroupId ==request.UserGroupId);
                // Loads the group's link rows with their list included. SharedVariableListGroupId
                // comes from the link, so the folder a list appears in depends on the user group
                // being viewed.
                var userGroupSharedVariableLists = await _obdenixDatabase.UserGroupSharedVariableListRepository.GetAllAsync(x => x.UserGroupId == request.UserGroupId.Value, x=>x.SharedVariableList);
                var variableLists = userGroupSharedVariableLists.OrderBy(a=> a.SharedVariableList?.Name).Select(a =>
                    new SharedVariableListResponse
                    {
                        SharedVariableListID = a.SharedVariableList.SharedVariableListId,
                        OwnerUserID = a.SharedVariableList.OwnerUserId,
                        Name = a.SharedVariableList.Name,
                        Description = a.SharedVariableList.Description,
                        SharedVariableListGroupId = a.SharedVariableListGroupId
                    }).ToList();

                // Batch-load MQTT data exchange configs (avoids N+1 queries)
                var listIds = variableLists.Select(v => v.SharedVariableListID).ToList();
                // A single query loads configs for all listed IDs, and they are matched back in
                // memory. If a list had several configs, each assignment overwrites the last, so
                // the last one returned wins.
                var configs = await _obdenixDatabase.MqttDataExchangeListConfigRepository.FindAsync(c => listIds.Contains(c.SharedVariableListId));
                foreach (var config in configs)
                {
                    var variableList = variableLists.FirstOrDefault(v => v.SharedVariableListID == config.SharedVariableListId);
                    if (variableList != null)
                    {
                        variableList.MqttDataExchangeConfig = new MqttDataExchangeListConfigResponse
                        {
                            Topic = config.Topic,
                            QoS = config.QoS,
                            Retain = config.Retain
                        };
                    }
                }

                // The base topic is read from the Settings table by name; a missing setting
                // becomes an empty string in the response.
                var baseTopicSetting = await _obdenixDatabase.Settings.FirstOrDefaultAsync(s => s.SettingName == "MqttDataExchangeBaseTopic");

                var response = new DTO.Response.SharedVariableLists.GetVariableListsResponse()
                {
                    ListGroups = listGroups.OrderBy(x=>x.Name).Select(g =>
                        new SharedVariableListGroupResponse
                        {
                            SharedVariableListGroupId = g.SharedVariableListGroupId,
                            UserGroupId = g.UserGroupId,
                            Name = g.Name
                        }).ToList(),
                    VariableLists = variableLists,
                    MqttDataExchangeBaseTopic = baseTopicSetting?.SettingValue ?? string.Empty
                };
                return new ResponseResult<DTO.Response.SharedVariableLists.GetVariableListsResponse>(data: response);
            }
            else
            {
                var response = new DTO.Response.SharedVariableLists.GetVariableListsResponse()
                {
                    ListGroups = new List<SharedVariableListGroupResponse>(),
                    VariableLists = new List<SharedVariableListResponse>(),
                };
                return new ResponseResult<DTO.Response.SharedVariableLists.GetVariableListsResponse>(data: response);
            }
        }
        catch (Exception ex)
        {
            // Any failure, including the membership ApplicationException, becomes an error result
            // carrying the exception message.
            Log.Error(ex, ex.Message);
            return new ResponseResult<DTO.Response.SharedVariableLists.GetVariableListsResponse>(error: ex.Message);
        }
    }

    /// <summary>
    /// All request-level validation runs before any list is touched and fails the whole call. After
    /// that, each distinct list is processed and saved on its own, so earlier lists stay moved if a
    /// later one fails. Per-list problems are reported in the returned outcomes, not as a call
    /// error.
    /// </summary>
    public async Task<ResponseResult<List<BulkListOperationOutcome>>> MoveListToGroupAsync(
        MoveListToGroupRequest request)
    {
        try
        {
            // A null request or empty ID list is rejected here, before any session or database
            // access.
            if (request?.SharedVariableListIDs == null || request.SharedVariableListIDs.Count == 0)
                return new ResponseResult<List<BulkListOperationOutcome>>(
                    error: "No lists were specified.");

            if (request.SharedVariableListIDs.Count > MaxBulkListOperationCount)
                return new ResponseResult<List<BulkListOperationOutcome>>(
                    error: $"Cannot move more than {MaxBulkListOperationCount} lists in one operation.");

            var moveUserId = _session.UserID;

            // Validate target group belongs to one of the user's groups.
            var userGroupIds = await _obdenixDatabase.UserGroupUserRepository
                .GetAllAsync(x => x.UserId == moveUserId);
            var allowedGroupIds = userGroupIds.Select(x => x.UserGroupId).ToHashSet();

            // Only ChangeFolderAndGroup checks the target group here. FolderOnly relies on the
            // per-list ownership check and only edits a link that already exists for
            // request.UserGroupId.
            if (request.Mode == MoveMode.ChangeFolderAndGroup &&
                !allowedGroupIds.Contains(request.UserGroupId))
                return new ResponseResult<List<BulkListOperationOutcome>>(
                    error: "User does not have access to this user group.");

            // Validate target folder if folder move is requested
            if (request.Mode == MoveMode.ChangeFolderAndGroup && request.SharedVariableListGroupId.HasValue)
            {
                var folder = await _obdenixDatabase.SharedVariableListGroupRepository.GetAsync(request.SharedVariableListGroupId.Value);
                if (folder == null || folder.UserGroupId != request.UserGroupId)
                    return new ResponseResult<List<BulkListOperationOutcome>>(
                        error: $"Target folder {request.SharedVariableListGroupId} not found in user group {request.UserGroupId}.");
            }

            var groupMembership = new List<UserGroup>();
            if (request.Mode == MoveMode.ChangeFolderAndGroup)
            {
                var groups = await _obdenixDatabase.UserGroupRepository
                    .GetAllAsync(g => allowedGroupIds.Contains(g.UserGroupId));
                foreach (var g in groups)
                    groupMembership.Add(g);
            }

            // Capacity is sized from the raw count, but Distinct means duplicate IDs produce one
            // outcome each.
            var results = new List<BulkListOperationOutcome>(request.SharedVariableListIDs.Count);

            foreach (var listId in request.SharedVariableListIDs.Distinct())
            {
                try
                {
                    // Loads the list with its link collection so links can be added, removed or
                    // edited through the list entity and saved with it.
                    var list = await _obdenixDatabase.SharedVariableListRepository
                        .FirstOrDefaultAsync(x => x.SharedVariableListId == listId,
                            new System.Linq.Expressions.Expression<System.Func<SharedVariableList, object>>[]
                                { x => x.UserGroupSharedVariableLists });

                    if (list == null)
                    {
                        results.Add(new BulkListOperationOutcome
                            { SharedVariableListID = listId, Error = "List not found." });
                        continue;
                    }

                    // Only the list owner may move it. Not-found and not-owner cases add an error
                    // outcome and move on to the next ID.
                    if (list.OwnerUserId != moveUserId)
                    {
                        results.Add(new BulkListOperationOutcome
                            { SharedVariableListID = listId, Error = "You do not own this list." });
                        continue;
                    }

                    if (request.Mode == MoveMode.ChangeFolderAndGroup)
                    {
                        // The links that fall in groups the caller belongs to; keepSet holds their
                        // group IDs. Links to any other groups are never removed by this branch.
                        var newGroupLinks = list.UserGroupSharedVariableLists
                            .Where(x => allowedGroupIds.Contains(x.UserGroupId))
                            .ToList();
                        var keepSet = new HashSet<int>(newGroupLinks.Select(x => x.UserGroupId));
                        // Example: a list linked to groups 3 and 5, target group 7, folder 9: a
                        // link (7, folder 9) is added and the list ends up linked to 3, 5 and 7.
                        if (!keepSet.Contains(request.UserGroupId))
                        {
                            list.UserGroupSharedVariableLists.Add(new UserGroupSharedVariableList
                            {
                                UserGroupId = request.UserGroupId,
                                SharedVariableListId = listId,
                                SharedVariableListGroupId = request.SharedVariableListGroupId
                            });
                        }
                        else
                        {
                            // First cannot fail because keepSet contains the target. Example:
                            // target 5, folder 9 replaces the existing group-5 link with a new one
                            // pointing at folder 9, and the group-3 link is kept.
                            var existingToTarget = newGroupLinks
                                .First(x => x.UserGroupId == request.UserGroupId);
                            list.UserGroupSharedVariableLists.Remove(existingToTarget);
                            list.UserGroupSharedVariableLists.Add(new UserGroupSharedVariableList
                            {
                                UserGroupId = request.UserGroupId,
                                SharedVariableListId = listId,
                                SharedVariableListGroupId = request.SharedVariableListGroupId
                            });
                        }
                    }
                    else // MoveMode.FolderOnly
                    {
                        // Changes only the folder on the existing link for request.UserGroupId. If
                        // the list has no such link, nothing changes but the list is still
                        // reported as a success.
                        var userGroupSharedVariableList =
                            list.UserGroupSharedVariableLists.FirstOrDefault(o => o.UserGroupId == request.UserGroupId);
                        if (userGroupSharedVariableList != null)
                            userGroupSharedVariableList.SharedVariableListGroupId = request.SharedVariableListGroupId;
                    }

                    // Saving after each list makes every list its own unit of work. A save
                    // exception is caught below and recorded only against this list ID.
                    _obdenixDatabase.SharedVariableListRepository.Update(list);
                    await _obdenixDatabase.SaveChangesAsync();

                    results.Add(new BulkListOperationOutcome { SharedVariableListID = listId });
                }
                catch (Exception ex)
                {
                    Log.Error(ex, ex.Message);
                    results.Add(new BulkListOperationOutcome { SharedVariableListID = listId, Error = ex.Message });
                }
            }

            return new ResponseResult<List<BulkListOperationOutcome>>(data: results);
        }
        catch (Exception ex)
        {
            // Reached only for failures outside the per-list loop, such as the membership or
            // folder queries.
            Log.Error(ex, ex.Message);
            return new ResponseResult<List<BulkListOperationOutcome>>(error: ex.Message);
        }
    }

    /// <summary>
    /// Creates a folder inside a user group the caller belongs to. The name is trimmed, must not be
    /// empty, and must be unique within that group ignoring case. For example, " Pumps " is
    /// rejected when "pumps" already exists.
    /// </summary>
    public async Task<ResponseResult<DTO.Response.SharedVariableLists.SharedVariableListGroupResponse>> 
        CreateListGroupAsync(DTO.Request.SharedVariableLists.CreateListGroupRequest request)
    {
        try
        {
            // Check if user has access to the specified group
            if (!await _obdenixDatabase.UserGroupUserRepository.IsUserInGroup(request.UserGroupId, _session.UserID))
            {
                return new ResponseResult<DTO.Response.SharedVariableLists.SharedVariableListGroupResponse>(
                    error: "User does not have access to this user group.");
            }

            // Check if group name already exists within the user group
            var existingGroups = await _obdenixDatabase.SharedVariableListGroupRepository.FindAsync(x => x.UserGroupId == request.UserGroupId);
            // Trimming happens before both checks, so whitespace-only names count as empty and
            // padded names are compared and stored without padding.
            var trimmedName = request.Name?.Trim() ?? string.Empty;
            if (string.IsNullOrEmpty(trimmedName))
            {
                return new ResponseResult<DTO.Response.SharedVariableLists.SharedVariableListGroupResponse>(
                    error: "Group name cannot be empty.");
            }
            if (existingGroups.FirstOrDefault(g => string.Equals(g.Name, trimmedName, StringComparison.OrdinalIgnoreCase)) != null)
            {
                return new ResponseResult<DTO.Response.SharedVariableLists.SharedVariableListGroupResponse>(
                    error: $"A group with the name '{trimmedName}' already exists.");
            }

            // Create the new group
            var group = new SharedVariableListGroup
            {
                UserGroupId = request.UserGroupId,
                Name = trimmedName
            };

            // The response reads the new folder ID from the entity after the save, relying on the
            // save to fill in the generated key.
            _obdenixDatabase.SharedVariableListGroupRepository.Add(group);
            await _obdenixDatabase.SaveChangesAsync();

            var response = new DTO.Response.SharedVariableLists.SharedVariableListGroupResponse
            {
                SharedVariableListGroupId = group.SharedVariableListGroupId,
                UserGroupId = group.UserGroupId,
                Name = group.Name
            };

            return new ResponseResult<DTO.Response.SharedVariableLists.SharedVariableListGroupResponse>(data: response);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult<DTO.Response.SharedVariableLists.SharedVariableListGroupResponse>(error: ex.Message);
        }
    }

    /// <summary>
    /// Builds a full list response with user group names, column definitions and row count. A null
    /// model throws ArgumentException. The table queries run under the session user, and
    /// validateAgainstCurrentUserGroup is passed through to them.
    /// </summary>
    private async Task<SharedVariableListResponse> GetVariableListResponseAsync(SharedVariableList dbModel, bool validateAgainstCurrentUserGroup = true)
    {
        if (dbModel == null)
            throw new ArgumentException("The expected list could not be found in the database");

        var variableList = new SharedVariableListResponse
        {
            SharedVariableListID = dbModel.SharedVariableListId,
            OwnerUserID = dbModel.OwnerUserId,
            Name = dbModel.Name
        };

        var schemaInfo = await _obdenixDatabase.SharedVariableListRepository.GetVariableListSchemaDataAsync(dbModel.SharedVariableListId);
        // Reads the UserGroup navigation of each link, so the caller must load links with their
        // user groups before passing the model in.
        var userGroups = dbModel.UserGroupSharedVariableLists.Select(p => 
            p.UserGroup).ToList();

        variableList.UserGroupsCommaString = string.Join(", ", userGroups.Select(p => p.Name));

        // A list with an empty Name skips the table queries, leaving Columns and RowsCount at
        // their defaults.
        if (!string.IsNullOrEmpty(dbModel.Name))
        {
            var dtTable = await _obdenixDatabase.SharedVariableListRepository.GetDataTableStructureAsync(dbModel.Name, _session.UserID, validateAgainstCurrentUserGroup);
            
            var columns = new List<SharedVariableListDataColumnResponse>();
            foreach (DataColumn column in dtTable.Columns)
            {
                // Column defaults are matched to schema rows by column name. SingleOrDefault
                // throws if two schema rows share a name, and a column with no schema row gets a
                // null default.
                var schemaRow = schemaInfo.SingleOrDefault(x => x.Name == column.ColumnName);
                columns.Add(new SharedVariableListDataColumnResponse(column)
                {
                    DefaultValue = schemaRow?.DefaultValue
                });
            }

            variableList.Columns = columns;
            variableList.RowsCount = await _obdenixDatabase.SharedVariableListRepository.GetDataTableRowsCountAsync(dbModel.Name, _session.UserID, validateAgainstCurrentUserGroup);

        }

        return variableList;
    }

    /// <summary>
    /// Deletes every row of a list the caller can access, then unbinds its MQTT variables,
    /// publishes a Clear action and sends a SignalR cleared notice. Those three steps run whenever
    /// the list exists, whatever the delete returns.
    /// </summary>
    public async Task<ResponseResult> DeleteVariableListDataAll(SharedVariableListBaseRequest getParam)
    {
        try
        {
            // The lookup is scoped to the session user, so a list the caller cannot access looks
            // the same as a missing one. A null SharedVariableListID throws here and ends in the
            // catch below.
            var dbModel = await _obdenixDatabase.SharedVariableListRepository.GetUserSharedVariableListAsync(getParam.SharedVariableListID.Value, _session.UserID);

            bool result = false;
            if (dbModel != null)
            {
                result = await _obdenixDatabase.SharedVariableListRepository.DeleteTableAllDataAsync(dbModel.Name, _session.UserID);

                await UnbindMqttVariablesOfList(dbModel.SharedVariableListId);
                await PublishMqttListDataAsync(null, null, dbModel.SharedVariableListId, null, null, null, MqttDataExchangeAction.Clear);

                await _signalrNotificationService.SendListClearedNotificationAsync(dbModel.SharedVariableListId);
            }
            else
            {
                return new ResponseResult(Obdenix.HUB.Common.Resources.ResourcesHelper.GetValue("_General_TheVariableListCouldNotBeFound"));
            }

            return new ResponseResult<bool>(data: result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            // Every exception is reported with the same localised failure text; the real message
            // goes only to the log.
            return new ResponseResult(Obdenix.HUB.Common.Resources.ResourcesHelper.GetValue("_General_DeletingSharedVariableListIsFailed"));
        }
    }

    /// <summary>
    /// Counts the rows matching the filter, with Invert passed through. It uses the same
    /// user-scoped lookup as the deletes, so it can preview how many rows a filtered delete would
    /// remove.
    /// </summary>
    public async Task<ResponseResult> GetVariableListFilteredRowsCountAsync(SharedVariableListDataFilterRequest request)
    {
        try
        {
            var dbModel = await _obdenixDatabase.SharedVariableListRepository.GetUserSharedVariableListAsync(request.SharedVariableListID.Value, _session.UserID);

            if (dbModel == null)
            {
                return new ResponseResult(Obdenix.HUB.Common.Resources.ResourcesHelper.GetValue("_General_TheVariableListCouldNotBeFound"));
            }

            var count = await _obdenixDatabase.SharedVariableListRepository.GetFilteredRowsCountAsync(
                dbModel.Name, _session.UserID, request.FilterParams, request.Invert);

            return new ResponseResult<int>(data: count);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult(ex.Message);
        }
    }

    /// <summary>
    /// An empty or whitespace filter is refused before any database access, so a filtered delete
    /// can never remove all rows; clearing everything goes through DeleteVariableListDataAll.
    /// </summary>
    public async Task<ResponseResult> DeleteVariableListDataByFilterAsync(SharedVariableListDataFilterRequest request)
    {
        try
        {
            // Block empty filter — server enforces the contract regardless of caller
            if (string.IsNullOrWhiteSpace(request.FilterParams))
            {
                return new ResponseResult(
                    error: "A filter is required. Use 'Clear all data' to delete every row.");
            }

            var dbModel = await _obdenixDatabase.SharedVariableListRepository
                .GetUserSharedVariableListAsync(request.SharedVariableListID.Value, _session.UserID);

            if (dbModel == null)
            {
                return new ResponseResult(Obdenix.HUB.Common.Resources.ResourcesHelper.GetValue("_General_TheVariableListCouldNotBeFound"));
            }

            var deletedRowIds = await _obdenixDatabase.SharedVariableListRepository.DeleteTableDataByFilterAsync(
                dbModel.Name, _session.UserID, request.FilterParams, request.Invert);

            // When nothing matched, no unbinding, MQTT publish or SignalR notice is sent, and a
            // count of 0 is returned.
            if (deletedRowIds.Count > 0)
            {
                // Bindings of the deleted rows are removed before the deletion is published, using
                // the row IDs the repository returned.
                await UnbindMqttVariablesOfDeletedRows(dbModel.SharedVariableListId, deletedRowIds);

                await PublishMqttListDataAsync(null, null, dbModel.SharedVariableListId, null,
                    deletedRowIds.Select(id => (int)id).ToArray());

                // Example: 5000 deleted rows send a row-level update with an empty change map and
                // the deleted IDs, while 5001 rows send a single cleared notice instead of the
                // full ID array.
                if (deletedRowIds.Count <= 5000)
                {
                    await _signalrNotificationService.SendListUpdatedNotificationAsync(
                        dbModel.SharedVariableListId,
                        new Dictionary<long, List<SharedVariableListDataRowItemModel>>(),
                        deletedRowIds.Select(id => (int)id).ToArray());
                }
                else
                {
                    await _signalrNotificationService.SendListClearedNotificationAsync(dbModel.SharedVariableListId);
                }
            }

            return new ResponseResult<int>(data: deletedRowIds.Count);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult(ex.Message);
        }
    }

    /// <summary>
    /// Deletes a list the caller can access, and can also delete the folder it came from.
    /// Afterwards it unbinds the list's MQTT variables and, in the HUB project only, removes its
    /// MQTT exchange config. No SignalR notice is sent here.
    /// </summary>
    public async Task<ResponseResult> DeleteVariableList(SharedVariableListBaseRequest getParam)
    {
        try
        {
            var dbModel = await _obdenixDatabase.SharedVariableListRepository.GetUserSharedVariableListAsync(getParam.SharedVariableListID.Value, _session.UserID);

            bool result = false;
            if (dbModel != null)
            {
                bool shouldDeleteGroup = false;
                // The folder is considered only when ExistingSharedVariableGroupId is given, and
                // ShouldDeleteGroup decides whether it goes too.
                if (getParam.ExistingSharedVariableGroupId.HasValue)
                {
                    shouldDeleteGroup =
                        await ShouldDeleteGroup(getParam.ExistingSharedVariableGroupId.Value);
                }
                
                // Without a folder ID, GetValueOrDefault passes 0 and shouldDeleteGroup stays
                // false.
                result = await _obdenixDatabase.SharedVariableListRepository.DeleteTable(dbModel.SharedVariableListId, dbModel.Name,
                    _session.UserID, shouldDeleteGroup, getParam.ExistingSharedVariableGroupId.GetValueOrDefault());

                await UnbindMqttVariablesOfList(dbModel.SharedVariableListId);

                // The exchange config is removed only when the running project is the HUB; other
                // project types skip that step.
                if (ApplicationContext.CurrentProject == ProjectType.HUB)
                {
                    await _mqttDataExchangeService.RemoveListConfigAsync(dbModel.SharedVariableListId);
                }
            }
            else
            {
                return new ResponseResult(Obdenix.HUB.Common.Resources.ResourcesHelper.GetValue("_General_TheVariableListCouldNotBeFound"));
            }

            return new ResponseResult<bool>(data: result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            // As in DeleteVariableListDataAll, the exception text is logged but the caller gets
            // only the localised failure message.
            return new ResponseResult(Obdenix.HUB.Common.Resources.ResourcesHelper.GetValue("_General_DeletingSharedVariableListIsFailed"));
        }
    }
}
