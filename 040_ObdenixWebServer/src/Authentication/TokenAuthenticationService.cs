/*
 * Verifies hub-issued JWTs against stored RSA public keys, fetches a box's permission set from the
 * hub that issued a token, and maps that set to role names or a Role object. It also signs 24-hour
 * device user tokens for this box. The handler calls ValidateTokenSignatureAndGetHubUrlAsync
 * first, then passes the returned hub URL and the same token to GetBoxPermissionAsync, and finally
 * turns the hub's flags into role claims with ConvertPermissionsToRolePermissions. Every method is
 * static and no state is shared between calls.
 */
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.WebServer.Core.Proxy;
using Obdenix.WebServer.Helpers;
using Obdenix.WebServer.Services.ObdenixHubAuthentication;
using Obdenix.WebServer.Services.UserManagement;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography;

#nullable enable
namespace Obdenix.WebServer.Authentication {
    internal class TokenAuthenticationService {
        /// <summary>
        /// Tries each stored hub key in the order GetAllKeysAsync returns them and stops at the
        /// first match. An empty key list yields (null, false).
        /// </summary>
        public static async Task<(string?, bool Result)> ValidateTokenSignatureAndGetHubUrlAsync(string authToken) {
            List<ObdenixHubPublicKey> obdenixHubInstances = await ObdenixHubPublicKeyService.GetAllKeysAsync();
            
            foreach (ObdenixHubPublicKey obdenixHubInstance in obdenixHubInstances) {
                // The decode sits outside IsTokenValidAsync's try block, so a key string that is
                // not valid Base64 throws out of this method instead of moving on to the next key.
                var publicKeyBytes = Convert.FromBase64String(obdenixHubInstance.PublicKey);
                var (tokenIsValid, tokenIsValidNoLifetime) = await IsTokenValidAsync(authToken, publicKeyBytes);
                
                // The first value checks signature, issuer and audience with lifetime ignored. The
                // second value, which is returned, adds the lifetime check.
                if (tokenIsValid) {
                    return (obdenixHubInstance.Url, tokenIsValidNoLifetime);
                }
            }
            return (null, false);
        }

        public static async Task<ObdenixHubBoxPermissionsResponse> GetBoxPermissionAsync(string hubUrl, string authToken) {
            // A trailing slash on the hub URL is trimmed first, so the joined path never contains
            // a double slash.
            hubUrl = hubUrl.TrimEnd('/') + "/api/external/Box/permissions";
            
            using var requestMessage = new HttpRequestMessage();
            requestMessage.Method = HttpMethod.Get;
            requestMessage.RequestUri = new Uri(hubUrl);
            // The caller's own token is forwarded to the hub, so the hub decides which box and
            // user the permissions belong to.
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken);

            HttpClient httpClient = await ProxyHttpClientManager.Instance.GetClientAsync();
            using var httpResponse = await httpClient.SendAsync(requestMessage);
            
            if (!httpResponse.IsSuccessStatusCode) {
                HttpStatusCode statusCode = httpResponse.StatusCode;
                // 401 and 400 are not thrown. They come back as a flagged result that the handler
                // turns into a failed login with a response header.
                if (statusCode is HttpStatusCode.Unauthorized or HttpStatusCode.BadRequest) {
                    return new ObdenixHubBoxPermissionsResponse { TrustedBoxPermissionsNotFoundInHubServer = true, HasErrors = true };
                }
                
                string rawError = await httpResponse.Content.ReadAsStringAsync();
                string errorMessage = rawError;
                try {
                    JObject errorJson = JObject.Parse(rawError);
                    // If the body is JSON with an "errors" array, its entries are joined one per
                    // line. If parsing or the cast fails, the raw body is kept as the message.
                    JArray errors = (JArray)errorJson["errors"]!;
                    errorMessage = string.Join(Environment.NewLine, errors.Select(err => err.ToString()));
                }
                catch (Exception) {
                }

                // A non-blank message is thrown with the status code stored in the exception's
                // Data. A blank body falls through to EnsureSuccessStatusCode, which throws for
                // the same status.
                if (errorMessage.IsNotNullOrWhiteSpace()) {
                    HttpRequestException exceptionWithResponse = new HttpRequestException($"Response error message: {errorMessage}") { Data = { { "StatusCode", httpResponse.StatusCode } } };
                    throw exceptionWithResponse;
                }
            }

