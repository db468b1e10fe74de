using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.AzureServiceBus.Models;
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Logging;
using Obdenix.Common.Network.Http;
using Obdenix.Designer.AzureServiceBus;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.Core.Versioning;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Core.Edge;
using Obdenix.Designer.RestClient;
using Obdenix.Designer.RestClient.Models;
using Obdenix.Designer.ViewModels.ManageEdge;
using Obdenix.Designer.Views.Administration.ManageEdgeViews;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    ///     A simple helper for querying umbrella and device information.
    /// </summary>
    internal static class EdgeHelper
    {
        /// <summary>
        /// Win32 call that asks the IP helper library which local interface index the system would
        /// use to reach destAddr. A return value of 0 means success and bestIfIndex is then valid;
        /// any other value is an error code. Within this class CheckPingForGatewayAsync is its
        /// caller and passes an IPv4 address packed into a UInt32.
        /// </summary>
        [DllImport("iphlpapi.dll", CharSet = CharSet.Auto)]
        private static extern int GetBestInterface(UInt32 destAddr, out UInt32 bestIfIndex);
        
        /// <summary>
        /// Maps the device-reported type text to ObdenixEdgeType by exact, case-sensitive
        /// comparison: "Obdenix Edge Adc" gives EdgeAdc, "Obdenix Edge v1" gives Edge1, and any
        /// other text, including null or a different casing such as "obdenix edge v1", falls to the
        /// default and gives Unknown. GetEdge1NetworkIdentifiersAsync calls it only when the
        /// hostname reply carries a "type" field.
        /// </summary>
        public static ObdenixEdgeType ParseEdgeType(string typeString)
        {
            switch (typeString)
            {
                case "Obdenix Edge Adc":
                    return ObdenixEdgeType.EdgeAdc;
                case "Obdenix Edge v1":
                    return ObdenixEdgeType.Edge1;
                default:
                    return ObdenixEdgeType.Unknown;
            }
        }

        #region Logs

        /// <summary>
        /// Collects Edge1 log entries in three stages: resolve the package full name, list the file
        /// names in that package's LocalState\Logs folder, then download and parse each file from
        /// port 8080. An empty package name or an empty file list ends early with an empty list
        /// instead of an error, so an empty result covers both a missing package and an empty log
        /// folder.
        /// </summary>
        internal static async Task<IList<LogEntry>> GetEdge1LogsAsync(string address, string username, string password, CancellationToken ct)
        {
            var result = new List<LogEntry>();

            var edgePackageFullName = await GetEdge1EdgePackageFullNameAsync(address, username, password, ct).ConfigureAwait(false);
            if (string.IsNullOrEmpty(edgePackageFullName))
                return result;

            var fileNames = await GetEdge1LogFilesAsync(address, username, password, edgePackageFullName, ct).ConfigureAwait(false);

            if (!fileNames.Any())
                return result;

            foreach (var file in fileNames)
            {
                // The path parameter is the URL-encoded form of \LocalState\Logs, %5C being a
                // backslash; file is a name exactly as GetEdge1LogFilesAsync listed it.
                var logFileUrl = $"/api/filesystem/apps/file?knownfolderid=LocalAppData&filename={file}&packagefullname={edgePackageFullName}&path=%5CLocalState%5CLogs&_=1666871851514";

                using (var logFileRequest = new HttpRequestMessage(HttpMethod.Get, "http://" + address + ":8080" + logFileUrl))
                {
                    // The Basic credential is the Base64 text of "username:password" produced by
                    // CryptoHelper.StringToBase64; every request in this region sets it again
                    // because each HttpRequestMessage is new.
                    logFileRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic", CryptoHelper.StringToBase64(username + ":" + password));

                    var logFileResponse = await HttpClientSingleton.Instance.SendProxyAwareAsync(logFileRequest, ct).ConfigureAwait(false);

                    // A file that cannot be fetched is skipped, so one failing file does not lose
                    // the entries already collected from the others.
                    if (!logFileResponse.IsSuccessStatusCode)
                        continue;

                    var content = await logFileResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // Entries are appended file by file in the order of the listing; no sorting by
                    // timestamp happens here.
                    result.AddRange(ParseEdge1LogFileContent(content));
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes every file in the Edge1 log folder and reports whether the folder is empty
        /// afterwards. It returns false when the package cannot be resolved, true at once when
        /// nothing is listed, and otherwise the outcome of a fresh listing made after all DELETE
        /// requests finished, so the result is decided by what the device still lists and not by
        /// the individual DELETE responses.
        /// </summary>
        internal static async Task<bool> DeleteEdge1LogFilesAsnyc(string address, string username, string password, CancellationToken ct)
        {
            var edgePackageFullName = await GetEdge1EdgePackageFullNameAsync(address, username, password, ct).ConfigureAwait(false);
            if (string.IsNullOrEmpty(edgePackageFullName))
                return false;

            var fileNames = await GetEdge1LogFilesAsync(address, username, password, edgePackageFullName, ct).ConfigureAwait(false);

            if (!fileNames.Any())
                return true;

            // requestCount indexes both arrays in step and equals fileNames.Count after the loop.
            // Example: for the files a.log and b.log the requests are stored at 0 and 1 and their
            // send tasks at the same indexes.
            var requestCount = 0;


            // The requests are kept in an array so the finally block can dispose them only after
            // all sends are done; disposing inside the loop would release each request while its
            // send might still be running.
            var requestMessages = new HttpRequestMessage[fileNames.Count];

            try
            {
                var dtasks = new Task[fileNames.Count];

                foreach (var file in fileNames)
                {
                    var url = $"/api/filesystem/apps/file?knownfolderid=LocalAppData&filename={file}&packagefullname={edgePackageFullName}&path=%5CLocalState%5CLogs";

                    var requestMessage = new HttpRequestMessage(HttpMethod.Delete, "http://" + address + ":8080" + url);
                    requestMessages[requestCount] = requestMessage;
                    requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Basic", CryptoHelper.StringToBase64(username + ":" + password));

                    dtasks[requestCount++] = HttpClientSingleton.Instance.SendProxyAwareAsync(requestMessage, ct);
                }

                // All DELETEs run concurrently; WhenAll waits for every one and rethrows if any
                // send task faulted, and the finally block still disposes the requests in that
                // case.
                await Task.WhenAll(dtasks.ToList()).ConfigureAwait(false);

                // Listing again is what decides the result: true only when the folder now reports
                // no Items.
                var remainingFiles = await GetEdge1LogFilesAsync(address, username, password, edgePackageFullName, ct).ConfigureAwait(false);
                return !remainingFiles.Any();
            }
            finally
            {
                // Slots stay null if the loop stopped before filling them, hence the
                // null-conditional Dispose.
                foreach (var req in requestMessages)
                    req?.Dispose();
            }
        }

        /// <summary>
        /// Turns Edge1 log text into entries. A header line has the form
        /// "&lt;timestamp&gt;|&lt;level&gt;|&lt;message&gt;": it starts a new entry with the parsed
        /// timestamp, the level name trimmed of spaces and parsed as a LogLevel, and the message
        /// text. Every other line is appended to the current message after a CRLF. Example: a
        /// header ending in "|Start" followed by the line "  at X" yields one entry whose message
        /// is "Start\r\n  at X".
        /// </summary>
        private static IList<LogEntry> ParseEdge1LogFileContent(string content)
        {
            var loglist = new List<LogEntry>();

            // Removing '\r' first lets the split on '\n' handle both CRLF and LF files without
            // leaving a carriage return at the end of each line.
            content = content.Replace("\r", "");
            var lines = content.Split('\n');
            // Placeholder entry whose Created stays DateTime.MinValue: continuation lines that
            // come before the first header collect in it and are then dropped by the Created
            // checks below.
            LogEntry entry = new LogEntry();
            foreach (var line in lines)
            {
                var parts = line.Split('|');
                // A header needs exactly three '|' parts and a parseable first part; a message
                // that itself contains '|' gives four parts and the line is treated as a
                // continuation instead.
                if (parts.Length == 3 && DateTime.TryParse(parts[0], out DateTime ts))
                {
                    // The previous entry is only emitted once the next header is seen, because
                    // continuation lines may still follow it.
                    if (entry.Created != DateTime.MinValue)
                        loglist.Add(entry);

                    entry = new LogEntry();
                    entry.Created = ts;
                    // Enum.Parse is case-sensitive here and throws for a name that is not a
                    // LogLevel member, which ends the parse of this file with an exception.
                    entry.Level = (LogLevel)Enum.Parse(typeof(LogLevel), parts[1].Trim(' '));
                    entry.Message = parts[2];
                }
                else
                {
                    // The empty string produced by a trailing newline also lands here, so the last
                    // message of a file that ends in a newline gets a trailing CRLF.
                    entry.Message += "\r\n" + line;
                }
            }

            // Emits the last entry, which no following header would emit.
            if (entry.Created != DateTime.MinValue)
                loglist.Add(entry);

            return loglist;
        }

        /// <summary>
        /// Lists the log file names by reading the "Id" of each element of the reply's "Items"
        /// array, in array order. A non-success status or a missing or non-array "Items" gives an
        /// empty list; a body that is not a JSON object makes JObject.Parse throw.
        /// </summary>
        private static async Task<List<string>> GetEdge1LogFilesAsync(string address, string username, string password, string edgePackageFullName, CancellationToken ct)
        {
            var logNames = new List<string>();
            var url = "/api/filesystem/apps/files?knownfolderid=LocalAppData&packagefullname=" + edgePackageFullName + "&path=%5CLocalState%5CLogs&_=1666871851514";

            using (var folderRequest = new HttpRequestMessage(HttpMethod.Get, "http://" + address + ":8080" + url))
            {
                folderRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic", CryptoHelper.StringToBase64(username + ":" + password));

                using (var folderResponse = await HttpClientSingleton.Instance.SendProxyAwareAsync(folderRequest, ct).ConfigureAwait(false))
                {
                    if (!folderResponse.IsSuccessStatusCode)
                        return logNames;

                    var content = await folderResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var jsonObject = JObject.Parse(content);

                    if (!(jsonObject["Items"] is JArray logFiles))
                        return logNames;

                    foreach (var item in logFiles)
                        logNames.Add(item.Value<string>("Id"));

                    return logNames;
                }
            }
        }

        /// <summary>
        /// Returns the PackageFullName of the first installed package whose PackageDisplayName is
        /// exactly "PBEdge" (ordinal, case-sensitive). A non-success status, no InstalledPackages
        /// array, no match or a missing PackageFullName all yield string.Empty, which both log
        /// methods above treat as the signal to stop.
        /// </summary>
        private static async Task<string> GetEdge1EdgePackageFullNameAsync(string address, string username, string password, CancellationToken ct)
        {
            using (var packageRequest = new HttpRequestMessage(HttpMethod.Get, "http://" + address + ":8080/api/app/packagemanager/packages?_=1667392111712"))
            {
                packageRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic", CryptoHelper.StringToBase64(username + ":" + password));

                using (var packageResponse = await HttpClientSingleton.Instance.SendProxyAwareAsync(packageRequest, ct).ConfigureAwait(false))
                {
                    if (!packageResponse.IsSuccessStatusCode)
                        return string.Empty;

                    var content = await packageResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

                    if (JObject.Parse(content)["InstalledPackages"] is JArray packages)
                    {
                        foreach (var package in packages)
                        {
                            if ((package.Value<string>("PackageDisplayName") ?? string.Empty).Equals("PBEdge"))
                                return package.Value<string>("PackageFullName") ?? string.Empty;
                        }
                    }

                    return string.Empty;
                }
            }
        }

        #endregion

        /// <summary>
        /// Retrieve logs from a Obdenix Edge.
        /// The logs are retrieved via HTTP or Service Bus.
        /// </summary>
        public static async Task<Tuple<Dictionary<EdgeServiceTypes, IList<LogEntry>>, string>> GetLogsAsync(
            ObdenixEdgeDevice device, LogPeriod logPeriod, EdgeServiceTypes logSource,
            CancellationToken cancellationToken)
        {
            // Returns either (logs, null) or (null, error message). Over Service Bus it sends
            // "getLogs" with logPeriod and serviceTypes as arguments; every other connection type
            // takes the HTTP branch against /logs on port 40404.
            string jsonResult;
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                var argList = new Dictionary<string, object>
                {
                    { "logPeriod", logPeriod },
                    { "serviceTypes", logSource }
                };
                // The reply is turned into text with ToString and parsed below exactly like the
                // HTTP body, so both branches rely on the same JSON shape.
                jsonResult = (await MessageBrokerService.SendRequestAsync(device, "getLogs", cancellationToken, argList)
                    .ConfigureAwait(false)).ToString();
            }
            else
            {
                var urlString = "http://" + device.Identifier;
                var serviceTypesParameter = (int)logSource;
                // logPeriod is inserted in its ToString form while serviceTypes is sent as the
                // integer value of logSource, so an enum value of 2 becomes serviceTypes=2.
                urlString += $":{40404}/logs?logPeriod={logPeriod}&serviceTypes={serviceTypesParameter}";

                using (var request = new HttpRequestMessage(HttpMethod.Get, urlString))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic",  CryptoHelper.StringToBase64(device.Username + ":" + device.Password));

                    var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);
                    // The body is read before the status check; on failure HandleErrorAsync reads
                    // it to pick out the "error" text, and for a 401 it throws
                    // IoTDeviceUnauthorizedException instead of returning.
                    jsonResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        var errorMessage = await HandleErrorAsync(response).ConfigureAwait(false);
                        return new Tuple<Dictionary<EdgeServiceTypes, IList<LogEntry>>, string>(null, errorMessage);
                    }
                }
            }

            var jsonObject = JObject.Parse(jsonResult);
            var result = new Dictionary<EdgeServiceTypes, IList<LogEntry>>();

            // Each of the three arrays is optional and only those present as JSON arrays get a
            // dictionary key. Example: a reply holding only "webServiceLogs" yields a dictionary
            // with the single key WebService.
            if (jsonObject.ContainsKey("webServiceLogs") &&
                jsonObject["webServiceLogs"] is JArray webServiceLogs)
            {
                result.Add(EdgeServiceTypes.WebService, webServiceLogs.ToObject<IList<LogEntry>>());
            }

            if (jsonObject.ContainsKey("managementServiceLogs") &&
                jsonObject["managementServiceLogs"] is JArray managementServiceLogs)
            {
                result.Add(EdgeServiceTypes.ManagementService, managementServiceLogs.ToObject<IList<LogEntry>>());
            }

            if (jsonObject.ContainsKey("edgeServiceLogs") &&
                jsonObject["edgeServiceLogs"] is JArray edgeServiceLogs)
            {
                result.Add(EdgeServiceTypes.EdgeService, edgeServiceLogs.ToObject<IList<LogEntry>>());
            }

            return new Tuple<Dictionary<EdgeServiceTypes, IList<LogEntry>>, string>(result, null);
        }

        /// <summary>
        /// Deletes the logs of the given services. Over Service Bus it sends "deleteLogs" and does
        /// not inspect the reply; any other connection type sends DELETE /logs, throwing
        /// IoTDeviceUnauthorizedException for 401 and an Exception carrying HandleErrorAsync's text
        /// for other failures.
        /// </summary>
        internal static async Task ClearLogs(ObdenixEdgeDevice device, EdgeServiceTypes logSource,
            CancellationToken cancellationToken)
        {
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                var argList = new Dictionary<string, object>
                {
                    { "serviceTypes", logSource }
                };
                await MessageBrokerService.SendRequestAsync(device, "deleteLogs", cancellationToken, argList)
                    .ConfigureAwait(false);
            }
            else
            {
                var urlString = "http://" + device.Identifier;

                // Here serviceTypes is written in the enum's ToString form, whereas GetLogsAsync
                // sends the integer value.
                urlString += $":{40404}/logs?serviceTypes={logSource}";

                using (var request = new HttpRequestMessage(HttpMethod.Delete, urlString))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic",  CryptoHelper.StringToBase64(device.Username + ":" + device.Password));

                    var result = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);

                    if (result.StatusCode == HttpStatusCode.Unauthorized)
                        throw new IoTDeviceUnauthorizedException();
                    if (!result.IsSuccessStatusCode)
                        throw new Exception(await HandleErrorAsync(result).ConfigureAwait(false));
                }
            }
        }

        /// <summary>
        /// Retrieves the device information of a Obdenix Edge.
        /// </summary>
        public static async Task<ObdenixEdgeDescription> GetEdgeInfoAsync(ObdenixEdgeDevice device, bool? useIpAddress, CancellationToken cancellationToken, bool throwUnauthorized = false, bool useServiceBus = false)
        {
            // useIpAddress selects the address: null keeps device.Identifier, true uses
            // device.IPAddress and false uses device.Name.
            string address = device.Identifier;
            if (useIpAddress == true)
                address = device.IPAddress;
            else if (useIpAddress == false)
            {
                address = device.Name;
            }

            // Edge1 has no single info endpoint, so its description is built from two requests,
            // hostname first and version second. Over Service Bus an Edge1 is not queried and null
            // is returned.
            if (device.EdgeType == ObdenixEdgeType.Edge1)
            {
                if (useServiceBus)
                    return null;

                var description = new ObdenixEdgeDescription();

                var edgeInfo = await GetEdge1NetworkIdentifiersAsync(address, device.Username, device.Password, cancellationToken, throwUnauthorized)
                    .ConfigureAwait(false);
                // A null hostname result (a failure that did not throw) stops before the version
                // request is made.
                if (edgeInfo == null)
                    return null;

                var version = await RetrieveEdge1VersionAsync(address, device.Username, device.Password, cancellationToken, throwUnauthorized)
                    .ConfigureAwait(false);

                // HostName and EdgeId both receive the hostname, and only these three properties
                // are filled for Edge1; a failed version request leaves EdgeServiceVersion as
                // string.Empty.
                description.HostName = edgeInfo.Hostname;
                description.EdgeId = edgeInfo.Hostname;
                description.EdgeServiceVersion = version;
                return description;
            }

            if (!useServiceBus)
            {
                // address ?? device.Identifier falls back when the chosen IPAddress or Name is
                // null. Newer devices answer /management/info, whose body
                // ObdenixEdgeDescription.ParseAsync reads.
                using (var request = new HttpRequestMessage(HttpMethod.Get, $"http://{address ?? device.Identifier}:{40404}/management/info"))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic",  Convert.ToBase64String(Encoding.UTF8.GetBytes(device.Username + ":" + device.Password)));
                    using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            return await ObdenixEdgeDescription.ParseAsync(response).ConfigureAwait(false);
                        }

                        // A 401 only throws when the caller asked for it; every other failure, and
                        // a 401 without throwUnauthorized, falls through to the final return null.
                        if (throwUnauthorized && response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            throw new IoTDeviceUnauthorizedException();
                        }
                    }
                }
            }
            else
            {
                // Over Service Bus a null reply counts as malformed and throws MessageException;
                // any non-null text is deserialized through JsonHelper.DeserializeResult.
                var jsonResult = await MessageBrokerService.SendRequestAsync(device, "getInfo", cancellationToken).ConfigureAwait(false);

                if (jsonResult != null)
                    return JsonHelper.DeserializeResult<ObdenixEdgeDescription>(jsonResult);

                throw new MessageException(ResourcesHelper.GetValue("EdgeHelper_CloudResponseMalformedEdgeInfoCouldNotBeFetched"));
            }

            return null;
        }

        /// <summary>
        /// Retrieves the hostname for the Obdenix Edge Version 1.
        /// </summary>
        /// <param name="address">The ip address or hostname to identify the Obdenix Edge</param>
        /// <param name="cancellationToken">A cancellation token for the http request</param>
        /// <param name="throwUnauthorized">Flag to interpret a 401 - Unauthorized response as an exception or as a valid result</param>
        public static async Task<EdgeInformation> GetEdge1NetworkIdentifiersAsync(string address, string username, string password, CancellationToken cancellationToken, bool throwUnauthorized = true)
        {

            // Reads /management/hostname on port 40404 and returns hostname, ip and type from the
            // JSON. Without a "type" field the type defaults to Edge1; with one it is mapped by
            // ParseEdgeType, so unrecognised text gives Unknown. A 401 throws only when
            // throwUnauthorized is set (default true here, while GetEdgeInfoAsync passes its own
            // default false); every other failure returns null.
            using (var request = new HttpRequestMessage(HttpMethod.Get, $"http://{address}:{40404}/management/hostname"))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", CryptoHelper.StringToBase64(username + ":" + password));

                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        var hostnameInfo = JObject.Parse(jsonResult);
                        ObdenixEdgeType edgeType = ObdenixEdgeType.Edge1;

                        if (hostnameInfo.ContainsKey("type"))
                        {
                            edgeType = ParseEdgeType(hostnameInfo.Value<string>("type"));
                        }

                        return new EdgeInformation(hostnameInfo.Value<string>("hostname"), hostnameInfo.Value<string>("ip"), edgeType);
                    }

                    if (response.StatusCode == HttpStatusCode.Unauthorized && throwUnauthorized)
                    {
                        throw new IoTDeviceUnauthorizedException();
                    }
                    return null;
                }
            }
        }

        private static async Task<string> RetrieveEdge1VersionAsync(string address, string username, string password, CancellationToken cancellationToken, bool throwUnauthorized = true)
        {
            // The request is first built with the bare address and its RequestUri is replaced
            // before sending, so only the absolute URI on the next lines is used.
            using (var request = new HttpRequestMessage(HttpMethod.Get, address))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password)));
                request.RequestUri = new Uri($"http://{address}:{40404}/management/edgeVersion");

                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        var versionInfo = JObject.Parse(jsonResult);
                        return versionInfo.Value<string>("version");
                    }

                    if (response.StatusCode == HttpStatusCode.Unauthorized && throwUnauthorized)
                    {
                        throw new IoTDeviceUnauthorizedException();
                    }

                    // A failure that did not throw is written to the error log with its status and
                    // any body text, and the method then returns string.Empty instead of throwing;
                    // GetEdgeInfoAsync stores that empty string as the version.
                    var message = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var messageSuffix = string.IsNullOrEmpty(message) ? string.Empty : "\r\nMessage: " + message;
                    LogHelper.Error($"{nameof(EdgeHelper)}/{nameof(RetrieveEdge1VersionAsync)}: Response failed with status {response.StatusCode}{messageSuffix}");
                }
            }

            return string.Empty;
        }

        /// <summary>
        ///     This method allows for setting the name of the device with the given identifier to the one provided.
        /// </summary>
        /// <param name="newName">The new name for the device</param>
        /// <param name="cancellationToken">A cancellation token used for the request</param>
        public static async Task SetDeviceNameAsync(ObdenixEdgeDevice device, string newName, CancellationToken cancellationToken)
        {
            // Http devices get PUT /management/edgename with the JSON body {"newdevicename":
            // newName}. HandleErrorAsync returns an empty string only for a success status, so any
            // non-empty text becomes an Exception, and a 401 already surfaces from
            // HandleErrorAsync as IoTDeviceUnauthorizedException.
            string address = device.Identifier;
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Http)
            {
                try
                {
                    using (var request = new HttpRequestMessage(HttpMethod.Put, $"http://{address}:{40404}/management/edgename"))
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", CryptoHelper.StringToBase64(device.Username + ":" + device.Password));

                        var requestBody = new JObject { { "newdevicename", newName } };
                        request.Content = new StringContent(requestBody.ToString());
                        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                        using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                        {
                            var result = await HandleErrorAsync(response).ConfigureAwait(false);
                            if (!string.IsNullOrEmpty(result))
                            {
                                throw new Exception(result);
                            }
                        }
                    }
                }
                catch (UnauthorizedRequestException)
                {
                    // An UnauthorizedRequestException raised during the request is rethrown as
                    // IoTDeviceUnauthorizedException, so callers handle a single unauthorized
                    // type.
                    throw new IoTDeviceUnauthorizedException();
                }
            }
            else if (device.EdgeType == ObdenixEdgeType.EdgeAdc && device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // Over Service Bus a rename is only sent for EdgeAdc, as a "setHostname" request;
                // every other combination, such as Edge1 over Service Bus or an unknown connection
                // type, ends in the MessageException below.
                var argList = new Dictionary<string, object>
                {
                    { "newdevicename", newName }
                };
                await MessageBrokerService.SendRequestAsync(device, "setHostname", cancellationToken, argList).ConfigureAwait(false);
            }
            else
            {
                throw new MessageException(ResourcesHelper.GetValue("EdgeHelper_ObdenixEdgeVersion1DoesNotSupportCloudRequests"));
            }
        }

        /// <summary>
        ///     Gets whether the boost mode of the INway is on or off.
        /// </summary>
        /// <param name="ct">A cancellation token used for the request</param>
        /// <returns>True iff boost is currently activated</returns>
        internal static async Task<bool?> GetBoostEnabledAsync(ObdenixEdgeDevice device, CancellationToken ct)
        {
            // Both branches deliver the same JSON text and the flag is read from its
            // "VccBoostEnabled" field. Unknown connection types return null instead of false,
            // which is why the result is bool?.
            string jsonResult;
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Http)
            {
                var url = $"http://{device.Identifier}:{40404}/management/boostenabled";
                using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic",  CryptoHelper.StringToBase64(device.Username + ":" + device.Password));
                    var result = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, ct).ConfigureAwait(false);

                    // HandleErrorAsync doubles as the success test: it returns an empty string
                    // only for a success status, throws for 401, and otherwise returns the
                    // device's error text.
                    var errorMessage = await HandleErrorAsync(result).ConfigureAwait(false);
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        throw new Exception(errorMessage);
                    }

                    jsonResult = await result.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
            else if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                jsonResult = await MessageBrokerService.SendRequestAsync(device, "getBoostStatus", ct).ConfigureAwait(false);
            }
            else
            {
                return null;
            }

            var jsonObject = JObject.Parse(jsonResult);
            return jsonObject.Value<bool>("VccBoostEnabled");
        }

        /// <summary>
        ///     Sets the boost mode of the INwayon or off.
        /// </summary>
        /// <param name="ct">A cancellation token used for the request</param>
        /// <returns>True iff boost is currently activated</returns>
        internal static async Task<bool?> SetBoostEnabledAsync(bool enable, ObdenixEdgeDevice device, CancellationToken ct)
        {
            // Enabling is PUT and disabling is DELETE on the same /management/boostenabled
            // resource; over Service Bus the choice is between "enableBoost" and "disableBoost".
            // The reply is parsed for VccBoostEnabled, so the returned value is the state the
            // device reports after the call, not the value that was requested.
            string jsonResult;
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Http)
            {
                var url = $"http://{device.Identifier}:{40404}/management/boostenabled";
                using (var request = new HttpRequestMessage(enable ? HttpMethod.Put : HttpMethod.Delete, url))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic",  CryptoHelper.StringToBase64(device.Username + ":" + device.Password));
                    var result = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, ct).ConfigureAwait(false);

                    var errorMessage = await HandleErrorAsync(result).ConfigureAwait(false);
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        throw new Exception(errorMessage);
                    }

                    jsonResult = await result.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
            else if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                var serviceName = enable ? "enableBoost" : "disableBoost";
                jsonResult = await MessageBrokerService.SendRequestAsync(device, serviceName, ct).ConfigureAwait(false);
            }
            else
            {
                return null;
            }
            var jsonObject = JObject.Parse(jsonResult);
            return jsonObject.Value<bool>("VccBoostEnabled");
        }

        /// <summary>
        /// Queries the current port mapping from the device
        /// </summary>
        /// <param name="port">Specify the port index for which you want to query the port mapping - indices going from 0 to 3, corresponding to Obdenix port 1-4!</param>
        /// <param name="ct">the cancellation token used for requests</param>
        internal static async Task<EdgePortMappingEntryCollectionInfo> GetPortMappingAsync(
            ObdenixEdgeDevice device,
            DataPort port, CancellationToken ct)
        {
            // DataPort indices 0 to 3 map to device ports 1 to 4; for example index 2 gives
            // portNumber 3 and the path /portmapping/3.
            var portNumber = (int)port + 1;
            string json;
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Http)
            {
                var url = $"http://{device.Identifier}:{40404}/portmapping/{portNumber}";

                // An out-of-range port returns an empty collection without any request on HTTP,
                // whereas the Service Bus branch forwards portNum without this check.
                if (portNumber < 1 || portNumber > 4)
                {
                    return new EdgePortMappingEntryCollectionInfo();
                }

                using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic",  CryptoHelper.StringToBase64(device.Username + ":" + device.Password));
                    var result = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, ct).ConfigureAwait(false);

                    var errorMessage = await HandleErrorAsync(result).ConfigureAwait(false);
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        throw new Exception(errorMessage);
                    }

                    json = await result.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
            else if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                var argList = new Dictionary<string, object>
                {
                    { "portNum", portNumber }
                };
                json = await MessageBrokerService.SendRequestAsync(device, "getPortMapping", ct, argList).ConfigureAwait(false);
            }
            else
            {
                return new EdgePortMappingEntryCollectionInfo();
            }

            // Both branches hand the raw JSON to EdgePortMappingEntryCollectionInfo.FromJson.
            return EdgePortMappingEntryCollectionInfo.FromJson(json);
        }

        /// <summary>
        /// Sets the port mapping on the device; a null mapping removes it
        /// </summary>
        /// <param name="port">Specify the port index for which you want to set the port mapping - indices going from 0 to 3, corresponding to Obdenix port 1-4!</param>
        /// <param name="ct">the cancellation token used for requests</param>
        internal static async Task SetPortMappingAsync(ObdenixEdgeDevice device,
            DataPort port,
            EdgePortMappingEntryCollectionInfo portMapping, CancellationToken ct)
        {
            // portMappingJson is computed once and is null when portMapping is null; that selects
            // DELETE over HTTP and is sent as a null "portMapping" argument over Service Bus.
            var portNumber = (int)port + 1;
            var portMappingJson = portMapping?.ToJson();
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Http)
            {
                var url = $"http://{device.Identifier}:{40404}/portmapping/{portNumber}";
                // Unlike the getter, an out-of-range port here raises ArgumentException, before
                // any request is built.
                if (portNumber < 1 || portNumber > 4)
                {
                    throw new ArgumentException(ResourcesHelper.GetValue("EdgeHelper_PortNumberMustBeBetween1And4"));
                }
                // The request is created in one of two forms and then owned by the using block,
                // which disposes it after the send.
                HttpRequestMessage request;
                if (portMapping == null)
                {
                    request = new HttpRequestMessage(HttpMethod.Delete, url);
                }
                else
                {
                    request = new HttpRequestMessage(HttpMethod.Put, url);
                }
                using (request)
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic",  CryptoHelper.StringToBase64(device.Username + ":" + device.Password));

                    if (portMapping != null)
                    {
                        request.Content = new StringContent(portMappingJson);
                        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                    }

                    var result = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, ct).ConfigureAwait(false);

                    var errorMessage = await HandleErrorAsync(result).ConfigureAwait(false);
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        throw new Exception(errorMessage);
                    }
                }
            }
            else if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // Over Service Bus the port number and the JSON travel as arguments of
                // "setPortMapping" and the reply is not inspected. Connection types other than
                // Http and AzureServiceBus send nothing.
                var argList = new Dictionary<string, object>
                {
                    { "portNum", portNumber },
                    { "portMapping", portMappingJson }
                };
                await MessageBrokerService.SendRequestAsync(device, "setPortMapping", ct, argList).ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     This method returns the device's configuration for Obdenix Cloud.
        /// </summary>
        public static async Task<CloudConnectionDescription> GetEdgeCloudConnectionInfoAsync(ObdenixEdgeDevice device, CancellationToken cancellationToken)
        {
            // Cloud connection settings are only read over HTTP; Service Bus devices and unknown
            // connection types get null.
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                return null;
            }

                if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Http)
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, $"http://{device.Identifier}:{40404}/cloudConnection"))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic",  Convert.ToBase64String(Encoding.UTF8.GetBytes(device.Username + ":" + device.Password)));
                    using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // The body is deserialized directly into CloudConnectionDescription by
                            // Json.NET.
                            return JsonConvert.DeserializeObject<CloudConnectionDescription>(
                                await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                        }
                        // The 401 case is checked before HandleErrorAsync so it becomes
                        // IoTDeviceUnauthorizedException; any other failure becomes an Exception
                        // with the device's error text.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            throw new IoTDeviceUnauthorizedException();
                        }
                        throw new Exception(await HandleErrorAsync(response).ConfigureAwait(false));
                    }
                }
            }

            return null;
        }

        /// <summary>
        ///     Enables or disables the cloud connection of the device.
        /// </summary>
        public static async Task SetEdgeCloudConnectionAsync(ObdenixEdgeDevice device, bool enable, CancellationToken cancellationToken)
        {
            // Only HTTP devices are changed; others return without error or request. PUT enables
            // and DELETE disables /cloudConnection.
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.Http)
            {
                return;
            }

            var httpMethod = enable ? HttpMethod.Put : HttpMethod.Delete;

            using (var request = new HttpRequestMessage(httpMethod, $"http://{device.Identifier}:{40404}/cloudConnection"))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic",  Convert.ToBase64String(Encoding.UTF8.GetBytes(device.Username + ":" + device.Password)));

                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new IoTDeviceUnauthorizedException();
                    }
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception(await HandleErrorAsync(response).ConfigureAwait(false));
                    }
                }
            }
        }

        /// <summary>
        /// Sends PUT /cloudConnection/hubUrl with the compact JSON body {"CloudHubUrl": url}.
        /// Non-HTTP devices return without a request, a 401 throws IoTDeviceUnauthorizedException
        /// and other failures throw an Exception carrying HandleErrorAsync's text.
        /// </summary>
        public static async Task SetCloudHubUrlAsync(ObdenixEdgeDevice device, string url, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.Http)
            {
                return;
            }

            using (var request = new HttpRequestMessage(HttpMethod.Put, $"http://{device.Identifier}:{40404}/cloudConnection/hubUrl"))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(device.Username + ":" + device.Password)));
                var contentObj = new JObject { { "CloudHubUrl", url } };
                request.Content = new StringContent(contentObj.ToString(Formatting.None));
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new IoTDeviceUnauthorizedException();
                    }
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception(await HandleErrorAsync(response).ConfigureAwait(false));
                    }
                }
            }
        }

        /// <summary>
        ///     Recreates the cloud id of the Edge and returns the new id
        /// </summary>
        /// <returns>The new cloud id of the device</returns>
        public static async Task<string> RecreateCloudIdAsync(ObdenixEdgeDevice device, CancellationToken cancellationToken)
        {
            // Returns null for non-HTTP devices; otherwise the new id is the "CloudId" field of
            // the PUT reply, and failures throw as in the other cloud methods.
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.Http)
            {
                return null;
            }
            using (var request = new HttpRequestMessage(HttpMethod.Put, $"http://{device.Identifier}:{40404}/cloudConnection/recreateCloudId"))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic",  Convert.ToBase64String(Encoding.UTF8.GetBytes(device.Username + ":" + device.Password)));

                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var resultJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        return JObject.Parse(resultJson).Value<string>("CloudId");
                    }

                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new IoTDeviceUnauthorizedException();
                    }
                    throw new Exception(await HandleErrorAsync(response).ConfigureAwait(false));
                }
            }
        }

        /// <summary>Gets the data signing certificate of the Obdenix Edge</summary>
        /// <returns>A tuple with the signing certificate and the response signature</returns>
        public static async Task<(X509Certificate2 sigendCert, byte[] signature)> GetEdgeDataSigningCertificateAsync(
            ObdenixEdgeDevice device, CancellationToken cancellationToken)
        {
            // jsonResult stays null for unknown connection types, which leads to (null, null)
            // below; the two following ifs test different values of MainConnectionType, so at most
            // one runs.
            JObject jsonResult = null;
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                jsonResult = JObject.Parse(
                    await MessageBrokerService.SendRequestAsync(device, "getDataSigningCert", cancellationToken).ConfigureAwait(false));
            }
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Http)
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, $"http://{device.Identifier}:{40404}/management/datasigning/certificate")
                )
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(device.Username + ":" + device.Password)));
                    using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            jsonResult = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                        }
                        else
                        {
                            if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                throw new IoTDeviceUnauthorizedException();
                            }
                            throw new Exception(await HandleErrorAsync(response).ConfigureAwait(false));
                        }
                    }
                }
            }
            
            // The reply only counts if "certificateType" equals "data" exactly. Within it "bytes"
            // (Base64 of the certificate) and "signature" (Base64) are each optional and become
            // null when absent, so callers must check both tuple elements. Example: a reply with
            // certificateType "data" and bytes but no signature gives (certificate, null).
            if(jsonResult != null && jsonResult.ContainsKey("certificateType") && jsonResult.Value<string>("certificateType").Equals("data"))
            {
                var newCert = jsonResult.ContainsKey("bytes") ? new X509Certificate2(Convert.FromBase64String(jsonResult.Value<string>("bytes"))) : null;
                var sig = jsonResult.ContainsKey("signature") ? Convert.FromBase64String(jsonResult.Value<string>("signature")) : null;
                return (newCert, sig);
            }

            return (null, null);
        }

        /// <summary>Validates an edge data signing certificate</summary>
        /// <param name="certificate">The certificate to be validated.</param>
        /// <returns>True iff the certificate is still valid</returns>
        public static bool ValidateEdgeDataSigningCertificate(X509Certificate2 certificate)
        {
            // Only the NotBefore and NotAfter window is compared with the current time; a null
            // certificate counts as not valid.
            if (certificate == null)
                return false;

            if (certificate.NotBefore > DateTime.UtcNow || certificate.NotAfter < DateTime.UtcNow)
            {
                return false;
            }
            return true;
        }

        /// <summary>Validates the signature for an update to an edge data signing certificate</summary>
        /// <param name="newCertificate">The received new certificate (should come from the edge itself)</param>
        /// <param name="oldCertificate">The old, current certificate</param>
        /// <param name="signature">The signature of the new certificate signed with the old certificate</param>
        public static bool CheckDataSigningCertificateUpdateSignature(
            X509Certificate2 newCertificate,
            X509Certificate2 oldCertificate, byte[] signature)
        {
            // A replacement certificate is accepted only if the old certificate is within its
            // validity window, the new one differs byte for byte from the old in DER form
            // (X509ContentType.Cert), and the signature verifies as RSA PKCS#1 v1.5 with SHA-256
            // over the new certificate's DER bytes using the old certificate's public key. A null
            // new certificate throws ArgumentNullException; a null old certificate or signature
            // returns false.
            if (newCertificate == null) throw new ArgumentNullException(nameof(newCertificate));

            if (oldCertificate == null || signature == null)
                return false;

            var newCertBytes = newCertificate.Export(X509ContentType.Cert);
            // The signature result is computed first but only returned after the validity and
            // difference checks below have passed.
            var sigValid = oldCertificate.GetRSAPublicKey().VerifyData(newCertBytes, signature,
                HashAlgorithmName.SHA256,
                RSASignaturePadding.Pkcs1); ;

            //The old certificate is invalid
            if (!EdgeHelper.ValidateEdgeDataSigningCertificate(oldCertificate))
            {
                return false;
            }

            //the "new" certificate has to be different from the old
            if (newCertBytes.SequenceEqual(oldCertificate.Export(X509ContentType.Cert)))
            {
                return false;
            }
            //and after that we just return the validation result
            return sigValid;
        }

        /// <summary>
        /// This method triggers the creation of a new Edge data signing certificate on the Obdenix Edge.
        /// </summary>
        /// <remarks>
        ///     Only the new certificate is returned.
        /// </remarks>
        public static async Task<X509Certificate2> CreateNewEdgeDataSigningCertificateAsync(ObdenixEdgeDevice device, CancellationToken cancellationToken)
        {
            // Makes the device create a new certificate and builds an X509Certificate2 from the
            // Base64 "bytes" field of the reply; only that field is read. Connection types other
            // than AzureServiceBus take the HTTP branch.
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                var jsonResult = await MessageBrokerService.SendRequestAsync(device, "createNewDataSigningCert", cancellationToken).ConfigureAwait(false);
                var payload = JObject.Parse(jsonResult);
                return new X509Certificate2(Convert.FromBase64String(payload.Value<string>("bytes")));
            }
            
            using (var request = new HttpRequestMessage(HttpMethod.Get, $"http://{device.Identifier}:{40404}/management/datasigning/newcertificate")
            )
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic",  Convert.ToBase64String(Encoding.UTF8.GetBytes(device.Username + ":" + device.Password)));
                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonResult = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                        return new X509Certificate2(Convert.FromBase64String(jsonResult.Value<string>("bytes")));
                    }
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new IoTDeviceUnauthorizedException();
                    }
                    throw new Exception(await HandleErrorAsync(response).ConfigureAwait(false));
                }
            }
        }

        /// <summary>
        ///     This method restarts the Obdenix Edge with a given address.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token used for the request</param>
        public static async Task RestartDeviceAsync(ObdenixEdgeDevice device, CancellationToken cancellationToken)
        {
            try
            {
                // Edge1 is restarted through the port 8080 control API at device.IPAddress
                // whatever its connection type; newer devices use /control/restart on port 40404
                // over HTTP, also at device.IPAddress, or a "restart" request over Service Bus.
                // Unknown connection types do nothing.
                if (device.EdgeType == ObdenixEdgeType.Edge1)
                {
                    await RestHelper.PutAsync("http://" + device.IPAddress + ":8080/api/control/restart", null, device.Username, device.Password, cancellationToken).ConfigureAwait(false);
                }
                else if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Http)
                {
                    await RestHelper.PutAsync($"http://{device.IPAddress}:{40404}/control/restart", null, device.Username, device.Password,
                        cancellationToken).ConfigureAwait(false);
                }
                else if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
                {
                    await MessageBrokerService.SendRequestAsync(device, "restart", cancellationToken).ConfigureAwait(false);
                }
            }
            catch (UnauthorizedRequestException)
            {
                // RestHelper's unauthorized exception is translated so callers only handle
                // IoTDeviceUnauthorizedException.
                throw new IoTDeviceUnauthorizedException();
            }
        }


        /// <summary>
        ///     This method shuts down the Obdenix Edge with a given address.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token used for the request</param>
        /// <exception cref="NotSupportedException">Thrown when called with a device of type Obdenix Edge 1</exception>
        public static async Task ShutdownDeviceAsync(ObdenixEdgeDevice device, CancellationToken cancellationToken)
        {
            try
            {
                // Edge1 cannot be shut down and always gets NotSupportedException; other types use
                // PUT /control/shutdown or a "shutdown" request, and an unknown connection type
                // does nothing.
                if (device.EdgeType != ObdenixEdgeType.Edge1)
                {
                    if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Http)
                    {
                        await
                            RestHelper.PutAsync($"http://{device.IPAddress}:{40404}/control/shutdown", null,
                                device.Username, device.Password,
                                cancellationToken).ConfigureAwait(false);
                    }
                    else if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
                    {
                        await MessageBrokerService.SendRequestAsync(device, "shutdown", cancellationToken).ConfigureAwait(false);
                    }
                }
                else
                {
                    throw new NotSupportedException(ResourcesHelper.GetValue("EdgeHelper_ObdenixEdgeVersion1DoesNotSupportShutdown"));
                }
            }
            catch (UnauthorizedRequestException)
            {
                throw new IoTDeviceUnauthorizedException();
            }
        }

        /// <summary>
        /// Retrieves the designer version that is required to communicate with the given edge device.
        /// </summary>
        public static async Task<Tuple<ProductVersion, string>> GetRequiredDesignerVersionAsync(
                ObdenixEdgeDevice device, CancellationToken cancellationToken)
            {
                // Every failure, including network errors, JSON errors and a missing or
                // unparseable "requiredVersion", is folded into (null, string.Empty) by the catch
                // below, so callers see a null version instead of an exception.
                try
                {
                    string jsonResult;
                    if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Http)
                    {
                        var address = device.Identifier;
                        using (var request = new HttpRequestMessage(HttpMethod.Get, address))
                        {
                            // For Edge1 the /management/edgeVersion endpoint is queried, newer
                            // devices answer /requirements/designerversion; no authorization
                            // header is set on this request.
                            if (device.EdgeType == ObdenixEdgeType.Edge1)
                            {
                                request.RequestUri =  new Uri($"http://{address}:{40404}/management/edgeVersion");
                            }
                            else
                            {
                                request.RequestUri =  new Uri($"http://{address}:{40404}/requirements/designerversion");
                            }

                            using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                            {
                                if (!response.IsSuccessStatusCode)
                                {
                                    var message = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                                    var messageSuffix = string.IsNullOrEmpty(message) ? string.Empty : "\r\nMessage: " + message;
                                    LogHelper.Error($"{nameof(EdgeHelper)}/{nameof(GetRequiredDesignerVersionAsync)}: Response failed with status {response.StatusCode}{messageSuffix}");
                                    return Tuple.Create((ProductVersion)null, string.Empty);
                                }

                                jsonResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            }
                        }
                    }
                    else if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
                    {
                        jsonResult = await MessageBrokerService.SendRequestAsync(device, "getCompatibleDesignerVersion", cancellationToken).ConfigureAwait(false);
                    }
                    else
                    {
                        return Tuple.Create((ProductVersion)null, string.Empty);
                    }

                    // Both branches deliver JSON with "requiredVersion" and an optional
                    // "description", which becomes the tuple's second item.
                    var jsonObject = JObject.Parse(jsonResult);
                    var version = new ProductVersion(jsonObject.Value<string>("requiredVersion"));
                    var msg = jsonObject.Value<string>("description");
                    return Tuple.Create(version, msg);
                }
                catch (Exception)
                {
                    return Tuple.Create((ProductVersion)null, string.Empty);
                }
            }

        /// <summary>
        /// Retrieves the health info for a single Obdenix Edge device
        /// </summary>
        public static async Task<EdgeHealthInfoResponse> GetDeviceHealthInfoAsync(ObdenixEdgeDevice device,
            ObdenixHubInfo hubInfo, CancellationToken cancellationToken)
        {
            //The result info
            var healthInfo = new EdgeHealthInfoResponse();

            //Given that the first check may take some time (at least on Windows machines, which were not tested for IMX6,
            // the ping to an unavailable device), we set a 5 second timeout for this task, after which we
            // simply assume the edge to be not running it's services but still finish this task
            var checkTimeout = new CancellationTokenSource();
            // Each branch below builds one task that completes when all its checks have written
            // their results into healthInfo. The checks run concurrently and each writes only its
            // own properties, and healthInfo is returned after the wait with whatever values they
            // set.
            Task waiterTask = null;

            //EdgeType one can only do limited checks
            if (device.EdgeType == ObdenixEdgeType.Edge1)
            {
                // Edge1 gets three checks: an HTTP request to /management/connection (the only
                // check given the 5 second checkTimeout token), a TCP login on port 40406 for
                // DataServerRunning, and a connection check for OsState. OsState is set only on
                // this branch.
                waiterTask = Task.WhenAll(
                    CheckHttp(
                        new Uri($"http://{device.Identifier}:{40404}/management/connection"),
                        result => healthInfo.EdgeServiceRunning = result, checkTimeout.Token, device.Username, device.Password),
                    CheckPort(device.Identifier, device.Username, device.Password, 40406, result => healthInfo.DataServerRunning = result),
                    PingCheckDevice(device, result => healthInfo.OsState = result)
                );
            }
            else if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Http)
            {
                //The services state task
                var serviceStatesTask = Task.Run(async () =>
                {
                    // The three service flags are reset first, so any failure before the JSON is
                    // read leaves them reported as not running.
                    var uri = new Uri($"http://{device.Identifier}:{40404}/services");
                    healthInfo.EdgeServiceRunning = false;
                    healthInfo.ManagementServiceRunning = false;
                    healthInfo.WebServiceRunning = false;

                    using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(device.Username + ":" + device.Password)));
                        var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);

                        // A non-success status leaves the flags false; exceptions from the send
                        // are not caught in this task and surface from the wait below.
                        if (!response.IsSuccessStatusCode)
                        {
                            return;
                        }

                        // The body is only read when the content is StreamContent; for any other
                        // HttpContent type the cast to string yields null and the flags stay
                        // false.
                        var data = response.Content is StreamContent ? await ((StreamContent)response.Content).ReadAsStringAsync().ConfigureAwait(false) : (object)response.Content as string;

                        if (data != null && !string.IsNullOrEmpty(data))
                        {
                            var json = JObject.Parse(data);

                            // Each service is an optional object with an optional boolean
                            // "Running", and a missing object or key keeps that flag false.
                            // Example: {"webService":{"Running":true}} sets only
                            // WebServiceRunning.
                            var edgeService = json.ContainsKey("obdenixEdgeService") ? json["obdenixEdgeService"] as JObject : null;
                            var managementService = json.ContainsKey("managementService") ? json["managementService"] as JObject : null;
                            var webService = json.ContainsKey("webService") ? json["webService"] as JObject : null;

                            if (edgeService?.ContainsKey("Running") == true)
                            {
                                healthInfo.EdgeServiceRunning = edgeService.Value<bool>("Running");
                            }

                            if (managementService?.ContainsKey("Running") == true)
                            {
                                healthInfo.ManagementServiceRunning = managementService.Value<bool>("Running");
                            }

                            if (webService?.ContainsKey("Running") == true)
                            {
                                healthInfo.WebServiceRunning = webService.Value<bool>("Running");
                            }
                        }

                    }
                }, cancellationToken);

                //The waiter task
                waiterTask = Task.WhenAll(serviceStatesTask, CheckPort(device.Identifier, device.Username, device.Password, 40406, result => healthInfo.DataServerRunning = result));
            
            }
            else if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                //The services state task
                var serviceStatesTask = Task.Run(async () =>
                {
                    // Same parsing as the HTTP branch applied to the "getServiceStatus" reply, but
                    // every exception is swallowed, so a failed request just leaves the flags
                    // false.
                    healthInfo.EdgeServiceRunning = false;
                    healthInfo.ManagementServiceRunning = false;
                    healthInfo.WebServiceRunning = false;

                    try
                    {
                        var jsonResult = await MessageBrokerService.SendRequestAsync(device, "getServiceStatus", cancellationToken).ConfigureAwait(false);

                        if (!string.IsNullOrEmpty(jsonResult))
                        {
                            var json = JObject.Parse(jsonResult);

                            var edgeService = json.ContainsKey("obdenixEdgeService") ? json["obdenixEdgeService"] as JObject : null;
                            var managementService = json.ContainsKey("managementService") ? json["managementService"] as JObject : null;
                            var webService = json.ContainsKey("webService") ? json["webService"] as JObject : null;

                            if (edgeService?.ContainsKey("Running") == true)
                            {
                                healthInfo.EdgeServiceRunning = edgeService.Value<bool>("Running");
                            }

                            if (managementService?.ContainsKey("Running") == true)
                            {
                                healthInfo.ManagementServiceRunning = managementService.Value<bool>("Running");
                            }

                            if (webService?.ContainsKey("Running") == true)
                            {
                                healthInfo.WebServiceRunning = webService.Value<bool>("Running");
                            }
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }, cancellationToken);

                // The data server state over Service Bus comes from CheckTopicConnectionAsync with
                // hubInfo; a false result or an exception both leave DataServerRunning false.
                var dataServerTask = Task.Run(async () =>
                {
                    healthInfo.DataServerRunning = false;
                    try
                    {
                       var topicConnectionOk = await MessageBrokerService
                            .CheckTopicConnectionAsync(device, hubInfo).ConfigureAwait(false);

                       if (topicConnectionOk)
                       {
                           healthInfo.DataServerRunning = true;
                       }
                    }
                    catch
                    {
                        // ignored
                    }
                }, cancellationToken);

                //The waiter task
                waiterTask = Task.WhenAll(serviceStatesTask, dataServerTask);
            }

            // A non-Edge1 device with an unknown connection type has no checks, leaves waiterTask
            // null and gets the constructor defaults back.
            if (waiterTask != null)
            {
                // Cancelling the caller's token also cancels checkTimeout, which otherwise fires
                // by itself after 5000 ms and reaches only CheckHttp. The following wait blocks a
                // pool thread until all checks end; a cancelled caller token makes it throw
                // OperationCanceledException and a faulted check makes it throw
                // AggregateException.
                cancellationToken.Register(checkTimeout.Cancel);
                checkTimeout.CancelAfter(5000);

                //And then, we wait (sync) for *ALL* the checks to finish, or the waiter task to be cancelled
                await Task.Run(() => waiterTask.Wait(cancellationToken)).ConfigureAwait(false);
            }

            return healthInfo;

            //Helper methods
            async Task CheckHttp(Uri uri, Action<bool> action, CancellationToken token, string username = null, string password = null)
            {
                // Reports true only for a success status; any exception, including cancellation
                // through the 5 second token, reports false. Credentials are added only when both
                // user name and password are non-empty.
                try
                {
                    using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
                    {
                        //Handle authentication, if given
                        if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                        {
                            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", CryptoHelper.StringToBase64(username + ":" + password));
                        }

                        using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, token).ConfigureAwait(false))
                        {
                            action(response.IsSuccessStatusCode);
                        }
                    }
                }
                catch
                {
                    action(false);
                }
            }

            // Counts the data server as running when a TCP connection to the port succeeds and one
            // line holding the Base64 "username:password" can be written and flushed; the reported
            // value is client.Connected at that moment. A refused connection or a write error
            // reports false, and the finally closes the client in every case.
            async Task CheckPort(string address, string username, string password, int port, Action<bool> action)
            {
                TcpClient client = null;
                try
                {
                    client = new TcpClient();
                    await client.ConnectAsync(address, port).ConfigureAwait(false);

                    //Write the login data to the port
                    var loginData = CryptoHelper.StringToBase64(username + ":" + password);
                    // Disposing the StreamWriter also closes the network stream before Close
                    // releases the client.
                    using (var sw = new System.IO.StreamWriter(client.GetStream()))
                    {
                        await sw.WriteLineAsync(loginData).ConfigureAwait(false);
                        await sw.FlushAsync().ConfigureAwait(false);
                        action(client.Connected);
                    }
                }
                catch
                {
                    action(false);
                }
                finally
                {
                    client?.Close();
                }
            }

            // Local function with the same name as the static PingCheckDevice(string); its device
            // parameter hides the outer one, and it delegates to CheckDeviceConnection, so the
            // connection type decides between ping and Service Bus probe.
            async Task PingCheckDevice(ObdenixEdgeDevice device, Action<DeviceHealthState> action)
            {
                action(await CheckDeviceConnection(device).ConfigureAwait(false));
            }

        }

        /// <summary>Checks the ping status of a given Obdenix Edge device.</summary>
        public static async Task<DeviceHealthState> CheckDeviceConnection(ObdenixEdgeDevice device, CancellationToken ct = default)
        {
            // Maps a device to a health state: null gives None, an Unknown connection gives
            // CanNotCheck, Http uses the ping check on device.Identifier, and Service Bus counts
            // any reply to "getServiceStatus" as Running. A failed Service Bus request falls
            // through to None.
            if (device == null)
                return DeviceHealthState.None;

            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Unknown)
            {
                return DeviceHealthState.CanNotCheck;
            }
            
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Http)
            {
                return await PingCheckDevice(device.Identifier).ConfigureAwait(false);
            }
            
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                try
                {
                    await MessageBrokerService.SendRequestAsync(device, "getServiceStatus", ct).ConfigureAwait(false);
                    return DeviceHealthState.Running;
                }
                catch
                {
                    // ignored
                }
            }

            return DeviceHealthState.None;
        }

        /// <summary>
        ///     Pings a given Obdenix Edge; if it does not answer, the gateway of the connecting interface is checked.
        /// </summary>
        /// <param name="address">The Obdenix Edge ip address or hostname</param>
        private static async Task<DeviceHealthState> PingCheckDevice(string address)
        {
            // Pings the address with a 3000 ms timeout and returns Running on a reply. Otherwise
            // the gateway of the interface that would route to the address is pinged: no usable
            // gateway (a hostname instead of an IP literal, a failed interface lookup, no gateway)
            // gives None, a reachable gateway gives ReachableVpn and an unreachable one
            // ReachableLan. Any exception, such as a name that cannot be resolved, is logged as a
            // warning and gives CanNotCheck.
            try
            {
                var ping = new Ping();

                var reply = await ping.SendPingAsync(address, 3000).ConfigureAwait(false);
                if (reply.Status == IPStatus.Success)
                {
                    return DeviceHealthState.Running;
                }

                var gatewayReachable = await CheckPingForGatewayAsync(address).ConfigureAwait(false);
                if (!gatewayReachable.HasValue)
                {
                    return DeviceHealthState.None;
                }

                return gatewayReachable.Value ? DeviceHealthState.ReachableVpn : DeviceHealthState.ReachableLan;
            }
            catch (Exception exception)
            {
                LogHelper.Warning($"Edge ping check failed:\r\n{exception}");
                return DeviceHealthState.CanNotCheck;
            }
        }

        /// <summary>
        ///     Send a ping to the gateway of the interface connecting to the device. Can gather if VPN is in use and if
        ///     there is a connection to the gateway.
        /// </summary>
        private static async Task<bool?> CheckPingForGatewayAsync(string address)
        {
            const int timeout = 3000;

            IPAddress ipAddress;
            // Only literal IP addresses can be looked up, so a hostname returns null.
            if (!IPAddress.TryParse(address, out ipAddress))
            {
                return null;
            }

            // The first four address bytes are read as a UInt32 in their stored order; on a
            // little-endian machine bytes b0, b1, b2, b3 give b3·2^24 + b2·2^16 + b1·2^8 + b0,
            // whose memory layout is again b0..b3, the network byte order GetBestInterface
            // expects.
            var ipIndex = BitConverter.ToUInt32(ipAddress.GetAddressBytes(), 0);

            uint interfaceIndex;
            // A non-zero return is an error code and is reported as null, meaning the gateway
            // state is unknown.
            if (GetBestInterface(ipIndex, out interfaceIndex) != 0)
            {
                return null;
            }

            IPAddress gatewayIpAddress = null;
            // Takes the first gateway of the IPv4 interface whose index equals the chosen
            // interface index; interfaces without a gateway are skipped before their index is
            // compared.
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                var properties = networkInterface.GetIPProperties();
                var interfaceGateway = properties?.GatewayAddresses?.FirstOrDefault()?.Address;
                if (interfaceGateway == null)
                    continue;

                if (networkInterface.Supports(NetworkInterfaceComponent.IPv4) &&
                    properties.GetIPv4Properties()?.Index == interfaceIndex)
                {
                    gatewayIpAddress = interfaceGateway;
                    break;
                }
            }

            if (gatewayIpAddress == null)
            {
                return null;
            }

            // The gateway is pinged with the same 3000 ms timeout; the result is true only on a
            // reply.
            var pingGateway = new Ping();
            var response = await pingGateway.SendPingAsync(gatewayIpAddress, timeout).ConfigureAwait(false);
            return response.Status == IPStatus.Success;
        }

        /// <summary>
        /// Resolves a hostname to one address string, preferring reachable IPv4: each IPv4 address
        /// is pinged with a 120 ms timeout and the first to answer wins, failing that the first
        /// IPv4 address is returned. Only without IPv4 are IPv6 addresses tried the same way,
        /// returned in square brackets as URL hosts require. Example: two IPv4 addresses where only
        /// the second answers give the second. A DNS failure throws from GetHostAddressesAsync.
        /// </summary>
        public static async Task<string> GetIpAddressAsync(string hostname)
        {
            using (var ping = new Ping())
            {
                var addresses = await Dns.GetHostAddressesAsync(hostname).ConfigureAwait(false);
                var ipv4Addresses = addresses.Where(a => a.AddressFamily == AddressFamily.InterNetwork).ToArray();

                foreach (var ipAddress in ipv4Addresses)
                {
                    var ipv4 = $"{ipAddress}";
                    var pingReply = await ping.SendPingAsync(ipv4, 120).ConfigureAwait(false);

                    if (pingReply.Status == IPStatus.Success)
                    {
                        return ipv4;
                    }
                }

                if (ipv4Addresses.Length > 0)
                {
                    return $"{ipv4Addresses[0]}";
                }

                foreach (var address in addresses.Where(a => a.AddressFamily == AddressFamily.InterNetworkV6))
                {
                    var pingReply = await ping.SendPingAsync(address, 120).ConfigureAwait(false);

                    if (pingReply.Status == IPStatus.Success)
                    {
                        return $"[{address}]";
                    }
                }

                // No IPv4 address exists at this point, so the first address is bracketed like the
                // IPv6 results; an empty DNS result gives null.
                return addresses.Length > 0 ? $"[{addresses[0]}]" : null;
            }
        }

        /// <summary>Retrieves the WiFi networks currently visible to the Edge. Only WPA2 is supported</summary>
        /// <returns>A collection containing the list of WiFi networks</returns>
        /// <exception cref="IoTDeviceUnauthorizedException">Authentication for the connection is not valid</exception>
        /// <exception cref="MessageException">An Error occured on client side</exception>
        /// <exception cref="JsonException">An Error occured during parsing of the Edge response</exception>
        public static async Task<JToken> GetWifiAsync(ObdenixEdgeDevice device, CancellationToken ct)
        {
            // Returns the device's WiFi JSON as a JToken without interpreting it. Over HTTP a
            // failure becomes MessageException with the device's error text, while a 401 still
            // throws IoTDeviceUnauthorizedException from HandleErrorAsync; unknown connection
            // types return null.
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                return JToken.Parse(await MessageBrokerService.SendRequestAsync(device, "getWifi", ct).ConfigureAwait(false));
            }

            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Http)
            {
                var uri = $"http://{device.Identifier}:{40404}/management/wifi";

                using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic",  Convert.ToBase64String(Encoding.UTF8.GetBytes(device.Username + ":" + device.Password)));
                    var result = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, ct).ConfigureAwait(false);

                    var error = await HandleErrorAsync(result).ConfigureAwait(false);

                    if (!string.IsNullOrEmpty(error))
                    {
                        throw new MessageException(error);
                    }

                    return JToken.Parse(await result.Content.ReadAsStringAsync().ConfigureAwait(false));
                }
            }

            return null;
        }

        /// <summary>Connects to a given wifi SSID with WPA2</summary>
        /// <returns>True iff the wifi connection was successful</returns>
        /// <exception cref="InvalidOperationException">ObdenixEdge is not connected</exception>
        /// <exception cref="IoTDeviceUnauthorizedException">Authentication for the connection is not valid</exception>
        /// <exception cref="MessageException">An Error occured on client side</exception>
        /// <exception cref="JsonException">An Error occured during parsing of the Edge response</exception>
        public static async Task<bool> ConnectWifiAsync(ObdenixEdgeDevice device, string ssid, string password, string country, CancellationToken ct)
        {
            // The credentials travel as country, ssid and psk, as a compact JSON body over HTTP or
            // as request arguments over Service Bus.
            JToken jsonToken;
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Http)
            {
                var contentJson = new JObject { { "country", country }, { "ssid", ssid }, { "psk", password } };
                
                var uri = $"http://{device.Identifier}:{40404}/management/wifi";

                using (var request = new HttpRequestMessage(HttpMethod.Post, uri))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic",  Convert.ToBase64String(Encoding.UTF8.GetBytes(device.Username + ":" + device.Password)));
                    request.Content = new StringContent(contentJson.ToString(Formatting.None));
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    var result = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, ct).ConfigureAwait(false);

                    var error = await HandleErrorAsync(result).ConfigureAwait(false);

                    if (!string.IsNullOrEmpty(error))
                    {
                        throw new MessageException(error);
                    }

                    jsonToken = JToken.Parse(await result.Content.ReadAsStringAsync().ConfigureAwait(false));
                }
            }
            else if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                var argList = new Dictionary<string, object>
                {
                    { "country", country },
                    { "ssid", ssid },
                    { "psk", password }
                };
                jsonToken = JToken.Parse(await MessageBrokerService.SendRequestAsync(device, "setWifi", ct, argList).ConfigureAwait(false));
            }
            else
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("EdgeHelper_ObdenixEdgeNotConnected_0_", device.Name));
            }
            
            // Success is judged from the reply: true only when it is a JSON object with a
            // non-empty "connectedSsid"; an array or any other token counts as failure.
            if (jsonToken is JObject jsonObject && jsonObject.ContainsKey("connectedSsid") &&
                !string.IsNullOrEmpty(jsonObject.Value<string>("connectedSsid")))
            {
                return true;
            }

            return false;
        }

        /// <summary>Removes all Wifi connections</summary>
        /// <returns>the edge service response where the connected and registered networks should both be empty</returns>
        /// <exception cref="IoTDeviceUnauthorizedException">Authentication for the connection is not valid</exception>
        /// <exception cref="MessageException">The Edge reported an error while removing the networks.</exception>
        public static async Task<JToken> DeleteWifiAsync(ObdenixEdgeDevice device, CancellationToken ct)
        {
            // Removes all networks with DELETE /management/wifi or a "removeWifi" request and
            // returns the reply parsed as a JToken. HTTP errors are prefixed with a localized
            // could-not-be-removed text; unknown connection types return null.
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Http)
            {
                var uri = $"http://{device.Identifier}:{40404}/management/wifi";

                using (var request = new HttpRequestMessage(HttpMethod.Delete, uri))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic",  Convert.ToBase64String(Encoding.UTF8.GetBytes(device.Username + ":" + device.Password)));
                    var result = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, ct).ConfigureAwait(false);

                    var error = await HandleErrorAsync(result).ConfigureAwait(false);

                    if (!string.IsNullOrEmpty(error))
                    {
                        throw new MessageException(ResourcesHelper.GetValue("EdgeHelper_WifiCouldNotBeRemoved") + " " + error);
                    }

                    return JToken.Parse(await result.Content.ReadAsStringAsync().ConfigureAwait(false));
                }
            }
            
            if(device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                return JToken.Parse(await MessageBrokerService.SendRequestAsync(device, "removeWifi", ct).ConfigureAwait(false));
            }

            return null;
        }

        /// <summary>
        /// Connects to an Enterprise Wifi - not supported, always fails.
        /// </summary>
        /// <exception cref="NotImplementedException">Connecting to enterprise networks is not supported</exception>
        public static async Task<bool> ConnectEnterpriseWifiAsync(ObdenixEdgeDevice device, string ssid, string password, string country, CancellationToken ct)
        {
            // Awaiting a completed task makes the method asynchronous, so the
            // NotImplementedException is delivered through the returned task instead of being
            // thrown at the call.
            await Task.CompletedTask;
            throw new NotImplementedException(ResourcesHelper.GetValue("EdgeHelper_ConnectingToEnterpriseWifiNetworksIsNotSupported"));
        }

        /// <summary>
        /// Reads the current interface configuration of the device
        /// </summary>
        public static async Task<List<InterfaceConfiguration>> ReadInterfaceConfigAsync(ObdenixEdgeDevice device, CancellationToken cancellationToken)
        {
            // HTTP maps 401 to IoTDeviceUnauthorizedException and any other failure to a
            // MessageException naming the status; Service Bus uses the "getInterfaces" reply;
            // other connection types throw InvalidOperationException.
            string jsonResult;
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Http)
            {
                var uri = $"http://{device.Identifier}:{40404}/management/interfaces";

                using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic",  Convert.ToBase64String(Encoding.UTF8.GetBytes(device.Username + ":" + device.Password)));
                    using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                    {
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            throw new IoTDeviceUnauthorizedException();
                        }

                        if (!response.IsSuccessStatusCode)
                        {
                            throw new MessageException(ResourcesHelper.GetValue("General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
                        }

                        jsonResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }
                }
            } else if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                jsonResult = await MessageBrokerService.SendRequestAsync(device, "getInterfaces", cancellationToken).ConfigureAwait(false);
            }
            else {
                throw new InvalidOperationException(ResourcesHelper.GetValue("EdgeHelper_ObdenixEdgeNotConnected_0_", device.Name));
            }

            // Only the "interfaces" array is used; it is written back to text and deserialized
            // into InterfaceConfiguration objects, with Json.NET matching property names without
            // regard to case.
            var jsonObject = JObject.Parse(jsonResult);
            var jsonArray = jsonObject.Value<JArray>("interfaces");
            
            return JsonConvert.DeserializeObject<List<InterfaceConfiguration>>(jsonArray.ToString(Formatting.None));
        }

        /// <summary>
        /// Sets the new interface configuration of the device
        /// </summary>
        public static async Task SaveInterfaceConfigAsync(
            ObdenixEdgeDevice device,
            ObdenixHubInfo hubInfo, List<InterfaceConfiguration> configurations, CancellationToken cancellationToken)
        {
            // Interfaces are configured one at a time in list order, so a thrown error stops the
            // remaining ones while earlier ones stay applied.
            foreach (var config in configurations)
            {
                // An empty or null Ipv4 gives a null configJson, which selects DELETE over HTTP
                // and the "setInterfaceDhcp" request over Service Bus; otherwise the whole
                // configuration is sent as compact JSON with POST or "setInterfaceStatic".
                var configJson = string.IsNullOrEmpty(config.Ipv4) ? null : JsonConvert.SerializeObject(config, Formatting.None);

                if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Http)
                {
                    var url = $"http://{device.Identifier}:{40404}/management/interfaces/{config.Name}";

                    var method = HttpMethod.Post;
                    if (configJson == null)
                    {
                        method = HttpMethod.Delete;
                    }

                    using (var request = new HttpRequestMessage(method, url))
                    {
                        if (configJson != null)
                        {
                            request.Content = new StringContent(configJson);
                            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        }

                        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(device.Username + ":" + device.Password)));
                    
                    
                        // An HttpRequestException whose innermost cause is a SocketException with
                        // ConnectionAborted is swallowed and treated like success, so the info
                        // refresh below still runs; any other HttpRequestException is rethrown
                        // unchanged.
                        try
                        {
                            using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                            {
                                if (response.StatusCode == HttpStatusCode.Unauthorized)
                                {
                                    throw new IoTDeviceUnauthorizedException();
                                }

                                if (!response.IsSuccessStatusCode)
                                {
                                    throw new MessageException(ResourcesHelper.GetValue("General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
                                }
                            }
                        }
                        catch (HttpRequestException ex)
                        {
                            Exception innermostException = ex;
                            while (innermostException.InnerException != null)
                                innermostException = innermostException.InnerException;

                            var castedExc = innermostException as SocketException;
                            if (castedExc == null || castedExc.SocketErrorCode != SocketError.ConnectionAborted)
                            {
                                throw;
                            }
                        }

                        // After each HTTP change the device info is re-read with hubInfo before
                        // the next interface is sent.
                        await device.RetrieveEdgeInfoAsync(hubInfo, cancellationToken).ConfigureAwait(false);
                    }
                }
                else
                {
                    if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
                    {
                        // Over Service Bus the reply is not checked and no info refresh follows;
                        // unknown connection types are skipped.
                        var serviceName = configJson == null ? "setInterfaceDhcp" : "setInterfaceStatic";
                        var argList = new Dictionary<string, object>
                        {
                            { "ifName", config.Name },
                            { "ifConfig", configJson }
                        };
                        await MessageBrokerService.SendRequestAsync(device, serviceName, cancellationToken, argList)
                            .ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Shape of the Edge1 package list reply; GetRuntimePackageAsync deserializes into it
        /// through RestHelper.GetAsync and reads only InstalledPackages.
        /// </summary>
        private class PackagesResponse
        {
            public IoTDevicePackageCollection InstalledPackages { get; set; }
        }

        /// <summary>Health information of a Obdenix Edge device</summary>
        public class EdgeHealthInfoResponse
        {
            #region Properties

            public bool EdgeServiceRunning { get; set; }
            public bool DataServerRunning { get; set; }
            public bool ManagementServiceRunning { get; set; }
            public bool WebServiceRunning { get; set; }
            public DeviceHealthState OsState { get; set; }

            #endregion

            #region Economy

            /// <summary>Creates a new instance of the <see cref="EdgeHealthInfoResponse" /> class.</summary>
            public EdgeHealthInfoResponse()
            {
                // All flags start false and OsState starts as Loading; the health checks overwrite
                // them as their results arrive.
                EdgeServiceRunning = false;
                DataServerRunning = false;
                ManagementServiceRunning = false;
                OsState = DeviceHealthState.Loading;
            }

            #endregion
        }

        public class WlanNetwork
        {
            public bool Connected { get; set; }
            public int KHz { get; set; }
            public string Encryption { get; set; }
            public string Security { get; set; }
            public int Signal { get; set; }
            public string Ssid { get; set; }
        }

        /// <summary>
        /// Mirrors one element of the device's "interfaces" array; ReadInterfaceConfigAsync fills
        /// it and SaveInterfaceConfigAsync sends it back, where an empty Ipv4 selects the DHCP
        /// path.
        /// </summary>
        public class InterfaceConfiguration
        {
            public string Name { get; set; }
            public string MacAddress { get; set; }
            public bool Connected { get; set; }
            public string Protocol { get; set; }
            public string DnsServer { get; set; }
            public string AlternateDnsServer { get; set; }
            public string Ipv4 { get; set; }
            public string Netmask { get; set; }
            public string Gateway { get; set; }

            /// <summary>
            /// The new modifier hides the protected object.MemberwiseClone with a public version
            /// returning a shallow copy; every property is a string or bool, so changing the copy
            /// leaves the original untouched.
            /// </summary>
            public new InterfaceConfiguration MemberwiseClone()
            {
                return (InterfaceConfiguration) base.MemberwiseClone();
            }
        }


        /// <summary>
        ///     Sets the package as the default app.
        /// </summary>
        internal static async Task SetPackageAsDefaultAppAsync(ObdenixEdgeType type, string address, string username, string password, string packageId, CancellationToken cancellationToken)
        {
            // Edge1 only: the package id is Base64-encoded from UTF-8 and posted as the "appid"
            // parameter to the task manager API on port 8080, and a false result from
            // RestHelper.PostAsync becomes a MessageException. Other types get
            // InvalidOperationException naming this method.
            if (type == ObdenixEdgeType.Edge1)
            {
                var encodedPackage = Convert.ToBase64String(Encoding.UTF8.GetBytes(packageId));
                var parameters = new Dictionary<string, string>{{"appid", encodedPackage}};
                var success = await RestHelper.PostAsync("http://" + address + ":8080/api/taskmanager/app", username, password, cancellationToken, parameters).ConfigureAwait(false);
                if (!success)
                {
                    throw new MessageException(ResourcesHelper.GetValue("ObdeNixHelper_UnknownErrorOccurredDuringDownloadingThePackageBundle_HTTPSt"));
                }
            }
            else
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("EdgeHelper_Function_0_IsOnlyNecessaryForEdgeVersion1", nameof(SetPackageAsDefaultAppAsync)));
            }
        }



        /// <summary>Retrieves the edge runtime package from the device</summary>
        private static async Task<IoTDevicePackage> GetRuntimePackageAsync(ObdenixEdgeDevice device, CancellationToken cancellationToken)
        {
            // Returns the first installed package whose family name starts with "Edge", ignoring
            // case, or null if none does. A reply without InstalledPackages is reported as
            // IoTDeviceUnauthorizedException, and non-Edge1 devices get InvalidOperationException.
            if (device.EdgeType == ObdenixEdgeType.Edge1)
            {
                var uriString = "http://" + device.Identifier + ":8080/api/appx/packagemanager/packages";
                var result = await RestHelper.GetAsync<PackagesResponse>(uriString, device.Username, device.Password, cancellationToken).ConfigureAwait(false);
                if (result?.InstalledPackages != null)
                {
                    return result.InstalledPackages.FirstOrDefault(p => p.PackageFamilyName.StartsWith("Edge", StringComparison.OrdinalIgnoreCase));
                }

                throw new IoTDeviceUnauthorizedException();
            }
            throw new InvalidOperationException(ResourcesHelper.GetValue("EdgeHelper_Function_0_IsOnlyNecessaryForEdgeVersion1", nameof(GetRuntimePackageAsync)));
        }

        #region Obdenix Edge v1 methods


        private static async Task UpdateEdge1Async(ObdenixEdgeDevice device, ProductVersion latestVersion, CancellationToken cancellationToken)
        {
            // Preconditions run in order: the device must be Edge1, in the Running or
            // ResponseAwaited state, and not already at latestVersion; each failure is an
            // InvalidOperationException raised before anything is installed.
            if (device.EdgeType != ObdenixEdgeType.Edge1)
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("EdgeHelper_CouldNotUpdateObdenixEdge_0_", device.EdgeId) + " " + ResourcesHelper.GetValue("EdgeHelper_NeedsAnUpdateForVersion_0_", "1"));
            }

            if (device.State != ObdenixDeviceStates.Running && device.State != ObdenixDeviceStates.ResponseAwaited)
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("_General__0_IsNotReady_", device.EdgeId));
            }

            {
                var edgeServiceVersion = new ProductVersion(device.EdgeServiceVersion);
                if (edgeServiceVersion.Equals(latestVersion))
                {
                    throw new InvalidOperationException(ResourcesHelper.GetValue("_General__0_IsAlreadyOnTheLatestVersion_", device.EdgeId));
                }
            }

            // Installs all packages from the update folder, then looks up the runtime package and
            // makes it the default app; when no package starting with "Edge" is found the
            // default-app step is skipped.
            await InstallUpdatePackageAsync(device, cancellationToken).ConfigureAwait(false);
            var package = await GetRuntimePackageAsync(device, cancellationToken).ConfigureAwait(false);
            if (package != null)
            {
                await SetPackageAsDefaultAppAsync(device.EdgeType, device.IPAddress, device.Username, device.Password, package.PackageRelativeId, cancellationToken).ConfigureAwait(false);
            }

            // device.EdgeServiceVersion is cleared so the loop only accepts a version re-read from
            // the device. Each round refreshes the device info; while the version does not parse
            // the loop waits 5000 ms and tries again, and once it parses it must equal
            // latestVersion or a MessageException reports the update file as invalid. Apart from
            // that, only cancellation ends the wait.
            var edgeVersion = new ProductVersion(1, 0, 0, 0,0);
            device.EdgeServiceVersion = string.Empty;
            while (!latestVersion.Equals(edgeVersion))
            {
                await device.RetrieveEdgeInfoAsync(null, cancellationToken).ConfigureAwait(false);
                if (ProductVersion.TryParse(device.EdgeServiceVersion, out edgeVersion))
                {
                    if (edgeVersion.Equals(latestVersion))
                    {
                        break;
                    }

                    throw new MessageException(ResourcesHelper.GetValue("_General_TheUpdateFileSeemsToBeInvalidOrDamaged_"));
                }
                await Task.Delay(5000, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Updates the edge device runtime packet
        /// </summary>
        private static async Task InstallUpdatePackageAsync(ObdenixEdgeDevice device, CancellationToken cancellationToken)
        {
            // Installs every .appx file lying directly in Constants.EdgeUpdatePath, in the order
            // GetFiles returns them, then the runtime bundle from the same folder;
            // InstallPackageAsync waits for the device to finish each one. A missing bundle makes
            // File.OpenRead throw after the .appx files are already installed.
            DirectoryInfo di = new DirectoryInfo(Constants.EdgeUpdatePath);
            var filesCount = 0;
            foreach (FileInfo file in di.GetFiles())
            {
                if (file.Extension.Equals(".appx", StringComparison.InvariantCultureIgnoreCase))
                {
                    await InstallPackageAsync(device, file.FullName, file.Name, cancellationToken).ConfigureAwait(false);
                    filesCount ++;
                }
            }

            await InstallPackageAsync(device, Constants.EdgeUpdatePath + "PeakEdgeRuntime.appxbundle",
                "PeakEdgeRuntime.appxbundle", cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Installs a single package on the device
        /// </summary>
        private static async Task InstallPackageAsync(ObdenixEdgeDevice device, string path, string packageName, CancellationToken cancellationToken)
        {
            // A fresh GUID makes the multipart boundary unique for each upload. The file is
            // streamed as one octet-stream part whose name and file name are the quoted package
            // name.
            var guid = Guid.NewGuid().ToString();
            using (var content = new MultipartFormDataContent("-----PCK" + guid))
            {
                using (var streamContent = new StreamContent(System.IO.File.OpenRead(path)))
                {
                    streamContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                    {
                        Name = "\"" + packageName + "\"",
                        FileName = "\"" + packageName + "\""
                    };

                    content.Add(streamContent);

                    var uri = "http://" + device.Identifier + ":8080/api/appx/packagemanager/package";
                    var parameters = new Dictionary<string, string>{{"package", packageName}};
                    // After the upload the package manager state is polled every 1000 ms until it
                    // answers with status OK, bounded only by cancellation; a finished state with
                    // Success false becomes IoTDeviceUpdateException carrying CodeText.
                    await RestHelper.PostFileExAsync(uri, content, parameters, device.Username, device.Password, packageName, null, cancellationToken).ConfigureAwait(false);

                    var stateUri = "http://" + device.Identifier + ":8080/api/appx/packagemanager/state";
                    var response = await RestHelper.GetAsync<RestResponse>(stateUri, device.Username, device.Password, cancellationToken).ConfigureAwait(false);
                    while (response.StatusCode != HttpStatusCode.OK)
                    {
                        await Task.Delay(1000, cancellationToken).ConfigureAwait(false);
                        response = await RestHelper.GetAsync<RestResponse>(stateUri, device.Username, device.Password, cancellationToken).ConfigureAwait(false);
                    }

                    if (!response.Success)
                    {
                        throw new IoTDeviceUpdateException(response.CodeText);
                    }
                }
            }
        }


        #endregion

        #region Shared Logic

        /// <summary>
        ///     Retrieves the version number of the latest Obdenix edge update.
        /// </summary>
        private static async Task<ProductVersion> GetLatestEdgeVersionAsync(ObdenixEdgeType type, CancellationToken cancellationToken)
        {
            // Picks the debug or release version file by CurrentVersion.IsCurrentDebug, with null
            // counting as release. Edge1 has its own file and any other type, Unknown included,
            // uses the EdgeAdc one; the downloaded text is parsed into a ProductVersion.
            if (type == ObdenixEdgeType.Edge1)
            {
                var versionUri = Obdenix.Designer.Core.Versioning.CurrentVersion.IsCurrentDebug.GetValueOrDefault() ? "https://downloads.vendor.example/download/debug/edge/version.txt" : "https://downloads.vendor.example/download/edge/version.txt";
                var result = await RestHelper.ReadFileAsync(versionUri, null, null, cancellationToken).ConfigureAwait(false);
                return new ProductVersion(result);
            }
            else
            {
                var versionUri = Obdenix.Designer.Core.Versioning.CurrentVersion.IsCurrentDebug.GetValueOrDefault() ? "https://downloads.vendor.example/download/debug/edgeadc/version.txt" : "https://downloads.vendor.example/download/edgeadc/version.txt";
                var result = await  RestHelper.ReadFileAsync(versionUri, null, null, cancellationToken).ConfigureAwait(false);
                return new ProductVersion(result);
            }
        }

        /// <summary>
        ///     Retrieves the version number of the latest Obdenix management service update.
        /// </summary>
        private static async Task<ProductVersion> GetLatestManagementServiceVersionAsync(ObdenixEdgeType type, CancellationToken cancellationToken)
        {
            // Edge1 yields null; for other types the debug or release version file of the
            // management service is read and parsed like the edge version.
            if (type == ObdenixEdgeType.Edge1)
                return null;
            
            var versionUri = Obdenix.Designer.Core.Versioning.CurrentVersion.IsCurrentDebug.GetValueOrDefault() ? "https://downloads.vendor.example/download/debug/edgemanagementservice/version.txt" : "https://downloads.vendor.example/download/edgemanagementservice/version.txt";
            var result = await RestHelper.ReadFileAsync(versionUri, null, null, cancellationToken).ConfigureAwait(false);
            return new ProductVersion(result);
        }

        /// <summary>
        ///     Retrieves the version number of the latest Obdenix web service update.
        /// </summary>
        private static async Task<ProductVersion> GetLatestWebServiceVersionAsync(ObdenixEdgeType type, CancellationToken cancellationToken)
        {
            // Edge1 yields null; for other types the debug or release version file of the web
            // service is read and parsed like the edge version.
            if (type == ObdenixEdgeType.Edge1)
                return null;

            var versionUri = Obdenix.Designer.Core.Versioning.CurrentVersion.IsCurrentDebug.GetValueOrDefault() ? "https://downloads.vendor.example/download/debug/edgewebservice/version.txt" : "https://downloads.vendor.example/download/edgewebservice/version.txt";
            var result = await RestHelper.ReadFileAsync(versionUri, null, null, cancellationToken).ConfigureAwait(false);
            return new ProductVersion(result);
        }

        /// <summary>
        /// Reads a version from an extracted version.txt. For Edge1 the whole text is the version
        /// and any read or parse failure becomes a MessageException; for other types the file is
        /// JSON and its "edgeAdcVersion" field is used, with exceptions passing through unchanged.
        /// Example: {"edgeAdcVersion":"2.1.0"} gives version 2.1.0.
        /// </summary>
        private static ProductVersion GetLatestEdgeServiceVersionManually(string filePath, ObdenixEdgeType edgeType)
        {
            if (edgeType == ObdenixEdgeType.Edge1)
            {
                try
                {
                    var text = System.IO.File.ReadAllText(filePath);
                    return new ProductVersion(text);
                }
                catch (Exception)
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_VersionFileCouldNotBeRead_"));
                }
            }
            var updateFile = System.IO.File.ReadAllText(filePath);
            var jsonObject = JObject.Parse(updateFile);
            return new ProductVersion(jsonObject.Value<string>("edgeAdcVersion"));
        }

        /// <summary>
        /// Same rules as GetLatestEdgeServiceVersionManually, reading the
        /// "managementServiceVersion" field for non-Edge1 devices.
        /// </summary>
        private static ProductVersion GetLatestManagementServiceVersionManually(string filePath, ObdenixEdgeType edgeType)
        {
            if (edgeType == ObdenixEdgeType.Edge1)
            {
                try
                {
                    var text = System.IO.File.ReadAllText(filePath);
                    return new ProductVersion(text);
                }
                catch (Exception)
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_VersionFileCouldNotBeRead_"));
                }
            }
            var updateFile = System.IO.File.ReadAllText(filePath);
            var jsonObject = JObject.Parse(updateFile);
            return new ProductVersion(jsonObject.Value<string>("managementServiceVersion"));
        }

        /// <summary>
        /// Same rules as GetLatestEdgeServiceVersionManually, reading the "webServiceVersion" field
        /// for non-Edge1 devices.
        /// </summary>
        private static ProductVersion GetLatestWebServiceVersionManually(string filePath, ObdenixEdgeType edgeType)
        {
            if (edgeType == ObdenixEdgeType.Edge1)
            {
                try
                {
                    var text = System.IO.File.ReadAllText(filePath);
                    return new ProductVersion(text);
                }
                catch (Exception)
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_VersionFileCouldNotBeRead_"));
                }
            }

            var updateFile = System.IO.File.ReadAllText(filePath);
            var jsonObject = JObject.Parse(updateFile);
            return new ProductVersion(jsonObject.Value<string>("webServiceVersion"));
        }

        /// <summary>
        ///     Updates the device firmware.
        /// </summary>
        private static async Task UpdateEdgeAsync(ObdenixEdgeDevice device, string updateFilePath, ProductVersion latestEdgeServiceVersion, ProductVersion latestManagementServiceVersion, ProductVersion latestWebServiceVersion, CancellationToken cancellationToken)
        {
            // Preconditions mirror UpdateEdge1Async: an Edge1 device or one not Running or
            // ResponseAwaited is refused with InvalidOperationException.
            if (device.EdgeType == ObdenixEdgeType.Edge1)
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("EdgeHelper_CouldNotUpdateObdenixEdge_0_", device.EdgeId) + " " + ResourcesHelper.GetValue("EdgeHelper_NeedsAnUpdateForVersion_0_", "2"));
            }
            if (device.State != ObdenixDeviceStates.Running && device.State != ObdenixDeviceStates.ResponseAwaited)
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("_General__0_IsNotReady_", device.EdgeId));
            }

            {
                var edgeServiceVersion = new ProductVersion(device.EdgeServiceVersion);
                var managementServiceVersion = new ProductVersion(device.ManagementServiceVersion);
                var webServiceVersion = new ProductVersion(device.WebServiceVersion);
                // The device only counts as up to date when all three versions match; if any one
                // differs the update proceeds and the whole package is sent.
                if (edgeServiceVersion.Equals(latestEdgeServiceVersion) && managementServiceVersion.Equals(latestManagementServiceVersion) && webServiceVersion.Equals(latestWebServiceVersion))
                {
                    throw new InvalidOperationException(ResourcesHelper.GetValue("_General__0_IsAlreadyOnTheLatestVersion_", device.EdgeId));
                }
            }

            //Regular HTTP Update
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {

                // Every connection type other than AzureServiceBus takes this HTTP branch. The
                // update file is streamed from disk as the PUT body and the stream is closed once
                // the response has arrived.
                var request = new HttpRequestMessage(HttpMethod.Put, $"http://{device.Identifier}:{40404}/update");
                

                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", CryptoHelper.StringToBase64(device.Username + ":" + device.Password));

                //Open the file and stream it for upload
                using (var fs = System.IO.File.Open(updateFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    request.Content = new StreamContent(fs);

                    var response = await HttpClientSingleton
                        .Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);
                    // A 401 is reported as a MessageException naming the device, not as
                    // IoTDeviceUnauthorizedException, so it joins the combined message in
                    // UpdateDevicesAsync.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new MessageException(ResourcesHelper.GetValue("EdgeHelper_Unauthorized", device.EdgeId));
                    }

                    if (!response.IsSuccessStatusCode)
                    {
                        var failureMessage = ResourcesHelper.GetValue("EdgeHelper_CouldNotUpdateObdenixEdge_0_", device.EdgeId);

                        // The failure text is the localized prefix plus the device's JSON
                        // "message"; a body that cannot be read as a JSON object adds a localized
                        // unknown-error text instead.
                        try
                        {
                            var result = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                            failureMessage += " " + result.Value<string>("message");
                        }
                        catch
                        {
                            failureMessage += " " + ResourcesHelper.GetValue("EdgeHelper_ErrorUnknown");
                        }
                        throw new MessageException(failureMessage);
                    }
                }
            }
            else
            {
                var argList = new Dictionary<string, object>
                {
                    { "updateFileUrl", Constants.GetUpdateEdgePackageUri()}
                };

                // Over Service Bus the device is given the package URI to download itself; the
                // request's task is discarded, so this method returns without waiting for the
                // reply and its outcome is not reported here.
                _ = MessageBrokerService.SendRequestAsync(device, "startUpdate", cancellationToken, argList);

            }

        }

        /// <summary>
        ///     Checks the correctness of the unzipped update packages.
        /// </summary>
        private static void ValidateUpdateFiles(ObdenixEdgeType type, string path)
        {
            //Always extract the file since we need the version file later.
            try
            {
                // The archive is extracted into Constants.EdgeUpdatePath and any extraction error,
                // a non-zip file included, becomes a MessageException about a damaged download.
                // ExtractToDirectory fails when a target file already exists, so the folder has to
                // be cleared before this runs, as UpdateDevicesAsync does.
                System.IO.Compression.ZipFile.ExtractToDirectory(path, Constants.EdgeUpdatePath);
            }
            catch
            {
                throw new MessageException(ResourcesHelper.GetValue("EdgeHelper_UpdateFileCouldNotBeValidatedDownloadDamaged"));
            }

            if (type == ObdenixEdgeType.Edge1)
            {
                // Each required file is checked by name suffix with a leading backslash, so only a
                // full file name matches; "\version.txt" does not match "old_version.txt". One
                // missing entry fails validation. Edge1 needs version.txt, an .appxbundle, and
                // files whose paths contain the VCLibs ARM and .NET Core runtime package names.
                var files = System.IO.Directory.GetFiles(Constants.EdgeUpdatePath);
                if (files.All(f => !f.EndsWith(@"\version.txt", StringComparison.InvariantCultureIgnoreCase)) ||
                    files.All(f => !f.EndsWith(".appxbundle", StringComparison.InvariantCultureIgnoreCase)) ||
                    files.All(f => !f.Contains("Microsoft.VCLibs.ARM")) ||
                    files.All(f => !f.Contains("Microsoft.NET.CoreRuntime")))
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_TheUpdateFileSeemsToBeInvalidOrDamaged_"));
                }
            }
            else
            {
                // EdgeAdc packages need version.txt, the install script, the three autostart
                // scripts and the three service archives.
                var files = System.IO.Directory.GetFiles(Constants.EdgeUpdatePath);
                if (files.All(f => !f.EndsWith(@"\version.txt", StringComparison.InvariantCultureIgnoreCase)) ||
                    files.All(f => !f.EndsWith(@"\pbed-install.sh", StringComparison.InvariantCultureIgnoreCase)) ||
                    files.All(f => !f.EndsWith(@"\setup-edge-autostart.sh", StringComparison.InvariantCultureIgnoreCase)) ||
                    files.All(f =>
                        !f.EndsWith(@"\setup-managementservice-autostart.sh",
                            StringComparison.InvariantCultureIgnoreCase)) ||
                    files.All(
                        f => !f.EndsWith(@"\setup-webservice-autostart.sh", StringComparison.InvariantCultureIgnoreCase)) ||
                    files.All(f => !f.EndsWith(@"\ObdenixEdgeAdc.tar.gz", StringComparison.InvariantCultureIgnoreCase)) ||
                    files.All(f =>
                        !f.EndsWith(@"\ManagementService.tar.gz", StringComparison.InvariantCultureIgnoreCase)) ||
                    files.All(f => !f.EndsWith(@"\WebService.tar.gz", StringComparison.InvariantCultureIgnoreCase)))
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_TheUpdateFileSeemsToBeInvalidOrDamaged_"));
                }
            }
        }

        /// <summary>
        ///     Performs the necessary steps for updating multiple devices at once.
        /// </summary>
        internal static async Task UpdateDevicesAsync(List<ObdenixEdgeDevice> devices, IProgress<string> progress, CancellationToken cancellationToken, string filePath = "")
        {
            // A null or empty list does nothing. All devices must share the first device's
            // EdgeType, because one package and one set of target versions is used for all of
            // them.
            if (devices == null || !devices.Any())
            {
                return;
            }

            var type = devices.First().EdgeType;
            if (devices.Any(d => d.EdgeType != type))
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("EdgeHelper_AllDevicesMustBeFromSameTypeToBeUpdatedAtOnce"));
            }

            // Clearing removes leftovers of an earlier run so extraction cannot collide with old
            // files.
            ClearManualUpdateFiles();

            // Without filePath the package is downloaded into the update folder under a
            // type-specific name and filePath is set to it; a given filePath is used as it is.
            if (string.IsNullOrEmpty(filePath))
            {
                progress.Report(ResourcesHelper.GetValue("_General_DownloadingUpdateFile_"));
                if (type == ObdenixEdgeType.Edge1)
                {
                    var uri = Obdenix.Designer.Core.Versioning.CurrentVersion.IsCurrentDebug.GetValueOrDefault() ? "https://downloads.vendor.example/download/debug/edge/ObdenixEdgeRuntime_Update.pbux" : "https://downloads.vendor.example/download/edge/ObdenixEdgeRuntime_Update.pbux";
                    await HttpClientSingleton.Instance.DownloadFileToDestinationAsync(uri, Constants.EdgeUpdatePath + @"ObdenixEdgeRuntime_Update.pbux", cancellationToken).ConfigureAwait(true);
                    filePath = Constants.EdgeUpdatePath + @"ObdenixEdgeRuntime_Update.pbux";
                }
                else // Edge 2
                {
                    var uri = Constants.GetUpdateEdgePackageUri();
                    await HttpClientSingleton.Instance.DownloadFileToDestinationAsync(uri, Constants.EdgeUpdatePath + @"ObdenixEdge2Update.pbux", cancellationToken).ConfigureAwait(true);
                    filePath = Constants.EdgeUpdatePath + @"ObdenixEdge2Update.pbux";
                }
            }

            progress.Report(ResourcesHelper.GetValue("EdgeHelper_ValidatingUpdateFile_"));
            // Validation also extracts the archive, which provides the version.txt read next.
            ValidateUpdateFiles(type, filePath);
            progress.Report(ResourcesHelper.GetValue("_General_ValidationSuccessful_"));

            // Each latest version comes from the extracted version.txt when filePath is set,
            // otherwise from the download server; the management and web service versions are only
            // determined for EdgeAdc and stay null for Edge1.
            var latestEdgeServiceVersion = string.IsNullOrEmpty(filePath) ? await GetLatestEdgeVersionAsync(type, cancellationToken).ConfigureAwait(false) : GetLatestEdgeServiceVersionManually(Constants.EdgeUpdatePath + "/version.txt", type);
            ProductVersion latestManagementServiceVersion = null;
            ProductVersion latestWebServiceVersion = null;
            if (type == ObdenixEdgeType.EdgeAdc)
            {
                latestManagementServiceVersion = string.IsNullOrEmpty(filePath) ? await GetLatestManagementServiceVersionAsync(type, cancellationToken).ConfigureAwait(false) : GetLatestManagementServiceVersionManually(Constants.EdgeUpdatePath + "/version.txt", type);
                latestWebServiceVersion = string.IsNullOrEmpty(filePath) ? await GetLatestWebServiceVersionAsync(type, cancellationToken).ConfigureAwait(false) : GetLatestWebServiceVersionManually(Constants.EdgeUpdatePath + "/version.txt", type);
            }

            progress.Report(ResourcesHelper.GetValue("EdgeHelper_UpdatingObdenixEdge_"));

            IEnumerable<Task> tasks;

            // The Select is materialized with ToList so each device's update starts exactly once;
            // with a lazy sequence, WhenAll and the Where and Count below would each enumerate it
            // again and start new updates. All devices are updated concurrently.
            if (type == ObdenixEdgeType.Edge1)
            {
                tasks = devices.Select(async device => await UpdateEdge1Async(device, latestEdgeServiceVersion, cancellationToken).ConfigureAwait(false)).ToList();
            }
            else
            {
                tasks = devices.Select(async device => await UpdateEdgeAsync(device, filePath, latestEdgeServiceVersion, latestManagementServiceVersion, latestWebServiceVersion, cancellationToken).ConfigureAwait(false)).ToList();
            }
            try
            {
                await Task.WhenAll(tasks).ConfigureAwait(false);
            }
            catch (Exception) // Aggregate exceptions and throw a fitting one
            {
                //Concerning errors in multi-device updates, collect the exception messages
                var faultTasks = tasks.Where(t => t.IsFaulted).ToList();

                //If there's more than just one faulted task (single-device updates) include a all-in-one message to make sure the user knows what went wrong
                if (tasks.Count() > 1 && faultTasks.Any())
                {
                    // With more than one device the exception is replaced by one MessageException
                    // that lists each faulted task's first inner message after a localized header,
                    // separated by blank lines; two failures give the header, then message one,
                    // then message two. With a single device the original exception is rethrown
                    // unchanged.
                    throw new MessageException(faultTasks.Aggregate(
                        ResourcesHelper.GetValue("EdgeHelper_UpdateFailedForTheFollowingEdge"),
                        (message, task) => message + "\r\n\r\n" + task.Exception.InnerException.Message));
                }
                //At the end, throw the original exception
                throw;
            }

            // Temporary files are only removed after success; after a failure the extracted files
            // stay until the next run clears them.
            progress.Report(ResourcesHelper.GetValue("_General_CleaningUpTemporaryFiles_"));
            ClearManualUpdateFiles();
            progress.Report(ResourcesHelper.GetValue("_General_UpdateFinished_"));
        }

        /// <summary>
        ///     Clears up any remaining temporary files created by a manual update.
        /// </summary>
        private static void ClearManualUpdateFiles()
        {
            // Deletes the update folder with all its contents when it exists; a missing folder is
            // not an error.
            if (System.IO.Directory.Exists(Constants.EdgeUpdatePath))
            {
                System.IO.Directory.Delete(Constants.EdgeUpdatePath, true);
            }
        }

        /// <summary>
        /// True for text that IPAddress.TryParse accepts or NetworkIdentifierHelper.IsValidHostname
        /// approves; ipAddress holds the parsed value for an IP literal and null otherwise.
        /// </summary>
        internal static bool IsHostnameOrIpAddress(string text, out IPAddress ipAddress)
        {
            var isIpAddress = IPAddress.TryParse(text, out ipAddress);
            return isIpAddress || NetworkIdentifierHelper.IsValidHostname(text);
        }

        #endregion

        /// <summary>
        /// Helper method to easily handle json errors in responses
        /// </summary>
        private static async Task<string> HandleErrorAsync(HttpResponseMessage response)
        {
            // Turns a response into error text: an empty string for any success status,
            // IoTDeviceUnauthorizedException for 401, and otherwise the "error" field of a JSON
            // body. When the body is not a JSON object or lacks "error", the raw body is returned;
            // {"error":"busy"} and plain text busy both give "busy". Callers treat the empty
            // string as success.
            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new IoTDeviceUnauthorizedException();
                }
                string messageString;
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                try
                {
                    messageString = JsonConvert.DeserializeObject<JObject>(json)["error"].ToString();
                }
                catch
                {
                    messageString = json;
                }

                return messageString;
            }

            return string.Empty;
        }
    }

}
