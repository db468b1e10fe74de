using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.WebRuntime;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common.Attributes;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.Controllers
{
    /// <summary>
    /// Both class and action attributes list the same two rights, so every action here is gated by
    /// them; changing one without the other leaves the stricter rule in force only where both
    /// apply.
    /// </summary>
    [HUBAuthorize(new[] { AccessRightEnum.Admin, AccessRightEnum.Settings })]
    public class WebRuntimeController : BaseApiAuthController
    {
        private readonly IWebRuntimeService _webRuntimeService;

        public WebRuntimeController(IWebRuntimeService webRuntimeService, IAuthSessionService session, ISecurityService security) : base(session, security)
        {
            _webRuntimeService = webRuntimeService;
        }

        #region Endpoints

        /// <summary>
        /// Every endpoint is POST, including the read-only ones, so request parameters always
        /// travel in a JSON body and clients must never switch these to GET.
        /// </summary>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> GetWebRuntimes()
        {
            // The service result is passed through unchanged; any failure state or status inside
            // it is serialized with a normal success response rather than mapped to an HTTP error
            // code.
            var result = await _webRuntimeService.GetWebRuntimesAsync();

            // Json wraps the service result as is, so the response shape is defined entirely by
            // the service and callers rely on that contract.
            return Json(result);
        }

        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> GetWebRuntimeSourceFiles()
        {
            var result = await _webRuntimeService.GetSourceFilesAsync();

            return Json(result);
        }

        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> CreateFromFile([FromBody] WebRuntimeCreateRequest param)
        {
            // Creation takes only the stored file's head identifier; the runtime is built from a
            // file already uploaded elsewhere.
            var result = await _webRuntimeService.CreateFromFileAsync(param.FileManagementBlobHeadId);

            return Json(result);
        }

        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> CreateWebRuntimeInstance([FromBody] WebRuntimeProjectRequest param)
        {
            // Instances are created under an application identified by ApplicationId, not by
            // instance id.
            var result = await _webRuntimeService.CreateInstanceAsync(param.ApplicationId);

            return Json(result);
        }

        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> StartWebRuntimeInstance([FromBody] WebRuntimeInstanceRequest param)
        {
            // Start, stop, delete and the instance rename all take InstanceId from the shared
            // request type, so adding a field there affects all of them.
            var result = await _webRuntimeService.StartInstanceAsync(param.InstanceId);

            return Json(result);
        }

        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> StopWebRuntimeInstance([FromBody] WebRuntimeInstanceRequest param)
        {
            var result = await _webRuntimeService.StopInstanceAsync(param.InstanceId);

            return Json(result);
        }

        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> DeleteWebRuntimeInstance([FromBody] WebRuntimeInstanceRequest param)
        {
            var result = await _webRuntimeService.DeleteInstanceAsync(param.InstanceId);

            return Json(result);
        }

        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> DeleteWebRuntime([FromBody] WebRuntimeProjectRequest param)
        {
            // Deleting takes the application id, so it acts on the whole runtime rather than one
            // instance.
            var result = await _webRuntimeService.DeleteAsync(param.ApplicationId);

            return Json(result);
        }

        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> UpdateWebRuntimeToCurrentFileVersion([FromBody] WebRuntimeProjectRequest param)
        {
            // Only the application id is sent; the service decides which file version counts as
            // current.
            var result = await _webRuntimeService.UpdateToCurrentFileVersionAsync(param.ApplicationId);

            return Json(result);
        }

        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> RenameWebRuntime([FromBody] WebRuntimeRenameRequest param)
        {
            // The name is forwarded without validation here, so empty or duplicate names are left
            // for the service to accept or reject.
            var result = await _webRuntimeService.RenameAsync(param.ApplicationId, param.Name);

            return Json(result);
        }

        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> RenameWebRuntimeInstance([FromBody] WebRuntimeInstanceRenameRequest param)
        {
            var result = await _webRuntimeService.RenameInstanceAsync(param.InstanceId, param.Name);

            return Json(result);
        }

        #endregion

        #region WebRuntime customization endpoints
        /// <summary>
        /// Gets client device information associated with a specific web runtime instance.
        /// </summary>
        /// <param name="param">Request containing the unique identifier of the web runtime instance</param>
        /// <returns>A ResponseResult containing a WebRuntimeInstanceClientsResponse object.</returns>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> GetWebRuntimeInstanceClients([FromBody] WebRuntimeInstanceRequest param)
        {
            // Reads the client list; FindWebRuntimeInstanceClients is the call that refreshes it.
            var result = await _webRuntimeService.GetInstanceClientsAsync(param.InstanceId);

            return Json(result);
        }

        /// <summary>
        /// Retrieves web runtime license usage statistics.
        /// </summary>
        /// <returns>A ResponseResult containing a WebRuntimeLicenseUsageResponse object.</returns>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> GetWebRuntimeLicenseUsage()
        {
            var result = await _webRuntimeService.GetLicenseUsageAsync();

            return Json(result);
        }

        /// <summary>
        /// Gets all web runtime deployment devices (device registrations).
        /// </summary>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> GetWebRuntimeDevices()
        {
            var result = await _webRuntimeService.GetDevicesAsync();

            return Json(result);
        }

        /// <summary>
        /// Sets the licensed state for a web runtime deployment device.
        /// </summary>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> SetWebRuntimeDeviceLicense([FromBody] WebRuntimeDeviceLicenseRequest param)
        {
            // Licensing is set per deployment device, not per instance, so it applies across every
            // instance that device connects to.
            var result = await _webRuntimeService.SetDeviceLicenseAsync(param.DeviceId, param.Licensed);

            return Json(result);
        }

        /// <summary>
        /// Renames a web runtime deployment device.
        /// </summary>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> RenameWebRuntimeDevice([FromBody] WebRuntimeDeviceRenameRequest param)
        {
            var result = await _webRuntimeService.RenameDeviceAsync(param.DeviceId, param.Name);

            return Json(result);
        }

        /// <summary>
        /// Finds and refreshes client information for a web runtime instance.
        /// </summary>
        /// <param name="param">The request containing the web runtime instance ID to find clients for</param>
        /// <returns>A response indicating success or failure of the refresh operation</returns>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> FindWebRuntimeInstanceClients([FromBody] WebRuntimeInstanceRequest param)
        {
            // Triggers a refresh of client information rather than just reading it, so repeated
            // calls may cause repeated work in the service.
            var result = await _webRuntimeService.FindInstanceClientsAsync(param.InstanceId);

            return Json(result);
        }

        /// <summary>
        /// Updates the display name for a specific client device in a web runtime instance.
        /// </summary>
        /// <param name="param">The client rename request containing instance id, device id and new name.</param>
        /// <returns>A response indicating success or failure of the rename operation.</returns>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> RenameWebRuntimeInstanceClient([FromBody] WebRuntimeClientRenameRequest param)
        {
            // A client is addressed by both instance and device id, so the same device may carry
            // different names in different instances.
            var result = await _webRuntimeService.RenameInstanceClientAsync(param.InstanceId, param.DeviceId, param.Name);

            return Json(result);
        }

        /// <summary>
        /// Gets distributed resources for a specific web runtime instance.
        /// </summary>
        /// <param name="param">Contains the web runtime instance ID to get resources for.</param>
        /// <returns>ResponseResult containing a WebRuntimeInstanceResourcesResponse object.</returns>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> GetWebRuntimeInstanceResources([FromBody] WebRuntimeInstanceRequest param)
        {
            var result = await _webRuntimeService.GetInstanceResourcesAsync(param.InstanceId);

            return Json(result);
        }

        /// <summary>
        /// Gets log entries for a specific web runtime instance.
        /// </summary>
        /// <param name="param">Contains the web runtime instance ID to get logs for.</param>
        /// <returns>ResponseResult containing a WebRuntimeInstanceLogsResponse object.</returns>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> GetWebRuntimeInstanceLogs([FromBody] WebRuntimeInstanceRequest param)
        {
            var result = await _webRuntimeService.GetInstanceLogsAsync(param.InstanceId);

            return Json(result);
        }

        /// <summary>
        /// Exports web runtime instance logs for download.
        /// </summary>
        /// <param name="param">Contains the web runtime instance ID and export format type.</param>
        /// <returns>Returns a file download with the logs.</returns>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<IActionResult> ExportWebRuntimeInstanceLogs([FromBody] WebRuntimeExportLogsRequest param)
        {
            var result = await _webRuntimeService.ExportInstanceLogsAsync(param);
            
            // A null payload is the only failure signal checked here; the status code comes from
            // the service result, defaulting to 500 when it carries none, so the client gets a
            // bare status with no JSON body.
            if (result.Data == null)
            {
                return StatusCode(result.StatusCode ?? StatusCodes.Status500InternalServerError);
            }
            
            // The content type is fixed to UTF-8 plain text whatever export format the request
            // names, and no download name is passed, so the browser picks its own.
            return File(result.Data, "text/plain; charset=utf-8"); // NOTE: There is never a filename.
        }

        /// <summary>
        /// Clears all logs for a specific web runtime instance.
        /// </summary>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> ClearWebRuntimeInstanceLogs([FromBody] WebRuntimeInstanceRequest param)
        {
            var result = await _webRuntimeService.ClearInstanceLogsAsync(param.InstanceId);

            return Json(result);
        }

        /// <summary>
        /// Gets defined variables for a specific web runtime instance.
        /// </summary>
        /// <param name="param">Contains the web runtime instance ID to get defined variables for.</param>
        /// <returns>ResponseResult containing a BoxUploadDefinedVariablesResponse object.</returns>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> GetWebRuntimeInstanceVariables([FromBody] WebRuntimeInstanceRequest param)
        {
            var result = await _webRuntimeService.GetInstanceVariablesAsync(param.InstanceId);

            return Json(result);
        }

        /// <summary>
        /// Sets defined variables for a specific web runtime instance.
        /// </summary>
        /// <param name="param">Contains the web runtime instance ID and variables to set.</param>
        /// <returns>A response indicating success or failure of the operation.</returns>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> SetWebRuntimeInstanceVariables([FromBody] WebRuntimeInstanceVariablesRequest param)
        {
            // The variables collection is passed straight to the service; whether it replaces or
            // merges the existing set is decided there.
            var result = await _webRuntimeService.SetInstanceVariablesAsync(param.InstanceId, param.UploadDefinedVariables);

            return Json(result);
        }

        /// <summary>
        /// Gets access control configuration for a specific web runtime instance.
        /// </summary>
        /// <param name="param">Contains the web runtime instance ID to get access information for.</param>
        /// <returns>ResponseResult containing a WebRuntimeInstanceAccessResponse object.</returns>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> GetWebRuntimeInstanceAccess([FromBody] WebRuntimeInstanceRequest param)
        {
            var result = await _webRuntimeService.GetInstanceAccessAsync(param.InstanceId);

            return Json(result);
        }

        /// <summary>
        /// Sets access control configuration for a specific web runtime instance.
        /// </summary>
        /// <param name="param">Contains the web runtime instance ID and enabled state for access control.</param>
        /// <returns>ResponseResult containing the updated access control information.</returns>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> SetWebRuntimeInstanceAccessControl([FromBody] WebRuntimeInstanceAccessRequest param)
        {
            // Only the enabled flag is sent; the access code itself is changed only through the
            // regenerate endpoint.
            var result = await _webRuntimeService.SetInstanceAccessControlAsync(param.InstanceId, param.Enabled);

            return Json(result);
        }

        /// <summary>
        /// Generates a new access code for a specific web runtime instance.
        /// </summary>
        /// <param name="param">Contains the web runtime instance ID to regenerate access code for.</param>
        /// <returns>ResponseResult containing access information with the new access code.</returns>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> RegenerateWebRuntimeInstanceAccessCode([FromBody] WebRuntimeInstanceRequest param)
        {
            // Regenerating replaces the code, so clients holding the old code need the new one
            // returned in this response.
            var result = await _webRuntimeService.RegenerateInstanceAccessCodeAsync(param.InstanceId);

            return Json(result);
        }

        /// <summary>
        /// Returns the current overview page layout state for the Web Runtime page.
        /// </summary>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> GetWebRuntimesOverviewState()
        {
            var result = await _webRuntimeService.GetOverviewStateAsync();

            return Json(result);
        }

        /// <summary>
        /// Saves the overview page layout state for the Web Runtime page.
        /// </summary>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> SaveWebRuntimesOverviewState([FromBody] WebRuntimeOverviewStateRequest param)
        {
            // The whole request object is handed to the service, so new layout fields need no
            // change here.
            var result = await _webRuntimeService.SaveOverviewStateAsync(param);

            return Json(result);
        }

        /// <summary>
        /// Gets the current instance list sort order.
        /// </summary>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> GetWebRuntimeListSort([FromBody] WebRuntimeListSortRequest param)
        {
            // The null-conditional lets an empty or missing body reach the service with a null
            // list name instead of throwing here, so the service must handle null as a valid
            // input.
            var result = await _webRuntimeService.GetListSortAsync(param?.List);

            return Json(result);
        }

        /// <summary>
        ///  Saves the instance list sort order.
        /// </summary>
        [HttpPost]
        [HUBAuthorize(new[] { AccessRightEnum.Settings, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> SaveWebRuntimeListSort([FromBody] WebRuntimeListSortRequest param)
        {
            // Unlike the read call, the whole request is passed without a null check, so a missing
            // body reaches the service as null.
            var result = await _webRuntimeService.SaveListSortAsync(param);

            return Json(result);
        }


        #endregion
    }
}
