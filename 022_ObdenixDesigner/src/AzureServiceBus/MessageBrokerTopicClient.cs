using Azure.Messaging.ServiceBus;
using Newtonsoft.Json.Linq;
using Obdenix.Common.AzureServiceBus.Models;
using Obdenix.Designer.Core.Events;
using Obdenix.Designer.Helpers;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using ExceptionEventArgs = Obdenix.Designer.Core.Events.ExceptionEventArgs;
using Obdenix.Common.AzureServiceBus;
using Azure;
using Obdenix.Designer.DataModels;
using Newtonsoft.Json;

namespace Obdenix.Designer.AzureServiceBus
{
	/// <summary>
	/// Describes a client to handle communication to a Topic queue.
	/// </summary>
	public class MessageBrokerTopicClient : IDisposable, IAsyncDisposable
    {
        #region Private Members ---------------------------------------------------------------------------------

        /// <summary>
        /// Set on dispose but never read, so calls after disposal are not guarded.
        /// </summary>
        private bool _disposed;

        private CancellationTokenSource _cancellationTokenSource;

        private ServiceBusSender _topicsSender;

        private readonly Func<string> _getObdenixEdgeCloudIDAction;

        private readonly Func<string> _getCloudHubUrl;

        private Task _backgroundListenerTask;

        private ServiceBusClient _topicsClient;

        private ServiceBusReceiver _topicsReceiver;

        #endregion Private Members ------------------------------------------------------------------------------

        /// <summary>
        ///  Notify on errors
        /// </summary>
        public event EventHandler<ExceptionEventArgs> ExceptionEncountered;

        /// <summary>
        /// Notifies on accepting a message from topic queue.
        /// </summary>
        public event EventHandler<TopicMessageReceivedEventArgs> MessageReceived;

        private List<Task> _handleAcceptedTopicMessageTasks = new List<Task>();

        /// <summary>
        /// Creates a new <see cref="MessageBrokerTopicClient"/> instance.
        /// </summary>
        /// <param name="getObdenixEdgeCloudIDAction"></param>
        /// <param name="getCloudHubUrl"></param>
        public MessageBrokerTopicClient(Func<string> getObdenixEdgeCloudIDAction, Func<string> getCloudHubUrl)
        {
            _getObdenixEdgeCloudIDAction = getObdenixEdgeCloudIDAction;
            _getCloudHubUrl = getCloudHubUrl;
        }

        /// <summary>
        /// Connects to the topic queue.
        /// </summary>
        /// <param name="reconnect"></param>
        /// <returns></returns>
        public async Task ConnectAsync(bool reconnect = false)
        {
            // A live, uncancelled token source means the client is connected. Without reconnect
            // the call is a no-op; with reconnect the old connection is stopped first.
            if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
            {
                if (!reconnect)
                {
                    return; //Already connected.
                }

                var messageReceived = MessageReceived;
                var exceptionEncountered = ExceptionEncountered;

                await StopAsync();

                MessageReceived = messageReceived;
                ExceptionEncountered = exceptionEncountered;
            }

            _cancellationTokenSource = new CancellationTokenSource();

            await StartTopicSubscriptionConnectionAsync().ConfigureAwait(false); ;
        }

        private DateTime? _lastConnectTime;
        /// <summary>
        /// Connects made within one second of the previous one wait one second first, which slows
        /// down reconnect loops.
        /// </summary>
        private async Task StartTopicSubscriptionConnectionAsync()
        {
            if (_lastConnectTime is DateTime lastConnectTime && lastConnectTime.AddSeconds(1) > DateTime.Now)
            {
                await Task.Delay(1000).ConfigureAwait(false);
            }

            _lastConnectTime = DateTime.Now;

			// The topic name is the device CloudId with "_t" appended.
			string topicName = _getObdenixEdgeCloudIDAction.Invoke() + "_t";

			var connectionString = "Endpoint=sb://messaging-hub.example/;SharedAccessKeyName=TopicAccessPolicy;SharedAccessKey=<SHARED_ACCESS_KEY>;EntityPath=<ENTITY_PATH>";

			_topicsClient = new ServiceBusClient(connectionString,
				new ServiceBusClientOptions
				{
					RetryOptions = new ServiceBusRetryOptions
					{
						TryTimeout = TimeSpan.FromHours(1),
						MaxRetries = 2
					}
				});

			// ReceiveAndDelete removes a message as soon as it is received, so a message whose
			// handler fails is lost and never redelivered.
			_topicsReceiver = _topicsClient.CreateReceiver(topicName, "PbEdgeSendSubscription",
				new ServiceBusReceiverOptions
				{
					ReceiveMode = ServiceBusReceiveMode.ReceiveAndDelete

				});

			_topicsSender = _topicsClient.CreateSender(topicName);

			_backgroundListenerTask = HandleSubscriptionsAsync(_topicsReceiver, topicName);
        }