            httpResponse.EnsureSuccessStatusCode();
            string response = await httpResponse.Content.ReadAsStringAsync();
            ObdenixHubBoxPermissionsResponse responseObject = JsonConvert.DeserializeObject<ObdenixHubBoxPermissionsResponse>(response)!;
            // Even a 2xx response is treated as a failure if its Errors list has any entries.
            if (responseObject.Errors?.Count > 0) {
                throw new HttpRequestException(string.Join(Environment.NewLine, responseObject.Errors));
            }
            return responseObject!;
        }

        /// <summary>
        /// Never returns null: null input gives an empty list. Each true flag adds one role name,
        /// always in the same order.
        /// </summary>
        public static List<string> ConvertPermissionsToRolePermissions(ObdenixHubBoxPermissions? obdenixHubBoxPermissions) {
            List<string> permissions = new();
            if (obdenixHubBoxPermissions == null) return permissions;

            if (obdenixHubBoxPermissions.ManageUsers) {
                permissions.Add("CanManageUsers");
            }
            if (obdenixHubBoxPermissions.ManageLogs) {
                permissions.Add("CanManageLogs");
            }
            if (obdenixHubBoxPermissions.ManageApplications) {
                // ManageApplications maps to the CanManageVisualizations role, not a name matching
                // the flag.
                permissions.Add("CanManageVisualizations");
            }
            if (obdenixHubBoxPermissions.ReadData) { 
                permissions.Add("CanReadData");
            }
            if (obdenixHubBoxPermissions.WriteData) { 
                permissions.Add("CanWriteData");
            }
            if (obdenixHubBoxPermissions.SetProperties) {
                permissions.Add("CanSetProperties");
            }
            if (obdenixHubBoxPermissions.SetResources) {
                permissions.Add("CanSetResources");
            }
            if (obdenixHubBoxPermissions.TakeScreenshot) {
                permissions.Add("CanTakeScreenshot");
            }
            if (obdenixHubBoxPermissions.SystemSettings) {
                permissions.Add("CanSetSystemSettings");
            }
            if (obdenixHubBoxPermissions.AllowCloudCommunication) {
                permissions.Add("CanUseCloudCommunication");
            }
            return permissions;
        }
        
        /// <summary>
        /// Uses the same flag-to-permission mapping as ConvertPermissionsToRolePermissions, but
        /// returns null for null input. Only flags that are true are set; the rest are left as a
        /// new Role has them.
        /// </summary>
        public static Role? ConvertPermissionsToRole(ObdenixHubBoxPermissions? obdenixHubBoxPermissions) {
            if (obdenixHubBoxPermissions == null) return null;
            var role = new Role();
            if (obdenixHubBoxPermissions.ManageUsers) {
                role.CanManageUsers = true;
            }
            if (obdenixHubBoxPermissions.ManageLogs) {
                role.CanManageLogs = true;
            }
            if (obdenixHubBoxPermissions.ManageApplications) {
                role.CanManageVisualizations = true;
            }
            if (obdenixHubBoxPermissions.ReadData) { 
                role.CanReadData = true;
            }
            if (obdenixHubBoxPermissions.WriteData) { 
                role.CanWriteData = true;
            }
            if (obdenixHubBoxPermissions.SetProperties) {
                role.CanSetProperties = true;
            }
            if (obdenixHubBoxPermissions.SetResources) {
                role.CanSetResources = true;
            }
            if (obdenixHubBoxPermissions.TakeScreenshot) {
                role.CanTakeScreenshot = true;
            }
            if (obdenixHubBoxPermissions.SystemSettings) {
                role.CanSetSystemSettings = true;
            }
            if (obdenixHubBoxPermissions.AllowCloudCommunication) {
                role.CanUseCloudCommunication = true;
            }
            return role;
        }

