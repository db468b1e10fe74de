using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Calls the Microsoft Graph API for a signed-in user: a refresh token is exchanged at the
    /// tenant's OAuth 2.0 token endpoint for an access token (and a new refresh token), which then
    /// signs every request.
    /// </summary>
    public class GraphHelperUserAuth
    {
        private static readonly HttpClient _httpClient = new HttpClient();

        private readonly string _clientId;
        private readonly string _tenantId;
        private readonly string _scope;
        private string _accessToken;
        private string _refreshToken;

        public GraphHelperUserAuth(string clientId, string tenantId, string scope)
        {
            _clientId = clientId;
            _tenantId = string.IsNullOrWhiteSpace(tenantId) ? "common" : tenantId;
            _scope = scope;
        }

        /// <summary>Redeems the refresh token; throws when the token endpoint refuses it.</summary>
        public async Task InitGraphWithRefreshTokenAsync(string refreshToken)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["client_id"] = _clientId,
                ["grant_type"] = "refresh_token",
                ["refresh_token"] = refreshToken,
                ["scope"] = _scope,
            });
            using var response = await _httpClient.PostAsync($"https://login.microsoftonline.com/{_tenantId}/oauth2/v2.0/token", form).ConfigureAwait(false);
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new InvalidOperationException($"The refresh token was refused: {response.StatusCode} - {body}");
            }

            var token = JObject.Parse(body);
            _accessToken = (string)token["access_token"];
            _refreshToken = (string)token["refresh_token"] ?? refreshToken;
        }

        /// <summary>
        /// Signs a user in with the device code flow: the tenant hands out a user code and the
        /// address where the user enters it (passed to <paramref name="deviceCodeCallback"/>), then
        /// the token endpoint is asked at the given interval until the user has signed in; throws
        /// when the sign-in is refused or the code expires. A refresh token is asked for
        /// (offline_access), so <see cref="GetRefreshToken"/> holds one afterwards.
        /// </summary>
        public async Task InitGraphAsync(Func<string, string, Task> deviceCodeCallback)
        {
            var scope = _scope ?? string.Empty;
            if (!scope.Split(' ', StringSplitOptions.RemoveEmptyEntries).Contains("offline_access"))
            {
                scope = (scope + " offline_access").Trim();
            }

            var codeForm = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["client_id"] = _clientId,
                ["scope"] = scope,
            });
            using var codeResponse = await _httpClient.PostAsync($"https://login.microsoftonline.com/{_tenantId}/oauth2/v2.0/devicecode", codeForm).ConfigureAwait(false);
            var codeBody = await codeResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!codeResponse.IsSuccessStatusCode)
            {
                throw new InvalidOperationException($"No device code was issued: {codeResponse.StatusCode} - {codeBody}");
            }

            var code = JObject.Parse(codeBody);
            var deviceCode = (string)code["device_code"];
            var interval = Math.Max(1, (int?)code["interval"] ?? 5);
            var expiresAt = DateTime.UtcNow.AddSeconds((int?)code["expires_in"] ?? 900);

            if (deviceCodeCallback != null)
            {
                await deviceCodeCallback((string)code["user_code"], (string)code["verification_uri"]).ConfigureAwait(false);
            }

            while (DateTime.UtcNow < expiresAt)
            {
                await Task.Delay(TimeSpan.FromSeconds(interval)).ConfigureAwait(false);

                var tokenForm = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["client_id"] = _clientId,
                    ["grant_type"] = "urn:ietf:params:oauth:grant-type:device_code",
                    ["device_code"] = deviceCode,
                });
                using var tokenResponse = await _httpClient.PostAsync($"https://login.microsoftonline.com/{_tenantId}/oauth2/v2.0/token", tokenForm).ConfigureAwait(false);
                var tokenBody = await tokenResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                var token = JObject.Parse(tokenBody);
                if (tokenResponse.IsSuccessStatusCode)
                {
                    _accessToken = (string)token["access_token"];
                    _refreshToken = (string)token["refresh_token"];
                    return;
                }

                switch ((string)token["error"])
                {
                    case "authorization_pending":
                        continue;
                    case "slow_down":
                        interval += 5;
                        continue;
                    default:
                        throw new InvalidOperationException($"The sign-in was refused: {tokenResponse.StatusCode} - {tokenBody}");
                }
            }

            throw new TimeoutException("The device code expired before the sign-in was completed.");
        }

        /// <summary>The refresh token to keep for the next sign-in.</summary>
        public string GetRefreshToken() => _refreshToken;

        public async Task<GraphResponse> ExtractAsync(string url, RequestParameters parameters, List<KeyValuePair<string, string>> additionalHeaders)
        {
            using var response = await SendAsync(HttpMethod.Get, AddParameters(url, parameters), null, additionalHeaders, parameters).ConfigureAwait(false);
            var mediaType = response.Content.Headers.ContentType?.MediaType ?? string.Empty;
            return new GraphResponse
            {
                Type = mediaType.Contains("json") ? GraphContentType.Json : mediaType.StartsWith("text", StringComparison.Ordinal) ? GraphContentType.Text : GraphContentType.OctetStream,
                Content = await response.Content.ReadAsStringAsync().ConfigureAwait(false)
            };
        }

        public async Task<Stream> ExtractStreamAsync(string url, RequestParameters parameters, List<KeyValuePair<string, string>> additionalHeaders)
        {
            using var response = await SendAsync(HttpMethod.Get, AddParameters(url, parameters), null, additionalHeaders, parameters).ConfigureAwait(false);
            var stream = new MemoryStream();
            await response.Content.CopyToAsync(stream).ConfigureAwait(false);
            stream.Position = 0;
            return stream;
        }

        public async Task<GraphResponse> PostAsync(string url, string json)
        {
            using var response = await SendAsync(HttpMethod.Post, url, new StringContent(json ?? string.Empty, Encoding.UTF8, "application/json"), null, null).ConfigureAwait(false);
            return new GraphResponse { Type = GraphContentType.Json, Content = await response.Content.ReadAsStringAsync().ConfigureAwait(false) };
        }

        public async Task PatchAsync(string url, string json)
        {
            using var response = await SendAsync(HttpMethod.Patch, url, new StringContent(json ?? string.Empty, Encoding.UTF8, "application/json"), null, null).ConfigureAwait(false);
        }

        public async Task PutAsync(string url, HttpContent content)
        {
            using var response = await SendAsync(HttpMethod.Put, url, content, null, null).ConfigureAwait(false);
        }

        public async Task DeleteAsync(string url)
        {
            using var response = await SendAsync(HttpMethod.Delete, url, null, null, null).ConfigureAwait(false);
        }

        private static string AddParameters(string url, RequestParameters parameters)
        {
            if (parameters == null)
            {
                return url;
            }

            var query = new List<string>();
            if (!string.IsNullOrEmpty(parameters.Select)) query.Add("$select=" + Uri.EscapeDataString(parameters.Select));
            if (!string.IsNullOrEmpty(parameters.OrderBy)) query.Add("$orderby=" + Uri.EscapeDataString(parameters.OrderBy));
            if (!string.IsNullOrEmpty(parameters.Filter)) query.Add("$filter=" + Uri.EscapeDataString(parameters.Filter));
            if (parameters.Top > 0) query.Add("$top=" + parameters.Top);
            if (parameters.Skip > 0) query.Add("$skip=" + parameters.Skip);
            return query.Count == 0 ? url : url + (url.Contains('?') ? "&" : "?") + string.Join("&", query);
        }

        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, HttpContent content, List<KeyValuePair<string, string>> additionalHeaders, RequestParameters parameters)
        {
            if (_accessToken == null)
            {
                throw new InvalidOperationException("The Graph helper has no access token; call InitGraphWithRefreshTokenAsync first.");
            }

            using var request = new HttpRequestMessage(method, url) { Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
            if (parameters?.ConsistencyLevelEventual == true)
            {
                request.Headers.Add("ConsistencyLevel", "eventual");
            }
            foreach (var header in additionalHeaders ?? new List<KeyValuePair<string, string>>())
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            var response = await _httpClient.SendAsync(request).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                response.Dispose();
                throw new MsGraphException($"Graph request {method} {url} failed: {(int)response.StatusCode} - {body}");
            }
            return response;
        }
    }
}
