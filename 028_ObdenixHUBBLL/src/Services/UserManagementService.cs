/*
 * Serves the user-management screens: it reads and changes user groups, their members, access
 * rights, box links and test-sync settings through the repositories on _obdenixDatabase. Each
 * public method catches its own exceptions, logs most of them with Serilog, and returns a
 * ResponseResult carrying a message instead of throwing. Many write methods first run the same
 * guard: when Users.IsAdmin is false for the session user, any change aimed at the group returned
 * by GetAdminUserGroup is refused. Membership changes and web-runtime project links are followed
 * by RefreshUserEntitlementsAsync. Box-link removals are followed by purging or reconciling the
 * box, updating ObdenixBoxesPool and sending SignalR notifications.
 */
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.AccessRight;
using Obdenix.HUB.BLL.DTO.Request.UserManagement;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.DTO.Response.AccessRight;
using Obdenix.HUB.BLL.DTO.Response.HubFlows;
using Obdenix.HUB.BLL.DTO.Response.SharedConnections;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists;
using Obdenix.HUB.BLL.DTO.Response.UserGroups;
using Obdenix.HUB.BLL.DTO.Response.WebRuntime;
using Obdenix.HUB.BLL.SignalR.Services.BoxOverview;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.BoxConnection.Models;
using Obdenix.HUB.BoxConnection.Shared.Models;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using Obdenix.HUB.Web.Common.Exceptions;
using Serilog;

namespace Obdenix.HUB.BLL.Services
{
    /// <summary>
    /// Stateless apart from the injected services, so every call reads the session user again from
    /// _authSessionService.UserID and reloads data from the database.
    /// </summary>
    public class UserManagementService : IUserManagementService
    {
        private readonly IObdenixHUBDatabase _obdenixDatabase;
        private readonly IAuthSessionService _authSessionService;
        private readonly IAccessRightService _accessRightService;
        /// <summary>
        /// Used only by SyncTestData, which hands the whole job to it.
        /// </summary>
        private readonly ISyncTestDataService _syncTestDataService;
        /// <summary>
        /// Pushes box changes to clients after box links are deleted or saved.
        /// </summary>
        private readonly ISignalrBoxOverviewNotificationService _signalrBoxOverviewNotificationService;
        /// <summary>
        /// Used only to log in to a box with submitted credentials when box links are saved.
        /// </summary>
        private readonly ObdenixBoxConnection _obdenixBoxConnection;
        /// <summary>
        /// Refreshes entitlements after group membership or web-runtime links change, and revokes a
        /// user's tokens before that user is deleted.
        /// </summary>
        private readonly IWebRuntimeService _webRuntimeService;

        /// <summary>
        /// Only stores the injected services; no argument is checked here.
        /// </summary>
        public UserManagementService(IObdenixHUBDatabase obdenixDatabase, IAuthSessionService authSessionService, ObdenixBoxConnection obdenixBoxConnection, IAccessRightService accessRightService, ISignalrBoxOverviewNotificationService signalrBoxOverviewNotificationService, ISyncTestDataService syncTestDataService, IWebRuntimeService webRuntimeService)
        {
            _obdenixDatabase = obdenixDatabase;
            _authSessionService = authSessionService;
            _obdenixBoxConnection = obdenixBoxConnection;
            _accessRightService = accessRightService;
            _signalrBoxOverviewNotificationService = signalrBoxOverviewNotificationService;
            _syncTestDataService = syncTestDataService;
            _webRuntimeService = webRuntimeService;
        }

        /// <summary>
        /// Builds a smaller response than GetUserManagementDataAsync: groups, users with no group
        /// membership, and every access right. Unlike that method, it keeps the Admin right in the
        /// list.
        /// </summary>
        public async Task<ResponseResult> GetUngroupedUsersAsync()
        {
            try
            {
                var userManagementResponse = new UserManagementResponse();

                var groups = await _obdenixDatabase.UserGroupRepository.GetUserGroupsAsync();

                userManagementResponse.UserGroups = groups.Select(p => new UserGroupResponse(p)).ToList();

                var users = await _obdenixDatabase.Users.GetAllUsersAsync();
                var accessRights = (await _accessRightService.GetAccessRightsAsync()).Data;

                // A user counts as ungrouped only when its UserGroupUsers collection is empty; a
                // user in one or more groups is left out.
                userManagementResponse.UngroupedUsers = users.Where(p => p.UserGroupUsers.Count() == 0).Select(p => new UserResponse(p)).ToList();
                userManagementResponse.AccessRights = accessRights.Select(p => new AccessRightResponse(p.Id, p.Name, p.Description)).ToList();

                return new ResponseResult<UserManagementResponse>(null, null, userManagementResponse);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);

                return new ResponseResult(ResourcesHelper.GetValue("UserManagementControllerHandler_GettingUngroupedUsersIsFailed"));
            }
        }

