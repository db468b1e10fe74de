using Obdenix.HUB.BLL.DTO.Response.AccessRight;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services
{
    /// <summary>
    /// Service for access right management
    /// </summary>
    public interface IAccessRightService
    {
        /// <summary>
        /// Adds a user to the admin group if the admin group is empty.
        /// </summary>
        /// <param name="userId">user id</param>
        /// <returns>true or false if user has no access</returns>
        Task<ResponseResult<bool>> AddUserToAdminUserGroupAsync(int userId);

        /// <summary>
        /// Checks if user is in the admin user group.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <returns>true or false if user has no access</returns>
        Task<ResponseResult<bool>> IsUserInAdminUserGroupAsync(int userId);

        /// <summary>
        /// Gets the access rights for user with the given user id.
        /// </summary>
        /// <param name="userId">user id</param>
        /// <returns></returns>
        Task<ResponseResult<List<AccessRightResponse>>> GetAccessRightsByUserIdAsync(int userId);

        /// <summary>
        /// Lists every access right known to the service, not only those held by one user.
        /// </summary>
        Task<ResponseResult<List<AccessRightResponse>>> GetAccessRightsAsync();

        /// <summary>
        /// Returns whether the given user holds the right with this name; the name must match the
        /// stored right's name.
        /// </summary>
        Task<ResponseResult<bool>> HasUserAccessRight(int userId, string accessRightName);
    }
}
