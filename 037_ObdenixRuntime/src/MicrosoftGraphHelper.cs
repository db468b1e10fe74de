/*
 * Wraps Microsoft Graph REST calls for calendars, Teams, SharePoint lists and drives, Outlook mail
 * and To Do, for connections that are either multi-tenant or single-tenant. On the multi-tenant
 * path, GetAccessToken exchanges a refresh token for an access token at an external broker, and
 * the request is sent through a local HttpClient. On the single-tenant path, the refresh token
 * goes to GraphHelperUserAuth, which makes the Graph call. Each *UsingSingleTenant and
 * *UsingMultiTenant method first tries the refresh token stored in the runtime database for the
 * connection and, if that attempt throws, tries connection.AuthToken once more. After a success,
 * UpdateRefreshToken saves any new refresh token and the result is written back onto the
 * connection. The public endpoint methods build a Graph URL, choose the tenant path, and return
 * null or false for any other tenant type, while the paged readers follow @odata.nextLink and
 * merge the value arrays.
 */
using Obdenix.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Runtime.ConnectionManager;
using System.Threading.Tasks;
using System.Threading;

namespace Obdenix.Runtime
{
    public class MicrosoftGraphHelper : ICloudHelper
    {
        internal const string _clientId = "YOUR_CLIENT_ID";
        /// <summary>
        /// Root of the OAuth v2.0 endpoints. GetAccessTokenFromRefreshToken appends "/token" to it
        /// to reach the token endpoint.
        /// </summary>
        internal const string _baseUri = "https://login.microsoftonline.com/common/oauth2/v2.0";
        internal const string _redirectUri = "https://login.microsoftonline.com/common/oauth2/nativeclient";
        /// <summary>
        /// Gets a refresh token by providing an authorization code and a scope.
        /// </summary>
        /// <param name="code">The authorization code.</param>
        /// <param name="scope">The requested scope.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The refresh token.</returns>
        public async Task<string> GetRefreshToken(string code, string scope, CancellationToken cancellationToken = default)
        {
            // Each call creates and disposes its own HttpClient, so no connection or state is
            // shared between calls of this method.
            using (var httpClient = new HttpClient())
            {
                // The anonymous object becomes a JSON body whose keys are the parameter names,
                // code and scope. Renaming either parameter therefore changes the key that is
                // sent.
                var content = new StringContent(JsonConvert.SerializeObject(new
                {
                    code,
                    scope
                }), Encoding.UTF8, "application/json");

                // Posts to a fixed external broker route, not to the login endpoint in _baseUri.
                // The caller's cancellation token is honoured here.
                var response = await httpClient.PostAsync("https://token-broker.example/clientsecret/refresh-token", content, cancellationToken);
                // The body is read before the status check so that a failure message can include
                // whatever the broker sent back.
                var responseContent = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    // Any non-2xx status becomes a plain Exception carrying the status code and
                    // the raw body text.
                    throw new Exception($"Error calling GetRefreshToken: {response.StatusCode} - {responseContent}");
                }
                // The body is returned unparsed, so the caller gets the broker's reply exactly as
                // sent, whether it is a bare token or a JSON document.
                return responseContent;
            }
        }
        /// <summary>
        /// Gets an access token by providing a refresh token and a scope.
        /// </summary>
        /// <param name="refreshToken">The refresh token.</param>
        /// <param name="scope">The requested scope.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The access token response.</returns>
        public async Task<AccessTokenResponse> GetAccessToken(string refreshToken, string scope, CancellationToken cancellationToken = default)
        {
            // A fresh HttpClient is used for every token exchange. The multi-tenant methods call
            // this once per attempt, so a fallback attempt makes a second broker request.
            using (var httpClient = new HttpClient())
            {
                // Serialises to JSON keys refreshToken and scope, taken from the parameter names.
                // The scope is whatever GetScopeFromMicrosoftGraphDatasourceType returned, which
                // may be null for an unmapped type.
                var content = new StringContent(JsonConvert.SerializeObject(new
                {
                    refreshToken,
                    scope
                }), Encoding.UTF8, "application/json");

                // Same broker host as GetRefreshToken but its access-token route. Every
                // multi-tenant method and TestConnectionAsync obtain their Graph credentials
                // through this call.
                var response = await httpClient.PostAsync("https://token-broker.example/clientsecret/access-token", content, cancellationToken);
                var responseContent = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    // A broker error becomes a plain Exception. Inside the multi-tenant methods it
                    // lands in their catch block just like a Graph failure and can trigger the
                    // connection-token attempt.
                    throw new Exception($"Error calling GetAccessToken: {response.StatusCode} - {responseContent}");
                }

                // The multi-tenant callers read AccessToken from this object for the Bearer header
                // and RefreshToken for UpdateRefreshToken. A missing RefreshToken leaves the
                // stored token untouched, because UpdateRefreshToken ignores null or empty values.
                return JsonConvert.DeserializeObject<AccessTokenResponse>(responseContent);
            }
        }
        /// <summary>
        /// Gets an access token from a refresh token.
        /// </summary>
        /// <param name="refreshToken">The refresh token.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The access token.</returns>
        public async Task<string> GetAccessTokenFromRefreshToken(string refreshToken, CancellationToken cancellationToken = default)
        {
            // Declared outside the try so the finally block can dispose the response on every
            // exit, including the MessageException thrown for an error status.
            HttpResponseMessage instaResponse = null;
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    // Builds the application/x-www-form-urlencoded body by hand from a fixed
                    // client id, the caller's refresh token, the refresh_token grant and a fixed
                    // scope list. That scope list does not depend on any data source type.
                    using (var instaContent = new StringContent(
                        "&client_id=YOUR_ONEDRIVE_CLIENT_ID" +
                        "&refresh_token=" + refreshToken +
                        "&grant_type=refresh_token" +
                        "&scope=" + "offline_access Files.Read Files.Read.Selected Calendars.Read Sites.Read.All User.Read",
                        Encoding.UTF8, "application/x-www-form-urlencoded"))
                    {
                        // Posts to _baseUri + "/token" and passes the caller's cancellation token.
                        // The file-content methods here call it with CancellationToken.None.
                        instaResponse = await httpClient
                            .PostAsync(new Uri(_baseUri + "/token"), instaContent, cancellationToken)
                            .ConfigureAwait(false);

                        // The body is read before the status is known because the error branch
                        // needs it to build its message.
                        var instaContentString = await instaResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

                        dynamic instaJsonObject;

                        if (!instaResponse.IsSuccessStatusCode)
                        {
                            // This default message holds only the status name, for example
                            // "OneDrive returned: BadRequest", and it is used when the body has no
                            // usable OAuth error.
                            string errorMessage = "OneDrive returned: " + instaResponse.StatusCode.ToString();
                            // The body is parsed as JSON only if both substrings occur, so a
                            // plain-text error page is never handed to DeserializeObject. In that
                            // case the error_description value replaces the status in the message.
                            if (instaContentString.Contains("error") &&
                                instaContentString.Contains("error_description"))
                            {
                                instaJsonObject = JsonConvert.DeserializeObject(instaContentString);
                                errorMessage = string.Format(
                                    "OneDrive returned: {0}",
                                    instaJsonObject["error_description"]);
                            }

                            // Every non-success response ends here as MessageException. The
                            // finally block still releases the response.
                            throw new MessageException(errorMessage);
                        }

                        instaJsonObject = JsonConvert.DeserializeObject(instaContentString);

                        // Only access_token is taken from the token response and every other field
                        // is ignored. The result goes straight into a Bearer header by the
                        // file-content methods.
                        return instaJsonObject["access_token"].ToString();
                    }
                }
            }
            finally
            {
                // Runs for success, error status and network failure alike. The null check covers
                // a PostAsync that threw before any response existed.
                instaResponse?.Dispose();
            }
        }
        /// <summary>
        /// Gets the content stream of a file.
        /// </summary>
        /// <param name="refreshToken">The refresh token.</param>
        /// <param name="id">The file ID.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The content stream of the file.</returns>
        public async Task<Stream> GetFileContentStreamAsync(string refreshToken, string id, CancellationToken cancellationToken = default)
        {
          // The dot test on the next line runs before this colon split is used. An
          // "itemId:driveId" value whose text after the last '/' contains exactly one interior
          // dot, such as "01A:b!x.y", is therefore routed as a path, not as a drive item.
          var pathParts = id.Split(':');
          // The id is routed by its shape, tested in order. If the last '/' segment is name.ext
          // with both sides non-empty, id is a path under me/ with an empty drive. Otherwise,
          // exactly one ':' means "itemId:driveId", fetched from drives/driveId. Anything else is
          // an item in me/drive. For example, "root:/Docs/report.pdf" takes the first branch,
          // "01ABC:b!xyz" the second, and "archive.tar.gz", which has three dot parts and no
          // colon, the third.
          if (id.Split('/').Last().Split('.').Length == 2 && id.Split('/').Last().Split('.')[0].Length > 0 && id.Split('/').Last().Split('.')[1].Length > 0)
            return await GetFileContentStream(refreshToken, id, string.Empty, cancellationToken).ConfigureAwait(false);
          else if (pathParts.Length == 2)
            return await GetFileContentStream(refreshToken, pathParts[0], "drives/" + pathParts[1], cancellationToken).ConfigureAwait(false);
          else
            return await GetFileContentStream(refreshToken, id, "me/drive", cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the content stream of a file with a specific drive.
        /// </summary>
        /// <param name="refreshToken">The refresh token.</param>
        /// <param name="id">The file ID.</param>
        /// <param name="drive">The drive.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The content stream of the file.</returns>
        public async Task<Stream> GetFileContentStream(
            string refreshToken, string id, string drive, CancellationToken cancellationToken)
        {
            // All four disposables are declared outside the try so both catch and finally can
            // reach them. On success, ownership of response and stream passes to the caller.
            HttpRequestMessage request = null;
            HttpResponseMessage response = null;
            Stream stream = null;
            HttpClient httpClient = null;

            try
            {
                httpClient = new HttpClient();

                // The token is exchanged through GetAccessTokenFromRefreshToken at the Microsoft
                // token endpoint, not through the broker used by GetAccessToken, and this call
                // receives CancellationToken.None.
                string accesstoken = await GetAccessTokenFromRefreshToken(refreshToken, CancellationToken.None).ConfigureAwait(false);

                // An empty drive means id is a path under me/, so "drive/root:/a.txt" yields
                // .../v1.0/me/drive/root:/a.txt. Otherwise the item endpoint is used, so drive
                // "me/drive" and id "X1" yield .../v1.0/me/drive/items/X1.
                string requestUri = string.IsNullOrEmpty(drive) ?
                  "https://graph.microsoft.com/v1.0/me/" + id :
                  "https://graph.microsoft.com/v1.0/" + drive + "/items/" + id;

                // The first request fetches the item's metadata JSON and is the only one that
                // carries the Bearer token.
                request = new HttpRequestMessage(HttpMethod.Get, requestUri);
                request.Headers.Add("Authorization", "Bearer " + accesstoken);

                response = await httpClient.SendAsync(request).ConfigureAwait(false);

                var contentString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                dynamic jsonObject;

                jsonObject = JsonConvert.DeserializeObject(contentString);

                // Takes @microsoft.graph.downloadUrl from the metadata. The null-conditional turns
                // a missing property into null instead of throwing.
                string downloadUrl = JObject.Parse(contentString)["@microsoft.graph.downloadUrl"]?.ToString();

                // The metadata request and response are released before the variables are reused.
                // From here on, catch and finally only ever see the download exchange.
                request.Dispose();

                response.Dispose();

                // The download request has no Authorization header and is a plain GET on the same
                // HttpClient.
                request = new HttpRequestMessage(HttpMethod.Get, downloadUrl);

                response = await httpClient.SendAsync(request).ConfigureAwait(false);

                // The stream is obtained before the status check so the catch block can dispose it
                // when the check throws.
                stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    throw new MessageException("server returned: " + response.StatusCode.ToString());
                }
                // The response is not disposed on this path because the returned stream reads from
                // its content. The caller owns the stream from here.
                return stream;
            }
            catch
            {
                // On failure, the partial stream and the current response are disposed and the
                // original exception is rethrown with its stack intact.
                stream?.Dispose();

                response?.Dispose();

                throw;
            }
            finally
            {
                // Runs on both paths. Only the request and the client are released here, since the
                // response and stream belong to the caller after a success.
                request?.Dispose();

                httpClient?.Dispose();
            }
        }

        /// <summary>
        /// Gets the content of a file as a byte array.
        /// </summary>
        /// <param name="refreshToken">The refresh token.</param>
        /// <param name="id">The file ID.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The content of the file as a byte array.</returns>
        public async Task<byte[]> GetFileContentByteArray(string refreshToken, string id, CancellationToken cancellationToken = default)
        {
            // Uses the same id routing as GetFileContentStreamAsync. A name.ext last segment is a
            // path under me/, a single ':' splits into item id and drives/driveId, and any other
            // id is an item in me/drive.
            var pathParts = id.Split(':');
            if (id.Split('/').Last().Split('.').Length == 2 && id.Split('/').Last().Split('.')[0].Length > 0 && id.Split('/').Last().Split('.')[1].Length > 0)
                return await GetFileContentByteArray(refreshToken, id, string.Empty, cancellationToken).ConfigureAwait(false);
            else if (pathParts.Length == 2)
                return await GetFileContentByteArray(refreshToken, pathParts[0], "drives/" + pathParts[1], cancellationToken).ConfigureAwait(false);
            else
                return await GetFileContentByteArray(refreshToken, id, "me/drive", cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Gets the content of a file with a specific drive as a byte array.
        /// </summary>
        /// <param name="refreshToken">The refresh token.</param>
        /// <param name="id">The file ID.</param>
        /// <param name="drive">The drive.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The content of the file as a byte array.</returns>
        public async Task<byte[]> GetFileContentByteArray(
            string refreshToken, string id, string drive, CancellationToken cancellationToken)
        {
            HttpRequestMessage request = null;
            HttpResponseMessage response = null;
            HttpClient httpClient = null;
            try
            {
                httpClient = new HttpClient();

                // The token exchange is the same as in GetFileContentStream: form-encoded at the
                // Microsoft token endpoint, with CancellationToken.None.
                string accesstoken = await GetAccessTokenFromRefreshToken(refreshToken, CancellationToken.None).ConfigureAwait(false);

                // Same URI rule as the stream variant: an empty drive gives me/{id}, anything else
                // gives {drive}/items/{id}.
                string requestUri = string.IsNullOrEmpty(drive) ?
                  "https://graph.microsoft.com/v1.0/me/" + id :
                  "https://graph.microsoft.com/v1.0/" + drive + "/items/" + id;

                request = new HttpRequestMessage(HttpMethod.Get, requestUri);
                request.Headers.Add("Authorization", "Bearer " + accesstoken);
                response = await httpClient.SendAsync(request).ConfigureAwait(false);

                string contentString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                JsonConvert.DeserializeObject(contentString);

                string downloadUrl = JObject.Parse(contentString)["@microsoft.graph.downloadUrl"]?.ToString();
                // The metadata exchange is disposed so the variables can hold the download
                // request. The finally block then disposes that second pair.
                request.Dispose();

                response.Dispose();

                request = new HttpRequestMessage(HttpMethod.Get, downloadUrl);

                response = await httpClient.SendAsync(request).ConfigureAwait(false);

                // Unlike the stream variant, the status is checked before any content is read, so
                // a failed download never buffers a body.
                if (!response.IsSuccessStatusCode)
                {
                    throw new MessageException("server returned: " + response.StatusCode.ToString());
                }
                // The whole body is buffered into memory, so the response can safely be disposed
                // in finally because nothing returned depends on it.
                byte[] bFile = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                return bFile;
            }
            finally
            {
                // Runs on success and failure. All three objects can be released because the byte
                // array is independent of the response.
                request?.Dispose();

                response?.Dispose();

                httpClient?.Dispose();
            }
        }
        /// <summary>
        /// Gets the last modified time of a file.
        /// </summary>
        /// <param name="accessToken">The access token.</param>
        /// <param name="fileId">The file ID.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The last modified time of the file.</returns>
        public async Task<DateTime> GetFileLastModifiedTimeAsync(string accessToken, string fileId, CancellationToken cancellationToken = default)
        {
            // Splits on ':'. Two parts mean "itemId:driveId", and three or more fall through to
            // the me/drive branch.
            var pathParts = fileId.Split(':');
            // Only the colon form is recognised here and there is no path branch, so "a.txt" is
            // looked up as an item id in me/drive. For example, "X1:d9" becomes item X1 in
            // drives/d9.
            if (pathParts.Length == 2)
                return await GetFileLastModifiedTime(accessToken, pathParts[0], "drives/" + pathParts[1], cancellationToken).ConfigureAwait(false);
            else
            {
                string drive = "me/drive";
                return await GetFileLastModifiedTime(accessToken, fileId, drive, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets the last modified time of a file with a specific drive.
        /// </summary>
        /// <param name="accessToken">The access token.</param>
        /// <param name="fileId">The file ID.</param>
        /// <param name="drive">The drive.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The last modified time of the file.</returns>
        public async Task<DateTime> GetFileLastModifiedTime(
       string accessToken, string fileId, string drive, CancellationToken cancellationToken)
        {
            // Takes an access token directly, so unlike the file-content methods it does no token
            // exchange and depends on a token that is still valid.
            using (HttpClient httpClient = new HttpClient())
            {
                // Always the item endpoint: {drive}/items/{fileId}, for example
                // drives/d9/items/X1. There is no path form and no empty-drive branch.
                string requestUri = "https://graph.microsoft.com/v1.0/" + drive + "/items/" + fileId;

                using (var request = new HttpRequestMessage(HttpMethod.Get, requestUri))
                {
                    request.Headers.Add("Authorization", "Bearer " + accessToken);

                    using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
                    {
                        var contentString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                        // Reads lastModifiedDateTime from the item JSON as a string, and this
                        // happens before the status is examined.
                        string date = (string)JObject.Parse(contentString)["lastModifiedDateTime"];

                        if (!response.IsSuccessStatusCode)
                        {
                            throw new MessageException("server returned: " + response.StatusCode.ToString());
                        }
                        DateTime parsedDate;
                        // Only the exact pattern MM/dd/yyyy HH:mm:ss under the invariant culture
                        // is accepted. Any other text, including null, makes TryParseExact return
                        // false.
                        if (DateTime.TryParseExact(date, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate))
                        {
                            return parsedDate;
                        }
                        else
                        {
                            // A value that does not match the pattern ends as MessageException
                            // rather than a default date.
                            throw new MessageException("Not possible to get last modified time");
                        }

                    }

                }
            }
        }

        /// <summary>
        /// Tests the connection.
        /// </summary>
        /// <param name="refreshToken">The refresh token.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>True if the connection is successful; otherwise, false.</returns>
        public async Task<bool> TestConnectionAsync(string refreshToken, CancellationToken cancellationToken = default)
        {
            try
            {
                // Only the broker token exchange is attempted, always with the SharePoint library
                // scope whatever the connection's type. No Graph request is made, so true means
                // the refresh token was accepted.
                await this.GetAccessToken(refreshToken, GetScopeFromMicrosoftGraphDatasourceType(MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary), CancellationToken.None).ConfigureAwait(false);
                return true; // Connection test successful
            }
            catch (System.Exception)
            {
                // Every exception, whether from the network, the broker status or JSON parsing,
                // collapses into false with no detail kept.
                return false; // Connection test failed
            }
        }

        /// <summary>
        /// Maps a data source type to the space-separated delegated scope string requested for it.
        /// Every listed case includes offline_access and User.Read. Any other value returns null,
        /// which then flows unchanged into GetAccessToken or GraphHelperUserAuth.
        /// </summary>
        public static string GetScopeFromMicrosoftGraphDatasourceType(MicrosoftGraphDatasourceType microsoftGraphDatasourceType)
        {
            switch (microsoftGraphDatasourceType)
            {
                case MicrosoftGraphDatasourceType.MicrosoftCalendar:
                    return "offline_access Calendars.Read Sites.Read.All User.Read";
                case MicrosoftGraphDatasourceType.MicrosoftTeams:
                    // Teams is the only case with a group-wide write scope, and together with
                    // Outlook one of two that can send.
                    return "offline_access Chat.Read Group.ReadWrite.All Team.ReadBasic.All TeamSettings.Read.All ChannelMessage.Read.All ChannelMessage.Send User.Read";
                case MicrosoftGraphDatasourceType.MicrosoftSharepointLists:
                    return "offline_access Sites.Read.All User.Read";
                case MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary:
                    // TestConnectionAsync requests this scope string regardless of the
                    // connection's actual data source type.
                    return "offline_access Files.Read Files.Read.Selected Sites.Read.All User.Read";
                case MicrosoftGraphDatasourceType.MicrosoftOutlook:
                    return "offline_access Mail.ReadWrite Mail.Send MailboxSettings.Read User.Read";
                case MicrosoftGraphDatasourceType.MicrosoftToDo:
                    return "offline_access Tasks.ReadWrite User.Read";
                case MicrosoftGraphDatasourceType.MicrosoftOneDrive:
                    return "offline_access Files.Read Files.ReadWrite Files.Read.All User.Read";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds one scope string for several data source types. Each type's scopes are split on
        /// spaces and gathered into a set, so shared scopes appear once. For example,
        /// MicrosoftCalendar plus MicrosoftSharepointLists gives 4 distinct scopes, because all 3
        /// list scopes already occur in the calendar string. Types that map to null are skipped,
        /// and an empty list gives an empty string.
        /// </summary>
        public static string GetScopeFromMicrosoftGraphDatasourceTypeList(List<MicrosoftGraphDatasourceType> microsoftGraphDatasourceTypeList)
        {
            HashSet<string> scopes = new HashSet<string>();

            foreach (var type in microsoftGraphDatasourceTypeList)
            {
                string scope = GetScopeFromMicrosoftGraphDatasourceType(type);
                if (!string.IsNullOrEmpty(scope))
                {
                    foreach (var subScope in scope.Split(' '))
                    {
                        scopes.Add(subScope);
                    }
                }
            }

            return string.Join(" ", scopes);
        }

        /// <summary>
        /// Saves a new refresh token and returns the token the connection should hold next. Nothing
        /// is written when the new value is null, empty or equal to connection.AuthToken, and in
        /// those cases the current AuthToken is returned.
        /// </summary>
        private static async Task<string> UpdateRefreshToken(MicrosoftGraphConnection connection, string newRefreshToken)
        {
            if (!string.IsNullOrEmpty(newRefreshToken) && newRefreshToken != connection.AuthToken)
            {
                // Uses the runtime-wide DatabaseManager and stores the value under the current
                // project and connection.Id. That is the same key the data methods read with
                // ReadVariableValue before each call.
                var databaseManager = RuntimeApplication.Current.DatabaseManager;
                DatabaseAccessibility? accessibility = databaseManager.ParseAccessibility(true, true);
                await databaseManager.SaveVariableValueToDatabaseAsync(
                 RuntimeApplication.Current.ProjectID,
                 connection.Id,
                 newRefreshToken,
                 accessibility,
                 false
                );
                // Callers assign this back to connection.AuthToken, so after a successful call the
                // in-memory connection holds the token just saved.
                return newRefreshToken; // Update authToken in connection
            }
            // When the database holds a different token from the connection, this branch leaves
            // that database value as it is.
            return connection.AuthToken; // No change needed
        }

        /// <summary>
        /// Single-tenant GET. A GraphHelperUserAuth is built from the connection's client id,
        /// tenant id and data source scope, url is read with ExtractAsync, and the returned Content
        /// is parsed as a JObject. The stored database token is tried first and the connection's
        /// own AuthToken second.
        /// </summary>
        public async Task<JObject> GetGraphDataUsingSingleTenant(MicrosoftGraphConnection connection, string url, List<KeyValuePair<string, string>> additionnalHeaders = null)
        {
            string tokenFromDB = null; // Token de la base de données
            bool useDatabaseToken = false; // Flag pour savoir si on doit utiliser le token de la base de données

            // Récupérer le token de la base de données
            string tokenFromCon = connection.AuthToken; // Token de la connexion

            // Reads the refresh token last saved by UpdateRefreshToken for this connection. Any
            // non-null value, even an empty string, selects the database-first path.
            var authTokenFromDatabase = RuntimeApplication.Current.DatabaseManager.ReadVariableValue(
                RuntimeApplication.Current.ProjectID,
                connection.Id,
                false
            );
            // tokenFromCon was captured before this point, so the fallback attempt uses the
            // connection's token as it was on entry, even if an update runs in between.
            if (authTokenFromDatabase != null)
            {
                tokenFromDB = authTokenFromDatabase;
                useDatabaseToken = true; // On sait qu'on doit essayer le token de la DB en priorité
            }
            // One helper instance serves both attempts, and the fallback simply initialises it
            // again with the other token. A null scope from an unmapped data source type is passed
            // through as is.
            GraphHelperUserAuth graphHelper = new GraphHelperUserAuth(connection.ClientID, connection.TenantID, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType));

            try
            {
                if (useDatabaseToken)
                {
                    // Essayer d'abord avec le token de la base de données
                    await graphHelper.InitGraphWithRefreshTokenAsync(tokenFromDB);
                }
                else
                {
                    await graphHelper.InitGraphWithRefreshTokenAsync(connection.AuthToken);
                }

                // ExtractAsync's Content must be a JSON object. An array or non-JSON text makes
                // JObject.Parse throw, which enters the catch exactly as an authentication failure
                // would.
                var jsonData = JObject.Parse((await graphHelper.ExtractAsync(url, null, additionnalHeaders)).Content);


                // Mettre à jour le token de la connexion avec le DB si réussi
                connection.AuthToken = UpdateRefreshToken(connection, graphHelper.GetRefreshToken()).Result; // Update authToken in connection

                return jsonData;
            }
            catch (Exception ex)
            {
                // Any exception from the first attempt leads here, not only token errors. With a
                // database token the call is repeated once using tokenFromCon. For example, with a
                // stale database token and a valid connection token, the first Init or Extract
                // throws, the second attempt succeeds, and its refresh token is saved.
                if (useDatabaseToken)
                {
                    // Si échec avec le token DB, réessayer avec le token de la connexion
                    try
                    {
                        // The same helper is initialised again, so the fallback request uses the
                        // connection's refresh token and the scope chosen at construction.
                        await graphHelper.InitGraphWithRefreshTokenAsync(tokenFromCon);

                        var jsonData = JObject.Parse((await graphHelper.ExtractAsync(url, null, additionnalHeaders)).Content);

                        // Update the authToken with the current refresh token
                        connection.AuthToken = UpdateRefreshToken(connection, graphHelper.GetRefreshToken()).Result; // Update authToken in connection

                        return jsonData;
                    }
                    catch (Exception retryEx)
                    {
                        // Both failures surface as one Exception whose inner exception is the one
                        // from the fallback attempt. The exception from the database-token attempt
                        // is not attached.
                        throw new Exception("Both database token and connection token failed.", retryEx);
                    }
                }
                else
                {
                    // With no database token there is no second attempt, and the original failure
                    // becomes the inner exception.
                    throw new Exception("Failed to get data from Graph API.", ex);
                }
            }
        }

        /// <summary>
        /// Multi-tenant GET. An access token for the data source scope is obtained through
        /// GetAccessToken, url is sent with a Bearer header and any extra headers, and the body is
        /// parsed as a JObject. The stored database token goes first and the connection's token
        /// second, as on the single-tenant path.
        /// </summary>
        public async Task<JObject> GetGraphDataUsingMultiTenant(MicrosoftGraphConnection connection, string url, List<KeyValuePair<string, string>> additionnalHeaders = null)
        {
            string tokenFromDB = null; // Token de la base de données
            bool useDatabaseToken = false; // Flag pour savoir si on doit utiliser le token de la base de données

            // Récupérer le token de la base de données
            string tokenFromCon = connection.AuthToken; // Token de la connexion

            var authTokenFromDatabase = RuntimeApplication.Current.DatabaseManager.ReadVariableValue(
                RuntimeApplication.Current.ProjectID,
                connection.Id,
                false
            );

            if (authTokenFromDatabase != null)
            {
                tokenFromDB = authTokenFromDatabase;
                useDatabaseToken = true; // On sait qu'on doit essayer le token de la DB en priorité
            }

            // One HttpClient serves both the first attempt and the fallback, and it is disposed
            // when the method returns.
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    AccessTokenResponse token;

                    if (useDatabaseToken)
                    {
                        // Essayer d'abord avec le token de la base de données
                        token = await GetAccessToken(tokenFromDB, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                    }
                    else
                    {
                        // Utiliser directement le token de la connexion
                        token = await GetAccessToken(connection.AuthToken, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                    }

                    // A separate HttpRequestMessage is built for each attempt because a message
                    // that has already been sent cannot be sent again.
                    using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                    {
                        // Ajouter le token d'authentification
                        request.Headers.Add("Authorization", "Bearer " + token.AccessToken);

                        // Ajouter les headers additionnels s'il y en a
                        if (additionnalHeaders != null && additionnalHeaders.Count > 0)
                        {
                            // Extra headers go through request.Headers.Add, so content headers
                            // such as Content-Type would be rejected. Callers in this class pass
                            // only Prefer headers or an empty list.
                            foreach (var header in additionnalHeaders)
                            {
                                request.Headers.Add(header.Key, header.Value);
                            }
                        }

                        // EnsureSuccessStatusCode turns a non-2xx Graph reply into
                        // HttpRequestException. The catch handles that like a token failure and,
                        // when a database token was used, tries again with the connection's token.
                        using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
                        {
                            // Vérifier si la requête a été réussie
                            response.EnsureSuccessStatusCode();

                            // Lire la réponse
                            string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                            // Convertir la réponse en objet JObject
                            JObject data = JObject.Parse(responseContent);

                            // Mettre à jour le token de la connexion avec le DB si réussi
                            connection.AuthToken = UpdateRefreshToken(connection, token.RefreshToken).Result;

                            // The token is updated before the data is returned, so a new refresh
                            // token is saved only after the Graph call succeeded. If that save
                            // throws, the catch below still runs.
                            return data;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This block is reached only through an exception. Without a database token
                    // the failure is wrapped. With one, the request is rebuilt using a token
                    // obtained from tokenFromCon.
                    if (useDatabaseToken)
                    {
                        // Si échec avec le token DB, réessayer avec le token de la connexion
                        try
                        {
                            // A second broker exchange is made here, with the connection's refresh
                            // token and the same scope as before.
                            var retryToken = await GetAccessToken(tokenFromCon, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);

                            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                            {
                                request.Headers.Add("Authorization", "Bearer " + retryToken.AccessToken);

                                // Ajouter les headers additionnels s'il y en a
                                if (additionnalHeaders != null && additionnalHeaders.Count > 0)
                                {
                                    foreach (var header in additionnalHeaders)
                                    {
                                        request.Headers.Add(header.Key, header.Value);
                                    }
                                }

                                // The fallback request reuses the HttpClient from the first
                                // attempt but carries a new Bearer token.
                                using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
                                {
                                    response.EnsureSuccessStatusCode();
                                    string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                                    JObject data = JObject.Parse(responseContent);

                                    // Mettre à jour le token de la connexion avec le DB si réussi
                                    connection.AuthToken = UpdateRefreshToken(connection, retryToken.RefreshToken).Result;

                                    return data;
                                }
                            }
                        }
                        catch (Exception retryEx)
                        {
                            // Wraps only the fallback's exception, so the cause of the first
                            // attempt's failure is not kept.
                            throw new Exception("Both database token and connection token failed for GET operation.", retryEx);
                        }
                    }
                    else
                    {
                        // Reached when no database token was read, with the first failure as the
                        // inner exception.
                        throw new Exception("Failed to GET data from Graph API.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Single-tenant counterpart of GetGraphDataUsingSingleTenant that returns the stream from
        /// ExtractStreamAsync without parsing it. It tries the database token first and the
        /// connection token second.
        /// </summary>
        public async Task<Stream> GetGraphStreamUsingSingleTenant(MicrosoftGraphConnection connection, string url, List<KeyValuePair<string, string>> additionalHeaders = null)
        {
            string tokenFromDB = null; // Token de la base de données
            bool useDatabaseToken = false; // Flag pour savoir si on doit utiliser le token de la base de données

            // Récupérer le token de la base de données
            string tokenFromCon = connection.AuthToken; // Token de la connexion

            var authTokenFromDatabase = RuntimeApplication.Current.DatabaseManager.ReadVariableValue(
                RuntimeApplication.Current.ProjectID,
                connection.Id,
                false
            );
            // Any non-null stored value, including an empty string, makes the database token the
            // first one tried.
            if (authTokenFromDatabase != null)
            {
                tokenFromDB = authTokenFromDatabase;
                useDatabaseToken = true; // On sait qu'on doit essayer le token de la DB en priorité
            }

            // As in the other single-tenant methods, one helper serves both attempts, with the
            // scope chosen from connection.DatasourceType.
            GraphHelperUserAuth graphHelper = new GraphHelperUserAuth(connection.ClientID, connection.TenantID, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType));

            try
            {
                if (useDatabaseToken)
                {
                    await graphHelper.InitGraphWithRefreshTokenAsync(tokenFromDB);
                }
                else
                {
                    await graphHelper.InitGraphWithRefreshTokenAsync(connection.AuthToken);
                }

                // The stream is handed to the caller unread. This method neither buffers nor
                // disposes it.
                var stream = await graphHelper.ExtractStreamAsync(url, null, additionalHeaders);

                // Mettre à jour le token de la connexion avec le DB si réussi
                connection.AuthToken = UpdateRefreshToken(connection, graphHelper.GetRefreshToken()).Result;

                // The token update has already run by this point, so a failure while saving the
                // token enters the catch before the stream is returned.
                return stream;
            }
            catch (Exception ex)
            {
                // With a database token, the helper is initialised again with tokenFromCon and the
                // extraction repeated. Without one, the error is wrapped.
                if (useDatabaseToken)
                {
                    try
                    {
                        // The fallback attempt uses the refresh token the connection had on entry
                        // to this method.
                        await graphHelper.InitGraphWithRefreshTokenAsync(tokenFromCon);
                        var stream = await graphHelper.ExtractStreamAsync(url, null, additionalHeaders);

                        // Update the authToken with the current refresh token
                        connection.AuthToken = UpdateRefreshToken(connection, graphHelper.GetRefreshToken()).Result; // Update authToken in connection

                        return stream;
                    }
                    catch (Exception retryEx)
                    {
                        // Only the fallback's exception is attached as the inner exception.
                        throw new Exception("Both database token and connection token failed.", retryEx);
                    }
                }
                else
                {
                    // Wraps the first failure when no stored token existed.
                    throw new Exception("Failed to get stream from Graph API.", ex);
                }
            }
        }
        /// <summary>
        /// Multi-tenant download. url is sent with the broker access token, and the whole response
        /// is copied into a MemoryStream rewound to position 0, so the result stays readable after
        /// the response and HttpClient are disposed.
        /// </summary>
        public async Task<Stream> GetGraphStreamUsingMultiTenant(MicrosoftGraphConnection connection, string url, List<KeyValuePair<string, string>> additionalHeaders = null)
        {
            string tokenFromDB = null; // Token de la base de données
            bool useDatabaseToken = false; // Flag pour savoir si on doit utiliser le token de la base de données

            // Récupérer le token de la base de données
            string tokenFromCon = connection.AuthToken; // Token de la connexion

            var authTokenFromDatabase = RuntimeApplication.Current.DatabaseManager.ReadVariableValue(
                RuntimeApplication.Current.ProjectID,
                connection.Id,
                false
            );

            if (authTokenFromDatabase != null)
            {
                tokenFromDB = authTokenFromDatabase;
                useDatabaseToken = true; // On sait qu'on doit essayer le token de la DB en priorité
            }

            // The client lives until the method returns, which is why the content has to be copied
            // before it goes away.
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    AccessTokenResponse token;

                    if (useDatabaseToken)
                    {
                        // Essayer d'abord avec le token de la base de données
                        token = await GetAccessToken(tokenFromDB, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                    }
                    else
                    {
                        // Utiliser directement le token de la connexion
                        token = await GetAccessToken(connection.AuthToken, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                    }

                    // The url may be a Graph endpoint or a download URL taken from item metadata,
                    // as GetResourceContentStream passes. It gets a Bearer header either way.
                    using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                    {
                        // Ajouter le token d'authentification
                        request.Headers.Add("Authorization", "Bearer " + token.AccessToken);

                        // Ajouter les headers supplémentaires s'il y en a
                        if (additionalHeaders != null && additionalHeaders.Count > 0)
                        {
                            foreach (var header in additionalHeaders)
                            {
                                request.Headers.Add(header.Key, header.Value);
                            }
                        }

                        // The response is disposed when this block exits, so nothing returned may
                        // still point into it.
                        using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
                        {
                            // Vérifier si la réponse est réussie
                            if (response.IsSuccessStatusCode)
                            {
                                // Retourner le MemoryStream pour permettre à l'appelant de choisir comment l'utiliser
                                var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

                                // Convertir le flux en MemoryStream si nécessaire
                                MemoryStream ms = new MemoryStream();
                                // Buffering is needed because the network stream becomes
                                // unreadable once the response and client are disposed. The memory
                                // cost equals the full file size.
                                await stream.CopyToAsync(ms).ConfigureAwait(false);
                                // The position is rewound so the caller can read from the start
                                // without seeking.
                                ms.Position = 0; // Réinitialiser la position

                                // Mettre à jour le token de la connexion avec le DB si réussi
                                connection.AuthToken = UpdateRefreshToken(connection, token.RefreshToken).Result;

                                return ms; // MemoryStream retourné pour traitement asynchrone en dehors
                            }
                            else
                            {
                                // A non-success status throws inside the try, so the catch either
                                // retries with the connection token or wraps the error.
                                var errorMessage = $"Failed to get stream. Status code: {response.StatusCode}";
                                throw new HttpRequestException(errorMessage); // Lever une exception pour la gestion des erreurs
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // With a database token, the download is repeated with a token obtained from
                    // tokenFromCon. That inner block either returns or throws, so control never
                    // falls through to the final throw.
                    if (useDatabaseToken)
                    {
                        // Si échec avec le token DB, réessayer avec le token de la connexion
                        try
                        {
                            // A second broker exchange is made, using the connection's refresh
                            // token as it was on entry.
                            var retryToken = await GetAccessToken(tokenFromCon, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);

                            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                            {
                                request.Headers.Add("Authorization", "Bearer " + retryToken.AccessToken);

                                // Ajouter les headers supplémentaires s'il y en a
                                if (additionalHeaders != null && additionalHeaders.Count > 0)
                                {
                                    foreach (var header in additionalHeaders)
                                    {
                                        request.Headers.Add(header.Key, header.Value);
                                    }
                                }

                                // A new request is built and sent on the same client, and the
                                // response is handled exactly as in the first attempt.
                                using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
                                {
                                    if (response.IsSuccessStatusCode)
                                    {
                                        // Retourner le MemoryStream pour permettre à l'appelant de choisir comment l'utiliser
                                        var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

                                        // Convertir le flux en MemoryStream si nécessaire
                                        MemoryStream ms = new MemoryStream();
                                        // The content is buffered for the same reason as on the
                                        // first attempt: the response and client are disposed
                                        // right after.
                                        await stream.CopyToAsync(ms).ConfigureAwait(false);
                                        ms.Position = 0; // Réinitialiser la position

                                        // Mettre à jour le token de la connexion avec le DB si réussi
                                        connection.AuthToken = UpdateRefreshToken(connection, retryToken.RefreshToken).Result;

                                        return ms; // MemoryStream retourné pour traitement asynchrone en dehors
                                    }
                                    else
                                    {
                                        var errorMessage = $"Failed to get stream on retry. Status code: {response.StatusCode}";
                                        throw new HttpRequestException(errorMessage); // Lever une exception pour la gestion des erreurs
                                    }
                                }
                            }
                        }
                        catch (Exception retryEx)
                        {
                            // The message for a failure of both tokens carries the fallback
                            // attempt's exception.
                            throw new Exception("Both database token and connection token failed for GET stream operation.", retryEx);
                        }
                    }
                    // Reached only when no database token was read, because with one the block
                    // above either returns or throws. The first failure is wrapped here.
                    throw new Exception("Failed to GET stream from Graph API.", ex);
                }
            }
        }

        /// <summary>
        /// Single-tenant POST. The JSON string is sent through GraphHelperUserAuth.PostAsync and
        /// the response's Content text is returned. It tries the database token and then the
        /// connection token, and this path takes no extra headers.
        /// </summary>
        public async Task<string> PostGraphDataUsingSingleTenant(MicrosoftGraphConnection connection, string url, string json)
        {
            string tokenFromDB = null; // Token de la base de données
            bool useDatabaseToken = false; // Flag pour savoir si on doit utiliser le token de la base de données

            // Récupérer le token de la base de données
            string tokenFromCon = connection.AuthToken; // Token de la connexion

            var authTokenFromDatabase = RuntimeApplication.Current.DatabaseManager.ReadVariableValue(
                RuntimeApplication.Current.ProjectID,
                connection.Id,
                false
            );
            if (authTokenFromDatabase != null)
            {
                tokenFromDB = authTokenFromDatabase;
                useDatabaseToken = true; // On sait qu'on doit essayer le token de la DB en priorité
            }
            GraphHelperUserAuth graphHelper = new GraphHelperUserAuth(connection.ClientID, connection.TenantID, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType));

            try
            {
                if (useDatabaseToken)
                {
                    // Essayer d'abord avec le token de la base de données
                    await graphHelper.InitGraphWithRefreshTokenAsync(tokenFromDB);
                }
                else
                {
                    await graphHelper.InitGraphWithRefreshTokenAsync(connection.AuthToken);
                }

                // The JSON goes to the helper as given and this method does not validate it.
                var responseContent = await graphHelper.PostAsync(url, json).ConfigureAwait(false);

                // Mettre à jour le token de la connexion avec le DB si réussi
                connection.AuthToken = UpdateRefreshToken(connection, graphHelper.GetRefreshToken()).Result; // Update authToken in connection

                // The token is saved before this point, so the new refresh token is stored only
                // after the POST succeeded.
                return responseContent.Content;
            }
            catch (Exception ex)
            {
                // Any failure, including a Graph error reply surfaced by the helper, enters this
                // block. With a database token the POST is repeated with tokenFromCon.
                if (useDatabaseToken)
                {
                    // Si échec avec le token DB, réessayer avec le token de la connexion
                    try
                    {
                        await graphHelper.InitGraphWithRefreshTokenAsync(tokenFromCon);
                        // The same JSON is posted again. A request that reached Graph on the first
                        // attempt before failing could therefore be applied twice.
                        var responseContent = await graphHelper.PostAsync(url, json).ConfigureAwait(false);
                        // Update the authToken with the current refresh token
                        connection.AuthToken = UpdateRefreshToken(connection, graphHelper.GetRefreshToken()).Result; // Update authToken in connection

                        return responseContent.Content;
                    }
                    catch (Exception retryEx)
                    {
                        // Carries the fallback attempt's exception only.
                        throw new Exception("Both database token and connection token failed during POST operation.", retryEx);
                    }
                }
                else
                {
                    // Wraps the first failure when no stored token existed.
                    throw new Exception("Failed to POST data to Graph API.", ex);
                }
            }
        }

        /// <summary>
        /// Multi-tenant POST. jsonData is sent as application/json with a Bearer token and any
        /// extra headers, and the response body is returned as text. The stored database token goes
        /// first and the connection token second.
        /// </summary>
        public async Task<string> PostGraphDataUsingMultiTenant(MicrosoftGraphConnection connection, string url, string jsonData, List<KeyValuePair<string, string>> additionalHeaders = null)
        {
            string tokenFromDB = null; // Token de la base de données
            bool useDatabaseToken = false; // Flag pour savoir si on doit utiliser le token de la base de données

            // Récupérer le token de la base de données
            string tokenFromCon = connection.AuthToken; // Token de la connexion

            var authTokenFromDatabase = RuntimeApplication.Current.DatabaseManager.ReadVariableValue(
                RuntimeApplication.Current.ProjectID,
                connection.Id,
                false
            );

            if (authTokenFromDatabase != null)
            {
                tokenFromDB = authTokenFromDatabase;
                useDatabaseToken = true; // On sait qu'on doit essayer le token de la DB en priorité
            }

            // The client is shared by both attempts and disposed on return.
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    AccessTokenResponse token;

                    if (useDatabaseToken)
                    {
                        token = await this.GetAccessToken(tokenFromDB, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                    }
                    else
                    {
                        token = await this.GetAccessToken(connection.AuthToken, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                    }

                    // The content type travels on the StringContent, not in the request headers,
                    // so additionalHeaders cannot carry Content-Type because Headers.Add rejects
                    // content headers.
                    using (var request = new HttpRequestMessage(HttpMethod.Post, url)
                    {
                        Content = new StringContent(jsonData, Encoding.UTF8, "application/json")
                    })
                    {
                        request.Headers.Add("Authorization", "Bearer " + token.AccessToken);

                        // Ajouter les headers additionnels s'il y en a
                        if (additionalHeaders != null && additionalHeaders.Count > 0)
                        {
                            foreach (var header in additionalHeaders)
                            {
                                request.Headers.Add(header.Key, header.Value);
                            }
                        }
                        // EnsureSuccessStatusCode on the next line raises for any non-2xx status,
                        // which moves control to the catch and its fallback.
                        HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

                        response.EnsureSuccessStatusCode();
                        // Mettre à jour le token de la connexion avec le DB si réussi
                        connection.AuthToken = UpdateRefreshToken(connection, token.RefreshToken).Result; // Update authToken in connection
                        // The body is read after the token update. Actions such as sendMail reply
                        // without a body, which comes back as an empty string.
                        return await response.Content.ReadAsStringAsync();
                    }
                }
                catch (Exception ex)
                {
                    // With a database token, the POST is rebuilt with a token obtained from
                    // tokenFromCon. As with the single-tenant POST, the same payload may reach
                    // Graph twice.
                    if (useDatabaseToken)
                    {
                        // Si échec avec le token DB, réessayer avec le token de la connexion
                        try
                        {
                            var retryToken = await this.GetAccessToken(tokenFromCon, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                            // A new request and a new StringContent are needed because the first
                            // ones were disposed by their using block.
                            using (var request = new HttpRequestMessage(HttpMethod.Post, url)
                            {
                                Content = new StringContent(jsonData, Encoding.UTF8, "application/json")
                            })
                            {
                                request.Headers.Add("Authorization", "Bearer " + retryToken.AccessToken);
                                // Ajouter les headers additionnels s'il y en a
                                if (additionalHeaders != null && additionalHeaders.Count > 0)
                                {
                                    foreach (var header in additionalHeaders)
                                    {
                                        request.Headers.Add(header.Key, header.Value);
                                    }
                                }
                                HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

                                response.EnsureSuccessStatusCode();
                                // Mettre à jour le token de la connexion avec le DB si réussi
                                connection.AuthToken = UpdateRefreshToken(connection, retryToken.RefreshToken).Result; // Update authToken in connection
                                return await response.Content.ReadAsStringAsync();
                            }
                        }
                        catch (Exception retryEx)
                        {
                            // Carries only the fallback attempt's exception.
                            throw new Exception("Both database token and connection token failed for POST operation.", retryEx);
                        }
                    }
                    else
                    {
                        // Wraps the first failure when no stored token existed.
                        throw new Exception("Failed to POST data to Graph API.", ex);
                    }
                }
            }
        }
        /// <summary>
        /// Single-tenant PATCH through GraphHelperUserAuth.PatchAsync. It returns true on success
        /// and throws on any failure, so it never returns false.
        /// </summary>
        public async Task<bool> PatchGraphDataUsingSingleTenant(MicrosoftGraphConnection connection, string url, string jsonData, List<KeyValuePair<string, string>> additionalHeaders = null)
        {
            string tokenFromDB = null; // Token de la base de données
            bool useDatabaseToken = false; // Flag pour savoir si on doit utiliser le token de la base de données

            // Récupérer le token de la base de données
            string tokenFromCon = connection.AuthToken; // Token de la connexion

            var authTokenFromDatabase = RuntimeApplication.Current.DatabaseManager.ReadVariableValue(
                RuntimeApplication.Current.ProjectID,
                connection.Id,
                false
            );
            if (authTokenFromDatabase != null)
            {
                tokenFromDB = authTokenFromDatabase;
                useDatabaseToken = true; // On sait qu'on doit essayer le token de la DB en priorité
            }
            // The helper's scope comes from connection.DatasourceType, the same rule every
            // single-tenant method uses.
            GraphHelperUserAuth graphHelper = new GraphHelperUserAuth(connection.ClientID, connection.TenantID, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType));

            try
            {
                if (useDatabaseToken)
                {
                    // Essayer d'abord avec le token de la base de données
                    await graphHelper.InitGraphWithRefreshTokenAsync(tokenFromDB);
                }
                else
                {
                    await graphHelper.InitGraphWithRefreshTokenAsync(connection.AuthToken);
                }

                // Only success or failure of the PATCH matters here, and any response body is
                // discarded.
                await graphHelper.PatchAsync(url, jsonData).ConfigureAwait(false);



                // Mettre à jour le token de la connexion avec le DB si réussi
                connection.AuthToken = UpdateRefreshToken(connection, graphHelper.GetRefreshToken()).Result; // Update authToken in connection

                // Reached only after the PATCH and the token update both succeeded.
                return true;
            }
            catch (Exception ex)
            {
                // With a database token, the helper is initialised again with tokenFromCon and the
                // PATCH repeated once.
                if (useDatabaseToken)
                {
                    // Si échec avec le token DB, réessayer avec le token de la connexion
                    try
                    {
                        await graphHelper.InitGraphWithRefreshTokenAsync(tokenFromCon);
                        await graphHelper.PatchAsync(url, jsonData).ConfigureAwait(false);
                        // Update the authToken with the current refresh token
                        connection.AuthToken = UpdateRefreshToken(connection, graphHelper.GetRefreshToken()).Result; // Update authToken in connection

                        return true;
                    }
                    catch (Exception retryEx)
                    {
                        // Carries the fallback attempt's exception only.
                        throw new Exception("Both database token and connection token failed during PATCH operation.", retryEx);
                    }
                }
                else
                {
                    // Wraps the first failure when no stored token existed.
                    throw new Exception("Failed to PATCH data to Graph API.", ex);
                }
            }
        }

        /// <summary>
        /// Multi-tenant PATCH. jsonData is sent as application/json with a Bearer token and
        /// optional extra headers. It returns true on success and throws otherwise, trying the
        /// database token before the connection token.
        /// </summary>
        public async Task<bool> PatchGraphDataUsingMultiTenant(MicrosoftGraphConnection connection, string url, string jsonData, List<KeyValuePair<string, string>> additionalHeaders = null)
        {
            // 🔹 Variables pour gérer les tokens
            string tokenFromDB = null; // Token de la base de données
            bool useDatabaseToken = false; // Flag pour savoir si on doit utiliser le token de la base de données

            // Récupérer le token de la base de données
            string tokenFromCon = connection.AuthToken; // Token de la connexion

            var authTokenFromDatabase = RuntimeApplication.Current.DatabaseManager.ReadVariableValue(
                RuntimeApplication.Current.ProjectID,
                connection.Id,
                false
            );
            if (authTokenFromDatabase != null)
            {
                tokenFromDB = authTokenFromDatabase;
                useDatabaseToken = true; // On sait qu'on doit essayer le token de la DB en priorité
            }

            // The client is shared by the first attempt and the fallback.
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    // 🔹 Obtenir un nouveau access_token à partir du refresh_token
                    AccessTokenResponse token;

                    // Essayer avec le token de la DB en premier
                    if (useDatabaseToken)
                    {
                        token = await this.GetAccessToken(tokenFromDB, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                    }
                    else
                    {
                        token = await this.GetAccessToken(connection.AuthToken, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                    }

                    // The method object is built from the verb string "PATCH", and the body
                    // travels on the StringContent.
                    using (var request = new HttpRequestMessage(new HttpMethod("PATCH"), url)
                    {
                        Content = new StringContent(jsonData, Encoding.UTF8, "application/json")
                    })
                    {
                        request.Headers.Add("Authorization", "Bearer " + token.AccessToken);

                        // Ajouter les headers additionnels s'il y en a
                        if (additionalHeaders != null && additionalHeaders.Count > 0)
                        {
                            foreach (var header in additionalHeaders)
                            {
                                request.Headers.Add(header.Key, header.Value);
                            }
                        }


                        // EnsureSuccessStatusCode inside this block routes any non-2xx reply into
                        // the catch.
                        using (HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false))
                        {
                            response.EnsureSuccessStatusCode(); // Vérifie si la requête est un succès
                            // Mettre à jour le token de la connexion avec le DB si réussi
                            connection.AuthToken = UpdateRefreshToken(connection, token.RefreshToken).Result; // Update authToken in connection

                            // The response body is never read and only the status decides the
                            // outcome.
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // With a database token, the PATCH is repeated with a token obtained from
                    // tokenFromCon. Without one, the error is wrapped.
                    if (useDatabaseToken)
                    {
                        // Si échec avec le token DB, réessayer avec le token de la connexion
                        try
                        {
                            var retryToken = await this.GetAccessToken(tokenFromCon, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                            // A new request with a new content object is built, because the first
                            // ones were disposed.
                            using (var request = new HttpRequestMessage(new HttpMethod("PATCH"), url)
                            {
                                Content = new StringContent(jsonData, Encoding.UTF8, "application/json")
                            })
                            {
                                request.Headers.Add("Authorization", "Bearer " + retryToken.AccessToken);
                                if (additionalHeaders != null && additionalHeaders.Count > 0)
                                {
                                    foreach (var header in additionalHeaders)
                                    {
                                        request.Headers.Add(header.Key, header.Value);
                                    }
                                }

                                using (HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false))
                                {
                                    response.EnsureSuccessStatusCode(); // Vérifie si la requête est un succès
                                    // Mettre à jour le token de la connexion avec le DB si réussi
                                    connection.AuthToken = UpdateRefreshToken(connection, retryToken.RefreshToken).Result; // Update authToken in connection

                                    return true;
                                }
                            }
                        }
                        catch (Exception retryEx)
                        {
                            // Carries only the fallback attempt's exception.
                            throw new Exception("Both database token and connection token failed for PATCH operation.", retryEx);
                        }
                    }
                    else
                    {
                        // Wraps the first failure when no stored token existed.
                        throw new Exception("Failed to PATCH data to Graph API.", ex);
                    }
                }
            }
        }
        /// <summary>
        /// Single-tenant upload. fileContent is wrapped as application/octet-stream and passed to
        /// GraphHelperUserAuth.PutAsync. It returns true on success and throws on failure.
        /// </summary>
        public async Task<bool> PutGraphDataUsingSingleTenant(MicrosoftGraphConnection connection, string url, byte[] fileContent = null)
        {
            string tokenFromDB = null; // Token de la base de données
            bool useDatabaseToken = false; // Flag pour savoir si on doit utiliser le token de la base de données

            // Récupérer le token de la base de données
            string tokenFromCon = connection.AuthToken; // Token de la connexion

            var authTokenFromDatabase = RuntimeApplication.Current.DatabaseManager.ReadVariableValue(
                RuntimeApplication.Current.ProjectID,
                connection.Id,
                false
            );
            if (authTokenFromDatabase != null)
            {
                tokenFromDB = authTokenFromDatabase;
                useDatabaseToken = true; // On sait qu'on doit essayer le token de la DB en priorité
            }
            GraphHelperUserAuth graphHelper = new GraphHelperUserAuth(connection.ClientID, connection.TenantID, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType));

            // The ternary inside picks the database token when one was read and
            // connection.AuthToken otherwise, the same choice the sibling methods make with
            // if/else.
            try
            {

                // Essayer d'abord avec le token de la base de données
                await graphHelper.InitGraphWithRefreshTokenAsync(useDatabaseToken == true ? tokenFromDB : connection.AuthToken);

                // ByteArrayContent throws ArgumentNullException for null, so the default null
                // fileContent fails here and enters the catch like any other error.
                using (var content = new ByteArrayContent(fileContent))
                {
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                    // The whole byte array is sent in a single PUT and the response content is not
                    // inspected.
                    await graphHelper.PutAsync(url, content).ConfigureAwait(false);
                }

                // Mettre à jour le token de la connexion avec le DB si réussi
                connection.AuthToken = UpdateRefreshToken(connection, graphHelper.GetRefreshToken()).Result; // Update authToken in connection

                return true;
            }
            catch (Exception ex)
            {
                // With a database token, the helper is initialised again with tokenFromCon and the
                // upload repeated once.
                if (useDatabaseToken)
                {
                    // Si échec avec le token DB, réessayer avec le token de la connexion
                    try
                    {
                        // A new content object is built because the first one was disposed by its
                        // using block.
                        await graphHelper.InitGraphWithRefreshTokenAsync(tokenFromCon);
                        using (var content = new ByteArrayContent(fileContent))
                        {
                            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                            await graphHelper.PutAsync(url, content).ConfigureAwait(false);
                        }
                        // Update the authToken with the current refresh token
                        connection.AuthToken = UpdateRefreshToken(connection, graphHelper.GetRefreshToken()).Result; // Update authToken in connection

                        return true;
                    }
                    catch (Exception retryEx)
                    {
                        // Carries only the fallback attempt's exception.
                        throw new Exception("Both database token and connection token failed for PUT (binary content).", retryEx);
                    }
                }
                else
                {
                    // Wraps the first failure when no stored token existed.
                    throw new Exception("Failed to PUT binary content using Graph API.", ex);
                }
            }
        }

        /// <summary>
        /// Multi-tenant upload. fileContent is sent as application/octet-stream with a Bearer token
        /// in a single PUT. It returns true on success and throws otherwise, trying the database
        /// token first and the connection token second.
        /// </summary>
        public async Task<bool> PutGraphDataUsingMultiTenant(MicrosoftGraphConnection connection, string url, byte[] fileContent = null)
        {
            string tokenFromDB = null; // Token de la base de données
            bool useDatabaseToken = false; // Flag pour savoir si on doit utiliser le token de la base de données

            // Récupérer le token de la base de données
            string tokenFromCon = connection.AuthToken; // Token de la connexion

            var authTokenFromDatabase = RuntimeApplication.Current.DatabaseManager.ReadVariableValue(
                RuntimeApplication.Current.ProjectID,
                connection.Id,
                false
            );
            if (authTokenFromDatabase != null)
            {
                tokenFromDB = authTokenFromDatabase;
                useDatabaseToken = true; // On sait qu'on doit essayer le token de la DB en priorité
            }

            // The client is shared by the first attempt and the fallback.
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    // 🔹 Obtenir un nouveau access_token à partir du refresh_token
                    AccessTokenResponse token;

                    // A database token, when present, is exchanged first. The scope comes from
                    // connection.DatasourceType.
                    if (useDatabaseToken)
                    {
                        // Je recupere le token avec le token en DB a la place
                        token = await this.GetAccessToken(tokenFromDB, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                    }
                    else
                    {
                        token = await this.GetAccessToken(connection.AuthToken, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                    }
                    // 🔹 Envoyer la requête PUT avec le fichier
                    using (var request = new HttpRequestMessage(HttpMethod.Put, url)
                    {
                        Content = new ByteArrayContent(fileContent)
                    })
                    {
                        // The content type is set on the content headers, and Authorization goes
                        // through the typed header property rather than Headers.Add.
                        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);

                        // No extra headers are accepted on this path; the request carries only the
                        // content type and the token.
                        HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);
                        response.EnsureSuccessStatusCode();

                        // A new refresh token is saved only after the PUT returned a success
                        // status.
                        connection.AuthToken = UpdateRefreshToken(connection, token.RefreshToken).Result; // Update authToken in connection

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // With a database token, the upload is rebuilt with a token obtained from
                    // tokenFromCon.
                    if (useDatabaseToken)
                    {
                        // Si échec avec le token DB, réessayer avec le token de la connexion
                        try
                        {
                            var retryToken = await this.GetAccessToken(tokenFromCon, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                            // New request and content objects are needed because the first pair
                            // was disposed.
                            using (var request = new HttpRequestMessage(HttpMethod.Put, url)
                            {
                                Content = new ByteArrayContent(fileContent)
                            })
                            {
                                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", retryToken.AccessToken);

                                HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);
                                response.EnsureSuccessStatusCode();

                                connection.AuthToken = UpdateRefreshToken(connection, retryToken.RefreshToken).Result; // Update authToken in connection

                                return true;
                            }
                        }
                        catch (Exception retryEx)
                        {
                            // Carries only the fallback attempt's exception.
                            throw new Exception("Both tokens failed for PUT (binary content).", retryEx);
                        }
                    }
                    else
                    {
                        // Wraps the first failure when no stored token existed.
                        throw new Exception("Failed to PUT binary content using Graph API.", ex);
                    }
                }
            }
        }
        /// <summary>
        /// Single-tenant DELETE through GraphHelperUserAuth.DeleteAsync. It returns true on success
        /// and throws on failure, trying the database token and then the connection token.
        /// </summary>
        public async Task<bool> DeleteGraphDataUsingSingleTenant(MicrosoftGraphConnection connection, string url, List<KeyValuePair<string, string>> additionalHeaders = null)
        {
            string tokenFromDB = null; // Token de la base de données
            bool useDatabaseToken = false; // Flag pour savoir si on doit utiliser le token de la base de données

            // Récupérer le token de la base de données
            string tokenFromCon = connection.AuthToken; // Token de la connexion

            var authTokenFromDatabase = RuntimeApplication.Current.DatabaseManager.ReadVariableValue(
                RuntimeApplication.Current.ProjectID,
                connection.Id,
                false
            );
            if (authTokenFromDatabase != null)
            {
                tokenFromDB = authTokenFromDatabase;
                useDatabaseToken = true; // On sait qu'on doit essayer le token de la DB en priorité
            }
            GraphHelperUserAuth graphHelper = new GraphHelperUserAuth(connection.ClientID, connection.TenantID, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType));

            try
            {
                if (useDatabaseToken)
                {
                    // Essayer d'abord avec le token de la base de données
                    await graphHelper.InitGraphWithRefreshTokenAsync(tokenFromDB);
                }
                else
                {
                    await graphHelper.InitGraphWithRefreshTokenAsync(connection.AuthToken);
                }

                // Any response content is discarded and only an exception signals failure.
                await graphHelper.DeleteAsync(url).ConfigureAwait(false);



                // Mettre à jour le token de la connexion avec le DB si réussi
                connection.AuthToken = UpdateRefreshToken(connection, graphHelper.GetRefreshToken()).Result; // Update authToken in connection

                // Reached only after the delete and the token update both succeeded.
                return true;
            }
            catch (Exception ex)
            {
                // With a database token, the helper is initialised again with tokenFromCon and the
                // delete repeated. A second DELETE of an item already removed would itself fail,
                // and that failure is what surfaces.
                if (useDatabaseToken)
                {
                    // Si échec avec le token DB, réessayer avec le token de la connexion
                    try
                    {
                        await graphHelper.InitGraphWithRefreshTokenAsync(tokenFromCon);
                        await graphHelper.DeleteAsync(url).ConfigureAwait(false);
                        // Update the authToken with the current refresh token
                        connection.AuthToken = UpdateRefreshToken(connection, graphHelper.GetRefreshToken()).Result; // Update authToken in connection

                        return true;
                    }
                    catch (Exception retryEx)
                    {
                        throw new Exception("Both database token and connection token failed during DELETE operation.", retryEx);
                    }
                }
                else
                {
                    // Wraps the first failure when no stored token existed.
                    throw new Exception("Failed to DELETE data from Graph API.", ex);
                }
            }
        }

        /// <summary>
        /// Multi-tenant DELETE. A Bearer token from the broker and any extra headers are attached.
        /// It returns true on success and throws otherwise.
        /// </summary>
        public async Task<bool> DeleteGraphDataUsingMultiTenant(MicrosoftGraphConnection connection, string url, List<KeyValuePair<string, string>> additionalHeaders = null)
        {
            string tokenFromDB = null; // Token de la base de données
            bool useDatabaseToken = false; // Flag pour savoir si on doit utiliser le token de la base de données

            // Récupérer le token de la base de données
            string tokenFromCon = connection.AuthToken; // Token de la connexion

            var authTokenFromDatabase = RuntimeApplication.Current.DatabaseManager.ReadVariableValue(
                RuntimeApplication.Current.ProjectID,
                connection.Id,
                false
            );

            if (authTokenFromDatabase != null)
            {
                tokenFromDB = authTokenFromDatabase;
                useDatabaseToken = true; // On sait qu'on doit essayer le token de la DB en priorité
            }

            // The client is shared by both attempts.
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    AccessTokenResponse token;

                    if (useDatabaseToken)
                    {
                        // Essayer d'abord avec le token de la base de données
                        token = await this.GetAccessToken(tokenFromDB, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                    }
                    else
                    {
                        // Utiliser directement le token de la connexion
                        token = await this.GetAccessToken(connection.AuthToken, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                    }

                    // DELETE requests carry no body, only the token and optional headers.
                    using (var request = new HttpRequestMessage(HttpMethod.Delete, url))
                    {
                        // Ajouter le token d'authentification
                        request.Headers.Add("Authorization", "Bearer " + token.AccessToken);

                        // Ajouter les headers additionnels s'il y en a
                        if (additionalHeaders != null && additionalHeaders.Count > 0)
                        {
                            foreach (var header in additionalHeaders)
                            {
                                request.Headers.Add(header.Key, header.Value);
                            }
                        }

                        // EnsureSuccessStatusCode inside this block routes any non-2xx reply into
                        // the catch.
                        using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
                        {
                            response.EnsureSuccessStatusCode();
                            connection.AuthToken = UpdateRefreshToken(connection, token.RefreshToken).Result; // Update authToken in connection

                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // With a database token, the DELETE is repeated with a token obtained from
                    // tokenFromCon. Without one, the error is wrapped.
                    if (useDatabaseToken)
                    {
                        // Si échec avec le token DB, réessayer avec le token de la connexion
                        try
                        {
                            var retryToken = await this.GetAccessToken(tokenFromCon, GetScopeFromMicrosoftGraphDatasourceType(connection.DatasourceType), CancellationToken.None).ConfigureAwait(false);
                            // A new request is required for the fallback because the first was
                            // disposed.
                            using (var request = new HttpRequestMessage(HttpMethod.Delete, url))
                            {
                                request.Headers.Add("Authorization", "Bearer " + retryToken.AccessToken);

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
                                    connection.AuthToken = UpdateRefreshToken(connection, retryToken.RefreshToken).Result; // Update authToken in connection

                                    return true;
                                }
                            }
                        }
                        catch (Exception retryEx)
                        {
                            // Carries only the fallback attempt's exception.
                            throw new Exception("Both database token and connection token failed for DELETE operation.", retryEx);
                        }
                    }
                    else
                    {
                        throw new Exception("Failed to DELETE data from Graph API.", ex);
                    }
                }
            }
        }
        public async Task<JObject> GetAllGraphData(MicrosoftGraphConnection connection, string url, CancellationToken cancellationToken = default)
        {
            JArray combinedItems = new JArray();
            string nextPageUrl = url;

            // A null page, as GetGraphData returns for an unknown tenant type, makes nextPageUrl
            // null and ends the loop with what was gathered so far.
            while (!string.IsNullOrEmpty(nextPageUrl))
            {
                // Appeler la méthode actuelle pour récupérer les données de la page
                JObject pageData = await this.GetGraphData(connection, nextPageUrl, cancellationToken);

                // Ajouter les données de la page à la liste combinée
                if (pageData?["value"] is JArray items)
                {
                    // Items are appended in page order, so the merged array keeps the order Graph
                    // returned.
                    foreach (var item in items)
                    {
                        combinedItems.Add(item);
                    }
                }

                // Vérifier s'il y a une page suivante
                nextPageUrl = pageData?["@odata.nextLink"]?.ToString();
            }
            // A page without a value array adds nothing, so the result can be an empty array.
            JObject data = new JObject
            {
                ["value"] = combinedItems
            };
            return data;
        }

        /// <summary>
        /// Sends a GET to the multi-tenant or single-tenant implementation according to
        /// connection.TenantType.
        /// </summary>
        public async Task<JObject> GetGraphData(MicrosoftGraphConnection connection, string url, CancellationToken cancellationToken = default)
        {
            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.GetGraphDataUsingMultiTenant(connection, url);
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.GetGraphDataUsingSingleTenant(connection, url);
            }
            // Any tenant type other than the two handled above gets null without a request being
            // made.
            return null;
        }

        public async Task<Stream> GetResourceContentStream(MicrosoftGraphConnection connection, string id, string drive, CancellationToken cancellationToken = default)
        {
            string requestUri = string.IsNullOrEmpty(drive) ?
               "https://graph.microsoft.com/v1.0/me/" + id :
               "https://graph.microsoft.com/v1.0/" + drive + "/items/" + id;

            // An empty list is passed, so no extra headers go to either call.
            var additionalHeaders = new List<KeyValuePair<string, string>>(); // No additional headers required

            // Retrieve data using the existing method
            JObject metadata;
            // An unknown tenant type returns null before any request is made.
            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                metadata = await this.GetGraphDataUsingMultiTenant(connection, requestUri, additionalHeaders).ConfigureAwait(false);
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                metadata = await this.GetGraphDataUsingSingleTenant(connection, requestUri, additionalHeaders).ConfigureAwait(false);
            }
            else { return null; }

            // Extract the download URL
            string downloadUrl = (string)metadata["@microsoft.graph.downloadUrl"];

            // Make a request to fetch the file content
            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                // The download URL is fetched through the normal stream path, so it carries a
                // Bearer header and gets the same fallback. For multi-tenant the result is a
                // rewound MemoryStream, and for single-tenant it is whatever ExtractStreamAsync
                // returns.
                return await this.GetGraphStreamUsingMultiTenant(connection, downloadUrl, additionalHeaders).ConfigureAwait(false);
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.GetGraphStreamUsingSingleTenant(connection, downloadUrl, additionalHeaders).ConfigureAwait(false);
            }
            return null;
        }

        public async Task<JObject> GetCalendarGroups(MicrosoftGraphConnection connection, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/groups";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.GetGraphDataUsingMultiTenant(connection, requestUri);
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.GetGraphDataUsingSingleTenant(connection, requestUri);
            }
            return null;
        }

        /// <summary>
        /// Lists the calendars inside one of the signed-in user's calendar groups with a single
        /// GET, so only the first page is returned.
        /// </summary>
        public async Task<JObject> GetCalendarsOfGroup(MicrosoftGraphConnection connection, string selectedGroupID, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/me/calendarGroups/" + selectedGroupID + "/calendars";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.GetGraphDataUsingMultiTenant(connection, requestUri);
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.GetGraphDataUsingSingleTenant(connection, requestUri);
            }
            return null;
        }

        /// <summary>
        /// Upper bound for $top in the calendar queries. It is also the page size used when no row
        /// cap is given.
        /// </summary>
        private const int CalendarEventsPageSize = 500;
        /// <summary>
        /// Properties requested per event via $select, so the merged events contain only these plus
        /// what Graph always adds, such as id.
        /// </summary>
        private const string CalendarEventsSelect = "subject,start,end,body,bodyPreview,location";

        /// <summary>
        /// Chooses $top. It is 500 when maxRows is null or not positive, and otherwise the smaller
        /// of maxRows and 500. For example, 120 gives 120, 2000 gives 500 with paging gathering up
        /// to 2000, and 0 gives 500.
        /// </summary>
        private static int GetCalendarEventsPageSize(int? maxRows)
        {
            if (!maxRows.HasValue || maxRows.Value <= 0)
            {
                return CalendarEventsPageSize;
            }

            return Math.Min(maxRows.Value, CalendarEventsPageSize);
        }

        /// <summary>
        /// Gathers calendar events across pages into the first page's object. It stops at the row
        /// cap, at the last page, or after 1000 pages, and it checks for cancellation before each
        /// request.
        /// </summary>
        private async Task<JObject> GetAllCalendarEventsPaged(
            MicrosoftGraphConnection connection,
            string url,
            List<KeyValuePair<string, string>> headers,
            int? maxRows,
            CancellationToken cancellationToken)
        {
            JObject aggregate = null;
            JArray allEvents = new JArray();
            string nextPageUrl = url;
            // Only a positive maxRows sets a cap. Null, zero or a negative value means every page
            // is read.
            int? eventLimit = maxRows.HasValue && maxRows.Value > 0 ? maxRows.Value : null;
            // Hard stop after 1000 pages, so an endless chain of nextLink values cannot loop
            // forever. With $top 500 that bounds the result at 500,000 events.
            int pageGuard = 0;

            while (!string.IsNullOrEmpty(nextPageUrl) && pageGuard < 1000)
            {
                // Cancellation is checked once per page before each request. The Graph calls
                // themselves do not receive the token.
                cancellationToken.ThrowIfCancellationRequested();
                pageGuard++;

                JObject pageData;
                if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                {
                    pageData = await this.GetGraphDataUsingMultiTenant(connection, nextPageUrl, headers);
                }
                else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                {
                    pageData = await this.GetGraphDataUsingSingleTenant(connection, nextPageUrl, headers);
                }
                else
                {
                    // An unknown tenant type ends the loop before any page is read, so the method
                    // returns null.
                    break;
                }

                // A null page stops the loop but keeps the events already gathered.
                if (pageData == null)
                {
                    break;
                }

                // The first page's object becomes the result, so its top-level properties such as
                // @odata.context survive. Only its value is replaced at the end.
                if (aggregate == null)
                {
                    aggregate = pageData;
                }

                if (pageData["value"] is JArray items)
                {
                    foreach (var item in items)
                    {
                        allEvents.Add(item);

                        // The inner break stops adding in the middle of a page once the cap is
                        // hit, and the check below leaves the outer loop. With a cap of 700 and
                        // $top 500, page 1 adds 500 and page 2 stops after 200.
                        if (eventLimit.HasValue && allEvents.Count >= eventLimit.Value)
                        {
                            break;
                        }
                    }
                }

                // This second test is needed because the inner break only leaves the foreach loop.
                if (eventLimit.HasValue && allEvents.Count >= eventLimit.Value)
                {
                    break;
                }

                // A missing nextLink yields null and ends the loop normally.
                nextPageUrl = pageData["@odata.nextLink"]?.ToString();
            }

            // Null only when no page was fetched, which happens for an unknown tenant type or a
            // null first page.
            if (aggregate == null)
            {
                return null;
            }

            // The merged array replaces the first page's value, and nextLink is removed so callers
            // do not page again.
            aggregate["value"] = allEvents;
            aggregate.Remove("@odata.nextLink");

            return aggregate;
        }

        /// <summary>
        /// Reads the signed-in user's events, newest start first. With selectTimeframe it uses
        /// calendarView over the given window and sends the timezone in a Prefer header. Otherwise
        /// it lists events with no window. Paging and the row cap are handled by
        /// GetAllCalendarEventsPaged.
        /// </summary>
        public async Task<JObject> GetDefaultCalendarEvents(MicrosoftGraphConnection connection, bool selectTimeframe, string startDate, string endDate, string timezone, int? maxRows, CancellationToken cancellationToken = default)
        {
            // Computed once and placed in $top. The same maxRows also caps the total number of
            // events gathered.
            int pageSize = GetCalendarEventsPageSize(maxRows);
            string requestUri;

            if (selectTimeframe)
            {
                // startDate and endDate are sent as given, except that each space becomes 'T' and
                // 'Z' is appended, so "yyyy-MM-dd HH:mm:ss" turns into "yyyy-MM-ddTHH:mm:ssZ". The
                // strings are not parsed here, and the window is read as UTC.
                requestUri = $"https://graph.microsoft.com/v1.0/me/calendarView?startDateTime={startDate.Replace(' ', 'T')}Z&endDateTime={endDate.Replace(' ', 'T')}Z&$select={CalendarEventsSelect}&$orderby=start/dateTime desc&$top={pageSize}";
            }
            else
            {
                requestUri = $"https://graph.microsoft.com/v1.0/me/events?$select={CalendarEventsSelect}&$orderby=start/dateTime desc&$top={pageSize}";
            }

            var headers = new List<KeyValuePair<string, string>>();

            // Prefer outlook.timezone asks Graph to express the returned start and end times in
            // that zone. It is added only for the timeframe query.
            if (selectTimeframe)
            {
                headers.Add(new KeyValuePair<string, string>("Prefer", "outlook.timezone=\"" + timezone + "\""));
            }

            // Same paging rules as the other calendar reader: the first page is the result shell,
            // value is merged, and nextLink is removed.
            return await GetAllCalendarEventsPaged(connection, requestUri, headers, maxRows, cancellationToken);
        }

        /// <summary>
        /// Same query shapes as GetDefaultCalendarEvents but against a group's calendar, addressed
        /// by groupID in the URL.
        /// </summary>
        public async Task<JObject> GetSpecificCalendarEvents(MicrosoftGraphConnection connection, string groupID, string calendarID, bool selectTimeframe, string startDate, string endDate, string timezone, int? maxRows, CancellationToken cancellationToken = default)
        {
            int pageSize = GetCalendarEventsPageSize(maxRows);
            string requestUri;

            if (selectTimeframe)
            {
                // Same date handling as the default calendar: space becomes 'T', 'Z' is appended,
                // and there is no parsing.
                requestUri = $"https://graph.microsoft.com/v1.0/groups/{groupID}/calendar/calendarView?startDateTime={startDate.Replace(' ', 'T')}Z&endDateTime={endDate.Replace(' ', 'T')}Z&$select={CalendarEventsSelect}&$orderby=start/dateTime desc&$top={pageSize}";
            }
            else
            {
                requestUri = $"https://graph.microsoft.com/v1.0/groups/{groupID}/calendar/events?$select={CalendarEventsSelect}&$orderby=start/dateTime desc&$top={pageSize}";
            }

            var headers = new List<KeyValuePair<string, string>>();

            // The timezone preference applies only to the timeframe query, as in the default
            // calendar reader.
            if (selectTimeframe)
            {
                headers.Add(new KeyValuePair<string, string>("Prefer", "outlook.timezone=\"" + timezone + "\""));
            }

            return await GetAllCalendarEventsPaged(connection, requestUri, headers, maxRows, cancellationToken);
        }


        /// <summary>
        /// Posts a channel message and returns the POST response body as text, or null for an
        /// unknown tenant type.
        /// </summary>
        public async Task<string> PostTeamsMessage(MicrosoftGraphConnection connection, string teamID, string channelID, string json, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/teams/" + teamID + "/channels/" + channelID + "/messages";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.PostGraphDataUsingMultiTenant(connection, requestUri, json); ;
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.PostGraphDataUsingSingleTenant(connection, requestUri, json); ;
            }
            return null;
        }
        /// <summary>
        /// Posts a reply under messageID in the given channel. Same return rules as
        /// PostTeamsMessage.
        /// </summary>
        public async Task<string> PostTeamsReply(MicrosoftGraphConnection connection, string teamID, string channelID, string messageID, string json, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/teams/" + teamID + "/channels/" + channelID + "/messages/" + messageID + "/replies";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.PostGraphDataUsingMultiTenant(connection, requestUri, json);
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.PostGraphDataUsingSingleTenant(connection, requestUri, json);
            }
            return null;
        }

        /// <summary>
        /// Reads channel messages with a single GET, without replies, and returns only the first
        /// page.
        /// </summary>
        public async Task<JObject> GetTeamsMessages(MicrosoftGraphConnection connection, string teamsID, string channelID, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/teams/" + teamsID + "/channels/" + channelID + "/messages";
            // Retrieve data using the existing method
            JObject metadata;
            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                metadata = await this.GetGraphDataUsingMultiTenant(connection, requestUri);
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                metadata = await this.GetGraphDataUsingSingleTenant(connection, requestUri);
            }
            else { return null; }

            // The page is returned as Graph sent it, including any @odata.nextLink, and further
            // pages are not fetched here.
            return metadata;
        }

        /// <summary>
        /// Reads channel messages with their replies expanded in the same response. It is a single
        /// request and not paged.
        /// </summary>
        public async Task<JObject> GetAllTeamsMessages(MicrosoftGraphConnection connection, string teamsID, string channelID, CancellationToken cancellationToken = default)
        {
            //Include messages and replies
            string requestUri = "https://graph.microsoft.com/v1.0/teams/" + teamsID + "/channels/" + channelID + "/messages?$expand=replies";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.GetGraphDataUsingMultiTenant(connection, requestUri);
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.GetGraphDataUsingSingleTenant(connection, requestUri);
            }
            return null;
        }

        /// <summary>
        /// Reads the replies to one channel message with a single GET.
        /// </summary>
        public async Task<JObject> GetTeamsReplies(MicrosoftGraphConnection connection, string teamsID, string channelID, string messageID, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/teams/" + teamsID + "/channels/" + channelID + "/messages/" + messageID + "/replies";

            // Retrieve data using the existing method
            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.GetGraphDataUsingMultiTenant(connection, requestUri);
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.GetGraphDataUsingSingleTenant(connection, requestUri);
            }
            return null;
        }

        /// <summary>
        /// Lists the teams the signed-in user has joined, first page only.
        /// </summary>
        public async Task<JObject> GetTeamsMetadata(MicrosoftGraphConnection connection, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/me/joinedTeams";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.GetGraphDataUsingMultiTenant(connection, requestUri);
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.GetGraphDataUsingSingleTenant(connection, requestUri);
            }
            return null;
        }

        /// <summary>
        /// Lists a team's channels with a single GET.
        /// </summary>
        public async Task<JObject> GetTeamsChannels(MicrosoftGraphConnection connection, string teamsID, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/teams/" + teamsID + "/channels";
            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.GetGraphDataUsingMultiTenant(connection, requestUri);
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.GetGraphDataUsingSingleTenant(connection, requestUri);
            }
            return null;
        }

        /// <summary>
        /// search=* asks Graph for every site visible to the user. Only the first page is returned.
        /// </summary>
        public async Task<JObject> GetSharepointSites(MicrosoftGraphConnection connection, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/sites?search=*";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.GetGraphDataUsingMultiTenant(connection, requestUri);
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.GetGraphDataUsingSingleTenant(connection, requestUri);
            }
            return null;
        }

        /// <summary>
        /// Reads the user's default drive object (me/drive), not a site resource.
        /// </summary>
        public async Task<JObject> GetPersonalSharepointSite(MicrosoftGraphConnection connection, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/me/drive";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.GetGraphDataUsingMultiTenant(connection, requestUri);
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.GetGraphDataUsingSingleTenant(connection, requestUri);
            }
            return null;
        }

        /// <summary>
        /// Lists the lists of one site with a single GET, first page only.
        /// </summary>
        public async Task<JObject> GetSharepointLists(MicrosoftGraphConnection connection, string siteID, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/sites/" + siteID + "/lists";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.GetGraphDataUsingMultiTenant(connection, requestUri);
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.GetGraphDataUsingSingleTenant(connection, requestUri);
            }
            return null;
        }

        /// <summary>
        /// Builds a list-items query with fields expanded, adding driveItem for document libraries,
        /// plus optional ordering and $top. It then pages through the result with
        /// GetAllSharepointListItemsPaged using the same row cap.
        /// </summary>
        public async Task<JObject> GetSharepointListData(MicrosoftGraphConnection connection, string siteID, string listID, bool isAscendingOrder, string sortColumnName, int? maxRows, bool isLibrary, CancellationToken cancellationToken = default)
        {
            // Library items also expand driveItem, which adds the file metadata to each item.
            var jsonExpand = isLibrary ? $"fields,driveItem" : $"fields";
            string requestUri = $"https://graph.microsoft.com/v1.0/sites/{siteID}/lists/{listID}/items?$expand={jsonExpand}";

            if (!string.IsNullOrWhiteSpace(sortColumnName))
            {
                // Ordering on "id" in any case uses the top-level id property. Any other name is
                // addressed inside fields, so "Title" becomes $orderby=fields/Title.
                bool isIdColumn = sortColumnName.Equals("id", StringComparison.OrdinalIgnoreCase);
                string orderByField = isIdColumn ? "id" : "fields/" + sortColumnName;
                requestUri += "&$orderby=" + orderByField;
                // Descending is appended only for field columns, so id is always sorted ascending
                // whatever isAscendingOrder says. For example, Title descending gives
                // "&$orderby=fields/Title desc".
                if (!isAscendingOrder && !isIdColumn)
                {
                    requestUri += " desc";
                }
            }

            // $top sets the page size to the cap, and the pager still follows nextLink until that
            // many items are gathered. A maxRows of zero or less adds no $top.
            if (maxRows.HasValue && maxRows.Value > 0)
            {
                requestUri += $"&$top={maxRows.Value}";
            }

            // Prefer HonorNonIndexedQueriesWarningMayFailRandomly lets Graph order and filter on
            // list columns that are not indexed.
            var headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Prefer", "HonorNonIndexedQueriesWarningMayFailRandomly")
            };

            // The headers list, with the Prefer header, is sent on every page request, not just
            // the first.
            return await this.GetAllSharepointListItemsPaged(connection, requestUri, headers, maxRows);
        }

        /// <summary>
        /// Uses the same paging rules as GetAllCalendarEventsPaged: a cap from a positive maxRows,
        /// a 1000-page guard, and the first page kept as the result shell. There is no cancellation
        /// check.
        /// </summary>
        private async Task<JObject> GetAllSharepointListItemsPaged(MicrosoftGraphConnection connection, string url, List<KeyValuePair<string, string>> headers, int? maxRows)
        {
            JObject aggregate = null;
            JArray allItems = new JArray();
            string nextPageUrl = url;
            // Only a positive maxRows limits the total. Otherwise every page up to the guard is
            // read.
            int? itemLimit = maxRows.HasValue && maxRows.Value > 0 ? maxRows.Value : null;
            int pageGuard = 0;

            while (!string.IsNullOrEmpty(nextPageUrl) && pageGuard < 1000)
            {
                pageGuard++;

                JObject pageData;
                if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                {
                    pageData = await this.GetGraphDataUsingMultiTenant(connection, nextPageUrl, headers);
                }
                else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                {
                    pageData = await this.GetGraphDataUsingSingleTenant(connection, nextPageUrl, headers);
                }
                else
                {
                    break;
                }

                if (pageData == null)
                {
                    break;
                }

                // ?? keeps the first page as the result object, and later pages only contribute
                // their value items.
                aggregate = aggregate ?? pageData;

                if (pageData["value"] is JArray items)
                {
                    foreach (var item in items)
                    {
                        allItems.Add(item);

                        // Stops adding in the middle of a page at the cap. The following check
                        // then leaves the outer loop as well.
                        if (itemLimit.HasValue && allItems.Count >= itemLimit.Value)
                        {
                            break;
                        }
                    }
                }

                if (itemLimit.HasValue && allItems.Count >= itemLimit.Value)
                {
                    break;
                }

                // A missing nextLink yields null and ends the loop.
                nextPageUrl = pageData["@odata.nextLink"]?.ToString();
            }

            if (aggregate == null)
            {
                return null;
            }

            // The merged items replace the first page's value, and nextLink is removed so the
            // result reads as complete.
            aggregate["value"] = allItems;
            aggregate.Remove("@odata.nextLink");

            return aggregate;
        }


        /// <summary>
        /// Reads Person entries from the site's User Information List with fields expanded. Every
        /// exception is swallowed and returns null, the same as for an unknown tenant type, so a
        /// failure cannot be told apart from no data.
        /// </summary>
        public async Task<JObject> GetSharepointSiteUserData(MicrosoftGraphConnection connection, string siteID, CancellationToken cancellationToken = default)
        {
            // The list is addressed by its title, with the space written as %20, and the items are
            // filtered to ContentType Person.
            string requestUri = "https://graph.microsoft.com/v1.0/sites/" + siteID + "/lists/User%20Information%20List/items?$expand=fields&$filter=fields/ContentType eq 'Person'";

            try
            {
                if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                {
                    return await this.GetGraphDataUsingMultiTenant(connection, requestUri).ConfigureAwait(false);
                }
                else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                {
                    return await this.GetGraphDataUsingSingleTenant(connection, requestUri).ConfigureAwait(false);
                }
            }
            catch { }
            // Reached after a swallowed exception or for an unknown tenant type.
            return null;
        }

        /// <summary>
        /// Reads the column definitions of one list with a single GET.
        /// </summary>
        public async Task<JObject> GetSharepointListColumnsMetadata(MicrosoftGraphConnection connection, string siteID, string listID, CancellationToken cancellationToken = default)
        {
            string requestUri = $"https://graph.microsoft.com/v1.0/sites/{siteID}/lists/{listID}/columns";
            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.GetGraphDataUsingMultiTenant(connection, requestUri);
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.GetGraphDataUsingSingleTenant(connection, requestUri);
            }
            return null;
        }

        /// <summary>
        /// Posts json as a new item in the list's items collection and returns the response text,
        /// or null for an unknown tenant type.
        /// </summary>
        public async Task<string> PostSharepointListAddRow(MicrosoftGraphConnection connection, string siteID, string listID, string json, CancellationToken cancellationToken = default)
        {
            string requestUri = $"https://graph.microsoft.com/v1.0/sites/{siteID}/lists/{listID}/items";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.PostGraphDataUsingMultiTenant(connection, requestUri, json);
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.PostGraphDataUsingSingleTenant(connection, requestUri, json);
            }
            return null;
        }

        /// <summary>
        /// Updates the item at items/{itemID}, where itemID is the first string parameter. It
        /// returns false only for an unknown tenant type, since both tenant paths return true or
        /// throw.
        /// </summary>
        public async Task<bool> PatchSharepointListSetRow(MicrosoftGraphConnection connection, string itemID, string siteID, string listID, string json, CancellationToken cancellationToken = default)
        {
            string requestUri = $"https://graph.microsoft.com/v1.0/sites/{siteID}/lists/{listID}/items/{itemID}";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.PatchGraphDataUsingMultiTenant(connection, requestUri, json);
            }

            if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.PatchGraphDataUsingSingleTenant(connection, requestUri, json);
            }
            return false;

        }

        /// <summary>
        /// Deletes one list item. It returns false only for an unknown tenant type, because
        /// failures throw.
        /// </summary>
        public async Task<bool> DeleteSharepointListItem(MicrosoftGraphConnection connection, string siteID, string listID, string itemID, CancellationToken cancellationToken = default)
        {
            string requestUri = $"https://graph.microsoft.com/v1.0/sites/{siteID}/lists/{listID}/items/{itemID}";
            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.DeleteGraphDataUsingMultiTenant(connection, requestUri);
            }

            if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.DeleteGraphDataUsingSingleTenant(connection, requestUri);
            }
            return false;
        }

        /// <summary>
        /// Uploads a file in one PUT. The name is sanitised, then percent-escaped, and appended to
        /// drive followed by ":/content". With drive "drives/D1/root:" and name "a b.txt", the path
        /// becomes drives/D1/root:/a%20b.txt:/content.
        /// </summary>
        public async Task<bool> UploadFileToSharePoint(MicrosoftGraphConnection connection, string drive, string filename, byte[] fileContent, CancellationToken cancellationToken = default)
        {
            // Sanitising comes before escaping, so the nine replaced characters never reach
            // EscapeDataString.
            filename = SanitizeCloudFileName(filename);
            // drive is inserted as given, and only the file name is escaped.
            string requestUri = $"https://graph.microsoft.com/v1.0/{drive}/{Uri.EscapeDataString(filename)}:/content";
            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.PutGraphDataUsingMultiTenant(connection, requestUri, fileContent);
            }

            if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.PutGraphDataUsingSingleTenant(connection, requestUri, fileContent);
            }
            return false;
        }

        public async Task<bool> UploadFileToOneDrive(MicrosoftGraphConnection connection, string folderPath, string fileName, byte[] fileContent, CancellationToken cancellationToken = default)
        {
            // Leading and trailing slashes are trimmed, and a null value becomes empty. For
            // example, "/drive/root:/Reports/" becomes "drive/root:/Reports", which gives
            // me/drive/root:/Reports/{name}:/content.
            folderPath = folderPath?.Trim('/') ?? "";
            // Same sanitising rule as the SharePoint upload, applied before escaping.
            fileName = SanitizeCloudFileName(fileName);
            string requestUri = $"https://graph.microsoft.com/v1.0/me/{folderPath}/{Uri.EscapeDataString(fileName)}:/content";
            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.PutGraphDataUsingMultiTenant(connection, requestUri, fileContent);
            }

            if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.PutGraphDataUsingSingleTenant(connection, requestUri, fileContent);
            }
            return false;
        }

        /// <summary>
        /// Replaces each of 9 reserved characters with '_'. For example, "a/b:c?.txt" becomes
        /// "a_b_c_.txt".
        /// </summary>
        private static string SanitizeCloudFileName(string fileName)
        {
            // Null and empty names are returned unchanged, so the caller's null reaches
            // Uri.EscapeDataString as is.
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            char[] invalidChars = { '"', '*', ':', '<', '>', '?', '/', '\\', '|' };
            foreach (char invalidChar in invalidChars)
            {
                // Each call replaces every occurrence of that character, and the length of the
                // name never changes.
                fileName = fileName.Replace(invalidChar, '_');
            }
            return fileName;
        }

        /// <summary>
        /// Sends mail with the json message payload. Graph replies to sendMail without a body, so
        /// the returned text is normally empty on success.
        /// </summary>
        public async Task<string> PostOutlookMail(MicrosoftGraphConnection connection, string json, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/me/sendMail";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.PostGraphDataUsingMultiTenant(connection, requestUri, json); ;
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.PostGraphDataUsingSingleTenant(connection, requestUri, json); ;
            }
            return null;
        }

        /// <summary>
        /// Patches one message with the caller's json, for example an isRead property. This method
        /// does not build that payload.
        /// </summary>
        public async Task<bool> PatchOutlookMailAsRead(MicrosoftGraphConnection connection, string emailID, string json, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/me/messages/" + emailID;

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.PatchGraphDataUsingMultiTenant(connection, requestUri, json);
            }

            if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.PatchGraphDataUsingSingleTenant(connection, requestUri, json);
            }
            return false;
        }

        /// <summary>
        /// Posts to messages/{id}/move, where json names the destination folder, and returns the
        /// response text.
        /// </summary>
        public async Task<string> PostOutlookMailToFolder(MicrosoftGraphConnection connection, string emailID, string json, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/me/messages/" + emailID + "/move";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.PostGraphDataUsingMultiTenant(connection, requestUri, json); ;
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.PostGraphDataUsingSingleTenant(connection, requestUri, json); ;
            }
            return null;
        }

        /// <summary>
        /// Lists the user's top-level mail folders with a single GET, first page only.
        /// </summary>
        public async Task<JObject> GetOutlookFolders(MicrosoftGraphConnection connection, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/me/mailFolders";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.GetGraphDataUsingMultiTenant(connection, requestUri);
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.GetGraphDataUsingSingleTenant(connection, requestUri);
            }
            return null;
        }

        /// <summary>
        /// Parses a date string and converts it to UTC from a named system time zone. Both the
        /// input layouts and the zone lookup are strict, and any failure throws.
        /// </summary>
        public DateTime ConvertToUtc(string dateString, string timezone)
        {
            // Empty and whitespace-only input is rejected before any parsing.
            if (string.IsNullOrWhiteSpace(dateString))
            {
                throw new ArgumentException("Date string cannot be null or empty.");
            }

            // Acceptés: "HH:mm:ss dd.MM.yyyy" et (par sécurité compat) "yyyy-MM-ddTHH:mm:ss" / "yyyy-MM-dd HH:mm:ss" / date seule
            string[] formats = new[]
            {
                "HH:mm:ss dd.MM.yyyy",
                "yyyy-MM-ddTHH:mm:ss",
                "yyyy-MM-dd HH:mm:ss",
                "yyyy-MM-dd",
            };

            // The four patterns are tried with the invariant culture. A date-only string gives
            // midnight, and surrounding spaces or any other layout fail. The parsed value has
            // Unspecified kind, which ConvertTimeToUtc needs to read it as local time in tz.
            DateTime localDateTime;
            if (!DateTime.TryParseExact(
                    dateString,
                    formats,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out localDateTime))
            {
                throw new FormatException(
                    "Invalid date format: " + dateString +
                    ". Expected formats: yyyy-MM-ddTHH:mm:ss or yyyy-MM-dd HH:mm:ss.");
            }

            try
            {
                // The id is looked up in the system time zone database. An unknown id becomes
                // ArgumentException below, while a null id or a local time that falls in a
                // daylight-saving gap raises the library's own exception unchanged.
                var tz = TimeZoneInfo.FindSystemTimeZoneById(timezone);
                // The Unspecified value is read as wall-clock time in tz and shifted by that
                // zone's offset for that date.
                return TimeZoneInfo.ConvertTimeToUtc(localDateTime, tz);
            }
            catch (TimeZoneNotFoundException)
            {
                throw new ArgumentException(
                    "Invalid timezone: " + timezone +
                    ". Ensure it matches Windows time zone IDs.");
            }
        }

        /// <summary>
        /// Reads every message in a mail folder, newest first, 50 per request, following nextLink
        /// until there is none. With selectTimeframe the window is converted to UTC via
        /// ConvertToUtc and filtered on receivedDateTime.
        /// </summary>
        public async Task<JObject> GetOutlookEmails(MicrosoftGraphConnection connection, string folderID, bool selectTimeframe, string startDate, string endDate, string timezone, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/me/mailFolders/" + folderID + "/messages";

            // Convert startDate and endDate to UTC and append to URL
            JObject data;
            if (selectTimeframe)
            {
                // Both ends go through the same timezone, and a bad date or zone throws before any
                // request is sent.
                DateTime utcStart = ConvertToUtc(startDate, timezone);
                DateTime utcEnd = ConvertToUtc(endDate, timezone);
                // ge and le make both bounds inclusive. The format string copies 'T' and 'Z'
                // literally, so the UTC values print as yyyy-MM-ddTHH:mm:ssZ.
                requestUri += $"?$filter=receivedDateTime ge {utcStart:yyyy-MM-ddTHH:mm:ssZ} and receivedDateTime le {utcEnd:yyyy-MM-ddTHH:mm:ssZ}&$orderby=receivedDateTime desc&$top=50";
            }
            else
            {
                requestUri += $"?$orderby=receivedDateTime desc&$top=50";
            }

            List<JObject> allEmails = new List<JObject>();
            // data starts as an empty object. An unknown tenant type leaves it without value or
            // nextLink, so the loop runs once and returns an empty array.
            data = new JObject();

            // There is no page or row limit. The loop ends only when a page has no
            // @odata.nextLink.
            do
            {
                if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
                {
                    data = await this.GetGraphDataUsingMultiTenant(connection, requestUri);
                }
                else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
                {
                    data = await this.GetGraphDataUsingSingleTenant(connection, requestUri);
                }



                // A page without value adds nothing, but its nextLink is still followed.
                if (data["value"] != null)
                {
                    allEmails.AddRange(data["value"].ToObject<List<JObject>>());
                }

                // Graph's nextLink already carries the filter and $top, so later pages reuse the
                // same query.
                requestUri = data["@odata.nextLink"]?.ToString();
            } while (!string.IsNullOrEmpty(requestUri));

            // Only the merged value array is returned, and other page properties are not copied.
            JObject returnEmails = new JObject
            {
                ["value"] = JArray.FromObject(allEmails)
            };

            return returnEmails;
        }

        /// <summary>
        /// Posts a new task with the caller's json into one To Do list and returns the response
        /// text.
        /// </summary>
        public async Task<string> PostToDoTask(MicrosoftGraphConnection connection, string listID, string json, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/me/todo/lists/" + listID + "/tasks";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.PostGraphDataUsingMultiTenant(connection, requestUri, json); ;
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.PostGraphDataUsingSingleTenant(connection, requestUri, json); ;
            }
            return null;
        }

        /// <summary>
        /// Patches one To Do task. It returns false only for an unknown tenant type, because
        /// failures throw.
        /// </summary>
        public async Task<bool> PatchToDoTask(MicrosoftGraphConnection connection, string listID, string taskID, string json, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/me/todo/lists/" + listID + "/tasks/" + taskID;

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.PatchGraphDataUsingMultiTenant(connection, requestUri, json);
            }

            if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.PatchGraphDataUsingSingleTenant(connection, requestUri, json);
            }
            return false;
        }

        /// <summary>
        /// Deletes one To Do task. It returns false only for an unknown tenant type.
        /// </summary>
        public async Task<bool> DeleteToDoTask(MicrosoftGraphConnection connection, string listID, string taskID, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/me/todo/lists/" + listID + "/tasks/" + taskID;
            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.DeleteGraphDataUsingMultiTenant(connection, requestUri);
            }

            if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.DeleteGraphDataUsingSingleTenant(connection, requestUri);
            }
            return false;
        }

        /// <summary>
        /// Reads the tasks of one To Do list with a single GET, first page only.
        /// </summary>
        public async Task<JObject> GetToDoTask(MicrosoftGraphConnection connection, string listID, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/me/todo/lists/" + listID + "/tasks";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.GetGraphDataUsingMultiTenant(connection, requestUri);
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.GetGraphDataUsingSingleTenant(connection, requestUri);
            }
            return null;
        }

        /// <summary>
        /// Lists the user's To Do lists with a single GET.
        /// </summary>
        public async Task<JObject> GetToDoTaskList(MicrosoftGraphConnection connection, CancellationToken cancellationToken = default)
        {
            string requestUri = "https://graph.microsoft.com/v1.0/me/todo/lists";

            if (connection.TenantType == MicrosoftGraphTenant.Multitenant)
            {
                return await this.GetGraphDataUsingMultiTenant(connection, requestUri);
            }
            else if (connection.TenantType == MicrosoftGraphTenant.Singletenant)
            {
                return await this.GetGraphDataUsingSingleTenant(connection, requestUri);
            }
            return null;
        }
    }
}
