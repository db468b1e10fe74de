/*
 * Request to create an API key for a user group, with a lifetime in days and a scopes string.
 */
using System.Security.Cryptography;

namespace Obdenix.HUB.BLL.DTO.Request.ApiKey;

public record CreateApiKeyRequest(int ExpiresInDays, string Scopes, int UserGroupId) : BaseApiKeyRequest(UserGroupId)
{

}
