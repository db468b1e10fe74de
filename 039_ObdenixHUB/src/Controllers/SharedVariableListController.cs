/*
 * An ASP.NET Core API controller that exposes shared variable lists over HTTP, and most of its
 * actions pass the bound request body to ISharedVariableListService and return the service's
 * ResponseResult as JSON. A few actions do more of their own work. SaveVariableListProperties
 * turns column default values from JsonElement into plain CLR values before saving. The data save
 * and cell update actions also hand over the hub's MQTT server address and port. Import buffers
 * the uploaded file and queues a background operation instead of importing inline. The exports
 * return either one file or a zip, depending on how many distinct list ids were asked for.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.BackgroundOperations;
using Obdenix.HUB.BLL.BackgroundOperations.Handlers;
using Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common.Attributes;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using System.IO;
using System.Text.Json;

namespace Obdenix.HUB.Controllers
{
    /// <summary>
    /// Gates every action in the controller on the Lists and Users access rights; how the two
    /// rights combine is decided inside the attribute.
    /// </summary>
    [HUBAuthorizeAttribute(accessRights: new AccessRightEnum[] { AccessRightEnum.Lists, AccessRightEnum.Users })]
    public class SharedVariableListController : BaseApiAuthController
    {
        // Service that does the list work behind every action here; the controller only shapes
        // requests and responses around it.
        private readonly ISharedVariableListService _sharedVariableListService;
        // Read at call time for its MQTT server address and port, which only the data save and
        // cell update actions use.
        private readonly IMqttHubServer _mqttHubServer;
        // Queue that import requests go to, so the upload request returns before the import has
        // run.
        private readonly IBackgroundOperationService _backgroundOperations;
        // The same session object handed to the base class, kept here because the import action
        // needs the current user and organization ids.
        private readonly IAuthSessionService _authSessionService;

        public SharedVariableListController(
           ISharedVariableListService sharedVariableListService,
           IAuthSessionService session,
           ISecurityService security,
           IMqttHubServer mqttServer,
           IBackgroundOperationService backgroundOperations,
           IHttpContextAccessor httpContextAccessor)
           : base(session, security)
        {
            _sharedVariableListService = sharedVariableListService;
            _mqttHubServer = mqttServer;
            _backgroundOperations = backgroundOperations;
            _authSessionService = session;
        }

        [HttpPost]
        public async Task<ActionResult<ResponseResult>> GetVariableLists([FromBody] GetVariableListsRequest request = null)
        {
            var result = await _sharedVariableListService.GetVariableListsAsync(request);
            return Json(result);
        }

        [HttpPost]
        public async Task<ActionResult<ResponseResult>> MoveListToGroup([FromBody] MoveListToGroupRequest request)
        {
            var result = await _sharedVariableListService.MoveListToGroupAsync(request);

            return Json(result);
        }

        [HttpPost]
        public async Task<ActionResult<ResponseResult>> CreateListGroup([FromBody] CreateListGroupRequest request)
        {
            var result = await _sharedVariableListService.CreateListGroupAsync(request);

            return Json(result);
        }

        [HttpPost]
        public async Task<ActionResult<ResponseResult>> GetVariableListData([FromBody] SharedVariableListGetDataRequest getParam)
        {
            var result = await _sharedVariableListService.GetVariableListDataAsync(getParam);

            return Json(result);
        }

        [HttpPost]
        public async Task<ActionResult<ResponseResult>> DeleteVariableList([FromBody] BulkDeleteVariableListsRequest request)
        {
            var result = await _sharedVariableListService.DeleteVariableListsAsync(request);
            return Json(result);
        }

        [HttpPost]
        public async Task<ActionResult<ResponseResult>> DeleteVariableListDataAll([FromBody] SharedVariableListBaseRequest getParam)
        {
            var result = await _sharedVariableListService.DeleteVariableListDataAll(getParam);
            return Json(result);
        }

        [HttpPost]
        public async Task<ActionResult<ResponseResult>> GetVariableListFilteredRowsCount([FromBody] SharedVariableListDataFilterRequest request)
        {
            var result = await _sharedVariableListService.GetVariableListFilteredRowsCountAsync(request);
            return Json(result);
        }

        [HttpPost]
        public async Task<ActionResult<ResponseResult>> DeleteVariableListDataByFilter([FromBody] SharedVariableListDataFilterRequest request)
        {
            ResponseResult result = await _sharedVariableListService.DeleteVariableListDataByFilterAsync(request);
            return Json(result);
        }

        [HttpPost]
        public async Task<ActionResult<ResponseResult>> SaveVariableListProperties([FromBody] SharedVariableListPropertiesSaveRequest saveParam)
        {
            // Without columns the action returns an error result straight away and never calls the
            // service.
            if(saveParam.Columns == null)
            {
                return new ResponseResult("There is no column specified.");
            }

            foreach (var c in saveParam.Columns)
            {
                // When the action's parameter is bound, System.Text.Json leaves an object-typed
                // default value as a JsonElement, and the cast relies on that.
                if (c.DefaultValue != null)
                {
                    JsonElement el = (JsonElement)c.DefaultValue;

                    // Maps the JSON kind to a CLR value so the service gets bool, string or double
                    // rather than a JsonElement: true stays true, "abc" becomes "abc", and arrays
                    // or objects become null.
                    if (el.ValueKind == JsonValueKind.True)
                    {
                        c.DefaultValue = true;

                    } else if(el.ValueKind == JsonValueKind.False)
                    {
                        c.DefaultValue = false;
                    }
                    else if (el.ValueKind == JsonValueKind.String)
                    {
                        c.DefaultValue = el.GetString();

                    } else if (el.ValueKind == JsonValueKind.Number)
                    {
                        // Every JSON number becomes a double, so a default of 42 arrives as 42.0
                        // and 1.5 stays 1.5.
                        c.DefaultValue = el.GetDouble();
                    }
                    else
                    {
                        c.DefaultValue = null;
                    }
                }
            }

            // The ResponseResult is returned directly and becomes the action result by implicit
            // conversion, not through Json(...).
            ResponseResult result = await _sharedVariableListService.SaveSharedVariableListPropertiesAsync(saveParam);

            return result;
        }

        [HttpPost]
        public async Task<ActionResult<ResponseResult>> SaveVariableListData([FromBody] SharedVariableListDataSaveRequest saveParam)
        {
            // Passes the MQTT host and port along with the rows, so the service needs them
            // alongside the data it saves.
            ResponseResult result = await _sharedVariableListService.SaveSharedVariableListDataAsync(saveParam, _mqttHubServer.MQTTServer, _mqttHubServer.MQTTServerPort);
            return result;
        }

        [HttpPost]
        public async Task<ActionResult<ResponseResult>> UpdateVariableListCell([FromBody] SharedVariableListCellUpdateRequest updateParams)
        {
            // Same MQTT host and port hand-off as the data save, here for a single cell update.
            ResponseResult result = await _sharedVariableListService.UpdateSharedVariableListCellAsync(updateParams, _mqttHubServer.MQTTServer, _mqttHubServer.MQTTServerPort);
            return result;
        }

        [HttpPost]
        [DisableRequestSizeLimit]
        public async Task<ActionResult<ResponseResult>> ImportSharedVariableListData([FromForm] IFormCollection formCollection)
        {
            // Expects at least one uploaded file and reads only the first; any other files in the
            // form are ignored.
            var file = formCollection.Files[0];

            // The whole file is buffered in memory, and ToArray copies the bytes into the request,
            // so the stream can be disposed when the method ends while the queued operation still
            // holds the data.
            using var memoryStream = new MemoryStream();
            await file.CopyToAsync(memoryStream);

            // Missing form fields come through as empty strings, and the mode value is lower-cased
            // before it reaches the request.
            var request = new ImportListRequest(
               memoryStream.ToArray(),
                file.ContentType,
                formCollection["name"].ToString(),
                formCollection["delimiter"].ToString(),
                formCollection["mode"].ToString().ToLower()
            );

            // Queued as a ListImport under the current user; when the session has no organization,
            // the type's default value is passed instead.
            var result = await _backgroundOperations.EnqueueAsync(
                request,
                BackgroundOperationType.ListImport,
                _authSessionService.UserID,
                _authSessionService.OrganizationID ?? default,
                request.Name
            );

            // If queuing fails, the error is returned as an error ResponseResult and no operation
            // id is given.
            if (result.Error != null)
            {
                return new ResponseResult(result.Error);
            }

            // Answers 202 Accepted with only the id of the queued operation, so the client gets a
            // handle to the import rather than its outcome.
            return Accepted(new ResponseResult<object>(null, null, new { result.OperationId }));
        }

        [HttpPost]
        public async Task<IActionResult> ExportSharedVariableList([FromBody] ExportSharedVariableListsRequest param)
        {
            try
            {
                // Duplicates are dropped first, so a request for [3, 3] counts as one id and gets
                // a single file rather than a zip; a null body or null id list leads to the 400
                // below.
                var ids = param?.SharedVariableListIDs?.Distinct().ToList();
                if(ids == null || ids.Count == 0)
                {
                    return BadRequest(new ResponseResult("No lists specified."));
                }

                // One distinct id gives that list's export as a raw file, and two or more give one
                // zip with all of them.
                if(ids.Count == 1)
                {
                    var singleResult = await _sharedVariableListService.ExportSharedVariableListAsync(ids[0]);

                    // A service error or missing data becomes a 400 that carries the service's
                    // errors.
                    if (singleResult.HasErrors || singleResult.Data == null)
                    {
                        return BadRequest(new ResponseResult(null, singleResult.Errors));
                    }

                    // Wraps the exported bytes in a stream for the file result, which writes it
                    // out and disposes it after the response.
                    Stream s = new MemoryStream(singleResult.Data);
                    return File(s, "application/octet-stream", "test");
                }

                var result = await _sharedVariableListService.ExportSharedVariableListsAsZipAsync(ids);

                if (result.HasErrors || result.Data == null)
                {
                    return BadRequest(new ResponseResult(null, result.Errors));
                }

                Stream file = new MemoryStream(result.Data);
                return File(file, "application/zip", "lists-structure-export.zip");
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are logged through Serilog's static logger and returned as
                // a 500 with the exception message.
                Log.Error(ex, ex.Message);
                return StatusCode(500, new ResponseResult(ex.Message));
            }
        }

        [HttpPost]
        public async Task<IActionResult> ExportSharedVariableListContent([FromBody] ExportSharedVariableListsRequest param)
        {
            try
            {
                // Same id rules as the structure export: duplicates are removed, and an empty or
                // missing list of ids gives a 400.
                var ids = param?.SharedVariableListIDs?.Distinct().ToList();
                if(ids == null || ids.Count == 0)
                {
                    return BadRequest(new ResponseResult("No lists specified."));
                }

                if(ids.Count == 1)
                {
                    // Exports a single list's content and sends it as CSV, while several ids go
                    // through the zip export below.
                    var singleResult = await _sharedVariableListService.ExportSharedVariableListContentAsync(ids[0]);

                    if (singleResult.HasErrors || singleResult.Data == null)
                    {
                        return BadRequest(new ResponseResult(null, singleResult.Errors));
                    }

                    Stream s = new MemoryStream(singleResult.Data);
                    return File(s, "text/csv", "test");
                }

                var result = await _sharedVariableListService.ExportSharedVariableListsContentAsZipAsync(ids);

                if (result.HasErrors || result.Data == null)
                {
                    return BadRequest(new ResponseResult(null, result.Errors));
                }

                Stream file = new MemoryStream(result.Data);
                return File(file, "application/zip", "lists-export.zip");
            }
            catch (Exception ex)
            {
                // As in the structure export, any exception becomes a logged 500 with the
                // exception message.
                Log.Error(ex, ex.Message);
                return StatusCode(500, new ResponseResult(ex.Message));
            }
        }

        [HttpPost]
        public async Task<IActionResult> ExportHubFlowOutputList([FromBody] Obdenix.HUB.BLL.DTO.Request.SharedVariableLists.HubFlowOutputListUserGroupRequest param)
        {
            try
            {
                // A zero or negative list id is rejected with a bare 400 before the service is
                // called.
                if (param.HubFlowOutputListId <= 0)
                {
                    return BadRequest();
                }

                // The user group id is passed through unchanged, whatever its value.
                var result = await _sharedVariableListService.ExportHubFlowOutputListAsync(param.HubFlowOutputListId, param.UserGroupId);

                if (result.HasErrors)
                {
                    // Service errors are sent as the 400 body on their own, not wrapped in a
                    // ResponseResult.
                    return BadRequest(result.Errors);
                }

                Stream file = new MemoryStream(result.Data);

                string fileName = $"export.csv";

                return File(file, "text/csv", fileName);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                // Unlike the other two exports, an exception here comes back as plain text content
                // with the message, not as a 500 status.
                return Content(ex.Message);
            }
        }

        public async Task<ActionResult<ResponseResult>> GetUserGroupListPermissions([FromBody] SharedVariableListUserGroupRequest param)
        {
            ResponseResult result = null;

            try
            {
                // Any exception is turned into an error ResponseResult, so the caller always gets
                // a JSON result and never an unhandled failure.
                result = await _sharedVariableListService.GetVariableListPermissionsAsync(param.SharedVariableListID, param.UserGroupId, false);
            }
            catch(Exception ex)
            {
                result = new ResponseResult(ex.Message);
                Log.Error(ex.Message);
            }

            return Json(result);
        }

        public async Task<IActionResult> SaveListPermissions([FromBody] SharedVariableListPermissionsRequest viewModel)
        {
            // The whole permissions view model goes to the service, and its ResponseResult is
            // returned as JSON.
            ResponseResult result = await _sharedVariableListService.SaveVariableListPermissionsAsync(viewModel);

            return Json(result);
        }

        public async Task<IActionResult> OptimizeColumnLength([FromBody] OptimizeColumnLengthRequest viewModel)
        {
            // Returns the service's integer result for the given list and column, wrapped in a
            // typed ResponseResult.
            ResponseResult<int> result = await _sharedVariableListService.OptimizeColumnLengthAsync(viewModel.SharedVariableListID, viewModel.ColumnName);

            return Json(result);
        }

        public async Task<IActionResult> UpdateColumnWidth([FromBody] ResizeColumnRequest viewModel)
        {
            // The layout and preference updates from here to column visibility return an empty 200
            // once the service call finishes, and any exception from the service is left for the
            // framework to handle.
            await _sharedVariableListService.UpdateColumnWidthAsync(viewModel);

            return Ok();
        }

        public async Task<IActionResult> UpdateColumnIndices([FromBody] ReorderColumnsRequest viewModel)
        {
            await _sharedVariableListService.UpdateColumnIndicesAsync(viewModel);

            return Ok();
        }

        public async Task<IActionResult> UpdateSorting([FromBody] SortRequest viewModel)
        {
            // Stores the sorting choice through the service, and the client only gets the empty
            // 200.
            await _sharedVariableListService.UpdateSortingAsync(viewModel);

            return Ok();
        }

        public async Task<IActionResult> UpdateRowsPerPage([FromBody] RowsPerPageRequest viewModel)
        {
            await _sharedVariableListService.UpdateRowsPerPageAsync(viewModel);

            return Ok();
        }

        public async Task<IActionResult> UpdateFilter([FromBody] FilterRequest viewModel)
        {
            // Stores the filter through the service; no data is sent back.
            await _sharedVariableListService.UpdateFilterAsync(viewModel);

            return Ok();
        }

        public async Task<IActionResult> UpdateColumnVisibility([FromBody] SharedVariableListMetaDataRequest viewModel)
        {
            await _sharedVariableListService.UpdateColumnVisibilityAsync(viewModel);

            return Ok();
        }

        public async Task<ActionResult<ResponseResult>> GetListMetaData([FromBody] SharedVariableListUserGroupRequest param)
        {
            ResponseResult result = null;

            try
            {
                // An exception becomes an error ResponseResult here, so the result can be null
                // only when the service itself returns null.
                result = await _sharedVariableListService.GetListMetaDataAsync(param.SharedVariableListID, param.UserGroupId);
            }
            catch(Exception ex)
            {
                Log.Error(ex.Message);
                result = new ResponseResult(ex.Message);
            }

            if(result == null)
            {
                // A null service result is treated as no access and answered with 403.
                return StatusCode(403);
            }

            return Json(result);
        }

        [HttpPost]
        public async Task<ActionResult<ResponseResult>> GetListColumnNames([FromBody] SharedVariableListUserGroupRequest param)
        {
            // Reads the column names for the given list and user group; the service decides what
            // that group may see.
            ResponseResult result = await _sharedVariableListService.GetSharedVariableListColumnNamesAsync(param.SharedVariableListID, param.UserGroupId);

            return Json(result);
        }

        [HttpPost]
        public async Task<ActionResult<ResponseResult>> GetColumnMaxCharLengths([FromBody] SharedVariableListUserGroupRequest param)
        {
            // Returns the service's maximum character lengths per column for the list and user
            // group as JSON.
            ResponseResult result = await _sharedVariableListService.GetColumnMaxCharLengthsAsync(param.SharedVariableListID, param.UserGroupId);

            return Json(result);
        }

        [HttpPost]
        public async Task<ActionResult<ResponseResult>> GetIndexedColumns([FromBody] SharedVariableListUserGroupRequest param)
        {
            // Returns the list's indexed columns as reported by the service, as JSON.
            ResponseResult result = await _sharedVariableListService.GetIndexedColumnsAsync(param.SharedVariableListID, param.UserGroupId);

            return Json(result);
        }

        [HttpPost]
        public async Task<ActionResult<ResponseResult>> GetListInfoById([FromBody] SharedVariableListUserGroupRequest param)
        {
            // Returns list details for the id and user group, wrapped in the service's
            // ResponseResult.
            ResponseResult result = await _sharedVariableListService.GetListInfoByIdAsync(param.SharedVariableListID, param.UserGroupId);

            return Json(result);
        }

        public async Task<IActionResult> DeleteUserSettings([FromBody] Obdenix.HUB.BLL.DTO.Request.SharedVariableLists.SharedVariableListBaseRequest param)
        {
            // A missing list id is reported through Json(...) with an error ResponseResult rather
            // than BadRequest, so the HTTP status comes from the JSON result.
            if (!param.SharedVariableListID.HasValue)
            {
                return Json(new ResponseResult("SharedVariableListID must not be null.", null, 400));
            }

            // Clears the stored user settings for that list through the service, then sends an
            // empty 200.
            await _sharedVariableListService.RemoveAllListUserSettingsAsync(param.SharedVariableListID.Value);

            return Ok();
        }

        public async Task<ActionResult<ResponseResult>> GetListsPermissions([FromBody] Obdenix.HUB.BLL.DTO.Request.SharedVariableLists.UserGroupRequest param)
        {
            ResponseResult result = null;

            try
            {
                // Reads permissions across lists for the given user group, and an exception here
                // becomes an error result.
                result = await _sharedVariableListService.GetListsPermissionsAsync(param.UserGroupId);
            }
            catch(Exception ex)
            {
                Log.Error(ex.Message);
                result = new ResponseResult(ex.Message);
            }

            if(result == null)
            {
                // As in GetListMetaData, a null result from the service becomes a 403.
                return StatusCode(403);
            }

            return Json(result);
        }
    }
}
