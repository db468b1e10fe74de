/*
 * Identifies an existing API key by ApiKeyId within the user group held by the base record.
 */
using System.Security.Cryptography;

namespace Obdenix.HUB.BLL.DTO.Request.ApiKey;

public record ApiKeyRequest(int UserGroupId) : BaseApiKeyRequest(UserGroupId)
{
    public int ApiKeyId { get; set; }
}
