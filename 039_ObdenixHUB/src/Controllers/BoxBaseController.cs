#pragma warning disable CS1587
/// <summary>
/// This is the low-level API for controlling the Obdenix HUB.
/// One function allows the creation of Auth Sessions, which is one prerequisite for using other API calls.
/// Box-API calls, for example, allow communication with registered Obdenix Boxes.
/// Please refer to Device Manager section in Obdenix HUB Manual for more information.
/// </summary>
#pragma warning restore CS1587

using Microsoft.AspNetCore.Http.Timeouts;
using Microsoft.AspNetCore.Mvc;

using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.BackgroundOperations;
using Obdenix.HUB.BLL.BackgroundOperations.Handlers;
using Obdenix.HUB.BLL.DTO.Request.Box;
using Obdenix.HUB.BLL.DTO.Request.FileManagement;
using Obdenix.HUB.BLL.Helpers;

using Obdenix.HUB.Common.Resources;

using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common.Attributes;
using Obdenix.HUB.Web.Common.DTO;

using System;
using System.IO;

namespace Obdenix.HUB.Controllers
{
    [ApiController]
    public class BoxBaseController : BaseApiAuthController
    {

        #region Services

        private readonly IBoxService _boxService;

        private readonly IBackgroundOperationService _backgroundOperations;

        private readonly IAuthSessionService _authSessionService;

        private readonly BoxUpdateProcessor _boxUpdateProcessor;
        #endregion

        #region Constructor

        public BoxBaseController(IBoxService boxService, IAuthSessionService session, ISecurityService security, IBackgroundOperationService backgroundOperations,
            BoxUpdateProcessor boxUpdateProcessor) : base(session, security)
        {
            _boxService = boxService;
            _backgroundOperations = backgroundOperations;
            _authSessionService = session;
            _boxUpdateProcessor = boxUpdateProcessor;
        }
        #endregion

        #region Box section

        /// <summary>
        /// POST basetext/GetListType LISTTYPE? subgroup of Management
        /// Returns current box list type.
        /// </summary>
        /// <returns>Box list type as <c>Box list type</c>.</returns>
        [HttpPost]
        public async Task<ActionResult<ResponseResult>> GetListType()
        {
            var result = await _boxService.GetListTypeAsync();
            return Json(result);
        }

        /// <summary>
        /// POST basetext/List?  MANAGEMENT? subgroup of Management
        /// Returns list of boxes.
        /// </summary>
        /// <returns>List of boxes as <c>List<BoxItem></c>.</returns>
        [HttpPost]
        public async Task<ActionResult<ResponseResult>> List()
        {
            var result = await _boxService.ListAsync();
            return Json(result);
        }

        /// <summary>
        /// POST basetext/GetGroups  for parameters and return. MANAGEMENT? subgroup of Management
        /// Returns list of box groups;
        /// </summary>
        /// <returns>List of box groups as <c>List<BoxGroupItem></c>.</returns>
        [HttpPost]
        public async Task<ActionResult<ResponseResult>> GetGroups()
        {
            var result = await _boxService.GetGroupsAsync();
            return Json(result);
        }

        /// <summary>
        /// POST basetext/SetGroupState for parameters and return  MANAGEMENT? subgroup of Management
        /// Sets box group box group state.
        /// </summary>
        /// <param name="boxGroupStateRequest">
        /// Set box group ID parameters as <c>BoxGroupExpandedStateRequest</c>
        /// <br/>
        /// <see cref="BoxGroupExpandedStateRequest"/>
        /// </param>
        /// <returns>Nothing in result  <c>ResponseResult</c>.</returns>
        [HttpPost]
        public async Task<ActionResult<ResponseResult>> SetGroupState([FromBody] BoxGroupExpandedStateRequest boxGroupStateRequest)
        {
            var result = await _boxService.SetBoxGroupState(boxGroupStateRequest);
            return Json(result);
        }

        /// <summary>
        /// POST basetext/SetBoxListType for parameters and return LISTTYPE? subgroup of Management
        /// Sets box list type.
        /// </summary>
        /// <param name="boxSetListTypeParams"> 
        /// Set box list type parameters as <c>BoxSetListTypeRequest</c>
        /// <br/>
        /// <see cref="BoxSetListTypeRequest"/>
        /// </param>
        /// <returns>Nothing in result  <c>ResponseResult</c>.</returns>
        [HttpPost]
        public async Task<ActionResult<ResponseResult>> SetBoxListType([FromBody] BoxSetListTypeRequest boxSetListTypeParams)
        {
            var result = await _boxService.SetBoxListTypeAsync(boxSetListTypeParams);
            return Json(result);
        }
        /// <summary>
        /// POST basetext/SetBoxGroup for parameters and return GROUPS? subgroup of Management
        /// Sets box boxgroup.
        /// </summary>
        /// <param name="boxSetGroupParams">
        /// Set box group parameters as <c>BoxSetGroupRequest</c>
        /// <br/>
        /// <see cref="BoxSetGroupRequest"/>
        /// </param>
        /// <returns>Nothing in result  <c>ResponseResult</c>.</returns>
        [HttpPost]
        public async Task<ActionResult<ResponseResult>> SetBoxGroup([FromBody] BoxSetGroupRequest boxSetGroupParams)
        {
            var model = await _boxService.SetBoxGroupAsync(boxSetGroupParams);
            await _boxService.ClearListCacheAsync();
            return Json(model);
        }

