/*
 * Sends requests about a device's display, logs, variables, stored edge mapping and VLC player,
 * over one of two transports. When the device's main connection type is AzureServiceBus, a named
 * request goes through MessageBrokerService. Otherwise an HTTP request is built from GetBaseUri
 * plus a path, given the device's authorization header and sent through HttpClientSingleton. JSON
 * replies are read into the nested response classes, Newtonsoft types or a Devmode. The log
 * methods report failures as tuples carrying a message, while the stored-edge and VLC methods
 * throw. Two small helpers at the end check whether text is a hostname or an IP address.
 */
#nullable enable
using Obdenix.Common.AzureServiceBus.Exceptions;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Logging;
using Obdenix.Common.Network;
using Obdenix.Common.Network.Http;
using Obdenix.Common.Win32.Structs;
using Obdenix.Designer.AzureServiceBus;
using Obdenix.Designer.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using Obdenix.Designer.DataModels.Data.PBEdge;
using Obdenix.ExtensionKit;

#pragma warning disable 414, 3021, 8603, 8600, 8602
namespace Obdenix.Designer.Helpers {
    public static partial class DeviceHelper {

        #region JSON classes
        private class OsInfoResponse {
            public string? ComputerName { get; set; }
            public string? Language { get; set; }
            public string? OsEdition { get; set; }
            public string? OsEditionId { get; set; }
            public string? OsVersion { get; set; }
            public string? Platform { get; set; }
        }



        private class DeviceInfoResponse {
            public string? DeviceArchitecture { get; set; }
            public string? DeviceModel { get; set; }
        }

        /// <summary>
        /// LanConnected is a string while the other connection flags are bools, and
        /// TimeServerLocalTime is the only non-nullable string here.
        /// </summary>
        public class DeviceHealthInfoResponse {

            public bool WebServerRunning { get; set; }
            public bool RuntimeRunning { get; set; }
            public bool ManagementRunning { get; set; }
            public string? TimeServerName { get; set; }
            public string? LanConnected { get; set; }
            public bool InternetConnected { get; set; }
            public string? WifiConnectionName { get; set; }
            public bool CertificateValid { get; set; }
            public string TimeServerLocalTime { get; set; }

        }

        private class PackagesResponse {
            public IoTDevicePackageCollection? InstalledPackages { get; set; }
        }



        public class TimeserverResponse {
            public string Timeserver { get; set; }
            public string Timezone { get; set; }
            public bool State { get; set; }
            public string LocalTime { get; set; }
        }


        /// <summary>
        /// Current is the active setting and Resolutions lists the choices; each item holds its
        /// resolution as a single string.
        /// </summary>
        private class ResolutionResponse {
            public ResolutionItem Current { get; set; }
            public ResolutionItem[] Resolutions { get; set; }

            public class ResolutionItem {
                public string Resolution { get; set; }
            }
        }

        /// <summary>
        /// Inherits JsonResult's members, and adds the list of log names under Logs.
        /// </summary>
        private class LogFileListResponse : JsonResult {
            public List<string> Logs { get; set; }
        }
        #endregion






        /// <summary>
        /// Over the message broker, the "ApiGetDisplay" reply arrives as a JSON string and is
        /// parsed here. Over HTTP, RestHelper does the parsing. A null base URI is concatenated as
        /// an empty string, so the request would go to the bare "api/display".
        /// </summary>
        internal static async Task<Devmode> GetScreenResolutionAsync(ObdenixDevice device, CancellationToken cancellationToken) {
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus) {
                string messageResponse = await MessageBrokerService.SendRequestAsync<string>(device, "ApiGetDisplay", cancellationToken, null, null).ConfigureAwait(false);
                return JsonConvert.DeserializeObject<Devmode>(messageResponse);
            }

