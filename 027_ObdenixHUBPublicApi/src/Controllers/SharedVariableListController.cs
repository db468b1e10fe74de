using System.Text.Json;
using Asp.Versioning;
using AutoMapper;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists.ExternalWebAPI;
using Obdenix.HUB.Public.Api.Models.Request.List;
using Obdenix.HUB.Public.Api.Models.Responses.List;
using Obdenix.HUB.Public.Api.Providers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using Obdenix.HUB.Web.Common.DTO;
using Obdenix.HUB.Public.Api.Core.Attributes;

namespace Obdenix.HUB.Public.Api.Controllers;

/// <summary>
/// Provides API endpoints for managing variable lists through the Obdenix Hub.
/// </summary>
[ApiVersion("1.0")]
[Route("v{version:apiVersion}/lists")]
[Tags("Lists")]
public class SharedVariableListController: BaseController
{
    private readonly ISharedVariableListService _sharedVariableListService;
    private readonly IUserGroupService _userGroupService;
    private readonly IMapper _mapper;

    /// <summary>
    /// Initializes a new instance of the <see cref="SharedVariableListController"/> class.
    /// </summary>
    /// <param name="sharedVariableListService">Service for managing shared variable lists.</param>
    /// <param name="sessionProvider">Provider for retrieving user session information.</param>
    /// <param name="userGroupService">Service for managing user groups and permissions.</param>
    /// <param name="mapper">Mapper for converting service results into response models.</param>
    public SharedVariableListController(ISharedVariableListService sharedVariableListService, ISessionProvider sessionProvider, IUserGroupService userGroupService, IMapper mapper)
    :base(sessionProvider)
    {
        _sharedVariableListService = sharedVariableListService;
        _userGroupService = userGroupService;
        _mapper = mapper;
    }

    /// <summary>
    /// Retrieves all shared variable lists within the user's group.
    /// </summary>
    /// <returns>A list of shared variable lists.</returns>
    /// <response code="200">Returns the list of variable lists.</response>
    /// <response code="500">Returns an error message if the retrieval fails.</response>
    [HttpGet]
    [McpEndpoint("get_lists", "Retrieves shared variable list", isReadonly: true)]
    [Authorize(Policy = "ReadLists")]
    public async Task<IActionResult> GetLists()
    {
        try
        {
            // Lists are looked up by the key resolved from the session's group id, not by the id
            // itself.
            var lists = await _userGroupService.GetUserGroupKey(UserGroupId);
            var result = await _sharedVariableListService.GetSharedVariableListsByUserGroupKeyAsync(lists);
            return Ok(result);
        }
        catch (Exception e)
        {
            // The full exception goes only to the log; the client sees just the fixed text below.
            Log.Error(e, "An error occurred while retrieving shared variable lists");
            return StatusCode(StatusCodes.Status500InternalServerError, "Failed to get variable lists!");
        }
    }

    /// <summary>
    /// This method is only used for better API user experience
    /// </summary>
    /// <param name="sqlScript">The request body containing the SQL command and the output format.</param>
    /// <returns>The variable list data selected by the SQL command.</returns>
    [HttpPost]
    [Route("list")]
    [Authorize(Policy = "ReadLists")]
    [McpEndpoint("get_list_by_sql", "Retrieves shared variable list by sql", isReadonly: true)]
    public async Task<ActionResult<ResponseResult>> GetListDataBySqlScript([FromBody] GetVariableListDataPlainSqlRequest sqlScript)
    {
        // There is no try/catch here, so a failure in the key lookup or the SQL query is not
        // turned into this controller's 500 message and propagates out of the action.
        var lists = await _userGroupService.GetUserGroupKey(UserGroupId);
        // The SQL text and format are passed to the service unchanged; the format also decides
        // below how the result is written.
        var data = await _sharedVariableListService.GetSharedVariableListDataByUserGroupKeyAsync(lists, sqlScript: sqlScript.Sql, format: sqlScript.Format);
        
        // CSV skips the ResponseResult wrapper: only the data value is written as text/csv, and a
        // null value gives an empty body. Any other format, including none, returns the whole
        // wrapper through Ok.
        if (string.Equals(sqlScript.Format, "csv", StringComparison.OrdinalIgnoreCase))
        {
            return Content(data.GetDataValue()?.ToString() ?? string.Empty, "text/csv");
        }
        
        return Ok(data);
    }

