/*
 * Reads runtime data from a device over one of two transports, chosen by its main connection type:
 * a message-broker request for AzureServiceBus, otherwise an HTTP call carrying the device's
 * authorization header. GetVariableValue sends a variable name and visualization id and takes
 * "Value" from the first entry of the reply's "ScalarData", returning null whenever that shape is
 * missing. GetAvailableWlanNetworksFromRuntime returns the device's network list and falls back to
 * an empty list instead of null. The two methods share no state and can be called in any order.
 */
using Obdenix.Common.AzureServiceBus.Exceptions;
using Obdenix.Common;
using Obdenix.Common.Network.Http;
using Obdenix.Designer.AzureServiceBus;
using Obdenix.Designer.Core;
using Obdenix.Designer.ViewModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DataColumn = System.Data.DataColumn;
using MessageBox = System.Windows.MessageBox;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection.Metadata;
using Obdenix.Designer.DataModels.Network;
using System.Net;

namespace Obdenix.Designer.Helpers
{
    public static partial class DeviceHelper
    {
        /// <summary>
        /// Gets a variable-Value from a variable on a rt-environment
        /// </summary>
        /// <param name="device">The device the variable resides on</param>
        /// <param name="varname">The variable name</param>
        /// <param name="obdenixId">The visualisation id to look in</param>
        /// <param name="ct">The task cancellation token</param>
        /// <returns>The variable value or null, if its not present.</returns>
        public static async Task<string?> GetVariableValue(ObdenixDevice device, string varname, string obdenixId, CancellationToken ct)
        {
            // The broker branch returns from inside itself, so the HTTP code below runs only for
            // the other connection types.
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // These keys are the parameter names the ApiGetRuntimeData request is sent with.
                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    { "name", varname },
                    { "visualizationId", obdenixId }
                };

                var response = JObject.Parse(await MessageBrokerService.SendRequestAsync<string?>(device, "ApiGetRuntimeData", ct, parameters).ConfigureAwait(false));
                if (response.ContainsKey("ScalarData"))
                {
                    var propValue = response.GetValue("ScalarData");

                    // Any() guards the First() call below, which would throw on a "ScalarData"
                    // with no children.
                    if (propValue.Any())
                    {
                        // Only the first child is read; for {"ScalarData":[{"Value":"42"}]} the
                        // result is "42", while a first child that is not an object, or has no
                        // "Value", gives null.
                        if (propValue.Children().First() is JObject obj && obj.ContainsKey("Value"))
                        {
                            return obj.Value<string?>("Value");
                        }
                    }
                }

                return null;
            }

            using var getMessage = new HttpRequestMessage(HttpMethod.Get, $"{device.GetBaseUri()}api/data?name={varname}&obdenixId={obdenixId}");
            // The authorization header is fetched fresh for each request rather than cached here.
            getMessage.Headers.Authorization = await device.GetAuthorizationHeaderValueAsync(ct).ConfigureAwait(false);

            using var httpResult = await HttpClientSingleton.Instance.SendProxyAwareAsync(getMessage, ct).ConfigureAwait(false);
            // Any status other than 200 falls through to null instead of throwing, so callers
            // cannot tell a failed call from a missing variable.
            if (httpResult.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var response = JObject.Parse(await httpResult.Content.ReadAsStringAsync().ConfigureAwait(false));
                if (response.ContainsKey("ScalarData"))
                {
                    var propValue = response.GetValue("ScalarData");

                    if (propValue.Any())
                    {
                        if (propValue.Children().First() is JObject obj && obj.ContainsKey("Value"))
                        {
                            return obj.Value<string>("Value");
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets all available Wlan networks from the runtime device.
        /// </summary>
        /// <param name="device">The ObdenixDevice for which the Wlan networks should be retrieved.</param>
        /// <param name="cancellationToken">A CancellationToken to cancel the asynchronous operation.</param>
        /// <returns>A list of WlanNetwork objects representing the available Wlan networks.</returns>
        public static async Task<List<WlanNetworkResponse.WlanNetwork>> GetAvailableWlanNetworksFromRuntime(ObdenixDevice device, CancellationToken cancellationToken)
        {
            // Every type except AzureServiceBus goes to the device's REST endpoint.
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // If the base URI is null, the string concatenation below leaves only
                // "Connectivity/Wifi" as the URL.
                var host = device.GetBaseUri(false, true)?.ToString();
                var url = host + $"Connectivity/Wifi";
                var authorization = await device.GetAuthorizationHeaderValueAsync(cancellationToken).ConfigureAwait(false);

                var result = await RestHelper
                    .GetAsync<WlanNetworkResponse>(url, null, null, cancellationToken, true, authorization)
                    .ConfigureAwait(false);

                // A null response or a missing list both become an empty list, so callers never
                // receive null.
                return result?.AvailableNetworks?.ToList() ?? new List<WlanNetworkResponse.WlanNetwork>();
            }
            else
            {
                // Only CloudConnectionResultException is caught; any other exception from the
                // broker or the JSON parse reaches the caller.
                try
                {
                    var result = await MessageBrokerService.SendRequestAsync<string>(device,
                        "ApiGetWifiNetworks", cancellationToken).ConfigureAwait(false);

                    return JsonConvert.DeserializeObject<WlanNetworkResponse>(result)?.AvailableNetworks?.ToList() ?? new List<WlanNetworkResponse.WlanNetwork>();
                }
                catch (CloudConnectionResultException)
                {
                    // A failed cloud connection is reported to callers the same way as a device
                    // that found no networks.
                    return new List<WlanNetworkResponse.WlanNetwork>();
                }
            }
        }
    }
}
