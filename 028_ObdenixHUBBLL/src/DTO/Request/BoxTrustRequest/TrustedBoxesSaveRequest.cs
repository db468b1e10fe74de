/*
 * Trust requests saved together, where each item pairs an id with a user group and permission
 * strings.
 */
namespace Obdenix.HUB.BLL.DTO.Request.BoxTrustRequest;

public class TrustedBoxesSaveRequest
{
    /// <summary>
    /// Defaults to an empty list, so it is not null when the request omits it.
    /// </summary>
    public List<BoxTrustRequestItemRequest> BoxTrustRequests { get; set; } = [];
}

public class BoxTrustRequestItemRequest
{
    public int Id { get; set; }

    public int UserGroupID { get; set; }

    public List<string> Permissions { get; set; }
}
