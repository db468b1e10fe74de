/*
 * Provides the box variable endpoints: a read under ReadBox that returns the service result for a
 * box and user group unchanged, and an update under WriteBox. Both log any exception and return
 * 500 with a fixed message.
 */
using Asp.Versioning;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Public.Api.Core.Attributes;
using Obdenix.HUB.Public.Api.Models.Request.Box;
using Obdenix.HUB.Public.Api.Providers;
using Serilog;

namespace Obdenix.HUB.Public.Api.Controllers;

/// <summary>
/// Shares the box base route with the other box controllers; its actions differ from theirs only by
/// the variables suffix and the HTTP method.
/// </summary>
[ApiVersion("1.0")]
[Route("v{version:apiVersion}/box")]
[Tags("Box Variables")]
public class BoxVariableController : BaseController
{
    private readonly IBoxService _boxService;
    private readonly IMapper _mapper;

    public BoxVariableController(ISessionProvider sessionProvider,
        IBoxService boxService, IMapper mapper) : base(sessionProvider)
    {
        _boxService = boxService;
        _mapper = mapper;
    }

    /// <summary>
    /// Retrieves box variables
    /// </summary>
    [HttpGet("variables")]
    [Authorize(Policy = "ReadBox")]
    [McpEndpoint("get_box_variables", "Retrieves box variables", true)]
    public async Task<IActionResult> GetBoxVariables([FromQuery] GetBoxVariablesRequest request)
    {
        try
        {
            var userGroupKey = UserGroupId;
            // UserGroupId from the base controller is passed straight through as the group key,
            // together with the requested BoxId.
            var result = await _boxService.GetBoxVariablesAsync(userGroupKey, request.BoxId);
            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while retrieving box variables");
            return StatusCode(500, "Failed to get box variables!");
        }
    }

    /// <summary>
    /// Updates a box variable
    /// </summary>
    [HttpPut("variables")]
    [Authorize(Policy = "WriteBox")]
    [SuccessPostResult]
    [McpEndpoint("update_box_variable", "Updates a box variable", false)]
    public async Task<IActionResult> UpdateBoxVariable([FromBody] UpdateBoxVariableRequest request)
    {
        try
        {
            // Uses the same DTO and service call as the box list add, update and delete actions,
            // so variable and list changes share one mapping target and one code path in the
            // service.
            var result = await _boxService.UpdateVariablesAsync(_mapper.Map<BLL.DTO.Request.Box.BoxUpdateVariablesRequest>(request), UserGroupId);
            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while updating a box variable");
            return StatusCode(500, "Failed to update a box variable!");
        }
    }
}
