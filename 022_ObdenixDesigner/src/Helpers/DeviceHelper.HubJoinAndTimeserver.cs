/*
 * Sends control and configuration commands to a box over one of two transports, chosen on each
 * call by the device's MainConnectionType. Azure Service Bus connections go through
 * MessageBrokerService.SendRequestAsync with a named operation and a parameter dictionary. Any
 * other connection type goes to the box's HTTP API, either through RestHelper or through requests
 * built by hand and sent on HttpClientSingleton. Joining a hub first runs
 * CheckJoinObdenixHubAsync, which calls the hub itself rather than the box and hands back failures
 * as a returned exception instead of throwing them. The join, leave and check methods all refresh
 * the hub token through ObdenixHUBHelper before reading the authentication info, so the token they
 * send is the refreshed one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Network.Http;
using Obdenix.Designer.AzureServiceBus;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.ObdenixHUB;
using Obdenix.Designer.RestClient;
using Obdenix.Designer.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    ///     Helper class for accessing a Obdenix Box
    /// </summary>
    public static partial class DeviceHelper
    {
        #region public methods

        /// <summary>
        ///     Shut down a Obdenix Box that is connected by Rest API or Azure Service Bus.
        /// </summary>
        /// <param name="device">The box.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public static async Task ShutdownDeviceAsync(ObdenixDevice device, CancellationToken cancellationToken)
        {
            // Any connection type other than Azure Service Bus is treated as reachable over the
            // REST API; the two branches send different option values for the same request ("s"
            // over REST, "shutdown" over the broker).
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                try
                {
                    // Both values are sent as strings, so the delay is "2" as text and not a
                    // number.
                    var queryParameters = new Dictionary<string, string> { { "option", "s" }, { "delay", "2" } };

                    // The path is appended to the base URI by plain string concatenation, so the
                    // base URI text must end with a separator for "device/status" to form a valid
                    // path. If GetBaseUri returns null, the null-conditional yields just the
                    // relative path.
                    await RestHelper.PostAsync(device.GetBaseUri()?.ToString() + "device/status", null, null,
                            cancellationToken, queryParameters, null, true,
                            await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false))
                        .ConfigureAwait(false);
                }
                catch (UnauthorizedRequestException)
                {
                    // Turns the REST layer's unauthorized error into the device-level exception
                    // that callers of this helper handle. Any other exception from PostAsync
                    // passes through unchanged.
                    throw new IoTDeviceUnauthorizedException();
                }
            }
            else
            {
                // The broker branch has no try/catch, so errors from SendRequestAsync reach the
                // caller as they are.
                var queryParameters = new Dictionary<string, object>
                    { { "option", "shutdown" }, { "delay", "2" } };
                await MessageBrokerService.SendRequestAsync(device, "DeviceControl", cancellationToken,
                    queryParameters).ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     Starts the runtime of a Obdenix Device.
        /// </summary>
        /// <param name="device">The Obdenix box</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public static async Task ResetRuntimeAsync(ObdenixDevice device, CancellationToken cancellationToken)
        {
            // The REST branch posts to "runtime" with no body or query, and the broker branch
            // sends the "RuntimeReset" operation with no parameters.
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
                await RestHelper.PostAsync(device.GetBaseUri()?.ToString() + "runtime", null, null, cancellationToken,
                        null, null, true,
                        await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false))
                    .ConfigureAwait(false);
            else
                await MessageBrokerService.SendRequestAsync(device, "RuntimeReset", cancellationToken)
                    .ConfigureAwait(false);
        }


        /// <summary>
        ///     Reset the website user on a Obdenix Device.
        /// </summary>
        /// <param name="device">The Obdenix device</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public static async Task ResetUserAsync(ObdenixDevice device, CancellationToken cancellationToken)
        {
            // Same two-transport pattern as ResetRuntimeAsync, but it targets "UserReset" on both
            // paths.
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
                await RestHelper.PostAsync(device.GetBaseUri()?.ToString() + "UserReset", null, null, cancellationToken,
                        null, null, true,
                        await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false))
                    .ConfigureAwait(false);
            else
                await MessageBrokerService.SendRequestAsync(device, "UserReset", cancellationToken)
                    .ConfigureAwait(false);
        }

        /// <summary>
        ///     Joins a OBDENIX HUB
        /// </summary>
        /// <param name="device">The box.</param>
        /// <param name="obdenixHubInfo">Info about the target Obdenix hub.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <exception cref="IoTDeviceUnauthorizedException"></exception>
        public static async Task JoinObdenixHubAsync(
            ObdenixDevice device, ObdenixHubInfo obdenixHubInfo, CancellationToken cancellationToken)
        {
            // Only the returned exception decides whether the join goes ahead.
            // CheckJoinObdenixHubAsync catches everything itself, so network or parse failures
            // from the check come back here and are rethrown at this point.
            var (checkResult, exception) = await CheckJoinObdenixHubAsync(device, obdenixHubInfo, cancellationToken).ConfigureAwait(false);
            if (exception != null)
            {
                throw exception;
            }

            // The token is refreshed a second time even though the check just refreshed it. The
            // AccessToken and OrganizationId read next are what go into the join request.
            await ObdenixHUBHelper.RefreshObdenixHubAuthenticationTokenAsync(cancellationToken);
            var authInfo = ObdenixHUBHelper.ReadObdenixHubAuthenticationInfo();

            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                var query = $"?hubUrl={obdenixHubInfo.HubUrl}&boxId={device.BoxId}&authToken={authInfo.AccessToken}";
                // A cloud hub also needs the box's cloud ID and the organization of the logged-in
                // account, the same pair CheckJoinObdenixHubAsync sends in its body.
                if (obdenixHubInfo.IsCloudHub)
                {
                    query += $"&cloudId={device.CloudId}&organizationId={authInfo.OrganizationId}";
                }

                // The request is disposed at the end of the method through the using declaration.
                using var request = new HttpRequestMessage(HttpMethod.Post,
                    $"{device.GetBaseUri()?.ToString()}api/webserver/JoinObdenixHub{query}");

                // Carries the box's own credentials as Base64 of "username:password" in ASCII,
                // separate from the Authorization header set next. Example: "admin" and "pw"
                // encode the bytes of "admin:pw".
                request.Headers.Add("UsernamePassword",
                    Convert.ToBase64String(Encoding.ASCII.GetBytes(device.Username + ":" + device.Password)));
                // The header value comes from the device and may be null; assigning null leaves
                // the request without an Authorization header.
                request.Headers
                    .Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken)
                    .ConfigureAwait(false);

                using var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken)
                    .ConfigureAwait(false);
                // Non-success statuses are mapped in order: 401 to an unauthorized exception, 500
                // with an Error field to that message, 404 to the resource text for an outdated
                // web API, and anything else to a generic message with the status code.
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                        throw new IoTDeviceUnauthorizedException();

                    // A 500 can carry a JSON body such as {"Error":"text"}; when Error is empty or
                    // missing, control falls through to the generic message below.
                    if (response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        var jsonContent =
                            await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                        // The anonymous instance only supplies the shape for
                        // DeserializeAnonymousType; its empty Error value is never used.
                        var anonymousType = new { Error = string.Empty };
                        var errorHolder =
                            JsonConvert.DeserializeAnonymousType(jsonContent, anonymousType);
                        // If the body is not JSON, DeserializeAnonymousType throws and that
                        // exception propagates in place of a MessageException.
                        if (!errorHolder.Error.IsNullOrEmpty())
                        {
                            throw new MessageException(errorHolder.Error);
                        }
                    }

                    // for older versions of web api
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new MessageException(ResourcesHelper.GetValue("JoinObdenixHub_OldVersionError"));
                    }

                    // The status code is passed as a format argument to the resource text, so the
                    // user sees which HTTP status came back.
                    throw new MessageException(ResourcesHelper.GetValue(
                        "General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
                }
            }
            else
            {
                // The broker message always includes cloudId and organizationId, whether or not
                // the hub is a cloud hub. The box credentials go as separate username and password
                // entries instead of the Base64 header.
                var queryParameters = new Dictionary<string, object>
                {
                    { "hubUrl", obdenixHubInfo.HubUrl },
                    { "BoxId", device.BoxId },
                    { "authToken", authInfo.AccessToken },
                    { "cloudId", device.CloudId },
                    { "organizationId", authInfo.OrganizationId},
                    { "username", device.Username},
                    { "password", device.Password},
                };
                await MessageBrokerService.SendRequestAsync(device, "WebApiJoinObdenixHub",
                    cancellationToken, queryParameters).ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     Leaves a OBDENIX HUB
        /// </summary>
        /// <param name="device">The box.</param>
        /// <param name="obdenixHubInfo">Info about the target Obdenix hub.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <exception cref="IoTDeviceUnauthorizedException"></exception>
        public static async Task LeaveObdenixHubAsync(
            ObdenixDevice device, ObdenixHubInfo obdenixHubInfo, CancellationToken cancellationToken)
        {
            // Unlike joining, leaving does not run CheckJoinObdenixHubAsync first; it goes
            // straight to refreshing the token.
            await ObdenixHUBHelper.RefreshObdenixHubAuthenticationTokenAsync(cancellationToken);
            var authInfo = ObdenixHUBHelper.ReadObdenixHubAuthenticationInfo();

            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // Builds the same query as JoinObdenixHubAsync, including the extra cloud
                // parameters for a cloud hub.
                var query = $"?hubUrl={obdenixHubInfo.HubUrl}&boxId={device.BoxId}&authToken={authInfo.AccessToken}";
                if (obdenixHubInfo.IsCloudHub)
                {
                    query += $"&cloudId={device.CloudId}&organizationId={authInfo.OrganizationId}";
                }

                using var request = new HttpRequestMessage(HttpMethod.Post,
                    $"{device.GetBaseUri()?.ToString()}api/webserver/LeaveObdenixHub{query}");

                request.Headers
                    .Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);
                // The Authorization header is set before the credentials header here, the reverse
                // of the join path; both end up on the request either way.
                request.Headers.Add("UsernamePassword",
                    Convert.ToBase64String(Encoding.ASCII.GetBytes(device.Username + ":" + device.Password)));

                using var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken)
                    .ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                        throw new IoTDeviceUnauthorizedException();

                    // A 500 with a non-empty Error field is surfaced as that message; otherwise
                    // the status is reported generically below.
                    if (response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        var jsonContent =
                            await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                        var anonymousType = new { Error = string.Empty };
                        var errorHolder =
                            JsonConvert.DeserializeAnonymousType(jsonContent, anonymousType);
                        if (!errorHolder.Error.IsNullOrEmpty())
                        {
                            throw new MessageException(errorHolder.Error);
                        }
                    }

                    // Every non-success status other than 401, and 500 with an error text, ends up
                    // here, 404 included.
                    throw new MessageException(ResourcesHelper.GetValue(
                        "General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
                }
            }
            else
            {
                // Compared with the join message, this one also carries the box's own access token
                // as boxAccessToken.
                var queryParameters = new Dictionary<string, object>
                {
                    { "hubUrl", obdenixHubInfo.HubUrl },
                    { "BoxId", device.BoxId },
                    { "authToken", authInfo.AccessToken },
                    { "cloudId", device.CloudId },
                    { "organizationId", authInfo.OrganizationId},
                    { "username", device.Username},
                    { "password", device.Password},
                    { "boxAccessToken", device.AccessToken},
                };
                await MessageBrokerService.SendRequestAsync(device, "WebApiLeaveObdenixHub",
                    cancellationToken, queryParameters).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Checks if the box can join the specified OBDENIX HUB.
        /// </summary>
        /// <param name="device">The box.</param>
        /// <param name="obdenixHubInfo">Info about the target Obdenix hub.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The state, indicating if the box can join. Interpreted only when no exception was returned.</returns>
        public static async Task<(ObdenixHubBoxJoinState CheckResult, Exception Error)> CheckJoinObdenixHubAsync(
            ObdenixDevice device, ObdenixHubInfo obdenixHubInfo, CancellationToken cancellationToken)
        {
            // The whole check sits in one try block, so every failure, network errors and
            // cancellation included, is returned as the tuple's Error instead of being thrown.
            // Callers must look at Error before trusting CheckResult.
            try
            {
                // Checked before any network call. The null-conditional also covers a missing
                // obdenixHubInfo, so the caller gets a message instead of a
                // NullReferenceException.
                if (string.IsNullOrWhiteSpace(obdenixHubInfo?.HubUrl))
                {
                    return (
                        ObdenixHubBoxJoinState.Unknown,
                        new MessageException(ResourcesHelper.GetValue("CheckJoinObdenixHub_TheHubUrlIsMissingError"))
                    );
                }

                // Refreshing first lets the read below see a current token.
                await ObdenixHUBHelper.RefreshObdenixHubAuthenticationTokenAsync(cancellationToken);
                var authInfo = ObdenixHUBHelper.ReadObdenixHubAuthenticationInfo();

                // A null result means there is no hub login, so the check stops before building
                // any request.
                if (authInfo == null)
                {
                    return (
                        checkResult: ObdenixHubBoxJoinState.Unknown,
                        exception: new MessageException(ResourcesHelper.GetValue(
                            "CheckJoinObdenixHub_AuthenticationInformationMissingError")));
                }

                string requestBody;
                // A non-cloud hub identifies the box by BoxId alone. A cloud hub needs the cloud
                // ID together with the organization, so it gets a different JSON body.
                if (!obdenixHubInfo.IsCloudHub)
                {
                    // legacy style device ID, identifies the box. type: UUID/GUID
                    requestBody = JsonHelper.SerializeObject(new
                    {
                        BoxId = device.BoxId
                    });
                }
                else
                {
                    // Property names are written in camelCase here, while the non-cloud body uses
                    // BoxId; the hub expects each shape as written.
                    requestBody = JsonHelper.SerializeObject(new
                    {
                        cloudId = device.CloudId, // encrypted cloud account ID from the box
                        organizationId = authInfo.OrganizationId, // organization ID from the authentication/login
                    });
                }

                var requestContent = new StringContent(requestBody, Encoding.UTF8, "application/json");

                using (var request = new HttpRequestMessage(
                    HttpMethod.Post,
                    new Uri(new Uri(obdenixHubInfo.HubUrl), "api/external/BoxAuth/check-join-hub").ToString()))
                {
                    // The hub call uses the hub bearer token, not the device's authorization
                    // header.
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authInfo?.AccessToken);
                    request.Content = requestContent;

                    using (var httpResponse = await HttpClientSingleton.Instance
                        .SendProxyAwareAsync(request, cancellationToken)
                        .ConfigureAwait(false))
                    {
                        // A successful response must have the shape
                        // {"data":{"stateCode":<number>}}; anything else is reported as an error
                        // even though the status was 2xx.
                        if (httpResponse.IsSuccessStatusCode)
                        {
                            var jsonContent = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                            try
                            {
                                using (System.Text.Json.JsonDocument doc = System.Text.Json.JsonDocument.Parse(jsonContent))
                                {
                                    var root = doc.RootElement;
                                    // A stateCode that is present but not a number, such as a
                                    // string, fails this check and falls through to the error
                                    // return after the using block.
                                    if (root.TryGetProperty("data", out var data) &&
                                        data.TryGetProperty("stateCode", out var stateCode) && stateCode.ValueKind == System.Text.Json.JsonValueKind.Number)
                                    {
                                        // Enum.IsDefined is checked first so that only defined
                                        // states are cast through; any other number is cast from
                                        // -1. Example: a stateCode of 999 that is not an enum
                                        // member becomes (ObdenixHubBoxJoinState)(-1).
                                        var joinState = (ObdenixHubBoxJoinState)(Enum.IsDefined(typeof(ObdenixHubBoxJoinState), stateCode.GetInt32()) ? stateCode.GetInt32() : -1);
                                        // A state of Unknown is never handed back as a valid
                                        // result; it is paired with an exception so the caller
                                        // stops.
                                        var result = joinState != ObdenixHubBoxJoinState.Unknown
                                            ? (
                                                checkResult: joinState,
                                                exception: (MessageException) null
                                            ) :
                                            (
                                                checkResult: ObdenixHubBoxJoinState.Unknown,
                                                exception: new MessageException(ResourcesHelper.GetValue(
                                                    "CheckJoinObdenixHub_AuthenticationInformationMissingError"))
                                            );
    
                                        return (result.checkResult, result.exception);
                                    }
                                }
                                // Reached when parsing succeeds but the data or stateCode property
                                // is missing.
                                return (
                                    checkResult: ObdenixHubBoxJoinState.Unknown,
                                    exception: new MessageException(ResourcesHelper.GetValue(
                                        "CheckJoinObdenixHub_AuthenticationInformationMissingError"))
                                );
                            }
                            catch (Exception e)
                            {
                                // Covers invalid JSON, and also GetInt32 throwing when the number
                                // does not fit in an Int32, for example 1.5 or a very large value.
                                return (
                                    checkResult: ObdenixHubBoxJoinState.Unknown,
                                    exception: e
                                );
                            }
                        }

                        // Legacy error handling block.
                        {
                            // This block runs for every non-success status, because the success
                            // branch always returns.
                            var jsonContent = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

                            try
                            {
                                // If the body has no "errors" array, errorHolder is null and
                                // Select throws an ArgumentNullException; the catch below then
                                // keeps the raw body. Example: {"errors":["a","b"]} becomes "a"
                                // and "b" on separate lines.
                                var errorHolder = JObject.Parse(jsonContent)["errors"] as JArray;
                                // Each error token is turned into text by ToString, so string
                                // entries come out in their JSON form.
                                jsonContent = string.Join(Environment.NewLine, errorHolder.Select(err => err.ToString()));
                            }
                            catch (Exception)
                            {
                                // pass
                            }

                            // Any non-blank text, whether the joined error list or the raw body,
                            // becomes the message by itself, without the status code.
                            if (jsonContent.IsNotNullOrWhiteSpace())
                            {
                                return (
                                    checkResult: ObdenixHubBoxJoinState.Unknown,
                                    exception: new MessageException(jsonContent)
                                );
                            }

                            var statusCode = httpResponse.StatusCode;
                            var reasonPhrase = httpResponse.ReasonPhrase;

                            // Reached only when the body is blank, so the message ends after the
                            // colon. Example: "Error 404 (Not Found): ".
                            var errorMessage = $"Error {(int)statusCode} ({reasonPhrase}): {jsonContent}";

                            return (
                                checkResult: ObdenixHubBoxJoinState.Unknown,
                                exception: new MessageException(errorMessage)
                            );
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches everything from the try, OperationCanceledException included, so
                // cancelling the check returns an error instead of throwing.
                return (
                    checkResult: ObdenixHubBoxJoinState.Unknown,
                    exception: ex
                );
            }
        }

        /// <summary>
        /// Reads the box's time server status. REST gets it as typed JSON, and the broker returns a
        /// JSON string that is deserialized here into the same TimeserverResponse type.
        /// </summary>
        public static async Task<TimeserverResponse> CheckTimeserverAsync(this ObdenixDevice device, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // The base URI is requested with arguments false and the ReadFullyDeny40404
                // setting, unlike the default GetBaseUri() used elsewhere in this class.
                return await RestHelper
                    .GetAsync<TimeserverResponse>(
                        device.GetBaseUri(false, SettingsHelper.ReadFullyDeny40404()) + "device/checktimeserver",
                        cancellationToken, true).ConfigureAwait(false);
            }
            else
            {
                // If the broker returns null, DeserializeObject throws, and that exception reaches
                // the caller.
                return JsonConvert.DeserializeObject<TimeserverResponse>(await MessageBrokerService
                    .SendRequestAsync<string>(device, "CheckTimeserver", cancellationToken).ConfigureAwait(false));
            }
        }

        /// <summary>
        /// Writes the time server and, optionally, the time zone on the box.
        /// </summary>
        public static async Task SetTimeserverAsync(
            this ObdenixDevice device, string timeserver, TimeZoneInfo timeZone, CancellationToken cancellationToken)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // Sent as form content through PUT; the time server value is passed as is, even
                // when it is null or empty.
                var formContent = new Dictionary<string, string> {{ "Timeserver", timeserver } };
                // The TimeZone field is added only when a zone is given, so the box receives no
                // time zone at all when timeZone is null.
                if (timeZone != null)
                    formContent.Add("TimeZone", timeZone.Id);

                await RestHelper
                    .PutAsync($"{device.GetBaseUri(false, false)}device/settimeserver", formContent, null, null, 
                        cancellationToken, true, await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false))
                    .ConfigureAwait(false);
            }
            else
            {
                // The broker always includes the timezone key; its value is null when no zone is
                // given.
                var queryParameters = new Dictionary<string, object>
                    { { "timeserver", timeserver }, { "timezone", timeZone?.Id } };
                await MessageBrokerService.SendRequestAsync(device, "SetTimeserver",
                    cancellationToken, queryParameters).ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     Returns a List of all possible BoxTimeZones of the given Obdenix Device.
        ///     E.g. HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones
        /// </summary>
        public static async Task<List<TimeZoneInfo>> GetBoxTimezonesAsync(this ObdenixDevice device,
            CancellationToken cancellationToken)
        {
            // Holds whichever result the transport produced, so that one check below can handle
            // both paths.
            object res;
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                res = await RestHelper
                    .GetAsync<object>(
                        device.GetBaseUri() + "device/getSystemTimezones", null, null,
                        cancellationToken, true,
                        await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false))
                    .ConfigureAwait(false);
            }
            else
            {
                var bbjson = await MessageBrokerService
                    .SendRequestAsync<string>(device, "GetSystemTimezones", cancellationToken).ConfigureAwait(false);
                // Only a "Result" property that is an array is kept; any other value becomes null
                // through the as cast. A reply that is not a JSON object makes JObject.Parse
                // throw.
                res = JObject.Parse(bbjson)["Result"] as JArray;
            }

            var timezonelist = new List<TimeZoneInfo>();
            // A JArray from either path is turned into TimeZoneInfo objects by Json.NET, one
            // element at a time.
            if (res is JArray list)
            {
                foreach (var t in list)
                {
                    timezonelist.Add(t.ToObject<TimeZoneInfo>());
                }

                return timezonelist;
            }

            // Returns null rather than an empty list when the data was not an array, while an
            // empty array returns an empty list, so callers must handle both.
            return null;
        }

        /// <summary>
        /// Posts the id to the box's activate endpoint, or sends it as the "ApiActivate" broker
        /// operation.
        /// </summary>
        public static async Task ActivateObdenixAsync(ObdenixDevice device, string id,
            CancellationToken cancellationToken)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // A null id becomes an empty query value, while the broker branch sends null
                // through as it is; the id is not URL encoded.
                using var request =
                    new HttpRequestMessage(HttpMethod.Post, device.GetBaseUri(false, false)?.ToString() + "api/activate?id=" + (id ?? string.Empty));
                request.Headers
                    .Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                using var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken)
                    .ConfigureAwait(false);
                // Only 401 gets its own exception here; every other failure is reported with its
                // status code.
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                        throw new IoTDeviceUnauthorizedException();

                    throw new MessageException(ResourcesHelper.GetValue(
                        "General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
                }
            }
            else
            {
                // The dictionary value is object, so a null id is sent as a null value.
                var queryParameters = new Dictionary<string, object> { { "id", id } };
                await MessageBrokerService.SendRequestAsync(device, "ApiActivate", cancellationToken, queryParameters)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The exact counterpart of ActivateObdenixAsync, using the deactivate endpoint and the
        /// "ApiDeactivate" broker operation.
        /// </summary>
        public static async Task DeactivateObdenixAsync(ObdenixDevice device, string id,
            CancellationToken cancellationToken)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                using var request =
                    new HttpRequestMessage(HttpMethod.Post,
                        device.GetBaseUri(false, false)?.ToString() + "api/deactivate?id=" + (id ?? string.Empty));
                request.Headers
                    .Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                using var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken)
                    .ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                        throw new IoTDeviceUnauthorizedException();

                    throw new MessageException(ResourcesHelper.GetValue(
                        "General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
                }
            }
            else
            {
                var queryParameters = new Dictionary<string, object> { { "id", id } };
                await MessageBrokerService.SendRequestAsync(device, "ApiDeactivate", cancellationToken, queryParameters)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends the id as a form field instead of in the query, and for a 200 response also reads
        /// a result object from the body to find errors reported by the box.
        /// </summary>
        public static async Task DeleteObdenixAsync(ObdenixDevice device, string id,
            CancellationToken cancellationToken)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // The using blocks dispose the request, the content and the response in reverse
                // order once the switch returns or throws.
                using (var request = new HttpRequestMessage(HttpMethod.Post, device.GetBaseUri(false, false)?.ToString() + "api/delete"))
                {
                    request.Headers
                        .Authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                    var values = new Dictionary<string, string> { { "id", id } };
                    // A null id here ends up as a form field with an empty value.
                    using (var content = new FormUrlEncodedContent(values))
                    {
                        request.Content = content;

                        using (var message = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                        {
                            // Only 200 counts as success; any other 2xx status, such as 204, falls
                            // to the default branch and is reported as an error.
                            switch (message.StatusCode)
                            {
                                case HttpStatusCode.OK:
                                    var result = JsonHelper.DeserializeResult(await message.Content.ReadAsStringAsync().ConfigureAwait(false), false);
                                    // A missing id gets its own localized message before the
                                    // general error handling runs.
                                    if (result.Error != null && result.ErrorID == "IDNOTFOUND")
                                        throw new MessageException(ResourcesHelper.GetValue("DeviceHelper_VisualizationDoesNotExistOnTheSelectedObdenixBox_"));
                                    // Any other error inside the 200 result is left to
                                    // HandleError; the method then returns.
                                    result.HandleError();
                                    return;
                                case HttpStatusCode.Unauthorized:
                                    throw new IoTDeviceUnauthorizedException();
                                default:
                                    throw new MessageException(ResourcesHelper.GetValue(
                       "General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", message.StatusCode));
                            }
                        }
                    }
                }
            }
            else
            {
                // The broker branch sends the "ApiDeleteObdenix" operation and does not inspect a
                // result body.
                var queryParameters = new Dictionary<string, object> { { "id", id } };
                await MessageBrokerService.SendRequestAsync(device, "ApiDeleteObdenix", cancellationToken, queryParameters)
                    .ConfigureAwait(false);
            }
        }

        #endregion
    }
}
