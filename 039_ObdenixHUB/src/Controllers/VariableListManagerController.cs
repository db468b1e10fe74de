/*
 * Serves a user group's shared variable lists and flow output lists, scoping every service call by
 * the UserGroupKey inherited from BaseApiUserGroupAuthController. The read actions accept GET or
 * POST, bind name, order and row limit as parameters, and pass the raw request body on as a plain
 * string. Create and update take typed bodies, delete takes the name from the query string, and
 * every action returns the service result through Json(...).
 */
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.ExternalWebAPI;
using Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;
using Obdenix.HUB.Data;
using Obdenix.HUB.Web.Common.DTO;
using Microsoft.AspNetCore.Mvc;

namespace Obdenix.HUB.Controllers;

public class VariableListManagerController : BaseApiUserGroupAuthController
{
    private readonly ISharedVariableListService _sharedVariableListService;
    private readonly IFlowManagementService _flowManagementService;

    /// <summary>
    /// handler becomes the variable-list service; the database is only handed to the base
    /// constructor.
    /// </summary>
    public VariableListManagerController(
        ISharedVariableListService handler,
        IObdenixHUBDatabase obdenixDatabase,
        IFlowManagementService flowManagementService
    ) : base(obdenixDatabase)
    {
        _sharedVariableListService = handler;
        _flowManagementService = flowManagementService;
    }

    [HttpGet]
    public async Task<ActionResult<ResponseResult>> GetVariableLists()
    {
        ResponseResult response = await _sharedVariableListService.GetSharedVariableListsByUserGroupKeyAsync(UserGroupKey);
        return Json(response);
    }

    [HttpPost]
    [HttpGet]
    public async Task<ActionResult<ResponseResult>> GetVariableListData(string name, bool isAscendingOrder, int? maxRows)
    {
        string requestBody = "";
        // Disposing the StreamReader also disposes the request body stream, so the body is read
        // once here and not again later in the request.
        using (var reader = new StreamReader(HttpContext.Request.Body))
        {
            requestBody = await reader.ReadToEndAsync();
        }
        
        // maxRows may be null; it and isAscendingOrder reach the service untouched, together with
        // the body text.
        ResponseResult response = await _sharedVariableListService.GetSharedVariableListDataByUserGroupKeyAsync(UserGroupKey, name, isAscendingOrder, maxRows, requestBody);

        return Json(response);
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> SaveVariableListData()
    {
        using (var reader = new StreamReader(HttpContext.Request.Body))
        {
            var requestBody = await reader.ReadToEndAsync();
            // The service call runs inside the using block, while the reader is still open; only
            // the text is handed on.
            ResponseResult response = await _sharedVariableListService.SaveSharedVariableListDataByUserGroupKeyAsync(UserGroupKey, requestBody);

            return Json(response);
        }
    }

    [HttpPost]
    [HttpGet]
    public async Task<ActionResult<ResponseResult>> GetHubFlowOutputListData(string name, bool isAscendingOrder, int? maxRows)
    {
        string requestBody;
        using (var reader = new StreamReader(HttpContext.Request.Body))
        {
            requestBody = await reader.ReadToEndAsync();
        }

        // Goes to the flow management service instead of the variable-list one, with null in the
        // argument after the list name.
        ResponseResult response = await _flowManagementService.GetFlowListDataByUserGroupKeyAsync(UserGroupKey, name,null, isAscendingOrder, maxRows, requestBody);

        return Json(response);
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> CreateVariableList([FromBody] CreateVariableListRequest request)
    {
        ResponseResult response = await _sharedVariableListService.CreateVariableListByUserGroupKeyAsync(UserGroupKey, request);

        return Json(response);
    }

    [HttpPost]
    public async Task<ActionResult<ResponseResult>> UpdateVariableList([FromBody] UpdateVariableListRequest request)
    {
        ResponseResult response = await _sharedVariableListService.UpdateVariableListByUserGroupKeyAsync(UserGroupKey, request);

        return Json(response);
    }

    [HttpDelete]
    public async Task<ActionResult<ResponseResult>> DeleteVariableList([FromQuery] string name)
    {
        ResponseResult response = await _sharedVariableListService.DeleteVariableListByUserGroupKeyAsync(UserGroupKey, name);

        return Json(response);
    }
}