        /// <summary>
        /// POST basetext/SetBoxTimeServer for parameters and return TIMESERVER? subgroup TIMESERVER
        /// Sets box timeserver.
        /// </summary>
        /// <param name="setBoxTimeServer"> 
        /// Set box timeserver parameters as <c>BoxSetTimeServerRequest</c>
        /// <br/>
        /// <see cref="BoxSetTimeServerRequest"/>
        /// </param>
        /// <returns>Nothing in result  <c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> SetBoxTimeServer([FromBody] BoxSetTimeServerRequest setBoxTimeServer)
        {
            var result = await _boxService.SetBoxTimeServerAsync(setBoxTimeServer);
            return Json(result);
        }

        /// <summary>
        /// POST basetext/DeleteBox for parameters and return MANAGEMENT? subgroup of Management
        /// Deletes box.
        /// </summary>
        /// <param name="boxBaseParams">
        /// Delete box  parameters as <c>BoxBaseRequest</c>
        /// <br/>
        /// <see cref="BoxBaseRequest"/> 
        /// </param>
        /// <returns>Nothing in result  <c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update, AccessRightEnum.Create, AccessRightEnum.Delete], false)]
        public async Task<ActionResult<ResponseResult>> DeleteBox([FromBody] BoxBaseRequest boxBaseParams)
        {
            var model = await _boxService.DeleteBoxAsync(boxBaseParams.BoxID);
            await _boxService.ClearListCacheAsync();
            return Json(model);
        }

        #endregion

        #region Settings -> LAN section

        /// <summary>
        /// POST basetext/GetBoxWiFi for parameters and return WIFI
        /// Returns list of WiFi networks.
        /// </summary>
        /// <param name="boxBaseParams"> 
        /// WiFi parameters as <c>BoxBaseRequest</c>
        /// <br/>
        /// <see cref="BoxBaseRequest"/>
        /// </param>
        /// <returns>List of WiFi as <c>List<BoxWifiSettingsItem></c>.
        /// <br/>
        /// <see cref="BoxWifiSettingsItem"/>
        /// </returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> GetBoxWiFi([FromBody] BoxBaseRequest boxBaseParams)
        {
            var result = await _boxService.GetBoxWiFiAsync(boxBaseParams.BoxID);

            return Json(result);
        }

        /// <summary>
        /// POST basetext/ConnectBoxWiFi  for parameters and return MANAGEMENT? subgroup WIFI/LAN
        /// Connect to specific box wifi
        /// </summary>
        /// <param name="boxConnectWiFiParams"> 
        /// <see cref="BoxConnectWiFiRequest"/>
        /// </param>
        /// <returns>WiFi set</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> ConnectBoxWiFi([FromBody] BoxConnectWiFiRequest boxConnectWiFiParams)
        {
            var result = await _boxService.ConnectBoxWiFi(boxConnectWiFiParams);
            return Json(result);
        }


        /// <summary>
        /// POST basetext/DisconnectBoxWiFi  for parameters and return body little different from ConnectBoxWiFi MANAGEMENT? subgroup WIFI/LAN
        /// Disconnect box wifi.
        /// </summary>
        /// <param name="boxBaseParams"> 
        /// <see cref="BoxBaseRequest"/>
        /// </param>
        /// <returns>WiFi set</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> DisconnectBoxWiFi([FromBody] BoxBaseRequest boxBaseParams)
        {
            var result = await _boxService.DisconnectBoxWiFi(boxBaseParams.BoxID);

            return Json(result);
        }
        #endregion

        #region Restart item (Settings -> GENERAL folder) section
        /// <summary>
        /// POST basetext/Restart  for parameters and return body RESTART? subgroup RESTART
        /// Box restart.
        /// </summary>
        /// <param name="boxRestartParams"> 
        /// <see cref="BoxBaseRequest"/>
        /// </param>
        /// <returns>Restart result</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> Restart([FromBody] BoxBaseRequest boxRestartParams)
        {
            var result = await _boxService.Restart(boxRestartParams.BoxID);

            return Json(result);
        }
        #endregion

        #region Add item (Settings -> GENERAL folder) section

        /// <summary>
        /// POST basetext/Add  for parameters and return body as listbox MANAGEMENT? subgroup Management
        /// Add new box
        /// </summary>
        /// <param name="boxSaveParams"> 
        /// <see cref="BoxSaveRequest"/>
        /// </param>
        /// <returns>added box ID</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Create], false)]
        public async Task<ActionResult<ResponseResult>> Add([FromBody] BoxSaveRequest boxSaveParams)
        {
            var result = await _boxService.AddAsync(boxSaveParams, boxSaveParams.CheckBoxDefaultUser);
            return Json(result);
        }

        /// <summary>
        /// POST basetext/GetBoxScreenshot  for parameters and return MANAGEMENT? subgroup GENERAL
        /// Returns visualization screenshot from box
        /// </summary>
        /// <param name="boxBaseParams"><c>BoxBaseRequest</c>
        /// Screenshot parameters.
        /// </param>
        /// <returns>Base64 string screenshot as <c>ResponseResult</c>.</returns>
        [HttpPost]
        public async Task<ActionResult<ResponseResult>> GetBoxScreenshot([FromBody] BoxBaseRequest boxBaseParams)
        {
            var result = await _boxService.GetBoxScreenshot(boxBaseParams.BoxID);

            return Json(result);
        }
        #endregion

        #region BoxProperty member(Settings -> Document properties folder) section

