/*
 * Contract for shared variable lists: grouping and moving lists, creating and deleting them,
 * reading their data, saving properties and rows, and publishing list changes that arrive as pipe
 * instruction sets. A second block serves external API callers, who identify the user group by a
 * key string. A third block imports lists and exports them as byte arrays. The rest manages
 * per-list permissions and per-user view settings such as column widths, column order, sorting,
 * rows per page, filters and column visibility.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Obdenix.HUB.BLL.DTO.Request.ExternalWebAPI;
using Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists.ExternalWebAPI;
using Obdenix.HUB.Data.Common.Models.InstructionModels;
using Obdenix.Designer.DataModels;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services;

public interface ISharedVariableListService
{
    Task<ResponseResult<GetVariableListsResponse>> GetVariableListsAsync(GetVariableListsRequest? request = null);
    /// <summary>
    /// This call and DeleteVariableListsAsync report their results as a list of
    /// BulkListOperationOutcome inside the ResponseResult, not as one single outcome.
    /// </summary>
    Task<ResponseResult<List<BulkListOperationOutcome>>> MoveListToGroupAsync(MoveListToGroupRequest request);
    Task<ResponseResult<SharedVariableListGroupResponse>> CreateListGroupAsync(CreateListGroupRequest request);


    Task<ResponseResult> DeleteVariableListDataAll(SharedVariableListBaseRequest getParam);
    /// <summary>
    /// Counting and deleting by filter take the same SharedVariableListDataFilterRequest, so the
    /// count can be read with exactly the filter that a following delete will use.
    /// </summary>
    Task<ResponseResult> GetVariableListFilteredRowsCountAsync(SharedVariableListDataFilterRequest request);
    Task<ResponseResult> DeleteVariableListDataByFilterAsync(SharedVariableListDataFilterRequest request);
    Task<ResponseResult> DeleteVariableList(SharedVariableListBaseRequest getParam);
    Task<ResponseResult<List<BulkListOperationOutcome>>> DeleteVariableListsAsync(BulkDeleteVariableListsRequest request);
    Task<ResponseResult> GetVariableListDataAsync(SharedVariableListGetDataRequest getParam);
    Task<ResponseResult> SaveSharedVariableListPropertiesAsync(SharedVariableListPropertiesSaveRequest saveParams);
    /// <summary>
    /// Both of these writes also take an MQTT server and port from the caller, passed next to the
    /// request.
    /// </summary>
    Task<ResponseResult> SaveSharedVariableListDataAsync(SharedVariableListDataSaveRequest saveParams, string mqttServer, int port);
    Task<ResponseResult> UpdateSharedVariableListCellAsync(SharedVariableListCellUpdateRequest updateParams, string mqttServer, int port);
    /// <summary>
    /// insertedRecordIds is nullable. When it is given, it holds pairs of column name and row id.
    /// </summary>
    Task PublishListChangesFromPipeAsync(ObdenixHUBDataInstructionSet instructionSet, List<(string columnName, int rowId)>? insertedRecordIds);

    #region ExternalWebAPI methods
    Task<ResponseResult> GetSharedVariableListsByUserGroupKeyAsync(string userGroupKey);
    /// <summary>
    /// There are two overloads. This one needs a list name and a sort direction, and it takes
    /// filtering as raw JSON or as a HubListRequest. The next one has only optional arguments, with
    /// sort column and sort order as strings and an optional SQL script. Both accept an output
    /// format string.
    /// </summary>
    Task<ResponseResult> GetSharedVariableListDataByUserGroupKeyAsync(
        string userGroupKey, 
        string name, 
        bool isAscendingOrder, 
        int? maxRows, 
        string? hubListRequestJson = null, 
        HubListRequest? hubListRequestModel = null, 
        int? skipRows = null, 
        string? format = null);
    Task<ResponseResult> GetSharedVariableListDataByUserGroupKeyAsync(
        string userGroupKey, 
        string? name = null, 
        string? sortColumn = null, 
        string? sortOrder = null, 
        int? maxRows = null, 
        int? skipRows = null, 
        string? sqlScript = null, 
        string? format = null);
    Task<ResponseResult> SaveSharedVariableListDataByUserGroupKeyAsync(string userGroupKey, string instructionJson);
    Task<ResponseResult> CreateVariableListByUserGroupKeyAsync(string userGroupKey, CreateVariableListRequest request);
    Task<ResponseResult> UpdateVariableListByUserGroupKeyAsync(string userGroupKey, UpdateVariableListRequest request);
    Task<ResponseResult> DeleteVariableListByUserGroupKeyAsync(string userGroupKey, string name);
    
    /// <summary>
    /// Row-level edits take an integer userGroupId instead of a key. Add returns the stored row as
    /// VariableListDataResponse, update addresses a row by rowId, and delete addresses it by
    /// lineNumber.
    /// </summary>
    Task<ResponseResult<VariableListDataResponse>> AddVariableListItem(int userGroupId, string dataSourceName, Dictionary<string, object> data);
    Task<ResponseResult> UpdateVariableListItem(int userGroupId, string listName, int rowId, Dictionary<string, object> data);
    Task<ResponseResult> DeleteVariableListItem(int userGroupId, string dataSourceName, int lineNumber);
    #endregion

    #region Import & Export
    /// <summary>
    /// Import reads from a stream. The file type, delimiter and mode arrive as strings, and name
    /// may be null.
    /// </summary>
    Task<ResponseResult> ImportSharedVariableListData(Stream fileStream, string filetype, string? name, string? delimiter, string? mode);
    Task<ResponseResult<byte[]>> ExportSharedVariableListAsync(int sharedVariableListId);
    Task<ResponseResult<byte[]>> ExportSharedVariableListContentAsync(int sharedVariableListId);
    /// <summary>
    /// The zip variants take a list of ids and return one byte array covering all of them.
    /// </summary>
    Task<ResponseResult<byte[]>> ExportSharedVariableListsAsZipAsync(List<int> sharedVariableListIds);
    Task<ResponseResult<byte[]>> ExportSharedVariableListsContentAsZipAsync(List<int> sharedVariableListIds);
    Task<ResponseResult<byte[]>> ExportHubFlowOutputListAsync(int hubFlowOutputListId, int userGroupId);
    #endregion IMPORT & Export

    #region ListPermissions
    /// <summary>
    /// validateAgainstCurrentUserGroup defaults to true, so a caller has to pass false to turn it
    /// off.
    /// </summary>
    Task<ResponseResult<SharedVariableListPermissionsResponse>> GetVariableListPermissionsAsync(int sharedVariableListId, int userGroupId, bool validateAgainstCurrentUserGroup = true);
    Task<ResponseResult> SaveVariableListPermissionsAsync(SharedVariableListPermissionsRequest response);
    #endregion
    #region UserSettings
    Task<ResponseResult<int>> OptimizeColumnLengthAsync(int sharedVariableListID, string columnName);

    #region ColumnSettings
    Task UpdateColumnWidthAsync(ResizeColumnRequest viewModel);
    Task UpdateColumnIndicesAsync(ReorderColumnsRequest viewModel);
    #endregion

    #region ListRows
    Task UpdateSortingAsync(SortRequest viewModel);
    Task UpdateRowsPerPageAsync(RowsPerPageRequest viewModel);
    Task UpdateFilterAsync(FilterRequest viewModel);
    Task UpdateColumnVisibilityAsync(SharedVariableListMetaDataRequest viewModel);
    #endregion
    
    Task RemoveAllListUserSettingsAsync(int sharedVariableListId);

    Task<ResponseResult<SharedVariableListMetaDataResponse>> GetListMetaDataAsync(int sharedVariableListID, int userGroupId);
    Task<ResponseResult<Dictionary<string, int>>> GetColumnMaxCharLengthsAsync(int sharedVariableListID, int userGroupId);
    Task<ResponseResult<Dictionary<string, List<string>>>> GetIndexedColumnsAsync(int sharedVariableListID, int userGroupId);
    Task<ResponseResult<List<SharedVariableListPermissionsResponse>>> GetListsPermissionsAsync(int userGroupId);
    Task<ResponseResult<List<string>>> GetSharedVariableListColumnNamesAsync(int sharedVariableListId, int userGroupId);
    Task<ResponseResult<SharedVariableListInfoResponse>> GetListInfoByIdAsync(int sharedVariableListId, int userGroupId);
    #endregion UserSettings
}
