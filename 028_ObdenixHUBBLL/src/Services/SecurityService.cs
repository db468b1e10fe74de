/*
 * Builds the security snapshot for the current session. It holds login state, user ID, access
 * right names, an admin flag, test hub settings, and either the user's group key or, for a user
 * without a group, what is needed to pick or request one. Session identity comes from the auth
 * session service, rights come from the access right service, and settings and user and group data
 * come from the database abstraction. HasUserAccessRight answers single-right checks for the same
 * session user.
 */
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Response.AccessRight;
using Obdenix.HUB.BLL.DTO.Response.Security;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Services;

public class SecurityService : ISecurityService
{
  private readonly IAuthSessionService _session;
  private readonly IObdenixHUBDatabase _obdenixDatabase;
  private readonly IAccessRightService _accessRightService;

  public bool IsAuthorized
  {
    get
    {
      // Both IDs must be nonzero; a zero in either one counts as not logged in.
      return _session.SessionID != 0 && _session.UserID != 0;
    }
  }

  public async Task<bool> HasUserAccessRight(string accessRightName)
  {
    var hasUserAccessRight = await _accessRightService.HasUserAccessRight(_session.UserID, accessRightName);
    // Only the Data flag of the service's result is returned.
    return hasUserAccessRight.Data;
  }

  public SecurityService(IAuthSessionService session, IObdenixHUBDatabase obdenixDatabase, IAccessRightService accessRightService)
  {
    _session = session;
    _obdenixDatabase = obdenixDatabase;
    _accessRightService = accessRightService;
  }

  public async Task<ResponseResult<SecurityResponse>> GetSecurityAsync()
  {
    SecurityResponse securityResponse = new SecurityResponse();

    securityResponse.IsLoggedIn = IsAuthorized;

    // A logged-out session gets only IsLoggedIn set to false, and every other field keeps its
    // default.
    if (IsAuthorized)
    {
      securityResponse.UserID = _session.UserID;

      var userAccessRightsResponse = await _accessRightService.GetAccessRightsByUserIdAsync(_session.UserID);

      List<string> accessRights = userAccessRightsResponse.Data.Select(r => r.Name).ToList();

      accessRights = accessRights.Select(x => x).ToList();

      securityResponse.AccessRights = accessRights;

      // The admin check is an exact, case-sensitive match on the right name "Admin".
      securityResponse.IsAdmin = accessRights.Contains("Admin");

      var isTestHub = await _obdenixDatabase.Settings.FirstOrDefaultAsync(s => s.SettingName == "IsTestHub");
      // Setting flags count as true only when the value is exactly "Yes"; a missing row or any
      // other value means false.
      if (isTestHub?.SettingValue == "Yes")
      {
        securityResponse.IsTestHub = true;

        var testSync = await _obdenixDatabase.Settings
          .FirstOrDefaultAsync(s => s.SettingName == "LastTestSyncDate");
        // A missing or unparsable date leaves LastTestSyncDate unset.
        if (testSync != null && DateTime.TryParse(testSync.SettingValue, out var parsedDate))
        {
          securityResponse.LastTestSyncDate = parsedDate;
        }
        
        var hasError = await _obdenixDatabase.Settings
            .FirstOrDefaultAsync(s => s.SettingName == "LastTestSyncHadError");
        securityResponse.LastTestSyncHadError = hasError?.SettingValue == "Yes";
      
      
        var testSwitchSetting = await _obdenixDatabase.Settings
          .FirstOrDefaultAsync(s => s.SettingName == "TestSwitch");

        securityResponse.TestSwitchEnabled = testSwitchSetting?.SettingValue == "Yes";
      }
      
      // True only when the user lacks Admin, Application and SystemInformation; a user whose only
      // right is SystemInformation gets false.
      securityResponse.AllowOnlyBoxScreenshot = !securityResponse.IsAdmin && !accessRights.Contains("Application") && !accessRights.Contains("SystemInformation");

      securityResponse.UserGroupID = (await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID))?.UserGroupId;

      // A null group ID means the user belongs to no group.
      if (!securityResponse.UserGroupID.HasValue)
      {
        var adminUsers = await _obdenixDatabase.Users.GetAllAdminUsersAsync();
        var userGroups = await _obdenixDatabase.UserGroupRepository.GetUserGroupsAsync();

        // The very first user state holds only when there are no admin users and no groups at all.
        // Otherwise non-admins receive the admin user names and admins receive the full group
        // list.
        securityResponse.IsVeryFirstHUBUserState = adminUsers.Any() == false && userGroups.Count == 0;
        if (!securityResponse.IsVeryFirstHUBUserState)
        {
          if (!securityResponse.IsAdmin)
          {
            securityResponse.AdminUsers = adminUsers.Select(p => p.UserName).ToList();
          }
          else
          {
            securityResponse.UserGroups = userGroups.Select(p => new Obdenix.HUB.BLL.DTO.Response.UserGroups.UserGroupResponse(p)).ToList();
          }
        }
      }
      else
      {
        securityResponse.UserGroupKey = (await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID))?.Key;
      }

      // Restricted users who have a group lose the group key and lists. Restricted users without a
      // group keep the AdminUsers list set above.
      if (securityResponse.AllowOnlyBoxScreenshot && securityResponse.UserGroupID != null)
      {
        securityResponse.UserGroupKey = null;
        securityResponse.UserGroups = null;
        securityResponse.AdminUsers = null;
      }
    }

    // A result carrying data is returned even for logged-out sessions.
    return new ResponseResult<SecurityResponse>(null, null, securityResponse);
  }
}
