using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.WebServer.Authentication;
using Obdenix.WebServer.Core;
using Obdenix.WebServer.Core.Proxy;
using System.Text;
using System.Text.Json.Serialization;

namespace Obdenix.WebServer.Services.ObdenixHubAuthentication
{
    /// <summary>
    /// Mapped with System.Text.Json attributes, so it must be read with System.Text.Json;
    /// Newtonsoft ignores JsonPropertyName.
    /// </summary>
    public class JoinObdenixHubResponseModel
    {
        [JsonPropertyName("data")]
        public ResponseData Data { get; set; }

        [JsonPropertyName("errors")]
        public List<string> Errors { get; set; }

        [JsonPropertyName("statusCode")]
        public int? StatusCode { get; set; }

        /// <summary>
        /// HasErrors is never checked when joining; only a non-empty Errors list makes the join
        /// fail.
        /// </summary>
        [JsonPropertyName("hasErrors")]
        public bool HasErrors { get; set; }

        public class ResponseData
        {
            [JsonPropertyName("boxPublicKey")]
            public string BoxPublicKey { get; set; }
        }
    }

    public class ObdenixHubAuthenticationService
    {
        /// <summary>
        /// Asynchronously joins a Obdenix Hub using the specified credentials.
        /// </summary>
        /// <param name="hubUrl">The URL of the Obdenix Hub.</param>
        /// <param name="hubUserName">The username for hub authentication.</param>
        /// <param name="hubUserPassword">The password for hub authentication.</param>
        /// <param name="boxUserName">The username for box authentication.</param>
        /// <param name="boxUserPassword">The password for box authentication.</param>
        /// <param name="boxId">The ID of the box to join.</param>
        /// <param name="cloudId">(Optional) The cloud ID associated with the hub.</param>
        /// <param name="organizationName">(Optional) The organization name.</param>
        /// <param name="deviceHostnameOrIpAddress">(Optional) The hostname or IP address of the device.</param>
        public static async Task JoinObdenixHubAsync(string hubUrl,
            string hubUserName,
            string hubUserPassword,
            string boxUserName,
            string boxUserPassword,
            string boxId,
            string? cloudId = null,
            string? organizationName = null,
            string? deviceHostnameOrIpAddress = null)
        {
            // Signs in with the hub user first; the returned access token is sent as the Bearer
            // token on the join request.
            var authenticationResponse = await AuthenticateWithHubAsync(hubUserName, hubUserPassword, hubUrl, CancellationToken.None).ConfigureAwait(false);
            // Bei mehreren Gruppen, nach Group Namen suchen
            int? organizationId = null;
            // The organization lookup runs only when a cloud ID is given, and it matches on
            // organizationName, not on cloudId; without a cloud ID, organizationId stays null.
            if (StringExtensions.IsNotNullOrWhiteSpace(cloudId))
            {
                // Matching ignores case, so "Acme" and "ACME" select the same group; the first
                // match wins if names repeat.
                organizationId = authenticationResponse.Authentication.UserGroups.FirstOrDefault(p => p.OrganizationName.Equals(organizationName, StringComparison.InvariantCultureIgnoreCase))?.OrganizationId;
                // A failure is raised only when the user has at least one group; with no groups
                // the join still goes ahead with a null organization ID.
                if (!organizationId.HasValue && authenticationResponse.Authentication?.UserGroups.Count > 0)
                {
                    var separator = ", ";
                    // Lists every group name in the message, e.g. "North, South", so the caller
                    // can correct the organization name.
                    var availableOrganizations = string.Join(separator, authenticationResponse.Authentication?.UserGroups.Select(g => g.OrganizationName) ?? Array.Empty<string>());
                    throw new Exception($"Organization '{organizationName}' was not found on the hub server associated with the specified hub user. " +
                        $"Available organizations: {availableOrganizations}.");

                }
            }

            await JoinObdenixHubAsync(hubUrl,
                boxUserName,
                boxUserPassword,
                boxId,
                authenticationResponse.Authentication.AccessToken,
                cloudId,
                organizationId,
                deviceHostnameOrIpAddress)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Asynchronously joins a Obdenix Hub using the specified credentials and authentication token.
        /// </summary>
        /// <param name="hubUrl">The URL of the Obdenix Hub.</param>
        /// <param name="userName">The username for authentication.</param>
        /// <param name="password">The password for authentication.</param>
        /// <param name="boxId">The ID of the box to join.</param>
        /// <param name="authToken">The authentication token.</param>
        /// <param name="cloudId">(Optional) The cloud ID associated with the hub.</param>
        /// <param name="organizationId">(Optional) The organization ID.</param>
        /// <param name="deviceHostnameOrIpAddress">(Optional) The hostname or IP address of the device.</param>
        /// <exception cref="HttpRequestException">Thrown when the join operation fails.</exception>
        public static async Task JoinObdenixHubAsync(string hubUrl, string userName, string password, string boxId, string authToken, string? cloudId = null, int? organizationId = null, string? deviceHostnameOrIpAddress = null)
        {
            using var requestMessage = new HttpRequestMessage();
            requestMessage.Method = HttpMethod.Post;
            requestMessage.RequestUri = new Uri(new Uri(hubUrl), "api/external/BoxAuth/join-hub");
            // Empty hostname and cloud ID are sent as JSON null rather than "", so the hub sees
            // them as absent.
            requestMessage.Content = new StringContent(System.Text.Json.JsonSerializer.Serialize(new
            {
                deviceHostnameOrIpAddress = (string.IsNullOrEmpty(deviceHostnameOrIpAddress) ? null : deviceHostnameOrIpAddress),
                userName,
                password,
                boxId,
                cloudId = (string.IsNullOrEmpty(cloudId) ? null : cloudId),
                organizationId
            }), Encoding.UTF8, mediaType: "application/json");
            requestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", authToken);
            var httpClient = await ProxyHttpClientManager.Instance.GetClientAsync();
            using var httpResponse = await httpClient.SendAsync(requestMessage);

            // Check for error response and parse JSON content if necessary
            if (!httpResponse.IsSuccessStatusCode)
            {
                var contentString = await httpResponse.Content.ReadAsStringAsync();

                // The error body is reduced to its "errors" array when it parses; any other shape,
                // or no such array, keeps the raw body text.
                try
                {
                    var parsedContent = Newtonsoft.Json.Linq.JObject.Parse(contentString);
                    var errors = (Newtonsoft.Json.Linq.JArray)parsedContent["errors"];
                    contentString = string.Join(Environment.NewLine, errors.Select(err => err.ToString()));
                }
                catch (Exception) { }

                // Add content to exception for parent exception handler
                if (contentString.IsNotNullOrWhiteSpace())
                {
                    // The status code goes into Exception.Data under "StatusCode" so an outer
                    // handler can read it without parsing the message.
                    var exception = new HttpRequestException($"Response error message: {contentString}")
                    {
                        Data = { { "StatusCode", httpResponse.StatusCode } }
                    };
                    throw exception;
                }
            }

            httpResponse.EnsureSuccessStatusCode();
            var response = await httpResponse.Content.ReadAsStringAsync();
            var joinObdenixHubResponse = System.Text.Json.JsonSerializer.Deserialize<JoinObdenixHubResponseModel>(response);
            // A success status can still carry errors in the body; those also fail the join before
            // any key is stored.
            if (joinObdenixHubResponse.Errors?.Count > 0)
            {
                throw new HttpRequestException(string.Join(Environment.NewLine, joinObdenixHubResponse.Errors));
            }

            // The public key is stored only after every check passes, so a failed join leaves the
            // key file unchanged.
            await ObdenixHubPublicKeyService.AddOrUpdateObdenixHubKeyAsync(hubUrl, joinObdenixHubResponse.Data.BoxPublicKey);
        }

        /// <summary>
        /// Asynchronously leaves a Obdenix Hub using the specified credentials and authentication tokens.
        /// </summary>
        /// <param name="hubUrl">The URL of the Obdenix Hub.</param>
        /// <param name="userName">The username for authentication.</param>
        /// <param name="password">The password for authentication.</param>
        /// <param name="boxId">The ID of the box.</param>
        /// <param name="authToken">The Obdenix Hub authentication token.</param>
        /// <param name="boxAuthToken">The Obdenix Box authentication token.</param>
        /// <param name="cloudId">(Optional) The cloud ID associated with the hub.</param>
        /// <param name="organizationId">(Optional) The organization ID.</param>
        /// <param name="deviceHostnameOrIpAddress">(Optional) The hostname or IP address of the device.</param>
        public static async Task LeaveObdenixHubAsync(string hubUrl,
            string userName,
            string password,
            string boxId,
            string authToken,
            string boxAuthToken,
            string? cloudId = null,
            int? organizationId = null,
            string? deviceHostnameOrIpAddress = null)
        {
            using var requestMessage = new HttpRequestMessage();
            requestMessage.Method = HttpMethod.Post;
            requestMessage.RequestUri = new Uri(new Uri(hubUrl), "api/external/BoxAuth/leave-hub");
            // Unlike join, an empty hostname is sent as "" here, not null; only cloudId is
            // normalized.
            requestMessage.Content = new StringContent(System.Text.Json.JsonSerializer.Serialize(new
            {
                deviceHostnameOrIpAddress,
                userName,
                password,
                boxId,
                boxAuthToken,
                cloudId = (string.IsNullOrEmpty(cloudId) ? null : cloudId),
                organizationId
            }), Encoding.UTF8, mediaType: "application/json");
            requestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", authToken);
            var httpClient = await ProxyHttpClientManager.Instance.GetClientAsync();
            using var httpResponse = await httpClient.SendAsync(requestMessage);

            // An error status with an empty body is not thrown here; EnsureSuccessStatusCode below
            // throws it before the stored key is removed.
            if (!httpResponse.IsSuccessStatusCode)
            {
                var contentString = await httpResponse.Content.ReadAsStringAsync();

                try
                {
                    var parsedContent = Newtonsoft.Json.Linq.JObject.Parse(contentString);
                    var errors = (Newtonsoft.Json.Linq.JArray)parsedContent["errors"];
                    contentString = string.Join(Environment.NewLine, errors.Select(err => err.ToString()));
                }
                catch (Exception) { }

                if (contentString.IsNotNullOrWhiteSpace())
                {
                    var exception = new HttpRequestException($"Response error message: {contentString}")
                    {
                        Data = { { "StatusCode", httpResponse.StatusCode } }
                    };
                    throw exception;
                }
            }

            httpResponse.EnsureSuccessStatusCode();
            // The local key is removed once the request is done, so a later lookup for this hub
            // returns null.
            await ObdenixHubPublicKeyService.RemoveObdenixHubKeyAsync(hubUrl);
        }

        private static async Task<ObdenixHubAuthenticationResponse> AuthenticateWithHubAsync(string username, string password, string url, CancellationToken cancellationToken)
        {
            url = url.TrimEnd('/') + "/api/external/Auth/token";
            using var request = new HttpRequestMessage(HttpMethod.Post, url);
            request.Content = new StringContent(JsonConvert.SerializeObject(new
            {
                username,
                UserPassword = password,
            }), Encoding.UTF8, mediaType: "application/json");
            var httpClient = await ProxyHttpClientManager.Instance.GetClientAsync();
            using var response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var contentString = await response.Content.ReadAsStringAsync();

                try
                {
                    var parsedContent = Newtonsoft.Json.Linq.JObject.Parse(contentString);
                    var errors = (Newtonsoft.Json.Linq.JArray)parsedContent["errors"];
                    contentString = string.Join(Environment.NewLine, errors.Select(err => err.ToString()));
                }
                catch (Exception) { }

                // Add content to exception for parent exception handler
                if (contentString.IsNotNullOrWhiteSpace())
                {
                    var exception = new HttpRequestException($"Response error message: {contentString}")
                    {
                        Data = { { "StatusCode", response.StatusCode } }
                    };
                    throw exception;
                }
            }

            response.EnsureSuccessStatusCode();
            var responseBody = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            // Read with Newtonsoft; a body of "null" gives a null result, which the caller
            // dereferences.
            var authenticationResult = JsonConvert.DeserializeObject<ObdenixHubAuthenticationResponse>(responseBody);
            return authenticationResult;
        }
    }
}
