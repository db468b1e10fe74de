/*
 * Serves the box list endpoints on the same versioned box route as the other box controllers,
 * telling them apart by the lists suffix and the HTTP method. Reads need the ReadBox policy and
 * return the service result as is. Add, update and delete need WriteBox and all funnel into the
 * same UpdateVariablesAsync call after AutoMapper turns each request type into one shared
 * business-layer DTO. Every action catches exceptions, logs them and answers 500 with a fixed
 * message.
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
/// The base route matches BoxController and BoxVariableController, so any new action here needs a
/// path and method pair not already taken there.
/// </summary>
[ApiVersion("1.0")]
[Route("v{version:apiVersion}/box")]
[Tags("Box Lists")]
public class BoxListController : BaseController
{
    private readonly IUserGroupService _userGroupService;
    private readonly IBoxService _boxService;
    private readonly IMapper _mapper;

    public BoxListController(ISessionProvider sessionProvider,
        IUserGroupService userGroupService,
        IBoxService boxService,
        IMapper mapper) : base(sessionProvider)
    {
        _userGroupService = userGroupService;
        _boxService = boxService;
        _mapper = mapper;
    }

    /// <summary>
    /// Retrieves box lists
    /// </summary>
    [HttpGet("lists")]
    [Authorize(Policy = "ReadBox")]
    [McpEndpoint("get_box_lists", "Retrieves box lists", true)]
    public async Task<IActionResult> GetBoxLists([FromQuery] GetBoxListsRequest request)
    {
        try
        {
            var userGroupKey = UserGroupId;
            // Scoped by UserGroupId directly, not by a key from the user group service, and
            // narrowed by the requested BoxId.
            var result = await _boxService.GetBoxListsAsync(userGroupKey, request.BoxId);
            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while retrieving box lists");
            return StatusCode(500, "Failed to get box lists!");
        }
    }

    /// <summary>
    /// Updates a box list record
    /// </summary>
    [HttpPut("lists")]
    [Authorize(Policy = "WriteBox")]
    [SuccessPostResult]
    [McpEndpoint("update_box_list_record", "Updates a box list record", false)]
    public async Task<IActionResult> UpdateBoxListRecord([FromBody] UpdateBoxListRecordRequest request)
    {
        try
        {
            // Update, delete and add send the same DTO type to the same service call, so which
            // operation happens rests entirely on how the mapping fills the DTO from each request
            // type.
            var result = await _boxService.UpdateVariablesAsync(_mapper.Map<BLL.DTO.Request.Box.BoxUpdateVariablesRequest>(request), UserGroupId);
            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while updating box list record");
            return StatusCode(500, "Failed to update a box list record!");
        }
    }

    /// <summary>
    /// Deletes a box list record
    /// </summary>
    [HttpDelete("lists")]
    [Authorize(Policy = "WriteBox")]
    [SuccessPostResult]
    [McpEndpoint("delete_box_list_record", "Deletes a box list record", false)]
    public async Task<IActionResult> DeleteBoxListRecord([FromBody] DeleteBoxListRecordRequest request)
    {
        try
        {
            // Identical to the update path apart from the request type bound from the body and the
            // log and error text.
            var result = await _boxService.UpdateVariablesAsync(_mapper.Map<BLL.DTO.Request.Box.BoxUpdateVariablesRequest>(request), UserGroupId);
            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while deleting box list record");
            return StatusCode(500, "Failed to delete a box list record!");
        }
    }

    /// <summary>
    /// Adds a box list record
    /// </summary>
    [HttpPost("lists")]
    [Authorize(Policy = "WriteBox")]
    [SuccessPostResult]
    [McpEndpoint("add_box_list_record", "Adds a box list record", false)]
    public async Task<IActionResult> AddBoxListRecord([FromBody] AddBoxListRecordRequest request)
    {
        try
        {
            var result = await _boxService.UpdateVariablesAsync(_mapper.Map<BLL.DTO.Request.Box.BoxUpdateVariablesRequest>(request), UserGroupId);
            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while adding box list record");
            return StatusCode(500, "Failed to add a box list record!");
        }
    }
}
