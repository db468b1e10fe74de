using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.Auth;
using Obdenix.HUB.BLL.DTO.Request.ExternalApi;
using Obdenix.HUB.BLL.DTO.Response.ExternalAPI;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common.Attributes;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;

namespace Obdenix.HUB.Controllers.ExternalApi;

/// <summary>
/// The base class requires a user Bearer token. Box tokens are never accepted here.
/// </summary>
[ApiController]
public class BoxAuthController : BaseApiJwtController
{
    private IBoxAuthService _boxAuthService;

    public BoxAuthController(IBoxAuthService boxAuthService, IObdenixHUBDatabase obdenixDatabase, IJwtService jwtService) : base(obdenixDatabase, jwtService)
    {
        _boxAuthService = boxAuthService;
    }

    /// joins box to hub (joins via username and password).
    /// Searches for box by given id, if a box is found then it will use the associated UserGroupKey to authenticate via UserName and Password.
    /// <param name="joinHubRequest">Username, password and HostArguments</param>
    /// <returns>ResponseResult.</returns>
    [HttpPost("join-hub")]
    [HUBAuthorize(new[] { AccessRightEnum.Admin })]
    public async Task<ActionResult<ResponseResult>> JoinHub([Required][FromBody] JoinHubRequest joinHubRequest)
    {
        // The service result is returned as is. Status and body come from the service, not from
        // this action.
        var result = await _boxAuthService.JoinHub(joinHubRequest.BoxId, joinHubRequest.Username, joinHubRequest.Password, joinHubRequest.HostnameOrIPAddress);
        return result;
    }

    /// <summary>
    /// Gets an access token if the login was successful.
    /// </summary>
    /// <param name="boxTokenRequest">BoxId(The Id Obdenix has sent to us.) and UserGroupKey(The UserGroupKey that is stored in the configuration from the HUB)</param>
    /// <returns>200 OK with the access token. 400 if the BoxId or UserGroupKey was wrong.</returns>
    /// <response code="200">Success</response>
    /// <response code="400">Wrong BoxId, UserGroupKey.</response>
    [HttpPost("token")]
    [ProducesResponseType(typeof(BoxTokenResponse), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(500)]
    public async Task<IActionResult> Token([Required][FromBody] BoxTokenRequest boxTokenRequest)
    {
        // Only exceptions become 500. Wrong BoxId or UserGroupKey is shown by whatever the service
        // returns.
        try
        {
            var result = await _boxAuthService.AuthenticateBoxAndIssueToken(boxTokenRequest.BoxId, boxTokenRequest.UserGroupKey);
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
    public async Task<IActionResult> RefreshToken([Required][FromBody] RefreshTokenRequest refreshTokenRequest)
    {
        try
        {
            var result = await _boxAuthService.RefreshToken(refreshTokenRequest.RefreshToken);
            return Ok(result);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error happened while trying to get an access token.");
            return StatusCode(500, "Error happened while trying to get an access token.");
        }
    }

    /// CheckJoinHub
    /// Checks if box has joined the hub.
    /// <param name="joinHubRequest">BoxId</param>
    /// <returns>ResponseResult.</returns>
    [HttpPost("check-join-hub")]
    public async Task<ActionResult<ResponseResult>> CheckJoinHub([Required][FromBody] CheckJoinHubRequest joinHubRequest)
    {
        // This action has no HUBAuthorize, so any user with a valid Bearer token can check any
        // BoxId.
        var result = await _boxAuthService.CheckJoinHub(joinHubRequest.BoxId);
        return result;
    }

    /// leaveHub
    /// box leaves hub.
    /// <param name="joinHubRequest">Username, password and HostArguments</param>
    /// <returns>ResponseResult.</returns>
    [HttpPost("leave-hub")]
    [HUBAuthorize(new[] { AccessRightEnum.Admin })]
    public async Task<ActionResult<ResponseResult>> LeaveHub([Required][FromBody] LeaveHubRequest joinHubRequest)
    {
        // Besides the user credentials, the box's own access token is passed along, so leaving
        // needs both.
        var result = await _boxAuthService.LeaveHub(joinHubRequest.BoxId, joinHubRequest.Username, joinHubRequest.Password, joinHubRequest.HostnameOrIPAddress, joinHubRequest.BoxAccessToken);
        return result;
    }
}
