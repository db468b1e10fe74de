/*
 * Exposes API key management as POST-only actions. Each action copies fields from its JSON body
 * into one IApiKeyService call and returns the service's ResponseResult unchanged. Login and
 * access checks run first in the inherited filter. After the action, BaseApiController turns any
 * errors in that result into an error status.
 */
namespace Obdenix.HUB.Controllers;

using BLL.Abstractions.Services;
using BLL.DTO.Request.ApiKey;
using BLL.DTO.Response;
using BLL.DTO.Response.ApiKey;
using Data.Common.Enums;
using Data.Models;
using Microsoft.AspNetCore.Mvc;
using Web.Common.Attributes;
using Web.Common.DTO;

/// <summary>
/// No action has its own HUBAuthorize, so the inherited filter admits a logged-in caller who holds
/// at least one of these two rights and answers 403 otherwise.
/// </summary>
[HUBAuthorize(new[] { AccessRightEnum.UserGroupAdministrator, AccessRightEnum.ApiKeys }, false)]
public class ApiKeysController : BaseApiAuthController
{
	private readonly IApiKeyService _apiKeyService;

	public ApiKeysController(
		IApiKeyService apiKeyService,
		IAuthSessionService session,
		ISecurityService security) : base(session, security)
	{
		_apiKeyService = apiKeyService;
	}

	[HttpPost]
	public async Task<ActionResult<IEnumerable<ApiKey>>> GetAll([FromBody] ApiKeyRequest apiKeyRequest)
	{
		ResponseResult<List<ApiKeyResponse>> response = await _apiKeyService.GetAllApiKeysAsync(apiKeyRequest.UserGroupId);

		return Json(response);
	}

	[HttpPost]
	public async Task<ActionResult<ApiKey>> GetApiKey([FromBody] ApiKeyRequest apiKeyRequest)
	{
		ResponseResult<ApiKeyResponse> response = await _apiKeyService
			.GetApiKeyByIdAsync(apiKeyRequest.ApiKeyId, apiKeyRequest.UserGroupId);

		return Json(response);
	}

	[HttpPost]
	public async Task<ActionResult<ApiKey>> Create([FromBody] CreateApiKeyRequest apiKey)
	{
		ResponseResult<ApiKeyResponse> response = await _apiKeyService
			.CreateApiKeyAsync(apiKey.Scopes, apiKey.ExpiresInDays, apiKey.UserGroupId);

		return Json(response);
	}

	[HttpPost]
	public async Task<IActionResult> Update([FromBody] UpdateApiKeyRequest apiKey)
	{
		ResponseResult<bool> response = await _apiKeyService.UpdateApiKeyAsync(
			apiKey.ApiKeyId,
			apiKey.UserGroupId,
			apiKey.Scopes);

		// Ok wraps the result in an ObjectResult, which the error status rewrite handles just like
		// the Json results above.
		return Ok(response);
	}

	[HttpPost]
	public async Task<IActionResult> Delete([FromBody] ApiKeyRequest apiKeyRequest)
	{
		ResponseResult<bool> response = await _apiKeyService.DeleteApiKeyAsync(apiKeyRequest.ApiKeyId, apiKeyRequest.UserGroupId);

		return Ok(response);
	}
}
