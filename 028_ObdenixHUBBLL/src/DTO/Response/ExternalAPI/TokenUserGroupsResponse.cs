/*
 * Positional record whose org name and ID may be null, unlike the group key.
 */
namespace Obdenix.HUB.BLL.DTO.Response.ExternalAPI;

public record TokenUserGroupsResponse(
    string? OrgName,
    int? OrgId,
    string UserGroupKey);
