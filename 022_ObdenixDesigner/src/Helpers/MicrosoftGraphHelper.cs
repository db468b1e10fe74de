/*
 * Wraps Microsoft Graph REST calls for cloud data sources. It turns refresh tokens into access
 * tokens, downloads drive files, and reads or writes calendar, Teams, SharePoint, Outlook and To
 * Do resources. Most public methods build a Graph URL and branch on connection.TenantType. The
 * MultiTenant variants fetch a token through GetAccessToken and send it with their own HttpClient,
 * while the SingleTenant variants initialise a new GraphHelperUserAuth from a refresh token.
 * Scopes come from GetScopeFromMicrosoftGraphDatasourceType, and the paged readers follow
 * "@odata.nextLink" and merge the "value" arrays. Nothing is cached, so methods that take a
 * refresh token get a new access token on every call.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Instances carry no per-connection state. Every method receives the connection, token or code
    /// it needs as an argument.
    /// </summary>
    public class MicrosoftGraphHelper : ICloudHelper
    {
        internal const string _clientId = "YOUR_CLIENT_ID";
        /// <summary>
        /// GetAccessTokenFromRefreshToken uses this value with "/token" appended as its token
        /// endpoint. The "common" segment accepts accounts from any tenant rather than from one
        /// fixed tenant.
        /// </summary>
        internal const string _baseUri = "https://login.microsoftonline.com/common/oauth2/v2.0";
        internal const string _redirectUri = "https://login.microsoftonline.com/common/oauth2/nativeclient";


        #region CLIENT SECRET STUFF

        /// <summary>
        /// Exchanges an authorization code for a refresh token through an external token service,
        /// not through the identity platform directly. It returns the response body unchanged as
        /// the token string. The cancellation token covers only the POST. A non-success status
        /// throws a plain Exception carrying the status code and the body.
        /// </summary>
        public async Task<string> GetRefreshToken(string code, string scope, CancellationToken cancellationToken)
        {
            using (var httpClient = new HttpClient())
            {
                // Newtonsoft keeps the anonymous-object property names, so the body sent is
                // {"code":"<code>","scope":"<scope>"}.
                var content = new StringContent(JsonConvert.SerializeObject(new {code, scope}), Encoding.UTF8, "application/json");

                var response = await httpClient.PostAsync("https://graph-token-service.example/clientsecret/refresh-token", content, cancellationToken);

                // The body is read before the status check so that a failure message can quote
                // what the service returned.
                string responseString = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Error calling GetRefreshToken: {response.StatusCode} - {responseString}");
                }

                return responseString; // PLAIN refresh token
            }
        }

        /// <summary>
        /// Turns a refresh token into an AccessTokenResponse through the same external service.
        /// Every MultiTenant request helper and TestConnectionAsync depend on it, and they put its
        /// AccessToken into the Bearer header. The body is {"refreshToken":"...","scope":"..."}. A
        /// non-success status throws a plain Exception with the status and the body, and a success
        /// is deserialized into AccessTokenResponse.
        /// </summary>
        public async Task<AccessTokenResponse> GetAccessToken(string refreshToken, string scope, CancellationToken cancellationToken)
        {
            using (var httpClient = new HttpClient())
            {
                var content = new StringContent(JsonConvert.SerializeObject(new { refreshToken, scope }), Encoding.UTF8, "application/json");

                var response = await httpClient.PostAsync("https://graph-token-service.example/clientsecret/access-token", content, cancellationToken).ConfigureAwait(false);

                string responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Error calling GetAccessToken: {response.StatusCode} - {responseString}");
                }

                return JsonConvert.DeserializeObject<AccessTokenResponse>(responseString);
            }
        }
        #endregion

        /// <summary>
        /// Redeems a refresh token directly at the v2.0 token endpoint with a form-encoded
        /// refresh_token grant and returns only the access_token value. The scope is fixed in the
        /// body and does not depend on any data source type: it is the SharePoint library scope
        /// plus Calendars.Read. GetFileContentStream and GetFileContentByteArray call this before
        /// each download.
        /// </summary>
        public async Task<string> GetAccessTokenFromRefreshToken(string refreshToken, CancellationToken cancellationToken)
        {
            // Declared outside the try so the finally block can dispose the response on every
            // path, including the MessageException thrown for a failed status.
            HttpResponseMessage instaResponse = null;
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // Create the request message with the POST method and the token endpoint URL
                    using (var content = new StringContent($"&client_id=YOUR_GRAPH_CLIENT_ID&refresh_token={refreshToken}&grant_type=refresh_token&scope=offline_access Files.Read Files.Read.Selected Calendars.Read Sites.Read.All User.Read", Encoding.UTF8, "application/x-www-form-urlencoded"))
                    {
                        // Send the request and get the response
                        instaResponse = await httpClient.PostAsync(new Uri($"{_baseUri}/token"), content, cancellationToken).ConfigureAwait(false);
                         
                        // Get the response content as a string
                        var resultContent = await instaResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

                        // dynamic lets the parsed JObject be indexed by property name without
                        // casts. The indexer yields a JToken, which string.Format and ToString
                        // render as its text.
                        dynamic DyanmicResult;
                        if (!instaResponse.IsSuccessStatusCode)
                        {
                            // If the request was not successful, throw an exception with the error message from the response content
                            var exceptionText = "OneDrive returned: " + instaResponse.StatusCode.ToString();
                            // Only a body containing both words is parsed for its description. A
                            // 400 whose JSON has error_description "Token expired" yields
                            // "OneDrive returned: Token expired". A 500 with an HTML page keeps
                            // "OneDrive returned: InternalServerError".
                            if (resultContent.Contains("error") && resultContent.Contains("error_description"))
                            {
                                DyanmicResult = JsonConvert.DeserializeObject(resultContent);
                                exceptionText = string.Format("OneDrive returned: {0}", DyanmicResult["error_description"]);

                            }
                            // Both failure shapes raise MessageException. An invalid JSON body on
                            // a successful response would instead fail in the deserialization
                            // below with a JSON exception.
                            throw new MessageException(exceptionText);
                        }
                        // Deserialize the response content into a dynamic object
                        DyanmicResult = JsonConvert.DeserializeObject(resultContent);
                        // Return the access token from the response
                        return DyanmicResult["access_token"].ToString();
                    }
                }
            }
            finally
            {
                // The HttpClient and the content are released by their using blocks. Only the
                // response, assigned inside them, needs this explicit disposal.
                instaResponse?.Dispose();
            }
        }

        /// <summary>
        /// Chooses how to address a file from the shape of id. If the last path segment has exactly
        /// two non-empty dot-separated parts, id is a path under "me", so "Documents/report.xlsx"
        /// gets drive "". Otherwise an id with exactly one colon is split, so "01AB:b!9x" reads
        /// item "01AB" from "drives/b!9x". Anything else, such as "01AB" or "a.b.c", is an item id
        /// in "me/drive". The path test runs first, so "x:y/file.txt" counts as a path.
        /// </summary>
        public async Task<Stream> GetFileContentStreamAsync(string refreshToken, string id, CancellationToken cancellationToken)
        {
            var ids = id.Split(':');
            var lastNameElements = id.Split('/').Last().Split('.');

            if (lastNameElements.Length == 2 && lastNameElements[0].Length > 0 && lastNameElements[1].Length > 0)
                return await GetFileContentStream(refreshToken, id, string.Empty, cancellationToken).ConfigureAwait(false);

            if (ids.Length == 2)
                return await GetFileContentStream(refreshToken, ids[0], "drives/" + ids[1], cancellationToken).ConfigureAwait(false);

            return await GetFileContentStream(refreshToken, id, "me/drive", cancellationToken).ConfigureAwait(false);
        }

        public async Task<Stream> GetFileContentStream(string refreshToken, string id, string drive, CancellationToken cancellationToken)
        {
            // These live outside the try so the catch and finally blocks can release whatever was
            // created before a failure.
            HttpRequestMessage request = null;
            HttpResponseMessage response = null;
            Stream stream = null;

            // Create an instance of HttpClient that will be used for sending requests.
            HttpClient httpClient = null;

            try
            {
                httpClient = new HttpClient();

                // Get the access token from the refresh token using the GetAccessTokenFromRefreshToken method.
                var accessToken = await GetAccessTokenFromRefreshToken(refreshToken, CancellationToken.None).ConfigureAwait(false);

                // Construct the URL to call based on the id and drive parameters.
                var url = string.IsNullOrEmpty(drive) ? $"https://graph.microsoft.com/v1.0/me/{id}" : $"https://graph.microsoft.com/v1.0/{drive}/items/{id}";

                // Create a new HttpRequestMessage with the url and Get method.
                request = new HttpRequestMessage(HttpMethod.Get, url);

                // Add the authorization header with the access token to the request.
                request.Headers.Add("Authorization", "Bearer " + accessToken);

                // Send the request and get the response using the SendAsync method of HttpClient.
                response = await httpClient.SendAsync(request).ConfigureAwait(false);

                // Read the response content as a string using the ReadAsStringAsync method of HttpResponseMessage.
                var resultContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                // Parse the response content as JSON using the JsonConvert class.
                JsonConvert.DeserializeObject(resultContent);

                // Extract the download URL from the response content using the JObject class.
                var downloadUrl = (string)JObject.Parse(resultContent)["@microsoft.graph.downloadUrl"];

                // Dispose the request and response objects to free up resources.
                request.Dispose();
                // The first request and response are released here because their variables are
                // reused. From this point the finally block only sees the download request.
                response.Dispose();

                // Create a new HttpRequestMessage with the downloadUrl and Get method.
                request = new HttpRequestMessage(HttpMethod.Get, downloadUrl);

                // Send the request and get the response using the SendAsync method of HttpClient.
                response = await httpClient.SendAsync(request).ConfigureAwait(false);

                // Read the response content as a stream using the ReadAsStreamAsync method of HttpResponseMessage.
                stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

                // Check if the response has a success status code using the IsSuccessStatusCode property of HttpResponseMessage.
                if (!response.IsSuccessStatusCode)
                {
                    // If not, throw an exception with a message containing the status code using the StatusCode property of HttpResponseMessage.
                    throw new MessageException("server returned: " + response.StatusCode.ToString());
                }

                // Return the stream as the result.
                return stream;
            }
            catch
            {
                // On any failure the stream and the response are released before rethrowing,
                // including the status check that runs after the stream was obtained. On success
                // they stay open for the caller.
                stream?.Dispose();
                response?.Dispose();
                throw;
            }
            finally
            {
                // Dispose the request and httpClient objects to free up resources.
                request?.Dispose();
                // SendAsync uses the default ResponseContentRead option, so the body is fully
                // buffered before ReadAsStreamAsync returns. That is why the client can be
                // disposed here while the returned stream stays readable.
                httpClient?.Dispose();
            }
        }

        /// <summary>
        /// Applies the same id routing as GetFileContentStreamAsync but returns the whole file as a
        /// byte array. For example, "01AB:b!9x" becomes item "01AB" in "drives/b!9x", and
        /// "Documents/report.xlsx" is read as a path under "me".
        /// </summary>
        public async Task<byte[]> GetFileContentByteArray(string refreshToken, string id, CancellationToken cancellationToken)
        {
            var ids = id.Split(':');
            var lastNameElements = id.Split('/').Last().Split('.');

            if (lastNameElements.Length == 2 && lastNameElements[0].Length > 0 && lastNameElements[1].Length > 0)
                return await GetFileContentByteArray(refreshToken, id, string.Empty, cancellationToken).ConfigureAwait(false);

            if (ids.Length == 2)
                return await GetFileContentByteArray(refreshToken, ids[0], "drives/" + ids[1], cancellationToken).ConfigureAwait(false);

            return await GetFileContentByteArray(refreshToken, id, "me/drive", cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Byte-array form of GetFileContentStream, with the same metadata lookup and download URL.
        /// Here the status is checked before the body is read. The response is disposed in finally
        /// because ReadAsByteArrayAsync has already copied the content.
        /// </summary>
        public async Task<byte[]> GetFileContentByteArray(string refreshToken, string id, string drive, CancellationToken cancellationToken)
        {
            HttpRequestMessage request = null;
            HttpResponseMessage response = null;

            // Create an instance of HttpClient that will be used for sending requests.
            HttpClient httpClient = null;

            try
            {
                httpClient = new HttpClient();


                // A new access token is requested for each download; the refresh token passed in
                // is not kept.
                var accessToken = await GetAccessTokenFromRefreshToken(refreshToken, CancellationToken.None).ConfigureAwait(false);

                var url = string.IsNullOrEmpty(drive) ? $"https://graph.microsoft.com/v1.0/me/{id}" : $"https://graph.microsoft.com/v1.0/{drive}/items/{id}";
                request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Add("Authorization", "Bearer " + accessToken);
                response = await httpClient.SendAsync(request).ConfigureAwait(false);

                var resultContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                JsonConvert.DeserializeObject(resultContent);

                // The cast yields null when the metadata has no such property.
                var downloadUrl = (string)JObject.Parse(resultContent)["@microsoft.graph.downloadUrl"];

                request.Dispose();
                response.Dispose();

                request = new HttpRequestMessage(HttpMethod.Get, downloadUrl);

                response = await httpClient.SendAsync(request).ConfigureAwait(false);
                // A non-success download raises MessageException with the status name, for example
                // "server returned: NotFound".
                if (!response.IsSuccessStatusCode)
                {
                    throw new MessageException("server returned: " + response.StatusCode.ToString());
                }

                return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            }
            finally
            {
                // Dispose the request and httpClient objects to free up resources.
                request?.Dispose();
                response?.Dispose();
                httpClient?.Dispose();
            }
        }

        /// <summary>
        /// Unlike the download methods, this takes an access token rather than a refresh token, and
        /// it routes only on the colon. "01AB:b!9x" reads item "01AB" from "drives/b!9x". Any other
        /// id, a path included, is treated as an item id in "me/drive".
        /// </summary>
        public async Task<DateTime> GetFileLastModifiedTimeAsync(string accessToken, string fileId, CancellationToken cancellationToken)
        {
            var ids = fileId.Split(':');

            if (ids.Length == 2)
                return await GetFileLastModifiedTime(accessToken, ids[0], "drives/" + ids[1], cancellationToken).ConfigureAwait(false);

            var drive = "me/drive";
            return await GetFileLastModifiedTime(accessToken, fileId, drive, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads an item's lastModifiedDateTime through "{drive}/items/{fileId}". The service sends
        /// an ISO string, but JObject.Parse turns such strings into DateTime tokens by default. The
        /// string cast then writes them in the invariant culture's general form, which is the
        /// MM/dd/yyyy HH:mm:ss pattern parsed below. Fractional seconds and the zone marker are
        /// lost on the way, so the result has DateTimeKind.Unspecified and keeps the clock time of
        /// the parsed value.
        /// </summary>
        public async Task<DateTime> GetFileLastModifiedTime(string accessToken, string fileId, string drive, CancellationToken cancellationToken)
        {
            // Create an instance of HttpClient that will be used for sending requests.
            using (var httpClient = new HttpClient())
            {
                // Construct the URL to call based on the fileId and drive parameters.
                var url = $"https://graph.microsoft.com/v1.0/{drive}/items/{fileId}";

                // Create a new HttpRequestMessage with the url and Get method.
                using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    // Add the authorization header with the access token to the request.
                    request.Headers.Add("Authorization", "Bearer " + accessToken);

                    // Send the request and get the response using the SendAsync method of HttpClient.
                    using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
                    {
                        // Read the response content as a string using the ReadAsStringAsync method of HttpResponseMessage.
                        var resultContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                        // Extract the lastModifiedDateTime from the response content using the JObject class.
                        var lastModifiedString = (string)JObject.Parse(resultContent)["lastModifiedDateTime"];

                        // Check if the response has a success status code using the IsSuccessStatusCode property of HttpResponseMessage.
                        if (!response.IsSuccessStatusCode)
                        {
                            // If not, throw an exception with a message containing the status code using the StatusCode property of HttpResponseMessage.
                            throw new MessageException("server returned: " + response.StatusCode.ToString());
                        }

                        // Try to parse the lastModifiedString as a DateTime object using the ParseExact method of DateTime class with a specific format and culture info.
                        if (DateTime.TryParseExact(lastModifiedString, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime lastModifiedTime))
                        {
                            // If successful, return the lastModifiedTime as the result.
                            return lastModifiedTime;
                        }

                        // If not, throw an exception with a message indicating the failure to get the last modified time.
                        throw new MessageException(ResourcesHelper.GetValue("General_NotPossibleToGetLastModifiedTime"));
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether a refresh token can still be exchanged by asking GetAccessToken for the
        /// SharePoint library scope and discarding the result. Any exception, from a network
        /// failure to a rejected token, becomes false, so nothing propagates to the caller.
        /// </summary>
        public async Task<bool> TestConnectionAsync(string refreshToken, CancellationToken cancellationToken)
        {
            try
            {
                // Attempt to user the refresh token to get a new access token. 
                await GetAccessToken(refreshToken, GetScopeFromMicrosoftGraphDatasourceType(MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary), CancellationToken.None).ConfigureAwait(false);

                // Stop if this throws anything. Otherwise return true
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // https://learn.microsoft.com/en-us/graph/permissions-reference
        public static string GetScopeFromMicrosoftGraphDatasourceType(MicrosoftGraphDatasourceType microsoftGraphDatasourceType)
        {
            // Maps a data source type to the space-separated delegated permissions requested for
            // it. Every string here starts with offline_access and ends with User.Read.
            switch (microsoftGraphDatasourceType)
            {
                case MicrosoftGraphDatasourceType.MicrosoftCalendar:
                    return "offline_access Calendars.Read Sites.Read.All User.Read";

                case MicrosoftGraphDatasourceType.MicrosoftTeams:
                    return "offline_access Chat.Read Group.ReadWrite.All Team.ReadBasic.All TeamSettings.Read.All ChannelMessage.Read.All ChannelMessage.Send User.Read";

                case MicrosoftGraphDatasourceType.MicrosoftSharepointLists:
                    return "offline_access Sites.Read.All User.Read";

                case MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary:
                    return "offline_access Files.Read Files.Read.Selected Sites.Read.All User.Read";

                case MicrosoftGraphDatasourceType.MicrosoftOutlook:
                    return "offline_access Mail.ReadWrite Mail.Send MailboxSettings.Read User.Read";

                case MicrosoftGraphDatasourceType.MicrosoftToDo:
                    return "offline_access Tasks.ReadWrite User.Read";

                case MicrosoftGraphDatasourceType.MicrosoftOneDrive:
                    return "offline_access Files.Read Files.ReadWrite Files.Read.All User.Read";

                // Any other value yields null. GetScopeFromMicrosoftGraphDatasourceTypeList skips
                // it, while the request helpers pass the null on as the scope.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds one scope string that covers several data sources, with each permission appearing
        /// once. For example, [MicrosoftToDo, MicrosoftSharepointLists] gives the four permissions
        /// offline_access, Tasks.ReadWrite, User.Read and Sites.Read.All, because the shared
        /// offline_access and User.Read collapse in the set. An empty list gives "".
        /// </summary>
        public static string GetScopeFromMicrosoftGraphDatasourceTypeList(List<MicrosoftGraphDatasourceType> microsoftGraphDatasourceTypeList)
        {
            HashSet<string> allPermissions = new HashSet<string>();

            foreach (var dsType in microsoftGraphDatasourceTypeList)
            {
                string scope = GetScopeFromMicrosoftGraphDatasourceType(dsType);
                if (!string.IsNullOrEmpty(scope))
                {
                    foreach (var permission in scope.Split(' '))
                    {
                        allPermissions.Add(permission);
                    }
                }
            }

            // The order of the joined permissions follows HashSet enumeration, which the HashSet
            // contract does not fix.
            return string.Join(" ", allPermissions);
        }

        // General Graph Data GET Request, which returns a JSON object, using Single Tenant
        public async Task<JObject> GetGraphDataUsingSingleTenant(MicrosoftGraphConnectionInfo connection, string url, List<KeyValuePair<string, string>> additionnalHeaders = null)
        {
            var oldRefreshToken = null as string;
            var useOldAccessToken = false;
            // Each call builds a new GraphHelperUserAuth from the connection's client id, tenant
            // id and data-source scope. It is initialised with a refresh token before ExtractAsync
            // sends the GET, and the extra headers are handed through unchanged.
            var graphServiceClientHelper = new GraphHelperUserAuth(connection.ClientID, connection.TenantID, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType));

            try
            {
                // check if refresh token changed (e.g. to get a Sharepoint connection, you need to do the whole authentication again)
                if (useOldAccessToken)
                    await graphServiceClientHelper.InitGraphWithRefreshTokenAsync(oldRefreshToken);
                else
                    await graphServiceClientHelper.InitGraphWithRefreshTokenAsync(connection.AuthToken);

                var response = await graphServiceClientHelper.ExtractAsync(url, null, additionnalHeaders);

                // The response content has to be a JSON object. JObject.Parse throws on an array
                // or non-JSON text, and the catch below wraps that.
                var jsonResponse = JObject.Parse(response.Content);
                return jsonResponse;
            }
            catch (Exception ex)
            {
                // Every failure, including one during token initialisation, is rethrown as a plain
                // Exception with the cause as InnerException. The original type and message are
                // reachable only through it.
                throw new Exception("Failed to get data from Graph API.", ex);
            }
        }

        // General Graph Data GET Request, which returns a JSON object, using Multi Tenant
        public async Task<JObject> GetGraphDataUsingMultiTenant(MicrosoftGraphConnectionInfo connection, string url, List<KeyValuePair<string, string>> additionnalHeaders = null)
        {
            var oldRefreshToken = null as string;
            var useOldAccessToken = false;

            // A refresh token is exchanged through GetAccessToken for an access token with the
            // data source's scope. The GET is then sent with that Bearer token plus any extra
            // headers.
            using (var httpClient = new HttpClient())
            {
                try
                {
                    AccessTokenResponse accessTokenResponse;

                    // check if refresh token changed (e.g. to get a Sharepoint connection, you need to do the whole authentication again)
                    if (useOldAccessToken)
                        accessTokenResponse = await GetAccessToken(oldRefreshToken, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                    else
                        accessTokenResponse = await GetAccessToken(connection.AuthToken, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);

                    using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                    {
                        request.Headers.Add("Authorization", "Bearer " + accessTokenResponse.AccessToken);

                        // additional headers
                        if(additionnalHeaders != null && additionnalHeaders.Count > 0)
                        {
                            // Headers.Add validates names, so only request headers such as Prefer
                            // can be passed. A content header name like Content-Type throws
                            // InvalidOperationException, which is wrapped below.
                            foreach(var header in additionnalHeaders)
                            {
                                request.Headers.Add(header.Key, header.Value);
                            }
                        }

                        using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
                        {
                            // Any non-2xx status throws HttpRequestException, so a parsed body is
                            // returned only for successful responses.
                            response.EnsureSuccessStatusCode();
                            var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return JObject.Parse(responseBody);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // As in the single-tenant form, callers see a plain Exception and find the
                    // cause in InnerException.
                    throw new Exception("Failed to GET data from Graph API.", ex);
                }
            }
        }

        // General Graph Data GET Stream Request, which returns a Stream, using Single Tenant
        public async Task<Stream> GetGraphStreamUsingSingleTenant(MicrosoftGraphConnectionInfo connection, string url, List<KeyValuePair<string, string>> additionalHeaders = null)
        {
            var oldRefreshToken = null as string;
            var useOldAccessToken = false;

            // The stream produced by ExtractStreamAsync is returned unchanged; only failures are
            // wrapped.
            var graphServiceClientHelper = new GraphHelperUserAuth(connection.ClientID, connection.TenantID, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType));


            try
            {
                // check if refresh token changed (e.g. to get a Sharepoint connection, you need to do the whole authentication again)
                if (useOldAccessToken)
                    await graphServiceClientHelper.InitGraphWithRefreshTokenAsync(oldRefreshToken);
                else
                    await graphServiceClientHelper.InitGraphWithRefreshTokenAsync(connection.AuthToken);

                return await graphServiceClientHelper.ExtractStreamAsync(url, null, additionalHeaders);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get stream from Graph API.", ex);
            }
        }

        // General Graph Data GET Stream Request using Multi tenant
        public async Task<Stream> GetGraphStreamUsingMultiTenant(MicrosoftGraphConnectionInfo connection, string url, List<KeyValuePair<string, string>> additionalHeaders = null)
        {
            var oldRefreshToken = null as string;
            var useOldAccessToken = false;

            // Uses the same token and header handling as GetGraphDataUsingMultiTenant, but returns
            // the body as a stream.
            using (var httpClient = new HttpClient())
            {
                try
                {
                    AccessTokenResponse accessTokenResponse;

                    // check if refresh token changed (e.g. to get a Sharepoint connection, you need to do the whole authentication again)
                    if (useOldAccessToken)
                        accessTokenResponse = await GetAccessToken(oldRefreshToken, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                    else
                        accessTokenResponse = await GetAccessToken(connection.AuthToken, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);

                    using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                    {
                        request.Headers.Add("Authorization", "Bearer " + accessTokenResponse.AccessToken);

                        // additional headers
                        if (additionalHeaders != null && additionalHeaders.Count > 0)
                        {
                            foreach (var header in additionalHeaders)
                            {
                                request.Headers.Add(header.Key, header.Value);
                            }
                        }

                        using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                // A non-success status is raised here and then wrapped by the
                                // catch below. Callers therefore see "Failed to GET stream from
                                // Graph API." with this exception inside it.
                                throw new HttpRequestException($"Failed to get stream. Status code: {response.StatusCode}");
                            }

                            // Read the response content as a stream
                            var responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);


                            // The body is copied into a MemoryStream because the response and the
                            // HttpClient are disposed when this method returns. The whole content
                            // is therefore held in memory.
                            var ms = new MemoryStream();
                            await responseStream.CopyToAsync(ms).ConfigureAwait(false);
                            // Without rewinding, the caller would start reading at the end of the
                            // copied data and get no bytes.
                            ms.Position = 0;
                            return ms;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to GET stream from Graph API.", ex);
                }
            }
        }

        // General Graph Data POST Request, which returns a string, using Single Tenant
        public async Task<string> PostGraphDataUsingSingleTenant(MicrosoftGraphConnectionInfo connection, string url, string json)
        {
            var oldRefreshToken = null as string;
            var useOldAccessToken = false;
            // This POST takes no extra headers and returns the response's Content as it came back.
            var graphServiceClientHelper = new GraphHelperUserAuth(connection.ClientID, connection.TenantID, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType));

            try
            {
                // check if refresh token changed (e.g. to get a Sharepoint connection, you need to do the whole authentication again)
                if (useOldAccessToken)
                    await graphServiceClientHelper.InitGraphWithRefreshTokenAsync(oldRefreshToken);
                else
                    await graphServiceClientHelper.InitGraphWithRefreshTokenAsync(connection.AuthToken);

                var response = await graphServiceClientHelper.PostAsync(url, json).ConfigureAwait(false);
                return response.Content;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to POST data to Graph API.", ex);
            }
        }

        // General Graph Data POST Request, which returns a string, using Multi Tenant
        public async Task<string> PostGraphDataUsingMultiTenant(MicrosoftGraphConnectionInfo connection, string url, string jsonData, List<KeyValuePair<string, string>> additionalHeaders = null)
        {
            var oldRefreshToken = null as string;
            var useOldAccessToken = false;

            // The JSON is sent as UTF-8 application/json with the Bearer token and any extra
            // headers, and the response body is returned as a string.
            using (var httpClient = new HttpClient())
            {
                try
                {
                    AccessTokenResponse accessTokenResponse;

                    // check if refresh token changed (e.g. to get a Sharepoint connection, you need to do the whole authentication again)
                    if (useOldAccessToken)
                        accessTokenResponse = await GetAccessToken(oldRefreshToken, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                    else
                        accessTokenResponse = await GetAccessToken(connection.AuthToken, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);

                    using (var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(jsonData, Encoding.UTF8, "application/json") })
                    {
                        request.Headers.Add("Authorization", "Bearer " + accessTokenResponse.AccessToken);

                        if (additionalHeaders != null && additionalHeaders.Count > 0)
                        {
                            foreach (var header in additionalHeaders)
                            {
                                request.Headers.Add(header.Key, header.Value);
                            }
                        }

                        var response = await httpClient.SendAsync(request).ConfigureAwait(false);
                        // A non-2xx status throws before the body is read. A success with an empty
                        // body returns "".
                        response.EnsureSuccessStatusCode();
                        return await response.Content.ReadAsStringAsync();
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to POST data to Graph API.", ex);
                }
            }
        }

        // General Graph Data PATCH Request, which returns a bool, using Single Tenant
        public async Task<bool> PatchGraphDataUsingSingleTenant(MicrosoftGraphConnectionInfo connection, string url, string jsonData, List<KeyValuePair<string, string>> additionalHeaders = null)
        {
            var oldRefreshToken = null as string;
            var useOldAccessToken = false;
            // Success is signalled only by the absence of an exception, so true is the only value
            // this method returns.
            var graphServiceClientHelper = new GraphHelperUserAuth(connection.ClientID, connection.TenantID, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType));

            try
            {
                // check if refresh token changed (e.g. to get a Sharepoint connection, you need to do the whole authentication again)
                if (useOldAccessToken)
                    await graphServiceClientHelper.InitGraphWithRefreshTokenAsync(oldRefreshToken);
                else
                    await graphServiceClientHelper.InitGraphWithRefreshTokenAsync(connection.AuthToken);

                await graphServiceClientHelper.PatchAsync(url, jsonData).ConfigureAwait(false);
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to PATCH data to Graph API.", ex);
            }
        }

        // General Graph Data PATCH Request, which returns a bool, using Multi Tenant
        public async Task<bool> PatchGraphDataUsingMultiTenant(MicrosoftGraphConnectionInfo connection, string url, string jsonData, List<KeyValuePair<string, string>> additionalHeaders = null)
        {
            var oldRefreshToken = null as string;
            var useOldAccessToken = false;

            using (var httpClient = new HttpClient())
            {
                try
                {
                    AccessTokenResponse accessTokenResponse;

                    // check if refresh token changed (e.g. to get a Sharepoint connection, you need to do the whole authentication again)
                    if (useOldAccessToken)
                        accessTokenResponse = await GetAccessToken(oldRefreshToken, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                    else
                        accessTokenResponse = await GetAccessToken(connection.AuthToken, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);

                    // The PATCH method is created from its name, and the JSON body is sent as
                    // UTF-8 application/json.
                    using (var request = new HttpRequestMessage(new HttpMethod("PATCH"), url) { Content = new StringContent(jsonData, Encoding.UTF8, "application/json") })
                    {
                        request.Headers.Add("Authorization", "Bearer " + accessTokenResponse.AccessToken);

                        if (additionalHeaders != null && additionalHeaders.Count > 0)
                        {
                            foreach (var header in additionalHeaders)
                            {
                                request.Headers.Add(header.Key, header.Value);
                            }
                        }

                        using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
                        {
                            // As in the other write helpers, a non-2xx status throws and a success
                            // returns true.
                            response.EnsureSuccessStatusCode();
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to PATCH data to Graph API.", ex);
                }
            }
        }

        // General Graph Data PUT Binary Content Request, which returns a bool, using Single Tenant
        public async Task<bool> PutGraphDataUsingSingleTenant(MicrosoftGraphConnectionInfo connection, string url, byte[] fileContent = null)
        {
            var oldRefreshToken = null as string;
            bool useOldAccessToken = false;
            // The bytes are uploaded as application/octet-stream through
            // GraphHelperUserAuth.PutAsync, and true means no exception occurred.
            var graphServiceClientHelper = new GraphHelperUserAuth(connection.ClientID, connection.TenantID, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType));

            try
            {
                await graphServiceClientHelper.InitGraphWithRefreshTokenAsync(useOldAccessToken ? oldRefreshToken : connection.AuthToken);

                // A null fileContent makes the ByteArrayContent constructor throw
                // ArgumentNullException. The catch turns it into the wrapped "Failed to PUT"
                // exception.
                using (var content = new ByteArrayContent(fileContent))
                {
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    await graphServiceClientHelper.PutAsync(url, content).ConfigureAwait(false);
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to PUT binary content using Graph API.", ex);
            }
        }

        // General Graph Data PUT Binary Content Request, which returns a bool, using Multi Tenant
        public async Task<bool> PutGraphDataUsingMultiTenant(MicrosoftGraphConnectionInfo connection, string url, byte[] fileContent = null)
        {
            var oldRefreshToken = null as string;
            bool useOldAccessToken = false;

            using (var httpClient = new HttpClient())
            {
                try
                {
                    AccessTokenResponse accessTokenResponse;

                    if (useOldAccessToken)
                        accessTokenResponse = await GetAccessToken(oldRefreshToken, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                    else
                        accessTokenResponse = await GetAccessToken(connection.AuthToken, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);

                    // The same null rule applies here. The content type is set on the content
                    // headers because Content-Type is not a request header.
                    using (var request = new HttpRequestMessage(HttpMethod.Put, url) { Content = new ByteArrayContent(fileContent) })
                    {
                        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                        // The typed Authorization property produces the same "Bearer <token>"
                        // header that the other helpers add by name.
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessTokenResponse.AccessToken);

                        var response = await httpClient.SendAsync(request).ConfigureAwait(false);
                        response.EnsureSuccessStatusCode();

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to PUT binary content using Graph API.", ex);
                }
            }
        }

        // General Graph Data DELETE Request, which returns a bool, using Single Tenant
        public async Task<bool> DeleteGraphDataUsingSingleTenant(MicrosoftGraphConnectionInfo connection, string url, List<KeyValuePair<string, string>> additionalHeaders = null)
        {
            var oldRefreshToken = null as string;
            var useOldAccessToken = false;
            var graphServiceClientHelper = new GraphHelperUserAuth(connection.ClientID, connection.TenantID, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType));

            try
            {
                if (useOldAccessToken)
                    await graphServiceClientHelper.InitGraphWithRefreshTokenAsync(oldRefreshToken);
                else
                    await graphServiceClientHelper.InitGraphWithRefreshTokenAsync(connection.AuthToken);

                // The DELETE goes through GraphHelperUserAuth; true means the call completed
                // without an exception.
                await graphServiceClientHelper.DeleteAsync(url).ConfigureAwait(false);

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to DELETE data from Graph API.", ex);
            }
        }

        // General Graph Data DELETE Request, which returns a bool, using Multi Tenant
        public async Task<bool> DeleteGraphDataUsingMultiTenant(MicrosoftGraphConnectionInfo connection, string url, List<KeyValuePair<string, string>> additionalHeaders = null)
        {
            var oldRefreshToken = null as string;
            var useOldAccessToken = false;

            using (var httpClient = new HttpClient())
            {
                try
                {
                    AccessTokenResponse accessTokenResponse;

                    // check if refresh token changed (e.g. to get a Sharepoint connection, you need to do the whole authentication again)
                    if (useOldAccessToken)
                        accessTokenResponse = await GetAccessToken(oldRefreshToken, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                    else
                        accessTokenResponse = await GetAccessToken(connection.AuthToken, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);

                    // No body is sent, only the Bearer token and any extra request headers.
                    using (var request = new HttpRequestMessage(HttpMethod.Delete, url))
                    {
                        request.Headers.Add("Authorization", "Bearer " + accessTokenResponse.AccessToken);

                        if (additionalHeaders != null && additionalHeaders.Count > 0)
                        {
                            foreach (var header in additionalHeaders)
                            {
                                request.Headers.Add(header.Key, header.Value);
                            }
                        }

                        using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
                        {
                            response.EnsureSuccessStatusCode();
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to DELETE data from Graph API.", ex);
                }
            }
        }

        public async Task<JObject> GetAllGraphData(MicrosoftGraphConnectionInfo connection, string url, CancellationToken cancellationToken)
        {
            var combinedItems = new JArray();
            var nextLink = url;

            while (!string.IsNullOrEmpty(nextLink))
            {
                var pageObj = await this.GetGraphData(connection, nextLink, cancellationToken);

                // If the page has "value" items, append them
                if (pageObj?["value"] is JArray valueItems)
                {
                    foreach (var item in valueItems)
                    {
                        combinedItems.Add(item);
                    }
                }

                // Graph usually includes an "@odata.nextLink" if there are more pages
                nextLink = pageObj?["@odata.nextLink"]?.ToString();
            }

            // Create a root object that contains all the merged items
            return new JObject
            {
                ["value"] = combinedItems
            };
        }

        /// <summary>
        /// Dispatches a plain GET on TenantType with no extra headers. For any other tenant value
        /// it returns null without sending a request.
        /// </summary>
        public async Task<JObject> GetGraphData(MicrosoftGraphConnectionInfo connection, string url, CancellationToken cancellationToken)
        {
            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await GetGraphDataUsingMultiTenant(connection, url);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await GetGraphDataUsingSingleTenant(connection, url);

            return null;
        }

        public async Task<Stream> GetResourceContentStream(MicrosoftGraphConnectionInfo connection, string id, string drive, CancellationToken cancellationToken)
        {
            // An empty drive addresses "me/{id}" directly, so id is then a path. Otherwise id is
            // an item id under "{drive}/items/".
            var url = string.IsNullOrEmpty(drive) ? $"https://graph.microsoft.com/v1.0/me/{id}" : $"https://graph.microsoft.com/v1.0/{drive}/items/{id}";
            // Two GETs resolve the content: the item metadata through the tenant's JSON helper,
            // then the download URL through the matching stream helper. The empty header list adds
            // nothing, and an unsupported tenant type returns null before any request is sent.
            var additionalHeaders = new List<KeyValuePair<string, string>>();

            JObject response;
            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                response = await this.GetGraphDataUsingMultiTenant(connection, url, additionalHeaders).ConfigureAwait(false);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                response = await this.GetGraphDataUsingSingleTenant(connection, url, additionalHeaders).ConfigureAwait(false);
            else
                return null;

            // In the multi-tenant path the download URL is fetched by
            // GetGraphStreamUsingMultiTenant with a newly obtained Bearer token and buffered in
            // memory.
            var downloadUrl = (string)response["@microsoft.graph.downloadUrl"];
            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await this.GetGraphStreamUsingMultiTenant(connection, downloadUrl, additionalHeaders).ConfigureAwait(false);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await this.GetGraphStreamUsingSingleTenant(connection, downloadUrl, additionalHeaders).ConfigureAwait(false);
            else
                return null;
        }

        // CALENDAR
        // get the groups (teams, public, etc..) of the calendar -> e.g: https://graph.microsoft.com/v1.0/groups
        public async Task<JObject> GetCalendarGroups(MicrosoftGraphConnectionInfo connection, CancellationToken cancellationToken)
        {
            // Lists groups in a single GET without paging; any "@odata.nextLink" stays in the
            // returned object.
            var url = $"https://graph.microsoft.com/v1.0/groups";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await GetGraphDataUsingMultiTenant(connection, url);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await GetGraphDataUsingSingleTenant(connection, url);

            return null;
        }

        // get the calendars of the selected group
        public async Task<JObject> GetCalendarsOfGroup(MicrosoftGraphConnectionInfo connection, string selectedGroupID, CancellationToken cancellationToken)
        {
            // selectedGroupID is placed under me/calendarGroups, so it addresses a calendar group
            // of the signed-in user.
            var url = $"https://graph.microsoft.com/v1.0/me/calendarGroups/{selectedGroupID}/calendars";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await GetGraphDataUsingMultiTenant(connection, url);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await GetGraphDataUsingSingleTenant(connection, url);

            return null;
        }

        /// <summary>
        /// Upper bound for $top on calendar queries. Larger maxRows values are spread over several
        /// pages of this size.
        /// </summary>
        private const int CalendarEventsPageSize = 500;
        /// <summary>
        /// Properties requested through $select in every calendar event query built below.
        /// </summary>
        private const string CalendarEventsSelect = "subject,start,end,body,bodyPreview,location";

        /// <summary>
        /// Examples: null, 0 or -3 give 500; 120 gives 120; 2000 gives 500, and the remaining rows
        /// come from the following nextLink pages.
        /// </summary>
        private static int GetCalendarEventsPageSize(int? maxRows)
        {
            if (!maxRows.HasValue || maxRows.Value <= 0)
                return CalendarEventsPageSize;

            return Math.Min(maxRows.Value, CalendarEventsPageSize);
        }

        private async Task<JObject> GetAllCalendarEventsPaged(MicrosoftGraphConnectionInfo connection, string url, List<KeyValuePair<string, string>> headers, int? maxRows, CancellationToken cancellationToken)
        {
            JObject aggregate = null;
            var allEvents = new JArray();
            var nextLink = url;
            // A missing or non-positive maxRows means no limit, the same rule
            // GetCalendarEventsPageSize uses to fall back to 500.
            int? eventLimit = maxRows.HasValue && maxRows.Value > 0 ? maxRows.Value : (int?)null;
            // Counts the pages fetched, so a service that keeps returning nextLinks cannot keep
            // the loop going past 1000 requests.
            var pageGuard = 0;

            while (!string.IsNullOrEmpty(nextLink) && pageGuard < 1000)
            {
                cancellationToken.ThrowIfCancellationRequested();

                pageGuard++;

                JObject pageObj;
                if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                    pageObj = await GetGraphDataUsingMultiTenant(connection, nextLink, headers);
                else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                    pageObj = await GetGraphDataUsingSingleTenant(connection, nextLink, headers);
                else
                    break;

                if (pageObj == null)
                    break;

                // The first page is kept as the result shell, so its other top-level properties
                // such as "@odata.context" reach the caller.
                if (aggregate == null)
                    aggregate = pageObj;

                if (pageObj["value"] is JArray valueItems)
                {
                    foreach (var item in valueItems)
                    {
                        allEvents.Add(item);

                        // This break leaves only the inner loop; the check after it also ends the
                        // paging.
                        if (eventLimit.HasValue && allEvents.Count >= eventLimit.Value)
                            break;
                    }
                }

                if (eventLimit.HasValue && allEvents.Count >= eventLimit.Value)
                    break;

                // A missing nextLink gives null, which ends the while loop.
                nextLink = pageObj["@odata.nextLink"]?.ToString();
            }

            if (aggregate == null)
                return null;

            // Replaces the first page's own array, whose items were already copied into allEvents.
            aggregate["value"] = allEvents;
            // Removing the link makes the merged result look like one complete page, so no link to
            // further rows is handed back after truncation.
            aggregate.Remove("@odata.nextLink");

            return aggregate;
        }

        // Get the events of the default, means "Primary" Calendar -> e.g: url = $"https://graph.microsoft.com/v1.0/me/events?$select={selectedmetalist}&$orderby=start/dateTime desc"; ODER url = $"https://graph.microsoft.com/v1.0/me/calendarView?startDateTime={YYYY.MM.DD T HH:mm:ss Z}&endDateTime={YYYY.MM.DD T HH:mm:ss Z}&$select={selectedmetalist}&$orderby=start/dateTime desc";
        public async Task<JObject> GetDefaultCalendarEvents(MicrosoftGraphConnectionInfo connection, bool selectTimeframe, string startDate, string endDate, string timezone, int? maxRows, CancellationToken cancellationToken)
        {
            // Only the first URL is built here; later pages use the nextLink returned by the
            // service.
            var pageSize = GetCalendarEventsPageSize(maxRows);
            string url;

            if (selectTimeframe)
            {
                // The bounds are passed as text with the space swapped for T and a Z appended, so
                // "yyyy-MM-dd HH:mm:ss" input becomes "yyyy-MM-ddTHH:mm:ssZ" and is sent as UTC.
                // The timezone argument only feeds the Prefer header below.
                url = $"https://graph.microsoft.com/v1.0/me/calendarView?startDateTime={startDate.Replace(' ', 'T')}Z&endDateTime={endDate.Replace(' ', 'T')}Z" + $"&$select={CalendarEventsSelect}&$orderby=start/dateTime desc&$top={pageSize}";
            }
            else
            {
                // Without a timeframe the user's events are listed with the latest start first and
                // no date bounds.
                url = $"https://graph.microsoft.com/v1.0/me/events?$select={CalendarEventsSelect}&$orderby=start/dateTime desc&$top={pageSize}";
            }

            var headers = new List<KeyValuePair<string, string>>();

            if (selectTimeframe)
            {
                // Asks for event times in the given zone, for example outlook.timezone="Pacific
                // Standard Time". The header is added only with a timeframe, so the other branch
                // gets the service's default zone.
                headers.Add(new KeyValuePair<string, string>("Prefer", $"outlook.timezone=\"{timezone}\""));
            }

            return await GetAllCalendarEventsPaged(connection, url, headers, maxRows, cancellationToken);
        }

        // Get the events of specific a Calendar -> e.g: url = $"https://graph.microsoft.com/v1.0/groups/{groupID}/calendar/events?$select={selectedmetalist}&$orderby=start/dateTime desc"; ODER url = $"https://graph.microsoft.com/v1.0/groups/{groupID}/calendar/calendarView?startDateTime={YYYY.MM.DD T HH:mm:ss Z}&endDateTime={YYYY.MM.DD T HH:mm:ss Z}&$select={selectedmetalist}&$orderby=start/dateTime desc";
        public async Task<JObject> GetSpecificCalendarEvents(MicrosoftGraphConnectionInfo connection, string groupID, string calendarID, bool selectTimeframe, string startDate, string endDate, string timezone, int? maxRows, CancellationToken cancellationToken)
        {
            // Group-calendar counterpart of GetDefaultCalendarEvents, with the same page size,
            // select list, ordering, Prefer header and paging, rooted at
            // groups/{groupID}/calendar.
            var pageSize = GetCalendarEventsPageSize(maxRows);
            string url;

            if (selectTimeframe)
            {
                // Built the same way as the calendarView URL of the default calendar: the space
                // becomes T and Z is appended to each bound.
                url = $"https://graph.microsoft.com/v1.0/groups/{groupID}/calendar/calendarView?startDateTime={startDate.Replace(' ', 'T')}Z&endDateTime={endDate.Replace(' ', 'T')}Z" + $"&$select={CalendarEventsSelect}&$orderby=start/dateTime desc&$top={pageSize}";
            }
            else
            {
                url = $"https://graph.microsoft.com/v1.0/groups/{groupID}/calendar/events?$select={CalendarEventsSelect}&$orderby=start/dateTime desc&$top={pageSize}";
            }

            var headers = new List<KeyValuePair<string, string>>();

            if (selectTimeframe)
            {
                headers.Add(new KeyValuePair<string, string>("Prefer", $"outlook.timezone=\"{timezone}\""));
            }

            return await GetAllCalendarEventsPaged(connection, url, headers, maxRows, cancellationToken);
        }

        // TEAMS
        public async Task<string> PostTeamsMessage(MicrosoftGraphConnectionInfo connection, string teamID, string channelID, string json, CancellationToken cancellationToken)
        {
            // Posts the JSON as a new channel message and returns the raw response body.
            var url = $"https://graph.microsoft.com/v1.0/teams/{teamID}/channels/{channelID}/messages";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await PostGraphDataUsingMultiTenant(connection, url, json);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await PostGraphDataUsingSingleTenant(connection, url, json);
            // Reached only when TenantType is neither Multitenant nor Singletenant. The same null
            // or false fallback ends every dispatching method below.
            return null;
        }

        public async Task<string> PostTeamsReply(MicrosoftGraphConnectionInfo connection, string teamID, string channelID, string messageID, string json, CancellationToken cancellationToken)
        {
            // Like PostTeamsMessage, but the JSON becomes a reply to messageID.
            var url = $"https://graph.microsoft.com/v1.0/teams/{teamID}/channels/{channelID}/messages/{messageID}/replies";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await PostGraphDataUsingMultiTenant(connection, url, json);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await PostGraphDataUsingSingleTenant(connection, url, json);
            return null;
        }

        public async Task<JObject> GetTeamsMessages(MicrosoftGraphConnectionInfo connection, string teamsID, string channelID, CancellationToken cancellationToken)
        {
            // Reads channel messages as one page, without their replies.
            var url = $"https://graph.microsoft.com/v1.0/teams/{teamsID}/channels/{channelID}/messages";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await GetGraphDataUsingMultiTenant(connection, url);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await GetGraphDataUsingSingleTenant(connection, url);

            return null;
        }

        public async Task<JObject> GetAllTeamsMessages(MicrosoftGraphConnectionInfo connection, string teamsID, string channelID, CancellationToken cancellationToken)
        {
            // with replies
            var url = $"https://graph.microsoft.com/v1.0/teams/{teamsID}/channels/{channelID}/messages?$expand=replies";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await GetGraphDataUsingMultiTenant(connection, url);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await GetGraphDataUsingSingleTenant(connection, url);

            return null;
        }

        public async Task<JObject> GetTeamsReplies(MicrosoftGraphConnectionInfo connection, string teamsID, string channelID, string messageID, CancellationToken cancellationToken)
        {
            // Replies to a single message, fetched as one page.
            var url = $"https://graph.microsoft.com/v1.0/teams/{teamsID}/channels/{channelID}/messages/{messageID}/replies";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await GetGraphDataUsingMultiTenant(connection, url);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await GetGraphDataUsingSingleTenant(connection, url);

            return null;
        }

        // Get the metadata of the teams (the teams which the user joined)
        public async Task<JObject> GetTeamsMetadata(MicrosoftGraphConnectionInfo connection, CancellationToken cancellationToken)
        {
            // joinedTeams covers only the teams the signed-in user belongs to.
            var url = $"https://graph.microsoft.com/v1.0/me/joinedTeams";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await GetGraphDataUsingMultiTenant(connection, url);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await GetGraphDataUsingSingleTenant(connection, url);

            return null;
        }

        // Get the channels of the selected team with its ID
        public async Task<JObject> GetTeamsChannels(MicrosoftGraphConnectionInfo connection, string teamsID, CancellationToken cancellationToken)
        {
            // Channels of the given team, fetched as one page.
            var url = $"https://graph.microsoft.com/v1.0/teams/{teamsID}/channels";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await GetGraphDataUsingMultiTenant(connection, url);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await GetGraphDataUsingSingleTenant(connection, url);

            return null;
        }

        // SHAREPOINT
        // Get connected SharePoint Site
        public async Task<JObject> GetSharepointSites(MicrosoftGraphConnectionInfo connection, CancellationToken cancellationToken)
        {
            // Searches sites with a wildcard term; only the first page of the result is returned.
            var url = $"https://graph.microsoft.com/v1.0/sites?search=*";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await GetGraphDataUsingMultiTenant(connection, url);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await GetGraphDataUsingSingleTenant(connection, url);

            return null;
        }

        public async Task<JObject> GetPersonalSharepointSite(MicrosoftGraphConnectionInfo connection, CancellationToken cancellationToken)
        {
            // Returns the user's own default drive resource rather than a site object.
            var url = $"https://graph.microsoft.com/v1.0/me/drive";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await GetGraphDataUsingMultiTenant(connection, url);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await GetGraphDataUsingSingleTenant(connection, url);

            return null;
        }



        // Get full Sharepoint Lists
        public async Task<JObject> GetSharepointLists(MicrosoftGraphConnectionInfo connection, string siteID, CancellationToken cancellationToken)
        {
            // Lists of the given site, fetched as one page.
            var url = $"https://graph.microsoft.com/v1.0/sites/{siteID}/lists";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await GetGraphDataUsingMultiTenant(connection, url);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await GetGraphDataUsingSingleTenant(connection, url);

            return null;
        }

        /// <summary>
        /// Reads list items with their field values and expands driveItem for libraries. Items are
        /// optionally ordered and limited, and every page is gathered through
        /// GetAllSharepointListItemsPaged. Example: sortColumnName "Title", descending, maxRows 50
        /// and isLibrary true give "...items?$expand=fields,driveItem&amp;$orderby=fields/Title
        /// desc&amp;$top=50".
        /// </summary>
        public async Task<JObject> GetSharepointListData(MicrosoftGraphConnectionInfo connection, string siteID, string listID, bool isAscendingOrder, string sortColumnName, int? maxRows, bool isLibrary, CancellationToken cancellationToken)
        {
            var expand = isLibrary ? "fields,driveItem" : "fields";
            var url = $"https://graph.microsoft.com/v1.0/sites/{siteID}/lists/{listID}/items?$expand={expand}";

            if (!string.IsNullOrWhiteSpace(sortColumnName))
            {
                // "ID" in any casing sorts on the item's own id property instead of a field. That
                // sort is always ascending, because " desc" is appended only for field sorts.
                bool isIdSort = sortColumnName.Equals("id", StringComparison.OrdinalIgnoreCase);
                string sortField = isIdSort ? "id" : $"fields/{sortColumnName}";

                url += $"&$orderby={sortField}";

                if (!isAscendingOrder && !isIdSort)
                    url += " desc";
            }

            // With no positive maxRows, no $top is added, page sizes are left to the service and
            // the pager reads every page.
            if (maxRows.HasValue && maxRows.Value > 0)
                url += $"&$top={maxRows.Value}";

            // This Prefer header lets ordering on non-indexed columns run instead of being
            // rejected by the service.
            var headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Prefer", "HonorNonIndexedQueriesWarningMayFailRandomly"),
            };

            return await GetAllSharepointListItemsPaged(connection, url, headers, maxRows);
        }

        /// <summary>
        /// Uses the same paging scheme as GetAllCalendarEventsPaged, including the 1000-page guard
        /// and the maxRows cut-off, but with no cancellation check between pages. Example: maxRows
        /// 50 with $top=50 stops after the first page if it holds 50 items.
        /// </summary>
        private async Task<JObject> GetAllSharepointListItemsPaged(MicrosoftGraphConnectionInfo connection, string url, List<KeyValuePair<string, string>> headers, int? maxRows)
        {
            JObject aggregate = null;
            var allItems = new JArray();
            var nextLink = url;
            int? itemLimit = (maxRows.HasValue && maxRows.Value > 0) ? maxRows.Value : (int?)null;
            int pageGuard = 0;

            while (!string.IsNullOrEmpty(nextLink) && pageGuard < 1000)
            {
                pageGuard++;

                JObject pageObj;
                if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                    pageObj = await GetGraphDataUsingMultiTenant(connection, nextLink, headers);
                else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                    pageObj = await GetGraphDataUsingSingleTenant(connection, nextLink, headers);
                else
                    break;

                if (pageObj == null)
                    break;

                // The first page becomes the result shell, the same as the null test in the
                // calendar pager.
                aggregate = aggregate ?? pageObj;

                if (pageObj["value"] is JArray valueItems)
                {
                    foreach (var item in valueItems)
                    {
                        allItems.Add(item);

                        if (itemLimit.HasValue && allItems.Count >= itemLimit.Value)
                            break;
                    }
                }

                if (itemLimit.HasValue && allItems.Count >= itemLimit.Value)
                    break;

                nextLink = pageObj["@odata.nextLink"]?.ToString();
            }

            if (aggregate == null)
                return null;

            // "value" now holds every gathered item and the nextLink is dropped, so the result
            // reads as one complete page.
            aggregate["value"] = allItems;
            aggregate.Remove("@odata.nextLink");

            return aggregate;
        }

        public async Task<JObject> GetSharepointSiteUserData(MicrosoftGraphConnectionInfo connection, string siteID, CancellationToken cancellationToken)
        {
            // Reads the site's "User Information List", filtered to entries whose content type is
            // Person. The space in the list name is already percent-encoded in the URL.
            var url = $"https://graph.microsoft.com/v1.0/sites/{siteID}/lists/User%20Information%20List/items?$expand=fields&$filter=fields/ContentType eq 'Person'";

            // null comes back both for a failed request and for an unsupported tenant type, so
            // callers cannot tell the two apart.
            try
            {
                if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                    return await GetGraphDataUsingMultiTenant(connection, url).ConfigureAwait(false);
                else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                    return await GetGraphDataUsingSingleTenant(connection, url).ConfigureAwait(false);
            }
            catch
            {
                // may fail, e.g. when there is no permission to acces MS AAD therefore ignore failure
            }
            return null;
        }

        public async Task<JObject> GetSharepointListColumnsMetadata(MicrosoftGraphConnectionInfo connection, string siteID, string listID, CancellationToken cancellationToken)
        {
            // Column definitions of one list, fetched as one page.
            var url = $"https://graph.microsoft.com/v1.0/sites/{siteID}/lists/{listID}/columns";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await GetGraphDataUsingMultiTenant(connection, url);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await GetGraphDataUsingSingleTenant(connection, url);

            return null;
        }

        public async Task<string> PostSharepointListAddRow(MicrosoftGraphConnectionInfo connection, string siteID, string listID, string json, CancellationToken cancellationToken)
        {
            // The JSON is posted as a new list item, and the response body is returned as a
            // string.
            var url = $"https://graph.microsoft.com/v1.0/sites/{siteID}/lists/{listID}/items";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await PostGraphDataUsingMultiTenant(connection, url, json);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await PostGraphDataUsingSingleTenant(connection, url, json);

            return null;
        }

        public async Task<bool> PatchSharepointListSetRow(MicrosoftGraphConnectionInfo connection, string itemID, string siteID, string listID, string json, CancellationToken cancellationToken)
        {
            // itemID comes first in the parameter list but last in the URL.
            var url = $"https://graph.microsoft.com/v1.0/sites/{siteID}/lists/{listID}/items/{itemID}";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await PatchGraphDataUsingMultiTenant(connection, url, json);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await PatchGraphDataUsingSingleTenant(connection, url, json);

            return false;
        }

        public async Task<bool> DeleteSharepointListItem(MicrosoftGraphConnectionInfo connection, string siteID, string listID, string itemID, CancellationToken cancellationToken)
        {
            // Uses the same item URL as PatchSharepointListSetRow. True means no exception; false
            // comes only from an unsupported tenant type.
            var url = $"https://graph.microsoft.com/v1.0/sites/{siteID}/lists/{listID}/items/{itemID}";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await DeleteGraphDataUsingMultiTenant(connection, url);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await DeleteGraphDataUsingSingleTenant(connection, url);

            return false;
        }

        /// <summary>
        /// Uploads bytes to "{drive}/{name}:/content" after SanitizeCloudFileName replaces certain
        /// characters with underscores and the rest is percent-encoded. Example: "Q1/Q2
        /// report?.xlsx" becomes "Q1_Q2 report_.xlsx" and then "Q1_Q2%20report_.xlsx". The drive
        /// argument is inserted verbatim before the name.
        /// </summary>
        public async Task<bool> UploadFileToSharePoint(MicrosoftGraphConnectionInfo connection, string drive, string filename, byte[] fileContent, CancellationToken cancellationToken)
        {
            filename = SanitizeCloudFileName(filename);
            string encodedFilename = Uri.EscapeDataString(filename);
            var url = $"https://graph.microsoft.com/v1.0/{drive}/{encodedFilename}:/content";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await PutGraphDataUsingMultiTenant(connection, url, fileContent);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await PutGraphDataUsingSingleTenant(connection, url, fileContent);

            return false;
        }

        public async Task<bool> UploadFileToOneDrive(MicrosoftGraphConnectionInfo connection, string folderPath, string fileName, byte[] fileContent, CancellationToken cancellationToken)
        {
            // Trim slashes from folderPath
            folderPath = folderPath?.Trim('/') ?? "";

            fileName = SanitizeCloudFileName(fileName);
            string encodedFileName = Uri.EscapeDataString(fileName);
            // The trimmed folderPath sits between "me/" and the name. For example,
            // "/drive/root:/Reports/" and "a.txt" give "me/drive/root:/Reports/a.txt:/content".
            var url = $"https://graph.microsoft.com/v1.0/me/{folderPath}/{encodedFileName}:/content";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await PutGraphDataUsingMultiTenant(connection, url, fileContent);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await PutGraphDataUsingSingleTenant(connection, url, fileContent);

            return false;
        }

        /// <summary>
        /// Replaces each of the nine characters " * : &lt; &gt; ? / \ | with an underscore, so
        /// "a:b*c" becomes "a_b_c" and a name can never introduce a subfolder. null and "" are
        /// returned unchanged.
        /// </summary>
        private static string SanitizeCloudFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return fileName;
            foreach (var ch in new[] { '"', '*', ':', '<', '>', '?', '/', '\\', '|' })
                fileName = fileName.Replace(ch, '_');
            return fileName;
        }

        // OUTLOOK
        public async Task<string> PostOutlookMail(MicrosoftGraphConnectionInfo connection, string json, CancellationToken cancellationToken)
        {
            // sendMail takes the whole message from the JSON, and the response body is returned as
            // a string.
            var url = $"https://graph.microsoft.com/v1.0/me/sendMail";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await PostGraphDataUsingMultiTenant(connection, url, json);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await PostGraphDataUsingSingleTenant(connection, url, json);
            return null;
        }

        public async Task<bool> PatchOutlookMailAsRead(MicrosoftGraphConnectionInfo connection, string emailID, string json, CancellationToken cancellationToken)
        {
            // Whatever properties the JSON holds are sent in the PATCH; nothing here limits the
            // change to the read flag.
            var url = $"https://graph.microsoft.com/v1.0/me/messages/{emailID}";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await PatchGraphDataUsingMultiTenant(connection, url, json);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await PatchGraphDataUsingSingleTenant(connection, url, json);
            return false;
        }

        public async Task<string> PostOutlookMailToFolder(MicrosoftGraphConnectionInfo connection, string emailID, string json, CancellationToken cancellationToken)
        {
            // The move action takes its target folder from the JSON body.
            var url = $"https://graph.microsoft.com/v1.0/me/messages/{emailID}/move";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await PostGraphDataUsingMultiTenant(connection, url, json);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await PostGraphDataUsingSingleTenant(connection, url, json);
            return null;
        }

        public async Task<JObject> GetOutlookFolders(MicrosoftGraphConnectionInfo connection, CancellationToken cancellationToken)
        {
            // Top-level mail folders of the signed-in user, fetched as one page.
            var url = $"https://graph.microsoft.com/v1.0/me/mailFolders";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await GetGraphDataUsingMultiTenant(connection, url);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await GetGraphDataUsingSingleTenant(connection, url);

            return null;
        }

        /// <summary>
        /// Parses a local date string in one of four fixed formats and converts it from the named
        /// time zone to UTC. Example: 14:30 in a zone that is one hour ahead of UTC at that date
        /// becomes 13:30 UTC. A date-only value means local midnight.
        /// </summary>
        public DateTime ConvertToUtc(string dateString, string timezone)
        {
            if (string.IsNullOrWhiteSpace(dateString))
                throw new ArgumentException("Date string cannot be null or empty.");

            // Supported incoming formats
            string[] formats = { "HH:mm:ss dd.MM.yyyy", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd" };
            // Parsing is exact and culture-invariant. A missing seconds part or a "/" separator
            // fails and throws FormatException.
            if (!DateTime.TryParseExact(dateString, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime))
            {
                throw new FormatException($"Invalid date format: {dateString}. Expected formats: yyyy-MM-ddTHH:mm:ss or yyyy-MM-dd HH:mm:ss.");
            }

            try
            {
                // The parsed value has Kind Unspecified, which ConvertTimeToUtc accepts with any
                // source zone. Only TimeZoneNotFoundException is translated here. A local time
                // inside the zone's spring-forward gap makes ConvertTimeToUtc throw its own
                // ArgumentException.
                var sourceTimeZone = TimeZoneInfo.FindSystemTimeZoneById(timezone);
                return TimeZoneInfo.ConvertTimeToUtc(dateTime, sourceTimeZone);
            }
            catch (TimeZoneNotFoundException)
            {
                throw new ArgumentException($"Invalid timezone: {timezone}. Ensure it matches Windows time zone IDs.");
            }
        }

        /// <summary>
        /// Reads up to 50 messages of one folder, most recently received first, optionally limited
        /// to a received-time window. Only one page is fetched.
        /// </summary>
        public async Task<JObject> GetOutlookEmails(MicrosoftGraphConnectionInfo connection, string folderID, bool selectTimeframe, string startDate, string endDate, string timezone, CancellationToken cancellationToken)
        {
            var url = $"https://graph.microsoft.com/v1.0/me/mailFolders/{folderID}/messages";

            if (selectTimeframe)
            {
                // Convert input dates to DateTime objects in the given timezone
                var startDateTime = ConvertToUtc(startDate, timezone);
                // The window bounds are local times in timezone, converted to UTC so the filter
                // can compare them with receivedDateTime. T and Z in the format string below are
                // copied as literal characters.
                var endDateTime = ConvertToUtc(endDate, timezone);

                // Format in UTC (Z) as required by the API
                url += $"?$filter=receivedDateTime ge {startDateTime:yyyy-MM-ddTHH:mm:ssZ} and receivedDateTime le {endDateTime:yyyy-MM-ddTHH:mm:ssZ}&$orderby=receivedDateTime desc&$top=50";
            }
            else
            {
                // Without a window the same ordering and 50-message limit apply.
                url += $"?$orderby=receivedDateTime desc&$top=50";
            }

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await GetGraphDataUsingMultiTenant(connection, url);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await GetGraphDataUsingSingleTenant(connection, url);

            return null;
        }

        // MICROSOFT TO DO
        public async Task<string> PostToDoTask(MicrosoftGraphConnectionInfo connection, string listID, string json, CancellationToken cancellationToken)
        {
            // Creates a task in listID from the JSON body and returns the response body.
            var url = $"https://graph.microsoft.com/v1.0/me/todo/lists/{listID}/tasks";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await PostGraphDataUsingMultiTenant(connection, url, json);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await PostGraphDataUsingSingleTenant(connection, url, json);
            return null;
        }

        public async Task<bool> PatchToDoTask(MicrosoftGraphConnectionInfo connection, string listID, string taskID, string json, CancellationToken cancellationToken)
        {
            // The task URL shared with DeleteToDoTask; the JSON decides which task properties
            // change.
            var url = $"https://graph.microsoft.com/v1.0/me/todo/lists/{listID}/tasks/{taskID}";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await PatchGraphDataUsingMultiTenant(connection, url, json);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await PatchGraphDataUsingSingleTenant(connection, url, json);

            return false;
        }

        public async Task<bool> DeleteToDoTask(MicrosoftGraphConnectionInfo connection, string listID, string taskID, CancellationToken cancellationToken)
        {
            // True means the DELETE succeeded; false comes only from an unsupported tenant type.
            var url = $"https://graph.microsoft.com/v1.0/me/todo/lists/{listID}/tasks/{taskID}";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await DeleteGraphDataUsingMultiTenant(connection, url);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await DeleteGraphDataUsingSingleTenant(connection, url);

            return false;
        }

        public async Task<JObject> GetToDoTask(MicrosoftGraphConnectionInfo connection, string listID, CancellationToken cancellationToken)
        {
            // Same URL as PostToDoTask but read with GET, returning one page of tasks.
            var url = $"https://graph.microsoft.com/v1.0/me/todo/lists/{listID}/tasks";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await GetGraphDataUsingMultiTenant(connection, url);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await GetGraphDataUsingSingleTenant(connection, url);

            return null;
        }

        public async Task<JObject> GetToDoTaskList(MicrosoftGraphConnectionInfo connection, CancellationToken cancellationToken)
        {
            // The signed-in user's To Do lists, fetched as one page.
            var url = $"https://graph.microsoft.com/v1.0/me/todo/lists";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                return await GetGraphDataUsingMultiTenant(connection, url);
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                return await GetGraphDataUsingSingleTenant(connection, url);

            return null;
        }

    }
}
