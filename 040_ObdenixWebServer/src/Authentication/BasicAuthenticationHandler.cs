/*
 * Authenticates requests that carry a Basic Authorization header by decoding the user name and
 * password and checking them through the user management service. Bearer and DeviceUserAccessToken
 * headers get a null result and are not checked here. A missing header gets a null result only
 * when the endpoint allows anonymous access. Each failure is logged with the client IP and
 * returned as a failed result. On success a claims principal with the user's ID, name and Windows
 * admin flag goes to the service for roles and is returned in a ticket.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Obdenix.Common.Logging;
using Obdenix.WebServer.Core.Attributes;
using Obdenix.WebServer.Helpers;
using Obdenix.WebServer.Services.UserManagement;
using Newtonsoft.Json;
using System;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using AuthenticationService = Obdenix.WebServer.Services.UserManagement.UserManagementService;

namespace Obdenix.WebServer.Authentication
{
    internal class BasicAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public BasicAuthenticationHandler(
            IOptionsMonitor<AuthenticationSchemeOptions> options,
            ILoggerFactory logger,
            UrlEncoder encoder,
            ISystemClock clock)
            : base(options, logger, encoder, clock)
        {
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // When the connection reports no remote address, the string "unknown" is logged
            // instead.
            string clientIp = Context.Connection.RemoteIpAddress?.ToString() ?? "unknown";
            (User user, string errorMessage) authInfo;

            try
            {
                Endpoint endpoint = Context.GetEndpoint();
                // The endpoint is null when no endpoint was matched, which leaves both attribute
                // lookups null, so a missing header then fails.
                AllowAnonymousAttribute allowAnonymousAttribute = endpoint?.Metadata.GetMetadata<AllowAnonymousAttribute>();

                if (!Request.Headers.ContainsKey("Authorization"))
                {
                    if (allowAnonymousAttribute is not null)
                    {
                        return null; // null means continue - do not fail
                    }

                    AuthEventLogger.LogFailedLogin("MissingHeader", clientIp);
                    return AuthenticateResult.Fail("Missing Authorization Header");
                }

                // Parse throws on a malformed header value, and the catch block turns that into a
                // failed result.
                AuthenticationHeaderValue authenticationHeader = AuthenticationHeaderValue.Parse(Request.Headers["Authorization"]);

                // Scheme names are compared with ordinal, case-sensitive string equality, so
                // "basic" falls through to the invalid-scheme failure.
                if (authenticationHeader.Scheme == "Bearer")
                {
                    return null; //continue with Handler
                }

                if (authenticationHeader.Scheme == "DeviceUserAccessToken")
                {
                    return null; //continue with Handler
                }

                if (authenticationHeader.Scheme != "Basic")
                {
                    AuthEventLogger.LogFailedLogin("InvalidScheme", clientIp);
                    return AuthenticateResult.Fail("Invalid Authorization Header");
                }

                // A header of just "Basic" gives a null parameter and invalid Base64 gives a
                // format error; both throw and end in the catch block.
                byte[] headerValue = Convert.FromBase64String(authenticationHeader.Parameter);
                // The split is limited to two parts, so "alice:pa:ss" yields user "alice" and
                // password "pa:ss". Text with no colon yields one element, and reading index 1
                // then throws into the catch block.
                string[] credentials = Encoding.UTF8.GetString(headerValue).Split(new[] { ':' }, 2);
                string username = credentials[0];
                string password = credentials[1];

                // Unless the endpoint carries AllowEmptyPassword, "alice:" decodes to an empty
                // password and is refused before the service is called.
                AllowEmptyPasswordAttribute? allowEmptyPasswordAttribute = endpoint?.Metadata.GetMetadata<AllowEmptyPasswordAttribute>();
                if (allowEmptyPasswordAttribute is null && String.IsNullOrEmpty(password))
                {
                    AuthEventLogger.LogFailedLogin(username, clientIp);
                    string message = "A user with an empty password is not valid. Please change the password";
                    // The failure text is kept in the request's Items under a fixed key, where
                    // later code in the same request can read it.
                    Context.Items["AuthErrorMessage"] = message;
                    return AuthenticateResult.Fail(message);
                }

                // From now on we authenticate the user against the Box and not any more against the hub server.
                authInfo = await AuthenticationService.AuthenticateAsync(username, password).ConfigureAwait(false);

                // The service returns a user and an error text together; a null user means
                // rejection, and its text is appended to the failure message.
                if (authInfo.user is null)
                {
                    AuthEventLogger.LogFailedLogin(username, clientIp);
                    string message = "Invalid Authorization: " + authInfo.errorMessage;
                    Context.Items["AuthErrorMessage"] = message;
                    return AuthenticateResult.Fail(message);
                }

                // User authentication test was successful
                AuthEventLogger.LogSuccessfulLogin(username, clientIp);
            }
            catch (Exception exception)
            {
                AuthEventLogger.LogFailedLogin("Exception", clientIp);
                await Log.Error(Messages.Get("AuthenticationError_ExceptionThrown") + exception).ConfigureAwait(false);
                return AuthenticateResult.Fail("Invalid Authorization Header");
            }

            // The try block only completes without returning after a non-null user was found, so
            // authInfo.user is set here.
            var claims = new[]
            {
                new Claim(ClaimTypes.NameIdentifier, authInfo.user.ID),
                new Claim(ClaimTypes.Name, authInfo.user.Username),
                new Claim("IsWindowsAdmin", $"{authInfo.user.IsWindowsAdmin}")
            };

            var claimsIdentity = new ClaimsIdentity(claims, Scheme.Name);
            var claimsPrincipal = new ClaimsPrincipal(claimsIdentity);
            var ticket = new AuthenticationTicket(claimsPrincipal, Scheme.Name);
            // The principal passed here is the same object the ticket holds, so any claims the
            // call adds appear in the returned ticket.
            await AuthenticationService.AddUserRolesToIdentityAsync(authInfo.user.IsWindowsAdmin, claimsPrincipal).ConfigureAwait(false);
            return AuthenticateResult.Success(ticket);
        }
    }
}