        /// <summary>
        /// POST basetext/GetBoxProperties  for parameters and return BOXPROPERTIES
        /// Gets box properties.
        /// </summary>
        /// <param name="boxBaseParams"> 
        /// BoxProperty member parameters as <c>BoxBaseRequest</c>
        /// <br/>
        /// <see cref="BoxBaseRequest"/>
        /// </param>
        /// <returns>BoxProperty member as <c>List<BoxPropertiesItem></c>.
        /// <br/>
        /// <see cref="BoxPropertiesItem"/>
        /// </returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> GetBoxProperties([FromBody] BoxBaseRequest boxBaseParams)
        {
            var result = await _boxService.GetBoxProperties(boxBaseParams.BoxID);

            return Json(result);
        }

        /// <summary>
        /// POST basetext/SaveBoxProperty  for parameters and return MANAGEMENT? subgroup BOXPROPERTIES
        /// Saves box properties.
        /// </summary>
        /// <param name="boxNewPropertyParams"> 
        /// BoxProperty save parameters as <c>BoxNewPropertyRequest</c>
        /// <br/>
        /// <see cref="BoxNewPropertyRequest"/>
        /// </param>
        /// <returns>Nothing in result  <c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> SaveBoxProperty([FromBody] BoxNewPropertyRequest boxNewPropertyParams)
        {
            var result = await _boxService.SaveBoxProperty(boxNewPropertyParams);

            return Json(result);
        }
        #endregion

        #region Date Time (Settings -> GENERAL folder) section


        /// <summary>
        /// POST basetext/SaveBoxIdLicense  for parameters and return BOXPROPERTIES?
        /// Saves box id and license.
        /// </summary>
        /// <param name="boxSaveBoxIdAndLicenseRequest"> Save box Id and license parameters as <c>BoxSaveBoxIdAndLicenseRequest</c>
        /// <br/>
        /// <see cref="BoxSaveBoxIdAndLicenseRequest"/>
        /// </param>
        /// <returns>Nothing in result  <c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> SaveBoxIdLicense([FromBody] BoxSaveBoxIdAndLicenseRequest boxSaveBoxIdAndLicenseRequest)
        {
            var result = await _boxService.SaveBoxIdAndLicenseAsync(boxSaveBoxIdAndLicenseRequest);

            return Json(result);
        }
        #endregion

        #region Box details member(Settings -> GENERAL folder) section

        /// <summary>
        /// POST basetext/GetDetails  for parameters and return BOX subgroup of MANAGEMENT
        /// Gets extended information about specific box
        /// </summary>
        /// <param name="boxBaseParams"> 
        /// Box details item parameters as <c>BoxGetDetailsRequest</c>
        /// <br/>
        /// <see cref="BoxGetDetailsRequest"/>
        /// </param>
        /// <returns> Box details item <c>BoxDetailsItem</c>. 
        /// <br/>
        /// <see cref="BoxDetailsItem"/>
        /// </returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Create, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> GetDetails([FromBody] BoxGetDetailsRequest boxBaseParams)
        {
            var result = await _boxService.GetDetails(boxBaseParams);
            return Json(result);
        }
        #endregion

        #region Global functions section
        /// <summary>
        /// POST basetext/GetBoxGlobalFunctions  for parameters and return GLOBALFUNCTIONS
        /// Gets global functions.
        /// </summary>
        /// <param name="boxBaseParams"> 
        /// Global functions parameters as <c>BoxBaseRequest</c>
        /// <br/>
        /// <see cref="BoxBaseRequest"/>
        /// </param>
        /// <returns>Function name array as <c>List<string></c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Create], false)]
        public async Task<ActionResult<ResponseResult>> GetBoxGlobalFunctions([FromBody] BoxBaseRequest boxBaseParams)
        {
            var result = await _boxService.GetBoxGlobalFunctionsAsync(boxBaseParams.BoxID);
            return Json(result);
        }
        #endregion

        #region Variables section
        /// <summary>
        /// POST basetext/GetBoxVariables  for parameters and return VARIABLES
        /// Returns box shared data.
        /// </summary>
        /// <param name="boxBaseParams">
        /// Box Shared Data parameters as <c>BoxBaseRequest</c>
        /// <br/>
        /// <see cref="BoxBaseRequest"/>
        /// </param>
        /// <returns>Box shared data as <c>BoxVariablesRootItem</c>.
        /// <br/>
        /// <see cref="BoxVariablesRootItem"/>
        /// </returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Create], false)]
        public async Task<ActionResult<ResponseResult>> GetBoxVariables([FromBody] BoxBaseRequest boxBaseParams)
        {
            var result = await _boxService.GetBoxSharedDataAsync(boxBaseParams.BoxID);
            return Json(result);
        }
        #endregion

        #region Resources section
        /// <summary>
        /// POST basetext/GetBoxResources  for parameters and return RESOURCES
        /// Returns box resources(FileManagement).
        /// </summary>
        /// <param name="boxBaseParams">
        /// Box resources parameters as <c>BoxBaseRequest</c>
        /// <br/>
        /// <see cref="BoxBaseRequest"/>
        /// </param>
        /// <returns>Box resources as <c>List<BoxResourceItem></c>.
        /// <br/>
        /// <see cref="BoxResourceItem"/>
        /// </returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Create], false)]
        public async Task<ActionResult<ResponseResult>> GetBoxResources([FromBody] BoxBaseRequest boxBaseParams)
        {
            var result = await _boxService.GetBoxResourcesAsync(boxBaseParams.BoxID);
            return Json(result);
        }
        #endregion


