/*
 * Uploads a byte array to the Hub's file manager as a multipart POST and logs the outcome. The Hub
 * URL and group key are read from RuntimeApplication.Current on each call, and with no URL set the
 * upload is skipped with a warning. Every request goes through one shared HttpClient with a
 * 60-second timeout. A non-success status is logged as an error, not thrown.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Obdenix.Common;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Web.Core
{
    /// <summary>
    /// Uploads files to the file manager of the Obdenix Hub.
    /// </summary>
    internal static class HubFileStore
    {
        // One HttpClient is shared for the process lifetime.
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        /// <summary>
        /// Network errors and timeouts from SendAsync are not caught here and reach the caller.
        /// </summary>
        public static async Task UploadAsync(byte[] file, string folder, string fileName, string username)
        {
            var url = RuntimeApplication.Current.ObdenixHubUrl;
            if (string.IsNullOrEmpty(url))
            {
                await Log.Warning($"No Obdenix Hub is configured, so '{fileName}' was not uploaded.").ConfigureAwait(false);
                return;
            }

            fileName = fileName.CleanFileName();
            // An empty or whitespace folder is sent as the root "/".
            if (string.IsNullOrWhiteSpace(folder))
            {
                folder = "/";
            }

            using var content = new MultipartFormDataContent();
            var fileContent = new ByteArrayContent(file);
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            content.Add(fileContent, "file", fileName);
            content.Add(new StringContent(folder), "path");
            // When no username is given, the machine name is sent instead.
            content.Add(new StringContent(string.IsNullOrEmpty(username) ? Environment.MachineName : username), "username");

            // Trailing slashes are trimmed so a URL ending in '/' does not produce '//api' in the
            // path.
            using var request = new HttpRequestMessage(HttpMethod.Post, url.TrimEnd('/') + "/api/FileManager/Upload")
            {
                Content = content,
            };

            // A missing group key is sent as an empty value
            var group = RuntimeApplication.Current.ObdenixHubUserGroupKey ?? string.Empty;
            request.Headers.Add("UserGroupKey", group);

            using var response = await _http.SendAsync(request).ConfigureAwait(false);
            // The body is read for both outcomes so the Hub's reply appears in the log either way.
            var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                await Log.Info($"File '{fileName}' uploaded to Hub folder '{folder}' — HTTP {(int)response.StatusCode}: {responseBody}").ConfigureAwait(false);
            }
            else
            {
                await Log.Error($"Failed to upload file '{fileName}' to Hub folder '{folder}' — HTTP {(int)response.StatusCode}: {responseBody}").ConfigureAwait(false);
            }
        }
    }
}
