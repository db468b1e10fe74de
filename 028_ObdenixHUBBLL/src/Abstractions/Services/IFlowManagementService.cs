using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Obdenix.HUB.BLL.DTO.Request.ExternalWebAPI;
using Obdenix.HUB.BLL.DTO.Request.HubFlows; // For HubFlowProjectRequest, HubFlowRequest
using Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;
using Obdenix.HUB.BLL.DTO.Response.HubFlows; // For HubFlowProjectResponse, HubFlowDetailsResponse
using Obdenix.HUB.BLL.Extensions;
using Obdenix.HUB.BLL.HostedServices;
using Obdenix.HUB.Web.Common.DTO;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.Abstractions.Services;

/// <summary>
/// Contract for the flow engine's projects, flows, output lists and per-user list settings.
/// </summary>
public interface IFlowManagementService
{
    /// <summary>
    /// Exposes the hosted service instance so callers reach the same engine state the service uses.
    /// </summary>
    public FlowManagementHostedService FlowManagementHostedService { get; }

    /// <summary>
    /// Checks if a specific flow process is currently running
    /// </summary>
    /// <param name="obdenixId">The ObdenixId of the flow</param>
    /// <returns>Response indicating if the flow is running</returns>
    ResponseResult IsFlowRunning(string obdenixId);

    /// <summary>
    /// Triggers the flow engine to rescan the flow folder for new or updated flows
    /// </summary>
    /// <param name="folderPath">The folder path to scan (optional, uses configured path if not provided)</param>
    Task UpdateFlowFolderAsync(string folderPath);

    Task<ResponseResult<List<HubFlowProjectResponse>>> GetFlowProjectsAsync();
    /// <summary>
    /// The licensedFlows default of int.MaxValue means no flow cap unless a caller passes one;
    /// deleteDatabase defaults to false so existing data is kept on update.
    /// </summary>
    Task<ResponseResult> AddOrUpdateFlowProjectAsync(IFormFile flowApplicationFile, string? userGroupKey, bool deleteDatabase = false, int licensedFlows = int.MaxValue);
    /// <summary>
    /// Returns a pair of a name and a stream; the caller owns the stream and must dispose it.
    /// </summary>
    Task<(string fileName, Stream fileStream)> DownloadFlowProjectFileAsync(HubFlowProjectRequest param);
    Task<ResponseResult> RenameFlowProjectAsync(HubFlowProjectRenameRequest param);
    Task<ResponseResult> DeleteFlowProjectAsync(HubFlowProjectRequest param);

    /// <summary>
    /// Deletes the log files of a flow project
    /// </summary>
    /// <param name="param">The flow project request containing the application ID</param>
    /// <returns>Response indicating success or failure</returns>
    Task<ResponseResult> DeleteFlowProjectLogFilesAsync(HubFlowProjectRequest param);


    /// <summary>
    /// Synchronous, unlike the other flow queries.
    /// </summary>
    ResponseResult GetFlows();
    Task<ResponseResult<HubFlowDetailsResponse>> GetFlowDetailsAsync(HubFlowRequest param);
    Task<ResponseResult<HubFlowLogResponse>> GetHubFlowLogsAsync(HubFlowRequest param);

    /// <summary>
    /// A null groupKey leaves the group unspecified; a caller with a group key passes it here.
    /// </summary>
    Task<ResponseResult> StartFlowProjectAsync(string applicationId, string? groupKey = null);
    Task<ResponseResult> StopFlowProjectAsync(string applicationId, string? groupKey = null);
    Task<ResponseResult> StartFlowManuallyAsync(HubFlowTriggerRequest param, string? userGroupKey = null);
    
    Task<ResponseResult> GetFlowListsAsync();
    /// <summary>
    /// includeWithoutList defaults to false, so by default only flows that have a list are
    /// returned.
    /// </summary>
    Task<ResponseResult> GetFlowListsByUserGroupKeyAsync(string groupKey, bool includeWithoutList = false);
    Task<ResponseResult> GetFlowListDataAsync(SharedVariableListGetDataRequest getParam);
    /// <summary>
    /// Overload keyed by list name that takes a JSON filter or an already parsed HubListRequest;
    /// skipRows and maxRows page the result.
    /// </summary>
    Task<ResponseResult> GetFlowListDataByUserGroupKeyAsync(string groupKey, string name, int? listId, bool isAscendingOrder, int? maxRows, 
        string? filterOptionModelJson = null, HubListRequest? hubListRequestModel = null, int? skipRows = null);
    /// <summary>
    /// Overload keyed by list id, with sort column and order as strings plus an optional SQL
    /// script.
    /// </summary>
    Task<ResponseResult> GetFlowListDataByUserGroupKeyAsync(string userGroupKey, int listId, string? sortColumn = null, string? sortOrder = null, 
        int? maxRows = null, int? skipRows = null, string? sqlScript = null);
    /// <summary>
    /// Takes both the list id and the user group id, so metadata is resolved within that group.
    /// </summary>
    Task<ResponseResult<SharedVariableListMetaDataResponse>> GetFlowListMetaDataAsync(int hubFlowOutputListID, int userGroupId);
    Task<ResponseResult> DeleteHubFlowListDataAll(SharedVariableListBaseRequest getParam);

    //List User Settings
    Task RemoveAllListUserSettingsAsync(int hubFlowListId);
    /// <summary>
    /// These setting updates return no result, so a caller gets no success or failure value back.
    /// </summary>
    Task UpdateColumnWidthAsync(ResizeColumnRequest viewModel);
    Task UpdateColumnIndicesAsync(ReorderColumnsRequest viewModel);
    Task UpdateSortingAsync(SortRequest viewModel);
    Task UpdateRowsPerPageAsync(RowsPerPageRequest viewModel);
    Task UpdateFilterAsync(FilterRequest viewModel);
    Task UpdateColumnVisibilityAsync(SharedVariableListMetaDataRequest viewModel);

    /// <summary>
    /// Sets the flow-update flag directory marker so the Flow Engine is notified.
    /// </summary>
    Task SetFlowUpdateFlagAsync(string applicationId, string projectFlowId, bool enabled, string hubPipeName);
}