        /// <summary>
        /// Loads each list once, then fills every group's per-group lists by filtering those lists
        /// in memory, so the database is read a fixed number of times however many groups there
        /// are.
        /// </summary>
        public async Task<ResponseResult> GetUserManagementDataAsync()
        {
            try
            {
                var userManagementResponse = new UserManagementResponse();

                var currentUser = await _obdenixDatabase.Users.GetUserAsync(_authSessionService.UserID);

                var testSyncSchedules = await _obdenixDatabase.TestSyncScheduleRepository.GetAllAsync();
                userManagementResponse.TestSyncSchedules = testSyncSchedules.Select(p => new TestSyncScheduleResponse(p)).ToList();

                var userGroups = await _obdenixDatabase.UserGroupRepository.GetUserGroupsWithDataAsync();

                userManagementResponse.UserGroups = userGroups.Select(p => new UserGroupResponse(p)).ToList();

                // Static list of all API key scopes, copied into the response as is.
                userManagementResponse.ApiKeyScopes = Scopes.AllScopes;

                var hubFlowProjects = await _obdenixDatabase.HubFlowProjectRepository.GetHubFlowProjectsAsync();
                var webRuntimeProjects = await _obdenixDatabase.WebRuntimeProjectRepository.GetWebRuntimeProjectsAsync();
                var sharedConnections = await _obdenixDatabase.SharedConnectionRepository.GetSharedConnectionsAsync();
                var sharedVariableLists = await _obdenixDatabase.SharedVariableListRepository.GetSharedVariableListsAsync();

                var boxes = await _obdenixDatabase.Boxes.GetAllAsync();

                userManagementResponse.Boxes = boxes.Select(p =>
                {
                    // Looks up the box's live runtime entry in the in-memory pool by BoxId; the
                    // pool holds state that is not in the database.
                    var obdenixBoxRuntime = ObdenixBoxesPool.Boxes?.SingleOrDefault(x => x.Key == p.BoxId);

                    // When the pool is null or has no entry for this box, an empty user list is
                    // used, so the box still appears in the response.
                    var boxUsers = obdenixBoxRuntime?.Value?.Users ?? new List<BoxUser>();

                    return new BoxResponse(p, boxUsers);

                }).ToList();

                userManagementResponse.SharedConnections = sharedConnections.Select(p => new SharedConnectionResponse(p)).ToList();
                userManagementResponse.SharedVariableLists = sharedVariableLists.Select(p => new SharedVariableListResponse(p)).ToList();
                userManagementResponse.HubFlowProjects = hubFlowProjects.Select(p => new HubFlowProjectResponse(p)).ToList();
                userManagementResponse.WebRuntimeProjects = webRuntimeProjects.Select(p => new WebRuntimeProjectSummaryResponse(p)).ToList();

                var users = await _obdenixDatabase.Users.GetAllUsersAsync();
                var accessRights = (await _accessRightService.GetAccessRightsAsync()).Data;

                // The Admin access right is removed from the list offered in the management UI, so it
                // can't be assigned or removed from here; only the fetched list is changed, not
                // the stored data.
                accessRights.RemoveAll(a => a.Id == (int)AccessRightEnum.Admin);

                // Ungrouped and grouped users split the full user list in two, by whether the user
                // has any group membership.
                userManagementResponse.UngroupedUsers = users.Where(p => p.UserGroupUsers.Count() == 0).Select(p => new UserResponse(p)).ToList();
                userManagementResponse.GroupedUsers = users.Where(p => p.UserGroupUsers.Count() > 0).Select(p => new UserResponse(p)).ToList();
                userManagementResponse.AccessRights = accessRights.Select(p => new AccessRightResponse(p.Id, p.Name, p.Description)).ToList();
                // True when the session user holds either the Admin or the AddUserGroups access
                // right; because of ||, the second check is awaited only when the first is false.
                // It decides only whether box IP addresses are shown below.
                var isUserAdmin = (await _accessRightService.HasUserAccessRight(_authSessionService.UserID, AccessRightEnum.Admin.ToString())).Data || (await _accessRightService.HasUserAccessRight(_authSessionService.UserID, AccessRightEnum.AddUserGroups.ToString())).Data;

                // FILL USER GROUP DATA
                foreach (var userGroup in userManagementResponse.UserGroups)
                {
                    // Finds the loaded entity behind each response group; the response groups were
                    // built from this same list, so each one has a match.
                    var group = userGroups.FirstOrDefault(p => p.UserGroupId == userGroup.UserGroupID);

                    // A shared connection is listed under a group when any of its link rows points
                    // at that group, so a connection linked to groups 3 and 5 appears under both.
                    userGroup.SharedConnections = sharedConnections
                        .Where(p => p.UserGroupSharedConnections.Any(a => a.UserGroupId == userGroup.UserGroupID)).ToList()
                        .Select(p => new SharedConnectionResponse(p)).ToList();
                    userGroup.SharedVariableLists = sharedVariableLists
                        .Where(p => p.UserGroupSharedVariableLists.Any(a => a.UserGroupId == userGroup.UserGroupID)).ToList()
                        .Select(p => new SharedVariableListResponse(p)).ToList();
                    userGroup.HubFlowProjects = hubFlowProjects
                        .Where(p => p.UserGroupHubFlowProjects.Any(a => a.UserGroupId == userGroup.UserGroupID)).ToList()
                        .Select(p => new HubFlowProjectResponse(p)).ToList();
                    userGroup.WebRuntimeProjects = webRuntimeProjects
                        .Where(p => p.UserGroupObdenixLinkProjects.Any(a => a.UserGroupId == userGroup.UserGroupID)).ToList()
                        .Select(p => new WebRuntimeProjectSummaryResponse(p)).ToList();

                    // Box links come straight from the loaded group entity rather than from the
                    // separately loaded box list.
                    userGroup.Boxes = group.UserGroupBoxes.Select(p => new UserGroupBoxResponse(p)).ToList();
                    // Callers without Admin or AddUserGroups get the group's boxes with IPAddress
                    // cleared; only the response objects change.
                    if (!isUserAdmin)
                    {
                        userGroup.Boxes.ForEach(p => p.IPAddress = null);
                    }

                    // Lists the user names of the group's members, found through the same group
                    // lookup as above.
                    userGroup.Users = userGroups.FirstOrDefault(p => p.UserGroupId == userGroup.UserGroupID).UserGroupUsers.Select(p => p.User.UserName).ToList();
                }

                return new ResponseResult<UserManagementResponse>(null, null, userManagementResponse);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);

                return new ResponseResult(ResourcesHelper.GetValue("UserManagementControllerHandler_GettingUserManagementIsFailed"));
            }
        }

        /// <summary>
        /// Passes the group ID and the list of connection IDs to the repository. A null UserGroupID
        /// makes .Value throw, and the catch returns the localized saving error.
        /// </summary>
        public async Task<ResponseResult> SaveUserGroupConnectionsAsync(UserGroupConnectionsSaveRequest userGroupConnectionsSaveParams)
        {
            try
            {
                // Guard repeated in most write methods: admins may change any group; other users
                // are refused only when the target group is the admin group. This costs two extra
                // reads for non-admins.
                if (!await _obdenixDatabase.Users.IsAdmin(_authSessionService.UserID))
                {
                    var adminUserGroup = await _obdenixDatabase.UserGroupAccessRightRepository.GetAdminUserGroup();
                    var currentUserGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupConnectionsSaveParams.UserGroupID.Value);

                    if (currentUserGroup.UserGroupId == adminUserGroup.UserGroupId)
                    {
                        return new ResponseResult("You can not save the admin user group connections");
                    }
                }

                // Reached for admins, or for non-admins when the target group is not the admin
                // group.
                await _obdenixDatabase.UserGroupRepository.SaveUserGroupConnectionsAsync(userGroupConnectionsSaveParams.UserGroupID.Value, userGroupConnectionsSaveParams.ConnectionIDs);

                return new ResponseResult<bool>(null, null, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);

                return new ResponseResult(ResourcesHelper.GetValue("UserManagementControllerHandler_ThereWasAnErrorOnSavingConnections"));
            }
        }

        /// <summary>
        /// Checks for a missing ID list first, before any database call or admin guard runs.
        /// </summary>
        public async Task<ResponseResult> SaveUserGroupHubFlowProjectsAsync(UserGroupHubFlowProjectsSaveRequest userGroupHubFlowProjectsSaveParams)
        {
            try
            {
                if (userGroupHubFlowProjectsSaveParams.HubFlowProjectIds == null)
                {
                    return new ResponseResult("Hub Flow Projects IDs missing from hub flow user group change request");
                }

                if (!await _obdenixDatabase.Users.IsAdmin(_authSessionService.UserID))
                {
                    var adminUserGroup = await _obdenixDatabase.UserGroupAccessRightRepository.GetAdminUserGroup();
                    var currentUserGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupHubFlowProjectsSaveParams.UserGroupID.Value);

                    if (currentUserGroup.UserGroupId == adminUserGroup.UserGroupId)
                    {
                        return new ResponseResult("You can not save the admin user group hub flow projects");
                    }
                }

                await _obdenixDatabase.UserGroupRepository.SaveUserGroupHubFlowProjectsAsync(userGroupHubFlowProjectsSaveParams.UserGroupID.Value, userGroupHubFlowProjectsSaveParams.HubFlowProjectIds);

                return new ResponseResult<bool>(null, null, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);

                return new ResponseResult("There was an error on saving the hub flow projects");
            }
        }

        /// <summary>
        /// Same shape as the hub flow variant, plus an entitlement refresh after the save.
        /// </summary>
        public async Task<ResponseResult> SaveUserGroupWebRuntimeProjectsAsync(UserGroupWebRuntimeProjectsSaveRequest userGroupWebRuntimeProjectsSaveParams)
        {
            try
            {
                if (userGroupWebRuntimeProjectsSaveParams.WebRuntimeProjectIds == null)
                {
                    return new ResponseResult("Web Runtime Projects IDs missing from web runtime user group change request");
                }

                if (!await _obdenixDatabase.Users.IsAdmin(_authSessionService.UserID))
                {
                    var adminUserGroup = await _obdenixDatabase.UserGroupAccessRightRepository.GetAdminUserGroup();
                    var currentUserGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupWebRuntimeProjectsSaveParams.UserGroupID.Value);

                    if (currentUserGroup.UserGroupId == adminUserGroup.UserGroupId)
                    {
                        return new ResponseResult("You can not save the admin user group web runtime projects");
                    }
                }

                await _obdenixDatabase.UserGroupRepository.SaveUserGroupWebRuntimeProjectsAsync(userGroupWebRuntimeProjectsSaveParams.UserGroupID.Value, userGroupWebRuntimeProjectsSaveParams.WebRuntimeProjectIds);
                // Runs after the save so that the refresh sees the new project links. If the
                // refresh throws, the links are already saved and the caller still gets the error
                // message.
                await _webRuntimeService.RefreshUserEntitlementsAsync();

                return new ResponseResult<bool>(null, null, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);

                return new ResponseResult("There was an error on saving the web runtime projects");
            }
        }

        /// <summary>
        /// Same guard and flow as SaveUserGroupConnectionsAsync, applied to shared variable lists.
        /// </summary>
        public async Task<ResponseResult> SaveUserGroupVariableListsAsync(UserGroupVariableListsSaveRequest param)
        {
            try
            {
                if (!await _obdenixDatabase.Users.IsAdmin(_authSessionService.UserID))
                {
                    var adminUserGroup = await _obdenixDatabase.UserGroupAccessRightRepository.GetAdminUserGroup();
                    var currentUserGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(param.UserGroupID.Value);

                    if (currentUserGroup.UserGroupId == adminUserGroup.UserGroupId)
                    {
                        return new ResponseResult("You can not save the admin user group connections");
                    }
                }

                await _obdenixDatabase.UserGroupRepository.SaveUserGroupVariableListsAsync(param.UserGroupID.Value, param.VariableListIDs);

                return new ResponseResult<bool>(null, null, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);

                return new ResponseResult(ResourcesHelper.GetValue("UserManagementControllerHandler_ThereWasAnErrorOnSavingVariableLists"));
            }
        }

        /// <summary>
        /// Creates a group when UserGroupID is null and updates it otherwise. Missing Key or Name
        /// is raised as a HubException, and the first catch turns that into a response carrying its
        /// message.
        /// </summary>
        public async Task<ResponseResult> SaveUserGroupAsync(UserGroupSaveRequest param)
        {
            try
            {
                // The guard runs only for updates, because a create cannot target the existing
                // admin group.
                if (!await _obdenixDatabase.Users.IsAdmin(_authSessionService.UserID) && param.UserGroupID != null)
                {
                    var adminUserGroup = await _obdenixDatabase.UserGroupAccessRightRepository.GetAdminUserGroup();

                    if (param.UserGroupID == adminUserGroup.UserGroupId)
                    {
                        return new ResponseResult("You can not save the admin user group.");
                    }
                }

                if (string.IsNullOrEmpty(param.Key))
                {
                    throw new HubException(ResourcesHelper.GetValue("UserManagementControllerHandler_TheKeyIsRequired"));
                }

                if (string.IsNullOrEmpty(param.Name))
                {
                    throw new HubException(ResourcesHelper.GetValue("_General_TheNameIsRequired"));
                }

                // Keys must be unique across groups. The match is allowed when it is the group
                // being saved, so an update that keeps its own key passes, while a create whose
                // key is already used by group "A" is refused.
                var userGroupWithSameKey = await FindUserGroupWithKeyAsync(param.Key);
                if (userGroupWithSameKey != null && userGroupWithSameKey.UserGroupId != param.UserGroupID)
                {
                    return new ResponseResult("The key is already used by the user group: " + userGroupWithSameKey.Name);
                }

                // Names are checked only on create, case-insensitively through ToLower: creating
                // "ops" while "Ops" exists is refused. An update that renames is not checked here.
                if (param.UserGroupID == null)
                {
                    var userGroupWithSameName = await _obdenixDatabase.UserGroupRepository.FirstOrDefaultAsync(g => g.Name.ToLower() == param.Name.ToLower());
                    if (userGroupWithSameName != null)
                    {
                        return new ResponseResult("There is already a user group with name: " + userGroupWithSameName.Name);
                    }
                }

                // Named arguments map the request onto the repository call, and the session user
                // is passed as userId.
                await _obdenixDatabase.UserGroupRepository.SaveUserGroupAsync(
                    userGroupID: param.UserGroupID,
                    name: param.Name,
                    key: param.Key,
                    userId: _authSessionService.UserID);

                return new ResponseResult<bool>(null, null, true);
            }
            catch (HubException hubException)
            {
                Log.Error(hubException, hubException.Message);
                return new ResponseResult(hubException.Message);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);

                return new ResponseResult(ResourcesHelper.GetValue("_General_ThereWasAnErrorOnSavingUserGroup"));
            }
        }

        /// <summary>
        /// Puts each listed user into the group given on its entry; entries may target different
        /// groups.
        /// </summary>
        public async Task<ResponseResult> SaveUngroupedUsersAsync(SaveUngroupedUsersRequest param)
        {
            try
            {
                // The guard refuses the whole batch if any single entry targets the admin group,
                // before anything is saved.
                if (!await _obdenixDatabase.Users.IsAdmin(_authSessionService.UserID))
                {
                    var adminUserGroup = await _obdenixDatabase.UserGroupAccessRightRepository.GetAdminUserGroup();

                    if (param.UngroupedUsers.Any(u => u.UserGroupID == adminUserGroup.UserGroupId))
                    {
                        return new ResponseResult("You can not save the admin user group.");
                    }
                }

                // Each assignment is a separate repository call, so an exception partway through
                // returns the error message after earlier entries have already been saved.
                foreach (var user in param.UngroupedUsers)
                {
                    await _obdenixDatabase.UserGroupRepository.SaveUserGroupUserAsync(user.UserGroupID.Value, user.UserID);
                }

                // One refresh after the whole batch rather than one per user.
                await _webRuntimeService.RefreshUserEntitlementsAsync();

                return new ResponseResult<bool>(null, null, true);
            }
            catch (HubException hubException)
            {
                Log.Error(hubException, hubException.Message);
                return new ResponseResult(hubException.Message);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);

                return new ResponseResult(ResourcesHelper.GetValue("_General_ThereWasAnErrorOnSavingUserGroup"));
            }
        }

        /// <summary>
        /// Moves one user into another group. It blocks non-admins from moving anyone into the
        /// admin group and blocks moving the last admin-group member out.
        /// </summary>
        public async Task<ResponseResult> ChangeUserGroupAsync(UserSaveRequest param)
        {
            try
            {
                // Loaded for everyone, not only for non-admins, because the last-member check
                // below also needs it.
                var adminUserGroup = await _obdenixDatabase.UserGroupAccessRightRepository.GetAdminUserGroup();

                if (!await _obdenixDatabase.Users.IsAdmin(_authSessionService.UserID))
                {
                    if (param.UserGroupID != null && param.UserGroupID.Value == adminUserGroup.UserGroupId)
                    {
                        return new ResponseResult("You can not change the user group to the admin user group");
                    }
                }

                // True when the target user is in the admin group and is being moved to a
                // different group; moving within the admin group gives false.
                var isCurrentUserAdmin = await _obdenixDatabase.UserGroupUserRepository.IsUserInGroup(adminUserGroup.UserGroupId, param.UserID)
                    && adminUserGroup.UserGroupId != param.UserGroupID;

                // Example: the admin group has exactly one member and that member is being moved
                // to group 7, so the count is 1 and the move is refused. With two members the move
                // goes ahead.
                if (isCurrentUserAdmin && await _obdenixDatabase.UserGroupUserRepository.CountAsync(a => a.UserGroupId == adminUserGroup.UserGroupId) == 1)
                {
                    return new ResponseResult("The admin user group must have at least one admin user");
                }

                // A null UserGroupID makes .Value throw here, which ends in the generic saving
                // error.
                await _obdenixDatabase.UserGroupRepository.SaveUserGroupUserAsync(param.UserGroupID.Value, param.UserID);
                await _webRuntimeService.RefreshUserEntitlementsAsync();

                return new ResponseResult<bool>(null, null, true);
            }
            catch (HubException hubException)
            {
                Log.Error(hubException, hubException.Message);
                return new ResponseResult(hubException.Message);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);

                return new ResponseResult(ResourcesHelper.GetValue("UserManagementControllerHandler_ThereWasAnErrorOnSavingUser"));
            }
        }

        /// <summary>
        /// Deletes a group only when it exists and has no members; the caller must move or remove
        /// all users first.
        /// </summary>
        public async Task<ResponseResult> DeleteUserGroupAsync(UserGroupBaseRequest getParam)
        {
            try
            {
                if (!await _obdenixDatabase.Users.IsAdmin(_authSessionService.UserID))
                {
                    var adminUserGroup = await _obdenixDatabase.UserGroupAccessRightRepository.GetAdminUserGroup();
                    var userGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(getParam.UserGroupID.Value);

                    if (userGroup.UserGroupId == adminUserGroup.UserGroupId)
                    {
                        return new ResponseResult("You can not delete the admin user group");
                    }
                }

                // Loads the group again for all callers, including admins, who skipped the guard's
                // lookup.
                var userGroupResult = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(getParam.UserGroupID.Value);

                var result = false;

                if (userGroupResult != null)
                {
                    // Any remaining membership blocks the delete, and nothing is removed.
                    if (userGroupResult.UserGroupUsers.Count() > 0)
                    {
                        return new ResponseResult(ResourcesHelper.GetValue("UserManagementControllerHandler_ThereAreUsersInThisUserGroupPleaseRemoveAllUsersBeforeDeletingTheGroup"));
                    }

                    await _obdenixDatabase.UserGroupRepository.DeleteUserGroup(getParam.UserGroupID.Value);
                    // Runs after the delete so that entitlements tied to the group's links are
                    // recalculated.
                    await _webRuntimeService.RefreshUserEntitlementsAsync();
                }
                else
                {
                    return new ResponseResult(ResourcesHelper.GetValue("UserManagementControllerHandler_TheUserGroupCouldNotBeFound"));
                }

                return new ResponseResult<bool>(null, null, result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);

                return new ResponseResult(ResourcesHelper.GetValue("UserManagementControllerHandler_AnErrorOccurredWhileTryingToDeleteTheUserGroup"));
            }
        }

        /// <summary>
        /// The checks run in a fixed order: non-admins cannot delete admin-group members, the last
        /// admin-group member cannot be deleted unless ignoreAdminUserGroupValidation is set, and
        /// nobody can delete themselves. Only then are tokens revoked and the user deleted.
        /// </summary>
        public async Task<ResponseResult> DeleteUserAsync(UserDeleteRequest param, bool ignoreAdminUserGroupValidation = false)
        {
            try
            {
                var isCurrentUserAdmin = await _obdenixDatabase.Users.IsAdmin(_authSessionService.UserID);
                var adminUserGroup = await _obdenixDatabase.UserGroupAccessRightRepository.GetAdminUserGroup();

                // Returns one group for the user, or null when the user belongs to none; a user
                // with no group passes this check.
                var currentUserGroup = await _obdenixDatabase.UserGroupUserRepository.GetUserGroupByUserId(param.UserID);
                if(currentUserGroup != null && currentUserGroup.UserGroupId == adminUserGroup.UserGroupId && !isCurrentUserAdmin)
                {
                    return new ResponseResult("You can not delete the user from the admin user group");
                }

                var isUserAdmin = await _obdenixDatabase.UserGroupUserRepository.IsUserInGroup(adminUserGroup.UserGroupId, param.UserID);
                // The flag skips only the last-admin check; the non-admin check above and the
                // self-delete check below still apply.
                if (!ignoreAdminUserGroupValidation && isUserAdmin && await _obdenixDatabase.UserGroupUserRepository.CountAsync(a => a.UserGroupId == adminUserGroup.UserGroupId) == 1)
                {
                    return new ResponseResult("The admin user group must have at least one admin user");
                }

                // Compared with the session user, so even an admin cannot remove their own account
                // here.
                if (param.UserID == _authSessionService.UserID)
                {
                    return new ResponseResult(ResourcesHelper.GetValue("UserManagementControllerHandler_YouCanNotDeleteCurrentLoggedInUser"));
                }

                // Tokens are revoked first; if revoking throws, the user row is not deleted.
                await _webRuntimeService.RevokeUserTokensAsync(param.UserID);
                await _obdenixDatabase.UserGroupRepository.DeleteUser(param.UserID);

                return new ResponseResult<bool>(null, null, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);

                return new ResponseResult(ResourcesHelper.GetValue("UserManagementControllerHandler_AnErrorOccurredWhileTryingToDeleteTheUser"));
            }
        }

        /// <summary>
        /// Adds the session user to an existing group, or creates a new group named
        /// NewUserGroupName and joins it when no UserGroupID is given.
        /// </summary>
        public async Task<ResponseResult> AssignCurrentUserToGroupAsync(AssignCurrentUserToGroupRequest param)
        {
            try
            {
                // Guarded only when an existing group is chosen; a newly created group cannot be
                // the admin group.
                if (!await _obdenixDatabase.Users.IsAdmin(_authSessionService.UserID) && param.UserGroupID != null)
                {
                    var adminUserGroup = await _obdenixDatabase.UserGroupAccessRightRepository.GetAdminUserGroup();
                    var currentGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(param.UserGroupID.Value);

                    if (currentGroup.UserGroupId == adminUserGroup.UserGroupId)
                    {
                        return new ResponseResult("You can not assign the current user to the admin user group");
                    }
                }

                if (param.UserGroupID != null)
                {
                    await _obdenixDatabase.UserGroupRepository.SaveUserGroupUserAsync(param.UserGroupID.Value, _authSessionService.UserID);
                }
                else
                {
                    // The new group gets a fresh GUID string as its key, and the ID returned by
                    // SaveUserGroupAsync is used for the membership.
                    var userGroupId = await _obdenixDatabase.UserGroupRepository.SaveUserGroupAsync(null, param.NewUserGroupName, Guid.NewGuid().ToString(), _authSessionService.UserID);

                    await _obdenixDatabase.UserGroupRepository.SaveUserGroupUserAsync(userGroupId, _authSessionService.UserID);
                }

                await _webRuntimeService.RefreshUserEntitlementsAsync();

                return new ResponseResult<bool>(null, null, true);
            }
            catch (HubException hubException)
            {
                Log.Error(hubException, hubException.Message);
                return new ResponseResult(hubException.Message);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);

                return new ResponseResult(ResourcesHelper.GetValue("UserManagementControllerHandler_AnErrorOccurredWhileAttemptingToAssignTheCurrentUserToTheGroup"));
            }
        }

        /// <summary>
        /// Removes one box link from a group. When no group links to the box any more it is purged;
        /// otherwise its org cloud IDs are reconciled. The database steps share one transaction.
        /// </summary>
        public async Task<ResponseResult> DeleteUserGroupBoxAsync(int userGroupBoxId)
        {
            // The transaction is opened inside the execution strategy's delegate because EF Core
            // requires user-started transactions to run that way when a retrying strategy is set
            // up; on a retry the whole delegate, including BeginTransactionAsync, runs again.
            var executionStrategy = _obdenixDatabase.Context.Database.CreateExecutionStrategy();

            try
            {
                var response = await executionStrategy.ExecuteAsync(async () =>
                {
                    var transaction = await _obdenixDatabase.Context.Database.BeginTransactionAsync();

                    try
                    {
                        var userGroupBox = await _obdenixDatabase.UserGroupBoxRepository.GetUserGroupBoxAsync(userGroupBoxId);
                        // Returns the "not found" text in the errors list; nothing is changed and
                        // disposing the transaction in finally ends it.
                        if (userGroupBox == null)
                        {
                            return new ResponseResult(null, new List<string>(1) { "User group box was not found!" });
                        }

                        var isCurrentUserAdmin = await _obdenixDatabase.Users.IsAdmin(_authSessionService.UserID);

                        var currentUserGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupBox.UserGroupId);

                        if (!isCurrentUserAdmin)
                        {
                            var adminUserGroup = await _obdenixDatabase.UserGroupAccessRightRepository.GetAdminUserGroup();

                            if (currentUserGroup.UserGroupId == adminUserGroup.UserGroupId)
                            {
                                return new ResponseResult("You can not save the admin user group");
                            }
                        }

                        // Reached by admins, or by non-admins once the guard has passed.
                        if (currentUserGroup != null)
                        {
                            var boxId = userGroupBox.BoxId;
                            _obdenixDatabase.UserGroupBoxRepository.Remove(userGroupBox);
                            // The link removal is saved inside the open transaction so that the
                            // orphan check below no longer counts this link.
                            await _obdenixDatabase.SaveChangesAsync();

                            // Returns true when the box was removed; only then is the box dropped
                            // from the in-memory pool after the commit.
                            var boxWasPurged = await _obdenixDatabase.Boxes.PurgeBoxIfOrphanedAsync(boxId);

                            if (!boxWasPurged)
                            {
                                // A box that is still linked elsewhere keeps its row, and its org
                                // cloud IDs are brought in line with the remaining links.
                                await _obdenixDatabase.Boxes.ReconcileOrgCloudIdsAsync(boxId);
                            }

                            // Commit comes before the pool update and the notification, so neither
                            // in-memory state nor clients change unless the database change has
                            // been committed.
                            await transaction.CommitAsync();

                            if (boxWasPurged)
                            {
                                ObdenixBoxesPool.RemoveBox(boxId);
                            }

                            // Uses the group and box IDs taken from the link before it was
                            // removed.
                            await _signalrBoxOverviewNotificationService.SendBoxDeleteNotificationAsync(userGroupBox.UserGroupId, boxId);

                            return new ResponseResult<bool>(data: true);
                        }
                        else
                        {
                            return new ResponseResult(null, new List<string>(1) { ResourcesHelper.GetValue("UserManagementControllerHandler_UserGroupWasNotFound") });
                        }
                    }
                    finally
                    {
                        // Disposing a transaction that was never committed, after an early return
                        // or an exception, rolls it back in EF Core.
                        if (transaction != null)
                        {
                            await transaction.DisposeAsync();
                        }
                    }
                });
                return response;
            }
            catch (Exception ex)
            {
                // Logs both the exception and inner messages; the caller receives only the outer
                // message in the errors list.
                Log.Error(ex, ex.Message + ", " + ex.InnerException?.Message);

                return new ResponseResult(null, new List<string>(1) { ex.Message });
            }
        }

        /// <summary>
        /// Updates the permission flags of several box links in one save; either all requested
        /// entries are found and updated, or none are.
        /// </summary>
        public async Task<ResponseResult> SaveBoxPermissionsAsync(List<BoxPermissionRequest> permissions)
        {
            try
            {
                var isCurrentUserAdmin = await _obdenixDatabase.Users.IsAdmin(_authSessionService.UserID);

                // The request's BoxPermissionId values select which links are loaded; each loaded
                // link is matched back to its request entry by its BoxPermission's ID.
                var userGroupBoxes = await _obdenixDatabase.UserGroupBoxRepository.GetUserGroupBoxesAsync(permissions.Select(r => r.BoxPermissionId).ToList());

                if (!isCurrentUserAdmin)
                {
                    var adminUserGroup = await _obdenixDatabase.UserGroupAccessRightRepository.GetAdminUserGroup();

                    if (userGroupBoxes.Any(b => b.UserGroupId == adminUserGroup.UserGroupId))
                    {
                        return new ResponseResult("You're not allowed to change box permissions for the admin user group.");
                    }
                }

                // Example: a request with three IDs where only two links are found is refused
                // whole, and nothing is saved.
                if (userGroupBoxes == null || !userGroupBoxes.Any() || userGroupBoxes.Count != permissions.Count)
                {
                    return new ResponseResult(null, new List<string>(1) { "User group box was not found!" });
                }

                userGroupBoxes.ForEach(userGroupBox =>
                {
                    var permission = permissions.First(p => p.BoxPermissionId == userGroupBox.BoxPermission.BoxPermissionId);
                    // Changes only the tracked entity; nothing is written until the single
                    // SaveChangesAsync below.
                    ApplyPermissions(userGroupBox.BoxPermission, permission.Permissions);
                });

                // Persists every tracked flag change from the loop in one call.
                await _obdenixDatabase.SaveChangesAsync();
                return new ResponseResult<bool>(data: true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message + ", " + ex.InnerException?.Message);
                return new ResponseResult(null, new List<string>(1) { ex.Message });
            }
        }

        /// <summary>
        /// Exact match on Key; null is returned when no group uses it.
        /// </summary>
        private async Task<UserGroup> FindUserGroupWithKeyAsync(string key)
        {
            return await _obdenixDatabase.UserGroupRepository.FirstOrDefaultAsync(g => g.Key == key);
        }

        /// <summary>
        /// Gives the session user's group a new GUID key and returns it, so lookups with the old
        /// key no longer find the group.
        /// </summary>
        public async Task<ResponseResult<string>> RegenerateUserGroupKey()
        {
            try
            {
                // The session user's group is loaded and changed in place; SaveChangesAsync writes
                // the new key.
                var userGroup = await _obdenixDatabase.UserGroupUserRepository.GetUserGroupByUserId(_authSessionService.UserID);
                userGroup.Key = Guid.NewGuid().ToString();

                await _obdenixDatabase.SaveChangesAsync();
                return new ResponseResult<string>(data: userGroup.Key);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{Message} {InnerMessage}", ex.Message, ex.InnerException?.Message);
                return new ResponseResult<string>(null, new List<string>(1) { ex.Message });
            }
        }

        /// <summary>
        /// Sets flags by reflection: each permission's Name is looked up as a public property of
        /// BoxPermission. A name with no matching property, or a property that is not bool, is
        /// skipped without error; a bool? property is also skipped because its type is
        /// Nullable&lt;bool&gt;. The name match is case-sensitive.
        /// </summary>
        private void ApplyPermissions(BoxPermission boxPermission, List<PermissionModel> permissions)
        {
            var type = typeof(BoxPermission);
            foreach (var permission in permissions)
            {
                PropertyInfo property = type.GetProperty(permission.Name);

                if (property != null && property.PropertyType == typeof(bool))
                {
                    property.SetValue(boxPermission, permission.IsSelected);
                }
            }
        }

        /// <summary>
        /// Replaces a group's set of box links with the submitted one in stages: removes links
        /// missing from the request, tests login credentials for new or changed links, then adds
        /// and updates links and notifies clients.
        /// </summary>
        public async Task<ResponseResult> SaveUserGroupObdenixBoxesAsync(UserGroupObdenixBoxesSaveRequest param)
        {
            try
            {
                var isCurrentUserAdmin = await _obdenixDatabase.Users.IsAdmin(_authSessionService.UserID);

                // Loaded before the guard; the same entity supplies the current links used below.
                var userGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(param.UserGroupID.Value);

                if (!isCurrentUserAdmin)
                {
                    var adminUserGroup = await _obdenixDatabase.UserGroupAccessRightRepository.GetAdminUserGroup();

                    if (userGroup.UserGroupId == adminUserGroup.UserGroupId)
                    {
                        return new ResponseResult("You can not save the admin user group.");
                    }
                }

                if (userGroup != null)
                {
                    var userGroupBoxesRealtedData = userGroup.UserGroupBoxes.ToList();

                    // Submitted items with a positive UserGroupBoxID are kept. Example: existing
                    // links 10, 11 and 12 with a request holding 10, 12 and one new item mean link
                    // 11 is removed.
                    var updateUserGroupBoxIds = param.Boxes.Where(p => p.UserGroupBoxID.HasValue && p.UserGroupBoxID.Value > 0).Select(p => p.UserGroupBoxID);
                    var removeUserGroupBoxes = userGroupBoxesRealtedData.Where(p => !updateUserGroupBoxIds.Contains(p.UserGroupBoxId)).ToList();
                    if (removeUserGroupBoxes.Any())
                    {
                        // Capture box ids before deletion.
                        var affectedBoxIds = removeUserGroupBoxes.Select(p => p.BoxId).Distinct().ToList();

                        // Distinct ensures a box that had two links from this group is purged or
                        // reconciled only once.
                        _obdenixDatabase.UserGroupBoxRepository.RemoveRange(removeUserGroupBoxes);
                        // Removals are saved here, before any credential test, so they remain even
                        // if the tests below fail and the method returns early.
                        await _obdenixDatabase.SaveChangesAsync();

                        foreach (var affectedBoxId in affectedBoxIds)
                        {
                            // Each affected box is purged when no link to it is left, and it is
                            // then also removed from the in-memory pool; otherwise its org cloud
                            // IDs are reconciled.
                            var wasPurged = await _obdenixDatabase.Boxes.PurgeBoxIfOrphanedAsync(affectedBoxId);

                            if (wasPurged)
                            {
                                ObdenixBoxesPool.RemoveBox(affectedBoxId);
                            }
                            else
                            {
                                await _obdenixDatabase.Boxes.ReconcileOrgCloudIdsAsync(affectedBoxId);
                            }
                        }
                    }

                    var invalidUserNamePasswords = new List<UserGroupBoxResponse>();
                    var userGroupBoxesToCheck = new List<UserGroupObdenixBoxItemRequest>();
                    // Always tested: every new item (no ID) and every item that carries a
                    // password.
                    userGroupBoxesToCheck.AddRange(param.Boxes.Where(p => p.UserGroupBoxID == null || !string.IsNullOrEmpty(p.Password)));

                    var existingUserGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(param.UserGroupID.Value);

                    foreach (var userBox in existingUserGroup.UserGroupBoxes.ToList())
                    {
                        var changedUserBox = param.Boxes.FirstOrDefault(p => p.UserGroupBoxID == userBox.UserGroupBoxId);
                        if (changedUserBox != null)
                        {
                            // An existing link whose box or user name changed is also tested.
                            // Items that carry a password are already in the list from the filter
                            // above, so only the no-password case is added here, which avoids
                            // duplicates.
                            if (changedUserBox.BoxID != userBox.BoxId || changedUserBox.UserName != userBox.Username)
                            {
                                if (string.IsNullOrEmpty(changedUserBox.Password))
                                {
                                    userGroupBoxesToCheck.Add(changedUserBox);
                                }
                            }
                        }
                    }

                    foreach (var userBox in userGroupBoxesToCheck)
                    {
                        try
                        {
                            // A missing box leaves box null, and the resulting exception is
                            // recorded in the catch like a failed login.
                            var box = await _obdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == userBox.BoxID);

                            // Skip login test for trusted boxes
                            if (box.IsHubAuthTrusted)
                            {
                                continue;
                            }

                            // Connects with the box's stored connection settings and the submitted
                            // user name and password, and reads that user's role on the box.
                            var boxUserRoleStatus = await _obdenixBoxConnection.GetBoxUserRoleAsync(new BoxConnectionInfo(box.Name, box.IPAddress, userBox.UserName, userBox.Password, connectionEncrypted: box.ConnectionEncrypted, jwtPrivateKey: box.JwtPrivateKey, isHubAuthTrusted: box.IsHubAuthTrusted, boxId: box.BoxId, isWindowsAdminUser: box.IsWindowsAdminUser == true));
                            // A login that works is still rejected when the role lacks
                            // CanTakeScreenshot; the throw sends the item into the catch so it is
                            // reported.
                            if (!boxUserRoleStatus.Data.CanTakeScreenshot)
                            {
                                throw new InvalidOperationException(ResourcesHelper.GetValue("_General_UserMustAtLeastHaveCantakescreenshotPermission"));
                            }
                        }
                        catch (Exception ex)
                        {
                            // Each failure is recorded with its box, user name and message, and
                            // the loop continues so that every failing item is reported in one
                            // response.
                            Log.Error(ex, ex.Message);
                            invalidUserNamePasswords.Add(new UserGroupBoxResponse() { BoxID = userBox.BoxID, UserName = userBox.UserName, ErrorMessage = ex.Message });
                        }
                    }

                    // Any failure stops before any add or update and returns the failures as data
                    // rather than as errors; the earlier removals stay saved.
                    if (invalidUserNamePasswords.Any())
                    {
                        return new ResponseResult<List<UserGroupBoxResponse>>(data: invalidUserNamePasswords);
                    }

                    // UPDATE OR ADD NEW USER GROUP BOXES
                    foreach (var userBoxToAdd in param.Boxes.Where(p => p.UserGroupBoxID == null))
                    {
                        // A null ID tells the repository to create a new link.
                        await _obdenixDatabase.UserGroupRepository.SaveUserGroupBoxAsync(param.UserGroupID.Value, null, userBoxToAdd.Password, userBoxToAdd.UserName, userBoxToAdd.BoxID);
                    }

                    // Only checked items with an ID are re-saved, meaning changed or re-passworded
                    // links; unchanged links without a password are left as they are.
                    foreach (var userBoxToUpdate in userGroupBoxesToCheck.Where(p => p.UserGroupBoxID != null))
                    {
                        await _obdenixDatabase.UserGroupRepository.SaveUserGroupBoxAsync(param.UserGroupID.Value, userBoxToUpdate.UserGroupBoxID, userBoxToUpdate.Password, userBoxToUpdate.UserName, userBoxToUpdate.BoxID);
                    }

                    // Sent once after all adds and updates so clients of the group reload their
                    // box list.
                    await _signalrBoxOverviewNotificationService.SendPullBoxesNotificationAsync(userGroup.UserGroupId);

                    return new ResponseResult<bool>(null, null, true);
                }
                else
                {
                    return new ResponseResult(null, new List<string>() { ResourcesHelper.GetValue("UserManagementControllerHandler_UserGroupWasNotFound") });
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);

                return new ResponseResult(null, new List<string>() { ex.Message + ", " + ex.InnerException?.Message });
            }
        }

        /// <summary>
        /// Marks one group-change message as viewed. An unknown ID is not an error and still
        /// returns an empty success.
        /// </summary>
        public async Task<ResponseResult> SetViewedUserGroupChangeMessage(int userGroupChangeId)
        {
            try
            {
                var userGroupChange = await _obdenixDatabase.UserGroupChangeRepository.FirstOrDefaultAsync(_ => _.Id == userGroupChangeId);

                if (userGroupChange != null)
                {
                    userGroupChange.Viewed = true;
                    _obdenixDatabase.UserGroupChangeRepository.Update(userGroupChange);
                    await _obdenixDatabase.SaveChangesAsync();
                }
                return new ResponseResult();
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);

                return new ResponseResult(ex.Message);
            }
        }

        /// <summary>
        /// Records the global message as seen by adding an AdminUserLogin row for the session user;
        /// each call adds another row.
        /// </summary>
        public async Task<ResponseResult> SetViewedUserGroupChangeGlobalMessage()
        {
            try
            {
                await _obdenixDatabase.AdminUserLoginRepository.AddAsync(new AdminUserLogin() { UserID = _authSessionService.UserID });
                await _obdenixDatabase.SaveChangesAsync();

                return new ResponseResult();
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);

                return new ResponseResult(ex.Message);
            }
        }

        /// <summary>
        /// Stores the test-sync tag as at most one row per group: the group's rows are removed, one
        /// is added back when selected, and both changes go out in one SaveChangesAsync.
        /// </summary>
        public async Task<ResponseResult> SaveUserGroupTestTag(int? userGroupId, bool selected)
        {
            try
            {
                await _obdenixDatabase.TestSyncUserGroupRepository.RemoveRangeAsync(g => g.UserGroupId == userGroupId);

                if (selected)
                {
                    // When selected is true and userGroupId is null, .Value throws, and the catch
                    // returns the exception message.
                    await _obdenixDatabase.TestSyncUserGroupRepository.AddAsync(new TestSyncUserGroup() { UserGroupId = userGroupId.Value });
                }
                await _obdenixDatabase.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                // This catch returns the message without logging, as do the other test-sync and
                // access-right methods below.
                return new ResponseResult(ex.Message ?? "");
            }

            return new ResponseResult();
        }

        /// <summary>
        /// Changes TestSwitch only when the IsTestHub setting is exactly "Yes"; a missing setting
        /// gives null and is refused with code 400.
        /// </summary>
        public async Task<ResponseResult> SaveTestSwitch(bool enabled)
        {
            try
            {
                var isTestHub = (await _obdenixDatabase.Settings.FirstOrDefaultAsync(s => s.SettingName == "IsTestHub"))?.SettingValue;
                if (isTestHub != "Yes")
                {
                    return new ResponseResult("The test switch can only be changed on a test system.", null, 400);
                }

                var setting = await _obdenixDatabase.Settings.FirstOrDefaultAsync(s => s.SettingName == "TestSwitch");
                var value = enabled ? "Yes" : "No";
                // Upsert: an existing row is changed in place, and otherwise a new YesNo setting
                // is added; either way the value is "Yes" or "No".
                if (setting != null)
                {
                    setting.SettingValue = value;
                }
                else
                {
                    await _obdenixDatabase.Settings.AddAsync(new Setting()
                    {
                        SettingName = "TestSwitch",
                        SettingValue = value,
                        SettingType = "YesNo"
                    });
                }

                await _obdenixDatabase.SaveChangesAsync();

                return new ResponseResult();
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult(ex.Message);
            }
        }

        /// <summary>
        /// Adds one schedule entry. The time must parse as a TimeSpan ("14:30" becomes 14 hours 30
        /// minutes), while dayOfWeek is stored as given without any check.
        /// </summary>
        public async Task<ResponseResult<TestSyncScheduleResponse>> SaveTestSyncSchedule(string dayOfWeek, string timeOfDay)
        {
            try
            {
                if (!TimeSpan.TryParse(timeOfDay, out var time))
                {
                    return new ResponseResult<TestSyncScheduleResponse>("Invalid time format.");
                }

                var newSchedule = new TestSyncSchedule()
                {
                    DayOfWeek = dayOfWeek,
                    TimeOfDay = time
                };
                await _obdenixDatabase.TestSyncScheduleRepository.AddAsync(newSchedule);

                await _obdenixDatabase.SaveChangesAsync();
                // The response is built from the entity after the save, so it carries the key set
                // on insert.
                return new ResponseResult<TestSyncScheduleResponse>(data: new TestSyncScheduleResponse(newSchedule));
            }
            catch (Exception ex)
            {
                return new ResponseResult<TestSyncScheduleResponse>(ex.Message ?? "");
            }
        }

        /// <summary>
        /// Adds or removes one group–right link. Asking for the state that already exists (adding
        /// an existing link or removing a missing one) returns a 400 message instead of succeeding.
        /// </summary>
        public async Task<ResponseResult> SaveUserGroupAccessRight(int userGroupId, int accessRightId, bool selected)
        {
            try
            {
                if (!await _obdenixDatabase.Users.IsAdmin(_authSessionService.UserID))
                {
                    var adminUserGroup = await _obdenixDatabase.UserGroupAccessRightRepository.GetAdminUserGroup();
                    var currentUserGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupId);

                    if (currentUserGroup.UserGroupId == adminUserGroup.UserGroupId)
                    {
                        return new ResponseResult("You can not save the admin user group access right.");
                    }
                }

                // Looks up the single link for this group and right, which decides both branches
                // below.
                var userGroupAccessRight = await _obdenixDatabase.UserGroupAccessRightRepository.FirstOrDefaultAsync(ugr =>
                ugr.UserGroupId == userGroupId && ugr.AccessRightId == accessRightId);

                if (selected)
                {
                    if (userGroupAccessRight == null)
                    {
                        var newUserGroupAccessRight = new UserGroupAccessRight()
                        {
                            UserGroupId = userGroupId,
                            AccessRightId = accessRightId
                        };
                        await _obdenixDatabase.UserGroupAccessRightRepository.AddAsync(newUserGroupAccessRight);
                        await _obdenixDatabase.SaveChangesAsync();
                        return new ResponseResult();
                    }
                    return new ResponseResult("Access right already exists for this user group.", null, 400);

                }

                if (userGroupAccessRight != null)
                {
                    _obdenixDatabase.UserGroupAccessRightRepository.Remove(userGroupAccessRight);
                    await _obdenixDatabase.SaveChangesAsync();
                    return new ResponseResult();
                }
                return new ResponseResult("Access right does not exist for this user group.", null, 400);
            }
            catch (Exception ex)
            {
                return new ResponseResult(ex.Message ?? "");
            }
        }

        /// <summary>
        /// Removes every schedule with the given ID; when none match it still returns success.
        /// </summary>
        public async Task<ResponseResult> DeleteTestSyncSchedule(int testSyncScheduleId)
        {
            try
            {
                await _obdenixDatabase.TestSyncScheduleRepository.RemoveRangeAsync(g => g.TestSyncScheduleID == testSyncScheduleId);
                await _obdenixDatabase.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                return new ResponseResult(ex.Message ?? "");
            }

            return new ResponseResult();
        }

        /// <summary>
        /// Hands the whole sync to ISyncTestDataService and returns its result as is; only an
        /// exception is turned into a message here.
        /// </summary>
        public async Task<ResponseResult> SyncTestData()
        {
            try
            {
                return await _syncTestDataService.SyncTestDataServiceAsync();
            }
            catch (Exception ex)
            {
                return new ResponseResult(ex.Message ?? "");
            }
        }
    }
}
