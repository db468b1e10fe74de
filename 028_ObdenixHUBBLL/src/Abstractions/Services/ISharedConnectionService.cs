/*
 * Contract for listing, saving and deleting shared connections and for listing connection types.
 * GetSharedConnectionsByUserGroupKeyAsync selects the group by its key string.
 */
using Obdenix.HUB.BLL.DTO.Request.SharedConnections;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services;

public interface ISharedConnectionService
{
    Task<ResponseResult> GetSharedConnectionsAsync();
    Task<ResponseResult> DeleteConnection(SharedConnectionBaseRequest getParam);
    Task<ResponseResult> SaveSharedConnectionAsync(SharedConnectionSaveRequest sharedConnectionSaveParams);
    Task<ResponseResult> SharedConnectionTypesAsync();
    Task<ResponseResult> GetSharedConnectionsByUserGroupKeyAsync(string userGroupKey);
}
