/*
 * Declares the business-layer contract for user group administration. It covers reading grouped
 * and ungrouped users, and saving a group's links to connections, flow projects, web runtime
 * projects, variable lists and boxes. It also covers moving and deleting users and groups, and
 * handling group keys, change messages, access rights and test synchronisation. Callers read every
 * outcome from the returned ResponseResult.
 */
using Obdenix.HUB.BLL.DTO.Request.UserManagement;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services
{
    public interface IUserManagementService
    {
        Task<ResponseResult> GetUngroupedUsersAsync();

        Task<ResponseResult> GetUserManagementDataAsync();

        Task<ResponseResult> SaveUserGroupConnectionsAsync(UserGroupConnectionsSaveRequest userGroupConnectionsSaveParams);

        Task<ResponseResult> SaveUserGroupHubFlowProjectsAsync(UserGroupHubFlowProjectsSaveRequest userGroupHubFlowProjectsSaveParams);

        Task<ResponseResult> SaveUserGroupWebRuntimeProjectsAsync(UserGroupWebRuntimeProjectsSaveRequest userGroupWebRuntimeProjectsSaveParams);

        Task<ResponseResult> SaveUserGroupVariableListsAsync(UserGroupVariableListsSaveRequest param);

        Task<ResponseResult> SaveUserGroupAsync(UserGroupSaveRequest param);

        Task<ResponseResult> SaveUngroupedUsersAsync(SaveUngroupedUsersRequest param);

        Task<ResponseResult> ChangeUserGroupAsync(UserSaveRequest param);

        Task<ResponseResult> DeleteUserGroupAsync(UserGroupBaseRequest getParam);

        /// <summary>
        /// ignoreAdminUserGroupValidation defaults to false, so a caller that omits it keeps the
        /// admin user group check.
        /// </summary>
        Task<ResponseResult> DeleteUserAsync(UserDeleteRequest param, bool ignoreAdminUserGroupValidation = false);

        Task<ResponseResult> AssignCurrentUserToGroupAsync(AssignCurrentUserToGroupRequest param);

        Task<ResponseResult> SaveUserGroupObdenixBoxesAsync(UserGroupObdenixBoxesSaveRequest param);

        /// <summary>
        /// Unlike SaveUserGroupObdenixBoxesAsync, which takes a request object, this removes one
        /// group-box link by its own id.
        /// </summary>
        Task<ResponseResult> DeleteUserGroupBoxAsync(int userGroupBoxId);

        Task<ResponseResult> SaveBoxPermissionsAsync(List<BoxPermissionRequest> permissions);

        /// <summary>
        /// One of only two members that return a typed result: the key comes back as a string
        /// inside it.
        /// </summary>
        Task<ResponseResult<string>> RegenerateUserGroupKey();

        Task<ResponseResult> SetViewedUserGroupChangeMessage(int userGroupChangeId);

        Task<ResponseResult> SetViewedUserGroupChangeGlobalMessage();

        Task<ResponseResult> SaveUserGroupAccessRight(int userGroupId, int accessRightId, bool selected);

        /// <summary>
        /// userGroupId is nullable, so the call can be made without naming a group.
        /// </summary>
        Task<ResponseResult> SaveUserGroupTestTag(int? userGroupId, bool selected);

        Task<ResponseResult> SaveTestSwitch(bool enabled);

        /// <summary>
        /// Day and time arrive as plain strings, and the saved schedule is returned as a typed
        /// response.
        /// </summary>
        Task<ResponseResult<BLL.DTO.Response.UserGroups.TestSyncScheduleResponse>> SaveTestSyncSchedule(string dayOfWeek, string timeOfDay);

        Task<ResponseResult> DeleteTestSyncSchedule(int testSyncScheduleId);

        Task<ResponseResult> SyncTestData();
    }
}