        #region Timezones section

        /// <summary>
        /// POST basetext/GetBoxTimezones  for parameters and return TIMESERVER
        /// Returns box timezones(TimeServer).
        /// </summary>
        /// <param name="boxBaseParams">
        /// Box timezones parameters as <c>BoxBaseRequest</c>
        /// <br/>
        /// <see cref="BoxBaseRequest"/>
        /// </param>
        /// <returns>Box timezones as <c>List<BoxTimezonesItem></c>.
        /// <br/>
        /// <see cref="BoxTimezonesItem"/>
        /// </returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> GetBoxTimezones([FromBody] BoxBaseRequest boxBaseParams)
        {
            var result = await _boxService.GetBoxTimezones(boxBaseParams.BoxID);
            return Json(result);
        }

        #endregion

        #region Monitoring section

        /// <summary>
        /// POST basetext/GetBoxHealthAndPortsInfo  for parameters and return RESOURCES/MONITORING
        /// Returns box resources.
        /// </summary>
        /// <param name="boxBaseParams">
        /// Box info parameters as <c>BoxBaseRequest</c>
        /// <br/>
        /// <see cref="BoxBaseRequest"/>
        /// </param>
        /// <returns>Box info data as <c>BoxHealthAndPortsInfoRootItem</c>.
        /// <br/>
        /// <see cref="BoxHealthAndPortsInfoRootItem"/>
        /// </returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> GetBoxHealthAndPortsInfo([FromBody] BoxBaseRequest boxBaseParams)
        {
            var result = await _boxService.GetBoxHealthAndPortsInfo(boxBaseParams.BoxID);
            return Json(result);
        }
        #endregion

        #region Visualizations folder section

        /// <summary>
        /// POST basetext/UpdateVisualization  for parameters and return INFO section of VISUALIZATIONS
        /// Updates visualization.
        /// </summary>
        /// <param name="boxBaseParams">
        /// Update visualization parameters as <c>BoxUpdateVisualizationRequest</c>
        /// Important: Applicaion • Global ID doesn't correspond to Application ID.
        /// <br/>
        /// <see cref="BoxUpdateVisualizationRequest"/>
        /// </param>
        /// <returns> Update result as <c>ResponseResult</c>.
        /// <br/>
        /// <see cref="ResponseResult"/>
        /// </returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Create], false)]
        public async Task<ActionResult<ResponseResult>> UpdateVisualization([FromBody] BoxUpdateVisualizationRequest boxBaseParams)
        {
            var result = await _boxService.UpdateVisualization(boxBaseParams);
            return Json(result);
        }

        /// <summary>
        /// POST basetext/UpdateBox  for parameters and return VISUALIZATIONS
        /// Updates box.
        /// </summary>
        /// <param name="boxBaseParams">
        /// Update box parameters as <c>BoxBaseRequest</c>
        /// <br/>
        /// <see cref="BoxBaseRequest"/>
        /// </param>
        /// <returns> Update result as <c>ResponseResult</c>.
        /// <br/>
        /// <see cref="ResponseResult"/>
        /// </returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> UpdateBox([FromBody] BoxBaseRequest boxBaseParams)
        {
            var result = await _boxService.UpdateBox(boxBaseParams.BoxID);
            return Json(result);
        }
        /// <summary>
        /// POST basetext/UpdateBoxGroupBoxes  for parameters and return no result GROUPS
        /// Updates box group boxes.
        /// </summary>
        /// <param name="boxGroupBaseParams"> 
        /// Update box group boxes as <c>BoxGroupBaseRequest</c>.
        /// <br/>
        /// <see cref="BoxGroupBaseRequest"/>
        /// </param>
        /// <returns> Update result as <c>ResponseResult</c>.
        /// <br/>
        /// <see cref="ResponseResult"/>
        /// </returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> UpdateBoxGroupBoxes([FromBody] BoxGroupBaseRequest boxGroupBaseParams)
        {
            var result = await _boxService.UpdateBoxGroupBoxesAsync(boxGroupBaseParams.boxGroupId);
            return Json(result);
        }

        #endregion

        #region Reset item (Settings -> GENERAL folder) section
        /// <summary>
        /// POST basetext/ResetBox   for parameters and return MANAGEMENT? subgroup RESET in GENERAL 
        /// Resets box.
        /// </summary>
        /// <param name="boxBaseParams">
        /// <see cref="BoxBaseRequest"/>
        /// </param>
        /// <returns>Nothing in result  <c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update, AccessRightEnum.Create], false)]
        public async Task<ActionResult<ResponseResult>> ResetBox([FromBody] BoxBaseRequest boxBaseParams)
        {
            var result = await _boxService.ResetBoxAsync(boxBaseParams.BoxID);
            return Json(result);
        }
        #endregion

        #region Set password item (Settings -> GENERAL folder) section

        /// <summary>
        /// POST basetext/SetPassword  for parameters and return no result body s MANAGEMENT? subgroup SETPW in GENERAL?
        /// Sets box password.
        /// </summary>
        /// <param name="boxSetPasswordParams">
        /// <see cref="BoxSetPasswordRequest"/>
        /// </param>
        /// <returns>Nothing in result  <c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update, AccessRightEnum.Create], false)]
        public async Task<ActionResult<ResponseResult>> SetPassword([FromBody] BoxSetPasswordRequest boxSetPasswordParams)
        {
            var result = await _boxService.SetPasswordAsync(boxSetPasswordParams);
            return Json(result);
        }
        #endregion

