using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// The Designer's access to Dropbox files (content, change time, connection test) over
    /// Dropbox's HTTP API with the user's access token; the download is the runtime's.
    /// </summary>
    internal class DropboxHelper : Obdenix.Runtime.DropboxHelper, ICloudHelper
    {
        private static readonly HttpClient _httpClient = new HttpClient();

        public async Task<Stream> GetFileContentStreamAsync(string accessToken, string id, CancellationToken cancellationToken)
        {
            return new MemoryStream(await GetFileContentByteArrayAsync(accessToken, id, cancellationToken).ConfigureAwait(false));
        }

        public async Task<DateTime> GetFileLastModifiedTimeAsync(string accessToken, string id, CancellationToken cancellationToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, "https://api.dropboxapi.com/2/files/get_metadata");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            request.Content = new StringContent(new JObject { ["path"] = id }.ToString(Newtonsoft.Json.Formatting.None), System.Text.Encoding.UTF8, "application/json");
            using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var metadata = JObject.Parse(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false));
            return metadata.Value<DateTime>("server_modified");
        }

        public async Task<bool> TestConnectionAsync(string accessToken, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(accessToken))
                return false;

            using var request = new HttpRequestMessage(HttpMethod.Post, "https://api.dropboxapi.com/2/users/get_current_account");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode;
        }
    }
}
