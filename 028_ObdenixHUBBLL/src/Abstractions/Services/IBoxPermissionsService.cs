/*
 * Declares one lookup returning a box's permissions for a given user group, wrapped in a
 * ResponseResult.
 */
using Obdenix.HUB.BLL.DTO.Response.BoxPermission;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services
{
    /// <inheritdoc/>
    public interface IBoxPermissionsService
    {
        Task<ResponseResult<BoxPermissionResponse>> GetPermissionsAsync(int userGroupId, int boxId);
    }
}