        #region Set default user password item (Settings -> SSO? folder) section

        /// <summary>
        /// POST basetext/SetDefaultUserPassword  for parameters and return no result body s MANAGEMENT? subgroup SETPW in GENERAL?
        /// Sets default user password.
        /// </summary>
        /// <param name="boxSetPasswordParams">
        /// <see cref="BoxSetDefaultUserPasswordRequest"/>
        /// </param>
        /// <returns>Nothing in result  <c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update, AccessRightEnum.Create], false)]
        public async Task<ActionResult<ResponseResult>> SetDefaultUserPassword([FromBody] BoxSetDefaultUserPasswordRequest boxSetPasswordParams)
        {
            var result = await _boxService.SetDefaultUserPasswordAsync(boxSetPasswordParams);
            return Json(result);
        }
        #endregion

        #region Proxy item (Settings -> LAN folder) section

        /// <summary>
        /// POST basetext/GetProxy  for parameters and return PROXY
        /// Gets box proxy.
        /// </summary>
        /// <param name="boxBaseParams">
        /// <see cref="BoxBaseRequest"/>
        /// </param>
        /// <returns>Proxy type  <c>BoxProxyRootItem</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> GetProxy([FromBody] BoxBaseRequest boxBaseParams)
        {
            var result = await _boxService.GetProxyAsync(boxBaseParams.BoxID);

            return Json(result);
        }

        /// <summary>
        /// POST basetext/SetProxy  for parameters and return PROXY
        /// Sets box proxy.
        /// </summary>
        /// <param name="boxSetProxyParams">
        /// <see cref="BoxSetProxyRequest"/>
        /// </param>
        /// <returns>Proxy type  <c>BoxProxyRootItem</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> SetProxy([FromBody] BoxSetProxyRequest boxSetProxyParams)
        {
            var result = await _boxService.SetProxyAsync(boxSetProxyParams);

            return Json(result);
        }
        #endregion

        #region Hostname

        /// <summary>
        /// POST basetext/SetHostname  for parameters and return PROXY
        /// Sets box hostname.
        /// </summary>
        /// <param name="boxSetHostnameParams">
        /// <see cref="BoxSetHostnameRequest"/>
        /// </param>
        /// <returns>Box hostname type  <c>BoxHostnameRootItem</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> SetHostname([FromBody] BoxSetHostnameRequest boxSetHostnameParams)
        {
            var result = await _boxService.SetHostnameAsync(boxSetHostnameParams);

            return Json(result);
        }
        #endregion

        #region Box connection IP address item (Settings -> GENERAL folder) section

        /// <summary>
        /// POST basetext/GetBoxConnections  for parameters and return CONNECTIONS
        /// Gets box connections.
        /// </summary>
        /// <param name="boxBaseParams">
        /// <see cref="BoxBaseRequest"/>
        /// </param>
        /// <returns>Connection type  <c>BoxConnectionsRootItem</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> GetBoxConnections([FromBody] BoxBaseRequest boxBaseParams)
        {
            var result = await _boxService.GetBoxConnectionsAsync(boxBaseParams);
            return Json(result);
        }

        /// <summary>
        /// POST basetext/SaveBoxIPAddress  for parameters and return CONNECTIONS/INFO/IPADDRESS
        /// Saves box ip address.
        /// </summary>
        /// <param name="boxSetPasswordParams">
        /// <see cref="BoxSaveIPAddressRequest"/>
        /// </param>
        /// <returns>Nothing in result  <c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> SaveBoxIPAddress([FromBody] BoxSaveIPAddressRequest boxSetPasswordParams)
        {
            var result = await _boxService.SaveBoxIpAddressAsync(boxSetPasswordParams);
            return Json(result);
        }

        #endregion


        #region Update file section

        /// <summary>
        /// POST basetext/DownloadUpdateFile  for parameters and return ???
        /// Downloads update file.
        /// </summary>
        /// <param name="request">
        /// <see cref="BoxDownloadUpdateFileRequest"/>
        /// </param>
        /// <returns>Nothing in result  <c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> DownloadUpdateFile([FromBody] BoxDownloadUpdateFileRequest request = default)
        {
            if (_boxUpdateProcessor.IsDownloadingUpdateFile)
            {
                return Json(new ResponseResult(ResourcesHelper.GetValue("_General_DownloadingOfUpdateFileIsAlreadyInProcess")));
            }

            var operationRequest = new DownloadBoxRuntimeUpdateRequest(request?.Branch);

        var organizationId = _authSessionService.OrganizationID.GetValueOrDefault();

        var boxUpdateResult = await _backgroundOperations.EnqueueAsync(operationRequest, BackgroundOperationType.BoxRuntimeUpdateDownload,
        _authSessionService.UserID, organizationId);
            

            if (boxUpdateResult.Error != null)
            {
                return Json(new ResponseResult(boxUpdateResult.Error));
            }

            return Accepted(new ResponseResult<object>(default, default, new { operationId = boxUpdateResult.OperationId }));
        }

        /// <summary>
        /// POST basetext/UploadUpdateFileFromClient  for parameters and return ???
        /// Uploads update file from client.
        /// </summary>
        /// <returns>Nothing in result  <c>ResponseResult</c>.</returns>
        [HttpPost]
        [DisableRequestSizeLimit]
        [DisableRequestTimeout]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> UploadUpdateFileFromClient()
        {
            Stream? fileStream = default;

            try
            {
                fileStream = Request.BodyReader.AsStream(true);

                var result = await _boxService.UploadUpdateFileFromClient(fileStream);

                return result;
            }
            catch
            {
                throw;
            }
            finally
            {
                fileStream?.Dispose();
            }
        }
        #endregion

