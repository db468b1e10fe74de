/*
 * Serves the runtime web UI and its cookie login. Most actions forward a named request with
 * parameters to RuntimeManagementService.RequestAsync and return its result unchanged. The login,
 * logout and login-page actions manage sign-in themselves. Login checks the credentials with
 * UserManagementService, builds a claims principal, adds the user's roles to it, and signs in with
 * the cookie scheme that matches the connection. Every sign-in path first signs out of both
 * schemes, so at most one session cookie remains.
 */
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Obdenix.WebServer.Core.Filters;
using Obdenix.WebServer.Core.ModelBinders;
using Obdenix.WebServer.Helpers;
using Obdenix.WebServer.Services.UserManagement;
using Obdenix.HUB.Common.PipeCommunication;
using System;

namespace Obdenix.WebServer.ApiControllers
{
    /// <summary>
    /// These class attributes require authentication by either cookie scheme on every action,
    /// except the actions marked AllowAnonymous.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    [Authorize(AuthenticationSchemes = "CookieAuthentication,CookieAuthenticationSecure")]
    [AllowCookieRedirect]
    [ProcessActionResult]
    public class RuntimeWebPageManagementController(IServiceProvider serviceProvider) : BaseApiController(serviceProvider)
    {
        [HttpGet("/")]
        public async Task<BaseMessage> OverviewPageAsync(CancellationToken cancellationToken)
        {
            // Uses RolesFromObdenixHub when it is non-null; otherwise the role is looked up from
            // the logged-in user name and the Windows-admin flag.
            var role = RolesFromObdenixHub ?? await UserManagementService.RoleGetByUsernameAsync(IsWindowsAdminUser, LoggedInUserName).ConfigureAwait(false);

            var param = new Dictionary<string, object>
            {
                { "role", role },
                { "username", this.LoggedInUserName },
            };
            return await RuntimeManagementService.RequestAsync("GetOverviewPage", param, cancellationToken).ConfigureAwait(false);
        }

        [HttpGet]
        [Route("/favicon"), Route("/favicon.ico"), Route("/favicon.png"), Route("/images/favicon.png")]
        public async Task<object> GetFaviconAsync(CancellationToken cancellationToken)
        {
            // The leading slash is trimmed, so "/images/favicon.png" is sent as
            // "images/favicon.png". GetFileAsync instead sends its path with the slash kept.
            return await RuntimeManagementService.RequestAsync("GetFavicon", HttpContext.Request.Path.Value.TrimStart('/'), cancellationToken).ConfigureAwait(false);
        }

        [HttpGet("/images/screenshot.png")]
        [Authorize(Roles = "CanTakeScreenshot")]
        public async Task<object> GetScreenshotImageAsync([FromQuery] string d, [FromQuery] string r, CancellationToken cancellationToken)
        {
            // A query value that is absent binds as null and is stored in the dictionary as a null
            // value.
            var param = new Dictionary<string, string>
            {
                { "d", d },
                { "r", r }
            };
            return await RuntimeManagementService.RequestAsync("GetScreenshotImage", param, cancellationToken).ConfigureAwait(false);
        }

        [HttpGet("/login")]
        [AllowAnonymous]
        public async Task<object> GetLoginPageAsync(CancellationToken cancellationToken)
        {
            // Opening the login page signs out of both cookie schemes, so visiting /login ends any
            // current session.
            await HttpContext.SignOutAsync("CookieAuthentication").ConfigureAwait(false);
            await HttpContext.SignOutAsync("CookieAuthenticationSecure").ConfigureAwait(false);
            // Passes null as the parameter here, whereas a failed login passes false to the same
            // request.
            return await RuntimeManagementService.RequestAsync("GetLoginPage", null, cancellationToken).ConfigureAwait(false);
        }


