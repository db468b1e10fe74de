/*
 * Exposes user-group administration as POST actions that forward a request DTO, a bare id or
 * nothing to IUserManagementService and return its ResponseResult. The controller keeps no state
 * beyond the injected service, and the session and security services go straight to
 * BaseApiAuthController. HUBAuthorize on the class names Admin and BoxesManage, while the
 * delete-force and test-related actions add their own HUBAuthorize with narrower lists. Only
 * SaveUserGroupAccessRight checks its input here; every other action passes its arguments on
 * unchanged.
 */
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.AccessRight;
using Obdenix.HUB.BLL.DTO.Request.UserManagement;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common.Attributes;
using Obdenix.HUB.Web.Common.DTO;
using Microsoft.AspNetCore.Mvc;

namespace Obdenix.HUB.Controllers;

/// <summary>
/// Admin and BoxesManage are the rights named for the whole controller; the actions further down
/// that add their own HUBAuthorize pass true as a second argument alongside a shorter list.
/// </summary>
[HUBAuthorize(accessRights: new[] { AccessRightEnum.Admin, AccessRightEnum.BoxesManage })]
public class UserManagementController : BaseApiAuthController
{
    // Only collaborator of the actions; assigned once in the constructor and read-only afterwards.
    private readonly IUserManagementService _userManagementService;

    public UserManagementController(
        IUserManagementService userManagementService,
        IAuthSessionService session,
        ISecurityService security          
    ) : base(session, security) 
    {
        _userManagementService = userManagementService;
    }

