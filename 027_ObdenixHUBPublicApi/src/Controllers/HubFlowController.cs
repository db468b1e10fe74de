using Asp.Versioning;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.Services.NamedPipe;
using Obdenix.HUB.Public.Api.Models.Request.HubFlows;
using Obdenix.HUB.Public.Api.Models.Responses.HubFlows;
using Obdenix.HUB.Public.Api.Providers;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.Public.Api.Controllers;

[Route("v{version:apiVersion}/hubflows")]
[Tags("HubFlows")]
[ApiVersion("1.0")]
public class HubFlowController : BaseController
{
    private readonly IUserGroupService _userGroupService;
    private readonly IFlowManagementService _flowService;
    private readonly IMapper _mapper;

    private readonly HubNamedPipeClient _hubNamedPipeClient;

    public HubFlowController(ISessionProvider sessionProvider,
        IUserGroupService userGroupService,
        IFlowManagementService flowService,
        IMapper mapper,
        HubNamedPipeClient hubNamedPipeClient) : base(sessionProvider)
    {
        _userGroupService = userGroupService;
        _flowService = flowService;
        _mapper = mapper;
        _hubNamedPipeClient = hubNamedPipeClient;
    }
    
    /// <summary>
    /// Gets a list of all currently available hub flow projects and the hub flows inside.
    /// </summary>
    /// <returns>A list of hub flow projects containing their IDs, names, and their hub flows.</returns>
    [HttpGet]
    [Route("projects")]
    [Authorize(Policy = "ReadHubflows")]
    [McpEndpoint("get_hubflow_projects", "Gets a list of all currently available hub flow projects and the hub flows inside.", true)]
    public async Task<ActionResult<ResponseResult>> GetFlowProjects()
    {
        try
        {
            // Each call resolves the caller's user group key first, so listings only cover that
            // group.
            var userGroupKey = await _userGroupService.GetUserGroupKey(UserGroupId);
            var result = await _flowService.GetFlowListsByUserGroupKeyAsync(userGroupKey, true).ConfigureAwait(false);

            // On errors the whole result is returned with status 200 and left unmapped. The caller
            // has to check the result for errors rather than the HTTP status.
            return result.HasErrors
                ? Ok(result)
                : Ok(_mapper.Map<List<HubFlowProjectResponse>>(result.GetDataValue()));
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "An error occurred while retrieving hub flow projects");
            // The response body holds a short message; the exception details go to the log only.
            return StatusCode(500, "Failed to get hub flow projects.");
        }
    }

    /// <summary>
    /// Starts a hub flow with optional function trigger and parameters.
    /// </summary>
    /// <param name="hubFlowId">The ID of the hub flow to be started.</param>
    /// <param name="triggerFunctionName">The name of the function that triggers the execution of the hub flow.</param>
    /// <param name="parameters">A dictionary of optional parameters that will be passed to the triggered function of the hub flow.</param>
    /// <returns>An action result indicating whether the hub flow has been successfully started or not.</returns>
    [HttpPost]
    [Route("startflow")]
    [Authorize(Policy = "WriteHubflows")]
    [McpEndpoint("run_hubflow", "Starts a hub flow with optional function trigger and parameters.")]
    public async Task<ActionResult> StartFlow(
        [FromQuery] int hubFlowId,
        [FromQuery] string? triggerFunctionName = null,
        [FromBody] Dictionary<string, object>? parameters = null)
    {
        try
        {
            // Validate required parameters
            if (hubFlowId <= 0)
            {
                return StatusCode(400, "HubFlowId is required and must be greater than 0.");
            }
            
            // The user group key goes to the hub core with the flow ID, which ties the start to
            // the caller's group.
            var userGroupKey = await _userGroupService.GetUserGroupKey(UserGroupId);

            // Convert parameters to primitive values for proper serialization on the HUB.UI side
            var primitiveParams = ConvertParametersToPrimitives(parameters);

            // Direct pipe communication with HUB.UI core
            var (success, responseMessage, statusCode) = await _hubNamedPipeClient.StartFlowWithTriggerAsync(
                hubFlowId, userGroupKey, triggerFunctionName, primitiveParams).ConfigureAwait(false);
            
            if (success)
            {
                return StatusCode(200, responseMessage);
            }
            else
            {
                // The hub's own status code is kept when it gives one, and a failure without a
                // code becomes 500.
                return StatusCode(statusCode ?? 500, responseMessage);
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "An error occurred while starting hub flow");
            return StatusCode(500, "Failed to start hub flow.");
        }
    }

    /// <summary>
    /// Gets all the data of a hub flow output list.
    /// </summary>
    /// <param name="param">The parameters for retrieving hub flow list data.</param>
    /// <returns>A result containing the data of the hub flow list.</returns>
    [HttpGet]
    [Route("list")]
    [Authorize(Policy = "ReadHubflows")]
    [McpEndpoint("get_hubflow_list_data", "Gets all the data of a hub flow output list.", true)]
    public async Task<ActionResult<ResponseResult>> GetListData([FromQuery] GetHubFlowListDataRequest param)
    {
        try
        {
            var userGroupKey = await _userGroupService.GetUserGroupKey(UserGroupId);
            // Sorting and paging values are passed through without checks here.
            var result = await _flowService.GetFlowListDataByUserGroupKeyAsync(userGroupKey, param.ListId, param.SortColumn, param.SortOrder, param.MaxRows, param.SkipRows);

            return Ok(result);
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "An error occurred while retrieving hub flow list data");
            return StatusCode(500, "Failed to get hub flow list data.");
        }
    }

    /// <summary>
    /// A null body gives null, not an empty dictionary, so the pipe client can tell that no
    /// parameters were sent. Keys are copied as they are, and each value is converted on its own.
    /// </summary>
    private static Dictionary<string, object?>? ConvertParametersToPrimitives(Dictionary<string, object>? parameters)
    {
        if (parameters == null)
        {
            return null;
        }

        var primitiveDict = new Dictionary<string, object?>();
        foreach (var kvp in parameters)
        {
            primitiveDict[kvp.Key] = ConvertToPrimitive(kvp.Value);
        }
        return primitiveDict;
    }

    /// <summary>
    /// Handles JsonElement and the Newtonsoft JValue, JArray and JObject types, recursing into
    /// arrays and objects. Null stays null.
    /// </summary>
    private static object? ConvertToPrimitive(object? value)
    {
        if (value == null)
        {
            return null;
        }
        // Handle System.Text.Json.JsonElement from API deserialization
        if (value is System.Text.Json.JsonElement jsonElement)
        {
            return ConvertJsonElementToPrimitive(jsonElement);
        }
        
        // Handle JTokens - extract underlying value(s)
        if (value is Newtonsoft.Json.Linq.JValue jValue)
        {
            return jValue.Value; // Extract underlying value
        }

        if (value is Newtonsoft.Json.Linq.JArray jArray)
        {
            return jArray.Select(item => ConvertToPrimitive(item)).ToList();
        }

        if (value is Newtonsoft.Json.Linq.JObject jObject)
        {
            var dict = new Dictionary<string, object?>();
            foreach (var prop in jObject.Properties())
            {
                dict[prop.Name] = ConvertToPrimitive(prop.Value);
            }

            return dict;
        }

        // Values of any other type pass through unchanged.
        return value;
    }

    private static object? ConvertJsonElementToPrimitive(System.Text.Json.JsonElement element)
    {
        switch (element.ValueKind)
        {
            case System.Text.Json.JsonValueKind.String:
                return element.GetString();
            case System.Text.Json.JsonValueKind.Number:
                // Tries the narrowest type first, so whole numbers keep an integral type. 5
                // becomes int, 3000000000 does not fit int and becomes long, and 2.5 falls through
                // to double.
                if (element.TryGetInt32(out var intVal))
                {
                    return intVal;
                }
                if (element.TryGetInt64(out var longVal))
                {
                    return longVal;
                }
                return element.GetDouble();
            case System.Text.Json.JsonValueKind.True:
                return true;
            case System.Text.Json.JsonValueKind.False:
                return false;
            case System.Text.Json.JsonValueKind.Undefined:
            case System.Text.Json.JsonValueKind.Null:
                return null;
            case System.Text.Json.JsonValueKind.Array:
                // The array and object cases recurse, so nested values reach the pipe with no
                // JsonElement left at any depth.
                return element.EnumerateArray()
                    .Select(ConvertJsonElementToPrimitive).ToList();
            case System.Text.Json.JsonValueKind.Object:
                var dict = new Dictionary<string, object?>();
                foreach (var prop in element.EnumerateObject())
                {
                    dict[prop.Name] = ConvertJsonElementToPrimitive(prop.Value);
                }
                return dict;
            default:
                // Any other value kind is passed on as its raw JSON text rather than being
                // dropped.
                return element.GetRawText(); // Fallback for unknown types
        }
    }
}
