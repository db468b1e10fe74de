namespace Obdenix.Runtime.AzureServiceBus
{
  using Common.AzureServiceBus;
  using Common.AzureServiceBus.Exceptions;
  using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Holds one topic client per device cloud ID. The dictionary is not locked, so calls are
    /// expected not to overlap.
    /// </summary>
    public static class MessageBrokerService
    {
        private static Dictionary<string, MessageBrokerTopicClient> _serviceBusTopicClientMap = new Dictionary<string, MessageBrokerTopicClient>();

        /// <summary>
        /// Starts the background listener which waits for answers in a queue to process messages directed at the local Obdenix runtime.
        /// </summary>
        /// <param name="messageReceivedHandler"></param>
        /// <param name="exceptionEncounteredHandler"></param>
        /// <returns></returns>
        public static async Task StartTopicServerAsync(
            ObdenixEdgeDevice device,
            EventHandler<TopicMessageReceivedEventArgs> messageReceivedHandler,
            EventHandler<ExceptionEventArgs> exceptionEncounteredHandler,
            bool reconnect = false)
        {
            try
            {
                var topicClient = GetOrCreateTopicClientForDevice(device);
                // Handlers are removed before they are added, so calling this again with the same
                // client and handler keeps a single subscription.
                topicClient.MessageReceived -= messageReceivedHandler;
                topicClient.ExceptionEncountered -= exceptionEncounteredHandler;
                topicClient.MessageReceived += messageReceivedHandler;
                topicClient.ExceptionEncountered += exceptionEncounteredHandler;
                // Without reconnect, ConnectAsync returns at once on a client that is already
                // running.
                await topicClient.ConnectAsync(reconnect).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Every failure, including a missing cloud ID, reaches the caller as a
                // CloudConnectionException with the original as inner exception.
                throw new CloudConnectionException("Could not start service for data exchange with the cloud.", e);
            }
        }

        /// <summary>
        /// Gets existing client associated with the provided device's cloud ID or creates a new client.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        private static MessageBrokerTopicClient GetOrCreateTopicClientForDevice(ObdenixEdgeDevice device)
        {
            MessageBrokerTopicClient client;
      if (device.CloudId is not null && !_serviceBusTopicClientMap.ContainsKey(device.CloudId))
      {
        // The delegates read the device at connect time, so later changes to its cloud ID or hub
        // URL are picked up on the next connect.
        client = new MessageBrokerTopicClient(() => GetObdenixBoxCloudID(device), () => GetCloudHubUrl(device));
        _serviceBusTopicClientMap.Add(device.CloudId!, client);
      }
      else if(device.CloudId is not null)
            {
                client = _serviceBusTopicClientMap[device.CloudId];
            }
            else
            {
                throw new InvalidOperationException("Cloud connection ID unknown.");
            }
            return client;
        }

        /// <summary>
        /// Disconnects all service bus subscriptions clients
        /// </summary>
        /// <returns></returns>
        public static async Task DisconnectAllAsync()
        {
            // StopAsync disposes each client but does not touch the dictionary, so it is safe to
            // iterate here. The dictionary is cleared only after all clients have stopped.
            foreach (var connection in _serviceBusTopicClientMap)
            {
                if (connection.Value is not null)
                {
                    await connection.Value.StopAsync().ConfigureAwait(false);
                }
            }
            _serviceBusTopicClientMap.Clear();
        }

        /// <summary>
        /// Disconnects the MessageBrokerTopicClient for the provided device.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static async Task DisconnectDeviceAsync(ObdenixEdgeDevice device)
        {
            if (device.CloudId is not null && _serviceBusTopicClientMap.ContainsKey(device.CloudId))
            {
                // The client is stopped before it is removed, so a concurrent lookup during the
                // await can still find a client that is shutting down.
                await _serviceBusTopicClientMap[device.CloudId].StopAsync();
                _serviceBusTopicClientMap.Remove(device.CloudId);
            }
        }

        /// <summary>
        /// Disconnects and releases associated ressources of the service bus topic client connection webserver.
        /// </summary>
        /// <returns></returns>
        public static async Task StopTopicServerForDeviceAsync(
            ObdenixEdgeDevice device,
            EventHandler<TopicMessageReceivedEventArgs> messageReceivedHandler,
            EventHandler<ExceptionEventArgs> exceptionEncounteredHandler)
        {
            if (device.CloudId is not null && _serviceBusTopicClientMap.ContainsKey(device.CloudId))
            {
                // The handlers are removed before stopping. StopAsync also clears all events,
                // which drops any other subscribers.
                _serviceBusTopicClientMap[device.CloudId].MessageReceived -= messageReceivedHandler;
                _serviceBusTopicClientMap[device.CloudId].ExceptionEncountered -= exceptionEncounteredHandler;
                await _serviceBusTopicClientMap[device.CloudId].StopAsync();
                _serviceBusTopicClientMap.Remove(device.CloudId);
            }
        }

        /// <summary>
        /// Sends a topic message to the endpoint of an edge device which must be bound to the cloud.
        /// </summary>
        /// <param name="message">The message that is send as topic message.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>The awaitable task.</returns>
        public static async Task SendToTopicAsync(ObdenixEdgeDevice device, string message, CancellationToken cancellationToken)
        {
            if (device.CloudId is null || !_serviceBusTopicClientMap.ContainsKey(device.CloudId))
            {
                throw new CloudConnectionException("Cloud server not connected.");
            }
            // Device credentials go with every message. The client adds them as a Base64
            // "Authentication" property.
            await _serviceBusTopicClientMap[device.CloudId].SendTopicMessageAsync(message, device.Username, device.Password, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Connects the background listener which waits for answers in a queue to process messages directed at the local Obdenix runtime. Waits up to ten seconds for a message to check whether the connection is available
        /// </summary>
        /// <param name="device"></param>
        /// <param name="hubInfo"></param>
        /// <returns></returns>
        internal async static Task<bool> CheckTopicConnectionAsync(ObdenixEdgeDevice device, ObdenixHubInfo hubInfo)
        {
            if(device.CloudId is null)
            {
                return false;
            }
            // A device without a registered client gets a temporary client for this check only.
            // The finally block stops it.
            var client = _serviceBusTopicClientMap.ContainsKey(device.CloudId) ? _serviceBusTopicClientMap[device.CloudId] : new MessageBrokerTopicClient(() => GetObdenixBoxCloudID(device), () => GetCloudHubUrl(device));
            try
            {
                using (var cts = new CancellationTokenSource())
                {
                    bool success;
                    await client.ConnectAsync(reconnect: false).ConfigureAwait(false);
                    // The ten-second timer starts only after the connect finishes, so connect time
                    // does not count against the wait.
                    cts.CancelAfter(TimeSpan.FromSeconds(10));

                    success = false;
                    await Task.Run(async () =>
                    {
                        var tcs = new TaskCompletionSource<bool>();
                        EventHandler<TopicMessageReceivedEventArgs> handler = (sender, args)
                            => OnTopicClientConnectionCheckMessageReceived(sender, args, tcs);
                        // On timeout the result is set to false instead of cancelling, so an
                        // expired token ends the wait with false.
                        using var registration = cts.Token.Register(() => tcs.TrySetResult(false));
                        try
                        {
                            client.MessageReceived += handler;

                            // Any message that arrives within the window counts as proof that the
                            // connection works. The message content is not inspected.
                            success = await tcs.Task;
                        }
                        finally
                        {
                            client.MessageReceived -= handler;
                        }
                    }, cts.Token);
                    return success;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                // The client is stopped only if it was not registered, so a shared registered
                // client keeps running.
                if (device.CloudId is not null && !_serviceBusTopicClientMap.ContainsKey(device.CloudId))
                {
                    await client.StopAsync().ConfigureAwait(false); // new client connection therefore stop it properly
                }
            }
        }

        /// <summary>
        /// Handle a message received during the connection check. Assumes true when message successfully received.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <param name="tcs"></param>
        private static void OnTopicClientConnectionCheckMessageReceived(object? sender, TopicMessageReceivedEventArgs args, TaskCompletionSource<bool> tcs)
        {
            try
            {
                // TrySetResult ignores messages after the first one, or after a timeout, instead
                // of throwing.
                tcs?.TrySetResult(true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Retrieves the cloud id of the local Obdenix Designer or Runtime instance connected to the cloud.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private static string GetObdenixBoxCloudID(ObdenixEdgeDevice device)
        {
            return device.CloudId!;
        }

        /// <summary>
        /// Retrieves the hub urls to call from the edge device instance directly for queries e.g.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private static string? GetCloudHubUrl(ObdenixEdgeDevice device)
        {
            return device?.CloudHubUrl;
        }
    }
}
