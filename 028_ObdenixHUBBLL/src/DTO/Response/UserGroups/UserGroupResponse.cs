/*
 * Maps a UserGroup entity and its loaded navigations to a response. It covers test-sync use, API
 * keys, the first unviewed change and the access-right IDs with an admin flag. TestSyncUserGroups,
 * ApiKeys and UserGroupAccessRights are read without null checks. The lists of connections,
 * variable lists, flows, web runtime projects, boxes and users are not set here and stay null
 * until assigned.
 */
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.BLL.DTO.Response.ApiKey;
using Obdenix.HUB.BLL.DTO.Response.HubFlows;
using Obdenix.HUB.BLL.DTO.Response.SharedConnections;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists;
using Obdenix.HUB.BLL.DTO.Response.WebRuntime;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.UserGroups;

public class UserGroupResponse
{
    public int UserGroupID { get; set; }

    public string Name { get; set; }

    public string Key { get; set; }

    public List<SharedConnectionResponse> SharedConnections { get; set; }

    public List<SharedVariableListResponse> SharedVariableLists { get; set; }

    public List<HubFlowProjectResponse> HubFlowProjects { get; set; }

    public List<WebRuntimeProjectSummaryResponse> WebRuntimeProjects { get; set; }

    public List<UserGroupBoxResponse> Boxes { get; set; }

    public List<string> Users { get; set; }

    public List<ApiKeyResponse> ApiKeys { get; set; }

    public UserGroupChangeResponse UserGroupChange { get; set; }

    public List<int> AccessRights { get; set; }

    public bool IsAdminUserGroup { get; set; }

    public bool UseForTest { get; set; }


    public UserGroupResponse(UserGroup dbModel)
    {
        UserGroupID = dbModel.UserGroupId;
        Name = dbModel.Name;
        Key = dbModel.Key;
        // True once the group has at least one TestSyncUserGroups row.
        UseForTest = dbModel.TestSyncUserGroups.Any();
        // Scopes is split on commas with no trimming, so "a,b" becomes ["a","b"] and a null Scopes
        // stays null.
        ApiKeys = dbModel.ApiKeys.Select(apiKey => new ApiKeyResponse
        {
            ApiKeyId = apiKey.ApiKeyId,
            UserGroupId = apiKey.UserGroupID,
            Key = apiKey.Key,
            ExpiryDate = apiKey.ExpiryDate,
            Scopes = apiKey.Scopes?.Split(",")
        }).ToList();

        // Only the first unviewed change in navigation order is used. If the collection is null or
        // every change is viewed, UserGroupChange stays null.
        var change = dbModel.UserGroupChanges?.FirstOrDefault(ugc => !ugc.Viewed);

        if (change != null)
        {
            UserGroupChange = new UserGroupChangeResponse(change.Id, change.UserGroupId, change.Description);
        }

        AccessRights = dbModel.UserGroupAccessRights.Select(p => p.AccessRightId).ToList();
        // Uses the same rows as AccessRights and is true when any of them equals the integer value
        // of AccessRightEnum.Admin.
        IsAdminUserGroup = dbModel.UserGroupAccessRights.Any(p => p.AccessRightId == (int)AccessRightEnum.Admin);
    }
}

public record UserGroupChangeResponse(int Id, int UserGroupId, string Description);

public record UserInvitationResponse(int Id, string Email);
