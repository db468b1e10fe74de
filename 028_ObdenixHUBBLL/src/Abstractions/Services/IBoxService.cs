/*
 * Declares the box operations the rest of the program calls: listing and grouping boxes, changing
 * their network, credentials, certificates, logs, resources and variables, and uploading
 * applications or update files. Most calls take a box id, a box group id or a request DTO and
 * return a ResponseResult. ExportBoxLogsAsync and DownloadBoxCertificateAsync return a bare Stream
 * instead, and ClearListCacheAsync returns only a Task. The settable Session property carries an
 * IAuthSessionService alongside these calls. Several lookups accept an optional userGroupId or
 * deviceId beside or instead of boxId.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Obdenix.HUB.BLL.DTO.Request.Box;
using Obdenix.HUB.BLL.DTO.Request.BoxTrustRequest;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.DTO.Response.ExternalWebAPI;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services;

public interface IBoxService
{
    /// <summary>
    /// Settable rather than read-only, so a caller can assign the IAuthSessionService instance
    /// after the service object exists.
    /// </summary>
    public IAuthSessionService Session { get; set; }

    /// <summary>
    /// loadedBoxesIds passes the ids the caller already holds, together with the user group key.
    /// </summary>
    public Task<ResponseResult<List<BoxResponse>>> GetBoxesByUserGroupKeyAsync(string userGroupKey, List<int> loadedBoxesIds);
    /// <summary>
    /// authTokenEnabled is a plain flag the caller chooses; the signature fixes no default for it.
    /// </summary>
    public Task<ResponseResult<List<BoxSyncResponse>>> GetBoxesForSyncByUserGroupKeyAsync(string userGroupKey, bool authTokenEnabled);
    public Task<ResponseResult> GetListTypeAsync();
    public Task<ResponseResult> GetGroupsAsync();
    public Task<ResponseResult> SetBoxGroupState(BoxGroupExpandedStateRequest expandedState);
    public Task<ResponseResult> SetBoxListTypeAsync(BoxSetListTypeRequest boxSetListTypeParams);
    public Task<ResponseResult> SetBoxGroupAsync(BoxSetGroupRequest boxSetGroupParams);
    public Task<ResponseResult> SetBoxTimeServerAsync(BoxSetTimeServerRequest boxSetGroupParams);
    public Task<ResponseResult> DeleteBoxAsync(int boxId);
    public Task<ResponseResult> GetBoxWiFiAsync(int boxId);
    public Task<ResponseResult> ConnectBoxWiFi(BoxConnectWiFiRequest boxConnectWiFiParams);
    public Task<ResponseResult> DisconnectBoxWiFi(int boxId);
    public Task<ResponseResult> Restart(int boxId);

    /// <summary>
    /// All three parameters default to null, so the signature lets a caller name the box by boxId
    /// or by deviceId, with or without userGroupId; which mix is required is not fixed here.
    /// </summary>
    public Task<ResponseResult> GetBoxScreenshot(int? boxId = null, string deviceId = null, int? userGroupId = null);
    public Task<ResponseResult> GetBoxProperties(int boxId);
    public Task<ResponseResult<Box>> GetBoxAsync(int boxId);
    public Task<ResponseResult> SaveBoxProperty(BoxNewPropertyRequest boxNewPropertyParams);
    public Task<ResponseResult> SaveBoxIdAndLicenseAsync(BoxSaveBoxIdAndLicenseRequest boxSaveBoxIdAndLicenseRequest);

    /// <summary>
    /// Same optional boxId, deviceId and userGroupId trio as the screenshot call, all null by
    /// default.
    /// </summary>
    public Task<ResponseResult<List<GlobalFunctionResponse>>> GetBoxGlobalFunctionsAsync(int? boxId = null, 
        string deviceId = null, int? userGroupId = null);
    /// <summary>
    /// type is an optional string filter, null by default, next to the same optional box, group and
    /// device identifiers.
    /// </summary>
    public Task<ResponseResult<BoxVariablesRootResponse>> GetBoxSharedDataAsync(int? boxId = null, int? userGroupId = null, 
        string type = null, string deviceId = null);

    /// <summary>
    /// Unlike the calls above, userGroupId and deviceId are both required here and in the variables
    /// call below.
    /// </summary>
    public Task<ResponseResult<List<BoxListVariableResponse>>> GetBoxListsAsync(int userGroupId, string deviceId);
    public Task<ResponseResult<List<BoxVariableResponse>>> GetBoxVariablesAsync(int userGroupId, string deviceId);

    public Task<ResponseResult> GetDetails(BoxGetDetailsRequest boxBaseParams);
    public Task<ResponseResult> GetBoxHealthAndPortsInfo(int boxId);
    public Task<ResponseResult> UpdateVisualization(BoxUpdateVisualizationRequest boxBaseParams);
    /// <summary>
    /// uploadDefinedVariables maps an int key to a string value, whereas the single-box upload
    /// calls further down take them as one string.
    /// </summary>
    public Task<ResponseResult> UploadApplicationToBoxGroupAsync(List<int> boxIds, long blobHeadId, int boxGroupId, Dictionary<int, string> uploadDefinedVariables);
    /// <summary>
    /// Differs from the overload above only by the trailing userGroupId.
    /// </summary>
    public Task<ResponseResult> UploadApplicationToBoxGroupAsync(List<int> boxIds, long blobHeadId, int boxGroupId, Dictionary<int, string> uploadDefinedVariables, int userGroupId);
    public Task<ResponseResult> DeleteBoxGroupApplicationAsync(int boxGroupId);
    public Task<ResponseResult> GetCurrentBoxGroupApplicationAsync(int boxGroupId);
    /// <summary>
    /// targetBranch defaults to null when the caller omits it.
    /// </summary>
    public Task<ResponseResult> UpdateBox(int boxId, string targetBranch = null);
    public Task<ResponseResult> UpdateBoxGroupBoxesAsync(int boxGroupId);
    public Task<ResponseResult> ResetBoxAsync(int boxId);
    public Task<ResponseResult> SetPasswordAsync(BoxSetPasswordRequest boxSetPasswordParams);
    public Task<ResponseResult<BoxAddResponse>> SetDefaultUserPasswordAsync(BoxSetDefaultUserPasswordRequest boxSetPasswordParams);
    public Task<ResponseResult> GetProxyAsync(int boxId);
    public Task<ResponseResult> SetProxyAsync(BoxSetProxyRequest boxSetProxyParams);
    public Task<ResponseResult> SetHostnameAsync(BoxSetHostnameRequest boxSetHostnameParams);
    public Task<ResponseResult> GetBoxConnectionsAsync(BoxBaseRequest boxBaseParams);
    public Task<ResponseResult> SaveBoxIpAddressAsync(BoxSaveIPAddressRequest boxSetPasswordParams);
    public Task<ResponseResult> DownloadUpdateFileAsync(string branch = null);
    public Task<ResponseResult> UploadUpdateFileFromClient(Stream updateFile);
    public Task<ResponseResult> GetAvailableVersionForBranchAsync(string branch);
    public Task<ResponseResult> GetBoxProcessStateAsync(int boxId);
    public Task<ResponseResult> GetBoxUsersAndRolesAsync(int boxId);
    public Task<ResponseResult> SaveBoxUsersAndRolesAsync(BoxRolesAndUsersSaveRequest boxRolesAndUsersSaveParams);
    public Task<ResponseResult> GetBoxChartDataAsync(int boxId);
    public Task<ResponseResult> GetBoxLogsAsync(BoxGetLogsRequest boxGetLogsParams);

    public Task<ResponseResult> ClearAllBoxLogs(int boxId);


    /// <summary>
    /// Returns a bare Stream, so no ResponseResult status travels with the exported logs.
    /// </summary>
    public Task<Stream> ExportBoxLogsAsync(BoxExportLogsRequest boxBaseParams);

    public Task<ResponseResult> GetBoxCertificatesAsync(int boxId);
    /// <summary>
    /// The certificate store and the box ids arrive as raw StringValues, in the form they come from
    /// the HTTP request, not as typed values.
    /// </summary>
    public Task<ResponseResult> UploadBoxCertificateAsync(IFormFile file, StringValues strstore, StringValues strboxIds);
    public Task<ResponseResult> DeleteBoxCertificatesAsync(BoxDeleteCertificateRequest boxDeleteCertificateParams);
    
    public Task<ResponseResult> DenyUnsecureChannelAsync(int boxId);
    
    public Task<ResponseResult> AllowUnsecureChannelAsync(int boxId);
    /// <summary>
    /// userGroupId is optional here and in UpdateVariablesAsync, defaulting to null.
    /// </summary>
    public Task<ResponseResult> RunGlobalFunctionAsync(BoxRunGlobalFunctionRequest runGlobalFunctionParam, int? userGroupId = null);
    public Task<ResponseResult> UpdateVariablesAsync(BoxUpdateVariablesRequest updateVariablesParam, int? userGroupId = null);

    public Task<ResponseResult> GetBoxResourcesAsync(int boxId);
    /// <summary>
    /// Unlike ExportBoxLogsAsync, this Stream is wrapped in a ResponseResult.
    /// </summary>
    public Task<ResponseResult<Stream>> DownloadBoxResourceAsync(BoxDownloadResourceRequest boxBaseParams);
    public Task<ResponseResult> UploadBoxResourceAsync(BoxUploadResourceRequest boxBaseParams);
    public Task ClearListCacheAsync();
    public Task<ResponseResult> ListAsync();
    /// <summary>
    /// checkBoxDefaultUser defaults to false.
    /// </summary>
    public Task<ResponseResult<BoxAddResponse>> AddAsync(BoxSaveRequest boxSaveParams, bool checkBoxDefaultUser = false);
    public Task<ResponseResult> GetBoxesAvailabilitiesAsync();
    public Task<ResponseResult> UpdateBoxCredentialsAsync(int boxId, string username, string password);

    public Task<ResponseResult> UpdateBoxGroupAsync(int boxGroupId, string groupName);

    public Task<ResponseResult> GetBoxTimezones(int boxId);
    /// <summary>
    /// boxGroupId defaults to 0 when omitted, here and in both hub-storage overloads.
    /// </summary>
    public Task<ResponseResult> UploadApplicationFromFileAsync(int boxId, IFormFile file, string name, string uploadDefinedVariables, int boxGroupId = 0);
    /// <summary>
    /// A call with four arguments binds to this overload under C# overload rules, because it needs
    /// no default value, so its last int is taken as boxGroupId; to supply userGroupId the
    /// five-argument overload must be used.
    /// </summary>
    public Task<ResponseResult> UploadApplicationFromHubStorageAsync(int boxId, long headId, string uploadDefinedVariables, int boxGroupId = 0);
    public Task<ResponseResult> UploadApplicationFromHubStorageAsync(int boxId, long headId, string uploadDefinedVariables, int userGroupId, int boxGroupId = 0);
    public Task<ResponseResult> GetUploadDefinedVariablesFromFile(int boxId, IFormFile file);
    /// <summary>
    /// Takes a single box id despite the plural name; the overload below takes a list and adds
    /// boxGroupId (default 0) and skipBoxValues (default false).
    /// </summary>
    public Task<ResponseResult> GetUploadDefinedVariablesFromHubStorageAsync(int boxIds, long blobHeadId);
    public Task<ResponseResult> GetUploadDefinedVariablesFromHubStorageAsync(List<int> boxIds, long blobHeadId, int boxGroupId = 0, bool skipBoxValues = false);
    /// <summary>
    /// Returns a bare Stream, like ExportBoxLogsAsync.
    /// </summary>
    public Task<Stream> DownloadBoxCertificateAsync(int boxId);
    public Task<ResponseResult<object>> AddTrustedBoxesAsync(List<BoxTrustRequestItemRequest> boxTrustRequests);
}