            var baseUriStr = ObdenixDeviceExtensions.GetBaseUri(device, false, false)?.ToString();
            var requestUri = baseUriStr + "api/display";
            var token = cancellationToken;
            var headerValue = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);
            var json = await Obdenix.Designer.Core.RestHelper
                .GetAsync<Devmode>(requestUri, null, null, token, true, authenticationHeaderValue: headerValue)
                .ConfigureAwait(false);
            return json;
        }

        /// <summary>
        /// The tuple holds entries, an error message, the total page count and file sizes per log
        /// source. Success leaves the message null. Failure leaves the entries and sizes null and
        /// the page count 0.
        /// </summary>
        internal static async Task<Tuple<IList<LogEntry>?, string?, int, Dictionary<LogSource, string>>> GetAllLogsAsync(ObdenixDevice device, LogPeriod logPeriod,
            IList<LogLevel> selectedLogLevels, LogSource source, int selectedPageSize, int pageNumber, CancellationToken cancellationToken) {
            string response;

            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus) {
                try {
                    // Enum values travel as ints on this path, while the HTTP path writes them
                    // into the query by name.
                    var parameters = new Dictionary<string, object> { { "logPeriod", (int)logPeriod }, { "logLevels", selectedLogLevels }, { "source", (int)source }, { "pageSize", selectedPageSize }, { "pageNumber", pageNumber } };
                    response = await MessageBrokerService.SendRequestAsync<string>(device, "WebApiGetAllLogs", cancellationToken, parameters).ConfigureAwait(false);
                } catch (CloudConnectionResultException ex) {
                    // A broker 404 maps to the same "NotFound" message as an HTTP 404, so callers
                    // test one string for both transports.
                    if (ex.StatusCode == HttpStatusCode.NotFound)
                        return new Tuple<IList<LogEntry>?, string?, int, Dictionary<LogSource, string>>(null, "NotFound", 0, null);

                    return new Tuple<IList<LogEntry>?, string?, int, Dictionary<LogSource, string>>(null, ex.Message, 0, null);
                } catch (Exception e) {
                    return new Tuple<IList<LogEntry>?, string?, int, Dictionary<LogSource, string>>(null, e.Message, 0, null);
                }
            } else {
                // Each level becomes its own repeated key. For example, levels 1 and 3 give
                // "logLevels=1&logLevels=3".
                var logLevels = string.Join("&", selectedLogLevels.Select(l => $"logLevels={(int)l}"));
                // logPeriod and source are interpolated by their enum names, e.g.
                // "source=WebServer", not as numbers.
                var requestUri = ObdenixDeviceExtensions.GetBaseUri(device, false, true)?.ToString() + $"api/webserver/logsall?logPeriod={logPeriod}&{logLevels}" +
                                 $"&source={source}&pageSize={selectedPageSize}&pageNumber={pageNumber}";

                using var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);
                var result = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);
                // The body is read before the status check so that an error reply's text is still
                // available below.
                response = await result.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!result.IsSuccessStatusCode) {
                    if (result.StatusCode == HttpStatusCode.NotFound)
                        return new Tuple<IList<LogEntry>?, string?, int, Dictionary<LogSource, string>>(null, "NotFound", 0, null);

                    string message;
                    try {
                        // A JSON body without "error" yields a null message. A body that is not a
                        // JSON object throws inside the try, so the raw text is used instead.
                        message = JsonConvert.DeserializeObject<JObject>(response)["error"]?.ToString();
                    } catch {
                        message = response;
                    }

                    return new Tuple<IList<LogEntry>?, string?, int, Dictionary<LogSource, string>>(null, message, 0, null);
                }
            }

            // The template only fixes the shape for DeserializeAnonymousType. The reply must carry
            // item1 (entries), item2 (page count) and item3 (sizes keyed by source text).
            var listAnon = new { item1 = new List<LogEntry>(), item2 = 0, item3 = new Dictionary<string, string>() };
            var data = JsonConvert.DeserializeAnonymousType(response, listAnon);
            var totalItems = data.item1;
            var totalPages = data.item2;
            // Size keys that Enum.TryParse rejects as a LogSource are dropped rather than failing
            // the whole call.
            var fileSizes = data.item3.Where(kvp => Enum.TryParse(typeof(LogSource), kvp.Key, out _)).ToDictionary(
                kvp => (LogSource)Enum.Parse(typeof(LogSource), kvp.Key),
                kvp => kvp.Value);
            return new Tuple<IList<LogEntry>?, string?, int, Dictionary<LogSource, string>>(totalItems, null, totalPages, fileSizes);
        }

        /// <summary>
        /// Returns (message, success). Success is (null, true). A failure carries the error text
        /// with false.
        /// </summary>
        internal static async Task<Tuple<string?, bool>> ClearLogsAsync(ObdenixDevice device, LogSource logSource, CancellationToken cancellationToken) {
            string? response = null;
            HttpResponseMessage result;

            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus) {
                try {
                    var parameters = new Dictionary<string, object> { { "logSource", (int)logSource } };
                    // Only the int value goes over the broker, so the source switch below applies
                    // only to HTTP.
                    await MessageBrokerService.SendRequestAsync(device, "WebApiDeleteLogs", cancellationToken, parameters).ConfigureAwait(false);
                } catch (Exception e) {
                    return new Tuple<string?, bool>(e.Message, false);
                }
            } else {
                // Each source has its own endpoint. Device uses the base URI built with a false
                // third argument; the other two use true. Any other value throws instead of
                // sending a request.
                var requestUri = logSource switch {
                    LogSource.Device => ObdenixDeviceExtensions.GetBaseUri(device, false, false)?.ToString() + "logs",
                    LogSource.WebServer => ObdenixDeviceExtensions.GetBaseUri(device, false, true)?.ToString() + "api/webserver/logs",
                    LogSource.Runtime => ObdenixDeviceExtensions.GetBaseUri(device, false, true)?.ToString() + "log",
                    _ => throw new ArgumentOutOfRangeException(nameof(logSource), logSource, null)
                };

                using var request = new HttpRequestMessage(HttpMethod.Delete, requestUri);
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);
                result = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);

                if (!result.IsSuccessStatusCode) {
                    response = await result.Content.ReadAsStringAsync().ConfigureAwait(false);
                    string message;
                    try {
                        // No null-conditional here, so a JSON body lacking "error" throws and the
                        // raw body becomes the message.
                        message = JsonConvert.DeserializeObject<JObject>(response)["error"].ToString();
                    } catch {
                        message = response;
                    }

                    return new Tuple<string?, bool>(message, false);
                }
            }

            return new Tuple<string?, bool>(null, true);
        }


        /// <summary>
        /// An already-cancelled token gives false rather than null. A non-success status gives
        /// null. Otherwise the body is read as a JSON boolean. The request goes over HTTP with no
        /// authorization header, whatever the connection type.
        /// </summary>
        public static async Task<bool?> GetChannelEncryptionInfoAsyn(ObdenixDevice device, CancellationToken cancellationToken) {
            if (cancellationToken.IsCancellationRequested)
                return false;

            var baseUriStr = ObdenixDeviceExtensions.GetBaseUri(device, false, SettingsHelper.ReadFullyDeny40404()).ToString();
            var requestUri = baseUriStr + "api/webserver/ChannelEncryptionInfo";
            using (var request = new HttpRequestMessage(HttpMethod.Get, requestUri)) {
                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false)) {
                    if (!response.IsSuccessStatusCode)
                        return null;
                    var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<bool>(result);
                }
            }
        }


        /// <summary>
        /// Always uses HTTP, whatever the connection type. Any status other than 200, including
        /// other 2xx codes, yields an empty string.
        /// </summary>
        internal static async Task<string> GetVariableValueAsync(ObdenixDevice device, string obdenixId, string varname, CancellationToken ct) {
            // Only varname is escaped; obdenixId goes into the query as given.
            using var request = new HttpRequestMessage(HttpMethod.Get, ObdenixDeviceExtensions.GetBaseUri(device, false)?.ToString() + "api/data?obdenixId=" + obdenixId +
                "&name=" + Uri.EscapeDataString(varname));
            request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(ct).ConfigureAwait(false);
            using var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, ct).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.OK) {
                var responseString = await response.Content.ReadAsStringAsync();
                var responseJson = JsonConvert.DeserializeObject<dynamic>(responseString);
                // Takes the value of the first property in ScalarData. For example, ScalarData
                // {"temp": 21.5} gives the token 21.5.
                var value = responseJson.ScalarData?.First?.Value;

                // A missing value and a JSON null both come back as "".
                if (value == null || value.Type == JTokenType.Null)
                    return "";

                // Strings are returned without JSON quotes. Numbers, booleans, objects and arrays
                // are serialized as indented JSON, so 21.5 becomes "21.5" and an object spans
                // several lines.
                if (value.Type == JTokenType.String)
                    return value.ToString();

                return JsonConvert.SerializeObject((object)value, Formatting.Indented);
            }

            return "";
        }

        /// <summary>
        /// Returns null when no stored mapping exists. Otherwise it maps each top-level JSON
        /// property name to a mapping collection.
        /// </summary>
        internal static async Task<Dictionary<string, ObdenixEdgeMappingInfoObjectCollection>?> GetStoredObdenixEdgeMappingAsync(ObdenixDevice device,
            string obdenixId, CancellationToken ct) {
            JObject response;

            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus) {
                using (var request = new HttpRequestMessage(HttpMethod.Get, ObdenixDeviceExtensions.GetBaseUri(device, false, false)?.ToString() + "api/storededge?obdenixId=" + obdenixId)) {
                    request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(ct).ConfigureAwait(false);

                    using (var result = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, ct).ConfigureAwait(false)) {
                        // Only 200 is read. Every other status means no mapping and returns null.
                        if (result.StatusCode == HttpStatusCode.OK) {
                            response = JObject.Parse(await result.Content.ReadAsStringAsync().ConfigureAwait(false));

                            // errorID is checked before error, so a body with FILENOTFOUND and an
                            // error message still returns null rather than throwing.
                            if (response.ContainsKey("errorID") && response.Value<string>("errorID").Equals("FILENOTFOUND"))
                                return null;
                            else if (response.ContainsKey("error"))
                                throw new MessageException(response.Value<string>("error"));
                        } else {
                            return null;
                        }
                    }
                }
            } else {
                var parameters = new Dictionary<string, object> { { "ObdenixId", obdenixId } };
                var data = await MessageBrokerService.SendRequestAsync<string>(device, "ApiGetStoredEdge", ct, parameters).ConfigureAwait(false);
                // The broker reply is parsed with no errorID or error checks.
                response = JObject.Parse(data);
            }

            // Both transports meet here. The object's properties become dictionary entries keyed
            // by property name.
            return response.ToObject<Dictionary<string, ObdenixEdgeMappingInfoObjectCollection>>();
        }

        /// <summary>
        /// Returns null for any connection type other than Http. On success, the raw body is
        /// returned as the version text, without JSON parsing.
        /// </summary>
        public static async Task<string?> CheckVlcPlayerVersionAsync(ObdenixDevice device, CancellationToken cancellationToken) {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.Http)
                return null;


            using (var request = new HttpRequestMessage(HttpMethod.Get, ObdenixDeviceExtensions.GetBaseUri(device, false, true)?.ToString() +
                "install/checkvlcplayerversion")) {
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);
                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false)) {
                    if (response.IsSuccessStatusCode)
                        return await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    // A 401 gets its own exception type so callers can tell a login problem from
                    // other failures.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                        throw new IoTDeviceUnauthorizedException();

                    var message = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!message.IsNullOrWhiteSpace())
                        throw new MessageException(message);

                    // Used when the error body is empty or whitespace. It puts the HTTP status
                    // into a localized generic message.
                    throw new MessageException(ResourcesHelper.GetValue("General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
                }
            }
        }

        /// <summary>
        /// Zips the local libvlc folder and uploads it to the device. Does nothing unless the
        /// connection type is Http.
        /// </summary>
        public static async Task InstallVlcPlayerAsync(ObdenixDevice device, bool clearZipFile, CancellationToken cancellationToken) {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.Http)
                return;

            var currentFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libvlc");

            // Development scenario
            if (!Directory.Exists(currentFolder)) {
                currentFolder = null;
                // Walks from the base directory up through each parent, so the nearest
                // ExternalAssemblies\libvlc wins.
                for (var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); folder != null; folder = folder.Parent) {
                    var packageFolder = Path.Combine(folder.FullName, "ExternalAssemblies");
                    // An ExternalAssemblies folder without libvlc does not stop the search; the
                    // walk goes on to the next parent.
                    if (Directory.Exists(packageFolder)) {
                        var subFolder = Path.Combine(packageFolder, "libvlc");
                        if (Directory.Exists(subFolder)) {
                            currentFolder = subFolder;
                            break;
                        }
                    }
                }
            }

            // currentFolder is still null here when neither the side-by-side folder nor any
            // ancestor folder was found.
            if (currentFolder.IsNullOrWhiteSpace())
                throw new Exception("Could not find libvlc folder.");

            // The fixed temp name lets later calls reuse one zip instead of compressing the folder
            // each time.
            var zipPath = Path.Combine(Path.GetTempPath(), "libvlc.zip");

            // A zip younger than one day is reused even if libvlc has changed since. An older one
            // is deleted first, because ZipFile.CreateFromDirectory throws when the target file
            // already exists.
            if (!File.Exists(zipPath) || File.GetLastWriteTime(zipPath) < DateTime.Now.AddDays(-1)) {
                // Recreate zip file if it does not exist or is older than one day
                if (File.Exists(zipPath))
                    File.Delete(zipPath);

                ZipFile.CreateFromDirectory(currentFolder, zipPath);
            }

            using var req = new HttpRequestMessage(HttpMethod.Put, new Uri(ObdenixDeviceExtensions.GetBaseUri(device, false, true)?.ToString() + "install/Installvlcplayer")) {
                //Add the zip file as content to the request. The content is passed as multipart data to the webserver 
                Content = new MultipartFormDataContent {
                    { new StreamContent(File.OpenRead(zipPath)), "file", "libvlc.zip" }
                }
            };

            req.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);
            // The file stream opened for the content belongs to the request and is released when
            // req is disposed at the end of the method.
            using var response = await HttpClientSingleton.Instance.SendAsync(req, cancellationToken).ConfigureAwait(false);

            // On failure the zip is kept in temp, so a retry within a day skips compression.
            if (!response.IsSuccessStatusCode) {
                //Show detailed information what the problem was
                var message = await response.Content.ReadAsStringAsync();
                throw new Exception("Failed to install VLC player: " + message);
            }

            if (clearZipFile && File.Exists(zipPath)) {
                // The content stream holds the zip open, and File.OpenRead only shares it for
                // reading. The content must be disposed before the delete can succeed.
                req.Content?.Dispose();
                File.Delete(zipPath);
            }
        }

        internal static bool IsHostname(string text) {
            return NetworkIdentifierHelper.IsValidHostname(text);
        }

        /// <summary>
        /// When the hostname check passes, the method returns true and ipAddress stays null. IP
        /// parsing is tried only when that check fails, so a null address does not mean the result
        /// is false.
        /// </summary>
        internal static bool IsHostnameOrIpAddress(string text, out IPAddress? ipAddress) {
            ipAddress = null;

            if (NetworkIdentifierHelper.IsValidHostname(text))
                return true;

            return IPAddress.TryParse(text, out ipAddress!);
        }
    }
}
#pragma warning restore 414, 3021, 8603, 8600, 8602
