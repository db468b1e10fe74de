/*
 * Wraps one Service Bus topic for an edge device. ConnectAsync builds a client, a receiver on a
 * fixed subscription and a sender for a topic named from the cloud-ID callback, then starts a
 * background receive loop. That loop parses each message body as UTF-8 JSON on a pool task and
 * raises MessageReceived. Errors it cannot skip are reported through ExceptionEncountered and
 * trigger StopAsync. SendTopicMessageAsync publishes to the same topic and needs a prior connect.
 * StopAsync cancels the shared token source, waits briefly for the handlers and the loop, clears
 * the subscribers and disposes every resource.
 */
namespace Obdenix.Runtime.AzureServiceBus
{
  using Azure.Messaging.ServiceBus;
  using Common.AzureServiceBus;
  using Newtonsoft.Json.Linq;
  using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    public class MessageBrokerTopicClient : IDisposable, IAsyncDisposable
    {
        private bool _disposed;
        /// <summary>
        /// When this is present and not cancelled, ConnectAsync treats the client as connected. The
        /// listener loop and the handler tasks run on its token, and both dispose paths set it to
        /// null.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        private ServiceBusSender? _topicsSender;
        /// <summary>
        /// Called on every connect, so each connection uses the cloud ID current at that moment.
        /// </summary>
        private readonly Func<string> _getObdenixEdgeCloudIDAction;
        private readonly Func<string> _getCloudHubUrl;
        private Task? _backgroundListenerTask;
        private ServiceBusClient? _topicsClient;
        private ServiceBusReceiver? _topicsReceiver;

        public event EventHandler<ExceptionEventArgs>? ExceptionEncountered;
        public event EventHandler<TopicMessageReceivedEventArgs>? MessageReceived;

        /// <summary>
        /// Holds the handler tasks started for received messages. Completed ones are pruned at the
        /// top of each loop pass, and StopAsync waits on the rest.
        /// </summary>
        private List<Task> _handleAcceptedTopicMessageTasks = new List<Task>();

        public MessageBrokerTopicClient(Func<string> getObdenixEdgeCloudIDAction, Func<string> getCloudHubUrl)
        {
            _getObdenixEdgeCloudIDAction = getObdenixEdgeCloudIDAction;
            _getCloudHubUrl = getCloudHubUrl;
        }

        /// <summary>
        /// Connects the topic subscription, optionally restarting an existing connection.
        /// </summary>
        /// <param name="reconnect"></param>
        /// <returns></returns>
        public async Task ConnectAsync(bool reconnect = false)
        {
            // A live, uncancelled token source means a connection is already running, so without
            // reconnect the call does nothing.
            if (_cancellationTokenSource is not null && !_cancellationTokenSource.IsCancellationRequested)
            {
                if (!reconnect)
                {
                    return;
                }

                // StopAsync clears both events, so the current subscribers are saved first and
                // restored afterwards to survive the restart.
                var messageReceived = MessageReceived;
                var exceptionEncountered = ExceptionEncountered;
                await StopAsync();
                MessageReceived = messageReceived;
                ExceptionEncountered = exceptionEncountered;
            }

            // A new source is required because StopAsync disposes the old one and sets it to null.
            _cancellationTokenSource = new CancellationTokenSource();
            await StartTopicSubscriptionConnectionAsync().ConfigureAwait(false);
        }

        private async Task StartTopicSubscriptionConnectionAsync()
        {
            // The topic is the cloud ID with "_t" appended. For example, ID "abc" gives topic
            // "abc_t".
            var topicName = _getObdenixEdgeCloudIDAction() + "_t";
            var connectionString = "Endpoint=sb://hub.example/;SharedAccessKeyName=<SharedAccessKeyName>;SharedAccessKey=<SharedAccessKey>;EntityPath=<EntityPath>";

            // Each try may run for up to an hour with at most two retries, so a receive or send
            // can wait a long time before it fails.
            _topicsClient = new ServiceBusClient(connectionString, new ServiceBusClientOptions()
            {
                RetryOptions = new ServiceBusRetryOptions()
                {
                    TryTimeout = TimeSpan.FromHours(1),
                    MaxRetries = 2
                }
            });
            // ReceiveAndDelete removes a message from the subscription as soon as it is received.
            // No completion call is needed, and a message whose handler fails is not redelivered.
            _topicsReceiver = _topicsClient.CreateReceiver(topicName, "PbEdgeSendSubscription", new ServiceBusReceiverOptions()
            {
                ReceiveMode = ServiceBusReceiveMode.ReceiveAndDelete
            });
            _topicsSender = _topicsClient.CreateSender(topicName);
            // This task is not awaited so the loop runs in the background. It is kept so that
            // StopAsync can wait for it.
            _backgroundListenerTask = HandleSubscriptionsAsync(_topicsReceiver, topicName);
        }

        private async Task HandleSubscriptionsAsync(ServiceBusReceiver receiver, string topicName)
        {
            // The loop runs until StopAsync cancels the shared token.
            while (!_cancellationTokenSource!.IsCancellationRequested)
            {
                try
                {
                    // Dropping finished handlers here keeps the list from holding a task for every
                    // past message.
                    _handleAcceptedTopicMessageTasks.RemoveAll(task => task.IsCompleted);

                    // Passing null as the wait time keeps the receiver's default. A null result
                    // means no message arrived in that window, and the loop tries again.
                    var serviceBusMessage = await receiver.ReceiveMessageAsync(null, _cancellationTokenSource.Token).ConfigureAwait(false);
                    if (serviceBusMessage is null)
                    {
                        continue;
                    }

                    // Parsing and event dispatch run off the loop, so a slow subscriber does not
                    // hold up the next receive. A JSON parse failure faults only that task and is
                    // not raised through ExceptionEncountered.
                    _handleAcceptedTopicMessageTasks.Add(Task.Run(() =>
                    {
                        var message = JToken.Parse(Encoding.UTF8.GetString(serviceBusMessage.Body.ToArray()));
                        MessageReceived?.Invoke(this, new TopicMessageReceivedEventArgs(message));
                    }, _cancellationTokenSource.Token));
                }
                catch (ServiceBusException ex) when (ex.Reason == ServiceBusFailureReason.MessagingEntityNotFound)
                {
                    // A missing topic, denied access and any unexpected error are all reported,
                    // then StopAsync is started without being awaited. Its synchronous Cancel
                    // makes the next loop check exit.
                    var args = new ExceptionEventArgs(new Exception("Handling the message in the cloud failed. Topic '" + topicName + "' not found."));
                    ExceptionEncountered?.Invoke(this, args);
                    _ = StopAsync();
                }
                catch (ServiceBusException ex) when (ex.Reason == ServiceBusFailureReason.ServiceTimeout)
                {
                    // Service timeouts and idle-connection errors are treated as transient, so the
                    // loop simply receives again.
                    continue;
                }
                catch (UnauthorizedAccessException)
                {
                    var args = new ExceptionEventArgs(new Exception("Cloud access denied. If this problem persists, try restarting the Obdenix Designer."));
                    ExceptionEncountered?.Invoke(this, args);
                    _ = StopAsync();
                }
                catch (ServiceBusException ex) when (ex.Reason == ServiceBusFailureReason.GeneralError && ex.Message.ToLowerInvariant().Contains("the connection was inactive for more than the allowed"))
                {
                    continue;
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception)
                {
                    var args = new ExceptionEventArgs(new Exception("An unknown error occured when handling the response."));
                    ExceptionEncountered?.Invoke(this, args);
                    _ = StopAsync();
                }
            }
        }

        /// <summary>
        /// Sends a message to the topic, authenticated with the given credentials.
        /// </summary>
        /// <param name="messageToSend"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public async Task SendTopicMessageAsync(string messageToSend, string username, string password, CancellationToken cancellationToken)
        {
            var messageBytes = Encoding.UTF8.GetBytes(messageToSend);
            // The limit is 5 * 1024 * 1024 = 5,242,880 bytes of UTF-8, checked before any message
            // is built.
            if (messageBytes.Length > 5 * 1024 * 1024)
            {
                throw new ArgumentException("Message exceeds maximum of 5 MB and cannot be send using the cloud connection.");
            }

            var message = new ServiceBusMessage(new ReadOnlyMemory<byte>(messageBytes))
            {
                CorrelationId = "PbEdgeReceiveData"
            };
            // Credentials travel as an application property: the username and password joined by a
            // colon and passed through CryptoHelper.StringToBase64.
            message.ApplicationProperties.Add("Authentication", CryptoHelper.StringToBase64(username + ":" + password));

            // Only the period between ConnectAsync and StopAsync holds a sender, so this call
            // needs an active connection.
            await _topicsSender!.SendMessageAsync(message, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Stops listening, waits shortly for running handlers and releases all resources.
        /// </summary>
        /// <returns></returns>
        public async Task StopAsync()
        {
            // Cancelling first stops the receive loop and any pending receive, and cancels handler
            // tasks that have not started yet.
            _cancellationTokenSource?.Cancel();

            // Each wait is capped at two seconds, so stopping finishes in about four seconds even
            // if handlers or the loop hang.
            await Task.WhenAny(Task.WhenAll(_handleAcceptedTopicMessageTasks), Task.Delay(2000));
            await Task.WhenAny(Task.WhenAll(_backgroundListenerTask ?? Task.CompletedTask), Task.Delay(2000));

            // Handler tasks that are still running read the event when they fire, so after this
            // they raise nothing. ConnectAsync's reconnect path restores the subscribers it saved.
            MessageReceived = null;
            ExceptionEncountered = null;

            // Disposal nulls the token source, so the next ConnectAsync builds a completely new
            // connection.
            await DisposeAsync().ConfigureAwait(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore();
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing true, this releases each held resource that implements IDisposable and
        /// nulls its field. DisposeAsync calls it with false after the async path has already
        /// released everything.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_topicsSender is IDisposable sender)
                {
                    sender.Dispose();
                    _topicsSender = null;
                }

                if (_topicsClient is IDisposable client)
                {
                    client.Dispose();
                    _topicsClient = null;
                }

                if (_topicsReceiver is IDisposable receiver)
                {
                    receiver.Dispose();
                    _topicsReceiver = null;
                }

                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;

                _backgroundListenerTask?.Dispose();
                _backgroundListenerTask = null;

                if (_handleAcceptedTopicMessageTasks?.Any() == true)
                {
                    foreach (var task in _handleAcceptedTopicMessageTasks)
                    {
                        task?.Dispose();
                    }
                    _handleAcceptedTopicMessageTasks.Clear();
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Disposes the sender, the client and the receiver asynchronously in that order. It then
        /// releases the token source and the tasks, using Dispose wherever no async form is
        /// available.
        /// </summary>
        protected virtual async ValueTask DisposeAsyncCore()
        {
            if (_topicsSender is not null)
            {
                await _topicsSender.DisposeAsync().ConfigureAwait(false);
            }
            _topicsSender = null;

            if (_topicsClient is not null)
            {
                await _topicsClient.DisposeAsync().ConfigureAwait(false);
            }
            _topicsClient = null;

            if (_topicsReceiver is not null)
            {
                await _topicsReceiver.DisposeAsync().ConfigureAwait(false);
            }
            _topicsReceiver = null;

            if (_cancellationTokenSource is IAsyncDisposable asyncCancellationTokenSource)
            {
                await asyncCancellationTokenSource.DisposeAsync().ConfigureAwait(false);
            }
            else
            {
                _cancellationTokenSource?.Dispose();
            }
            _cancellationTokenSource = null;

            if (_backgroundListenerTask is IAsyncDisposable asyncBackgroundListenerTask)
            {
                await asyncBackgroundListenerTask.DisposeAsync().ConfigureAwait(false);
            }
            else
            {
                _backgroundListenerTask?.Dispose();
            }

            if (_handleAcceptedTopicMessageTasks?.Any() == true)
            {
                foreach (var task in _handleAcceptedTopicMessageTasks)
                {
                    if (task is IAsyncDisposable asyncTask)
                    {
                        await asyncTask.DisposeAsync().ConfigureAwait(false);
                    }
                    else if (task?.IsCompleted == true)
                    {
                        task.Dispose();
                    }
                }
                _handleAcceptedTopicMessageTasks.Clear();
            }

            _backgroundListenerTask = null;
            _disposed = true;
        }
    }
}