    /// <summary>
    /// Retrieves data from a specific shared variable list within the user's group with optional sorting, pagination, and formatting.
    /// </summary>
    /// <param name="param">The request parameters containing list name, sorting, pagination, and formatting options.</param>
    /// <returns>The requested variable list data based on the specified parameters.</returns>
    /// <response code="200">Returns the variable list data.</response>
    [HttpGet]
    [Route("list")]
    [Authorize(Policy = "ReadLists")]
    [McpEndpoint("get_list", "Retrieves shared variable list data with optional sorting, pagination, and formatting options", isReadonly: true)]
    public async Task<ActionResult<ResponseResult>> GetListData([FromQuery] GetVariableListDataRequest param)
    {
        var lists = await _userGroupService.GetUserGroupKey(UserGroupId);
        // These arguments are positional and must follow the service signature order; swapping
        // MaxRows and SkipRows would still compile if their types match.
        var data = await _sharedVariableListService.GetSharedVariableListDataByUserGroupKeyAsync(lists, param.Name, param.SortColumn, param.SortOrder, param.MaxRows, param.SkipRows, format: param.Format);

        // This is the same CSV rule as the SQL endpoint; keep the two in step.
        if (string.Equals(param.Format, "csv", StringComparison.OrdinalIgnoreCase))
        {
            return Content(data.GetDataValue()?.ToString() ?? string.Empty, "text/csv");
        }
        return Ok(data);
    }

    /// <summary>
    /// Retrieves all shared variable lists within the user's group.
    /// </summary>
    /// <returns>A list of shared variable lists.</returns>
    /// <response code="200">Returns the list of variable lists.</response>
    /// <response code="500">Returns an error message if the retrieval fails.</response>
    [HttpGet]
    [ApiVersion("2.0")]
    [Authorize(Policy = "ReadLists")]
    public async Task<IActionResult> GetListsV2()
    {
        // This has the same body as GetLists but is served only under version 2.0, so editing one
        // leaves the other unchanged.
        try
        {
            var lists = await _userGroupService.GetUserGroupKey(UserGroupId);
            var result = await _sharedVariableListService.GetSharedVariableListsByUserGroupKeyAsync(lists);
            return Ok(result);
        }
        catch (Exception e)
        {
            Log.Error(e, "An error occurred while retrieving shared variable lists");
            return StatusCode(StatusCodes.Status500InternalServerError, "Failed to get variable lists!");
        }
    }
    
    /// <summary>
    /// Adds a new record to a shared variable list identified by its name.
    /// </summary>
    /// <param name="request">The request body containing the name of the shared variable list and the data to insert.</param>
    /// <returns>An object containing the unique identifier of the newly added record.</returns>
    [HttpPost("items")]
    [Authorize(Policy = "WriteLists")]
    [McpEndpoint("add_list_record", "Adds a new list item to the shared variable list", isReadonly: false)]
    public async Task<IActionResult> AddListItem([FromBody] AddVariableListItemRequest request)
    {
        try
        {
            // Writes pass the group id directly, rather than the resolved group key used by the
            // read endpoints.
            var response = await _sharedVariableListService.AddVariableListItem(UserGroupId, request.ListName, request.Data);
            // Both branches answer 200. A response with errors is returned whole so the caller
            // sees them; only a clean one is reduced to its Data mapped to AddListItemResponse.
            return response.HasErrors ? Ok(response) : Ok(_mapper.Map<AddListItemResponse>(response.Data));
        }
        catch (Exception e)
        {
            Log.Error(e, "An error occurred while adding a list record");
            return StatusCode(StatusCodes.Status500InternalServerError, "Failed to add a record!");
        }
    }

    /// <summary>
    /// Updates a record in a shared variable list identified by its numeric index.
    /// </summary>
    /// <param name="request">The request body containing the list name, the zero-based numeric index (<c>RowId</c>)
    /// of the entry to update, and the new data.</param>
    [HttpPut("items")]
    [Authorize(Policy = "WriteLists")]
    [SuccessPostResult]
    [McpEndpoint("update_list_record", "Updates a shared variable list record", isReadonly: false)]
    public async Task<IActionResult> UpdateListItem([FromBody] UpdateVariableListItemRequest request)
    {
        try
        {
            // RowId is the zero-based position of the entry; the service result, errors included,
            // is returned through Ok.
            var response = await _sharedVariableListService.UpdateVariableListItem(UserGroupId, request.ListName, request.RowId, request.Data);
            return Ok(response);
        }
        catch (Exception e)
        {
          Log.Error(e, "An error occurred while updating a list record!");
          return StatusCode(StatusCodes.Status500InternalServerError, "Failed to update a list record!");
        }
    }

    /// <summary>
    /// Deletes a record from a shared variable list identified by its numeric index.
    /// </summary>
    /// <param name="request">The request body containing the list name and the zero-based numeric index (<c>RowId</c>)
    /// of the entry to delete.</param>
    [HttpDelete("items")]
    [Authorize(Policy = "WriteLists")]
    [SuccessPostResult]
    [McpEndpoint("delete_list_record", "Deletes a shared variable list record", isReadonly: false)]
    public async Task<IActionResult> DeleteListItem([FromBody] DeleteVariableListItemRequest request)
    {
        try
        {
            // The same RowId rule applies as for updating; the service result is returned
            // unchanged.
            var response = await _sharedVariableListService.DeleteVariableListItem(UserGroupId, request.ListName, request.RowId);
            return Ok(response);
        }
        catch (Exception e)
        {
            Log.Error(e, "An error occurred while updating a list record!");
            return StatusCode(StatusCodes.Status500InternalServerError, "Failed to update a list record!");
        }
    }
}
