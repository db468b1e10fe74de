/*
 * Keeps one request client and one topic client per device CloudId in two static dictionaries and
 * routes every cloud call for a device through them. Connect methods create or reuse the client
 * for the CloudId and connect it; send methods require that client to be in its dictionary
 * already, so ConnectMessageQueueServerAsync must precede SendRequestAsync and
 * StartTopicServerAsync must precede SendToTopicAsync. The public request overloads refresh the
 * hub and device-user tokens first, then the private generic SendRequestAsync serializes
 * parameters, sends with one retry and converts the reply. Connection checks use the registered
 * client or a temporary one that is stopped afterwards, and the disconnect methods stop clients
 * and drop their entries.
 */
using Obdenix.Common.AzureServiceBus.Exceptions;
using Azure.Messaging.ServiceBus;
using Newtonsoft.Json.Linq;
using Obdenix.Common.AzureServiceBus;
using Obdenix.Common.AzureServiceBus.Models;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Events;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Designer.AzureServiceBus
{
	/// <summary>
	/// Describes operations to communicate with Obdenix Edge in the Cloud.
	/// </summary>
	public static class MessageBrokerService
    {
        #region MessageQueueServer

        /// <summary>
        /// Keyed by device CloudId, one client per key; entries are added only by
        /// GetOrCreateMessageQueueClientForDevice, removed by DisconnectDeviceAsync and cleared by
        /// DisconnectAllAsync.
        /// </summary>
        private static Dictionary<string, MessageBrokerClient> _serviceBusCommunicationClientMap = new Dictionary<string, MessageBrokerClient>();

        /// <summary>
		/// Starts to listen to messagequeue communication for a device. Must be called before using <see cref="SendRequestAsync{T}(ObdenixDevice, string, CancellationToken, Dictionary{string, object}, string)"/>.
		/// </summary>
		/// <param name="device"></param>
		/// <param name="hubInfo"></param>
		/// <param name="reconnect"></param>
		/// <returns></returns>
		/// <exception cref="CloudConnectionException"></exception>
		public static async Task ConnectMessageQueueServerAsync(IoTDevice device, ObdenixHubInfo hubInfo, bool reconnect = false)
        {
            try
            {
                var client = GetOrCreateMessageQueueClientForDevice(device, hubInfo);

                if (client != null)
                {
                    await client.ConnectAsync(reconnect).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the InvalidOperationException for a missing CloudId
                // thrown by the helper, reaches callers as a CloudConnectionException with the
                // original as inner exception.
                throw new CloudConnectionException(ResourcesHelper.GetValue("MessageBrokerService_CloudConnectionHandlerCouldNotBeStarted"), ex);
            }
        }

        private static MessageBrokerClient GetOrCreateMessageQueueClientForDevice(IoTDevice device, ObdenixHubInfo hubInfo)
        {
            // The check comes first because Dictionary lookups with a null key throw
            // ArgumentNullException.
            if (device.CloudId == null)
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("MessageBrokerService_CloudIdMissing"));
            }

            MessageBrokerClient client;

            if (!_serviceBusCommunicationClientMap.ContainsKey(device.CloudId))
            {
                // The hub URL is resolved lazily through a lambda that captures this hubInfo, so
                // later calls for the same CloudId reuse this client and ignore any different
                // hubInfo they pass.
                client = new MessageBrokerClient(device.CloudId, () => GetCloudHubUrl(hubInfo));

                _serviceBusCommunicationClientMap.Add(device.CloudId, client);
            }
            else
            {
                client = _serviceBusCommunicationClientMap[device.CloudId];
            }

            return client;
        }

        #endregion MessageQueueServer

        #region MessageBrokerTopicClient

        private static Dictionary<string, MessageBrokerTopicClient> _serviceBusTopicClientMap = new Dictionary<string, MessageBrokerTopicClient>();

        /// <summary>
        /// Starts to listen to topic messages for a device.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="hubInfo"></param>
        /// <param name="messageReceivedHandler"></param>
        /// <param name="exceptionEncounteredHandler"></param>
        /// <param name="reconnect"></param>
        /// <returns></returns>
        /// <exception cref="CloudConnectionException"></exception>
        public static async Task StartTopicServerAsync(IoTDevice device,
            ObdenixHubInfo hubInfo,
            EventHandler<TopicMessageReceivedEventArgs> messageReceivedHandler,
            EventHandler<ExceptionEventArgs> exceptionEncounteredHandler,
            bool reconnect = false)
        {
            try
            {
                // Throws InvalidOperationException when CloudId is null, which the catch below
                // wraps.
                var client = GetOrCreateTopicClientForDevice(device, hubInfo);
                // Handlers are removed before being added, so reusing an existing client with the
                // same handlers does not make them fire twice per message.
                client.MessageReceived -= messageReceivedHandler;
                client.MessageReceived += messageReceivedHandler;
                client.ExceptionEncountered -= exceptionEncounteredHandler;
                client.ExceptionEncountered += exceptionEncounteredHandler;

                // On an existing, still-connected client without reconnect, ConnectAsync returns
                // at once; with reconnect it stops the client and restores the handlers attached
                // above.
                await client.ConnectAsync(reconnect).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new CloudConnectionException(ResourcesHelper.GetValue("MessageBrokerService_MessageBrokerTopicServerCouldNotBeStarted"), ex);
            }
        }

        private static MessageBrokerTopicClient GetOrCreateTopicClientForDevice(IoTDevice device, ObdenixHubInfo hubInfo)
        {
            MessageBrokerTopicClient client;

            // A null CloudId falls through both branches to the exception, so no entry is ever
            // added under a null key.
            if (device.CloudId != null && !_serviceBusTopicClientMap.ContainsKey(device.CloudId))
            {
                // The CloudId getter is read each time the client connects, so its topic name
                // (CloudId plus "_t") follows the device, while the dictionary key stays the
                // CloudId seen here.
                client = new MessageBrokerTopicClient(() => GetObdenixBoxCloudID(device), () => GetCloudHubUrl(hubInfo));

                _serviceBusTopicClientMap.Add(device.CloudId, client);
            }
            else if (device.CloudId != null)
            {
                client = _serviceBusTopicClientMap[device.CloudId];
            }
            else
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("MessageBrokerService_CloudIdMissing"));
            }

            return client;
        }

        #endregion MessageBrokerTopicClient

        #region Common

        /// <summary>
        /// Disconnects from all server queueus and topic queues.
        /// </summary>
        /// <returns></returns>
        public static async Task DisconnectAllAsync()
        {
            // Each client is awaited in turn; an exception from one StopAsync ends the method
            // before the remaining clients are stopped and before the map is cleared.
            foreach (var entry in _serviceBusCommunicationClientMap)
            {
                if (entry.Value != null)
                {
                    await entry.Value.StopAsync().ConfigureAwait(false);
                }
            }
            // Cleared after the loop because changing a Dictionary while enumerating it throws.
            _serviceBusCommunicationClientMap.Clear();

            foreach (var entry in _serviceBusTopicClientMap)
            {
                if (entry.Value != null)
                {
                    await entry.Value.StopAsync().ConfigureAwait(false);
                }
            }
            _serviceBusTopicClientMap.Clear();
        }

        /// <summary>
        /// Disconnects from all server queues and topic queues for one device.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static async Task DisconnectDeviceAsync(IoTDevice device)
        {
            // A device without CloudId makes this method a no-op.
            if (device.CloudId != null && _serviceBusCommunicationClientMap.ContainsKey(device.CloudId))
            {
                // The entry is removed only after StopAsync completes; if it throws, the entry
                // stays.
                await _serviceBusCommunicationClientMap[device.CloudId].StopAsync();
                _serviceBusCommunicationClientMap.Remove(device.CloudId);
            }

            if (device.CloudId != null && _serviceBusTopicClientMap.ContainsKey(device.CloudId))
            {
                await _serviceBusTopicClientMap[device.CloudId].StopAsync();
                _serviceBusTopicClientMap.Remove(device.CloudId);
            }
        }

        /// <summary>
        /// Disconnects from topic queue for a deviceand removes the event handlers.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="messageReceivedHandler"></param>
        /// <param name="exceptionEncounteredHandler"></param>
        /// <returns></returns>
        public static async Task StopTopicServerForDeviceAsync(IoTDevice device,
            EventHandler<TopicMessageReceivedEventArgs> messageReceivedHandler,
            EventHandler<ExceptionEventArgs> exceptionEncounteredHandler)
        {
            // Does nothing when the CloudId is missing or no topic client was started for it.
            if (device.CloudId != null && _serviceBusTopicClientMap.ContainsKey(device.CloudId))
            {
                // StopAsync also clears both events on the client, so detaching first matters only
                // to handlers of callers using the same instance before the stop finishes.
                _serviceBusTopicClientMap[device.CloudId].MessageReceived -= messageReceivedHandler;
                _serviceBusTopicClientMap[device.CloudId].ExceptionEncountered -= exceptionEncounteredHandler;
                await _serviceBusTopicClientMap[device.CloudId].StopAsync();
                _serviceBusTopicClientMap.Remove(device.CloudId);
            }
        }

        /// <summary>
        /// Sends a request to queue.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="device"></param>
        /// <param name="actionName"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="parameters"></param>
        /// <param name="actionVersion"></param>
        /// <returns></returns>
        public static async Task<T> SendRequestAsync<T>(ObdenixDevice device,
            string actionName,
            CancellationToken cancellationToken,
            Dictionary<string, object> parameters = null,
            string actionVersion = null)
            where T : class
        {
			// A null authInfo passes a null access token on rather than failing here.
			var authInfo = await ObdenixHUBHelper.RefreshObdenixHubBoxAuthenticationTokenAsync(device, cancellationToken)
				.ConfigureAwait(false);
			await device.RefreshDeviceUserTokenAsync(cancellationToken).ConfigureAwait(false);
			// The device's stored credentials and refreshed user token are passed explicitly so
			// the private overload can serve device types that carry no tokens.
			return await SendRequestAsync<T>(device, 
                device.Username,
                device.Password,
				authInfo?.AccessToken, 
                device.DeviceUserAccessToken,
                actionName,
                cancellationToken,
                parameters,
                actionVersion).ConfigureAwait(false);
		}

        /// <summary>
        /// Sends a request to queue.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="actionName"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="parameters"></param>
        /// <param name="actionVersion"></param>
        /// <returns></returns>
        public static async Task SendRequestAsync(ObdenixDevice device,
            string actionName,
            CancellationToken cancellationToken,
            Dictionary<string, object> parameters = null,
            string actionVersion = null)
        {
            var authInfo = await ObdenixHUBHelper.RefreshObdenixHubBoxAuthenticationTokenAsync(device, cancellationToken)
                .ConfigureAwait(false);
            await device.RefreshDeviceUserTokenAsync(cancellationToken).ConfigureAwait(false);
            // Sent as object so the shared implementation runs unchanged; the converted result is
            // discarded.
            await SendRequestAsync<object>(device,
                device.Username,
                device.Password,
                authInfo?.AccessToken,
                device.DeviceUserAccessToken,
                actionName,
                cancellationToken,
                parameters,
                actionVersion).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends a request to queue.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="actionName"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static async Task<string> SendRequestAsync(ObdenixEdgeDevice device, string actionName, CancellationToken cancellationToken, Dictionary<string, object> parameters = null)
        {
            // Edge devices send only username and password, with both tokens null and no action
            // version.
            return await SendRequestAsync<string>(device, device.Username, device.Password, null, null, actionName, cancellationToken, parameters).ConfigureAwait(false);
        }

        /// <summary>
        /// Throws InvalidOperationException without CloudId and CloudConnectionException when no
        /// request client is registered; otherwise returns the reply converted to T, or null.
        /// </summary>
        private static async Task<T> SendRequestAsync<T>(IoTDevice device, 
            string username, 
            string password, 
            string accessToken, 
            string deviceUserAccessToken,
            string actionName, 
            CancellationToken cancellationToken, 
            Dictionary<string, object> parameters, 
            string actionVersion = null)
            where T : class
        {
            // Tested before ContainsKey because a null key would throw ArgumentNullException
            // there.
            if (device.CloudId == null)
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("MessageBrokerService_CloudIdMissing"));
            }

            if (!_serviceBusCommunicationClientMap.ContainsKey(device.CloudId))
            {
                throw new CloudConnectionException(ResourcesHelper.GetValue("MessageBrokerService_CloudNotConnected"));
            }

            // Null parameters send an empty body; otherwise a dictionary with key "id" and value 5
            // becomes the compact JSON {"id":5}.
            string content = parameters == null
                ? string.Empty
                : JObject.FromObject(parameters)
                    .ToString(Newtonsoft.Json.Formatting.None);

            int retries = 0;
            MessageBrokerResponse response = null;
            // At most two attempts: a first failure of any kind, cancellation included, is
            // swallowed and retried once; a second failure is rethrown to the caller.
            while (retries < 2)
            {
                try
                {
                    // The fixed 20000 is passed as the timeout argument of the request client,
                    // together with the optional action version.
                    response = await _serviceBusCommunicationClientMap[device.CloudId]
                        .SendRequestMessageAsync(actionName, content, username,
								password, accessToken, deviceUserAccessToken, cancellationToken, 20000, actionVersion)
                        .ConfigureAwait(false);

                    // The loop ends on the first reply, so a successful first attempt is never
                    // repeated.
                    break;
                }
                catch
                {
                    if (retries == 1)
                    {
                        throw;
                    }
                }

                retries++;
            }

            // The loop either breaks with a reply or throws, so null arrives here only if the
            // client itself returned null.
            if (response == null)
            {
                return null;
            }

            if (response.HasError)
            {
                // Error replies become exceptions carrying the remote message and status code
                // instead of a null result.
                throw new CloudConnectionResultException(response.ErrorMessage, response.StatusCode);
            }

            object message;

            // File replies yield the raw byte array; other replies yield the content text.
            if (response.IsFile)
            {
                message = response.FileBytes;
            }
            else
            {
                message = response.Content.ToString();
            }

            // Null here comes from a file reply without bytes, and returns null to the caller.
            if (message == null)
            {
                return null;
            }

            // For T object or string with a text reply this cast succeeds directly.
            var result = message as T;

            if (result != null)
            {
                return result;
            }
            else
            {
                try
                {
                    // Falls back to Convert.ChangeType; a byte array requested as string is not
                    // IConvertible, so it throws InvalidCastException and the method returns null.
                    return (T)Convert.ChangeType(message, typeof(T));
                }
                catch (InvalidCastException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Sends a message to a topic queue.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="message"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <exception cref="CloudConnectionException"></exception>
        public static async Task SendToTopicAsync(ObdenixEdgeDevice device, string message, CancellationToken cancellationToken)
        {
            // Requires StartTopicServerAsync to have registered a topic client for this CloudId.
            if (device.CloudId == null || !_serviceBusTopicClientMap.ContainsKey(device.CloudId))
            {
                throw new CloudConnectionException(ResourcesHelper.GetValue("MessageBrokerService_CloudNotConnected"));
            }

            await _serviceBusTopicClientMap[device.CloudId].SendTopicMessageAsync(message, device.Username, device.Password, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Checks if a device is connected to the Cloud.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="hubInfo"></param>
        /// <param name="ctsToken"></param>
        /// <returns></returns>
        public static async Task<bool> CheckConnectionAsync(ObdenixDevice device, 
            string username, 
            string password, 
            ObdenixHubInfo hubInfo, 
            CancellationToken ctsToken = default(CancellationToken))
        {
			// Token refresh runs outside the try block of the overload below, so its exceptions
			// propagate instead of yielding false.
			var authInfo = await ObdenixHUBHelper.RefreshObdenixHubBoxAuthenticationTokenAsync(device, ctsToken)
				.ConfigureAwait(false);
			await device.RefreshDeviceUserTokenAsync(ctsToken).ConfigureAwait(false);
			return await CheckConnectionAsync(device, username, password, authInfo?.AccessToken, device.DeviceUserAccessToken, hubInfo, ctsToken).ConfigureAwait(false);
		}

        /// <summary>
        /// Checks if a device is connected to the edge.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="accessToken"></param>
        /// <param name="deviceUserAccessToken"></param>
        /// <param name="hubInfo"></param>
        /// <param name="ctsToken"></param>
        /// <returns></returns>
        public static async Task<bool> CheckConnectionAsync(IoTDevice device,
            string username,
            string password,
			string accessToken,
			string deviceUserAccessToken,
			ObdenixHubInfo hubInfo,
            CancellationToken ctsToken = default(CancellationToken))
        {
            try
            {
                // Linked to the caller's token, so both caller cancellation and the 10-second
                // timer below end the request.
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ctsToken))
                {
                    // If the device has no registered client, a temporary one is created. It is
                    // stopped after the check so it does not leak, also if the request throws.
                    var client = _serviceBusCommunicationClientMap.ContainsKey(device.CloudId) 
                        ? _serviceBusCommunicationClientMap[device.CloudId] 
                        : new MessageBrokerClient(device.CloudId, () => GetCloudHubUrl(hubInfo));

                    try
                    {
                        // Registered clients return at once if already connected; temporary
                        // clients open a fresh connection here.
                        await client.ConnectAsync().ConfigureAwait(false);

                        // The 10-second limit starts only after connecting, so connection time is
                        // not counted against it.
                        cts.CancelAfter(TimeSpan.FromSeconds(10));

                        MessageBrokerResponse response;

                        // Edge devices and other devices are probed with "default"; ObdenixDevice is
                        // probed with "GetHealthInfo".
                        if (device is ObdenixEdgeDevice)
                        {
                            // Edge devices are probed with the "default" action.
                            response = await client.SendRequestMessageAsync("default", string.Empty, username, password, accessToken, deviceUserAccessToken, cts.Token).ConfigureAwait(false);
                        }
                        else if (device is ObdenixDevice)
                        {
                            // ObdenixDevice is probed with "GetHealthInfo".
                            response = await client.SendRequestMessageAsync("GetHealthInfo", string.Empty, username, password, accessToken, deviceUserAccessToken, cts.Token).ConfigureAwait(false);
                        }
                        else
                        {
                            // All other device types use "default" like edge devices.
                            response = await client.SendRequestMessageAsync("default", string.Empty, username, password, accessToken, deviceUserAccessToken, cts.Token).ConfigureAwait(false);
                        }

                        // A reply arriving in time still counts as connected only when it reports
                        // success.
                        return response.IsSuccessful;
                    }
                    finally
                    {
                        // Only a client absent from the map, that is, the temporary one, is
                        // stopped; a registered client stays running.
                        if (!_serviceBusCommunicationClientMap.ContainsKey(device.CloudId))
                        {
                            await client.StopAsync().ConfigureAwait(false);
                        }
                    }
                }
            }
            catch
            {
                // Any failure, including timeout cancellation, connect errors and the
                // ArgumentNullException a null CloudId causes in ContainsKey, is reported as
                // false.
                return false;
            }
        }

        /// <summary>
        /// Checks if a device is connected to the edge.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="hubInfo"></param>
        /// <returns></returns>
        internal static async Task<bool> CheckTopicConnectionAsync(ObdenixEdgeDevice device, ObdenixHubInfo hubInfo)
        {
            // Returned early, so the dictionary lookups below never see a null key.
            if(device.CloudId == null)
            {
                return false;
            }

            // Without a registered client a temporary one is built and stopped in the outer
            // finally block.
            var client = _serviceBusTopicClientMap.ContainsKey(device.CloudId)
                ? _serviceBusTopicClientMap[device.CloudId]
                : new MessageBrokerTopicClient(() => GetObdenixBoxCloudID(device),
                    () => GetCloudHubUrl(hubInfo));

            try
            {
                try
                {
                    using (var cts = new CancellationTokenSource())
                    {
                        await client.ConnectAsync().ConfigureAwait(false);
                        // The probe sends nothing; it succeeds only if some topic message reaches
                        // the client within 10 seconds after connecting.
                        cts.CancelAfter(TimeSpan.FromSeconds(10));

                        bool success = false;

                        // If the token is already cancelled before the delegate starts, Task.Run
                        // throws TaskCanceledException, which the catch below turns into false.
                        await Task.Run(async () =>
                        {
                            // The completion source is completed by whichever comes first, a
                            // received message (true) or the timeout (false).
                            var tcs = new TaskCompletionSource<bool>();
                            // The lambda captures this check's completion source, so concurrent
                            // checks on a shared client each complete only their own.
                            EventHandler<TopicMessageReceivedEventArgs> handler = (sender, args) => OnTopicClientConnectionCheckMessageReceived(sender, args, tcs);

                            try
                            {
                                client.MessageReceived += handler;

                                // The registration is disposed after the wait, so a later
                                // cancellation does not touch this completion source.
                                using (cts.Token.Register(() => tcs.TrySetResult(false)))
                                {
                                    success = await tcs.Task;
                                }
                            }
                            finally
                            {
                                // Removed in finally so a registered client does not keep invoking
                                // this check's handler after it ends.
                                client.MessageReceived -= handler;
                            }
                        }, cts.Token);

                        return success;
                    }
                }
                catch
                {
                    // Connect failures and other errors inside the check report false; the outer
                    // finally still runs.
                    return false;
                }
            }
            finally
            {
                // Runs after either return above, stopping only the temporary client.
                if (device.CloudId != null && !_serviceBusTopicClientMap.ContainsKey(device.CloudId))
                {
                    await client.StopAsync().ConfigureAwait(false);
                }
            }
        }

        private static void OnTopicClientConnectionCheckMessageReceived(object sender, TopicMessageReceivedEventArgs args, TaskCompletionSource<bool> tcs)
        {
            try
            {
                // TrySetResult does nothing once the result is set, so messages after the first,
                // or after the timeout, are ignored.
                tcs?.TrySetResult(true);
            }
            catch
            { }
        }

        private static string GetObdenixBoxCloudID(IoTDevice device)
        {
            // Read on each call, so the topic name reflects the device's current CloudId.
            return device.CloudId;
        }

        private static string GetCloudHubUrl(ObdenixHubInfo hubInfo)
        {
            // Because this runs inside lazy URL lambdas, the MessageException surfaces when a
            // client needs the URL, not when it is constructed.
            if (hubInfo == null || !hubInfo.IsCloudHub)
            {
                throw new MessageException(ResourcesHelper.GetValue("General_ToUseTheCloudConnectionObdenixDesignerMustBeConnectedWithObdenixHubOnline"));
            }

            // Trailing slashes are removed, so "x/" and "x//" both become "x".
            return hubInfo.HubUrl.TrimEnd('/');
        }

		#endregion Common

	}
}
