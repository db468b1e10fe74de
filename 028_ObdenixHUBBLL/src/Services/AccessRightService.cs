/*
 * Wraps the access-right repository calls of the shared database in ResponseResult envelopes. Each
 * public method queries or writes through UserGroupAccessRightRepository or
 * UserGroupUserRepository and maps entities to response DTOs where needed. Any exception is logged
 * and turned into an error result instead of propagating. Only the admin-group insert writes, and
 * it commits with SaveChangesAsync before reporting success.
 */
using Serilog;
using Microsoft.AspNetCore.Http;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Response.AccessRight;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Services;

public class AccessRightService : IAccessRightService
{
    #region Properties

    private readonly IAuthSessionService _authSessionService;
    private readonly IObdenixHUBDatabase _obdenixDatabase;

    public AccessRightService(
        IObdenixHUBDatabase obdenixDatabase,
        IAuthSessionService authSessionService)
    {
        _authSessionService = authSessionService;
        _obdenixDatabase = obdenixDatabase;
    }

    #endregion

    #region Methods

    #region Implementation of IAccessRightService

    public async Task<ResponseResult<bool>> AddUserToAdminUserGroupAsync(int userId)
    {
        try
        {
            // The admin group is looked up on every call rather than by a fixed id. When it is
            // missing the caller gets a 500 with data false, because the membership row cannot be
            // built without its UserGroupId.
            var adminUserGroup = await _obdenixDatabase.UserGroupAccessRightRepository.GetAdminUserGroup();
            if (adminUserGroup == null)
                return new ResponseResult<bool>("Admin user group does not exists.", null, false,
                    StatusCodes.Status500InternalServerError);

            // Success is reported only after SaveChangesAsync completes. An exception from either
            // this call or the save lands in the catch and yields false.
            await _obdenixDatabase.UserGroupUserRepository.AddAsync(new UserGroupUser
            {
                UserGroupId = adminUserGroup.UserGroupId,
                UserId = userId
            });

            await _obdenixDatabase.SaveChangesAsync();

            return new ResponseResult<bool>(null, null, true);
        }
        catch (Exception ex)
        {
            // Every catch in this class logs the full exception through Serilog's static logger
            // and then returns a failure result, so callers must inspect the result rather than
            // catch exceptions.
            Log.Error(ex, ex.Message);
            return new ResponseResult<bool>("Error occurred while adding user to the admin user group.", null, false);
        }
    }

    public async Task<ResponseResult<bool>> IsUserInAdminUserGroupAsync(int userId)
    {
        try
        {
            // The repository's answer becomes the data unchanged. On an exception the data is also
            // false, so only the error message separates a failed check from a user who is not an
            // admin.
            var isAdmin = await _obdenixDatabase.UserGroupAccessRightRepository.IsUserInAdminGroup(userId);
            return new ResponseResult<bool>(null, null, isAdmin);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult<bool>("Error occurred while checking if user in a admin user group.", null,
                false);
        }
    }

    public async Task<ResponseResult<List<AccessRightResponse>>> GetAccessRightsByUserIdAsync(int userId)
    {
        try
        {
            var accessRightResponses = await _obdenixDatabase.UserGroupAccessRightRepository.GetAccessRightsByUserId(userId);
            // Each repository row is projected to AccessRightResponse by id, name and description.
            // An empty result gives an empty list, while a failure gives null data.
            var response = accessRightResponses.Select(r => new AccessRightResponse(r.AccessRightId,r.Name, r.Description)).ToList();
            return new ResponseResult<List<AccessRightResponse>>(null, null, response);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult<List<AccessRightResponse>>(
                "Error while retrieving access right names by user id.", null, null);
        }
    }

    public async Task<ResponseResult<List<AccessRightResponse>>> GetAccessRightsAsync()
    {
        try
        {
            var accessRightResponses = await _obdenixDatabase.UserGroupAccessRightRepository.GetAccessRights();
            // Same projection as the per-user query, applied to all access rights.
            var response = accessRightResponses.Select(r => new AccessRightResponse(r.AccessRightId,r.Name, r.Description)).ToList();
            return new ResponseResult<List<AccessRightResponse>>(null, null, response);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult<List<AccessRightResponse>>(
                "Error while retrieving access right.", null, null);
        }
    }

    public async Task<ResponseResult<bool>> HasUserAccessRight(int userId, string accessRightName)
    {
        try
        {
            // The right is matched by its name string, not by an id. As with the admin check, a
            // failure also yields false and is told apart only by the message.
            var hasUserAccessRight =
                await _obdenixDatabase.UserGroupAccessRightRepository.HasUserAccessRight(userId, accessRightName);

            return new ResponseResult<bool>(null, null, hasUserAccessRight);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult<bool>("Error occurred while checking if user has an access right.", null, false);
        }
    }

    #endregion

    #endregion
}
