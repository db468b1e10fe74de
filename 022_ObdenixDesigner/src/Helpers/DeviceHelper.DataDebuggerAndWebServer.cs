/*
 * Extension methods that let the designer talk to an Obdenix device: disconnect Wi-Fi, browse data
 * sources, use the DataDebugger, read data into a DataTable, and query or configure the device web
 * server (health, certificates, unsecure channel, logs). Most methods branch on
 * MainConnectionType. For AzureServiceBus they forward a named request with a parameter dictionary
 * to MessageBrokerService; otherwise they build a URL from GetBaseUri and send over HTTP. The HTTP
 * path usually attaches the header from GetAuthorizationHeaderValueAsync and sends through the
 * shared HttpClientSingleton.Instance with SendProxyAwareAsync. A 401 usually becomes
 * IoTDeviceUnauthorizedException and other failures a MessageException with a resource text. Some
 * methods have only the HTTP path, whatever the connection type.
 */
using System.Data;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Logging;
using Obdenix.Common.Network.Http;
using Obdenix.Designer.AzureServiceBus;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers
{
    public static partial class DeviceHelper
    {

        #region Wifi connection

        /// <summary>
        /// Over HTTP this sends a DELETE to Connectivity/Wifi through RestHelper. Over the broker
        /// it sends the named request ApiDisconnectWifi with no parameters and no result.
        /// </summary>
        public static async Task DisconnectWifiAsync(this ObdenixDevice device, CancellationToken cancellationToken)
        {
            // Every connection type other than AzureServiceBus goes through the HTTP branch.
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                /* Code for local network connection */

                try
                {
                    string url = $"{device.GetBaseUri(false, true)}Connectivity/Wifi";

                    // The authorization header is awaited before DeleteAsync is called, so a
                    // failure to obtain it happens before any request is sent. The empty
                    // dictionary and the null arguments are passed through to RestHelper as they
                    // stand.
                    await RestHelper
                        .DeleteAsync(
                            url,
                            new Dictionary<string, string>(),
                            null,
                            null,
                            cancellationToken,
                            true,
                            await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false))
                        .ConfigureAwait(false);
                }
                catch (RestClient.UnauthorizedRequestException)
                {
                    // Only RestHelper's unauthorized exception is translated, and without the
                    // device name; every other exception from the DELETE propagates unchanged.
                    throw new Core.IoTDeviceUnauthorizedException();
                }
            }
            else
            {
                /* Code for Azure Service Bus connection via MessageBroker */
                await MessageBrokerService.SendRequestAsync(
                        device,
                        "ApiDisconnectWifi",
                        cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        #endregion

        #region Datasources

        /// <summary>
        /// Reads the available data sources from the Obdenix Box.
        /// </summary>
        /// <returns>List with available data sources.</returns>
        public static async Task<ObdenixApiBrowseResponse> GetExposedDataSourcesAsync(this ObdenixDevice device, CancellationToken cancellationToken)
        {
            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, $"{device.GetBaseUri()}api/databrowse");

            // The header is set before sending, so every call pays the cost of obtaining the
            // authorization value.
            request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);
            using HttpResponseMessage response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {

                // A 401 is reported with the device name so callers can tell which box rejected
                // the credentials.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new Core.IoTDeviceUnauthorizedException(device.Name);
                }

                // Any other non-success status, for example 404 or 500, gets the same message,
                // which suggests the device firmware may be too old.
                throw new MessageException(ResourcesHelper.GetValue("_General_NoDataWasReceivedFromTheServer_IsTheObdenixBoxUpToDate_"));

            }

            string buffer = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            // An empty or whitespace-only body counts as no data instead of being passed to the
            // deserializer.
            if (string.IsNullOrWhiteSpace(buffer))
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_NoDataWasReceivedFromTheServer_IsTheObdenixBoxUpToDate_"));
            }

            // The device reports its data sources under "pushableElements"; renaming the key lets
            // the response bind to ObdenixApiBrowseResponse.ExposedDataSources. This plain text
            // replace also rewrites the same sequence if it occurs inside a string value.
            var json = buffer.Replace("pushableElements\":", "ExposedDataSources\":");

            // Malformed JSON makes Newtonsoft throw, and that exception propagates. A body of
            // literal null deserializes to null and is caught by the next check.
            ObdenixApiBrowseResponse result = JsonConvert.DeserializeObject<ObdenixApiBrowseResponse>(json);

            if (result == null)
            {
                throw new MessageException(ResourcesHelper.GetValue("DeviceHelper_ReceivedInvalidResponseFromTheServer_"));
            }

            return result;
        }

        /// <summary>
        /// Fetches the DataDebugger tree as JSON from the device.
        /// </summary>
        public static async Task<string> GetDataDebuggerTreeAsync(this ObdenixDevice device, CancellationToken cancellationToken)
        {
            // The broker result is returned as is, without the empty-body check the HTTP path
            // applies.
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                return await MessageBrokerService
                    .SendRequestAsync<string>(device, "ApiGetDataDebuggerTree", cancellationToken)
                    .ConfigureAwait(false);
            }

            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, $"{device.GetBaseUri()}api/datadebugger/tree");
            request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

            using HttpResponseMessage response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);

            // Same status mapping as GetExposedDataSourcesAsync: 401 becomes the unauthorized
            // exception with the device name, and everything else the generic no-data message.
            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new Core.IoTDeviceUnauthorizedException(device.Name);
                }
                throw new MessageException(ResourcesHelper.GetValue("_General_NoDataWasReceivedFromTheServer_IsTheObdenixBoxUpToDate_"));
            }

            string buffer = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            // A successful but blank response is treated as a failure, so callers never receive an
            // empty tree string from the HTTP path.
            if (string.IsNullOrWhiteSpace(buffer))
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_NoDataWasReceivedFromTheServer_IsTheObdenixBoxUpToDate_"));
            }

            // The tree is returned as raw JSON text; parsing is left to the caller.
            return buffer;
        }

        /// <summary>
        /// Fetches the DataDebugger preview JSON for the selected node from the device.
        /// </summary>
        public static async Task<string> GetDataDebuggerPreviewAsync(this ObdenixDevice device,
            string id, string name, string type, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // Null arguments become empty strings, so the broker request always carries all
                // three keys.
                var dict = new Dictionary<string, object>
                {
                    { "id", id ?? string.Empty },
                    { "name", name ?? string.Empty },
                    { "type", type ?? string.Empty }
                };

                return await MessageBrokerService
                    .SendRequestAsync<string>(device, "ApiGetDataDebuggerPreview", cancellationToken, dict)
                    .ConfigureAwait(false);
            }

            // Each value is escaped on its own, so reserved characters cannot split the query. For
            // example, name "a b&c" is sent as name=a%20b%26c, and a null id is sent as id=.
            string uri = $"{device.GetBaseUri()}api/datadebugger/preview?id={Uri.EscapeDataString(id ?? string.Empty)}&name={Uri.EscapeDataString(name ?? string.Empty)}&type={Uri.EscapeDataString(type ?? string.Empty)}";

            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
            request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

            using HttpResponseMessage response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new Core.IoTDeviceUnauthorizedException(device.Name);
                }
                throw new MessageException(ResourcesHelper.GetValue("_General_NoDataWasReceivedFromTheServer_IsTheObdenixBoxUpToDate_"));
            }

            // Unlike the tree call, an empty body is returned as is, so callers must handle an
            // empty preview string.
            string buffer = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return buffer;
        }

        /// <summary>
        /// Runs a DataDebugger action on the selected node.
        /// </summary>
        public static async Task<string> RunDataDebuggerActionAsync(this ObdenixDevice device,
            string id, string name, string type, string argsJson, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // Same three keys as the preview request, plus args holding the caller's JSON text
                // (empty when null).
                var dict = new Dictionary<string, object>
                {
                    { "id", id ?? string.Empty },
                    { "name", name ?? string.Empty },
                    { "type", type ?? string.Empty },
                    { "args", argsJson ?? string.Empty }
                };

                return await MessageBrokerService
                    .SendRequestAsync<string>(device, "ApiDataDebuggerAction", cancellationToken, dict)
                    .ConfigureAwait(false);
            }

            // The action arguments travel as an escaped query parameter of the POST; the request
            // has no body.
            string uri = $"{device.GetBaseUri()}api/datadebugger/action?id={Uri.EscapeDataString(id ?? string.Empty)}&name={Uri.EscapeDataString(name ?? string.Empty)}&type={Uri.EscapeDataString(type ?? string.Empty)}&args={Uri.EscapeDataString(argsJson ?? string.Empty)}";

            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
            request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

            using HttpResponseMessage response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new Core.IoTDeviceUnauthorizedException(device.Name);
                }
                throw new MessageException(ResourcesHelper.GetValue("_General_NoDataWasReceivedFromTheServer_IsTheObdenixBoxUpToDate_"));
            }

            // The response body is returned unparsed, whatever it contains, once the status is
            // successful.
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Runs a script on the device and returns its result as a string.
        /// </summary>
        public static async Task<string> RunDataDebuggerScriptAsync(this ObdenixDevice device, string script, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // The broker request carries the script under the single key script, as an empty
                // string when null.
                var dict = new Dictionary<string, object>
                {
                    { "script", script ?? string.Empty }
                };

                return await MessageBrokerService
                    .SendRequestAsync<string>(device, "ApiDataDebuggerRunScript", cancellationToken, dict)
                    .ConfigureAwait(false);
            }

            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, $"{device.GetBaseUri()}api/datadebugger/runscript")
            {
                Content = new StringContent(script ?? string.Empty, Encoding.UTF8, "text/plain")
            };
            // Here the script goes in the request body as UTF-8 text/plain rather than in the
            // query, so its characters need no URL escaping.
            request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

            using HttpResponseMessage response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new Core.IoTDeviceUnauthorizedException(device.Name);
                }
                throw new MessageException(ResourcesHelper.GetValue("_General_NoDataWasReceivedFromTheServer_IsTheObdenixBoxUpToDate_"));
            }

            // The script result is returned as raw text; an empty body yields an empty string.
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// HTTP-compatible method with ObdenixDataSourceType to retrieve a list of data from a Obdenix data source.
        /// </summary>
        /// <param name="dataSources">List with data sources that are queried.</param>
        /// <param name="type">Type of requested data.</param>
        /// <param name="cancellationToken">Cancellationtoken.</param>
        /// <returns>DataTable with the queried data.</returns>
        public static async Task<DataTable> GetObdenixListDataSourceContentAsync(this ObdenixDevice device, ObdenixApiDataSourceCollection dataSources, ObdenixDataSourceType type, int maxRows, CancellationToken cancellationToken)
        {
            // An empty collection is rejected before any network work, since the query needs at
            // least one name.
            if (dataSources.Count == 0)
            {
                throw new ArgumentException(ResourcesHelper.GetValue("DeviceHelper_AtleastOneDataSourceMustBeQueried_"));
            }

            // Builds a comma-separated list of source names, adding the comma only before the
            // second and later names. Sources A, B, C give name=A,B,C in the URL below.
            var sb = new StringBuilder();

            foreach (ObdenixApiDataSource dataSource in dataSources)
            {
                if (sb.Length > 0)
                {
                    sb.Append(',');
                }

                sb.Append(dataSource.Name);
            }

            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, $"{device.GetBaseUri()}api/data?name={sb}");
            request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

            using HttpResponseMessage response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new Core.IoTDeviceUnauthorizedException(device.Name);
                }

                // Unlike the other methods, the message here is just the status code name, for
                // example "NotFound" or "InternalServerError".
                throw new MessageException(response.StatusCode.ToString());
            }

            string payloadString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // Deserialization errors from malformed JSON propagate to the caller.
            ObdenixApiDataReadResponse data = JsonConvert.DeserializeObject<ObdenixApiDataReadResponse>(payloadString);

            // Conversion to a table is delegated to the response object, which receives the row
            // cap and the requested data type.
            return data.ToDataTable(maxRows, type);
        }

        #endregion

        #region WebServer

        /// <summary>
        /// Returns the health info of the device web server, always marking it as running when a
        /// body was parsed.
        /// </summary>
        public static async Task<DeviceHealthInfoResponse> GetDeviceHealthInfoAsync(this ObdenixDevice device, CancellationToken cancellationToken)
        {
            DeviceHealthInfoResponse result;
            // The HTTP branch sends no authorization header, unlike most other requests in this
            // class.
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                /* Code for local network connection */

                result = new DeviceHealthInfoResponse();
                string url = $"{device.GetBaseUri()}api/webserver/healthinfo";

                using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
                using HttpResponseMessage response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    // On a failed status this returns the freshly constructed default instance
                    // early. It skips the WebServerRunning assignment below, so that flag keeps
                    // its default value.
                    return result;
                }

                string payloadString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                result = JsonConvert.DeserializeObject<DeviceHealthInfoResponse>(payloadString);

            }
            else
            {
                /* Code for Azure Service Bus connection via MessageBroker */

                string buffer = await MessageBrokerService.SendRequestAsync<string>(device, "GetHealthInfo", cancellationToken).ConfigureAwait(false);

                // The broker returns the health info as JSON text, which is parsed the same way as
                // the HTTP body.
                result = JsonConvert.DeserializeObject<DeviceHealthInfoResponse>(buffer);
            }

            // Reached only after a body was received and parsed on either path, so a response at
            // all is taken as proof that the web server is running.
            result.WebServerRunning = true;
            return result;
        }

        /// <summary>
        /// Returns the certificate bytes, or null when the HTTP request fails or returns a
        /// non-success status.
        /// </summary>
        public static async Task<byte[]> DownloadCertificateAsync(this ObdenixDevice device, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // The second GetBaseUri argument comes from the SettingsHelper.ReadFullyDeny40404
                // setting rather than a constant, so this URL can differ from the ones built
                // elsewhere in this class.
                string baseUri = device.GetBaseUri(
                    false,
                    SettingsHelper.ReadFullyDeny40404()).ToString();

                using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, baseUri + "api/webserver/certificate");

                // Any exception during sending or reading, including cancellation, is swallowed
                // here and ends in the null return below.
                try
                {
                    using HttpResponseMessage response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);
                    // A non-success status also falls through to the null return instead of
                    // throwing.
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    }
                }
                catch { }
            }
            else
            {
                // Over the broker the bytes come back directly, and broker exceptions are not
                // caught, unlike on the HTTP path.
                return await MessageBrokerService.SendRequestAsync<byte[]>(device, "WebApiGetCertificate", cancellationToken).ConfigureAwait(false);
            }
            return null;
        }

        /// <summary>
        /// Always uses HTTP, whatever the connection type. Any non-success status, including 401,
        /// yields null instead of an exception.
        /// </summary>
        public static async Task<string> DownloadCertificateNamesAsync(this ObdenixDevice device, CancellationToken cancellationToken)
        {

            string url = $"{device.GetBaseUri()}" + "api/webserver/certificatenames";

            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

            using HttpResponseMessage response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            string result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Acts only when the connection type is not AzureServiceBus; for AzureServiceBus it
        /// returns without sending anything.
        /// </summary>
        public static async Task SetCertificateNamesAsync(this ObdenixDevice device, string certificateNames, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // certificateNames is appended to the query exactly as given, with no escaping.
                string url = $"{device.GetBaseUri()}" + "api/webserver/setcertificatenames?certificateNames=" + certificateNames;

                using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                using HttpResponseMessage response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // This unauthorized exception carries no device name, unlike the
                        // data-source methods.
                        throw new Core.IoTDeviceUnauthorizedException();
                    }

                    // The resource text is formatted with the status code, so the user sees which
                    // HTTP status was returned.
                    throw new MessageException(ResourcesHelper.GetValue("General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
                }
            }
        }

        /// <summary>
        /// Always uses HTTP. It returns true on success and throws otherwise, so it never returns
        /// false.
        /// </summary>
        internal static async Task<bool> DenyUnsecureChannel(ObdenixDevice device, CancellationToken cancellationToken)
        {
            string url = $"{device.GetBaseUri()}" + "api/webserver/denyunsecurechannel";

            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
            request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

            HttpResponseMessage response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new Core.IoTDeviceUnauthorizedException();
            }

            // The error body is read only on failure, after 401 has been handled.
            string responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            string errorMessage = null;
            try
            {
                JObject response_json = JsonConvert.DeserializeObject<JObject>(responseString);
                // Expects a JSON object with an "error" key. A missing key makes the indexer
                // return null and ToString throw, which lands in the catch below, as does a
                // non-JSON body.
                errorMessage = response_json["error"].ToString();
            }
            catch
            {
                // Used when no error text could be extracted: only the status code is reported.
                throw new MessageException(ResourcesHelper.GetValue("_General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
            }

            // With a body such as {"error":"busy"} and status 409, the message is formatted with
            // Conflict and busy.
            throw new MessageException(ResourcesHelper.GetValue("_General_ErrorOccurredDuringProcessingTheRequest_Error_0_1", response.StatusCode, errorMessage));
        }

        /// <summary>
        /// Mirrors DenyUnsecureChannel against the allowunsecurechannel endpoint, with the same
        /// success, 401 and error-body handling.
        /// </summary>
        internal static async Task<bool> AllowUnsecureChannel(ObdenixDevice device, CancellationToken cancellationToken)
        {
            string url = $"{device.GetBaseUri()}" + "api/webserver/allowunsecurechannel";

            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
            request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

            HttpResponseMessage response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new Core.IoTDeviceUnauthorizedException();
            }

            string responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            string errorMessage = null;
            try
            {
                JObject response_json = JsonConvert.DeserializeObject<JObject>(responseString);
                // A body without an "error" key or one that is not JSON ends in the catch, exactly
                // as in DenyUnsecureChannel.
                errorMessage = response_json["error"].ToString();
            }
            catch
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
            }

            throw new MessageException(ResourcesHelper.GetValue("_General_ErrorOccurredDuringProcessingTheRequest_Error_0_1", response.StatusCode, errorMessage));
        }

        /// <summary>
        /// Returns a pair of (log entries, error message). Failures from the device or the broker
        /// are returned in the second item instead of thrown, with null logs.
        /// </summary>
        internal static async Task<Tuple<IList<LogEntry>, string>> GetLogsAsync(ObdenixDevice device, LogPeriod logPeriod, LogSource logSource, CancellationToken cancellationToken)
        {

            string payloadString;

            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                /* Code for local network connection */
                string requestUrl = logSource switch
                {
                    LogSource.Runtime => $"{device.GetBaseUri()}api/loglist?logPeriod={logPeriod}&version=2",
                    LogSource.WebServer => $"{device.GetBaseUri(false, true)}api/webserver/logs?logPeriod={logPeriod}",
                    LogSource.IoTDevice => $"{device.GetBaseUri(false, true)}log?logPeriod={logPeriod}",
                };

                using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, requestUrl);
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                HttpResponseMessage result = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);
                // The body is read before checking the status so it can serve as the error text.
                payloadString = await result.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!result.IsSuccessStatusCode)
                {
                    string message;
                    try
                    {
                        // The "?." makes a JSON body without an "error" key give a null message,
                        // while a body that is not JSON makes the whole raw body the message.
                        message = JsonConvert.DeserializeObject<JObject>(payloadString)["error"]?.ToString();
                    }
                    catch
                    {
                        message = payloadString;
                    }

                    return new Tuple<IList<LogEntry>, string>(null, message);
                }

            }
            else
            {
                /* Code for Azure Service Bus connection via MessageBroker */
                try
                {
                    // Enum values are sent as integers, so the broker side must use the same
                    // numbering as LogSource and LogPeriod.
                    var parameters = new Dictionary<string, object>
                    {
                        { "logSource", (int)logSource },
                        { "logPeriod", (int)logPeriod }
                    };

                    payloadString = await MessageBrokerService.SendRequestAsync<string>(device, "WebApiGetLogs", cancellationToken, parameters).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Every exception from the broker call, including cancellation, is turned into
                    // an error message instead of being rethrown.
                    return new Tuple<IList<LogEntry>, string>(null, ex.Message);
                }
            }

            // Both paths deliver a JSON array of log entries. Malformed JSON here throws instead
            // of producing an error tuple.
            IList<LogEntry> logs = JsonConvert.DeserializeObject<IList<LogEntry>>(payloadString);
            return new Tuple<IList<LogEntry>, string>(logs, null);
        }

        #endregion

    }
}
