/*
 * Reads and writes a device's user list, roles, current user role, cloud settings and Wi-Fi
 * credentials, either over the local network or through the message broker. Every method first
 * checks `device.MainConnectionType`. For a non-broker device it builds an HTTP request to
 * `device.GetBaseUri()` plus a fixed path, attaches the header from
 * `GetAuthorizationHeaderValueAsync` and sends it through
 * `HttpClientSingleton.Instance.SendProxyAwareAsync`. For a broker device it calls
 * `MessageBrokerService.SendRequestAsync` with a named command, or answers from local values. HTTP
 * 401 becomes `IoTDeviceUnauthorizedException`, and other failures become a `MessageException`
 * with a resource text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using Obdenix.Designer.AzureServiceBus;
using Obdenix.Designer.Core;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Network.Http;
using Obdenix.Designer.DataModels;
using System.Globalization;
using Obdenix.Designer.DataModels.Network;
using Obdenix.Designer.RestClient;
using Task = System.Threading.Tasks.Task;
using Obdenix.Designer.ViewModels;

namespace Obdenix.Designer.Helpers
{
    public static partial class DeviceHelper
    {
        /// <summary>
        /// Returns the box's user list, read from the "data" member of a JSON reply whose "error"
        /// member, when set, is raised instead. The HTTP path calls the v2 users endpoint, and the
        /// broker path sends "ApiGetUsers" with "V2.0", so both paths read the same payload shape.
        /// </summary>
        public static async Task<List<User>> GetUsersAsync(ObdenixDevice device, CancellationToken cancellationToken)
        {
            string result;
            // Every connection type except the broker, not only HTTP, takes the request path here.
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, device.GetBaseUri() + "api/v2/users"))
                {
                    // The authorization header is awaited before sending, so a failure to get
                    // credentials surfaces before any network call.
                    request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                    using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                    {
                        // Only 401 and 404 are mapped to exceptions here. Every other status,
                        // success or not, falls to `default` and has its body parsed below.
                        switch (response.StatusCode)
                        {
                            case System.Net.HttpStatusCode.Unauthorized:
                                throw new IoTDeviceUnauthorizedException();
                            case System.Net.HttpStatusCode.NotFound:
                                // A 404 means the box has no v2 users endpoint, so the user is
                                // told to update rather than shown an empty list.
                                throw new MessageException(ResourcesHelper.GetValue("_General_ThisVersionDoesNotSupportUserManagement_PleaseUpdateThePeakb"));//_General_ThisVersionDoesNotSupportUserManagement_PleaseUpdateThePeakb
                            default:
                                result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                                break;
                        }
                    }
                }
            }
            else
            {
                // The broker reply is taken as a raw JSON string and goes through the same parsing
                // as the HTTP body.
                result = await MessageBrokerService.SendRequestAsync<string>(device, "ApiGetUsers", cancellationToken, null, "V2.0").ConfigureAwait(false);
            }

            // This template only gives the JSON shape: the box answers the list under "data". A
            // non-empty Error wins over any users in the same payload.
            var temp = new {Error = string.Empty, Data = new List<User>()};
            var arr = JsonConvert.DeserializeAnonymousType(result, temp);
            // An error text that is null or empty counts as no error, so `Data` is returned; for
            // example `{"error":"","data":[...]}` yields the list.
            if (arr.Error.IsNullOrEmpty() == false)
            {
                throw new MessageException(arr.Error);
            }
            return arr.Data;
        }

        /// <summary>
        /// Sends the full user list to the box as JSON. On the HTTP path an empty response body
        /// means success. Any non-empty body is read as an error object, and its "error" text is
        /// thrown.
        /// </summary>
        public static async Task UpdateUsersAsync(ObdenixDevice device, List<User> users, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, device.GetBaseUri() + "api/v2/users"))
                {
                    request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);
                    // The whole list is serialized in one body, so it replaces the set held on the
                    // box rather than adding to it.
                    request.Content = new StringContent(JsonConvert.SerializeObject(users));

                    using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            throw new IoTDeviceUnauthorizedException();
                        }
                        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            throw new MessageException(ResourcesHelper.GetValue("_General_ThisVersionDoesNotSupportUserManagement_PleaseUpdateThePeakb"));//_General_ThisVersionDoesNotSupportUserManagement_PleaseUpdateThePeakb
                        }
                        // Success is judged only by the body being empty, not by the status code,
                        // once 401 and 404 are excluded.
                        string result = await response.Content.ReadAsStringAsync();
                        if (!string.IsNullOrEmpty(result))
                        {
                            var temp = new {Error = string.Empty };
                            var arr = JsonConvert.DeserializeAnonymousType(result, temp);
                            // This throws for every non-empty body, even if the parsed error text
                            // is empty.
                            throw new MessageException(arr.Error);
                        }

                        // Returning here keeps the HTTP path from also sending the broker request
                        // below.
                        return;
                    }
                }
            }

            // Over the broker the serialized list goes as a single "content" parameter, not as
            // separate fields.
            var parameters = new Dictionary<string, object>()
            {
                { "content", JsonConvert.SerializeObject(users) }
            };

            // The broker call passes "V2.0" like `GetUsersAsync`. It returns no payload, so
            // success here is only the absence of an exception.
            await MessageBrokerService.SendRequestAsync(device, "ApiUpdateUsers", cancellationToken, parameters, "V2.0").ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the role list in the same `{error, data}` shape as users, but from the
        /// unversioned roles endpoint.
        /// </summary>
        public static async Task<List<Role>> GetRolesAsync(ObdenixDevice device, CancellationToken cancellationToken)
        {
            string result;
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, device.GetBaseUri() + "api/roles"))
                {
                    request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                    using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            throw new IoTDeviceUnauthorizedException();
                        }
                        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            throw new MessageException(ResourcesHelper.GetValue("_General_ThisVersionDoesNotSupportUserManagement_PleaseUpdateThePeakb"));//_General_ThisVersionDoesNotSupportUserManagement_PleaseUpdateThePeakb
                        }
                        // Here too only 401 and 404 are singled out, and any other status has its
                        // body parsed.
                        result = await response.Content.ReadAsStringAsync();
                    }
                }
            }
            else
            {
                // Unlike the users calls, this broker request passes no version and no parameters.
                result = await MessageBrokerService.SendRequestAsync<string>(device, "ApiGetRoles", cancellationToken).ConfigureAwait(false);
            }

            var temp = new {Error = string.Empty, Data = new List<Role>()};
            var arr = JsonConvert.DeserializeAnonymousType(result, temp);
            
            // When deserialization yields null, such as for a body holding only JSON `null`, the
            // template's empty list is returned instead of failing.
            if (arr == null)
            {
                return temp.Data;
            }

            if (arr.Error.IsNullOrEmpty() == false)
            {
                throw new MessageException(arr.Error);
            }
            return arr.Data;
        }

        /// <summary>
        /// Posts the whole role list to the box. It follows the same empty-body-means-success rule
        /// as `UpdateUsersAsync`.
        /// </summary>
        public static async Task UpdateRolesAsync(ObdenixDevice device, List<Role> roles, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, device.GetBaseUri() + "api/roles"))
                {
                    request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);
                    request.Content = new StringContent(JsonConvert.SerializeObject(roles));

                    using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            throw new IoTDeviceUnauthorizedException();
                        }
                        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            throw new MessageException(ResourcesHelper.GetValue("_General_ThisVersionDoesNotSupportUserManagement_PleaseUpdateThePeakb"));//_General_ThisVersionDoesNotSupportUserManagement_PleaseUpdateThePeakb
                        }
                        string result = await response.Content.ReadAsStringAsync();
                        // Any text in the reply is treated as an error object, and its "error"
                        // value is thrown, even if that value is empty.
                        if (!string.IsNullOrEmpty(result))
                        {
                            var temp = new { Error = string.Empty };
                            var arr = JsonConvert.DeserializeAnonymousType(result, temp);
                            throw new MessageException(arr.Error);
                        }

                        return;
                    }
                }
            }

            var parameters = new Dictionary<string, object>()
            {
                { "content", JsonConvert.SerializeObject(roles) }
            };

            // The broker request sends the serialized roles as "content" without a version
            // argument.
            await MessageBrokerService.SendRequestAsync(device, "ApiUpdateRoles", cancellationToken, parameters).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the box's cloud id as the raw response text. Over the broker it returns the
        /// locally stored `device.CloudId` without asking the box. A 404 gives null, so callers
        /// must handle null as "not available on this box".
        /// </summary>
        public static async Task<string> LoadBoxCloudIdAsync(ObdenixDevice device, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                return device.CloudId;
            }

            using (var request = new HttpRequestMessage(HttpMethod.Get, device.GetBaseUri() + "api/webserver/BoxCloudID"))
            {
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        return null;
                    }

                    // A non-success status other than 404 throws; 401 gives the unauthorized
                    // exception carrying the device name, and anything else gives the "no data
                    // received" message.
                    if (response.IsSuccessStatusCode == false)
                    {
                        throw response.StatusCode == System.Net.HttpStatusCode.Unauthorized 
                            ? new IoTDeviceUnauthorizedException(device.Name) 
                            : new MessageException(ResourcesHelper.GetValue("_General_NoDataWasReceivedFromTheServer_IsTheObdenixBoxUpToDate_"));//_General_NoDataWasReceivedFromTheServer_IsTheObdenixBoxUpToDate_
                    }

                    // The body is returned unparsed, so any quoting or whitespace the box sends
                    // stays in the string.
                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Returns the box's cloud-connection state as raw text. A 404 gives null, and the other
        /// failures follow the same rules as `LoadBoxCloudIdAsync`.
        /// </summary>
        public static async Task<string> LoadBoxCloudConnectionInfoAsync(ObdenixDevice device, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // Over the broker this answers `true.ToString()`, the string "True", without
                // contacting the box.
                return true.ToString();
            }

            using (var request = new HttpRequestMessage(HttpMethod.Get, device.GetBaseUri() + "api/webserver/CloudConnection"))
            {
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        return null;
                    }
                    if (response.IsSuccessStatusCode == false)
                    {
                        throw response.StatusCode == System.Net.HttpStatusCode.Unauthorized 
                            ? new IoTDeviceUnauthorizedException(device.Name) 
                            : new MessageException(ResourcesHelper.GetValue("_General_NoDataWasReceivedFromTheServer_IsTheObdenixBoxUpToDate_"));//_General_NoDataWasReceivedFromTheServer_IsTheObdenixBoxUpToDate_
                    }

                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Switches the box's cloud connection on or off. This works only over the local network,
        /// and broker-connected devices get an `InvalidOperationException`.
        /// </summary>
        public static async Task SetBoxCloudConnectionAsync(ObdenixDevice device, bool state, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                throw new InvalidOperationException("To update the cloud connection, the Obdenix Box must be connected over the local network.");
            }

            // The flag is put in the query string through `bool.ToString`, so it goes as "True" or
            // "False", for example `...CloudConnection?state=False`.
            using (var request = new HttpRequestMessage(HttpMethod.Post, device.GetBaseUri() + $"api/webserver/CloudConnection?state={state}"))
            {
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode == false)
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            throw new IoTDeviceUnauthorizedException();
                        }
                        // Any non-success status other than 401, including 404, gives the generic
                        // message with the status code filled in.
                        throw new MessageException(ResourcesHelper.GetValue("General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
                    }
                }
            }
        }

        /// <summary>
        /// Asks the box to make a new cloud id and returns the response body as the new value. This
        /// can only be done over the local network.
        /// </summary>
        public static async Task<string> RecreateBoxCloudIdAsync(ObdenixDevice device, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("DeviceHelper_ToRecreateTheCloudIdTheObdenixBoxMustBeConnectedOverTheLocalNetwork"));
            }

            using (var request = new HttpRequestMessage(HttpMethod.Post, device.GetBaseUri() + "api/webserver/RecreateCloudId"))
            {
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);
                
                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode == false)
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            throw new IoTDeviceUnauthorizedException();
                        }
                        throw new MessageException(ResourcesHelper.GetValue("General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
                    }

                    // The returned text is not parsed or validated here.
                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Returns the cloud hub URL setting as raw text. A 404 gives null, and a broker device
        /// gets `defaultHub.HubUrl` without a request.
        /// </summary>
        public static async Task<string> LoadCloudHubUrlInfoAsync(ObdenixDevice device, ObdenixHubInfo defaultHub, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                return defaultHub.HubUrl;
            }

            using (var request = new HttpRequestMessage(HttpMethod.Get, device.GetBaseUri() + "api/webserver/CloudHubUrlInfo"))
            {
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        return null;
                    }
                    if (response.IsSuccessStatusCode == false)
                    {
                        throw response.StatusCode == System.Net.HttpStatusCode.Unauthorized 
                            ? new IoTDeviceUnauthorizedException(device.Name) 
                            : new MessageException(ResourcesHelper.GetValue("_General_NoDataWasReceivedFromTheServer_IsTheObdenixBoxUpToDate_"));//_General_NoDataWasReceivedFromTheServer_IsTheObdenixBoxUpToDate_
                    }

                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Stores the hub URL together with the production flag as one string "url;flag". For
        /// example, "hubA" and true become "hubA;True". The same joined value is sent on both
        /// paths.
        /// </summary>
        public static async Task SetCloudHubUrlInfoAsync(ObdenixDevice device, string url, bool isProd, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // Over the broker the joined value goes in the "cloudHubUrl" parameter of the
                // "WebApiSetCloudHubUrl" command.
                var parameters = new Dictionary<string, object>()
                {
                    { "cloudHubUrl", $"{url};{isProd}" }
                };

                await MessageBrokerService.SendRequestAsync(device, "WebApiSetCloudHubUrl", cancellationToken, parameters).ConfigureAwait(false);
                // The early return keeps a broker device from also trying the HTTP request.
                return;
            }

            // On HTTP the joined value is placed directly into the `hubUrlInfo` query parameter as
            // it stands.
            using (var request = new HttpRequestMessage(HttpMethod.Post, device.GetBaseUri() + $"api/webserver/CloudHubUrlInfo?hubUrlInfo={url};{isProd}"))
            {
                request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);
                
                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode == false)
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            throw new IoTDeviceUnauthorizedException();
                        }
                        throw new MessageException(ResourcesHelper.GetValue("General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the role of the user the connection is authenticated as. Unlike the other
        /// methods, only `Http` and `AzureServiceBus` are accepted, and any other connection type
        /// is reported as not connected.
        /// </summary>
        public static async Task<Role> GetDeviceUserRoleAsync(ObdenixDevice device, CancellationToken cancellationToken)
        {
            string result = string.Empty;
            // The check compares to `Http` exactly, so a connection type that is neither HTTP nor
            // broker falls through to the not-connected exception.
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Http)
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, device.GetBaseUri() + "api/userrole"))
                {
                    request.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                    using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                    {
                        switch (response.StatusCode)
                        {
                            case System.Net.HttpStatusCode.Unauthorized:
                                throw new IoTDeviceUnauthorizedException();
                            case System.Net.HttpStatusCode.NotFound:
                                // A 404 is reported with the runtime-version message rather than
                                // the one the users and roles calls use.
                                throw new MessageException(ResourcesHelper.GetValue("General_ThisRuntimeVersionDoesNotSupportUserManagement_PleaseUpdateT"));//General_ThisRuntimeVersionDoesNotSupportUserManagement_PleaseUpdateT
                            default:
                                result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                                break;
                        }
                    }
                }
            }
            else if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                result = await MessageBrokerService.SendRequestAsync<string>(device, "ApiGetUserRole", cancellationToken).ConfigureAwait(false);
            }
            else
            {
                throw new MessageException(ResourcesHelper.GetValue("DeviceHelper_DeviceNotConnected_0_", device.Name));
            }
            
            // An empty reply from either path is treated the same as a missing endpoint and ends
            // in the version-support exception below.
            if (!string.IsNullOrEmpty(result))
            {
                // The template's Data only gives the shape. The returned Role is whatever the
                // payload holds under "data".
                var temp = new { Error = string.Empty, Data = new Role() };
                var findRole = JsonConvert.DeserializeAnonymousType(result, temp);
                if (findRole.Error.IsNullOrEmpty() == false)
                {
                    throw new MessageException(findRole.Error);
                }
                return findRole.Data;
            }

            // This runs only when the result is empty, for example when the broker answers with an
            // empty string.
            throw new MessageException(ResourcesHelper.GetValue("General_ThisRuntimeVersionDoesNotSupportUserManagement_PleaseUpdateT"));//General_ThisRuntimeVersionDoesNotSupportUserManagement_PleaseUpdateT
        }

        /// <summary>
        /// Sends the "Default" Wi-Fi method with SSID, password and hidden flag to the box. On the
        /// HTTP path it returns whatever `RestHelper.PostAsync` reports. On the broker path it
        /// returns true if the request completes and false if it throws.
        /// </summary>
        public static async Task<bool> ConnectDefaultWifiAsync(ObdenixDevice device, string ssid, string password, bool isHidden, CancellationToken cancellationToken)
        {
            // The argument set is built once and used by both paths, so its keys are the same over
            // HTTP and over the broker.
            var thisArgs = new Dictionary<string, string>
            {
                { "Method", "Default" },
                { "SSID", ssid },
                { "Password", password },
                { "IsHidden", isHidden.ToString(CultureInfo.InvariantCulture) }
            };

            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                try
                {
                    using (var content = new StringContent(JsonConvert.SerializeObject(thisArgs)))
                    {
                        // `GetBaseUri(true)` is used here instead of the plain base URI the other
                        // methods use. The authorization header is passed as the last argument
                        // rather than set on a request object.
                        return await RestHelper.PostAsync(device.GetBaseUri(true) + "Connectivity/Wifi",
                            null, null, cancellationToken, null, content, true, await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false)).ConfigureAwait(false);
                    }
                }
                catch (UnauthorizedRequestException)
                {
                    // The REST helper's unauthorized exception is turned into the device-specific
                    // one that the other methods in this file throw.
                    throw new IoTDeviceUnauthorizedException();
                }
            }
            
            try
            {
                // The broker takes an object-valued dictionary, so each string value is copied
                // into a new dictionary typed for it.
                await MessageBrokerService.SendRequestAsync(device, "ApiConnectWifi", cancellationToken, thisArgs.ToDictionary(kvp => kvp.Key, kvp => (object)kvp.Value)).ConfigureAwait(false);
            }
            catch
            {
                // Any exception from the broker, whatever its type, is turned into a `false`
                // result and is not rethrown.
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Works like `ConnectDefaultWifiAsync` but sends the "Enterprise" method, which adds
        /// domain and user to the credentials. It uses the same endpoint, broker command and result
        /// rules.
        /// </summary>
        public static async Task<bool> ConnectEnterpriseWifiAsync(ObdenixDevice device, string ssid, string domain, string user, string password, bool isHidden, CancellationToken cancellationToken)
        {
            // "IsHidden" is formatted with the invariant culture, so it is always "True" or
            // "False" whatever the local settings.
            var thisArgs = new Dictionary<string, string>
            {
                { "Method", "Enterprise" },
                { "SSID", ssid },
                { "Domain", domain },
                { "User", user },
                { "Password", password },
                { "IsHidden", isHidden.ToString(CultureInfo.InvariantCulture) }
            };

            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                try
                {
                    using (var content = new StringContent(JsonConvert.SerializeObject(thisArgs)))
                    {
                        // The endpoint tells the Wi-Fi methods apart by the "Method" field in the
                        // body, not by the address.
                        return await RestHelper.PostAsync(device.GetBaseUri(true) + "Connectivity/Wifi",
                            null, null, cancellationToken, null, content, true, await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false)).ConfigureAwait(false);
                    }
                }
                catch (UnauthorizedRequestException)
                {
                    throw new IoTDeviceUnauthorizedException();
                }
            }
            
            try
            {
                // The same "ApiConnectWifi" command as the default method is used, with the two
                // extra keys carried in the dictionary.
                await MessageBrokerService.SendRequestAsync(device, "ApiConnectWifi", cancellationToken, thisArgs.ToDictionary(kvp => kvp.Key, kvp => (object)kvp.Value)).ConfigureAwait(false);
            }
            catch
            {
                // Broker failures end as `false` with no detail, unlike the HTTP path, which
                // passes most errors through.
                return false;
            }
            
            return true;
        }
    }
}
