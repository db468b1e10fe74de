using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2.Responses;
using Newtonsoft.Json.Linq;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Reads Google Drive files and Google Sheets values over Google's REST APIs with OAuth 2.0
    /// tokens: a stored refresh token is redeemed for an access token that signs the requests.
    /// </summary>
    public class GoogleHelper
    {
        private const string ClientId = "YOUR_GOOGLE_CLIENT_ID";
        private static readonly HttpClient _httpClient = new HttpClient();

        /// <summary>Redeems the refresh token at Google's token endpoint and returns the access token.</summary>
        public async Task<string> GetAccessTokenFromRefreshToken(string refreshToken, CancellationToken cancellationToken)
        {
            using var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["client_id"] = ClientId,
                ["refresh_token"] = refreshToken,
                ["grant_type"] = "refresh_token",
            });
            using var response = await _httpClient.PostAsync("https://oauth2.googleapis.com/token", content, cancellationToken).ConfigureAwait(false);
            var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new MessageException($"Google refused the refresh token: {response.StatusCode} - {body}");
            }

            return (string)JObject.Parse(body)["access_token"];
        }

        /// <summary>Renews the token's access token when it has expired (or has none).</summary>
        public static async Task EnsureValidTokenAsync(TokenResponse token)
        {
            token.ThrowIfNull(nameof(token));
            var expires = token.IssuedUtc.AddSeconds(token.ExpiresInSeconds ?? 0);
            if (!string.IsNullOrEmpty(token.AccessToken) && expires > DateTime.UtcNow.AddMinutes(1))
            {
                return;
            }

            token.AccessToken = await new GoogleHelper().GetAccessTokenFromRefreshToken(token.RefreshToken, CancellationToken.None).ConfigureAwait(false);
            token.IssuedUtc = DateTime.UtcNow;
            token.ExpiresInSeconds = 3600;
        }

        /// <summary>Exports a Google Docs document as HTML; fileDetails is the file's Drive JSON (its "id").</summary>
        public async Task<string> GetHtmlFromDoc(string refreshToken, string fileDetails, CancellationToken cancellationToken)
        {
            var fileId = (string)JObject.Parse(fileDetails)["id"];
            var accessToken = await GetAccessTokenFromRefreshToken(refreshToken, cancellationToken).ConfigureAwait(false);
            using var response = await SendAsync($"https://www.googleapis.com/drive/v3/files/{Uri.EscapeDataString(fileId)}/export?mimeType=text/html", accessToken, cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>Downloads a Drive file's content; the token is the stored refresh token.</summary>
        public async Task<byte[]> GetFileContentByteArray(string refreshToken, string fileId, CancellationToken cancellationToken)
        {
            var accessToken = await GetAccessTokenFromRefreshToken(refreshToken, cancellationToken).ConfigureAwait(false);
            using var response = await SendAsync($"https://www.googleapis.com/drive/v3/files/{Uri.EscapeDataString(fileId)}?alt=media&supportsAllDrives=true", accessToken, cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<Tuple<List<Dictionary<string, string>>, List<string>>> GetSheetValuesAsync(TokenResponse token, string fileId, string sheetName, string range,
            bool switchRowCol, bool columnNamesInFirstRow, int maxItems, CancellationToken cancellationToken, bool useUnicodeColumnNames = false)
        {
            await EnsureValidTokenAsync(token).ConfigureAwait(false);
            return await GetSheetValues(token.AccessToken, fileId, sheetName, range, switchRowCol, columnNamesInFirstRow, maxItems, cancellationToken, useUnicodeColumnNames).ConfigureAwait(false);
        }

        /// <summary>
        /// The sheet's values as rows (column name to text) and the column names. With
        /// <paramref name="switchRowCol"/> each sheet column is a row; the first row (or column)
        /// names the columns when <paramref name="columnNamesInFirstRow"/> is set, else the columns
        /// are called Column0, Column1, ... At most <paramref name="maxItems"/> rows are returned
        /// (0 or less for all).
        /// </summary>
        public async Task<Tuple<List<Dictionary<string, string>>, List<string>>> GetSheetValues(string accessToken, string fileId, string sheetName, string range,
            bool switchRowCol, bool columnNamesInFirstRow, int maxItems, CancellationToken cancellationToken, bool useUnicodeColumnNames = false)
        {
            var a1 = string.IsNullOrEmpty(range) ? sheetName : $"{sheetName}!{range}";
            var url = $"https://sheets.googleapis.com/v4/spreadsheets/{Uri.EscapeDataString(fileId)}/values/{Uri.EscapeDataString(a1 ?? string.Empty)}?majorDimension={(switchRowCol ? "COLUMNS" : "ROWS")}";
            using var response = await SendAsync(url, accessToken, cancellationToken).ConfigureAwait(false);
            var values = JObject.Parse(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false))["values"] as JArray ?? new JArray();
            return ToRows(values.Select(r => r.Select(c => (string)c).ToList()).ToList(), columnNamesInFirstRow, maxItems, useUnicodeColumnNames);
        }

        internal static Tuple<List<Dictionary<string, string>>, List<string>> ToRows(List<List<string>> cells, bool columnNamesInFirstRow, int maxItems, bool useUnicodeColumnNames)
        {
            var width = cells.Count == 0 ? 0 : cells.Max(r => r.Count);
            var columns = columnNamesInFirstRow && cells.Count > 0
                ? Enumerable.Range(0, width).Select(i => i < cells[0].Count ? cells[0][i] : "Column" + i).ToList()
                : Enumerable.Range(0, width).Select(i => "Column" + i).ToList();
            if (columnNamesInFirstRow)
            {
                columns = useUnicodeColumnNames ? DataSourceHelper.ReplaceColumnNames(columns) : DataSourceHelper.RemoveSpecialCharactersFromColumnNames(columns);
            }

            var rows = cells.Skip(columnNamesInFirstRow ? 1 : 0)
                .Take(maxItems > 0 ? maxItems : int.MaxValue)
                .Select(r => columns.Select((name, i) => (name, value: i < r.Count ? r[i] : string.Empty)).ToDictionary(p => p.name, p => p.value))
                .ToList();
            return Tuple.Create(rows, columns);
        }

        private static async Task<HttpResponseMessage> SendAsync(string url, string accessToken, CancellationToken cancellationToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                response.Dispose();
                throw new MessageException($"Google request failed: {response.StatusCode} - {body}");
            }
            return response;
        }
    }

    /// <summary>Downloads files from Dropbox over its HTTP API.</summary>
    public class DropboxHelper
    {
        private static readonly HttpClient _httpClient = new HttpClient();

        public async Task<byte[]> GetFileContentByteArrayAsync(string accessToken, string path, CancellationToken cancellationToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, "https://content.dropboxapi.com/2/files/download");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            request.Headers.TryAddWithoutValidation("Dropbox-API-Arg", new JObject { ["path"] = path }.ToString(Newtonsoft.Json.Formatting.None));
            using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new MessageException($"Dropbox download of '{path}' failed: {response.StatusCode}");
            }
            return await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
