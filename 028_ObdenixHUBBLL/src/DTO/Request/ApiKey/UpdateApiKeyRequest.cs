/*
 * Request to change the scopes string of API key ApiKeyId, passing UserGroupId up to the base
 * record.
 */
using System.Security.Cryptography;

namespace Obdenix.HUB.BLL.DTO.Request.ApiKey;

public record UpdateApiKeyRequest(int ApiKeyId, int UserGroupId, string Scopes) : BaseApiKeyRequest(UserGroupId)
{

}