    // Takes no body, yet like GetUngroupedUsers this read is exposed as POST rather than GET.
    [HttpPost]
    public async Task<ActionResult<ResponseResult>> GetUserManagementData()
    {
        ResponseResult response = await _userManagementService.GetUserManagementDataAsync();
        return response;
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> SetViewedUserGroupChangeMessage([FromBody] UserGroupChangeRequest userGroupChangeRequest)
    {
        // Only UserGroupChangeId is taken from the request; any other fields of the DTO are
        // ignored here.
        ResponseResult response = await _userManagementService.SetViewedUserGroupChangeMessage(userGroupChangeRequest.UserGroupChangeId);
        return response;
    }
    [HttpPost]
    public async Task<ActionResult<ResponseResult>> SetViewedUserGroupChangeGlobalMessage()
    {
        // No id is sent with this request, so the service receives no argument taken from it.
        ResponseResult response = await _userManagementService.SetViewedUserGroupChangeGlobalMessage();
        return response;
    }
    [HttpPost]
    public async Task<ActionResult<ResponseResult>> SaveUserGroupAccessRight([FromBody] SaveUserGroupAccessRightRequest request)
    {
        // Access right id 1, which the message names as Admin, is refused with a 400 before the
        // service runs: {AccessRightId: 1} gets the error, {AccessRightId: 2} is passed on.
        if (request.AccessRightId == 1)
        {
            return new ResponseResult("Admin access right cannot be changed.", null, StatusCodes.Status400BadRequest);
        }

        // The three request fields go to the service positionally, in group, right, flag order.
        ResponseResult response = await _userManagementService.SaveUserGroupAccessRight(request.UserGroupId, request.AccessRightId, request.Selected);
        return response;
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> GetUngroupedUsers()
    {
        ResponseResult response = await _userManagementService.GetUngroupedUsersAsync();
        return response;
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> SaveUserGroupConnections([FromBody] UserGroupConnectionsSaveRequest userGroupConnectionsSaveParams)
    {
        // This and the following Save actions hand the whole request object to the service without
        // looking at it.
        ResponseResult response = await _userManagementService.SaveUserGroupConnectionsAsync(userGroupConnectionsSaveParams);
        return response;
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> SaveUserGroupHubFlowProjects([FromBody] UserGroupHubFlowProjectsSaveRequest userGroupHubFlowProjectsSaveParams)
    {
        ResponseResult response = await _userManagementService.SaveUserGroupHubFlowProjectsAsync(userGroupHubFlowProjectsSaveParams);
        return response;
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> SaveUserGroupWebRuntimeProjects([FromBody] UserGroupWebRuntimeProjectsSaveRequest userGroupWebRuntimeProjectsSaveParams)
    {
        ResponseResult response = await _userManagementService.SaveUserGroupWebRuntimeProjectsAsync(userGroupWebRuntimeProjectsSaveParams);
        return response;
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> SaveUserGroupVariableLists([FromBody] UserGroupVariableListsSaveRequest userGroupVariableListsSaveParams)
    {
        ResponseResult response = await _userManagementService.SaveUserGroupVariableListsAsync(userGroupVariableListsSaveParams);
        return response;
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> SaveUserGroup([FromBody] UserGroupSaveRequest userGroupSaveParams)
    {
        ResponseResult response = await _userManagementService.SaveUserGroupAsync(userGroupSaveParams);
        return response;
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> ChangeUserGroup([FromBody] UserSaveRequest userSaveParams)
    {
        ResponseResult response = await _userManagementService.ChangeUserGroupAsync(userSaveParams);
        return response;
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> SaveUngroupedUsers([FromBody] SaveUngroupedUsersRequest saveUngroupedUsersParams)
    {
        ResponseResult response = await _userManagementService.SaveUngroupedUsersAsync(saveUngroupedUsersParams);
        return response;
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> AssignCurrentUserToGroup([FromBody] AssignCurrentUserToGroupRequest userGroupBaseParams)
    {
        ResponseResult response = await _userManagementService.AssignCurrentUserToGroupAsync(userGroupBaseParams);
        return response;
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> DeleteUserGroup([FromBody] UserGroupBaseRequest getParam)
    {
        ResponseResult response = await _userManagementService.DeleteUserGroupAsync(getParam);
        // Wrapped in Json(...) rather than returned through the ActionResult<ResponseResult>
        // conversion the other actions use, so the result leaves as a JsonResult.
        return Json(response);
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> DeleteUser([FromBody] UserDeleteRequest getParam)
    {
        // The false argument keeps the admin user group validation that deleteUserForce turns off.
        ResponseResult response = await _userManagementService.DeleteUserAsync(getParam, false);
        return Json(response);
    }


    // Same service call as DeleteUser but with ignoreAdminUserGroupValidation set to true; its own
    // HUBAuthorize lists only default(AccessRightEnum) with true as the second argument.
    [HttpPost]
    [HUBAuthorize(new[] { default(AccessRightEnum) }, true)]
    public async Task<ActionResult<ResponseResult>> deleteUserForce([FromBody] UserDeleteRequest getParam)
    {
        ResponseResult response = await _userManagementService.DeleteUserAsync(getParam, ignoreAdminUserGroupValidation: true);
        return Json(response);
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> SaveUserGroupObdenixBoxes([FromBody] UserGroupObdenixBoxesSaveRequest userGroupObdenixBoxesSaveParams)
    {
        ResponseResult response = await _userManagementService.SaveUserGroupObdenixBoxesAsync(userGroupObdenixBoxesSaveParams);
        return response;
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> DeleteUserGroupBox([FromBody] int userGroupBoxId)
    {
        ResponseResult response = await _userManagementService.DeleteUserGroupBoxAsync(userGroupBoxId);
        return response;
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> SaveBoxPermissions([FromBody] List<BoxPermissionRequest> boxPermissions)
    {
        // The list is passed whole; an empty list reaches the service as is.
        ResponseResult response = await _userManagementService.SaveBoxPermissionsAsync(boxPermissions);
        return response;
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> RegenerateUserGroupKey()
    {
        // The service returns ResponseResult<string>, which goes back through the non-generic
        // ActionResult<ResponseResult> signature.
        ResponseResult<string> response = await _userManagementService.RegenerateUserGroupKey();
        return response;
    }

    [HttpPost]
    [HUBAuthorize(new[] { AccessRightEnum.Admin }, true)]
    public async Task<ActionResult<ResponseResult>> SaveUserGroupTestTag([FromBody] SaveUserGroupTestTagRequest request)
    {
        ResponseResult response = await _userManagementService.SaveUserGroupTestTag(request.UserGroupID, request.Selected);
        return response;
    }



    [HttpPost]
    [HUBAuthorize(new[] { AccessRightEnum.Admin }, true)]
    public async Task<ActionResult<ResponseResult>> SaveTestSwitch([FromBody] SaveTestSwitchRequest request)
    {
        ResponseResult response = await _userManagementService.SaveTestSwitch(request.Enabled);
        return response;
    }

    [HttpPost]
    [HUBAuthorize(new[] { AccessRightEnum.Admin }, true)]
    public async Task<ActionResult<ResponseResult>> SaveTestSyncSchedule([FromBody] SaveTestSyncScheduleRequest request)
    {
        // Day and time are passed to the service as two separate values, with no check here.
        ResponseResult response = await _userManagementService.SaveTestSyncSchedule(request.DayOfWeek, request.TimeOfDay);
        return response;
    }

    [HttpPost]
    [HUBAuthorize(new[] { AccessRightEnum.Admin }, true)]
    public async Task<ActionResult<ResponseResult>> DeleteTestSyncSchedule([FromBody] int testSyncScheduleId)
    {
        ResponseResult response = await _userManagementService.DeleteTestSyncSchedule(testSyncScheduleId);
        return response;
    }

    [HttpPost]
    [HUBAuthorize(new[] { AccessRightEnum.Admin }, true)]
    public async Task<ActionResult<ResponseResult>> SyncTestData()
    {
        // No input is read; the whole sync is left to the service call.
        ResponseResult response = await _userManagementService.SyncTestData();
        return response;
    }
}
