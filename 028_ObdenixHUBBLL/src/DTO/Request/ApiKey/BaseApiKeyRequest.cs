/*
 * Abstract positional record holding the user group id that the create, update and key-lookup
 * requests pass up to it.
 */
using System.Security.Cryptography;

namespace Obdenix.HUB.BLL.DTO.Request.ApiKey;

public abstract record BaseApiKeyRequest(int UserGroupId);