        [HttpPost("/login/")]
        [AllowAnonymous]
        public async Task<object> LoginAsync([FromForm] string username, [FromForm] string password, CancellationToken cancellationToken)
        {
            // A null authInfo.user means authentication failed.
            var authInfo = await UserManagementService.AuthenticateAsync(username, password).ConfigureAwait(false);

            if (authInfo.user == null)
            {
                // Falls back to "unknown" when the connection has no remote address, so the
                // failure is still logged.
                var remoteIp = HttpContext.Connection.RemoteIpAddress?.ToString() ?? "unknown";
                AuthEventLogger.LogFailedLogin(username, remoteIp);

                return await RuntimeManagementService.RequestAsync("GetLoginPage", false, cancellationToken).ConfigureAwait(false);
            }

            var httpsConnection = HttpContext.Request.IsHttps;
            // HTTPS requests get the secure cookie scheme and plain HTTP requests get the other
            // one.
            var scheme = httpsConnection ? "CookieAuthenticationSecure" : "CookieAuthentication";

            // Clears both schemes before signing in, so a cookie from the other scheme does not
            // outlive the new session.
            await HttpContext.SignOutAsync("CookieAuthentication");
            await HttpContext.SignOutAsync("CookieAuthenticationSecure");

            // Create Windows-like User-Identity
            var claim = new []
            {
                new Claim(ClaimTypes.NameIdentifier, authInfo.user.ID),
                new Claim(ClaimTypes.Name, authInfo.user.Username),
                new Claim("IsWindowsAdmin", $"{authInfo.user.IsWindowsAdmin}")
            };
            // The identity's authentication type is the chosen scheme, which matches the scheme
            // passed to SignInAsync.
            var userIdentity = new ClaimsIdentity(claim, scheme);
            var userPrincipal = new ClaimsPrincipal(userIdentity);
            // Roles are added before SignInAsync so that they are part of the principal written
            // into the cookie. The role checks on the screenshot and resource actions rely on
            // them.
            await UserManagementService.AddUserRolesToIdentityAsync(authInfo.user.IsWindowsAdmin, userPrincipal).ConfigureAwait(false);
            // IsPersistent makes the cookie outlive the browser session.
            await HttpContext.SignInAsync(scheme, userPrincipal, new AuthenticationProperties() { IsPersistent = true }).ConfigureAwait(false);
            return Redirect("/");
        }

        [HttpGet("/logout")]
        public async Task<object> LogoutAsync()
        {
            // Logout clears both schemes, because it cannot tell which one the session used.
            await HttpContext.SignOutAsync("CookieAuthentication").ConfigureAwait(false);
            await HttpContext.SignOutAsync("CookieAuthenticationSecure").ConfigureAwait(false);
            return Redirect("/login");
        }

        [HttpPost("/resourceupload")]
        [Authorize(Roles = "CanManageVisualizations")]
        public async Task<object> ResourceUploadAsync([FromQuery] string id, [FromQuery] string resid, [FromFormFiles] byte[] file, CancellationToken cancellationToken)
        {
            var role = RolesFromObdenixHub ?? await UserManagementService.RoleGetByUsernameAsync(IsWindowsAdminUser, LoggedInUserName).ConfigureAwait(false);

            var param = new Dictionary<string, object>
            {
                { "id", id },
                { "role", role },
                { "resid", resid },
                { "file", file },
                { "username", this.LoggedInUserName },
            };
            return await RuntimeManagementService.RequestAsync("ResourceUpload", param, cancellationToken).ConfigureAwait(false);
        }

        [HttpGet("/resourcedownload")]
        [Authorize(Roles = "CanManageVisualizations")]
        public async Task<object> ResourceDownloadAsync([FromQuery] string id, [FromQuery] string resid, CancellationToken cancellationToken)
        {
            // Unlike the upload, the download sends neither the role nor the user name.
            var param = new Dictionary<string, object>
            {
                { "id", id },
                { "resid", resid },
            };
            return await RuntimeManagementService.RequestAsync("ResourceDownload", param, cancellationToken).ConfigureAwait(false);
        }

        [HttpGet]
        [Route("/images/{param}"), Route("/themes/{param}")]
        public async Task<object> GetFileAsync(CancellationToken cancellationToken)
        {
            // The {param} route value is not bound; the full request path, with its leading slash,
            // identifies the file.
            return await RuntimeManagementService.RequestAsync("GetFile", HttpContext.Request.Path.Value, cancellationToken).ConfigureAwait(false);
        }
    }
}