        #region Process state section

        /// <summary>
        /// POST basetext/GetBoxProcessState  for parameters and return MONITORING
        /// Gets box process state.
        /// </summary>
        /// <param name="boxBaseParams">
        /// <see cref="BoxBaseRequest"/>
        /// </param>
        /// <returns>Process state as <c>BoxProcessStateRootItem</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> GetBoxProcessState([FromBody] BoxBaseRequest boxBaseParams)
        {
            var result = await _boxService.GetBoxProcessStateAsync(boxBaseParams.BoxID);
            return Json(result);
        }

        #endregion

        /// <summary>
        /// POST basetext/GetAvailableVersionForBranch  for parameters and return MONITORING
        /// Gets available version from resource hub.
        /// </summary>
        /// <param name="request">
        /// <see cref="BoxGetVersionForBranchRequest"/>
        /// </param>
        /// <returns>Future availablevserion.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update, AccessRightEnum.Create], false)]
        public async Task<ActionResult<ResponseResult>> GetAvailableVersionForBranch([FromBody] BoxGetVersionForBranchRequest request)
        {
            var result = await _boxService.GetAvailableVersionForBranchAsync(request?.Branch);
            return Json(result);
        }

        #region Users and roles section

        /// <summary>
        /// POST basetext/GetBoxUsersAndRoles  for parameters and return MONITORING
        /// Gets box users and roles.
        /// </summary>
        /// <param name="boxBaseParams">
        /// <see cref="BoxBaseRequest"/>
        /// </param>
        /// <returns>Users And Roles Result  <c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> GetBoxUsersAndRoles([FromBody] BoxBaseRequest boxBaseParams)
        {
            var result = await _boxService.GetBoxUsersAndRolesAsync(boxBaseParams.BoxID);
            return Json(result);
        }

        /// <summary>
        /// POST basetext/SaveBoxUsersAndRoles  for parameters and return GENERAL/SSO
        /// Saves box users and roles.
        /// </summary>
        /// <param name="boxRolesAndUsersSaveParams">
        /// <see cref="BoxRolesAndUsersSaveRequest"/>
        /// </param>
        /// <returns>Save result as<c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> SaveBoxUsersAndRoles([FromBody] BoxRolesAndUsersSaveRequest boxRolesAndUsersSaveParams)
        {
            var result = await _boxService.SaveBoxUsersAndRolesAsync(boxRolesAndUsersSaveParams);
            return Json(result);
        }
        #endregion

        #region Chart section

        /// <summary>
        /// POST basetext/GetBoxChartData  for parameters and return INFO/CHARTDATA
        /// Gets box chart data.
        /// </summary>
        /// <param name="boxBaseParams">
        /// <see cref="BoxBaseRequest"/>
        /// </param>
        /// <returns>Chart data result <c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> GetBoxChartData([FromBody] BoxBaseRequest boxBaseParams)
        {
            var result = await _boxService.GetBoxChartDataAsync(boxBaseParams.BoxID);
            return Json(result);
        }

        /// <summary>
        /// POST basetext/GetBoxLogs  for parameters and return GENERAL/SERVICEDETAILS
        /// Gets box logs.
        /// </summary>
        /// <param name="boxGetLogsParams">
        /// <see cref="BoxGetLogsRequest"/>
        /// </param>
        /// <returns>Box logs result <c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> GetBoxLogs([FromBody] BoxGetLogsRequest boxGetLogsParams)
        {
            var result = await _boxService.GetBoxLogsAsync(boxGetLogsParams);
            return Json(result);
        }

        /// <summary>
        /// POST basetext/ClearAllBoxLogs  for parameters and return GENERAL/SERVICEDETAILS
        /// Clear all box logs.
        /// </summary>
        /// <param name="boxBaseParams">
        /// <see cref="BoxBaseRequest"/>
        /// </param>
        /// <returns>Clear All Box Logs result <c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> ClearAllBoxLogs([FromBody] BoxBaseRequest boxBaseParams)
        {
            var result = await _boxService.ClearAllBoxLogs(boxBaseParams.BoxID);
            return Json(result);
        }

        /// <summary>
        /// POST basetext/ExportBoxLogs  for parameters and return GENERAL/SERVICEDETAILS
        /// Export box logs.
        /// </summary>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<IActionResult> ExportBoxLogs([FromBody] BoxExportLogsRequest boxBaseParams)
        {
            Stream? model = default;

            try
            {
                model = await _boxService.ExportBoxLogsAsync(boxBaseParams);

                return File(model, "text/plain", "test");
            }
            catch (Exception ex)
            {
                model?.Dispose();

                return Json(new ResponseResult(ex.Message));
            }
        }

        /// <summary>
        /// POST basetext/GetBoxesAvailabilities  for parameters and return GENERAL
        /// Gets availabilities of shown boxes.
        /// </summary>
        /// <returns>Availability of shown boxes <c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> GetBoxesAvailabilities()
        {
            var result = await _boxService.GetBoxesAvailabilitiesAsync();
            return Json(result);
        }

        #endregion

        #region Certificates section

