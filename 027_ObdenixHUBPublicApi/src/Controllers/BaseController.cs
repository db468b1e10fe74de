using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.Public.Api.Providers;

namespace Obdenix.HUB.Public.Api.Controllers;

/// <summary>
/// A base class for all API controllers.
/// </summary>
[ApiController]
[Microsoft.AspNetCore.Authorization.Authorize]
[Route("/v{version:apiVersion}/[controller]")]
public class BaseController : ControllerBase
{
    private readonly ISessionProvider _sessionProvider;

    /// <summary>
    /// The currently active user group identifier.
    /// </summary>
    protected int UserGroupId => _sessionProvider.GetUserGroupId();

    #region Ctor

    /// <summary>
    /// Constructor for the base class.
    /// </summary>
    /// <param name="sessionProvider">The session data provider.</param>
    public BaseController(ISessionProvider sessionProvider)
    {
        _sessionProvider = sessionProvider;
    }

    #endregion Ctor
}
