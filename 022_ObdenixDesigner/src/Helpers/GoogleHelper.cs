using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// The Designer's access to Google Drive and Google Sheets: what the runtime reads (tokens,
    /// sheet values, file contents) plus what the dialogs need to sign in, pick a file, test a
    /// connection and list a spreadsheet's sheets. Tokens given as text may be access or refresh
    /// tokens, as the session stores either.
    /// </summary>
    internal class GoogleHelper : Obdenix.Runtime.GoogleHelper, ICloudHelper
    {
        // The product's own OAuth client is not part of this repository; the runtime names the same one.
        private const string ClientId = "YOUR_GOOGLE_CLIENT_ID";
        private const string ClientSecret = "YOUR_GOOGLE_CLIENT_SECRET";
        private static readonly string[] Scopes = { "https://www.googleapis.com/auth/drive.readonly", "https://www.googleapis.com/auth/spreadsheets.readonly" };
        private static readonly HttpClient _httpClient = new HttpClient();

        /// <summary>Signs the user in with Google in the browser and returns the new token.</summary>
        public static async Task<TokenResponse> AuthenticateAndGetTokenAsync()
        {
            var credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(
                new ClientSecrets { ClientId = ClientId, ClientSecret = ClientSecret },
                Scopes, "user", CancellationToken.None,
                new FileDataStore(Path.Combine(Core.Constants.AppDataLocalObdenixPath, "Google"), true)).ConfigureAwait(false);
            return credential.Token;
        }

        /// <summary>Whether the connection's token (renewed when expired) still opens the user's Drive.</summary>
        public static async Task<bool> TestConnection(GoogleDriveConnectionInfo connection)
        {
            if (connection?.Token == null)
                return false;

            try
            {
                await EnsureValidTokenAsync(connection.Token).ConfigureAwait(false);
                return await IsAccessTokenValidAsync(connection.Token.AccessToken, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The id of the folder that holds the file (its first parent), or null.</summary>
        public static async Task<string> GetFileParentFolderIdAsync(TokenResponse token, string fileId)
        {
            await EnsureValidTokenAsync(token).ConfigureAwait(false);
            var json = await GetStringAsync($"https://www.googleapis.com/drive/v3/files/{Uri.EscapeDataString(fileId)}?fields=parents&supportsAllDrives=true", token.AccessToken, CancellationToken.None).ConfigureAwait(false);
            return (string)(JObject.Parse(json)["parents"] as JArray)?.First;
        }

        /// <summary>
        /// Opens the Drive file picker page in the web view; the page gets the access token (the
        /// dialog hands it on from the web view's Tag once the page has loaded).
        /// </summary>
        public static async Task InitializeWebPickerViewAsync(WebView2 webView, TokenResponse token)
        {
            await EnsureValidTokenAsync(token).ConfigureAwait(true);
            await webView.EnsureCoreWebView2Async().ConfigureAwait(true);
            webView.Tag = token.AccessToken;
            webView.Source = new Uri(Core.Constants.GoogleDrivePickerUri);
        }

        /// <summary>The spreadsheet's sheets ({ sheets: [ { properties: { title, ... } } ] }).</summary>
        public async Task<dynamic> GetAllSheets(string accessToken, string fileId, CancellationToken cancellationToken)
        {
            var json = await GetStringAsync($"https://sheets.googleapis.com/v4/spreadsheets/{Uri.EscapeDataString(fileId)}?fields=sheets.properties", accessToken, cancellationToken).ConfigureAwait(false);
            return JObject.Parse(json);
        }

        public async Task<dynamic> GetAllSheetsAsync(TokenResponse token, string fileId, CancellationToken cancellationToken)
        {
            await EnsureValidTokenAsync(token).ConfigureAwait(false);
            return await GetAllSheets(token.AccessToken, fileId, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>The file's Drive metadata as JSON (id, name, mimeType, modifiedTime).</summary>
        public Task<string> GetMetadataJsonFromFileId(string accessToken, string fileId)
        {
            return GetStringAsync($"https://www.googleapis.com/drive/v3/files/{Uri.EscapeDataString(fileId)}?fields=id,name,mimeType,modifiedTime&supportsAllDrives=true", accessToken, CancellationToken.None);
        }

        /// <summary>The file's content; the token is the stored refresh token, as the runtime reads it.</summary>
        public async Task<Stream> GetFileContentStreamAsync(string accessToken, string id, CancellationToken cancellationToken)
        {
            return new MemoryStream(await GetFileContentByteArray(accessToken, id, cancellationToken).ConfigureAwait(false));
        }

        public async Task<DateTime> GetFileLastModifiedTimeAsync(string accessToken, string id, CancellationToken cancellationToken)
        {
            var access = await GetAccessTokenFromRefreshToken(accessToken, cancellationToken).ConfigureAwait(false);
            var json = await GetStringAsync($"https://www.googleapis.com/drive/v3/files/{Uri.EscapeDataString(id)}?fields=modifiedTime&supportsAllDrives=true", access, cancellationToken).ConfigureAwait(false);
            return JObject.Parse(json).Value<DateTime>("modifiedTime");
        }

        /// <summary>
        /// Whether the token opens the user's Drive: as an access token, or else redeemed as a
        /// refresh token.
        /// </summary>
        public async Task<bool> TestConnectionAsync(string accessToken, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(accessToken))
                return false;

            if (await IsAccessTokenValidAsync(accessToken, cancellationToken).ConfigureAwait(false))
                return true;

            try
            {
                var access = await GetAccessTokenFromRefreshToken(accessToken, cancellationToken).ConfigureAwait(false);
                return await IsAccessTokenValidAsync(access, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static async Task<bool> IsAccessTokenValidAsync(string accessToken, CancellationToken cancellationToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, "https://www.googleapis.com/drive/v3/about?fields=user");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode;
        }

        private static async Task<string> GetStringAsync(string url, string accessToken, CancellationToken cancellationToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw new MessageException($"Google request failed: {response.StatusCode} - {body}");
            return body;
        }
    }
}