        /// <summary>
        /// POST basetext/GetBoxCertificates  for parameters and return SETTINGS/CERTIFICATES
        /// Gets list of box certificates.
        /// </summary>
        /// <param name="boxBaseParams">
        /// <see cref="BoxBaseRequest"/>
        /// </param>
        /// <returns>Certificate list<c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> GetBoxCertificates([FromBody] BoxBaseRequest boxBaseParams)
        {
            var result = await _boxService.GetBoxCertificatesAsync(boxBaseParams.BoxID);
            return Json(result);
        }

        /// <summary>
        /// POST basetext/UploadBoxCertificate  for parameters and return SETTINGS/CERTIFICATES
        /// Uploads certificate to box.
        /// </summary>
        /// <returns>Nothing<c>ResponseResult</c>.</returns>
        [HttpPost]
        [DisableRequestSizeLimit]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> UploadBoxCertificate()
        {
            var result = await _boxService.UploadBoxCertificateAsync(Request.Form.Files[0], Request.Form["store"], Request.Form["boxIds"]);
            return Json(result);
        }

        /// <summary>
        /// POST basetext/DeleteBoxCertificates  for parameters and return SETTINGS/CERTIFICATES
        /// Deletes box certificate.
        /// </summary>
        /// <param name="boxDeleteCertificateParams">
        /// <see cref="BoxDeleteCertificateRequest"/>
        /// </param>
        /// <returns>Nothing<c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> DeleteBoxCertificates([FromBody] BoxDeleteCertificateRequest boxDeleteCertificateParams)
        {
            var result = await _boxService.DeleteBoxCertificatesAsync(boxDeleteCertificateParams);
            return Json(result);
        }
        #endregion

        #region Unsecure channel section

        /// <summary>
        /// POST basetext/DenyUnsecureChannel  for parameters and return SETTINGS/UNSECURECHANNEL
        /// Denies unsecure connection.
        /// </summary>
        /// <param name="boxBaseParams">
        /// <see cref="BoxBaseRequest"/>
        /// </param>
        /// <returns>Nothing in result <c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> DenyUnsecureChannel([FromBody] BoxBaseRequest boxBaseParams)
        {
            var result = await _boxService.DenyUnsecureChannelAsync(boxBaseParams.BoxID);
            return Json(result);
        }


        /// <summary>
        /// POST basetext/AllowUnsecureChannel  for parameters and return SETTINGS/UNSECURECHANNEL
        /// Allow unsecure connection.
        /// </summary>
        /// <param name="boxBaseParams">
        /// <see cref="BoxBaseRequest"/>
        /// </param>
        /// <returns>Nothing in result <c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Update], false)]
        public async Task<ActionResult<ResponseResult>> AllowUnsecureChannel([FromBody] BoxBaseRequest boxBaseParams)
        {
            var result = await _boxService.AllowUnsecureChannelAsync(boxBaseParams.BoxID);
            return Json(result);
        }
        #endregion

        #region Custom functions sections
        /// <summary>
        /// POST basetext/RunGlobalFunction  for parameters and return GLOBALFUNCTIONS
        /// Runs global box function via run endpoint.
        /// </summary>
        /// <param name="runGlobalFunctionParam">
        /// <see cref="BoxRunGlobalFunctionRequest"/>
        /// </param>
        /// <returns>Box Function data as <c>ResponseResult</c></returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Create], false)]
        public async Task<ActionResult<ResponseResult>> RunGlobalFunction([FromBody] BoxRunGlobalFunctionRequest runGlobalFunctionParam)
        {
            var result = await _boxService.RunGlobalFunctionAsync(runGlobalFunctionParam);
            return Json(result);
        }

        /// <summary>
        /// POST basetext/UpdateVariables  for parameters and return VARIABLES
        /// Updates variable via update endpoint.
        /// </summary>
        /// <param name="updateVariablesParam">
        /// <see cref="BoxUpdateVariablesRequest"/>
        /// </param>
        /// <returns>Box updates variable as <c>ResponseResult</c></returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Create], false)]
        public async Task<ActionResult<ResponseResult>> UpdateVariables([FromBody] BoxUpdateVariablesRequest updateVariablesParam)
        {
            var result = await _boxService.UpdateVariablesAsync(updateVariablesParam);
            return Json(result);
        }
        #endregion

        #region Resource sections

        /// <summary>
        /// POST basetext/DownloadBoxResource  for parameters and return MANAGEMENT? subgroup RESOURCES
        /// Downloads box resource from hub and returns it.
        /// </summary>
        /// <param name="downloadBoxResourceParams">
        /// <see cref="BoxDownloadResourceRequest"/>
        /// </param>
        /// <returns>Downloading result as <c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Create], false)]
        public async Task<ActionResult<ResponseResult>> DownloadBoxResource([FromBody] BoxDownloadResourceRequest downloadBoxResourceParams)
        {
            var result = await _boxService.DownloadBoxResourceAsync(downloadBoxResourceParams);

            if (result.HasErrors)
            {
                return Json(result);
            }
            else
            {
                return File(result.Data!, "application/octet-stream", string.Empty);
            }
        }

