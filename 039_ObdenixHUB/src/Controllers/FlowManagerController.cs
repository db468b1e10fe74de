/*
 * Exposes HTTP endpoints for uploading flow projects and for reading flows and flow lists, and
 * every action requires ManageHubFlows or Admin through HUBAuthorize. UploadFlow first checks the
 * hub license and stops with a 409 result unless the license is valid and of a nonzero type. It
 * then scans the multipart form for the project file and an optional JSON part that sets schema
 * deletion. It hands both, with the caller's UserGroupKey and the license's HubFlows value, to the
 * flow management service. The read endpoints forward to the same service and return its result as
 * JSON.
 */
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common.Attributes;
using Obdenix.HUB.Web.Common.DTO;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.Controllers
{
    /// <summary>
    /// Flow management.
    /// </summary>
    public class FlowManagerController : BaseApiUserGroupAuthController
    {
        /// <summary>
        /// Service that stores flow projects and answers flow and flow list queries for every
        /// action here.
        /// </summary>
        private readonly IFlowManagementService _flowService;
        /// <summary>
        /// Queried on each upload so the upload can be gated on the hub license.
        /// </summary>
        private readonly ILicenseService _licenseService;

        /// <summary>
        /// Initializes a new instance of the <see cref="FlowManagerController"/> class with the needed services.
        /// </summary>
        /// <param name="flowService"></param>
        /// <param name="obdenixDatabase"></param>
        /// <param name="licenseService"></param>
        public FlowManagerController(IFlowManagementService flowService, IObdenixHUBDatabase obdenixDatabase, ILicenseService licenseService) : base(obdenixDatabase)
        {
            _flowService = flowService;
            _licenseService = licenseService;
        }

        /// <summary>
        /// Uploads the flow.
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HUBAuthorize(new AccessRightEnum[] { AccessRightEnum.ManageHubFlows, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> UploadFlow()
        {
            // Its token is passed only to the copy of the DeleteDatabase part below.
            var cts = new CancellationTokenSource();

            var licenseCheck = await _licenseService.CheckHubLicenseAsync()
                .ConfigureAwait(false);

            // A null result, an invalid license or license type 0 all reject the upload before the
            // form is read. For example, a valid license whose LicenseType is 0 still gets 409.
            if (licenseCheck == null || !licenseCheck.IsValid || licenseCheck.LicenseType == 0)
            {
                Serilog.Log.Error("Flow could not be uploaded: To upload a flow, a flow license is necessary.");
                // Returned directly rather than wrapped in Json, unlike the other results in this
                // action.
                return new ResponseResult("To upload a flow, a flow license is necessary.", null, 409);
            }

            IFormFile applicationFile = null;
            // Defaults to false, so the schema is kept unless a DeleteDatabase part sets it.
            var dropSchema = false;
            var formCollection = Request.Form;
            if (formCollection.Files.Any())
            {
                foreach (var file in formCollection.Files)
                {
                    // Parts are matched by form field name. If several parts carry this name, the
                    // last one wins.
                    if (file.Name.Equals("Obdenix.pbfx"))
                    {
                        applicationFile = file;
                    }
                    else
                    {
                        // This part is a JSON file whose DeleteDatabase property holds the flag.
                        // For example, the content {"DeleteDatabase": true} sets dropSchema to
                        // true, and text that is not valid JSON makes Parse throw.
                        if (file.Name.Equals("DeleteDatabase"))
                        {
                            using (MemoryStream readStream = new MemoryStream())
                            {
                                // Buffers the whole part in memory so it can be decoded as UTF-8
                                // text.
                                await file.CopyToAsync(readStream, cts.Token);
                                byte[] byteArray = readStream.ToArray();
                                string jsonString = Encoding.UTF8.GetString(byteArray);
                                JObject jsonObject = JObject.Parse(jsonString);
                                dropSchema = jsonObject.Value<bool>("DeleteDatabase");
                            }
                        }
                    }
                }
            }

            // An upload without the project part fails with 400, even when a DeleteDatabase part
            // was sent.
            if (applicationFile == null)
            {
                Serilog.Log.Error("Flow could not be uploaded: Flow application file and name are missing.");
                return Json(new ResponseResult("The flow application file is missing.", null, 400));
            }
            else
            {
                // The service's ResponseResult is returned unchanged, whether it reports success
                // or failure.
                ResponseResult result = await _flowService.AddOrUpdateFlowProjectAsync(applicationFile, UserGroupKey, dropSchema, licenseCheck.HubFlows);
                return Json(result);
            }
        }

        /// <summary>
        /// Gets a list of flows that are uploaded on Hub.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [HUBAuthorize(new AccessRightEnum[] { AccessRightEnum.ManageHubFlows, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> GetFlows()
        {
            // The service is called with no arguments, so unlike GetFlowLists this is not scoped
            // by UserGroupKey.
            return Json(_flowService.GetFlows());
        }

        /// <summary>
        /// Checks whether a flow is running or not.
        /// </summary>
        /// <param name="flowId">The flow id.</param>
        /// <returns><c>true</c> if the flow is running; otherwise, <c>false</c>.</returns>
        [HttpGet]
        [HUBAuthorize(new AccessRightEnum[] { AccessRightEnum.ManageHubFlows, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> IsRunning([FromQuery] string flowId)
        {
            // flowId comes from the query string and is passed through unchanged.
            return Json(_flowService.IsFlowRunning(flowId));
        }

        /// <summary>
        /// Gets a list of flow lists that are uploaded on Hub.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [HUBAuthorize(new AccessRightEnum[] { AccessRightEnum.ManageHubFlows, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> GetFlowLists()
        {
            // Lists are scoped to the authenticated caller's UserGroupKey.
            var result = await _flowService.GetFlowListsByUserGroupKeyAsync(UserGroupKey, false);
            return Json(result);
        }

        /// <summary>
        /// Gets flow list data by specified <see cref="AccessRightEnum"/>.
        /// </summary>
        /// <param name="id">The flow list id</param>
        /// <param name="isAscendingOrder">if set to <c>true</c> [is ascending order].</param>
        /// <param name="maxRows">The maximum rows.</param>
        /// <returns></returns>
        [HttpPost]
        [HttpGet]
        [HUBAuthorize(new AccessRightEnum[] { AccessRightEnum.ManageHubFlows, AccessRightEnum.Admin })]
        public async Task<ActionResult<ResponseResult>> GetFlowListData(int id, bool isAscendingOrder, int? maxRows)
        {
            string body;
            // Reads the raw request body as a string, which is empty for a GET without a body, and
            // forwards it unparsed.
            using (var reader = new StreamReader(HttpContext.Request.Body))
            {
                var httpBody = await reader.ReadToEndAsync();
                body = httpBody;
            }

            // id, isAscendingOrder and maxRows are bound from the request, and the remaining
            // optional service arguments are passed as null.
            var result = await _flowService.GetFlowListDataByUserGroupKeyAsync(UserGroupKey, null, id, isAscendingOrder, maxRows, body, null, null);
            return Json(result);
        }
    }
}
