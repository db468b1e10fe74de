/*
 * Exposes two anonymous token endpoints for user logins. One trades a user name and password for
 * tokens, and the other trades a refresh token for new ones. Both hand the request values straight
 * to the auth service and return its result as 200, while any exception is logged through Serilog
 * and answered with a 500 and a fixed message. Because both actions carry AllowAnonymous, the
 * access-right check inherited from the base controller is skipped for them.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.Auth;
using Obdenix.HUB.BLL.DTO.Response.ExternalAPI;
using Obdenix.HUB.Data;
using Serilog;

namespace Obdenix.HUB.Controllers.ExternalApi;

public class AuthController : BaseApiJwtController
{
    private IAuthService _authService;

    /// <summary>
    /// The database and JWT service are only passed on, because the base controller needs them for
    /// its access-right check.
    /// </summary>
    public AuthController(IAuthService authService, IObdenixHUBDatabase obdenixDatabase, IJwtService jwtService)
        : base(obdenixDatabase, jwtService)
    {
        _authService = authService;
    }


    /// <summary>
    /// Gets an access token if the login was successful.
    /// </summary>
    /// <param name="loginRequest">Username and password</param>
    /// <returns>200 OK with the access token. 400 if the username, password or both was wrong.</returns>
    /// <response code="200">Success</response>
    /// <response code="400">Wrong username, password or both.</response>
    [HttpPost("token")]
    [ProducesResponseType(typeof(TokenResponse), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(500)]
    [AllowAnonymous]
    public async Task<IActionResult> Token([Required][FromBody] TokenLoginRequest loginRequest)
    {
        try
        {
            // There is no separate branch for a failed login here, so whatever the service returns
            // is sent as 200 and whatever it throws becomes a 500.
            var result = await _authService.AuthenticateByUserAndIssueToken(loginRequest.UserName, loginRequest.UserPassword);
            return Ok(result);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error happened while trying to get an access token.");
            return StatusCode(500, "Error happened while trying to get an access token.");
        }
    }

    /// <response code="200">Success</response>
    /// <response code="400">Bad request</response>
    [HttpPost("refresh-token")]
    [ProducesResponseType(typeof(object), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(500)]
    [AllowAnonymous]
    public async Task<IActionResult> RefreshToken([Required][FromBody] RefreshTokenRequest refreshTokenRequest)
    {
        try
        {
            // The refresh token string is forwarded unchanged, with no check in this method before
            // the call.
            var result = await _authService.RefreshToken(refreshTokenRequest.RefreshToken);
            return Ok(result);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error happened while trying to get an access token.");
            return StatusCode(500, "Error happened while trying to get an access token.");
        }
    }
}