        /// <summary>
        /// POST basetext/UploadBoxResource  for parameters and return MANAGEMENT? subgroup RESOURCES
        /// Uploads box resource.
        /// </summary>
        /// <param name="boxUploadResourceParams">
        /// <see cref="BoxUploadResourceRequest"/>
        /// </param>
        /// <returns>Uploading resource result as <c>ResponseResult</c>.</returns>
        [HttpPost]
        [RequestSizeLimit(30_720_000)]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Create], false)]
        public async Task<ActionResult<ResponseResult>> UploadBoxResource([FromForm] BoxUploadResourceRequest boxUploadResourceParams)
        {
            var result = await _boxService.UploadBoxResourceAsync(boxUploadResourceParams);
            return Json(result);
        }
        #endregion

        #region Credentials section

        /// <summary>
        /// POST basetext/UpdateBoxCredentials  for parameters and return MANAGEMENT? subgroup CREDENTIALS
        /// Updates box credentials.
        /// </summary>
        /// <param name="updateCredentialsParams">
        /// <see cref="BoxUpdateCredentialsRequest"/>
        /// </param>
        /// <returns>Updated credential result as <c>ResponseResult</c>.</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Create], false)]
        public async Task<ActionResult<ResponseResult>> UpdateBoxCredentials([FromBody] BoxUpdateCredentialsRequest updateCredentialsParams)
        {
            var result = await _boxService.UpdateBoxCredentialsAsync(updateCredentialsParams.boxId, updateCredentialsParams.username, updateCredentialsParams.password);
            return Json(result);
        }
        #endregion

        #region Box group

        /// <summary>
        /// POST basetext/UpdateBoxGroup  for parameters and return subgroup GROUPS
        /// Updates(renames) box group.
        /// </summary>
        /// <param name="updateBoxGroupParams">Update Box Group parameters <c>BoxGroupUpdateRequest</c>.
        /// <br/>
        /// <see cref="BoxGroupUpdateRequest"/>
        /// </param>
        /// <returns>Updated box Group result as <c>ResponseResult</c>.</returns>
        [HttpPost]
        public async Task<ActionResult<ResponseResult>> UpdateBoxGroup([FromBody] BoxGroupUpdateRequest updateBoxGroupParams)
        {
            var model = await _boxService.UpdateBoxGroupAsync(updateBoxGroupParams.BoxGroupId, updateBoxGroupParams.BoxGroupName);
            await _boxService.ClearListCacheAsync();
            return model;
        }
        #endregion

        #region Visualization section

        /// <summary>
        /// POST basetext/UploadVisualization  for parameters and return subgroup INFO
        /// Uploads new box visualization.
        /// </summary>
        /// <param name="boxID">Box ID <c>int</c>.</param>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Create, AccessRightEnum.None], false)]
        [DisableRequestSizeLimit]
        public async Task<ActionResult<ResponseResult>> UploadVisualization([FromQuery] int boxID)
        {
            var file = Request.Form.Files[0];

            var name = Request.Form["name"].ToString();

            var uploadDefinedData = Request.Form["uploadDefinedData"].ToString();

            var result = await _boxService.UploadApplicationFromFileAsync(boxID, file, name, uploadDefinedData, default);

            return result;
        }

        /// <summary>
        /// POST basetext/UploadBoxGroupApplication  for parameters and return subgroup GROUPS
        /// Updates (uploads new) box group application
        /// </summary>
        /// <param name="request">
        /// <see cref="FileManagementUploadToBoxGroupRequest"/>
        /// </param>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Create, AccessRightEnum.None], false)]
        public async Task<ActionResult<ResponseResult>> UploadBoxGroupApplication([FromBody] FileManagementUploadToBoxGroupRequest request)
        {
            var result = await _boxService.UploadApplicationToBoxGroupAsync(request.boxIds, request.fileId, request.boxGroupId, request.uploadDefinedVariables);
            return result;
        }


        /// <summary>
        /// POST basetext/GetCurrentBoxGroupApplication  for parameters and return subgroup GROUPS
        /// Gets current box group application
        /// </summary>
        /// <param name="request">
        /// <see cref="BoxGroupBaseRequest"/>
        /// </param>
        /// <returns>Applications</returns>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Create, AccessRightEnum.None], false)]
        public async Task<ActionResult<ResponseResult>> GetCurrentBoxGroupApplication([FromBody] BoxGroupBaseRequest request)
        {
            var result = await _boxService.GetCurrentBoxGroupApplicationAsync(request.boxGroupId);
            return result;
        }

        /// <summary>
        /// POST basetext/DeleteBoxGroupApplication  for parameters and return subgroup GROUPS
        /// Deletes box group application
        /// </summary>
        /// <param name="request">
        /// <see cref="BoxGroupBaseRequest"/>
        /// </param>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Create, AccessRightEnum.None], false)]
        public async Task<ActionResult<ResponseResult>> DeleteBoxGroupApplication([FromBody] BoxGroupBaseRequest request)
        {
            var result = await _boxService.DeleteBoxGroupApplicationAsync(request.boxGroupId);
            return result;
        }

        #endregion

        #region Request on defined Variables for Multi-Box Upload

        /// <summary>
        /// POST basetext/GetUploadDefinedVariables  for parameters and return subgroup GROUPS
        /// Requests the customizable Variables in given application
        /// </summary>
        /// <param name="boxId">Box ID <c>int</c>.</param>
        [HttpPost]
        [HUBAuthorize([AccessRightEnum.Read, AccessRightEnum.Create, AccessRightEnum.None], false)]
        [DisableRequestSizeLimit]
        public async Task<ActionResult<ResponseResult>> GetUploadDefinedVariables([FromQuery] int boxId)
        {
            var file = Request.Form.Files[0];

            var result = await _boxService.GetUploadDefinedVariablesFromFile(boxId, file);
            return result;
        }
        #endregion
    }
}
