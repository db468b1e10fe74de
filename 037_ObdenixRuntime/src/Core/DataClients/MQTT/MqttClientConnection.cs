/*
 * Keeps one MQTTnet client connected to a broker and keeps its subscriptions in step with a
 * mapping tree that links list elements to topic filters. _topics records each filter and the QoS
 * held at the broker, or to be sent after the next connect. Changes to the tree go through
 * UpdateSubscriptionsAsync, which compares the tree with _topics and sends only the differences.
 * The connected handler resends everything in _topics, and incoming messages are routed through
 * the tree to the list elements. Connect, subscribe and publish calls share one semaphore, and
 * message handling uses a second one. A static helper picks a value out of an XML or JSON payload
 * by datapath and escapes line breaks and tabs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Exceptions;
using MQTTnet.Packets;
using MQTTnet.Protocol;
using Obdenix.Common.Logging;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Obdenix.Runtime.Core.DataClients.MQTT
{
    
    /// <summary>
    /// Holds one client, created on the first ConnectAsync and reused on later reconnects unless
    /// the options ask for a clean session.
    /// </summary>
    public class MqttClientConnection : IDisposable
    {
        /// <summary>
        /// Has a count of 1, so ConnectAsync, SubscribeAllAsync,
        /// SubscribeListElementIndependedAsync, UpdateSubscriptionsAsync and PublishAsync run one
        /// at a time. SemaphoreSlim is not reentrant, so none of these may call another of them
        /// while holding it.
        /// </summary>
        private readonly SemaphoreSlim _connectionSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Lets one incoming message at a time update list elements, separately from the connection
        /// lock, so a slow subscribe call does not hold back message handling.
        /// </summary>
        private readonly SemaphoreSlim _messageReceivedSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Gives the filters and QoS levels the list elements want, and finds the elements that a
        /// received topic or a subscribe result belongs to.
        /// </summary>
        private readonly MqttConnectionTopicTreeRoot _subscriptionMappingTree;
        /// <summary>
        /// Filter to QoS. Entries are written before the broker call is made, so while disconnected
        /// this holds what ResubscribeAsync will send after the next connect.
        /// </summary>
        private readonly Dictionary<string, MqttQualityOfServiceLevel> _topics;
        /// <summary>
        /// Topics added by SubscribeListElementIndependedAsync, which UpdateSubscriptionsAsync keeps.
        /// </summary>
        private readonly HashSet<string> _independentTopics = new HashSet<string>();
        private IMqttClient _client;
        /// <summary>
        /// Set to true when ConnectAsync creates or reconnects a client and set to false by
        /// DisconnectAsync. The disconnected handler retries only while it is true.
        /// </summary>
        private bool _reconnect;
        private readonly TimeSpan _retryDelay;

        /// <summary>
        /// Called for every received message, before any list element is updated, with the payload
        /// as a string and the message's user properties.
        /// </summary>
        public Action<object, List<MqttUserProperty>> ApplicationMessageReceivedAction { get; set; }
        public IMqttClient Client => _client;


        public MqttClientConnection()
        {
            _reconnect = false;
            _retryDelay = TimeSpan.FromSeconds(5);
            _subscriptionMappingTree = new MqttConnectionTopicTreeRoot();
            _topics = new Dictionary<string, MqttQualityOfServiceLevel>();
        }

        /// <summary>
        /// Changes the tree first and then calls UpdateSubscriptionsAsync, which takes the
        /// semaphore. The four add and remove wrappers all follow this order, and the tree change
        /// itself runs outside the lock.
        /// </summary>
        public async Task AddSubscriptionsForListElementAsync(MqttListElement listElement)
        {
            _subscriptionMappingTree.Add(listElement);
            await UpdateSubscriptionsAsync().ConfigureAwait(false);
        }


        public async Task RemoveSubscriptionsForListElementAsync(MqttListElement listElement)
        {
            _subscriptionMappingTree.Remove(listElement);
            await UpdateSubscriptionsAsync().ConfigureAwait(false);
        }


        /// <summary>
        /// Returns Success at once if the client is already connected. Otherwise it makes a new
        /// client or reconnects the old one. In the reconnect path, ReconnectAsync is not given the
        /// clientOptions passed to this call.
        /// </summary>
        public async Task<MqttClientConnectResult> ConnectAsync(MqttClientOptions clientOptions,
            CancellationToken? cancellationToken = default, bool canReconnect = true)
        {
            try
            {
                await _connectionSemaphore.WaitAsync().ConfigureAwait(false);

                if (_client != null && _client.IsConnected)
                {
                    return new MqttClientConnectResult
                    {
                        ResultCode = MqttClientConnectResultCode.Success
                    };
                }

                // Example: with CleanSession true, or canReconnect false, an existing disconnected
                // client is disposed, so the branch below builds a fresh one from these options.
                if (clientOptions.CleanSession || !canReconnect)
                {
                    _client?.Dispose();
                    _client = null;
                }

                if (_client == null)
                {
                    MqttClientFactory factory = new MqttClientFactory();
                    _client = factory.CreateMqttClient();
                // Handlers are attached only when a client is created. Reusing the same client
                // therefore never registers them twice.
                _client.ConnectedAsync += async e => { await ClientConnectedHandlerAsync(e).ConfigureAwait(false); };
                    _client.DisconnectedAsync += async e => { await ClientDisconnectedHandlerAsync(e).ConfigureAwait(false); };
                    // The message handler is async void, so this wrapper returns a completed task
                    // before any list element is updated.
                    _client.ApplicationMessageReceivedAsync += e => { ApplicationMessageReceivedHandlerAsync(e); return Task.CompletedTask; };
                    // Set before connecting, so a disconnect that happens during this first
                    // connect already makes the disconnected handler retry.
                    _reconnect = true;

                    return cancellationToken.HasValue
                        ? await _client.ConnectAsync(clientOptions, cancellationToken.Value).ConfigureAwait(false)
                        : await _client.ConnectAsync(clientOptions).ConfigureAwait(false);
                }

                _reconnect = true;
                await _client.ReconnectAsync().ConfigureAwait(false);

                // ReconnectAsync returns no result code here, so the outcome is read from
                // IsConnected afterwards.
                return _client.IsConnected
                    ? new MqttClientConnectResult {ResultCode = MqttClientConnectResultCode.Success}
                    : new MqttClientConnectResult
                        {ResultCode = MqttClientConnectResultCode.UnspecifiedError};
            }
            catch (TaskCanceledException e)
            {
                // A cancelled or timed-out connect is reported to the caller as ServerUnavailable
                // instead of being thrown.
                await Log.Error($"Mqtt could not connect. Will retry in {_retryDelay.TotalSeconds} seconds.", e.Message)
                    .ConfigureAwait(false);
                return new MqttClientConnectResult
                {
                    ResultCode = MqttClientConnectResultCode.ServerUnavailable,
                };
            }
            catch (Exception e)
            {
                // Communication errors come back as UnspecifiedError with the exception text in
                // ReasonString. Any other exception is rethrown after the finally block releases
                // the lock.
                if (e is MqttCommunicationException commEx)
                {
                    Log.Error("Mqtt Could not connect.", commEx.Message);
                    return new MqttClientConnectResult
                    {
                        ResultCode = MqttClientConnectResultCode.UnspecifiedError,
                        ReasonString = commEx.Message
                    };
                }
                throw;
            }
            finally
            {
                _connectionSemaphore.Release();
            }
        }


        /// <summary>
        /// Unlike UpdateSubscriptionsAsync, this only adds filters or raises their QoS. Filters no
        /// longer in the tree stay in _topics and at the broker.
        /// </summary>
        public async Task SubscribeAllAsync()
        {
            try
            {
                await _connectionSemaphore.WaitAsync().ConfigureAwait(false);

                MqttClientSubscribeOptionsBuilder subscribeOptionsBuilder = new MqttClientSubscribeOptionsBuilder();
                bool subscribe = false;

                if (!_subscriptionMappingTree.GetCurrentSubscriptions().Any())
                {
                    return;
                }

                foreach (KeyValuePair<string, MqttQualityOfServiceLevel> subscription in
                         _subscriptionMappingTree.GetCurrentSubscriptions())
                {
                    // Example: _topics holds "a/b" at AtMostOnce (0) and the tree wants
                    // AtLeastOnce (1). Since 0 < 1, the old subscription is dropped and "a/b"
                    // joins the batch at 1. If the tree asked for a lower level, nothing would
                    // change.
                    if (!_topics.ContainsKey(subscription.Key))
                    {
                        subscribeOptionsBuilder.WithTopicFilter(subscription.Key, subscription.Value);
                        subscribe = true;

                        // Recorded even while disconnected, so the connected handler's resubscribe
                        // includes it.
                        _topics.Add(subscription.Key, subscription.Value);
                    }
                    else
                    {
                        if (_topics[subscription.Key] < subscription.Value)
                        {
                            subscribeOptionsBuilder.WithTopicFilter(subscription.Key, subscription.Value);
                            subscribe = true;
                            _topics[subscription.Key] = subscription.Value;

                            if (_client?.IsConnected == true)
                            {
                                MqttClientUnsubscribeOptionsBuilder unsubscribeOptionsBuilder =
                                    new MqttClientUnsubscribeOptionsBuilder();
                                unsubscribeOptionsBuilder.WithTopicFilter(subscription.Key);
                                // This unsubscribe is sent straight away for each topic, before
                                // the batched subscribe below, so the new QoS is the one that
                                // stays.
                                await _client.UnsubscribeAsync(unsubscribeOptionsBuilder.Build())
                                    .ConfigureAwait(false);
                            }
                        }
                    }
                }

                if (subscribe && _client?.IsConnected == true)
                {
                    // One SUBSCRIBE packet carries every gathered filter, and the result has one
                    // item per filter.
                    MqttClientSubscribeResult subscribeResult = await _client.SubscribeAsync(subscribeOptionsBuilder.Build()).ConfigureAwait(false);

                    // Local time in invariant culture, in the form yyyyMMdd-HHmmss.fff. One value
                    // is shared by all result items of this call.
                    string subscriptionTime = DateTime.Now.ToString("yyyyMMdd-HHmmss.fff", CultureInfo.InvariantCulture);

                    foreach (MqttClientSubscribeResultItem item in subscribeResult.Items)
                    {
                        // Empty when the broker granted any QoS. Otherwise it is text starting
                        // with "subscription failed".
                        string msg = CreateSubscriptionResultMessage(item.ResultCode);
                        Dictionary<MqttListElement, List<MqttListElementSubscriptionTopic>> affectedElements =
                            _subscriptionMappingTree.GetAffectedListElements(item.TopicFilter.Topic, item.TopicFilter.QualityOfServiceLevel);
                        string topic = item.TopicFilter.Topic;
                        foreach (KeyValuePair<MqttListElement, List<MqttListElementSubscriptionTopic>> affectedElement in affectedElements)
                        {
                            MqttListElement element = affectedElement.Key; 
                            switch (element.MessageType)
                            {
                                // Here a Dynamic element receives all of its subscriptions, while
                                // UpdateSubscriptionsAsync passes only the ones that match this
                                // filter.
                                case MqttMessageType.Dynamic:
                                    msg = string.IsNullOrEmpty(msg) ? string.Empty : msg;
                                    element.UpdateItemsDynamic(msg, item.TopicFilter.Topic, element.Subscriptions.ToList(), subscriptionTime);
                                    break;

                                case MqttMessageType.Advanced:
                                    // msg is reassigned in place. Once an Advanced element turns
                                    // an empty msg into "subscribed", later elements for the same
                                    // result item receive "subscribed" too.
                                    msg = string.IsNullOrEmpty(msg) ? "subscribed" : msg;
                                    element.UpdateItemsAdvanced(msg, item.TopicFilter.Topic, subscriptionTime);
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is only logged. The caller gets no sign of it, and _topics may already
                // hold entries that were never sent.
                Log.Error("Could not subscribe to topics.\r\n\r\n" + ex.Message);
            }
            finally
            {
                _connectionSemaphore.Release();
            }
        }

        public async Task AddSubscriptionToListElementAsync(MqttListElement listElement, MqttListElementSubscriptionTopic subscription)
        {
            _subscriptionMappingTree.Add(listElement, subscription);
            await UpdateSubscriptionsAsync().ConfigureAwait(false);
        }

        public async Task RemoveSubscriptionForListElementAsync(MqttListElement listElement, MqttListElementSubscriptionTopic subscription)
        {
            _subscriptionMappingTree.Remove(listElement, subscription);
            await UpdateSubscriptionsAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Subscribes a topic at ExactlyOnce outside the tree. _independentTopics keeps
        /// UpdateSubscriptionsAsync from removing it. Only list elements mapped in the tree get
        /// subscribe results.
        /// </summary>
        public async Task SubscribeListElementIndependedAsync(string topic)
        {
            try
            {
                await _connectionSemaphore.WaitAsync().ConfigureAwait(false);
                // Added before the checks below, so the topic is marked independent even on the
                // early return.
                _independentTopics.Add(topic);
                if (!_topics.ContainsKey(topic))
                {
                    _topics.Add(topic, MqttQualityOfServiceLevel.ExactlyOnce);
                }
                else if (_topics[topic] != MqttQualityOfServiceLevel.ExactlyOnce)
                {
                    if (_client?.IsConnected == true)
                    {
                        MqttClientUnsubscribeOptionsBuilder unsubscribeOptionsBuilder =
                            new MqttClientUnsubscribeOptionsBuilder();
                        unsubscribeOptionsBuilder.WithTopicFilter(topic);
                        await _client.UnsubscribeAsync(unsubscribeOptionsBuilder.Build()).ConfigureAwait(false);
                    }

                    _topics[topic] = MqttQualityOfServiceLevel.ExactlyOnce;
                }
                else
                {
                    // Already recorded at ExactlyOnce, so nothing is sent. The finally block still
                    // releases the lock.
                    return;
                }

                // While disconnected, the topic waits in _topics until the connected handler
                // resubscribes.
                if (_client?.IsConnected == true)
                {
                    MqttClientSubscribeOptionsBuilder subscribeOptionsBuilder =
                        new MqttClientSubscribeOptionsBuilder();
                    subscribeOptionsBuilder.WithTopicFilter(topic, MqttQualityOfServiceLevel.ExactlyOnce);

                    MqttClientSubscribeResult subscribeResult = await _client.SubscribeAsync(subscribeOptionsBuilder.Build()).ConfigureAwait(false);

                    string subscriptionTime = DateTime.Now.ToString("yyyyMMdd-HHmmss.fff", CultureInfo.InvariantCulture);

                    foreach (MqttClientSubscribeResultItem item in subscribeResult.Items)
                    {
                        string msg = CreateSubscriptionResultMessage(item.ResultCode);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Could not subscribe to topics.\r\n\r\n" + ex.Message);
            }
            finally
            {
                _connectionSemaphore.Release();
            }
        }

        /// <summary>
        /// Order matters here: the unsubscribe must run while _topics still lists the filters, or
        /// nothing would be sent to the broker. Clearing the three collections afterwards means a
        /// later connect resubscribes nothing.
        /// </summary>
        public async Task ClearSubscriptionsAsync()
        {
            await this.TryRunAsync(async () =>
            {
                await UnsubscribeAllAsync().ConfigureAwait(false);

                _subscriptionMappingTree.Clear();
                _topics.Clear();
                _independentTopics.Clear();

                await DisconnectAsync().ConfigureAwait(false);
            }).ConfigureAwait(false);
        }


        /// <summary>
        /// Sends one UNSUBSCRIBE for every filter in _topics, independent ones included, but leaves
        /// _topics as it is. A later connect therefore restores them. This method does not take the
        /// connection semaphore.
        /// </summary>
        public async Task UnsubscribeAllAsync()
        {
            await this.TryRunAsync(async () =>
            {
                if (_client != null && _client.IsConnected)
                {
                    MqttClientUnsubscribeOptionsBuilder unsubscribeOptionsBuilder = new MqttClientUnsubscribeOptionsBuilder();
                    foreach (KeyValuePair<string, MqttQualityOfServiceLevel> subscription in _topics)
                    {
                        unsubscribeOptionsBuilder.WithTopicFilter(subscription.Key);
                    }

                    await _client.UnsubscribeAsync(unsubscribeOptionsBuilder.Build()).ConfigureAwait(false);
                }
            }).ConfigureAwait(false);
        }


        /// <summary>
        /// Makes the broker subscriptions match the mapping tree: it unsubscribes filters that are
        /// gone or have a different QoS, then subscribes filters that are new or changed. While
        /// disconnected it only updates _topics, which ResubscribeAsync uses after the next
        /// connect.
        /// </summary>
        public async Task UpdateSubscriptionsAsync()
        {
            try
            {
                await _connectionSemaphore.WaitAsync().ConfigureAwait(false);
                // Read once, so both broker calls below follow the same decision even if the state
                // changes in between.
                bool connected = _client != null && _client.IsConnected;
                {
                    Dictionary<string, MqttQualityOfServiceLevel> subscriptions =
                        _subscriptionMappingTree.GetCurrentSubscriptions();
                    MqttClientUnsubscribeOptionsBuilder unsubscribeOptionsBuilder =
                        new MqttClientUnsubscribeOptionsBuilder();
                    bool unsubscribe = false;

                    List<string> toRemove = new List<string>();
                    // First pass, skipping independent topics. A filter missing from the tree is
                    // unsubscribed and dropped. A filter with a different QoS is unsubscribed but
                    // kept, and the second pass overwrites its level. Example: _topics {a:1, b:0}
                    // and tree {a:2, c:1} unsubscribe a and b and remove b. The second pass sets a
                    // to 2, adds c, and subscribes a at 2 and c at 1.
                    foreach (KeyValuePair<string, MqttQualityOfServiceLevel> subScription in _topics)
                    {
                        if (_independentTopics.Contains(subScription.Key))
                        {
                            continue;
                        }

                        if (!subscriptions.ContainsKey(subScription.Key) ||
                            subscriptions[subScription.Key] != subScription.Value)
                        {
                            if (subscriptions.ContainsKey(subScription.Key) == false)
                            {
                                toRemove.Add(subScription.Key);
                            }

                            unsubscribeOptionsBuilder.WithTopicFilter(subScription.Key);
                            unsubscribe = true;
                        }
                    }

                    // Removal waits until after the loop, because changing a Dictionary while
                    // enumerating it throws InvalidOperationException.
                    foreach (string key in toRemove)
                    {
                        _topics.Remove(key);
                    }

                    MqttClientSubscribeOptionsBuilder subscribeOptionsBuilder = new MqttClientSubscribeOptionsBuilder();
                    bool subscribe = false;

                    foreach (KeyValuePair<string, MqttQualityOfServiceLevel> subscription in subscriptions)
                    {
                        if (!_topics.ContainsKey(subscription.Key) || _topics[subscription.Key] != subscription.Value)
                        {
                            if (_topics.ContainsKey(subscription.Key))
                            {
                                _topics[subscription.Key] = subscription.Value;
                            }
                            else
                            {
                                _topics.Add(subscription.Key, subscription.Value);
                            }

                            subscribeOptionsBuilder.WithTopicFilter(subscription.Key, subscription.Value);
                            subscribe = true;
                        }
                    }

                    // Unsubscribe runs before subscribe. A filter whose QoS changed is in both
                    // batches, and the reverse order would remove the new subscription.
                    if (unsubscribe && connected)
                    {
                        await _client.UnsubscribeAsync(unsubscribeOptionsBuilder.Build()).ConfigureAwait(false);
                    }

                    if (subscribe && connected)
                    {
                        MqttClientSubscribeResult subscribeResult = await _client.SubscribeAsync(subscribeOptionsBuilder.Build()).ConfigureAwait(false);

                        string subscriptionTime = DateTime.Now.ToString("yyyyMMdd-HHmmss.fff", CultureInfo.InvariantCulture);

                        foreach (MqttClientSubscribeResultItem item in subscribeResult.Items)
                        {
                            string msg = CreateSubscriptionResultMessage(item.ResultCode);
                            Dictionary<MqttListElement, List<MqttListElementSubscriptionTopic>> affectedElements =
                                _subscriptionMappingTree.GetAffectedListElements(item.TopicFilter.Topic, item.TopicFilter.QualityOfServiceLevel);
                            string topic = item.TopicFilter.Topic;
                            foreach (KeyValuePair<MqttListElement, List<MqttListElementSubscriptionTopic>> affectedElement in affectedElements)
                            {
                                MqttListElement element = affectedElement.Key;
                                switch (element.MessageType)
                                {
                                    case MqttMessageType.Dynamic:
                                        msg = string.IsNullOrEmpty(msg) ? string.Empty : msg;
                                        // Only the element's subscriptions that match this filter
                                        // are passed in.
                                        element.UpdateItemsDynamic(msg, item.TopicFilter.Topic, affectedElement.Value, subscriptionTime);
                                        break;

                                    case MqttMessageType.Advanced:
                                        msg = string.IsNullOrEmpty(msg) ? "subscribed" : msg;
                                        element.UpdateItemsAdvanced(msg, item.TopicFilter.Topic, subscriptionTime);
                                        break;
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Updating MQTT subscriptions failed.\r\n\r\n" + ex.Message);
            }
            finally
            {
                _connectionSemaphore.Release();
            }
        }


        /// <summary>
        /// Started from the connected handler. It drops and then re-adds every filter in _topics at
        /// its stored QoS, so the broker's state follows _topics after any reconnect. List elements
        /// get no result messages from it.
        /// </summary>
        private async Task ResubscribeAsync()
        {
            await this.TryRunAsync(async () =>
            {
                // With an empty _topics nothing is sent, so no packet without filters is built.
                if (_client != null && _client.IsConnected && _topics.Any())
                {
                    MqttClientUnsubscribeOptionsBuilder unsubscribeOptionsBuilder =
                        new MqttClientUnsubscribeOptionsBuilder();
                    MqttClientSubscribeOptionsBuilder subscribeOptionsBuilder = new MqttClientSubscribeOptionsBuilder();

                    foreach (KeyValuePair<string, MqttQualityOfServiceLevel> subscription in _topics)
                    {
                        unsubscribeOptionsBuilder.WithTopicFilter(subscription.Key);
                        subscribeOptionsBuilder.WithTopicFilter(subscription.Key, subscription.Value);
                    }

                    await _client.UnsubscribeAsync(unsubscribeOptionsBuilder.Build()).ConfigureAwait(false);
                    await _client.SubscribeAsync(subscribeOptionsBuilder.Build()).ConfigureAwait(false);
                }
            });
        }


        /// <summary>
        /// _reconnect is cleared first, so the DisconnectedAsync event raised by this disconnect
        /// does not schedule a retry. The client is kept for a later ConnectAsync.
        /// </summary>
        public async Task DisconnectAsync()
        {
            await this.TryRunAsync(async () =>
            {
                _reconnect = false;

                if (_client != null && _client.IsConnected)
                {
                    // Broker-side subscriptions are removed before disconnecting, while _topics
                    // still holds them for the next connect.
                    await UnsubscribeAllAsync().ConfigureAwait(false);

                    await _client.DisconnectAsync().ConfigureAwait(false);
                }
            }).ConfigureAwait(false);
        }


        /// <summary>
        /// Returns null when there is no connected client, or when anything throws, including an
        /// invalid topic from the validator. Callers must check for null instead of expecting an
        /// exception.
        /// </summary>
        public async Task<MqttClientPublishResult> PublishAsync(string topic, string message, bool retainFlag = false)
        {
            try
            {
                await _connectionSemaphore.WaitAsync().ConfigureAwait(false);

                // Checked before the connection test, so an invalid topic is logged even while
                // disconnected.
                MqttTopicValidator.ThrowIfInvalid(topic);

                if (_client?.IsConnected == true)
                {
                    MqttApplicationMessageBuilder builder = new MqttApplicationMessageBuilder();
                    builder.WithTopic(topic);
                    builder.WithPayload(message);
                    builder.WithRetainFlag(retainFlag);
                    return await _client.PublishAsync(builder.Build()).ConfigureAwait(false);
                }

                return null;
            }
            catch (Exception e)
            {
                Log.Error(e);

                return null;
            }
            finally
            {
                _connectionSemaphore.Release();
            }
        }


        /// <summary>
        /// Runs each time a connection is made. A non-Success code logs the broker's reason.
        /// Success with IsConnected false logs the client-id hint. Otherwise it logs the id and
        /// starts resubscribing.
        /// </summary>
        private async Task ClientConnectedHandlerAsync(MqttClientConnectedEventArgs args)
        {
            await this.TryRunAsync(async () =>
            {
                if (args.ConnectResult.ResultCode != MqttClientConnectResultCode.Success)
                {
                    Log.Error("MQTT client could not connect: " + args.ConnectResult.ReasonString);
                }
                else
                {
                    if (!_client.IsConnected)
                    {
                        Log.Error(
                            "MQTT client could not connect: This may be due to an already existing client id. Each client id can only be used once per broker.");
                    }
                    else
                    {
                        Log.Info("MQTT client (ID: " + (_client?.Options.ClientId ?? "unknown") + ") connected.");

                        // Not awaited, so this handler returns before the subscriptions are
                        // restored.
                        ResubscribeAsync();
                    }
                }
            }).ConfigureAwait(false);
        }


        /// <summary>
        /// The retry is started without waiting, so the event returns at once. While _reconnect is
        /// true it waits _retryDelay, 5 seconds, and then starts ReconnectAsync without awaiting
        /// it. A connect that succeeds then goes through ClientConnectedHandlerAsync.
        /// </summary>
        private async Task ClientDisconnectedHandlerAsync(MqttClientDisconnectedEventArgs args)
        {
            _ = this.TryRunAsync(async () =>
            {
                if (_reconnect && _client != null)
                {
                    await Task.Delay(_retryDelay).ConfigureAwait(false);
                    Log.Verbose("MQTT client (ID: " + _client.Options.ClientId + ") try connect.");
                    _ = _client.ReconnectAsync().ConfigureAwait(false);
                }
            }).ConfigureAwait(false);
        }


        /// <summary>
        /// The tree lookup by topic runs before the semaphore. The callback and the element updates
        /// then run one message at a time.
        /// </summary>
        private async void ApplicationMessageReceivedHandlerAsync(MqttApplicationMessageReceivedEventArgs args)
        {
            _ = this.TryRunAsync(async () =>
            {
                MqttApplicationMessage message = args.ApplicationMessage;
                string topic = message.Topic;
                string payload = message.ConvertPayloadToString();

                Dictionary<MqttListElement, List<MqttListElementSubscriptionTopic>> listElements =
                    _subscriptionMappingTree.GetAffectedListElements(topic);

                try
                {
                    await _messageReceivedSemaphore.WaitAsync().ConfigureAwait(false);

                    // Invoked before the element updates, with the whole payload string, whether
                    // or not any list element matches.
                    ApplicationMessageReceivedAction?.Invoke(payload, message.UserProperties);

                    if (listElements != null)
                    {
                        foreach (KeyValuePair<MqttListElement, List<MqttListElementSubscriptionTopic>> listElement in listElements)
                        {
                            MqttListElement element = listElement.Key;
                            // Taken per element, so elements updated from one message can carry
                            // slightly different timestamps.
                            string timestamp = DateTime.Now.ToString("yyyyMMdd-HHmmss.fff", CultureInfo.InvariantCulture);
                            switch (element.MessageType)
                            {
                                case MqttMessageType.Simple:
                                    {
                                        // Simple elements get one call carrying all their matching
                                        // subscriptions.
                                        element.UpdateItemsSimple(payload, topic, listElement.Value);
                                        break;
                                    }
                                case MqttMessageType.Dynamic:
                                    {
                                        // Dynamic and Advanced elements get one call per matching
                                        // subscription, each time with the same arguments. An
                                        // element with two matching subscriptions is therefore
                                        // updated twice.
                                        for (int i = 0; i < listElement.Value.Count; i++)
                                        {
                                            element.UpdateItemsDynamic(payload, topic, listElement.Value, timestamp);
                                        }

                                        break;
                                    }
                                case MqttMessageType.Advanced:
                                    {
                                        for (int i = 0; i < listElement.Value.Count; i++)
                                        {
                                            element.UpdateItemsAdvanced(payload, topic, timestamp);
                                        }

                                        break;
                                    }
                            }
                        }
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    // Released in finally, so an exception from an element update does not block
                    // every later message.
                    _messageReceivedSemaphore.Release();
                }
            }).ConfigureAwait(false);
        }


        /// <summary>
        /// Granted codes give an empty string, which callers read as success. Failures with a known
        /// cause get a suffix, for example ": not authorized". UnspecifiedError,
        /// PacketIdentifierInUse, QuotaExceeded and any code not listed give the plain
        /// "subscription failed".
        /// </summary>
        private static string CreateSubscriptionResultMessage(MqttClientSubscribeResultCode resultCode)
        {
            string retval = "subscription failed";
            // Read the subscription result. This can, for example, be useful to check if your client
            // has the necessary rights to the specified topics.
            switch (resultCode)
            {
                case MqttClientSubscribeResultCode.GrantedQoS0:
                case MqttClientSubscribeResultCode.GrantedQoS1:
                case MqttClientSubscribeResultCode.GrantedQoS2:
                    retval = string.Empty;
                    break;

                case MqttClientSubscribeResultCode.ImplementationSpecificError:
                    retval += ": internal error";
                    break;

                case MqttClientSubscribeResultCode.NotAuthorized:
                    retval += ": not authorized";
                    break;

                case MqttClientSubscribeResultCode.TopicFilterInvalid:
                    retval += ": topic filter invalid";
                    break;

                case MqttClientSubscribeResultCode.UnspecifiedError:
                    break;

                case MqttClientSubscribeResultCode.PacketIdentifierInUse:
                    break;

                case MqttClientSubscribeResultCode.QuotaExceeded:
                    break;

                case MqttClientSubscribeResultCode.SubscriptionIdentifiersNotSupported:
                    retval += ": subscription identifiers not supported";
                    break;

                case MqttClientSubscribeResultCode.SharedSubscriptionsNotSupported:
                    retval += ": shared subscriptions not supported";
                    break;

                case MqttClientSubscribeResultCode.WildcardSubscriptionsNotSupported:
                    retval += ": wildcard subscriptions not supported";
                    break;
            }

            return retval;
        }

        /// <summary>
        /// Null becomes empty, and surrounding CR, LF, tab and space are trimmed. With no datapath
        /// or an empty message, the trimmed text is returned. Otherwise the first character picks
        /// the format: '&lt;' means XPath over XML, '{' or '[' means a JSON path, and anything else
        /// returns the text unchanged. Every path ends in CleanMessage.
        /// </summary>
        public static string CleanAndApplyDatapathToMessage(string datapath, string message)
        {
            if (message == null)
                message = string.Empty;

            message = message.Trim('\r', '\n', '\t', ' ');
            string retVal = message;
            if (string.IsNullOrEmpty(datapath) || string.IsNullOrEmpty(message))
            {
                return CleanMessage(retVal);
            }

            // Cannot be empty here, because empty messages returned above.
            switch (message.First())
            {
                case '<':
                {
                    try
                    {
                        // Example: "<r><v>1</v><v>2</v></r>" with "//v" gives "1, 2". A single
                        // match gives its text value, and no match gives an empty string.
                        IEnumerable<XElement> nodes = XDocument.Parse(message).XPathSelectElements(datapath);
                        int count = nodes.Count();
                        if (count > 1)
                        {
                            retVal = "";
                            foreach (XElement node in nodes)
                            {
                                if (!string.IsNullOrEmpty(retVal))
                                {
                                    retVal += ", ";
                                }

                                retVal += node.Value;
                            }
                        }
                        else if (count == 1)
                        {
                            retVal = nodes.First().Value;
                        }
                        else
                        {
                            retVal = string.Empty;
                        }
                    }
                    catch (XmlException e)
                    {
                        // Malformed XML leaves retVal as the trimmed message. A bad XPath
                        // expression or an invalid operation clears it instead.
                        Log.Error(e);
                    }
                    catch (XPathException e)
                    {
                        retVal = string.Empty;
                        Log.Error(e);
                    }
                    catch (InvalidOperationException e)
                    {
                        retVal = string.Empty;
                        Log.Error(e);
                    }

                    break;
                }
                case '{':
                case '[':
                {
                    try
                    {
                        // A matched string is serialized with its quotes, which are then cut off.
                        // {"a":"x"} with path "a" gives x, {"a":5} gives 5, and an object or array
                        // comes back as JSON text. Escapes inside a string stay as serialized.
                        JToken token = JToken.Parse(message).SelectToken(datapath);
                        retVal = token != null ? JsonConvert.SerializeObject(token) : string.Empty;

                        if (retVal.StartsWith("\"", StringComparison.InvariantCulture))
                        {
                            retVal = retVal.Substring(1);
                        }

                        if (retVal.EndsWith("\"", StringComparison.InvariantCulture))
                        {
                            retVal = retVal.Substring(0, retVal.Length - 1);
                        }
                    }
                    catch (JsonReaderException e)
                    {
                        // JsonReaderException derives from JsonException, so parse errors land
                        // here and keep the trimmed message. Other JsonExceptions, such as
                        // SelectToken matching several tokens, give an empty string.
                        Log.Error(e);
                    }
                    catch (JsonException e)
                    {
                        retVal = string.Empty;
                        Log.Error(e, "Could not parse JSON for Datapath " + datapath + ".");
                    }

                    break;
                }
            }

            return CleanMessage(retVal);
        }


        /// <summary>
        /// Turns each CR, LF and tab into a backslash and a letter, so the result stays on one
        /// line. Example: "a", newline, "b" becomes a\nb.
        /// </summary>
        private static string CleanMessage(string message)
        {
            message = message.Replace("\r", "\\r");
            message = message.Replace("\n", "\\n");
            message = message.Replace("\t", "\\t");

            return message;
        }


        #region IDisposable Support

        /// <summary>
        /// async void, so the caller returns at the first await, before the disconnect and the
        /// client disposal have finished.
        /// </summary>
        public async void Dispose()
        {
            await DisposeAsync(true).ConfigureAwait(false);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When disposing is true, _reconnect is cleared so no retry follows the disconnect. The
        /// client is disconnected before it is disposed and then set to null, so a later
        /// ConnectAsync would build a new one.
        /// </summary>
        protected virtual async Task DisposeAsync(bool disposing)
        {
            _reconnect = !disposing;

            if (disposing)
            {
                if (_client != null)
                {
                    await DisconnectAsync().ConfigureAwait(false);

                    _client.Dispose();
                    _client = null;
                }
            }
        }

        #endregion
    }
}
