/*
 * Defines two result shapes: one bundles a box trust request result with a boolean flag, the other
 * holds an authenticated flag and a user name.
 */
using Obdenix.HUB.BLL.DTO.Response.BoxTrustRequest;
using Obdenix.HUB.BLL.DTO.Response.UserGroups;

namespace Obdenix.HUB.BLL.DTO.Response.Auth;

/// <summary>
/// Represents the response object for login operation.
/// </summary>
public class LoginResponse
{
    public BoxTrustRequestResponse TrustBoxRequestResult { get; set; }

    public bool IsFirstTimeAdminLoginAfterUserGroupChanges { get; set; }
}

public class SsoCheckResponse
{
    public bool IsAuthenticated { get; set; }

    public string UserName { get; set; }
}
