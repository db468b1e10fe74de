using System.Collections.Generic;
using Obdenix.HUB.BLL.DTO.Response.UserGroups;

namespace Obdenix.HUB.BLL.DTO.Response.BoxTrustRequest;

/// <summary>
/// The <see cref="BoxTrustRequestResponse"/> class represents a response object containing a list of box trust requests.
/// </summary>
public class BoxTrustRequestResponse
{
    /// <summary>
    /// Gets or sets the list of box trust request items associated with a specific response.
    /// </summary>
    public List<BoxTrustRequestItemResponse> BoxTrustRequests { get; set; } = new();

    /// <summary>
    /// Gets or sets the list of user groups associated with the response.
    /// </summary>
    public List<UserGroupResponse> UserGroups { get; set; } = new();
}

/// <summary>
/// One pending trust request from a box, listed inside BoxTrustRequestResponse.
/// </summary>
public class BoxTrustRequestItemResponse
{
    /// <summary>
    /// Identifies the trust request itself, separate from the box's DeviceId.
    /// </summary>
    public int Id { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// DeviceId is a string here, unlike the int device IDs in the web runtime requests.
    /// </summary>
    public string DeviceId { get; set; }
}