        private static async Task<(bool, bool)> IsTokenValidAsync(string token, byte[] publicKeyBytes) {
            JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
            try {
                using var rsa = RSA.Create();
                // ImportRSAPublicKey expects a PKCS#1 RSAPublicKey blob; a key in another format
                // throws and is caught below as (false, false).
                rsa.ImportRSAPublicKey(publicKeyBytes, out _);

                // Exporting the public parameters gives a key that no longer depends on the rsa
                // instance, which the using statement disposes.
                RsaSecurityKey rsaSecurityKey = new RsaSecurityKey(rsa.ExportParameters(false));

                // ClockSkew is zero, so once lifetime is checked a token counts as expired at its
                // exact exp time. The audience here is ObdenixHub.
                TokenValidationParameters tokenValidationParameters = new TokenValidationParameters { 
                    ValidateIssuer = true, 
                    ValidateAudience = true, 
                    ValidateLifetime = false, 
                    ValidateIssuerSigningKey = true,
                    IssuerSigningKeys = new List<SecurityKey> { rsaSecurityKey }, 
                    ClockSkew = TimeSpan.Zero,
                    ValidIssuer = "https://auth.example", 
                    ValidAudience = "ObdenixHub",
                };

                // Validates twice with the same parameters: first with lifetime off, then with
                // lifetime on. A token that is correctly signed but expired therefore returns
                // (true, false).
                var tokenValidationWithoutLifetimeResult = await tokenHandler.ValidateTokenAsync(token, tokenValidationParameters);

                tokenValidationParameters.ValidateLifetime = true;
                TokenValidationResult tokenValidationResult = await tokenHandler.ValidateTokenAsync(token, tokenValidationParameters);

                return (tokenValidationWithoutLifetimeResult.IsValid, tokenValidationResult.IsValid);
            }
            catch (Exception) {
                return (false, false);
            }
        }
        
        /// <summary>
        /// Checks tokens for the ObdenixBox audience, which matches the tokens GetDeviceUserToken
        /// creates.
        /// </summary>
        public static async Task<bool> IsTokenValidAsync(string token, RsaSecurityKey rsaSecurityKey) {
            JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
            try {
                TokenValidationParameters tokenValidationParameters = new TokenValidationParameters { 
                    ValidateIssuer = true, 
                    ValidateAudience = true, 
                    ValidateLifetime = false, 
                    ValidateIssuerSigningKey = true,
                    IssuerSigningKeys = new List<SecurityKey> { rsaSecurityKey }, 
                    ClockSkew = TimeSpan.Zero,
                    ValidIssuer = "https://auth.example", 
                    ValidAudience = "ObdenixBox",
                };

                TokenValidationResult tokenValidationWithoutLifetimeResult = await tokenHandler.ValidateTokenAsync(token, tokenValidationParameters);

                tokenValidationParameters.ValidateLifetime = true;
                TokenValidationResult tokenValidationResult = await tokenHandler.ValidateTokenAsync(token, tokenValidationParameters);

                // Only the result of the lifetime-checked validation is returned, so an expired
                // token is false even if its signature is correct.
                return tokenValidationResult.IsValid;
            }
            catch (Exception) {
                return false;
            }
        }
        
        /// <summary>
        /// Signs with the key from EnvironmentService using RS256. The issuer and audience match
        /// the public IsTokenValidAsync, so the token passes that check until it expires.
        /// </summary>
        public static object GetDeviceUserToken(string userId, string userName, bool isWindowsAdminUser) {
            var key = EnvironmentService.GetRsaSecurityKey(true);
            var creds = new SigningCredentials(key, SecurityAlgorithms.RsaSha256);
            var claims = new List<Claim> { new Claim("nameid", userId), new Claim(JwtRegisteredClaimNames.UniqueName, userName), new Claim("IsWindowsAdminUser", isWindowsAdminUser.ToString()) };
            // The expiry is taken in UTC, 24 hours from now, and the same value is returned as
            // ValidUntil so the caller sees exactly when the token stops validating.
            var expires = DateTime.UtcNow.AddHours(24);

            var tokenDescriptor = new SecurityTokenDescriptor {
                Subject = new ClaimsIdentity(claims),
                Expires = expires,
                Issuer = "https://auth.example",
                Audience = "ObdenixBox",
                SigningCredentials = creds
            };

            var tokenHandler = new JwtSecurityTokenHandler();
            var token = tokenHandler.CreateToken(tokenDescriptor);
            string stringToken = tokenHandler.WriteToken(token);
            // The result is a JSON string typed as object, holding the token and its expiry.
            return JsonConvert.SerializeObject(new { UserAccessToken = stringToken,  ValidUntil = expires });
        }
    }
}
