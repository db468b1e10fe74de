/*
 * Exposes flow project and shared variable list operations as POST endpoints. Each endpoint
 * forwards any request body to the flow management service and serializes the returned result as
 * JSON. HUBAuthorize with the Users and FlowUse rights is declared on the class and repeated on
 * every action. The project endpoints list, start, stop, rename and delete projects, read flow
 * details and logs, and download project files. The list endpoints read list data and metadata and
 * store per-list view settings such as column widths, column order, sorting, rows per page,
 * filters and visibility. This class enforces no call order, and any state lives behind the
 * service.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.HubFlows;
using Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;
using Obdenix.HUB.BLL.DTO.Response.HubFlows;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common.Attributes;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Obdenix.HUB.Controllers;

[HUBAuthorize( new[]
               {
                   AccessRightEnum.Users,
                   AccessRightEnum.FlowUse
               } )]
public class FlowController : BaseApiAuthController
{
    // This single service backs every action in the controller.
    private readonly IFlowManagementService _flowService;

    // The session and security services go straight to the base controller, and only the flow
    // service is kept here.
    public FlowController(IFlowManagementService flowService,
                          IAuthSessionService session,
                          ISecurityService security) : base( session,
                                                             security )
    {
        _flowService = flowService;
    }

    /// <summary>
    /// Returns list of Flow Projects. Used for Flow Project page.
    /// </summary>
    /// <returns>
    /// List of HubFlowProject for the UserGroupKey
    /// </returns>

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<ActionResult<ResponseResult>> GetFlowProjects()
    {
        // The service call takes no arguments, so any selection by user group is decided inside
        // the service.
        ResponseResult<List<HubFlowProjectResponse>> result;

        result =
            await _flowService.GetFlowProjectsAsync();

        return Json( result );
    }

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<ActionResult<ResponseResult>> IsFlowRunning(
        [FromBody] string applicationId,
        string flowId )
    {
        // This is a synchronous service check on the application id from the body, and its result
        // is wrapped in JSON like the other actions.
        ResponseResult result =
            _flowService.IsFlowRunning( applicationId );


        return Json( result );
    }

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<ActionResult<ResponseResult>> StartFlowManually(
        [FromBody] HubFlowTriggerRequest param )
    {
        // The trigger request body is handed to the service unchanged.
        ResponseResult result =
            await _flowService.StartFlowManuallyAsync( param );

        return Json( result );
    }

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<IActionResult> DownloadFlowProjectFile(
        [FromBody] HubFlowProjectRequest param )
    {
        try
        {
            // The service returns a tuple of the download name with its extension and the file
            // bytes, and the bytes are sent as application/zip.
            var (fileNameWithExtension,
                flowProjectFile) =
                await _flowService.DownloadFlowProjectFileAsync( param );

            return File( flowProjectFile,
                         "application/zip",
                         fileNameWithExtension );
        }
        catch ( Exception error )
        {
            // The full exception is logged, but the client receives only a fixed 500 message and
            // never the exception text.
            Log.Error( error, "Error downloading Hub flow project file." );
            return StatusCode( StatusCodes.Status500InternalServerError,
                               "Error downloading Hub flow project file." );
        }
    }


    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<ActionResult<ResponseResult>> DeleteFlowProject(
        [FromBody] HubFlowProjectRequest param )
    {
        // Success or failure of the deletion is reported through the ResponseResult body, not
        // through the HTTP status.
        ResponseResult result =
            await _flowService.DeleteFlowProjectAsync( param );

        return Json( result );
    }

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<ActionResult<ResponseResult>> RenameFlowProject(
        [FromBody] HubFlowProjectRenameRequest param )
    {
        // The whole rename request is forwarded, and this action adds no checks of its own.
        ResponseResult result =
            await _flowService.RenameFlowProjectAsync( param );

        return Json( result );
    }

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<ActionResult<ResponseResult>> DeleteFlowProjectLogFiles(
        [FromBody] HubFlowProjectRequest param )
    {
        // This takes the same request shape as project deletion but calls the service's log-file
        // deletion instead.
        ResponseResult result =
            await _flowService.DeleteFlowProjectLogFilesAsync( param );

        return Json( result );
    }

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<ActionResult<ResponseResult>> StartFlowProject(
        [FromBody] HubFlowProjectRequest param )
    {
        // Only ApplicationId from the body reaches the service, while the delete and rename
        // actions pass the whole request.
        ResponseResult result =
            await _flowService.StartFlowProjectAsync( param.ApplicationId );

        return Json( result );
    }

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<ActionResult<ResponseResult>> StopFlowProject(
        [FromBody] HubFlowProjectRequest param )
    {
        // As with start, only ApplicationId is taken from the request.
        ResponseResult result =
            await _flowService.StopFlowProjectAsync( param.ApplicationId );

        return Json( result );
    }

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<ActionResult<ResponseResult>> GetFlowDetails(
        [FromBody] HubFlowRequest param )
    {
        // Details and logs both take a HubFlowRequest and return typed response wrappers
        // serialized the same way.
        ResponseResult<HubFlowDetailsResponse> result =
            await _flowService.GetFlowDetailsAsync( param );

        return Json( result );
    }

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<ActionResult<ResponseResult>> GetFlowLogs(
        [FromBody] HubFlowRequest param )
    {
        ResponseResult<HubFlowLogResponse> result =
            await _flowService.GetHubFlowLogsAsync( param );

        return Json( result );
    }

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<ActionResult<ResponseResult>> GetFlowLists()
    {
        // There is no request body, so the service alone decides which lists are returned.
        ResponseResult result =
            await _flowService.GetFlowListsAsync();

        return Json( result );
    }

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<ActionResult<ResponseResult>> GetFlowListData(
        [FromBody] SharedVariableListGetDataRequest getParam )
    {
        // The data request, including any paging or filter fields it carries, is passed to the
        // service as is.
        ResponseResult result =
            await _flowService.GetFlowListDataAsync( getParam );

        return Json( result );
    }

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<ActionResult<ResponseResult>> GetFlowListMetaData(
        [FromBody]
        SharedVariableListUserGroupRequest param )
    {
        // The result starts as null so that a null from the service can be told apart from a
        // caught error.
        ResponseResult result = null;

        try
        {
            // Both the list ID and the user group ID come from the request body.
            result = await _flowService.GetFlowListMetaDataAsync( param.SharedVariableListID,
                                                                  param.UserGroupId );
        }
        catch ( Exception error )
        {
            // Only the message is logged, not the exception object, and the client then gets a
            // ResponseResult built from that same message.
            Log.Error( error.Message );
            result = new( error.Message );
        }


        // Only a service call that returned null can reach this branch, because the catch always
        // sets a result; that case is answered with 403.
        if ( result is null )
        {
            return StatusCode( StatusCodes.Status403Forbidden );
        }

        return Json( result );
    }

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<ActionResult<ResponseResult>> DeleteHubFlowListDataAll(
        [FromBody] SharedVariableListBaseRequest getParam )
    {
        // All data of the list is deleted in one call, and the result is returned as JSON like the
        // read actions.
        ResponseResult result =
            await _flowService.DeleteHubFlowListDataAll( getParam );

        return Json( result );
    }

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<IActionResult> UpdateColumnWidth(
        [FromBody]
        ResizeColumnRequest viewModel )
    {
        // The settings actions that follow return an empty 200 on success. They do not catch
        // service exceptions, which therefore reach the framework's error handling.
        await _flowService.UpdateColumnWidthAsync( viewModel );
        return Ok();
    }

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<IActionResult> UpdateColumnIndices(
        [FromBody]
        ReorderColumnsRequest viewModel )
    {
        // The new column order is stored by the service, and nothing is echoed back to the client.
        await _flowService.UpdateColumnIndicesAsync( viewModel );
        return Ok();
    }

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<IActionResult> UpdateSorting([FromBody] SortRequest viewModel)
    {
        // The sort request is stored by the service as it arrives.
        await _flowService.UpdateSortingAsync( viewModel );
        return Ok();
    }

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<IActionResult> UpdateRowsPerPage([FromBody] RowsPerPageRequest viewModel)
    {
        // The chosen page size is stored by the service, with no range check in this action.
        await _flowService.UpdateRowsPerPageAsync( viewModel );
        return Ok();
    }

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<IActionResult> UpdateFilter([FromBody] FilterRequest viewModel)
    {
        // The filter request is passed through unchanged.
        await _flowService.UpdateFilterAsync( viewModel );
        return Ok();
    }

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<IActionResult> UpdateColumnVisibility([FromBody] SharedVariableListMetaDataRequest viewModel)
    {
        // Column visibility is sent through the metadata request type instead of a dedicated
        // request.
        await _flowService.UpdateColumnVisibilityAsync( viewModel );
        return Ok();
    }

    [HttpPost]
    [HUBAuthorize( new[]
                   {
                       AccessRightEnum.FlowUse,
                       AccessRightEnum.Users
                   } )]
    public async Task<IActionResult> DeleteUserSettings([FromBody] SharedVariableListBaseRequest param) {
        // A missing list ID is answered with a ResponseResult whose status field is 400,
        // serialized like the other JSON replies.
        if ( param.SharedVariableListID is null ) {
            return Json( new ResponseResult(
                             "SharedVariableListID must not be null.",
                             null,
                             StatusCodes.Status400BadRequest ) );
        }

        // The null check above guarantees that .Value is present here, and every user setting
        // stored for that list is removed.
        await _flowService.RemoveAllListUserSettingsAsync( param.SharedVariableListID.Value );
        return Ok();
    }
}
