/*
 * Authenticates requests whose Authorization header uses the DeviceUserAccessToken scheme. The
 * token is checked by the token authentication service with an RSA key from the environment
 * service. The user ID, name and Windows admin flag are then read straight from the token's
 * claims, with no user lookup. Basic and Bearer headers get a null result, and a missing header
 * gets one only on endpoints marked for anonymous access. The principal built from those claims
 * goes to the user management service for roles before success is returned.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Obdenix.Common.Logging;
using Obdenix.WebServer.Core.Attributes;
using Obdenix.WebServer.Helpers;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using AuthenticationService = Obdenix.WebServer.Services.UserManagement.UserManagementService;

namespace Obdenix.WebServer.Authentication
{
    internal class DeviceUserTokenAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public DeviceUserTokenAuthenticationHandler(
            IOptionsMonitor<AuthenticationSchemeOptions> options,
            ILoggerFactory logger,
            UrlEncoder encoder,
            ISystemClock clock)
            : base(options, logger, encoder, clock)
        {
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            string clientIp = Context.Connection.RemoteIpAddress?.ToString() ?? "unknown";
            Services.UserManagement.User user;

            try
            {
                Endpoint endpoint = Context.GetEndpoint();
                // With no matched endpoint the attribute stays null, so a request without a header
                // fails.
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

                // A malformed header makes Parse throw, which the catch block reports as
                // "Authorization Error".
                AuthenticationHeaderValue authenticationHeader = AuthenticationHeaderValue.Parse(Request.Headers["Authorization"]);

                if (authenticationHeader.Scheme == "Basic")
                {
                    return null; //continue with Handler
                }

                if (authenticationHeader.Scheme == "Bearer")
                {
                    return null; //continue with Handler
                }

                // Scheme names are compared case-sensitively, so any other spelling or scheme is
                // logged as InvalidScheme and fails.
                if (authenticationHeader.Scheme != "DeviceUserAccessToken")
                {
                    AuthEventLogger.LogFailedLogin("InvalidScheme", clientIp);
                    return AuthenticateResult.Fail("Missing Authorization Header");
                }

                string token = authenticationHeader.Parameter;

                AllowEmptyPasswordAttribute? allowEmptyPasswordAttribute = endpoint?.Metadata.GetMetadata<AllowEmptyPasswordAttribute>();
                // The same AllowEmptyPassword attribute used for passwords also decides whether an
                // empty token may go on to validation.
                if (allowEmptyPasswordAttribute is null && String.IsNullOrEmpty(token))
                {
                    AuthEventLogger.LogFailedLogin("EmptyToken", clientIp);
                    string message = "A user with an empty auth token is not valid. Please change retrieve token";
                    Context.Items["AuthErrorMessage"] = message;
                    return AuthenticateResult.Fail(message);
                }

                // Only a token the service accepts reaches the claim reading below.
                bool isTokenValid = await TokenAuthenticationService.IsTokenValidAsync(token, EnvironmentService.GetRsaSecurityKey(true));

                if (!isTokenValid)
                {
                    AuthEventLogger.LogFailedLogin("InvalidToken", clientIp);
                    return AuthenticateResult.Fail("Authorization failed");
                }

                // Read the user name, the user id and the Windows admin flag from the token.
                var jwtSecurityTokenHandler = new JwtSecurityTokenHandler();
                // ReadToken only decodes the token and does not validate it, which is why the
                // validity check has to run first.
                var jsonToken = jwtSecurityTokenHandler.ReadToken(token) as JwtSecurityToken;
                // Claims are matched by their raw JWT names because a token read this way keeps
                // the short claim types rather than mapped ClaimTypes URIs.
                string? username = jsonToken?.Claims.FirstOrDefault(claim => claim.Type == "unique_name")?.Value;

                // A missing claim gives Convert.ToBoolean a null string, which yields false.
                // "True" or "true" yields true, while a value such as "yes" throws and ends in the
                // catch block.
                bool isWindowsAdmin = Convert.ToBoolean(jsonToken?.Claims.FirstOrDefault(claim => claim.Type == "IsWindowsAdminUser")?.Value);
                string? id = jsonToken?.Claims.FirstOrDefault(claim => claim.Type == "nameid")?.Value;
                user = new Services.UserManagement.User { ID = id, Username = username, IsWindowsAdmin = isWindowsAdmin };

                // A token flagged as Windows admin passes even without a user name, while any
                // other token needs one; the ID is not checked.
                if (!isWindowsAdmin && username is null)
                {
                    AuthEventLogger.LogFailedLogin(username, clientIp);
                    string message = "Invalid Authorization: Failed to get user by user token";
                    Context.Items["AuthErrorMessage"] = message;
                    return AuthenticateResult.Fail(message);
                }
                else
                {
                    AuthEventLogger.LogSuccessfulLogin(username, clientIp);
                }

                token = null;
            }
            catch (Exception exception)
            {
                AuthEventLogger.LogFailedLogin("Exception", clientIp);
                await Log.Error(Messages.Get("AuthenticationError_ExceptionThrown") + exception).ConfigureAwait(false);
                return AuthenticateResult.Fail("Authorization Error");
            }

            // Claim values cannot be null, so missing IDs or names become empty strings; an admin
            // token without unique_name gets an empty Name claim.
            var claims = new[]
            {
                new Claim(ClaimTypes.NameIdentifier, user.ID ?? string.Empty),
                new Claim(ClaimTypes.Name, user.Username ?? string.Empty),
                new Claim("IsWindowsAdmin", $"{user.IsWindowsAdmin}")
            };

            var claimsIdentity = new ClaimsIdentity(claims, Scheme.Name);
            var claimsPrincipal = new ClaimsPrincipal(claimsIdentity);
            var ticket = new AuthenticationTicket(claimsPrincipal, Scheme.Name);
            // The claims added for roles depend only on the admin flag passed in and the
            // principal, the same object the ticket holds.
            await AuthenticationService.AddUserRolesToIdentityAsync(user.IsWindowsAdmin, claimsPrincipal).ConfigureAwait(false);
            return AuthenticateResult.Success(ticket);
        }
    }
}
