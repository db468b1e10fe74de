namespace Obdenix.HUB.BLL.DTO.Response.AccessRight;

/// <summary>
/// Represents an access right response object.
/// </summary>
public record AccessRightResponse(
    int Id,
    string Name,
    string Description);
