/*
 * Authenticates requests that carry a Bearer JWT from a hub. The token's signature is checked
 * against the stored hub public keys through TokenAuthenticationService, the matching hub is asked
 * for this box's permissions, and those permissions become role claims on the principal. Basic and
 * DeviceUserAccessToken headers, and requests without a header to anonymous endpoints, get null
 * back, so this handler gives no verdict on them. Each failure path logs a reason code and the
 * client IP through AuthEventLogger before returning a failed result. Any exception on the way is
 * caught and turned into a generic failure.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Obdenix.Common.Logging;
using Obdenix.WebServer.Core.Attributes;
using Obdenix.WebServer.Core.Proxy;
using Obdenix.WebServer.Helpers;
using Obdenix.WebServer.Services.UserManagement;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.Encodings.Web;

namespace Obdenix.WebServer.Authentication {
    internal class TokenAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions> {
        public TokenAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, ISystemClock clock) : base(options, logger, encoder, clock) { }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync() {
            // Falls back to "unknown" when the connection has no remote address, so every log call
            // below gets a non-null IP.
            var clientIp = Context.Connection.RemoteIpAddress?.ToString() ?? "unknown";
            
            try {
                var authEndpoint = Context.GetEndpoint();
                var allowAnonymous = authEndpoint?.Metadata.GetMetadata<AllowAnonymousAttribute>();
                if (!Request.Headers.ContainsKey("Authorization")) {
                    // A missing header is tolerated only when the endpoint carries
                    // AllowAnonymousAttribute; every other endpoint fails with the MissingHeader
                    // reason.
                    if (allowAnonymous != null) return null;
                    
                    AuthEventLogger.LogFailedLogin("MissingHeader", clientIp);
                    return AuthenticateResult.Fail("Missing Authorization Header");
                }
                
                var authHeader = AuthenticationHeaderValue.Parse(Request.Headers["Authorization"]);
                // These scheme checks use plain string equality, so they are case-sensitive: a
                // header starting with "bearer" falls through to the InvalidScheme failure.
                if (authHeader.Scheme == "Basic") return null;
                if (authHeader.Scheme == "DeviceUserAccessToken") return null;
                if (authHeader.Scheme != "Bearer") {
                    AuthEventLogger.LogFailedLogin("InvalidScheme", clientIp);
                    return AuthenticateResult.Fail("Missing Authorization Header");
                }

                var authToken = authHeader.Parameter;
                var allowEmptyPassword = authEndpoint?.Metadata.GetMetadata<AllowEmptyPasswordAttribute>();
                // AllowEmptyPasswordAttribute on the endpoint lets a null or empty token continue
                // into signature validation instead of failing here.
                if (allowEmptyPassword == null && string.IsNullOrEmpty(authToken)) { 
                    AuthEventLogger.LogFailedLogin("EmptyToken", clientIp);
                    string error = "A user with an empty auth token is not valid. Please change retrieve token";
                    // The message is also stored in the request's Items bag, where other code
                    // handling the same request can read it.
                    Context.Items["AuthErrorMessage"] = error;
                    return AuthenticateResult.Fail(error);
                }
                
                // Item1 is the URL of the first hub whose key verifies the token with lifetime
                // ignored, or null if no key does. Item2 is true only if the token also passes the
                // lifetime check.
                var validTokenResult = await TokenAuthenticationService.ValidateTokenSignatureAndGetHubUrlAsync(authToken);
                if (validTokenResult.Item1.IsNullOrWhiteSpace()) {
                    AuthEventLogger.LogFailedLogin("InvalidToken", clientIp);
                    return AuthenticateResult.Fail("Authorization failed");
                }

                // A token that is correctly signed but fails the lifetime check still reaches this
                // point. It goes on only if the hub does not report the box as unknown; otherwise
                // the response gets the TrustedBoxPermissionsNotFoundInHubServer header.
                if (!validTokenResult.Item2) {
                    ObdenixHubBoxPermissionsResponse trustedBoxPermissionsResponse = await TokenAuthenticationService.GetBoxPermissionAsync(validTokenResult.Item1, authToken);
                    if (trustedBoxPermissionsResponse.TrustedBoxPermissionsNotFoundInHubServer) {
                        AuthEventLogger.LogFailedLogin("HubNotFound", clientIp);
                        Response.Headers.Add("TrustedBoxPermissionsNotFoundInHubServer", "True");
                        return AuthenticateResult.Fail("Authorization failed: Trusted Box Not Found In Hub Server");
                    }
                }

                var tokenHandler = new JwtSecurityTokenHandler();
                // ReadToken only parses the token, but its signature was already verified above,
                // so the HubFullAccessTrusted claim read from it is one the hub signed.
                var jwtToken = tokenHandler.ReadToken(authToken) as JwtSecurityToken;
                var hubFullAccess = jwtToken?.Claims.FirstOrDefault(claim => claim.Type == "HubFullAccessTrusted")?.Value;

                var claims = new[] { new Claim("IsWindowsAdmin", "False") };
                var identity = new ClaimsIdentity(claims, Scheme.Name);
                var principal = new ClaimsPrincipal(identity);
                var ticket = new AuthenticationTicket(principal, Scheme.Name);

                List<string> boxPermissions;
                // The claim value is compared case-insensitively. "True" grants every name from
                // GetAvailableRoleNames(true), and no hub call is made on this path.
                if (hubFullAccess?.Equals("True", StringComparison.CurrentCultureIgnoreCase) == true) {
                    boxPermissions = new Role().GetAvailableRoleNames(true);
                }
                else if (hubFullAccess?.Equals("False", StringComparison.CurrentCultureIgnoreCase) == true && Request.Headers.ContainsKey("Permissions")) {
                    // With the claim set to "False" and a Permissions header present, the header's
                    // JSON is deserialized. Only permissions granted both by the header and by the
                    // hub are kept.
                    var headers = Request.Headers["Permissions"];
                    string json = headers.ToString();
                    var test = JsonConvert.DeserializeObject<ObdenixHubBoxPermissions>(json);
                    ObdenixHubBoxPermissionsResponse hubPermissionsResponse = await TokenAuthenticationService.GetBoxPermissionAsync(validTokenResult.Item1, authToken);
                    if (hubPermissionsResponse.TrustedBoxPermissionsNotFoundInHubServer) {
                        AuthEventLogger.LogFailedLogin("HubNotFound", clientIp);
                        Response.Headers.Add("TrustedBoxPermissionsNotFoundInHubServer", "True");
                        return AuthenticateResult.Fail("Authorization failed: Trusted Box Not Found In Hub Server");
                    }
                    var hubPermissions = TokenAuthenticationService.ConvertPermissionsToRolePermissions(hubPermissionsResponse.Data) ?? new List<string>();
                    // Example: the header grants ReadData and WriteData and the hub grants only
                    // ReadData; CanReadData and CanWriteData intersected with CanReadData leaves
                    // just CanReadData.
                    boxPermissions = TokenAuthenticationService.ConvertPermissionsToRolePermissions(test)?.Intersect(hubPermissions).ToList();
                }
                else {
                    ObdenixHubBoxPermissionsResponse permissionsResponse = await TokenAuthenticationService.GetBoxPermissionAsync(validTokenResult.Item1, authToken);
                    if (permissionsResponse.TrustedBoxPermissionsNotFoundInHubServer) {
                        AuthEventLogger.LogFailedLogin("HubNotFound", clientIp);
                        Response.Headers.Add("TrustedBoxPermissionsNotFoundInHubServer", "True");
                        return AuthenticateResult.Fail("Authorization failed: Trusted Box Not Found In Hub Server");
                    }
                    // A missing claim, any other value, or "False" without a Permissions header
                    // all take this path, which uses the hub's permissions as they are.
                    boxPermissions = TokenAuthenticationService.ConvertPermissionsToRolePermissions(permissionsResponse.Data);
                }
                
                // A token whose permission set maps to no roles is rejected, even though its
                // signature was valid.
                if (boxPermissions == null || boxPermissions.Count == 0) {
                    AuthEventLogger.LogFailedLogin("NoPermissions", clientIp);
                    return AuthenticateResult.Fail("Authorization failed");
                }
                
                // This is the same identity object the ticket was built from above, so role claims
                // added after the ticket was created still appear in it.
                var windowsIdentity = principal.Identities.FirstOrDefault();
                foreach (var permission in boxPermissions) {
                    windowsIdentity.AddClaim(new Claim(ClaimTypes.Role, permission));
                }
                
                AuthEventLogger.LogSuccessfulLogin("Token", clientIp);
                return AuthenticateResult.Success(ticket);
            }
            catch (Exception ex) {
                // Exceptions from header parsing, JSON deserialization or the hub request all end
                // here with one generic failure message.
                AuthEventLogger.LogFailedLogin("Exception", clientIp);
                await Log.Error(Messages.Get("AuthenticationError_ExceptionThrown") + ex).ConfigureAwait(false);
                return AuthenticateResult.Fail("Authorization Error");
            }
        }
    }
}
