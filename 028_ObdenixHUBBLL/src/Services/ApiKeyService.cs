/*
 * Manages API keys that belong to a user group: listing non-revoked keys, reading one, creating,
 * changing scopes and deleting. Each public method runs the same gate in order: first
 * CheckIfCurrentUserHasRightsAsync, which stops non-admins from touching the admin group's keys,
 * then method-specific input checks, then Validate for the ids and the group's existence. Only
 * then does it read or write through ApiKeyRepository and commit with SaveChangesAsync. Results
 * come back in ResponseResult, with 400 for refused input, 404 when a key to update or delete is
 * not found, and a logged error result for exceptions.
 */
using Serilog;
using Microsoft.AspNetCore.Http;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Response.ApiKey;
using Obdenix.HUB.Common;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using System.Security.Cryptography;

namespace Obdenix.HUB.BLL.Services;

public class ApiKeyService : IApiKeyService
{
    #region Properties

    private readonly IAuthSessionService _authSessionService;
    private readonly IObdenixHUBDatabase _obdenixDatabase;

    public ApiKeyService(
        IObdenixHUBDatabase obdenixDatabase,
        IAuthSessionService authSessionService)
    {
        _authSessionService = authSessionService;
        _obdenixDatabase = obdenixDatabase;
    }

    #endregion

    #region Methods

    #region Private

    /// <summary>
    /// Returns an error message rather than throwing, and null means allowed. Admins pass straight
    /// through. For anyone else the requested group is compared against the admin group, so a
    /// non-admin may manage any group's keys except the admin group's.
    /// </summary>
    private async Task<string> CheckIfCurrentUserHasRightsAsync(int userGroupId)
    {
        var isAdmin = await _obdenixDatabase.Users.IsAdmin(_authSessionService.UserID);
        if (!isAdmin)
        {
            var adminUserGroup = await _obdenixDatabase.UserGroupAccessRightRepository.GetAdminUserGroup();
            var userGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupId);
            if (userGroup.UserGroupId == adminUserGroup.UserGroupId)
                return "Current user can not manage admin user group api keys";
        }

