namespace Obdenix.HUB.Controllers;

using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using BLL.Abstractions.Services;
using BLL.DTO.Request.Auth;
using BLL.DTO.Response;
using BLL.DTO.Response.Auth;
using Common.Helpers;
using Core;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.AspNetCore.Mvc;
using Web.Common.DTO;

public class AuthController : BaseApiController
{
	private readonly IAuthSessionService _authSessionService;
	private readonly IAuthService _authService;

  /// <summary>
  /// Derives from BaseApiController, not the auth base, so these actions run without a login check
  /// or session extension.
  /// </summary>
  public AuthController(IAuthSessionService authSessionService, IAuthService authService)
	{
    _authSessionService = authSessionService;
    _authService = authService;
	}

	[HttpPost]
	public async Task<IActionResult> SsoCheck()
	{
		if (!await WindowsSsoSettings.IsAvailableAsync(HttpContext))
		{
			return Json(new ResponseResult<SsoCheckResponse>(null, null, new SsoCheckResponse { IsAuthenticated = false }));
		}

		// Reads the Negotiate result without signing in; the identity only lives for this request.
		AuthenticateResult result = await HttpContext.AuthenticateAsync(NegotiateDefaults.AuthenticationScheme);

		if (!result.Succeeded)
		{
			// No Windows identity attached yet → issue a challenge so the browser
			// starts the SPNEGO flow.  The 401 response carries the Negotiate
			// WWW-Authenticate header; the browser then retries with an Authorization
			// header.
			await HttpContext.ChallengeAsync(NegotiateDefaults.AuthenticationScheme);

			// The challenge has already written the 401 response, so nothing else may be written
			// to the body.
			return new EmptyResult();
		}

		IIdentity? identity = result.Principal?.Identity;
		// Only a WindowsIdentity counts; any other authenticated identity type reports false.
		bool isAuthenticated = identity is WindowsIdentity { IsAuthenticated: true };
		string userName = WindowsUserHelper.GetUser(identity?.Name).UserName;

		return Json(new ResponseResult<SsoCheckResponse>(
			null,
			null,
			new SsoCheckResponse
			{
				IsAuthenticated = isAuthenticated,
				UserName = userName,
			}));
	}

	[HttpPost]
	public async Task<IActionResult> SsoLogin()
	{
		// The login must be refused when Windows SSO is not enabled.
		if (!await WindowsSsoSettings.IsAvailableAsync(HttpContext))
		{
			// 419 travels in the result, and BaseApiController uses it as the HTTP status because
			// the result carries an error.
			return Json(new ResponseResult("Windows SSO is not enabled on this Hub.", null, 419));
		}

		AuthenticateResult result = await HttpContext.AuthenticateAsync(NegotiateDefaults.AuthenticationScheme);

		if (!result.Succeeded)
		{
			// No WindowsIdentity yet → kick off the SPNEGO handshake.
			await HttpContext.ChallengeAsync(NegotiateDefaults.AuthenticationScheme);

			return new EmptyResult();
		}

		// Lift the Windows identity into the ASP.NET Core User property so that
		// the login sees it.  No SignInAsync here — the login itself is done by
		// the auth service without password validation.
		HttpContext.User = result.Principal!;

		// A null request with the SSO flag makes the service log in from HttpContext.User, which
		// is why it is set just above.
		ResponseResult<LoginResponse> response = await _authService.LoginAsync(null, true);

		return Json(response);
	}

	[HttpPost]
	public async Task<IActionResult> Login([FromBody] LoginRequest actionParams)
	{
		ResponseResult<LoginResponse> response = await _authService.LoginAsync(actionParams);

		return Json(response);
	}

	[HttpPost]
	public async Task<IActionResult> Logout()
	{
		ResponseResult response = await _authService.LogoutAsync();

		return Json(response);
	}

	[HttpPost]
	public ActionResult<ResponseResult> GetCurrentUserInfo()
	{
		// UserID 0 or below means no session; a null payload is returned with status 200 instead
		// of 401.
		if (_authSessionService.UserID > 0)
		{
		  return new ResponseResult<UserInfoResponse>(null, null, new UserInfoResponse { Username = _authSessionService.UserName });
		}

		return new ResponseResult<UserInfoResponse>(null, null, null);
	}

	[HttpPost]
	public async Task<ActionResult<ResponseResult>> GetAvailableUsers()
	{
		ResponseResult response = await _authService.GetUsersAsync();
		return Json(response);
	}

	[HttpPost]
	public ActionResult<ResponseResult> GetHubVersion()
	{
		var assembly = Assembly.GetExecutingAssembly();
		FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);

		// FileVersion is null when the assembly has no file version resource, and ToString on it
		// then throws.
		return Json(new ResponseResult<string>(null, null, fileVersion.FileVersion.ToString()));
	}
}
