using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Public.Api.Providers;
using Serilog;

namespace Obdenix.HUB.Public.Api.Controllers;

/// <summary>
/// Controller with actions related to authentication.
/// </summary>
[Asp.Versioning.ApiVersion("1.0")]
[Asp.Versioning.ApiVersion("2.0")]
[Tags("Authentication")]
public class AuthController : BaseController
{
    private readonly IAuthService _authService;

    #region Ctor

    /// <summary>
    /// Controller with actions related to authentication constructor.
    /// </summary>
    /// <param name="authService"><see cref="IAuthService"/>.</param>
    /// <param name="sessionProvider"><see cref="ISessionProvider"/>.</param>
    public AuthController(IAuthService authService, ISessionProvider sessionProvider) : base(sessionProvider)
    {
        _authService = authService;
    }

    #endregion Ctor

    /// <summary>
    /// Gets access token.
    /// </summary>
    /// <param name="apiKey">API key.</param>
    /// <returns>Token.</returns>
    /// <response code="200">Success.</response>
    /// <response code="500">Internal server error.</response>
    /// <response code="401">Unauthorized.</response>
    [Microsoft.AspNetCore.Mvc.HttpGet]
    [Microsoft.AspNetCore.Mvc.Route("token")]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(StatusCodes.Status200OK, Type = typeof(string))]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(StatusCodes.Status400BadRequest)]
    [AllowAnonymous]
    public async Task<IActionResult> Authenticate([Required][FromHeader] string apiKey)
    {
        try
        {
            // The key comes from an "apiKey" request header. Because the action allows anonymous
            // access, this is the only endpoint that can be reached without a token.
            return Ok(await _authService.AuthenticateByApiKeyAndIssueToken(apiKey));
        }
        catch (Exception e)
        {
           // Every failure, including an unknown key, is reported as 500 unless the service
           // handles it by some other route.
           Log.Error(e, "Error happened while trying to get an access token.");
           return StatusCode(StatusCodes.Status500InternalServerError, "Error happened while trying to get an access token.");
        }
    }
}