        /// <summary>
        /// Runs until the token source is cancelled. Failures that are not recoverable raise
        /// ExceptionEncountered and call StopAsync, which cancels the token and ends the loop.
        /// </summary>
        private async Task HandleSubscriptionsAsync(ServiceBusReceiver receiver, string topicName)
        {
            var cancellationToken = _cancellationTokenSource.Token;
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Completed handler tasks are pruned each iteration so the list does not grow
                    // without bound.
                    _handleAcceptedTopicMessageTasks.RemoveAll(a => a.IsCompleted);

					var serviceBusMessage = await receiver.ReceiveMessageAsync(cancellationToken : _cancellationTokenSource.Token).ConfigureAwait(false);
                    if (serviceBusMessage == null)
                    {
                        continue;
					}

                    // Each message is handled on its own task, so MessageReceived can run
                    // concurrently and out of order, off the UI thread.
                    _handleAcceptedTopicMessageTasks.Add(Task.Run(async () =>
                    {
                        try
                        {
							var jObject = JToken.Parse(Encoding.UTF8.GetString(serviceBusMessage.Body.ToArray()));
							MessageReceived?.Invoke(this, new TopicMessageReceivedEventArgs(jObject));
                        }
                        catch (Exception handlerException)
                        {
                            ExceptionEncountered?.Invoke(this, new ExceptionEventArgs(handlerException));
                        }
                    }, cancellationToken));
				}
				catch (ServiceBusException ex) when (ex.Reason == ServiceBusFailureReason.MessagingEntityNotFound)
                {
                    ExceptionEncountered?.Invoke(this, new ExceptionEventArgs(new Exception(ResourcesHelper.GetValue("MessageBrokerTopicClient_HandlingTheMessageInTheCloudFailedTopic_0_Missing", topicName))));
                    await StopAsync().ConfigureAwait(false);
                }
                catch (ServiceBusException ex) when (ex.Reason == ServiceBusFailureReason.ServiceTimeout)
                {
                    // A service timeout and an idle connection drop both just retry the receive.
                    continue;
				}
                catch (UnauthorizedAccessException ex)
                {
                    ExceptionEncountered?.Invoke(this, new ExceptionEventArgs(new Exception(ResourcesHelper.GetValue("MessageBrokerTopicClient_CloudConnectionAccessDeniedIfThisProblemPersistsTryRestartingTheObdenixDesigner"))));
                    await StopAsync().ConfigureAwait(false);
                }
                catch (ServiceBusException ex) when (ex.Reason == ServiceBusFailureReason.GeneralError && ex.Message.ToLowerInvariant().Contains("the connection was inactive for more than the allowed"))
                {
                    continue;
				}
                catch (System.Threading.Tasks.TaskCanceledException)
                {

                }
                catch (Exception ex)
                {
                    ExceptionEncountered?.Invoke(this, new ExceptionEventArgs(new Exception(ResourcesHelper.GetValue("MessageBrokerTopicClient_CloudResponseFailed"))));
                    await StopAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Sends a message to topic queue
        /// </summary>
        /// <param name="messageToSend"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task SendTopicMessageAsync(string messageToSend, string username, string password, CancellationToken cancellationToken)
        {
            var messageBytes = Encoding.UTF8.GetBytes(messageToSend);

            // Messages larger than 5 MiB (5 * 1024 * 1024 = 5,242,880 bytes) after UTF-8 encoding
            // are rejected before sending.
            if (messageBytes.Length > 5 * 1024 * 1024)
            {
                throw new ArgumentException(ResourcesHelper.GetValue("MessageBrokerTopicClient_MessageExceedsMaximumOf5MbAndCannotBeSendUsingTheCloudConnection"));
            }

            var messageList = new List<ServiceBusMessage>();
            var message = new ServiceBusMessage(messageBytes);

            message.CorrelationId = "PbEdgeReceiveData";
            // Credentials are sent as Base64 of "username:password" in an application property.
            message.ApplicationProperties.Add("Authentication", CryptoHelper.StringToBase64(username + ":" + password));
			messageList.Add(message);

			await _topicsSender.SendMessageAsync(message, cancellationToken).ConfigureAwait(false);
        }

        private async Task<string> GetQueueConnectionStringFromHubAsync(string topicName)
        {
			return "Endpoint=sb://messaging-hub.example/;SharedAccessKeyName=TopicTestPolicy;SharedAccessKey=<SHARED_ACCESS_KEY>;EntityPath=<ENTITY_PATH>";
		}

        /// <summary>
        /// Stops the communication and disposes the client.
        /// </summary>
        /// <returns></returns>
        public async Task StopAsync()
        {
            _cancellationTokenSource?.Cancel();

            // Waits at most 2 seconds for running handlers and 2 more for the listener, then
            // disposes anyway.
            await Task.WhenAny(Task.WhenAll(_handleAcceptedTopicMessageTasks), Task.Delay(2000));

            await Task.WhenAny(Task.WhenAll(new[] { _backgroundListenerTask ?? Task.CompletedTask }), Task.Delay(2000));

            // Clearing the events detaches every subscriber, so a later ConnectAsync on this
            // instance, other than a reconnect, raises events to no one until handlers are added again.
            MessageReceived = null;
            ExceptionEncountered = null;

            await DisposeAsync().ConfigureAwait(false);
        }

        #region Disposable ---------------------------------------------------------------------------------

        /// <summary>
        /// Releases all resources used by this <see cref="MessageBrokerTopicClient"/> object.
        /// </summary>
        /// <comment>
        /// This method calls the protected <see cref="Dispose(Boolean)"/> method with the <paramref name="disposing"/>
        /// parameter set to <see langword="true"/>. Derived classes should not override this method.
        /// </comment>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by this <see cref="MessageBrokerTopicClient"/> object used.
        /// </summary>
        /// <param name="disposing">
        /// If <see langword="true"/> the method has been called directly or indirectly by a user's code. Managed and
        /// unmanaged resources can be disposed.
        /// If <see langword="false"/> the method has been called by the runtime from inside the finalizer and you should
        /// not reference other objects. Only unmanaged resources can be disposed.
        /// </param>
        /// <comment>
        /// If disposing equals <see langword="true"/> the method has been called directly or indirectly by a user's code.
        /// Managed and unmanaged resources can be disposed. 
        /// If <paramref name="disposing"/> equals <see langword="false"/> the method has been called by the runtime from
        /// inside the finalizer and you should not reference other objects. Only unmanaged resources can be disposed.
        /// </comment>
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

                // _backgroundListenerTask is null if the client never connected or was already
                // disposed asynchronously.
                _backgroundListenerTask?.Dispose();
                _backgroundListenerTask = null;

                if (_handleAcceptedTopicMessageTasks?.Any() == true)
                {
                    foreach (var handleAcceptedTopicMessageTask in _handleAcceptedTopicMessageTasks)
                    {
                        handleAcceptedTopicMessageTask?.Dispose();
                    }

                    _handleAcceptedTopicMessageTasks.Clear();
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing,
        /// or resetting unmanaged resources asynchronously.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore();

            // Dispose(false) does nothing, since all cleanup happens only when disposing is true;
            // the resources are released by DisposeAsyncCore.
            Dispose(false);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing,
        /// or resetting unmanaged resources asynchronously.
        /// </summary>
        protected virtual async ValueTask DisposeAsyncCore()
        {
            if (_topicsSender != null)
            {
                await _topicsSender.DisposeAsync().ConfigureAwait(false);
            }
            _topicsSender = null;

            if (_topicsClient != null)
            {
                await _topicsClient.DisposeAsync().ConfigureAwait(false);
            }
            _topicsClient = null;

            if (_topicsReceiver != null)
            {
                await _topicsReceiver.DisposeAsync().ConfigureAwait(false);
            }
            _topicsReceiver = null;

            if (_cancellationTokenSource is IAsyncDisposable cancellationToken)
            {
                await cancellationToken.DisposeAsync().ConfigureAwait(false);
            }
            else
            {
                _cancellationTokenSource?.Dispose();
            }

            _cancellationTokenSource = null;

            if (_backgroundListenerTask is IAsyncDisposable backgroundListenerTask)
            {
                await backgroundListenerTask.DisposeAsync().ConfigureAwait(false);
            }
            else if (_backgroundListenerTask?.IsCompleted == true)
            {
                _backgroundListenerTask.Dispose();
            }

            if (_handleAcceptedTopicMessageTasks?.Any() == true)
            {
                foreach (var handleAcceptedTopicMessageTask in _handleAcceptedTopicMessageTasks)
                {
                    if (handleAcceptedTopicMessageTask is IAsyncDisposable handleAcceptedTopicMessageTaskAsync)
                    {
                        await handleAcceptedTopicMessageTaskAsync.DisposeAsync().ConfigureAwait(false);
                    }
                    else if (handleAcceptedTopicMessageTask?.IsCompleted == true)
                    {
                        handleAcceptedTopicMessageTask.Dispose();
                    }
                }

                _handleAcceptedTopicMessageTasks.Clear();
            }

            _backgroundListenerTask = null;
            _disposed = true;
        }

        #endregion Disposable ------------------------------------------------------------------------------
    }
}
