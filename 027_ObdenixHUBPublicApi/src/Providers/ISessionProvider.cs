using System.Security.Claims;
using Microsoft.AspNetCore.Http;

namespace Obdenix.HUB.Public.Api.Providers;

/// <summary>
/// Provides information about the current user session.
/// </summary>
public interface ISessionProvider
{
    /// <summary>
    /// Gets the identifier of the current user's group.
    /// </summary>
    /// <returns>The user group identifier.</returns>
    int GetUserGroupId();
}
