/*
 * Reads and changes settings on a player device and deploys packages to it. Each method picks one
 * of two transports from device.MainConnectionType: for any type other than AzureServiceBus it
 * makes HTTP calls to paths under device.GetBaseUri(), and for AzureServiceBus it sends a named
 * request through MessageBrokerService. Every direct call, whether through HttpClientSingleton or
 * RestHelper, carries the header from device.GetAuthorizationHeaderValueAsync, and several methods
 * turn a 401 or an UnauthorizedRequestException into IoTDeviceUnauthorizedException. Setters build
 * one set of key/value pairs before branching, so both transports send the same keys.
 * ReadPropertyFromEnvironmentVariableAsync builds on ReadPropertiesFromEnvironmentVariableAsync,
 * parsing its JSON text and looking up a single key.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Network;
using Obdenix.Common.Network.Http;
using Obdenix.Common.Types;
using Obdenix.Designer.AzureServiceBus;
using Obdenix.Designer.Core;
using Obdenix.Designer.RestClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace Obdenix.Designer.Helpers
{
    public static partial class DeviceHelper
    {
        #region settings

        /// <summary>
        /// Sends the debug flag under the key DebugMode; bool.ToString with InvariantCulture yields
        /// the text "True" or "False", and that text is what both transports carry.
        /// </summary>
        internal static async Task SetDebugModeAsync(ObdenixDevice device, CancellationToken cancellationToken, bool debugMode)
        {
            var data = new Dictionary<string, string> { { "DebugMode", debugMode.ToString(CultureInfo.InvariantCulture) } };

            // Every method below uses the same switch: only AzureServiceBus goes through the
            // message broker, and every other connection type talks HTTP to the device directly.
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                string path = $"{device.GetBaseUri()}api/debugmode";
                // The authorization header is fetched by awaiting GetAuthorizationHeaderValueAsync
                // before PutAsync starts, so a new header value is obtained on every call.
                await RestHelper.PutAsync(path, data, null, null, cancellationToken, true, await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false)).ConfigureAwait(false);
            }
            else
            {
                // The broker API takes object values, so the string dictionary is copied into a
                // Dictionary<string, object> with the same keys and text values.
                await MessageBrokerService.SendRequestAsync(device, "ApiSetDebugMode", cancellationToken, data.ToDictionary(kvp => kvp.Key, kvp => (object)kvp.Value)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Exchanges a username and password for a token. On the HTTP path a 404 returns null, and
        /// for every other status the response body is passed to JsonConvert as it is.
        /// </summary>
        public static async Task<DataModels.UserTokenResponse> GetDeviceUserTokenAsync(ObdenixDevice device, string username, string password, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                using HttpRequestMessage request = new(HttpMethod.Post, $"{device.GetBaseUri()}api/usertoken");
                // Basic authentication is the Base64 of "username:password" in ASCII; for example,
                // "a" and "b" give "a:b", which encodes to "YTpi". Encoding.ASCII turns any
                // non-ASCII character into '?' before encoding.
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password)));

                using HttpResponseMessage response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);

                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }

                // The body is read with the caller's cancellation token and deserialized into
                // UserTokenResponse.
                return JsonConvert.DeserializeObject<DataModels.UserTokenResponse>(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false));
            }
            else
            {
                // On the broker path the reply string from ApiGetUserToken is deserialized
                // directly, so no separate not-found case exists here.
                return JsonConvert.DeserializeObject<DataModels.UserTokenResponse>(await MessageBrokerService.SendRequestAsync<string>(device, "ApiGetUserToken", cancellationToken).ConfigureAwait(false));
            }
        }

        /// <summary>
        /// Gets a keyboard layout from the player. Returns enum: KeyboardLayout.
        /// BACKGROUND: Keyboard layouts are set on the player itself. This function retrieves the layout from the connected player.
        /// Returns 0 (unknown), 1 (US layout), 2 (German layout), 3 (Swiss layout).
        /// </summary>
        /// <returns></returns>
        public static async Task<KeyboardLayout> GetKeyboardLayoutAsync(ObdenixDevice device, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                using HttpRequestMessage request = new(HttpMethod.Get, $"{device.GetBaseUri()}device/getkeyboardlayout");
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                using HttpResponseMessage response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    // The raw response text is passed to KeyboardLayoutHelper.GetKeyboardLayout,
                    // which turns it into the enum value.
                    return KeyboardLayoutHelper.GetKeyboardLayout(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // A 401 is raised as IoTDeviceUnauthorizedException and is not folded into a
                    // default layout.
                    throw new IoTDeviceUnauthorizedException();
                }
                else
                {
                    // Any other non-success status, such as 500, returns KeyboardLayout.German
                    // instead of throwing.
                    return KeyboardLayout.German;
                }
            }
            else
            {
                // On the broker path the reply string goes through the same KeyboardLayoutHelper
                // conversion as the HTTP body.
                return KeyboardLayoutHelper.GetKeyboardLayout(await MessageBrokerService.SendRequestAsync<string>(device, "GetKeyboardLayout", cancellationToken).ConfigureAwait(false));
            }
        }

        /// <summary>
        /// Unlike the getters, the setters build their path with GetBaseUri(false, true) rather
        /// than the parameterless overload.
        /// </summary>
        internal static async Task SetKeyboardLayoutAsync(ObdenixDevice device, CancellationToken cancellationToken, KeyboardLayout layout)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                try
                {
                    string setPath = $"{device.GetBaseUri(false, true)}device/setkeyboardlayout";
                    // The enum is turned into a key by KeyboardLayoutHelper.GetLayoutKey and sent
                    // under the name lanKey, the same key the broker branch uses.
                    await RestHelper.PutAsync(setPath, new Dictionary<string, string> { { "lanKey", KeyboardLayoutHelper.GetLayoutKey(layout) } }, null, null, cancellationToken, false, await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false)).ConfigureAwait(false);
                }
                catch (UnauthorizedRequestException)
                {
                    // RestHelper reports a rejected request as UnauthorizedRequestException;
                    // turning it into IoTDeviceUnauthorizedException gives callers the same type
                    // that the direct GET methods throw on 401.
                    throw new IoTDeviceUnauthorizedException();
                }
            }
            else
            {
                // The broker request carries the same lanKey entry, typed as object.
                Dictionary<string, object> data = new() { { "lanKey", KeyboardLayoutHelper.GetLayoutKey(layout) } };
                await MessageBrokerService.SendRequestAsync(device, "SetKeyboardLayout", cancellationToken, data).ConfigureAwait(false);
            }
        }

        #endregion

        #region audiodevice

        /// <summary>
        /// Gets a list of available Audio Output devices.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<List<string>> GetAudioOutputDevicesAsync(ObdenixDevice device, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                using HttpRequestMessage request = new(HttpMethod.Get, $"{device.GetBaseUri()}device/getaudiooutputdevices");
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                using HttpResponseMessage response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    // The device answers with names separated by ';' and empty entries are
                    // dropped, so "Speakers;;HDMI;" gives ["Speakers", "HDMI"] and an empty body
                    // gives an empty list. The list keeps the order the device sent.
                    return (await response.Content.ReadAsStringAsync().ConfigureAwait(false)).Split(';', StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Only 401 throws; every other failure status falls through to the empty list
                    // below.
                    throw new IoTDeviceUnauthorizedException();
                }
                else
                {
                    // A failed request and a device with no outputs both produce an empty list, so
                    // callers cannot tell them apart by the result.
                    return new List<string>();
                }
            }
            else
            {
                // The broker reply is split with the same ';' rule as the HTTP body.
                return (await MessageBrokerService.SendRequestAsync<string>(device, "GetAudioOutputDevices", cancellationToken).ConfigureAwait(false)).Split(';', StringSplitOptions.RemoveEmptyEntries).ToList();
            }
        }

        /// <summary>
        /// Sets an Audio Output device for the player.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static async Task SetAudioOutputDeviceAsync(ObdenixDevice device, CancellationToken cancellationToken, int index)
        {
            // Selects an output device by its numeric index. The HTTP form sends the index as text
            // under id, and the broker sends it as an int.
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                try
                {
                    string setPath = $"{device.GetBaseUri(false, true)}device/setaudiooutputdevice";
                    // The number is sent as text in the form body; for example, index 2 becomes
                    // "2".
                    await RestHelper.PutAsync(setPath, new Dictionary<string, string> { { "id", index.ToString() } }, null, null, cancellationToken, false, await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false)).ConfigureAwait(false);
                }
                catch (UnauthorizedRequestException)
                {
                    // Maps RestHelper's unauthorized failure to the same exception type as the
                    // other direct calls.
                    throw new IoTDeviceUnauthorizedException();
                }
            }
            else
            {
                // The broker keeps the index as an int under the same key id.
                var data = new Dictionary<string, object> { { "id", index } };
                await MessageBrokerService.SendRequestAsync(device, "SetAudioOutputDevice", cancellationToken, data).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets a list of available microphones.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>List of microphone names.</returns>
        public static async Task<List<string>> GetCaptureDevicesAsync(ObdenixDevice device, CancellationToken cancellationToken)
        {
            // Mirrors GetAudioOutputDevicesAsync for capture devices: same ';' splitting, the same
            // 401 exception and the same empty list on other failures.
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                using HttpRequestMessage request = new(HttpMethod.Get, $"{device.GetBaseUri()}device/getcapturedevices");
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                using HttpResponseMessage response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    // For example, "Mic A;Mic B" gives two entries, and a trailing ';' adds none.
                    return (await response.Content.ReadAsStringAsync().ConfigureAwait(false)).Split(';', StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new IoTDeviceUnauthorizedException();
                }
                else
                {
                    // Any failure status other than 401 returns an empty list rather than an
                    // error.
                    return new List<string>();
                }
            }
            else
            {
                // The broker path uses the request name GetCaptureDevices and applies the same
                // split.
                return (await MessageBrokerService.SendRequestAsync<string>(device, "GetCaptureDevices", cancellationToken).ConfigureAwait(false)).Split(';', StringSplitOptions.RemoveEmptyEntries).ToList();
            }
        }

        /// <summary>
        /// Mirrors SetAudioOutputDeviceAsync, sending the index to the capture device endpoint or
        /// to the SetCaptureDevice broker request.
        /// </summary>
        public static async Task SetCaptureDeviceAsync(ObdenixDevice device, CancellationToken cancellationToken, int index)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                try
                {
                    string setPath = $"{device.GetBaseUri(false, true)}device/setcapturedevice";
                    // The index travels as text under id, just as in the audio output setter.
                    await RestHelper.PutAsync(setPath, new Dictionary<string, string> { { "id", index.ToString() } }, null, null, cancellationToken, false, await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false)).ConfigureAwait(false);
                }
                catch (UnauthorizedRequestException)
                {
                    // Unauthorized failures from RestHelper are turned into the device-specific
                    // exception.
                    throw new IoTDeviceUnauthorizedException();
                }
            }
            else
            {
                var data = new Dictionary<string, object> { { "id", index } };
                // On the broker path the index stays an int.
                await MessageBrokerService.SendRequestAsync(device, "SetCaptureDevice", cancellationToken, data).ConfigureAwait(false);
            }
        }

        #endregion

        #region proxy

        /// <summary>
        /// Gets the proxy configuration set on the player
        /// </summary>
        /// <param name="device"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>Current proxy configuration</returns>
        public static async Task<Proxy> GetDeviceProxyAsync(ObdenixDevice device, CancellationToken cancellationToken)
        {
            // On the HTTP path RestHelper.GetAsync<Proxy> returns the typed proxy, and this method
            // adds no status mapping of its own.
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                string path = $"{device.GetBaseUri()}api/proxy";
                return await RestHelper.GetAsync<Proxy>(path, null, null, cancellationToken, true, await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false)).ConfigureAwait(false);
            }
            else
            {
                // The broker reply is a JSON string and is deserialized into Proxy here.
                return JsonConvert.DeserializeObject<Proxy>(await MessageBrokerService.SendRequestAsync<string>(device, "ApiGetProxy", cancellationToken).ConfigureAwait(false));
            }
        }

        /// <summary>
        /// Writes the proxy settings to the device. A missing or empty proxy is sent as a request
        /// to disable the proxy, not as an error.
        /// </summary>
        public static async Task SetDeviceProxyAsync(ObdenixDevice device, Proxy proxy, CancellationToken cancellationToken)
        {
            var values = new Dictionary<string, string>();

            // With a null or empty proxy, only Enable=0 is sent and the Address and bypass keys
            // are left out entirely.
            if (proxy == null || proxy.IsEmpty)
            {
                values.Add("Enable", "0");
            }
            else
            {
                values.Add("Enable", "1");
                values.Add("Address", proxy.Address);
                // Booleans are encoded as "1" or "0", the same format the Enable flag uses.
                values.Add("BypassProxyOnLocal", proxy.BypassProxyOnLocal ? "1" : "0");
                // The bypass entries are joined with ';'; for example, ["localhost", "10.*"]
                // becomes "localhost;10.*".
                values.Add("BypassList", string.Join(";", proxy.BypassList));
            }

            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                using HttpRequestMessage request = new(HttpMethod.Post, $"{device.GetBaseUri()}api/proxy");
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                using FormUrlEncodedContent content = new(values);
                // The content is attached to the request, and both are disposed when the method
                // leaves this block.
                request.Content = content;

                using HttpResponseMessage response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);
                // Only exactly 200 counts as success. Any other status, including another 2xx such
                // as 204, ends in an exception.
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        break;
                    case HttpStatusCode.Unauthorized:
                        throw new IoTDeviceUnauthorizedException();
                    default:
                        // The status code is placed into a localized message taken from the
                        // resources.
                        throw new MessageException(ResourcesHelper.GetValue("_General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
                }
            }
            else
            {
                // The broker gets the same form values, copied to object-typed values.
                await MessageBrokerService.SendRequestAsync(device, "ApiProxy", cancellationToken, values.ToDictionary(kvp => kvp.Key, kvp => (object)kvp.Value)).ConfigureAwait(false);
            }
        }

        #endregion

        #region device name

        /// <summary>
        /// Sets a new device name for the device.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="newName"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task SetDeviceNameAsync(ObdenixDevice device, string newName, CancellationToken cancellationToken)
        {
            // The new name is sent twice: as Base64 of its UTF-8 bytes under newdevicename and as
            // plain text under name. For example, "Ab" encodes to "QWI=".
            string base64DeviceName = Convert.ToBase64String(Encoding.UTF8.GetBytes(newName));

            var data = new Dictionary<string, string> { { "newdevicename", base64DeviceName }, { "name", newName } };

            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                try
                {
                    string path = $"{device.GetBaseUri(false, true)}device/name";
                    // Both entries go in one PUT body, so the device receives the encoded and the
                    // plain form together.
                    await RestHelper.PutAsync(path, data, null, null, cancellationToken, false, await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false)).ConfigureAwait(false);
                }
                catch (UnauthorizedRequestException)
                {
                    // Rejections from RestHelper are turned into IoTDeviceUnauthorizedException,
                    // as in the other setters.
                    throw new IoTDeviceUnauthorizedException();
                }
            }
            else
            {
                // The broker request DeviceRename gets the same two entries, typed as object.
                await MessageBrokerService.SendRequestAsync(device, "DeviceRename", cancellationToken, data.ToDictionary(kvp => kvp.Key, kvp => (object)kvp.Value));
            }
        }

        #endregion

        #region deploy

        /// <summary>
        /// Deploys a package to a device.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="packageFileData"></param>
        /// <param name="deleteDatabase"></param>
        /// <param name="uploadDefinedData"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>A tuple with a boolean for success of deployment and a boolean for activation state of the app on the target device.</returns>
        public static async Task<(bool, bool, Exception)> DeployPackageAsync(ObdenixDevice device, byte[] packageFileData, CancellationToken cancellationToken, bool deleteDatabase, string uploadDefinedData = null)
        {
            // Returns (success, activated, error). On the HTTP path the outcome is taken from the
            // response status and body, and on the broker path only from whether the request
            // completed. HTTP failures after a response are returned as the third item instead of
            // being thrown.
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                using HttpRequestMessage request = new(HttpMethod.Post, $"{device.GetBaseUri()}api/upload");
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                using MultipartFormDataContent content = new($"Upload----{DateTime.Now.ToString(CultureInfo.InvariantCulture)}");
                // The package part is named "Obdenix", and its file name is built through
                // ReplaceWith.
                content.Add(new StreamContent(new MemoryStream(packageFileData)), "Obdenix", "Obdenix.{0}".ReplaceWith("pbmx"));

                if (uploadDefinedData != null)
                {
                    // This part is added only when uploadDefinedData is not null; an empty string
                    // still produces an empty UploadDefinedData.json part.
                    content.Add(new StreamContent(new MemoryStream(Encoding.UTF8.GetBytes(uploadDefinedData))), "UploadDefinedData", "UploadDefinedData.json");
                }

                // The flag is sent as a small JSON document; ToLower turns "True" into "true", so
                // true gives {"DeleteDatabase":true}.
                content.Add(new StreamContent(new MemoryStream(Encoding.UTF8.GetBytes("{\"DeleteDatabase\":" + deleteDatabase.ToString().ToLower() + "}"))), "DeleteDatabase", "DeleteDatabase.json");
                // The multipart content and its stream parts are owned by this request and
                // disposed with the using declaration.
                request.Content = content;

                // Only HttpRequestException is caught around the send. That case reports
                // (false, false, exception).
                try
                {
                    using HttpResponseMessage response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);
                    // Both flags start true, and only the branches below clear them; the error
                    // stays null unless a failure branch sets it.
                    bool success = true;
                    bool activated = true;
                    Exception error = null;

                    if (response.IsSuccessStatusCode)
                    {
                        JsonResult jsonResult = JsonHelper.DeserializeResult(await response.Content.ReadAsStringAsync().ConfigureAwait(false));

                        // On a success status, a body whose Message equals "OK" in any case clears
                        // activated, so "ok" gives (true, false, null). A null result, a null
                        // message or any other text keeps (true, true, null).
                        if (jsonResult != null && (jsonResult.Message?.Equals("OK", StringComparison.OrdinalIgnoreCase) ?? false))
                        {
                            activated = false;
                        }
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // A 401 is returned as the error item with success false and activated
                        // left true.
                        error = new IoTDeviceUnauthorizedException();
                        success = false;
                    }
                    else if (response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        success = false;

                        // The status name "BadRequest" is the fallback detail if no message can be
                        // read from the body.
                        string errorMessage = response.StatusCode.ToString();
                        if (response.Content != null)
                        {
                            try
                            {
                                JObject httpRequestException = JsonConvert.DeserializeObject<JObject>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                                // Takes the first property of the "errors" object and its first
                                // value; for example, {"errors":{"Package":["too big"]}} gives
                                // "too big". Any other shape throws into the catch below and keeps
                                // the fallback.
                                errorMessage = (httpRequestException["errors"].First as JProperty).Value.First.ToString();
                            }
                            catch
                            {
                                // do not provide the detailed error information when deserialization of the data stream fails
                            }
                        }

                        // The detail text and the status code are combined into a localized
                        // MessageException.
                        error = new MessageException(ResourcesHelper.GetValue("_General_ErrorOccurredDuringProcessingTheRequest_Error_0_1", response.StatusCode, errorMessage));
                    }
                    else
                    {
                        // Every other failure status yields a generic localized error with the
                        // status code, and success false.
                        error = new MessageException(ResourcesHelper.GetValue("_General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
                        success = false;
                    }

                    return (success, activated, error);
                }
                catch (HttpRequestException ex)
                {
                    // A transport failure reports both flags false.
                    return (false, false, ex);
                }
            }
            else
            {
                // The broker path rejects packages above 20 * 1024 * 1024 = 20,971,520 raw bytes
                // before encoding. Base64 then adds about a third, so a 20 MiB package becomes
                // about 27 MiB of text.
                if (packageFileData.Length > (20 * 1024 * 1024))
                {
                    // The size error is returned in the tuple, not thrown, matching how the other
                    // failures are reported.
                    return (false, false, new Common.AzureServiceBus.Exceptions.ProjectTooLargeForCloudException(ResourcesHelper.GetValue("MessageBrokerClient_ProjectExceedsMaximumOf20MbAndCannotBeSendUsingTheCloudConnection")));
                }

                // The package travels as a Base64 string. UploadDefinedData may be null here, and
                // DeleteDatabase carries the same JSON text as the HTTP part.
                var data = new Dictionary<string, object>
                {
                    ["Package"] = Convert.ToBase64String(packageFileData),
                    ["UploadDefinedData"] = uploadDefinedData,
                    ["DeleteDatabase"] = "{\"DeleteDatabase\":" + deleteDatabase.ToString().ToLower() + "}"
                };

                try
                {
                    await MessageBrokerService.SendRequestAsync<string>(device, "ApiUpload", cancellationToken, data).ConfigureAwait(false);
                    // Once the broker request completes, activated is reported true, because no
                    // reply content is checked on this path.
                    return (true, true, null);
                }
                catch (Exception ex)
                {
                    // Every exception from the broker call, cancellation included, becomes (false,
                    // false, ex) instead of propagating.
                    return (false, false, ex);
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns (value, exists). No properties gives (string.Empty, null), a found key gives
        /// (its value, true), a missing key gives (null, false), and any failure gives (null,
        /// exists). Exists stays null when the failure happens before the lookup, for example an
        /// unauthorized device.
        /// </summary>
        public static async Task<Tuple<string, bool?>> ReadPropertyFromEnvironmentVariableAsync(ObdenixDevice device, string propertyName, CancellationToken cancellationToken)
        {
            bool? propertyExists = null;
            try
            {
                // The cast with "as" turns a JSON array or scalar into null, which is then handled
                // like an empty object.
                var propertyList = JsonConvert.DeserializeObject(await ReadPropertiesFromEnvironmentVariableAsync(device, cancellationToken).ConfigureAwait(false)) as JObject;
                if (propertyList == null || propertyList.Count == 0)
                {
                    return new Tuple<string, bool?>(string.Empty, propertyExists);
                }

                // The key lookup is case-sensitive, so "Name" and "name" are different properties.
                propertyExists = propertyList.ContainsKey(propertyName);
                // A missing key yields a null token, and "?." turns it into a null value while
                // exists is false.
                return new Tuple<string, bool?>(propertyList[propertyName]?.ToObject<string>(), propertyExists);
            }
            catch (Exception)
            {
                // Errors from fetching or parsing are swallowed here and reported only through the
                // null value.
                return new Tuple<string, bool?>(null, propertyExists);
            }
        }

        /// <summary>
        /// Returns the device's system properties as raw text, which
        /// ReadPropertyFromEnvironmentVariableAsync parses as a JSON object.
        /// </summary>
        public static async Task<string> ReadPropertiesFromEnvironmentVariableAsync(ObdenixDevice device, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                using HttpRequestMessage request = new(HttpMethod.Get, $"{device.GetBaseUri()}api/systemproperties");
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                using HttpResponseMessage response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);
                // Unlike the list getters, this method throws on any failure status instead of
                // returning a default.
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // A 401 becomes IoTDeviceUnauthorizedException, which the single-property
                    // reader above catches and reports as a null value.
                    throw new IoTDeviceUnauthorizedException();
                }
                else
                {
                    // Other failure statuses produce a localized MessageException that carries the
                    // status code.
                    throw new MessageException(ResourcesHelper.GetValue("General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
                }
            }
            else
            {
                // The broker reply string is returned as it is, with no parsing at this level.
                return await MessageBrokerService.SendRequestAsync<string>(device, "ApiGetSystemProperties", cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
