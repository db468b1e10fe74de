/*
 * Serves a box's permissions to a caller that holds a box token. UserGroupId and BoxId are not
 * read from the request. The base filter sets them after it validates that token, so they are
 * filled in before this action runs.
 */
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Response.ExternalAPI;
using Serilog;

namespace Obdenix.HUB.Controllers.ExternalApi;

public class BoxController : BaseBoxAuthApiJwtController
{
    private IBoxPermissionsService _boxPermissionsService;

    public BoxController(IBoxPermissionsService boxPermissionsService, IJwtService jwtService) : base(jwtService)
    {
        _boxPermissionsService = boxPermissionsService;
    }

    /// <summary>
    /// Gets Box Permissions.
    /// </summary>
    /// <returns>200 OK with the box permissions.</returns>
    /// <response code="200">Success</response>
    [HttpGet("permissions")]
    [ProducesResponseType(typeof(BoxPermissionsResponse), 200)]
    [ProducesResponseType(500)]
    public async Task<IActionResult> GetBoxPermissions()
    {
        try
        {
            // Both ids come from the validated token, so a box can only ask about its own user
            // group and box.
            var result = await _boxPermissionsService.GetPermissionsAsync(UserGroupId, BoxId);
            return Ok(result);
        }
        catch (Exception e)
        {
            // Any failure is logged and answered with 500, using the same fixed text as the token
            // endpoints.
            Log.Error(e, "Error happened while trying to get an access token.");
            return StatusCode(500, "Error happened while trying to get an access token.");
        }
    }
}
