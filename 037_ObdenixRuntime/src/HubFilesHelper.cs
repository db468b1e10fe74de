/*
 * Fetches the file listing of one hub folder over REST and turns each JSON entry into an
 * eight-field tuple. GetFilesAsync checks access, reads the hub URL and user-group key from
 * RuntimeApplication.Current, sends a GET with that key as a header, and returns the "data.files"
 * array. GetFilesFlatAsync and GetFilesRecursiveAsync map that array the same way. The recursive
 * one calls itself for each directory, one request per folder. FormatFileSize stands apart and
 * only formats byte counts for display.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Runtime;

/// <summary>
/// Provides helper methods to retrieve and convert Obdenix Hub file data via REST API.
/// </summary>
internal static class HubFilesHelper
{
    /// <summary>
    /// Results come in depth-first order: each directory tuple is added before the entries found
    /// inside it, and sibling folders are fetched one after another, not in parallel.
    /// </summary>
    public static async Task<List<(int HeadId, string Name, string FilePath, DateTime Modified, DateTime Created, string Type, long Size, bool IsDirectory)>>
     GetFilesRecursiveAsync(string path, CancellationToken token = default)
    {
        var all = new List<(int HeadId, string Name, string FilePath, DateTime Modified, DateTime Created, string Type, long Size, bool IsDirectory)>();
        var fileManager = await GetFilesAsync(path, token);
        // Allows one- or two-digit month, day and hour, uses a 12-hour clock with an AM/PM
        // designator, and is parsed with the invariant culture; any other layout makes ParseExact
        // throw FormatException.
        const string ApiDateFormat = "M/d/yyyy h:mm:ss tt";
        
        foreach (var file in fileManager.EnumerateArray())
        {
            // FilePath is the API's path and name joined with no separator added, so it only forms
            // a usable path when "path" already ends with one. A missing property makes
            // GetProperty throw KeyNotFoundException.
            var currentFile = (
                file.GetProperty("headId").GetInt32(),
                file.GetProperty("name").GetString() ?? string.Empty,
                (file.GetProperty("path").GetString() ?? string.Empty) + (file.GetProperty("name").GetString() ?? string.Empty),
                DateTime.ParseExact(file.GetProperty("dateModified").GetString()!, ApiDateFormat, System.Globalization.CultureInfo.InvariantCulture),
                DateTime.ParseExact(file.GetProperty("dateCreated").GetString()!, ApiDateFormat, System.Globalization.CultureInfo.InvariantCulture),
                file.GetProperty("type").GetString() ?? string.Empty,
                file.GetProperty("size").GetInt64(),
                (file.GetProperty("isDirectory").GetBoolean())
            );
            all.Add(currentFile);

            if (currentFile.Item8)
            {
                // The composed FilePath becomes the hubPath of the nested request, so directory
                // contents are listed relative to the API's own path value.
                var nested = await GetFilesRecursiveAsync(currentFile.Item3, token);
                all.AddRange(nested);
            }
        }

        return all;
    }
    
    /// <summary>
    /// Uses the same mapping as GetFilesRecursiveAsync but stays on the requested level;
    /// directories appear as entries and are not opened.
    /// </summary>
    public static async Task<List<(int HeadId, string Name, string FilePath, DateTime Modified, DateTime Created, string Type, long Size, bool IsDirectory)>>
        GetFilesFlatAsync(string path, CancellationToken token = default)
        {
            var all = new List<(int HeadId, string Name, string FilePath, DateTime Modified, DateTime Created, string Type, long Size, bool IsDirectory)>();
            var fileManager = await GetFilesAsync(path, token);

            const string ApiDateFormat = "M/d/yyyy h:mm:ss tt";

            foreach (var file in fileManager.EnumerateArray())
            {
                var currentFile = (
                    file.GetProperty("headId").GetInt32(),
                    file.GetProperty("name").GetString() ?? string.Empty,
                    (file.GetProperty("path").GetString() ?? string.Empty) +
                    (file.GetProperty("name").GetString() ?? string.Empty),
                    DateTime.ParseExact(file.GetProperty("dateModified").GetString()!, ApiDateFormat,
                        System.Globalization.CultureInfo.InvariantCulture),
                    DateTime.ParseExact(file.GetProperty("dateCreated").GetString()!, ApiDateFormat,
                        System.Globalization.CultureInfo.InvariantCulture),
                    file.GetProperty("type").GetString() ?? string.Empty,
                    file.GetProperty("size").GetInt64(),
                    (file.GetProperty("isDirectory").GetBoolean())
                );

                all.Add(currentFile);
            }

            return all;
        }

    public static async Task<JsonElement> GetFilesAsync(string hubPath, CancellationToken cancellationToken = default)
    {
        string? url = null;
        string? key = null;

        // The access check runs before the URL and key are read and before any request is sent.
        RuntimeApplication.Current.CheckAccess(
            RA.ObdenixHubData
        );

        url = RuntimeApplication.Current.ObdenixHubUrl;
        key = RuntimeApplication.Current.ObdenixHubUserGroupKey;

        using var httpClient = new HttpClient();
        httpClient.DefaultRequestHeaders.Add("UserGroupKey", key);

        // TrimEnd stops a doubled slash when the configured URL ends with '/'. EscapeDataString
        // encodes the whole hub path, so "a/b" is sent as "a%2Fb".
        var url_json =
            $"{url.TrimEnd('/')}/api/FileManager/List?path={Uri.EscapeDataString(hubPath)}";
        // GetStringAsync throws HttpRequestException for a non-success status code.
        var json = await httpClient.GetStringAsync(url_json, cancellationToken);

        // The body must look like {"data":{"files":[...]}}; if either property is missing,
        // GetProperty throws.
        var result = JsonDocument.Parse(json).RootElement;
        result = result.GetProperty("data");
        return result.GetProperty("files");
    }

    /// <summary>
    /// Divides by 1024 until the value is below 1024 or the unit is TB, then prints up to two
    /// decimals. For example, 1536 becomes 1.5 KB, and values of 1024 TB or more stay in TB.
    /// Negative input never enters the loop and stays in B.
    /// </summary>
    public static string FormatFileSize(long bytes)
    {
        string[] sizeOrder = ["B", "KB", "MB", "GB", "TB"];
        double normalized = bytes;
        int sizeIndex;
        for (sizeIndex = 0; normalized >= 1024 && sizeIndex < sizeOrder.Length - 1; sizeIndex++, normalized /= 1024)
            ;
        return $"{normalized:0.##} {sizeOrder[sizeIndex]}";
    }
}
