/*
 * Lists files from the hub's file-manager web API. GetFilesAsync reads the hub URL and user-group
 * key from the main window's package, sends a GET with the key as a header, and returns the
 * "files" array of the response. The two listing methods map each array element to the same tuple.
 * The recursive one calls itself for every directory, producing a depth-first list in which each
 * directory is followed by its contents. FormatFileSize turns byte counts into display text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Threading;

namespace Obdenix.Designer.Helpers
{
    internal static class HubFilesHelper
    {
        /// <summary>
        /// Makes one HTTP request per directory visited, passing the same token to each.
        /// </summary>
        public static async Task<List<(int id, string name, string path, DateTime dateModified, DateTime dateCreated, string type, long size, bool isDirectory)>> GetFilesRecursiveAsync(string path, CancellationToken token)
        {
            var files = new List<(int id, string name, string path, DateTime dateModified, DateTime dateCreated, string type, long size, bool isDirectory)>();

            var filesArray = await GetFilesAsync(path, token);
            // Month/day/year with a 12-hour clock and AM/PM, parsed with the invariant culture.
            // Any other layout makes ParseExact throw FormatException.
            string dateFormat = "M/d/yyyy h:mm:ss tt";
            foreach (JsonElement file in filesArray.EnumerateArray())
            {
                // GetProperty throws if a property is missing. The path is the API's path with the
                // name appended and no separator added, and for directories that combined value is
                // the path requested next.
                var fileObject = (
                    id: file.GetProperty("headId").GetInt32(),
                    name: file.GetProperty("name").GetString() ?? string.Empty,
                    path: (file.GetProperty("path").GetString() ?? string.Empty) + (file.GetProperty("name").GetString() ?? string.Empty),
                    dateModified: DateTime.ParseExact(file.GetProperty("dateModified").GetString()!, dateFormat, CultureInfo.InvariantCulture),
                    dateCreated: DateTime.ParseExact(file.GetProperty("dateCreated").GetString()!, dateFormat, CultureInfo.InvariantCulture),
                    type: file.GetProperty("type").GetString() ?? string.Empty,
                    size: file.GetProperty("size").GetInt64(),
                    isDirectory: file.GetProperty("isDirectory").GetBoolean()
                    );
                files.Add(fileObject);

                if (fileObject.isDirectory)
                {
                    // Children are appended right after their directory, before the next sibling
                    // is mapped.
                    var subFiles = await GetFilesRecursiveAsync(fileObject.path, token);
                    files.AddRange(subFiles);
                }
            }

            return files;
        }

        /// <summary>
        /// Uses the same mapping as the recursive version but does not descend into directories.
        /// </summary>
        public static async Task<List<(int id, string name, string path, DateTime dateModified, DateTime dateCreated, string type, long size, bool isDirectory)>> GetFilesFlatAsync(string path, CancellationToken token)
        {
            var files = new List<(int id, string name, string path, DateTime dateModified, DateTime dateCreated, string type, long size, bool isDirectory)>();

            var filesArray = await GetFilesAsync(path, token);
            string dateFormat = "M/d/yyyy h:mm:ss tt";
            foreach (JsonElement file in filesArray.EnumerateArray())
            {
                var fileObject = (
                    id: file.GetProperty("headId").GetInt32(),
                    name: file.GetProperty("name").GetString() ?? string.Empty,
                    path: (file.GetProperty("path").GetString() ?? string.Empty) + (file.GetProperty("name").GetString() ?? string.Empty),
                    dateModified: DateTime.ParseExact(file.GetProperty("dateModified").GetString()!, dateFormat, CultureInfo.InvariantCulture),
                    dateCreated: DateTime.ParseExact(file.GetProperty("dateCreated").GetString()!, dateFormat, CultureInfo.InvariantCulture),
                    type: file.GetProperty("type").GetString() ?? string.Empty,
                    size: file.GetProperty("size").GetInt64(),
                    isDirectory: file.GetProperty("isDirectory").GetBoolean()
                    );
                files.Add(fileObject);
            }

            return files;
        }

        public static async Task<JsonElement> GetFilesAsync(string hubPath, CancellationToken cancellationToken = default)
        {
            string url = null;
            string userGroupKey = null;
            // The hub settings belong to the UI view model, so they are read through the main
            // window's dispatcher helper before any network call.
            MainWindow.Current.TryRunWithDispatcher(() =>
            {
                url = MainWindow.Current.ViewModel.Package.ObdenixHubInfo.HubUrl;
                userGroupKey = MainWindow.Current.ViewModel.Package.ObdenixHubInfo.UserGroupKey;
            });

            using var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("UserGroupKey", userGroupKey);
            // Trailing slashes are trimmed so that joining with "/api" cannot produce "//", and
            // hubPath is escaped as a query value.
            var json = await httpClient.GetStringAsync(url.TrimEnd('/') + "/api/FileManager/List?path=" + Uri.EscapeDataString(hubPath), cancellationToken);
            var root = JsonDocument.Parse(json).RootElement;
            // Both "data" and "files" must exist; GetProperty throws otherwise.
            var dataObject = root.GetProperty("data");
            return dataObject.GetProperty("files");
        }

        /// <summary>
        /// Divides by 1024 until the value is below 1024 or the unit reaches TB. For example, 1536
        /// gives "1.5 KB", 1048576 gives "1 MB", and 0 gives "0 B". The decimal separator follows
        /// the current culture.
        /// </summary>
        public static string FormatFileSize(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = bytes;
            int unitIndex = 0;
            while (size >= 1024d && unitIndex < units.Length - 1)
            {
                size /= 1024d;
                unitIndex++;
            }

            return $"{size:0.##} {units[unitIndex]}";
        }
    }
}
