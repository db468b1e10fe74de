/*
 * Exposes file storage over HTTP POST endpoints, each handing its request fields to the
 * file-management, access-rights or box service and returning that service's result. Most actions
 * carry two gates: HUBAuthorizeAttribute lists the account-level rights that may call them, and
 * FileManagementAccessAttribute names a per-file Read or Edit level. The second gate is enforced
 * by the OnActionExecutionAsync override, which finds the action's request argument and asks the
 * access service whether the caller holds that level on the file ids or location it names. A
 * failed check ends the call with 403 before the action body runs.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.FileManagement;
using Obdenix.HUB.Web.Common.Attributes;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using Obdenix.HUB.Data.Common.Enums;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Obdenix.HUB.Controllers
{
    /// <summary>
    /// Every action is a POST, and most take their input as a JSON body bound to a parameter named
    /// request, the name the access filter below looks up.
    /// </summary>
    public class FileManagementController : BaseApiAuthController
    {
        /// <summary>
        /// Handles storage itself (upload, listing, versions, copy and move) and the previews.
        /// </summary>
        private readonly IFileManagementService _fileManagementService;
        /// <summary>
        /// Used both by the access-rights endpoints and by OnActionExecutionAsync to check per-file
        /// rights, so it must be set before any action runs.
        /// </summary>
        private readonly IFileManagementAccessService _fileManagementAccessService;
        /// <summary>
        /// Serves only the box endpoints, which take a file from hub storage and send it to one box
        /// or several.
        /// </summary>
        private readonly IBoxService _boxService;

        public FileManagementController(IAuthSessionService authSessionService, ISecurityService security, IFileManagementService fileManagementService, IFileManagementAccessService fileAccessService, IBoxService boxService) : base(authSessionService, security)
        {
            _fileManagementService = fileManagementService;
            _fileManagementAccessService = fileAccessService;
            _boxService = boxService;
        }

        [HttpPost]
        [RequestSizeLimit(20971520)]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> Upload([FromForm] IFormCollection formCollection)
        {
            // Any exception from reading the form or uploading is logged here and turned into a
            // bare 400, so the client never sees the exception message.
            try
            {
                // Only the first uploaded file is used, and any others in the form are ignored; an
                // empty form gets a 400 with a short message.
                if (formCollection.Files.Count > 0)
                {
                    IFormFile file = formCollection.Files[0];
                    // The target folder comes from the form field "path"; it is passed to the
                    // service as given, without checks in this method.
                    var path = formCollection["path"];

                    // The await sits inside the using, so the stream stays open until the service
                    // has finished reading it and is disposed afterwards.
                    using (var stream = file.OpenReadStream())
                    {
                        // RequestSizeLimit(20971520) caps the whole request at 20 × 1024 × 1024
                        // bytes, so a larger request never reaches this line.
                        return await _fileManagementService.UploadFileAsync(path, file.FileName, stream);
                    }
                }

                return BadRequest("Missing file.");
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, ex.Message);
                return BadRequest();
            }
        }

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Read)]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult> Download([FromBody] FileManagementDownloadReqeust request)
        {
            // Accepts both file ids and full paths, so a single call can fetch several items; the
            // service returns bytes, content type and file name together, or an error flag.
            var result = await _fileManagementService.DownloadAsync(request.fileIds.ToList(), request.fullPaths.ToList());
            if (result.hasErrors)
            {
                // On a service error the error text goes back as a 400 body and no file is sent.
                return BadRequest(result.error);
            }

            return File(result.bytes, result.contentType, result.filename);
        }

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Edit)]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> CreateDirectory([FromBody] FileManagementCreateDirectoryRequest request)
        {
            // Needs Edit on the location that the request names.
            return await _fileManagementService.CreateDirectoryAsync(request.location, request.directoryName);
        }

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Read)]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> List([FromBody] FileManagementLocationRequest request)
        {
            // Needs Read on the requested location.
            return await _fileManagementService.ListFilesAsync(request.location);
        }

        [HttpPost]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> Hierarchy()
        {
            // Has no FileManagementAccessAttribute and no arguments, so the filter passes it
            // straight on, and only the account rights apply.
            return await _fileManagementService.GetHierarchyAsync();
        }

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Read)]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> Search([FromBody] FileManagementSearchRequest request)
        {
            // The caseSensitive flag is passed through unchanged to the service's matching.
            return await _fileManagementService.SearchFilesAsync(request.location, request.searchString, request.caseSensitive);
        }

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Edit)]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> Delete([FromBody] FileManagementListBaseRequest request)
        {
            // The filter checks Edit on every id in the list before any delete runs.
            return await _fileManagementService.DeleteFilesAsync(request.fileIds.ToList());
        }

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Edit)]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> Rename([FromBody] FileManagementRenameRequest request)
        {
            // Sends only the id and the new name; any check on the name is left to the service.
            return await _fileManagementService.RenameFileAsync(request.fileId, request.newName);
        }

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Read)]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> Details([FromBody] FileManagementBaseRequest request)
        {
            // Returns the service's details result unchanged.
            return await _fileManagementService.GetDetailsAsync(request.fileId);
        }

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Edit)]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> Copy([FromBody] FileManagementMoveRequest request)
        {
            // Copy forwards full paths as well as ids, while Move below forwards ids only; for
            // both, the filter also requires Edit on the destination.
            return await _fileManagementService.CopyFilesAsync(request.destination, request.fileIds.ToList(), request.fullPaths.ToList(), request.overwrite);
        }

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Edit)]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> Move([FromBody] FileManagementMoveRequest request)
        {
            // The overwrite flag decides what the service does when a file of the same name
            // already exists at the destination.
            return await _fileManagementService.MoveFilesAsync(request.destination, request.fileIds.ToList(), request.overwrite);
        }

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Read)]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult> ImagePreview([FromBody] FileManagementVersionRequest request)
        {
            // Unlike Upload, this catch does not log the exception; it only turns it into a 400.
            try
            {
                var bytes = await _fileManagementService.GetImagePreviewAsync(request.fileId, request.versionId);
                // A null or zero-length array counts as having no preview and gives 404, not an
                // empty file.
                if (bytes != null && bytes.Length > 0)
                {
                    // No file name is set, so the bytes go back as a plain octet-stream body
                    // rather than a named download.
                    return File(bytes, "application/octet-stream");
                }
                else
                {
                    return NotFound();
                }
            }
            catch (System.Exception)
            {
                return BadRequest();
            }
        }

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Read)]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult> PbmxPreview([FromBody] FileManagementVersionRequest request)
        {
            try
            {
                // Same flow as ImagePreview, but the thumbnail is always labelled image/png.
                var bytes = await _fileManagementService.GetPbmxThumbnailAsync(request.fileId, request.versionId);
                if (bytes != null && bytes.Length > 0)
                {
                    return File(bytes, "image/png");
                }
                else
                {
                    return NotFound();
                }
            }
            catch
            {
                // This bare catch also catches every exception and returns 400 with no logging.
                return BadRequest();
            }
        }

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Read)]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> GetFileVersions([FromBody] FileManagementBaseRequest request)
        {
            // Lists the stored versions of one file.
            return await _fileManagementService.GetFileVersionsAsync(request.fileId);
        }

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Edit)]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> SetFileActiveVersion([FromBody] FileManagementVersionRequest request)
        {
            // Only the version id goes to the service, so the file id in the request matters only
            // to the access filter.
            return await _fileManagementService.SetFileActiveVersionAsync(request.versionId);
        }

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Read)]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult> DownloadFileVersion([FromBody] FileManagementVersionRequest request)
        {
            // The version's file name is used, but the content type is always
            // application/octet-stream, whatever the file holds.
            var result = await _fileManagementService.DownloadFileVersionAsync(request.versionId);
            if (!result.hasErrors)
            {
                return File(result.bytes, "application/octet-stream", result.filename);
            }
            else
            {
                return BadRequest(result.error);
            }
        }

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Edit)]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> DeleteFileVersion([FromBody] FileManagementVersionRequest request)
        {
            // Removes a single version by its id.
            return await _fileManagementService.DeleteFileVersionAsync(request.versionId);
        }

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Read)]
        public async Task<ActionResult<ResponseResult>> GetVersionDifference([FromBody] FileManagementVersionRequest request)
        {
            // This action has only the per-file Read gate and no HUBAuthorizeAttribute.
            return await _fileManagementService.GetVersionDifferenceAsync(request.versionId);
        }

        #region AccessRights

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Edit)]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> GetAccessRights([FromBody] FileManagementBaseRequest request)
        {
            // Reading the access list needs Edit on the file, not Read.
            return await _fileManagementAccessService.GetAccessRightsAsync(request.fileId);
        }

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Edit)]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> UpdateAccessRights([FromBody] FileManagementAccessRightUpdateRequest request)
        {
            // Applies the supplied rights to the file as given.
            return await _fileManagementAccessService.UpdateAccessRightsAsync(request.fileId, request.accessRights);
        }

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Edit)]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> DeleteAccessRights([FromBody] FilemanagementAccessRightDeleteRequest request)
        {
            // Removes the rights of one user group on the file.
            return await _fileManagementAccessService.DeleteAccessRightsAsync(request.fileId, request.userGroupId);
        }

        #endregion

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Read)]
        public async Task<ActionResult<ResponseResult>> UploadFileToBox([FromBody] FileManagementUploadToBoxRequest request)
        {
            // Needs only Read on the source file, since the file is sent to a box rather than
            // changed in storage.
            return await _boxService.UploadApplicationFromHubStorageAsync(request.boxId, request.fileId, request.uploadDefinedVariables);
        }

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Read)]
        public async Task<ActionResult<ResponseResult>> GetUploadDefinedVariables([FromBody] FileManagementUploadToBoxRequest request)
        {
            // Looks up the upload-defined variables for one box and one file.
            return await _boxService.GetUploadDefinedVariablesFromHubStorageAsync(request.boxId, request.fileId);
        }

        [HttpPost]
        [FileManagementAccessAttribute(FileManagementAccessEnum.Read)]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.Admin, AccessRightEnum.DataAdministration, AccessRightEnum.DataReadOnly})]
        public async Task<ActionResult<ResponseResult>> GetBoxGroupUploadDefinedVariables([FromBody] FileManagementUploadToBoxGroupRequest request)
        {
            // This overload takes a list of box ids plus a group id, and its account rights are
            // data rights rather than upload rights.
            return await _boxService.GetUploadDefinedVariablesFromHubStorageAsync(request.boxIds, request.fileId, request.boxGroupId, request.skipBoxValues);
        }

        [HttpPost]
        public async Task<ActionResult<ResponseResult>> GetActiveBoxes()
        {
            // Has no attributes in this class, so only what the base controller enforces applies
            // here.
            return await _fileManagementService.GetActiveBoxesAsync();
        }

        [HttpPost]
        [HUBAuthorizeAttribute(new[] { AccessRightEnum.PbtUploadPublish, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> GetDiskUsage()
        {
            // Takes no arguments and checks account rights only.
            return await _fileManagementService.GetDiskUsageAsync();
        }

        /// <summary>
        /// Runs before every action in this controller and checks per-file rights for actions
        /// marked with FileManagementAccessAttribute, before calling the base filter logic.
        /// </summary>
        public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            var actionDescriptor = context.ActionDescriptor;

            // The attribute is read from endpoint metadata, so its absence here is what lets an
            // action skip the per-file check.
            var customAuthorizeAttribute = actionDescriptor.EndpointMetadata.OfType<FileManagementAccessAttribute>().FirstOrDefault();
            // The request object is found by parameter name: "body" first, then a form parameter
            // named "collection", then "request". An action whose arguments match none of these,
            // such as Hierarchy, is passed on to the base without a per-file check.
            if (!context.ActionArguments.TryGetValue("body", out var body))
            {
                if (context.ActionArguments.TryGetValue("collection", out var collection))
                {
                    // For a form, the raw value of its "downloadInput" field becomes the object
                    // tested against the request types below.
                    body = ((IFormCollection)collection)["downloadInput"];
                }
                else if (!context.ActionArguments.TryGetValue("request", out body))
                {
                    await base.OnActionExecutionAsync(context, next);
                    return;
                }
            }

            if (customAuthorizeAttribute != null)
            {
                // The Read or Edit level taken from the attribute; hasRights starts false, so a
                // body that matches none of the types below is refused.
                var requiredRights = customAuthorizeAttribute.RequiredRights;
                var hasRights = false;

                // The first matching type decides which key is checked: a single file id, a
                // location, or a list of file ids.
                if (body is FileManagementBaseRequest)
                {
                    var fileManagementRequest = body as FileManagementBaseRequest;
                    hasRights = await _fileManagementAccessService.CheckAccessRightsAsync(fileManagementRequest.fileId, requiredRights);
                }
                else if (body is FileManagementLocationRequest)
                {
                    var fileManagementRequest = body as FileManagementLocationRequest;
                    hasRights = await _fileManagementAccessService.CheckAccessRightsAsync(fileManagementRequest.location, requiredRights);
                }
                else if (body is FileManagementListBaseRequest)
                {
                    var fileManagementRequest = body as FileManagementListBaseRequest;
                    // Each id in the list is handed to the access service in a single call.
                    hasRights = await _fileManagementAccessService.CheckAccessRightsAsync(fileManagementRequest.fileIds.ToList(), requiredRights);

                    // Copy and move also write into their destination.
                    if (hasRights && body is FileManagementMoveRequest moveRequest)
                    {
                        // The destination check runs only after the source check passes, and
                        // always asks for Edit, whatever level the attribute names.
                        hasRights = await _fileManagementAccessService.CheckAccessRightsAsync(moveRequest.destination, FileManagementAccessEnum.Edit);
                    }
                }

                if (!hasRights)
                {
                    // Setting the status code and a Result, then returning without calling next,
                    // stops the action from running. The JSON body carries "Unauthorized" while
                    // the status is 403.
                    context.HttpContext.Response.StatusCode = StatusCodes.Status403Forbidden;
                    context.Result = new JsonResult(new ResponseResult("Unauthorized"));
                    return;
                }
            }
            // Reached when the attribute is absent or the check succeeded; the base method then
            // calls next, which runs the action.
            await base.OnActionExecutionAsync(context, next);
        }
    }
}
