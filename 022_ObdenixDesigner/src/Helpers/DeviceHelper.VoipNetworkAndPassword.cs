/*
 * Reads and changes a device's settings over one of two transports, chosen in each method by the
 * device's main connection type: a direct HTTP call to the device's base URI carrying the device's
 * authorization header, or a named request through MessageBrokerService when the type is
 * AzureServiceBus. The operations cover VoIP settings, system properties, screenshots, network
 * connections, the default admin account, the password-change prompt flag, the password itself and
 * a restart. On the HTTP path a 401 usually becomes IoTDeviceUnauthorizedException and other
 * failures a MessageException with localized text. SaveConnectionsAsync races its request against
 * the CheckIpAddress ping loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Models;
using Obdenix.Common.Network.Http;
using Obdenix.Common.Types;
using Obdenix.Designer.AzureServiceBus;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.RestClient;

namespace Obdenix.Designer.Helpers
{
    public static partial class DeviceHelper
    {
        /// <summary>
        /// Returns the device's VoIP settings, read from a dedicated endpoint over HTTP or from the
        /// VOIP node of the full system properties over the broker.
        /// </summary>
        public static async Task<VoipSettingsModel> ReadVoipSettingsAsync(ObdenixDevice device, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // The relative path is appended to the base URI's string form, so that string has
                // to end with a slash for the path to resolve as intended.
                using var request = new HttpRequestMessage(HttpMethod.Get, device.GetBaseUri(false, false)?.ToString() + "api/getvoipdata");
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);
                using var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken, false).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    // A successful response with an empty body yields a default VoipSettingsModel
                    // instead of the null that deserializing nothing would give.
                    return string.IsNullOrEmpty(json) ? new VoipSettingsModel() : JsonConvert.DeserializeObject<VoipSettingsModel>(json);
                }

                // Only 401 gets its own exception type; any other non-success status, such as 500,
                // becomes a MessageException whose text includes that status.
                throw response.StatusCode == HttpStatusCode.Unauthorized ?
                    new IoTDeviceUnauthorizedException() :
                    new MessageException(ResourcesHelper.GetValue("General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));

            }
            else
            {
                var json = await MessageBrokerService.SendRequestAsync<string>(device, "ApiGetSystemProperties", cancellationToken).ConfigureAwait(false);

                // The broker returns every system property as one JSON object, and only the "VOIP"
                // member is converted to the model.
                return JObject.Parse(json)["VOIP"].ToObject<VoipSettingsModel>();
            }
        }

        /// <summary>
        /// Posts the settings as UTF-8 JSON; on the HTTP path only a 200 response counts as
        /// success, so another 2xx status falls into the error branch.
        /// </summary>
        public static async Task SaveVoipSettingsAsync(ObdenixDevice device, VoipSettingsModel voip, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, device.GetBaseUri(false, false)?.ToString() + "api/setvoipdata");
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                // Serialized with Newtonsoft defaults, so property names match those that
                // ReadVoipSettingsAsync deserializes.
                var json = JsonConvert.SerializeObject(voip);
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");

                using var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken, false).ConfigureAwait(false);
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        break;
                    case HttpStatusCode.Unauthorized:
                        throw new IoTDeviceUnauthorizedException();
                    default:
                        {
                            // The error body is expected to be a JSON object with an "error"
                            // member, such as {"error":"bad value"}.
                            var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            string error = null;
                            try
                            {
                                // If the body is not JSON, or lacks "error" so the indexer gives
                                // null and ToString throws, the catch below swaps in the generic
                                // status-only message.
                                error = JsonConvert.DeserializeObject<JObject>(result)["error"].ToString();
                            }
                            catch
                            {
                                throw new MessageException(ResourcesHelper.GetValue("_General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
                            }

                            // Reached only when the "error" text was found, which is passed to the
                            // resource string along with the status code.
                            throw new MessageException(ResourcesHelper.GetValue("_General_ErrorOccurredDuringProcessingTheRequest_Error_0_1", response.StatusCode, error));
                        }
                }
            }
        }

        /// <summary>
        /// Sends each property as a name/value pair; update picks the "update" endpoint or broker
        /// command instead of the plain one, so a caller chooses between the two operations through
        /// one method.
        /// </summary>
        public static async Task SavePropertiesAsEnvironmentVariableAsync(ObdenixDevice device, PropertyInfoCollection properties, CancellationToken cancellationToken, bool update = false)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // For example update = true gives ".../api/updatesystemproperties", and false
                // gives ".../api/systemproperties".
                using var request = new HttpRequestMessage(HttpMethod.Post, device.GetBaseUri(false, false)?.ToString() + "api/" + (update ? "updatesystemproperties" : "systemproperties"));
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                // ToDictionary throws ArgumentException if two properties share a Name, so names
                // must be unique before this call; the values are form-url-encoded, not JSON.
                using var c = new FormUrlEncodedContent(properties.ToDictionary(k => k.Name, e => e.Value));
                request.Content = c;

                using var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken, false).ConfigureAwait(false);
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        break;
                    case HttpStatusCode.Unauthorized:
                        throw new IoTDeviceUnauthorizedException();
                    default:
                        {
                            var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            string error = null;
                            try
                            {
                                // Same error-body handling as in SaveVoipSettingsAsync: a JSON
                                // "error" member gives a detailed message, anything else the
                                // generic one.
                                error = JsonConvert.DeserializeObject<JObject>(result)["error"].ToString();
                            }
                            catch
                            {
                                throw new MessageException(ResourcesHelper.GetValue("_General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
                            }

                            throw new MessageException(ResourcesHelper.GetValue("_General_ErrorOccurredDuringProcessingTheRequest_Error_0_1", response.StatusCode, error));
                        }
                }
            }
            else
            {
                // The broker gets the same pairs, with values boxed to object to fit the parameter
                // dictionary.
                await MessageBrokerService.SendRequestAsync(device, update ? "ApiUpdateSystemProperties" : "ApiSystemProperties", cancellationToken, properties.ToDictionary(kvp => kvp.Name, kvp => (object)kvp.Value)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Fetches raw image bytes from the device and decodes them into a WPF BitmapImage.
        /// </summary>
        public static async Task<BitmapImage> TakeScreenshotAsync(ObdenixDevice device, CancellationToken cancellationToken)
        {
            byte[] data = null;
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // Uses its own ObdenixHttpClient with a default authorization header rather than
                // the shared singleton the other HTTP calls use.
                using var client = new ObdenixHttpClient();
                client.DefaultRequestHeaders.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);
                // Random.Next(10000, 99999) excludes its upper bound, so r is a five-digit number
                // from 10000 to 99998, giving URLs like ".../api/screenshot?r=48213" that differ
                // between calls.
                var uriValue = device.GetBaseUri(false, false)?.ToString() + $"api/screenshot?r={new Random().Next(10000, 99999)}";

                using var message = await client.GetAsync(new Uri(uriValue), cancellationToken).ConfigureAwait(false);
                if (message.IsSuccessStatusCode)
                {
                    data = await message.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                }
                else if (message.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new IoTDeviceUnauthorizedException();
                }
                else
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", message.StatusCode));
                }
            }
            else
            {
                data = await MessageBrokerService.SendRequestAsync<byte[]>(device, "ApiGetScreenshot", cancellationToken).ConfigureAwait(false);
            }

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad makes EndInit read the whole stream at once, so the image does not depend on
            // the MemoryStream afterwards.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = new System.IO.MemoryStream(data);
            bitmap.EndInit();
            // Freezing makes the bitmap read-only and usable from other threads, which matters
            // because after ConfigureAwait(false) this code may not run on the UI thread.
            bitmap.Freeze();

            return bitmap;
        }

        /// <summary>
        /// Returns the device's IPv4 connection list, deserialized from the same JSON shape on both
        /// transports.
        /// </summary>
        public static async Task<List<IPv4Connection>> ReadConnectionsAsync(ObdenixDevice device, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // The base URI arguments here differ from those in the VoIP and property methods,
                // so this endpoint is resolved from a different base.
                using var request = new HttpRequestMessage(HttpMethod.Get, device.GetBaseUri(false, true)?.ToString() + "Connectivity/Network/Configuration");
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);
                using var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken, false).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<List<IPv4Connection>>(json);
                }

                throw response.StatusCode == HttpStatusCode.Unauthorized ?
                    new IoTDeviceUnauthorizedException() :
                    new MessageException(ResourcesHelper.GetValue("General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
            }

            // Reached only for AzureServiceBus, since the HTTP branch either returns or throws.
            var content = await MessageBrokerService.SendRequestAsync<string>(device, "ApiGetConnections", cancellationToken).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<IPv4Connection>>(content);
        }

        /// <summary>
        /// Sends a new connection configuration; because applying it can change the device's
        /// address and cut off the HTTP reply, the request races a ping watch on the old address.
        /// </summary>
        internal static async Task<List<IPv4Connection>> SaveConnectionsAsync(ObdenixDevice device, List<IPv4Connection> connections, CancellationToken cancellationToken)
        {
            // Captured before the request, since the configuration being sent may change the
            // device's IP.
            var oldIp = device.IPAddress;
            // Serialized once and used by both transports; the variable is reused later for the
            // response body.
            string json = JsonHelper.SerializeObject(connections, false);

            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, device.GetBaseUri(true, false)?.ToString() + "Connectivity/Network/Configuration");
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);
                using var content = new StringContent(json);
                request.Content = content;

                using var ipCheckTokenSource = new CancellationTokenSource();
                var ipCheckToken = ipCheckTokenSource.Token;
                // The ping watch stops on its own after two minutes even if the request never
                // finishes.
                ipCheckTokenSource.CancelAfter(TimeSpan.FromMinutes(2));

                // Started before the request, so a drop of the old address during the request is
                // caught.
                var ipCheckTask = CheckIpAddress(oldIp, ipCheckToken);

                var requestTask = HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken, false);

                // Whichever finishes first decides the outcome; the other task is not awaited
                // here.
                await Task.WhenAny(ipCheckTask, requestTask).ConfigureAwait(false);

                if (requestTask.IsCompleted)
                {
                    // Stops the ping loop once the device has answered, so no pings continue
                    // against the old address.
                    ipCheckTokenSource.Cancel();
                    using var response = await requestTask.ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                        if (string.IsNullOrEmpty(json))
                        {
                            throw new MessageException("Obdenix Box response was empty.");
                        }

                        var result = JsonConvert.DeserializeObject<List<IPv4Connection>>(json);

                        // An empty list counts as a failure, the same as an empty body, so a
                        // caller always gets at least one connection back on success.
                        if (result.Count == 0)
                        {
                            throw new MessageException("Obdenix Box response was empty.");
                        }

                        return result;
                    }

                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new IoTDeviceUnauthorizedException();
                    }

                    throw new MessageException(ResourcesHelper.GetValue("General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
                }
                else if (ipCheckTask.IsCompleted)
                {
                    // A result of 1 means the old address stopped answering pings, taken as the
                    // device having moved; its state is set to Querying so it is looked up again.
                    if (ipCheckTask.Result == 1)
                    {
                        device.State = ObdenixDeviceStates.Querying;
                    }

                    // Without a device reply, the submitted list is returned as the assumed new
                    // configuration.
                    return connections;
                }
                throw new MessageException();
            }

            // Over the broker the JSON travels as a single "content" string parameter, and the
            // device's answer is deserialized the same way as the HTTP reply.
            var parameters = new Dictionary<string, object>
            {
                { "content", json }
            };
            var resultAsJson = await MessageBrokerService.SendRequestAsync<string>(device, "ApiConnections", cancellationToken, parameters).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<IPv4Connection>>(resultAsJson);
        }

        /// <summary>
        /// Keeps pinging the IPv4 address every 500ms until ipCheckToken is cancelled.
        /// </summary>
        /// <returns>
        /// 0 if cancelled,
        /// 1 if a ping reply was not successful.
        /// </returns>
        private static async Task<int> CheckIpAddress(string ipAddressString, CancellationToken ipCheckToken)
        {
            // One Ping instance is reused for every attempt and disposed when the loop ends.
            using var ping = new Ping();
            // IPAddress.Parse throws FormatException for a null or malformed address, which faults
            // the returned task before any ping is sent.
            var ipAddress = IPAddress.Parse(ipAddressString);

            while (!ipCheckToken.IsCancellationRequested)
            {
                // The wait uses the token, so cancellation during the 500 ms pause ends the task
                // at once instead of at the next loop check.
                await Task.Delay(500, ipCheckToken).ConfigureAwait(false);
                try
                {
                    // Each ping waits up to 10000 ms, so one iteration can take about 10.5 seconds
                    // when the address is silent.
                    var pingReply = await ping.SendPingAsync(ipAddress, 10000).ConfigureAwait(false);

                    if (pingReply.Status != IPStatus.Success)
                    {
                        return 1;
                    }
                }
                catch { } // ping request failed meaning nobody is listening to this address
            }
            return 0;
        }

        /// <summary>
        /// Creates the device's default admin account, sending a hash of the password rather than
        /// the password itself; the result is true only if the device reports success.
        /// </summary>
        public static async Task<bool> AddDefaultObdenixAdminAccountAndRoleAsync(ObdenixDevice device, string password, CancellationToken cancellationToken)
        {
            using var sha512Provider = SHA512.Create();

            var passwordByte = Encoding.UTF8.GetBytes(password);
            var hashedPasswordByte = sha512Provider.ComputeHash(passwordByte);
            // SHA-512 gives 64 bytes, so the Base64 text is always 88 characters whatever the
            // password length.
            var hashedPassword = Convert.ToBase64String(hashedPasswordByte);

            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                using var request = new HttpRequestMessage(HttpMethod.Put, device.GetBaseUri(false, true)?.ToString() + "api/users/defaultAdmin");
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);
                // The hash goes as the plain-text body of a PUT.
                request.Content = new StringContent(hashedPassword, Encoding.UTF8, "text/plain");

                using var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken, false).ConfigureAwait(false);

                // Any non-success status, including 401, gives false rather than an exception.
                return response.IsSuccessStatusCode;
            }

            var parameters = new Dictionary<string, object>
            {
                { "passwordHash", hashedPassword }
            };

            var result = await MessageBrokerService.SendRequestAsync<string>(device, "ApiAddDefaultUsers", cancellationToken, parameters).ConfigureAwait(false);

            // A broker reply that is not "true" or "false" (in any letter case) gives false.
            return bool.TryParse(result, out var value) ? value : false;
        }

        /// <summary>
        /// Reads whether the device wants the user to change the password; every failure or
        /// unreadable reply gives false rather than throwing.
        /// </summary>
        public static async Task<bool> ReadPromptPasswordChangeFlagAsync(ObdenixDevice device, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, device.GetBaseUri(false, true)?.ToString() + "config/promptpasswordchange");
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                using var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken, false).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    // bool.TryParse ignores letter case and surrounding whitespace, so "True" or "
                    // true " also parse as true.
                    if (bool.TryParse(result, out var value))
                    {
                        return value;
                    }
                }

                return false;

            }

            var resultAsString = await MessageBrokerService.SendRequestAsync<string>(device, "PromptForPasswordChange", cancellationToken).ConfigureAwait(false);

            return bool.TryParse(resultAsString, out var valueAsBool) ? valueAsBool : false;
        }

        /// <summary>
        /// Changes the device password by one of four routes: HTTP or broker, each split by whether
        /// the device user is a Windows admin.
        /// </summary>
        public static async Task SetDevicePasswordAsync(ObdenixDevice device, string newPassword, CancellationToken cancellationToken, bool setChangePasswordFlag = false)
        {
            // get user name for authentication
            var username = device.Username.Split('/', '\\').Last();

            // Convert password to hash base64
            var hashedPassword = CryptoHelper.SHA512Hash(newPassword);
            // The hash string from CryptoHelper is itself turned into UTF-8 bytes and
            // Base64-encoded, a different encoding from the raw-digest Base64 in
            // AddDefaultObdenixAdminAccountAndRoleAsync.
            var hashedPasswordBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(hashedPassword));

            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // The Windows admin route sends the new password itself to the User endpoint and
                // does not use the hash.
                if (device.IsWindowsAdminUser.AsBoolean())
                {
                    // The flag is appended with bool.ToString, so the query reads
                    // "changeDefaultPasswordFlag=True" or "=False"; the body is encoded as UTF-16.
                    using var req = new HttpRequestMessage
                    {
                        RequestUri = new Uri(device.GetBaseUri(false, true)?.ToString() + "User?changeDefaultPasswordFlag=" + setChangePasswordFlag.ToString()),
                        Method = HttpMethod.Put,
                        Content = new StringContent(newPassword, Encoding.Unicode),
                    };

                    // The box takes the old password from Basic credentials.
                    req.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes($"{device.Username}:{device.Password}")));

                    try
                    {
                        using var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(req, cancellationToken, false).ConfigureAwait(false);

                        if (response.IsSuccessStatusCode)
                        {

                            string result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            // A success status can still carry the exact body "false", which is
                            // treated as a rejected change.
                            if (result == "false")
                            {
                                throw new MessageException(ResourcesHelper.GetValue("DeviceHelper_PasswordCouldNotBeSet_"));
                            }
                        }
                        else
                        {

                            string result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new MessageException(ResourcesHelper.GetValue("DeviceHelper_PasswordCouldNotBeSet_") + "\r\n" + result);
                        }
                    }
                    catch (HttpRequestException)
                    {
                        // A transport-level failure ends the method without an error, so a caller
                        // cannot tell it from success.
                        return;
                    }
                    return;
                }

                // Non-admin route: the username goes in the query string and both the hash and the
                // new password in a form body.
                using var request = new HttpRequestMessage(HttpMethod.Post, $"{device.GetBaseUri(false, true)}api/v2/users/changePassword?username={username}");
                request.Content = new FormUrlEncodedContent(new Dictionary<string, string> { { "passwordHash", hashedPasswordBase64 }, { "newPassword", newPassword } });
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                using var passwordResponse = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken, false).ConfigureAwait(false);

                // Only 401 is checked by status; any other outcome is judged by the body below.
                if (passwordResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new IoTDeviceUnauthorizedException();
                }

                var passwordResponseResult = await passwordResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

                // An empty body means success; any non-empty body, whatever the status, is read as
                // {"Error": "..."} and its text is thrown.
                if (!string.IsNullOrEmpty(passwordResponseResult))
                {
                    var errorObject = new { Error = string.Empty };
                    var obdenixError = JsonConvert.DeserializeAnonymousType(passwordResponseResult, errorObject);
                    throw new MessageException(obdenixError.Error);
                }
                return;
            }

            // The broker gets every value both HTTP routes use, including the old password, and
            // the command name alone picks the route.
            var parameters = new Dictionary<string, object>
            {
                { "newPassword", newPassword },
                { "oldPassword", device.Password },
                { "userName", username },
                { "changeDefaultPasswordFlag", setChangePasswordFlag },
                { "passwordHash", hashedPasswordBase64 }
            };

            if (device.IsWindowsAdminUser.AsBoolean())
            {
                await MessageBrokerService.SendRequestAsync(device, "PasswordChange", cancellationToken, parameters).ConfigureAwait(false);
            }
            else
            {
                await MessageBrokerService.SendRequestAsync(device, "ApiChangePassword", cancellationToken, parameters).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Asks the device to restart after a delay of 2, using the option "r" over HTTP and
        /// "restart" over the broker.
        /// </summary>
        public static async Task RestartDeviceAsync(ObdenixDevice device, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                try
                {
                    var queryParameters = new Dictionary<string, string>
                    {
                        { "option", "r" },
                        { "delay", "2" }
                    };
                    // The option and delay go as query parameters; RestHelper reports a 401 as
                    // UnauthorizedRequestException, translated below into the device-level
                    // exception the other methods throw.
                    await RestHelper.PostAsync(device.GetBaseUri(false, true)?.ToString() + "device/status",
                            null, null, cancellationToken, queryParameters, null, true,
                            await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false))
                        .ConfigureAwait(false);
                }
                catch (UnauthorizedRequestException)
                {
                    throw new IoTDeviceUnauthorizedException();
                }
            }
            else
            {
                var parameters = new Dictionary<string, object>
                {
                    { "option", "restart" },
                    { "delay", "2" }
                };
                await MessageBrokerService.SendRequestAsync(device, "DeviceControl", cancellationToken, parameters).ConfigureAwait(false);
            }
        }
    }
}
