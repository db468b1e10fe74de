/*
 * Keeps one MQTT client connection and routes subscription results and incoming messages to three
 * update callbacks, chosen by each list element's message type. List elements go into a topic
 * tree. SubscribeAllAsync and UpdateSubscriptionsAsync compare the tree's topic-to-QoS map with
 * _topics, the record of what should be subscribed on the broker, and send only the differences.
 * ConnectAsync creates the client and wires its handlers: on connect the recorded topics are
 * unsubscribed and subscribed again, and on disconnect a reconnect is tried after a delay while
 * _reconnect is set. A static helper picks a value out of a JSON or XML payload by a datapath and
 * escapes line breaks and tabs.
 */
using MQTTnet;
using MQTTnet.Exceptions;
using MQTTnet.Packets;
using MQTTnet.Protocol;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Obdenix.Designer.Core.DataClients.MQTT
{
    /// <summary>
    /// Holds the client, the topic tree and the record of broker subscriptions; callers add list
    /// elements, connect, and then push subscriptions with SubscribeAllAsync or
    /// UpdateSubscriptionsAsync.
    /// </summary>
    internal class MqttClientConnection : IDisposable
    {
        /// <summary>
        /// Holds the registered list elements and answers two questions: which topic filters at
        /// which QoS they need in total, and which elements a given topic affects.
        /// </summary>
        private readonly MqttConnectionTopicTreeRoot _subscriptionMappingTree;
        /// <summary>
        /// Single permit, held by ConnectAsync, SubscribeAllAsync, UpdateSubscriptionsAsync and
        /// PublishAsync so their client calls and _topics changes don't interleave; SemaphoreSlim
        /// is not reentrant, so none of these may call another of them while holding it.
        /// </summary>
        private readonly SemaphoreSlim _connectionSemaphore = new(1, 1);
        /// <summary>
        /// Serialises message dispatch so callbacks for two received messages never run at the same
        /// time; it is separate from the connection semaphore, so dispatch doesn't wait on
        /// subscribe or publish.
        /// </summary>
        private readonly SemaphoreSlim _messageReceivedSemaphore = new(1, 1);
        /// <summary>
        /// Topic filter to QoS that should be subscribed on the broker; SubscribeAllAsync also
        /// fills it while disconnected, and the connect handler then subscribes everything in it.
        /// </summary>
        private readonly Dictionary<string, MqttQualityOfServiceLevel> _topics = new();
        private IMqttClient _client = null;
        /// <summary>
        /// Set when a new client is created and cleared by DisconnectAsync; the disconnected
        /// handler reconnects only while it is true.
        /// </summary>
        private bool _reconnect = false;
        /// <summary>
        /// Receives a message or subscribe-result text together with the element's matching
        /// subscription infos.
        /// </summary>
        private readonly Action<string, List<MqttListElementSubscriptionTopicInfo>> _updateItemsSimple;
        /// <summary>
        /// Receives a text, a list of subscription infos and a local timestamp string.
        /// </summary>
        private readonly Action<string, List<MqttListElementSubscriptionTopicInfo>, string> _updateItemsDynamic;
        /// <summary>
        /// Receives a text, the topic and a local timestamp string.
        /// </summary>
        private readonly Action<string, string, string> _updateItemsAdvanced;
        /// <summary>
        /// Called first for every received message, with the payload string and the MQTT 5 user
        /// properties, before any list element is updated.
        /// </summary>
        public Action<object, List<MqttUserProperty>> ApplicationMessageReceivedAction { get; set; }
        public IMqttClient Client => _client;

        /// <summary>
        /// Wait before each automatic reconnect after the client reports a disconnect.
        /// </summary>
        private readonly TimeSpan _retryDelay = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Only stores the callbacks and starts an empty topic tree; no client exists until
        /// ConnectAsync.
        /// </summary>
        public MqttClientConnection(Action<string, List<MqttListElementSubscriptionTopicInfo>> updateItemsSimple,
            Action<string, List<MqttListElementSubscriptionTopicInfo>, string> updateItemsDynamic,
            Action<string, string, string> updateItemsAdvanced)
        {
            _updateItemsSimple = updateItemsSimple;
            _updateItemsDynamic = updateItemsDynamic;
            _updateItemsAdvanced = updateItemsAdvanced;
            _subscriptionMappingTree = new MqttConnectionTopicTreeRoot();
        }

        public async Task AddSubscriptionsForListElementAsync(MqttListElementInfo listElement,
            System.Threading.CancellationToken cancellationToken)
        {
            // Read before unsubscribing so the later steps use the state at entry. When
            // disconnected, the element only goes into the tree, and its topics reach _topics on a
            // later SubscribeAllAsync or UpdateSubscriptionsAsync call.
            var connected = (_client?.IsConnected ?? false);
            await UnsubscribeAllAsync().ConfigureAwait(false);
            if (connected)
            {
                // Emptying the record makes SubscribeAllAsync treat every tree topic as new, so
                // one subscribe request restores the topics just unsubscribed and adds the new
                // element's topics.
                _topics.Clear();
            }
            _subscriptionMappingTree.Add(listElement);
            if (connected)
            {
                await SubscribeAllAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns Success at once if already connected. Otherwise it builds a fresh client, or
        /// reconnects a kept one; on the reconnect path clientOptions is not passed on.
        /// Communication failures become a MessageException with localized text.
        /// </summary>
        public async Task<MqttClientConnectResult> ConnectAsync(MqttClientOptions clientOptions, System.Threading.CancellationToken? cancellationToken = default, bool canReconnect = true)
        {
            try
            {
                await _connectionSemaphore.WaitAsync().ConfigureAwait(false);
                if (_client != null && _client.IsConnected)
                {
                    return new MqttClientConnectResult() { ResultCode = MqttClientConnectResultCode.Success };
                }
                // A clean session, or a caller that forbids reusing the client, discards any
                // existing client so the connect below uses the new options.
                if (clientOptions.CleanSession || canReconnect == false)
                {
                    _client?.Dispose();
                    _client = null;
                }

                if (_client == null)
                {
                    // Handlers are attached once per new client; a discarded client is disposed
                    // with its handlers.
                    var factory = new MqttClientFactory();
                    _client = factory.CreateMqttClient();
                    _client.ConnectedAsync += async e =>
                    {
                        await ClientConnectedHandlerAsync(e);
                    };
                    _client.DisconnectedAsync += async e =>
                    {
                        await ClientDisconnectedHandlerAsync(e);
                    };
                    _client.ApplicationMessageReceivedAsync += e =>
                    {
                        // Returns a completed task immediately, so the client does not wait for
                        // dispatch to finish.
                        ApplicationMessageReceivedHandlerAsync(e);
                        return Task.CompletedTask;
                    };
                    // Enables the automatic reconnect in the disconnected handler for this client.
                    _reconnect = true;
                    // A null token selects the overload without cancellation. On success the
                    // connected handler subscribes the recorded topics again.
                    return cancellationToken == null ? await _client.ConnectAsync(clientOptions).ConfigureAwait(false) : await _client.ConnectAsync(clientOptions, cancellationToken.Value).ConfigureAwait(false);
                }

                // An existing client that isn't connected is reconnected; the result is judged
                // only by IsConnected afterwards, so every failure is reported as
                // UnspecifiedError.
                await _client.ReconnectAsync().ConfigureAwait(false);

                return _client.IsConnected
                    ? new MqttClientConnectResult() { ResultCode = MqttClientConnectResultCode.Success }
                    : new MqttClientConnectResult() { ResultCode = MqttClientConnectResultCode.UnspecifiedError };
            }
            catch (Exception ex)
            {
                // Wraps only MQTT communication errors, keeping them as the inner exception; any
                // other exception is rethrown unchanged.
                if (ex is MqttCommunicationException mce)
                {
                    throw new MessageException(ResourcesHelper.GetValue("MqttClientConnection_CouldNotConnect"), mce);
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // Released in finally so the early Success return also frees the semaphore.
                _connectionSemaphore.Release();
            }
        }

        /// <summary>
        /// Adds or raises subscriptions but never lowers QoS. A tree topic missing from _topics is
        /// queued. A recorded topic with equal or higher QoS is skipped. One with lower QoS is
        /// recorded at the higher level and, when connected, unsubscribed before the batched
        /// subscribe. For example, "a/b" recorded at QoS 0 and wanted at QoS 1 is unsubscribed,
        /// then subscribed at 1.
        /// </summary>
        public async Task SubscribeAllAsync(System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                await _connectionSemaphore.WaitAsync().ConfigureAwait(false);
                var options = new MqttClientSubscribeOptionsBuilder();
                bool subscribe = false;
                if (_subscriptionMappingTree.GetCurrentSubscriptions().Any())
                {
                    foreach (var subscription in _subscriptionMappingTree.GetCurrentSubscriptions())
                    {
                        if (!_topics.ContainsKey(subscription.Key))
                        {
                            options.WithTopicFilter(subscription.Key, subscription.Value);
                            subscribe = true;
                            // Recorded even when the client is disconnected, so the connect
                            // handler subscribes it later.
                            _topics.Add(subscription.Key, subscription.Value);
                        }
                        else
                        {
                            if (_topics[subscription.Key] >= subscription.Value)
                            {
                                continue;
                            }
                            options.WithTopicFilter(subscription.Key, subscription.Value);
                            subscribe = true;
                            _topics[subscription.Key] = subscription.Value;

                            if (!(_client?.IsConnected ?? false))
                            {
                                continue;
                            }

                            var unsubscribeOptions = new MqttClientUnsubscribeOptionsBuilder();
                            unsubscribeOptions.WithTopicFilter(subscription.Key);
                            await _client.UnsubscribeAsync(unsubscribeOptions.Build()).ConfigureAwait(false);                           
                        }
                    }
                }

                // Sends one subscribe request only if something new was queued and the client is
                // connected.
                if (subscribe && (_client?.IsConnected ?? false))
                {
                    var mqttSubscribeResult = await _client.SubscribeAsync(options.Build(), cancellationToken).ConfigureAwait(false);
                    // One local timestamp, accurate to milliseconds, is shared by every callback
                    // in this batch.
                    var subscribeDateTimeStr = DateTime.Now.ToString("yyyyMMdd-HHmmss.fff", CultureInfo.InvariantCulture);
                    foreach (var subscribeResults in mqttSubscribeResult.Items)
                    {
                        // Empty for a granted QoS, otherwise localized failure text.
                        var subscribeResultMessage = CreateSubscriptionResultMessage(subscribeResults.ResultCode);
                        // Selects the elements that use this topic at the QoS given in the
                        // result's filter.
                        var affectedListElements = _subscriptionMappingTree.GetAffectedListElements(subscribeResults.TopicFilter.Topic, subscribeResults.TopicFilter.QualityOfServiceLevel);
                        var topic = subscribeResults.TopicFilter.Topic;
                        foreach (var listElement in affectedListElements)
                        {
                            var info = listElement.Key;
                            switch (info.MessageType)
                            {
                                case MqttMessageType.Simple:
                                    _updateItemsSimple.Invoke(subscribeResultMessage, listElement.Value);
                                    break;
                                case MqttMessageType.Dynamic:
                                    // Because the variable is reassigned here and below, later
                                    // elements for the same topic in this loop receive the
                                    // replaced text.
                                    subscribeResultMessage = string.IsNullOrEmpty(subscribeResultMessage) ? string.Empty : subscribeResultMessage;
                                    // Dynamic elements get all of their own subscriptions, not
                                    // only the ones matched for this topic.
                                    _updateItemsDynamic.Invoke(subscribeResultMessage, info.Subscriptions.ToList(), subscribeDateTimeStr);
                                    break;
                                case MqttMessageType.Advanced:
                                    // Advanced elements see "subscribed" instead of an empty text
                                    // on success.
                                    subscribeResultMessage = string.IsNullOrEmpty(subscribeResultMessage) ? "subscribed" : subscribeResultMessage;
                                    _updateItemsAdvanced.Invoke(subscribeResultMessage, topic, subscribeDateTimeStr);
                                    break;
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The original exception is not attached; only its Message is appended after a
                // blank line.
                throw new MessageException(ResourcesHelper.GetValue("MqttClientConnection_CouldNotSubscribeToTopics_") + "\r\n\r\n" + ex.Message);
            }
            finally
            {
                _connectionSemaphore.Release();
            }
        }

        public async Task ClearSubscriptionsAsync()
        {
            // The broker unsubscribe must run before _topics is cleared, because
            // UnsubscribeAllAsync builds its filter list from _topics.
            await this.TryRunAsync(async () =>
            {
                await UnsubscribeAllAsync().ConfigureAwait(false);
                _subscriptionMappingTree.Clear();
                _topics.Clear();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends one unsubscribe request for every recorded topic, only when connected. It neither
        /// changes _topics nor takes the connection semaphore, so a later connect subscribes the
        /// same topics again.
        /// </summary>
        public async Task UnsubscribeAllAsync()
        {
            await this.TryRunAsync(async () =>
            {
                if ((_client != null) && _client.IsConnected)
                {
                    var unsubscribeOptions = new MqttClientUnsubscribeOptionsBuilder();
                    foreach (var subscription in _topics)
                    {
                        unsubscribeOptions.WithTopicFilter(subscription.Key);
                    }

                    await _client.UnsubscribeAsync(unsubscribeOptions.Build()).ConfigureAwait(false);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Brings the broker in line with the tree, both ways, and only when connected; otherwise
        /// _topics stays unchanged. For example, with _topics {x:0, y:1} and tree {y:2, z:0}, x and
        /// y are unsubscribed and x is dropped; then y is subscribed at 2 and z at 0, leaving
        /// _topics {y:2, z:0}.
        /// </summary>
        public async Task UpdateSubscriptionsAsync()
        {
            try
            {
                await _connectionSemaphore.WaitAsync().ConfigureAwait(false);
                if (_client != null && _client.IsConnected)
                {
                    var currentSubscriptions = _subscriptionMappingTree.GetCurrentSubscriptions();
                    var unsubscribeOptions = new MqttClientUnsubscribeOptionsBuilder();

                    bool unsubscribe = false;
                    List<string> removeSubscribe = new();
                    foreach (var subscription in _topics)
                    {
                        // Skips a recorded topic that the tree still wants at the same QoS; all
                        // others are unsubscribed.
                        if (!(!currentSubscriptions.ContainsKey(subscription.Key) || (currentSubscriptions[subscription.Key] != subscription.Value)))
                        {
                            continue;
                        }

                        if (!currentSubscriptions.ContainsKey(subscription.Key))
                        {
                            removeSubscribe.Add(subscription.Key);
                        }

                        unsubscribeOptions.WithTopicFilter(subscription.Key);
                        unsubscribe = true;
                    }

                    // Removed after the loop because a Dictionary cannot be changed while it is
                    // being enumerated. Topics with only a changed QoS stay and are updated below.
                    foreach (var topic in removeSubscribe)
                    {
                        _topics.Remove(topic);
                    }

                    var subscribeOptionsBuilder = new MqttClientSubscribeOptionsBuilder();
                    bool subscribe = false;
                    foreach (var subscription in currentSubscriptions)
                    {
                        if (_topics.ContainsKey(subscription.Key) && (_topics[subscription.Key] == subscription.Value))
                        {
                            continue;
                        }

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


                    // Unsubscribing before subscribing leaves a topic whose QoS changed subscribed
                    // at its new level.
                    if (unsubscribe == true)
                    {
                        await _client.UnsubscribeAsync(unsubscribeOptions.Build()).ConfigureAwait(false);
                    }

                    if (subscribe == true)
                    {
                        // Unlike SubscribeAllAsync, no cancellation token is passed here.
                        var mqttClientSubscribeResult = await _client.SubscribeAsync(subscribeOptionsBuilder.Build()).ConfigureAwait(false);
                        string subscribeDateTimeStr = DateTime.Now.ToString("yyyyMMdd-HHmmss.fff", CultureInfo.InvariantCulture);
                        foreach (var subscribeResults in mqttClientSubscribeResult.Items)
                        {
                            var subscribeResultMessage = CreateSubscriptionResultMessage(subscribeResults.ResultCode);
                            var affectedListElements = _subscriptionMappingTree.GetAffectedListElements(subscribeResults.TopicFilter.Topic, subscribeResults.TopicFilter.QualityOfServiceLevel);
                            var topic = subscribeResults.TopicFilter.Topic;
                            foreach (var listElement in affectedListElements)
                            {
                                var info = listElement.Key;
                                switch (info.MessageType)
                                {
                                    case MqttMessageType.Simple:
                                        _updateItemsSimple.Invoke(subscribeResultMessage, listElement.Value);
                                        break;
                                    case MqttMessageType.Dynamic:
                                        subscribeResultMessage = string.IsNullOrEmpty(subscribeResultMessage) ? string.Empty : subscribeResultMessage;
                                        _updateItemsDynamic.Invoke(subscribeResultMessage, info.Subscriptions.ToList(), subscribeDateTimeStr);
                                        break;
                                    case MqttMessageType.Advanced:
                                        subscribeResultMessage = string.IsNullOrEmpty(subscribeResultMessage) ? "subscribed" : subscribeResultMessage;
                                        _updateItemsAdvanced.Invoke(subscribeResultMessage, topic, subscribeDateTimeStr);
                                        break;
                                }

                            }
                        }
                    }                 
                }
            }
            catch (Exception ex)
            {
                // Only the failure text reaches the caller, with the original Message appended.
                throw new MessageException(ResourcesHelper.GetValue("MqttClientConnection_UpdatingMqttSubscriptionsFailed") + "\r\n\r\n" + ex.Message);
            }
            finally
            {
                _connectionSemaphore.Release();
            }
        }

        /// <summary>
        /// Runs after each successful connect: unsubscribes and then subscribes every recorded
        /// topic at its recorded QoS, so the session matches _topics whether or not the broker kept
        /// old subscriptions. It does nothing when nothing is recorded.
        /// </summary>
        private async Task ResubscribeAsync()
        {
            await this.TryRunAsync(async () =>
            {
                if (_client != null && _client.IsConnected && _topics.Any())
                {
                    var unsubscribeOptions = new MqttClientUnsubscribeOptionsBuilder();
                    var subscribeOptionsBuilder = new MqttClientSubscribeOptionsBuilder();
                    foreach (var subscription in _topics)
                    {
                        unsubscribeOptions.WithTopicFilter(subscription.Key);
                        subscribeOptionsBuilder.WithTopicFilter(subscription.Key, subscription.Value);
                    }

                    await _client.UnsubscribeAsync(unsubscribeOptions.Build()).ConfigureAwait(false);
                    await _client.SubscribeAsync(subscribeOptionsBuilder.Build()).ConfigureAwait(false);
                }
            });
        }

        public async Task DisconnectAsync()
        {
            await this.TryRunAsync(async () =>
            {
                // Cleared first so the disconnected handler raised by this disconnect does not
                // schedule a reconnect.
                _reconnect = false;
                if ((_client != null) && _client.IsConnected)
                {
                    // _topics is kept, so a later ConnectAsync subscribes the same topics again;
                    // the client itself is not disposed.
                    await UnsubscribeAllAsync().ConfigureAwait(false);
                    await _client.DisconnectAsync().ConfigureAwait(false);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Publishes a string payload with the given retain flag. No QoS is set, so the builder's
        /// default applies.
        /// </summary>
        public async Task<MqttClientPublishResult> PublishAsync(string topic, string message, bool retainFlag)
        {
            try
            {
                await _connectionSemaphore.WaitAsync().ConfigureAwait(false);
                // An invalid topic throws before the client is used, even when disconnected.
                MqttTopicValidator.ThrowIfInvalid(topic);
                if (_client?.IsConnected ?? false)
                {
                    var builder = new MqttApplicationMessageBuilder();
                    builder.WithTopic(topic);
                    builder.WithPayload(message);
                    builder.WithRetainFlag(retainFlag);
                    return await _client.PublishAsync(builder.Build()).ConfigureAwait(false);
                }
                // Callers must check for null, which means nothing was sent because the client is
                // not connected.
                return null;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                _connectionSemaphore.Release();
            }
        }

        /// <summary>
        /// Raised by the client after connecting. A refused connect or a client that still reports
        /// itself disconnected becomes a MessageException; otherwise the recorded topics are
        /// subscribed again.
        /// </summary>
        private async Task ClientConnectedHandlerAsync(MqttClientConnectedEventArgs args)
        {
            await this.TryRunAsync(async () =>
            {
                if (args.ConnectResult.ResultCode != MqttClientConnectResultCode.Success)
                {
                    throw new MessageException(ResourcesHelper.GetValue("MqttClientConnection_MQTTClientCouldNotConnect_") +
                                               args.ConnectResult.ReasonString);
                }

                if (!_client.IsConnected)
                {
                    throw new MessageException(ResourcesHelper.GetValue("MqttClientConnection_MQTTClientCouldNotConnect_ThisMayBeDueToAnAlreadyExistingCli"));
                }

                ResubscribeAsync();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// On any disconnect, while reconnects are enabled and a client exists, it waits
        /// _retryDelay and asks the client to reconnect. A successful reconnect raises the
        /// connected handler, which restores the subscriptions.
        /// </summary>
        private async Task ClientDisconnectedHandlerAsync(MqttClientDisconnectedEventArgs args)
        {
            this.TryRunAsync(async () =>
            {
                if (_reconnect && (_client != null))
                {
                    await Task.Delay(_retryDelay).ConfigureAwait(false);
                    _client.ReconnectAsync();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The payload is read as a string and the affected elements are looked up before waiting
        /// on the dispatch semaphore; the callbacks then run one message at a time.
        /// </summary>
        private async void ApplicationMessageReceivedHandlerAsync(MqttApplicationMessageReceivedEventArgs args)
        {
            this.TryRunAsync(async () =>
            {
                var applicationMessage = args.ApplicationMessage;
                var topic = applicationMessage.Topic;
                var message = applicationMessage.ConvertPayloadToString();
                var listElements = _subscriptionMappingTree.GetAffectedListElements(topic);
                try
                {
                    await _messageReceivedSemaphore.WaitAsync().ConfigureAwait(false);
                    ApplicationMessageReceivedAction?.Invoke(message, applicationMessage.UserProperties);
                    if (listElements != null)
                    {
                        foreach (var listElement in listElements)
                        {
                            var info = listElement.Key;
                            // Taken per element, so elements updated later in the loop can get a
                            // later timestamp.
                            string receivedDateTimeStr = DateTime.Now.ToString("yyyyMMdd-HHmmss.fff", CultureInfo.InvariantCulture);
                            switch (info.MessageType)
                            {
                                case MqttMessageType.Simple:
                                    _updateItemsSimple.Invoke(message, listElement.Value);
                                    break;
                                case MqttMessageType.Dynamic:
                                    // Runs the callback once per matched subscription info, with
                                    // identical arguments. An element with three matching infos
                                    // gets three equal calls; a Simple element gets one call with
                                    // the whole list.
                                    for (int i = 0; i < listElement.Value.Count; i++)
                                    {
                                        _updateItemsDynamic.Invoke(message, listElement.Value, receivedDateTimeStr);
                                    }
                                    break;
                                case MqttMessageType.Advanced:
                                    for (int i = 0; i < listElement.Value.Count; i++)
                                    {
                                        _updateItemsAdvanced.Invoke(message, topic, receivedDateTimeStr);
                                    }
                                    break;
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
                    // Released in finally so a throwing callback does not block the dispatch of
                    // later messages.
                    _messageReceivedSemaphore.Release();
                }
            });
        }

        /// <summary>
        /// Returns an empty string for QoS 0, 1 or 2 granted. Otherwise it returns the localized
        /// failure text, with a detail such as ": not authorized" appended for some codes.
        /// UnspecifiedError, PacketIdentifierInUse, QuotaExceeded and unknown codes get the base
        /// text only.
        /// </summary>
        private static string CreateSubscriptionResultMessage(MqttClientSubscribeResultCode resultCode)
        {
            var errorMessage = ResourcesHelper.GetValue("MqttClientConnection_SubscriptionFailed");
            switch (resultCode)
            {
                case MqttClientSubscribeResultCode.GrantedQoS0:
                case MqttClientSubscribeResultCode.GrantedQoS1:
                case MqttClientSubscribeResultCode.GrantedQoS2:
                    return string.Empty;
                case MqttClientSubscribeResultCode.UnspecifiedError:
                    break;
                case MqttClientSubscribeResultCode.ImplementationSpecificError:
                    errorMessage += ": " + ResourcesHelper.GetValue("MqttClientConnection_InternalError");
                    break;
                case MqttClientSubscribeResultCode.NotAuthorized:
                    errorMessage += ": " + ResourcesHelper.GetValue("_General_NotAuthorized");
                    break;
                case MqttClientSubscribeResultCode.TopicFilterInvalid:
                    errorMessage += ": " + ResourcesHelper.GetValue("MqttClientConnection_TopicFilterInvalid_");
                    break;
                case MqttClientSubscribeResultCode.PacketIdentifierInUse:
                    break;
                case MqttClientSubscribeResultCode.QuotaExceeded:
                    break;
                case MqttClientSubscribeResultCode.SharedSubscriptionsNotSupported:
                    errorMessage += ": " + ResourcesHelper.GetValue("MqttClientConnection_SharedSubscriptionsNotSupported");
                    break;
                case MqttClientSubscribeResultCode.SubscriptionIdentifiersNotSupported:
                    errorMessage += ": " + ResourcesHelper.GetValue("MqttClientConnection_SubscriptionIdentifiersNotSupported");
                    break;
                case MqttClientSubscribeResultCode.WildcardSubscriptionsNotSupported:
                    errorMessage += ": " + ResourcesHelper.GetValue("MqttClientConnection_WildcardSubscriptionsNotSupported");
                    break;
                default:
                    break;
            }

            return errorMessage;
        }

        /// <summary>
        /// A null message counts as empty, and surrounding CR, LF, tab and space are trimmed.
        /// Without a datapath or message, only escaping is applied. Otherwise the first character
        /// chooses the format: '[' or '{' means JSON via SelectToken, '&lt;' means XML via XPath,
        /// and anything else is returned unchanged apart from escaping.
        /// </summary>
        public static string CleanAndApplyDatapathToMessage(string datapath, string message)
        {
            message ??= string.Empty;
            message = message.Trim('\r', '\n', '\t', ' ');
            var newmessage = message;

            if (string.IsNullOrEmpty(datapath) || string.IsNullOrEmpty(message))
            {
                return CleanMessage(newmessage);
            }

            var firstLetter = message.First();
            switch (firstLetter)
            {
                case '[':
                case '{':

                    try
                    {
                        // A match is serialised back to JSON, and no match gives an empty string.
                        // For example, {"a":{"b":"on"}} with path "a.b" serialises to "\"on\"" and
                        // becomes on after the quotes below are stripped; {"t":21.5} with "t"
                        // gives 21.5.
                        var result = JToken.Parse(message).SelectToken(datapath);
                        newmessage = result != null ? JsonConvert.SerializeObject(result) : string.Empty;
                        // Strips one leading and one trailing quote so a string value appears
                        // without quotes; an object or array result stays as compact JSON.
                        if (newmessage.StartsWith("\"", StringComparison.InvariantCulture))
                        {
                            newmessage = newmessage[1..];
                        }

                        if (newmessage.EndsWith("\"", StringComparison.InvariantCulture))
                        {
                            newmessage = newmessage[0..^1];
                        }
                    }
                    catch (Newtonsoft.Json.JsonReaderException)
                    {
                    }
                    catch (JsonException)
                    {
                        // JsonReaderException derives from JsonException and is caught first, so
                        // unparsable JSON leaves the trimmed message unchanged; any other
                        // JsonException propagates to the caller.
                        newmessage = string.Empty;
                        throw;
                    }
                    break;

                case '<':
                    try
                    {
                        // Values are element texts, including the text of descendants.
                        var nodes = XDocument.Parse(message).XPathSelectElements(datapath);
                        var count = nodes.Count();
                        // Several matches are joined with ", ". For example,
                        // <r><v>1</v><v>2</v></r> with "/r/v" gives "1, 2". A separator is added
                        // only once the joined text is non-empty, so a first match with empty text
                        // adds no leading ", ".
                        if (count > 1)
                        {
                            newmessage = "";
                            foreach (var node in nodes)
                            {
                                if (!string.IsNullOrEmpty(newmessage))
                                {
                                    newmessage += ", ";
                                }
                                newmessage += node.Value;
                            }
                        }
                        else if (count == 1)
                        {
                            newmessage = nodes.First().Value;
                        }
                        else
                        {
                            // No match gives an empty string; an XmlException leaves the trimmed
                            // message unchanged.
                            newmessage = string.Empty;
                        }
                    }
                    catch (XmlException)
                    {
                    }
                    break;
            }

            return CleanMessage(newmessage);
        }

        /// <summary>
        /// Replaces CR, LF and tab with two-character backslash sequences so a multi-line payload
        /// shows on one line, e.g. a CR LF pair becomes \r\n as four visible characters.
        /// </summary>
        private static string CleanMessage(string message)
        {
            message = message.Replace("\r", "\\r");
            message = message.Replace("\n", "\\n");
            message = message.Replace("\t", "\\t");
            return message;
        }

        public async void Dispose()
        {
            // Delegates to DisposeAsync(true).
            await DisposeAsync(true).ConfigureAwait(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing true, automatic reconnects are turned off, the client is unsubscribed,
        /// disconnected and disposed, and the field is nulled so a later ConnectAsync builds a new
        /// client. With false, only _reconnect is set to true.
        /// </summary>
        protected virtual async Task DisposeAsync(bool disposing)
        {
            _reconnect = !disposing;
            if (disposing && (_client != null))
            {
                // Disconnecting first lets DisconnectAsync unsubscribe and clear _reconnect while
                // the client is still usable.
                await DisconnectAsync().ConfigureAwait(false);

                _client.Dispose();
                _client = null;
            }
        }
    }
}
