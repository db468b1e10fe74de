/*
 * Declares the operations behind web runtime management: listing runtimes and their source files,
 * creating runtimes from managed files, and creating, starting, stopping, renaming and deleting
 * instances. It also covers device and user licensing, instance clients, resources, logs,
 * variables and access codes, and the saved overview and list-sort state. Runtimes are addressed
 * by an applicationId string and instances by an instanceId string. Four calls return plain values
 * or nothing rather than a ResponseResult: IsObdenixLinkLicensedAsync,
 * RefreshUserEntitlementsAsync, RevokeUserTokensAsync and GetWebRuntimeNamesForFilesAsync.
 */
using Obdenix.HUB.BLL.DTO.Request.WebRuntime;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.DTO.Response.WebRuntime;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services
{
    public interface IWebRuntimeService
    {
        Task<ResponseResult<List<WebRuntimeProjectResponse>>> GetWebRuntimesAsync();

        Task<ResponseResult> FindInstanceClientsAsync(string instanceId);

        Task<ResponseResult<WebRuntimeLicenseUsageResponse>> GetLicenseUsageAsync();

        Task<bool> IsObdenixLinkLicensedAsync();

        Task<ResponseResult<WebRuntimeDevicesResponse>> GetDevicesAsync();

        /// <summary>
        /// Returns the device list type rather than a bare result, so device data comes back with
        /// the change.
        /// </summary>
        Task<ResponseResult<WebRuntimeDevicesResponse>> SetDeviceLicenseAsync(int deviceId, bool licensed);

        Task<ResponseResult> RenameDeviceAsync(int deviceId, string name);

        Task<ResponseResult<WebRuntimeUsersResponse>> GetUsersAsync();

        /// <summary>
        /// Answers with license usage rather than the user list.
        /// </summary>
        Task<ResponseResult<WebRuntimeLicenseUsageResponse>> SetUserLicenseAsync(int userId, bool licensed);

        Task RefreshUserEntitlementsAsync();

        Task RevokeUserTokensAsync(int userId);

        Task<ResponseResult<List<WebRuntimeSourceFileResponse>>> GetSourceFilesAsync();

        Task<List<string>> GetWebRuntimeNamesForFilesAsync(ICollection<long> blobHeadIds);

        /// <summary>
        /// Takes a file management blob head id and returns a string inside the result.
        /// </summary>
        Task<ResponseResult<string>> CreateFromFileAsync(long fileManagementBlobHeadId);

        Task<ResponseResult<string>> CreateInstanceAsync(string applicationId);

        /// <summary>
        /// groupKey is optional and defaults to null, as in StopInstanceAsync.
        /// </summary>
        Task<ResponseResult> StartInstanceAsync(string instanceId, string groupKey = null);

        Task<ResponseResult> StopInstanceAsync(string instanceId, string groupKey = null);

        Task<ResponseResult> DeleteInstanceAsync(string instanceId);

        Task<ResponseResult> DeleteAsync(string applicationId);

        Task<ResponseResult> RenameAsync(string applicationId, string name);

        Task<ResponseResult> RenameInstanceAsync(string instanceId, string name);

        Task<ResponseResult<WebRuntimeInstanceClientsResponse>> GetInstanceClientsAsync(string instanceId);

        /// <summary>
        /// deviceId is nullable, so a client can be named without a device id.
        /// </summary>
        Task<ResponseResult> RenameInstanceClientAsync(string instanceId, int? deviceId, string name);

        Task<ResponseResult<WebRuntimeInstanceResourcesResponse>> GetInstanceResourcesAsync(string instanceId);

        Task<ResponseResult<WebRuntimeInstanceLogsResponse>> GetInstanceLogsAsync(string instanceId);

        /// <summary>
        /// Exports the instance log. Returns raw bytes so the caller can set the
        /// content type and file name itself.
        /// </summary>
        Task<ResponseResult<byte[]>> ExportInstanceLogsAsync(WebRuntimeExportLogsRequest request);

        Task<ResponseResult> ClearInstanceLogsAsync(string instanceId);

        Task<ResponseResult<Obdenix.HUB.BLL.DTO.Response.BoxUploadDefinedVariablesResponse>> GetInstanceVariablesAsync(string instanceId);

        /// <summary>
        /// Variables go in as one JSON string, while GetInstanceVariablesAsync returns the typed
        /// BoxUploadDefinedVariablesResponse.
        /// </summary>
        Task<ResponseResult> SetInstanceVariablesAsync(string instanceId, string variablesJson);

        Task<ResponseResult> UpdateToCurrentFileVersionAsync(string applicationId);

        Task<ResponseResult<WebRuntimeInstanceAccessResponse>> GetInstanceAccessAsync(string instanceId);

        Task<ResponseResult<WebRuntimeInstanceAccessResponse>> SetInstanceAccessControlAsync(string instanceId, bool enabled);

        Task<ResponseResult<WebRuntimeInstanceAccessResponse>> RegenerateInstanceAccessCodeAsync(string instanceId);

        /// <summary>
        /// The state comes back as the same type SaveOverviewStateAsync takes, so it round-trips;
        /// GetListSortAsync and SaveListSortAsync pair the same way.
        /// </summary>
        Task<ResponseResult<WebRuntimeOverviewStateRequest>> GetOverviewStateAsync();

        Task<ResponseResult> SaveOverviewStateAsync(WebRuntimeOverviewStateRequest state);

        Task<ResponseResult<WebRuntimeListSortRequest>> GetListSortAsync(string list);

        Task<ResponseResult> SaveListSortAsync(WebRuntimeListSortRequest sort);
    }
}
