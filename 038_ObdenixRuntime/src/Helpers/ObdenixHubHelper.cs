/*
 * Talks to an Obdenix Hub over HTTP. One method probes whether a Hub URL answers with the given
 * user group key, and the other uploads a file into a Hub folder as multipart form data. Both send
 * the key in a UserGroupKey header. The probe reports any problem as false, while the upload logs
 * the outcome instead of returning it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using HttpRequest = System.Net.Http.HttpRequestMessage;

namespace Obdenix.Runtime.Helpers;

internal static class ObdenixHubHelper
{
    internal static async Task<bool> CheckObdenixHubConnectionAsync(string url, string userGroupKey)
    {
        try
        {
            url = url.TrimEnd('/') + "/api/HubConnectionManager/GetHubInfo";
            using var request = new HttpRequest(HttpMethod.Get, url);
            request.Headers.Add("UserGroupKey", userGroupKey);

            // Each probe creates its own client, which is disposed when the method ends.
            using var httpClient = new HttpClient();
            using var response = await httpClient.SendAsync(request).ConfigureAwait(continueOnCapturedContext: false);

            if (response.StatusCode == HttpStatusCode.Unauthorized) // User group key not accepted
            {
                return false;
            }

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }

            // This is the template for DeserializeAnonymousType. Only the Errors list is inspected
            // afterwards.
            var jsonDefinition = new
            {
                Errors = new List<string>(),
                Result = new JObject(),
            };

            // Statuses other than 401 and 404, including server errors, reach this point. A body
            // that is not valid JSON, or that deserializes to null, throws and ends in the catch,
            // which returns false.
            var typedResponse =
                JsonConvert.DeserializeAnonymousType(
                    await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false)
                  , jsonDefinition)
                ?? throw new NullReferenceException("'output' is null");

            if (typedResponse.Errors is not null && typedResponse.Errors.Count > 0)
            {
                return false;
            }

            // A body with no Errors entry, or with an empty list, counts as a reachable Hub.
            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex);

            return false;
        }
    }

    internal static async Task SaveFile(byte[] file, string folder, string fileName, string username)
    {
        var url = RuntimeApplication.Current.ObdenixHubUrl.TrimEnd('/') + "/api/FileManager/Upload";
        fileName = fileName.CleanFileName();

        // A blank folder defaults to the Hub root.
        if (string.IsNullOrWhiteSpace(folder))
        {
            folder = "/";
        }

        using var multipartContent = new MultipartFormDataContent();
        var fileContent = new ByteArrayContent(file);
        fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        multipartContent.Add(fileContent, "file", fileName);
        multipartContent.Add(new StringContent(folder), "path");
        // Without a username the machine name is sent. The field is added only when the value left
        // after this fallback is not blank.
        username = username.IsNullOrEmpty() ? Environment.MachineName : username;
        if (!string.IsNullOrWhiteSpace(username))
        {
            multipartContent.Add(new StringContent(username), "username");
        }

        using var request = new HttpRequest(HttpMethod.Post, url) { Content = multipartContent };
        request.Headers.Add("UserGroupKey", RuntimeApplication.Current.ObdenixHubUserGroupKey);

        // Only sending the request and reading the response are guarded here. Failures at those
        // steps, and non-success statuses, are logged, and the caller gets no signal.
        try
        {
            using var response = await Common.Network.Http.HttpClientSingleton.Instance
                                             .SendProxyAwareAsync(request, CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);

            if (response.IsSuccessStatusCode)
            {
                Log.Info($"File '{fileName}' uploaded to Hub folder '{folder}' — HTTP {(int)response.StatusCode}: {responseContent}");
            }
            else
            {
                Log.Error($"Failed to upload file '{fileName}' to Hub folder '{folder}' — HTTP {(int)response.StatusCode}: {responseContent}");
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex);
        }
    }
}
