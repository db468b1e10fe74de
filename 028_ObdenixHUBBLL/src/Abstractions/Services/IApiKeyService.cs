using Obdenix.HUB.BLL.DTO.Response.ApiKey;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services
{
    /// <inheritdoc/>
    public interface IApiKeyService
    {            
        /// <inheritdoc/>
        public Task<ResponseResult<List<ApiKeyResponse>>> GetAllApiKeysAsync(int userGroupId);
        /// <inheritdoc/>
        public Task<ResponseResult<ApiKeyResponse>> GetApiKeyByIdAsync(int apiKeyId, int userGroupId);
        /// <inheritdoc/>
        public Task<ResponseResult<ApiKeyResponse>> CreateApiKeyAsync(string scopes, int expireInDays, int userGroupId);
        /// <inheritdoc/>
        public Task<ResponseResult<bool>> UpdateApiKeyAsync(int apiKeyId, int userGroupId,  string scopes);

        /// <inheritdoc/>
        public Task<ResponseResult<bool>> DeleteApiKeyAsync(int apiKeyId ,int userGroupId);
      
    }
}