        return null;
    }

    #endregion

    #region Implementation of IApiKeyService

    public async Task<ResponseResult<List<ApiKeyResponse>>> GetAllApiKeysAsync(int userGroupId)
    {
        try
        {
            // The variable holds the message returned by the rights check, not an exception
            // object. A non-null value means the request is refused with 400.
            var invalidOperationException = await CheckIfCurrentUserHasRightsAsync(userGroupId);
            if (invalidOperationException != null)
            {
                return new ResponseResult<List<ApiKeyResponse>>(invalidOperationException, null, null, StatusCodes.Status400BadRequest);
            }
            var validationResult = await Validate(userGroupId);
            if (!validationResult.isValid)
            {
                return new ResponseResult<List<ApiKeyResponse>>(validationResult.validationMessage, null, null, StatusCodes.Status400BadRequest);
            }

            // Only keys of this group whose Revoked flag is false are listed.
            var keys = await _obdenixDatabase.ApiKeyRepository.FindAsync(ak => ak.UserGroupID == userGroupId && !ak.Revoked);
            return new ResponseResult<List<ApiKeyResponse>>(null, null, keys.Select(ConvertToResponse).ToList());
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult<List<ApiKeyResponse>>("Error occurred while retrieving api keys.", null, null);
        }
    }

    public async Task<ResponseResult<ApiKeyResponse>> GetApiKeyByIdAsync(int apiKeyId, int userGroupId)
    {
        try
        {
            var invalidOperationException = await CheckIfCurrentUserHasRightsAsync(userGroupId);
            if (invalidOperationException != null)
            {
                return new ResponseResult<ApiKeyResponse>(invalidOperationException, null, null, StatusCodes.Status400BadRequest);
            }
            var validationResult = await Validate(userGroupId, true, apiKeyId);
            if (!validationResult.isValid)
            {
                return new ResponseResult<ApiKeyResponse>(validationResult.validationMessage, null, null, StatusCodes.Status400BadRequest);
            }

            // Both the key id and the group must match. A key id from another group therefore
            // yields null, which ConvertToResponse passes on as null data in a success result.
            var key = await _obdenixDatabase.ApiKeyRepository.GetSingleOrDefaultAsync(a => a.ApiKeyId == apiKeyId && a.UserGroupID == userGroupId);
            return new ResponseResult<ApiKeyResponse>(null, null, ConvertToResponse(key));
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult<ApiKeyResponse>("Error occurred while retrieving api key.", null, null);
        }
    }

    public async Task<ResponseResult<ApiKeyResponse>> CreateApiKeyAsync(string scopes, int expireInDays, int userGroupId)
    {
        try
        {
            var invalidOperationException = await CheckIfCurrentUserHasRightsAsync(userGroupId);
            if (invalidOperationException != null)
            {
                return new ResponseResult<ApiKeyResponse>(invalidOperationException, null, null, StatusCodes.Status400BadRequest);
            }
            // Blank scopes are refused first; after that the comma-separated list is split and
            // checked entry by entry.
            if (string.IsNullOrWhiteSpace(scopes))
            {
                return new ResponseResult<ApiKeyResponse>("Scopes cannot be empty.", null, null, StatusCodes.Status400BadRequest);
            }

            // This is true when at least one entry is not in Scopes.AllScopes. Split does not
            // trim, so in "read, write" the second entry is checked as " write" with its leading
            // space.
            var isScopeValid = scopes.Split(",").Any(scope => !Scopes.AllScopes.Contains(scope));
            if (isScopeValid)
            {
                return new ResponseResult<ApiKeyResponse>("Invalid scope value.", null, null, StatusCodes.Status400BadRequest);
            }

            // Zero days is refused. -1 is handled below as a key with no expiry, and any other
            // value sets an expiry that many days from now.
            if (expireInDays == 0)
            {
                return new ResponseResult<ApiKeyResponse>("Invalid expire In days value.", null, null, StatusCodes.Status400BadRequest);
            }

            var validationResult = await Validate(userGroupId);
            if (!validationResult.isValid)
            {
                return new ResponseResult<ApiKeyResponse>(validationResult.validationMessage, null, null, StatusCodes.Status400BadRequest);
            }

            // Example: expireInDays 30 sets ExpiryDate to the current UTC time plus 30 days, while
            // -1 leaves it null. The creator is taken from the current auth session's UserID.
            var newApiKey = await _obdenixDatabase.ApiKeyRepository.AddAsync(new ApiKey
            {
                CreatedBy = _authSessionService.UserID,
                CreatedDate =  DateTime.UtcNow,
                ExpiryDate = expireInDays != -1 ?  DateTime.UtcNow.AddDays(expireInDays) : null,
                Key = GenerateApiKey(20),
                Scopes = scopes,
                UserGroupID = userGroupId
            });
            // The key is committed before the response is built, and if saving throws, the catch
            // reports a creation error.
            await _obdenixDatabase.SaveChangesAsync();

            return new ResponseResult<ApiKeyResponse>(null, null, ConvertToResponse(newApiKey));
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult<ApiKeyResponse>("Error occurred while creating api key.", null, null);
        }
    }

    public async Task<ResponseResult<bool>> UpdateApiKeyAsync(int apiKeyId, int userGroupId, string scopes)
    {
        try
        {
            var invalidOperationException = await CheckIfCurrentUserHasRightsAsync(userGroupId);
            if (invalidOperationException != null)
            {
                return new ResponseResult<bool>(invalidOperationException, null, false, StatusCodes.Status400BadRequest);
            }
            if (string.IsNullOrWhiteSpace(scopes))
            {
                return new ResponseResult<bool>("Scopes cannot be empty.", null, false, StatusCodes.Status400BadRequest);
            }

            var validationResult = await Validate(userGroupId, true, apiKeyId);
            if (!validationResult.isValid)
            {
                return new ResponseResult<bool>(validationResult.validationMessage, null, false, StatusCodes.Status400BadRequest);
            }

            // The lookup requires both the key id and the group, so an existing key that belongs
            // to another group is reported as not found.
            var key = await _obdenixDatabase.ApiKeyRepository.GetSingleOrDefaultAsync(a => a.ApiKeyId == apiKeyId && a.UserGroupID == userGroupId);
            if (key == null)
            {
                return new ResponseResult<bool>("The requested API key was not found.", null, false, StatusCodes.Status404NotFound);
            }

            // Only Scopes changes; the key value, expiry and group stay as they were.
            key.Scopes = scopes;
            _obdenixDatabase.ApiKeyRepository.Update(key);
            await _obdenixDatabase.SaveChangesAsync();

            return new ResponseResult<bool>(null, null, true);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult<bool>("Error occurred while updating api key.", null, false);
        }
    }

    public async Task<ResponseResult<bool>> DeleteApiKeyAsync(int apiKeyId, int userGroupId)
    {
        try
        {
            var invalidOperationException = await CheckIfCurrentUserHasRightsAsync(userGroupId);
            if (invalidOperationException != null)
            {
                return new ResponseResult<bool>(invalidOperationException, null, false, StatusCodes.Status400BadRequest);
            }
            var validationResult = await Validate(userGroupId, true, apiKeyId);
            if (!validationResult.isValid)
            {
                return new ResponseResult<bool>(validationResult.validationMessage, null, false, StatusCodes.Status400BadRequest);
            }

            var key = await _obdenixDatabase.ApiKeyRepository.GetSingleOrDefaultAsync(a => a.ApiKeyId == apiKeyId && a.UserGroupID == userGroupId);
            if (key == null)
            {
                return new ResponseResult<bool>("The requested API key was not found.", null, false, StatusCodes.Status404NotFound);
            }

            // The key row is removed outright rather than marked revoked.
            _obdenixDatabase.ApiKeyRepository.Remove(key);
            await _obdenixDatabase.SaveChangesAsync();

            return new ResponseResult<bool>(null, null, true);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult<bool>("Error occurred while deleting api key.", null, false);
        }
    }

    #endregion

    /// <summary>
    /// Checks run in order and stop at the first failure: the key id (only when validateApiKeyId is
    /// set), then a zero group id, then a database lookup that the group exists. The returned tuple
    /// lets callers turn the message straight into a 400 result.
    /// </summary>
    private async Task<(bool isValid, string validationMessage)> Validate(int userGroupId, bool validateApiKeyId = false, int? apiKeyId = null)
    {
        if (validateApiKeyId)
        {
            // A missing key id and a zero key id both count as invalid; negative ids pass this
            // check.
            if (!apiKeyId.HasValue || apiKeyId == 0)
                return (false, "Invalid api key id.");
        }

        if (userGroupId == 0)
        {
            return (false, "Invalid user group id.");
        }

        if (!await _obdenixDatabase.UserGroupRepository.AnyAsync(ug => ug.UserGroupId == userGroupId))
        {
            return (false, "User group not found.");
        }

        return (true, null);
    }

    /// <summary>
    /// A null key gives a null response, which is how a missing key reaches callers as null data.
    /// The stored comma-joined scope string is split back into an array, and a null string gives a
    /// null array.
    /// </summary>
    private ApiKeyResponse ConvertToResponse(ApiKey apiKey)
    {
        if (apiKey == null) return null;

        return new ApiKeyResponse()
        {
            ApiKeyId = apiKey.ApiKeyId,
            UserGroupId = apiKey.UserGroupID,
            Key = apiKey.Key,
            ExpiryDate = apiKey.ExpiryDate,
            Scopes = apiKey.Scopes?.Split(",")
        };
    }

    /// <summary>
    /// Fills length bytes from the cryptographic random generator and writes them as lowercase hex
    /// with no separators, so the 20 bytes used on creation give a 40-character key. Example: bytes
    /// 0xAB, 0x01 become "AB-01" from BitConverter, then "ab01" after the replace and lowercase.
    /// </summary>
    private static string GenerateApiKey(int length)
    {
        using var rng = new RNGCryptoServiceProvider();
        var tokenData = new byte[length];
        rng.GetBytes(tokenData);
        return BitConverter.ToString(tokenData).Replace("-", "").ToLower();
    }

    #endregion
}
