/*
 * Exposes HTTP endpoints for listing boxes, taking a screenshot, listing global functions and
 * running one, each gated by the ReadBox or WriteBox policy. Each action forwards to the box
 * service, using UserGroupId from the base controller to scope the call. It then either returns
 * the service result as is or maps its Data with AutoMapper into response models. Listing boxes
 * first resolves a user group key and can also ask the hub over a named pipe which boxes are
 * loaded.
 */
using Asp.Versioning;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.Services.NamedPipe;
using Obdenix.HUB.Public.Api.Core.ActionResponseResolvers;
using Obdenix.HUB.Public.Api.Core.Attributes;
using Obdenix.HUB.Public.Api.Models.Request.Box;
using Obdenix.HUB.Public.Api.Providers;
using Serilog;

namespace Obdenix.HUB.Public.Api.Controllers;

[ApiVersion("1.0")]
[Route("v{version:apiVersion}/box")]
[Tags("Box")]
public class BoxController : BaseController
{
    private readonly IUserGroupService _userGroupService;
    private readonly IBoxService _boxService;
    private readonly IMapper _mapper;
    /// <summary>
    /// Injected as the concrete client; it is queried only when GetBoxes is asked for box state.
    /// </summary>
    private readonly HubNamedPipeClient _hubNamedPipeClient;

    public BoxController(
        ISessionProvider sessionProvider,
        IUserGroupService userGroupService,
        IBoxService boxService,
        IMapper mapper,
        HubNamedPipeClient hubNamedPipeClient) : base(sessionProvider)
    {
        _userGroupService = userGroupService;
        _boxService = boxService;
        _mapper = mapper;
        _hubNamedPipeClient = hubNamedPipeClient;
    }

    /// <summary>
    /// Retrieves a list of Obdenix Boxes
    /// </summary>
    [HttpGet]
    [Authorize(Policy = "ReadBox")]
    [McpEndpoint("get_boxes", "Retrieves a list of Obdenix Boxes", true)]
    public async Task<IActionResult> GetBoxes([FromQuery] bool includeBoxState = true)
    {
        try
        {
            var userGroupKey = await _userGroupService.GetUserGroupKey(UserGroupId);

            // Stays null when state is not requested, so the hub pipe is never contacted and the
            // box service receives a null list.
            List<int>? hubLoadedBoxIds = null;
            if (includeBoxState)
            {
                hubLoadedBoxIds = await _hubNamedPipeClient.GetLoadedBoxes();
            }
            
            var result = await _boxService.GetBoxesByUserGroupKeyAsync(userGroupKey, hubLoadedBoxIds);
            // Errors are not mapped: the raw result goes back with status 200. On success,
            // ExcludeState is put in the mapping context as the negation of includeBoxState, so
            // includeBoxState=false gives ExcludeState=true for the mapping to read.
            return !result.HasErrors ? Ok(_mapper.Map<List<Models.Responses.Box.BoxesResponse>>(result.Data, opts =>
                {
                    opts.Items["ExcludeState"] = !includeBoxState;
                })) : Ok(result);
        }
        catch (Exception ex)
        {
            // Exceptions from the group lookup, the pipe, the service or the mapping all end here;
            // the client sees only a generic 500 message while the details go to the log.
            Log.Error(ex, "An error occurred while retrieving boxes");
            return StatusCode(500, "Failed to get boxes!");
        }
    }

    /// <summary>
    /// Loads a screenshot from a box
    /// </summary>
    [HttpGet("screenshot")]
    [Authorize(Policy = "ReadBox")]
    [McpEndpoint("get_box_screenshot", "Loads a screenshot from a box", true, "image/png")]
    public async Task<IActionResult> GetBoxScreenshot([FromQuery] GetBoxScreenshotRequest request)
    {
        try
        {
            // Unlike GetBoxes, this passes null as the first argument and the raw UserGroupId
            // instead of a resolved group key, and returns the result without mapping.
            var result = await _boxService.GetBoxScreenshot(null, request.BoxId, UserGroupId);
            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while loading box screenshot");
            return StatusCode(500, "Failed to load box screenshot!");
        }
    }

    /// <summary>
    /// Retrieves a list of global functions
    /// </summary>
    [HttpGet("functions")]
    [Authorize(Policy = "ReadBox")]
    [CustomSerializerSettings(typeof(GlobalFunctionsResponseResolver))]
    [McpEndpoint("get_box_global_functions", "Retrieves a list of global functions", true)]
    public async Task<IActionResult> GetBoxGlobalFunctions([FromQuery] GetGlobalFunctionRequest request)
    {
        try
        {
            var result = await _boxService.GetBoxGlobalFunctionsAsync(null, request.BoxId, UserGroupId);
            // Same convention as GetBoxes: a mapped list on success, the raw result with 200 on
            // errors; output uses the serializer settings named by the CustomSerializerSettings
            // attribute.
            return !result.HasErrors ? Ok(_mapper.Map<List<Models.Responses.Box.BoxGlobalFunctionResponse>>(result.Data)) : Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while retrieving box global functions");
            return StatusCode(500, "Failed to get box global functions!");
        }
    }

    /// <summary>
    /// Runs a global functions
    /// </summary>
    [HttpPost("function")]
    [Authorize(Policy = "WriteBox")]
    [McpEndpoint("run_box_global_functions", "Runs a global functions", false)]
    public async Task<IActionResult> RunGlobalFunction([FromBody] RunGlobalFunctionRequest runGlobalFunctionParam)
    {
        try
        {
            // The request is mapped to the business-layer DTO first, so a new request field needs
            // a matching mapping to reach the service.
            var result = await _boxService.RunGlobalFunctionAsync(_mapper.Map<BLL.DTO.Request.Box.BoxRunGlobalFunctionRequest>(runGlobalFunctionParam), UserGroupId);
            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while running box global function");
            return StatusCode(500, "Failed to run box global function!");
        }
    }
}
