using System;

namespace Obdenix.HUB.BLL.DTO.Response.ApiKey;

/// <summary>
/// The ApiKeyResponse class represents a response for API key information.
/// </summary>
public class ApiKeyResponse
{
    /// <summary>
    /// Represents the ID of an API key.
    /// </summary>
    public int ApiKeyId { get; set; }

    /// <summary>
    /// Represents the identifier of the UserGroup
    /// </summary>
    public int UserGroupId { get; set; }

    /// <summary>
    /// Gets or sets the key value.
    /// </summary>
    public string Key { get; set; }

    /// <summary>
    /// Gets or sets the expiry date of an API key.
    /// </summary>
    public DateTime? ExpiryDate { get; set; }

    /// <summary>
    /// Gets or sets the scopes of an API key response.
    /// </summary>
    public string[] Scopes { get; set; }
}
