/*
 * Aggregate payload for the user management view. It holds groups, test-sync schedules, shared
 * resources, grouped and ungrouped users, access rights, boxes, the organization name and the
 * selectable API key scopes. There are no initializers, so every list is null until the builder
 * assigns it.
 */
using Obdenix.HUB.BLL.DTO.Response.AccessRight;
using Obdenix.HUB.BLL.DTO.Response.HubFlows;
using Obdenix.HUB.BLL.DTO.Response.SharedConnections;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists;
using Obdenix.HUB.BLL.DTO.Response.UserGroups;
using Obdenix.HUB.BLL.DTO.Response.WebRuntime;

namespace Obdenix.HUB.BLL.DTO.Response;

public class UserManagementResponse
{
    public List<UserGroupResponse> UserGroups { get; set; }
    public List<TestSyncScheduleResponse> TestSyncSchedules { get; set; }
    public List<SharedConnectionResponse> SharedConnections { get; set; }
    public List<SharedVariableListResponse> SharedVariableLists { get; set; }
    public List<HubFlowProjectResponse> HubFlowProjects { get; set; }
    public List<WebRuntimeProjectSummaryResponse> WebRuntimeProjects { get; set; }
    /// <summary>
    /// Both user lists use the same UserResponse shape.
    /// </summary>
    public List<UserResponse> UngroupedUsers { get; set; }
    public List<UserResponse> GroupedUsers { get; set; }
    public List<AccessRightResponse> AccessRights { get; set; }
    public List<BoxResponse> Boxes { get; set; }
    public string OrganizationName { get; set; }
    public List<string> ApiKeyScopes { get; set; }
}
