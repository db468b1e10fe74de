/*
 * Sends request messages from the designer to a box over an Azure Service Bus queue named by the
 * cloud id, and waits for the box's answer on a matching response session. ConnectAsync asks the
 * cloud hub over HTTP for the queue connection string, then builds the Service Bus client and a
 * sender for that queue. SendRequestMessageAsync splits large UTF-8 bodies into numbered chunks,
 * sends them under a fresh session id, and reads the reply from the "_resp" session, reassembling
 * chunked replies by their order property. The shared _cancellationTokenSource marks a live
 * connection: ConnectAsync creates it, each request links its token, and StopAsync cancels it
 * before disposing the client and sender.
 */
using Obdenix.Common.AzureServiceBus.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Azure.Messaging.ServiceBus;
using Newtonsoft.Json;
using Obdenix.Common.AzureServiceBus.Models;
using Obdenix.Common.Network.Http;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.AzureServiceBus
{
    public partial class MessageBrokerClient : IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Lives for one connection: non-null and not cancelled means ConnectAsync has already run,
        /// it is linked into every request and receive, and StopAsync cancels it so pending sends,
        /// receives and the hub request end.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private const string _logPrx = "CloudServer: ";

        /// <summary>
        /// Created by ConnectAsync and set to null on dispose; SendRequestMessageAsync treats a
        /// null client or sender as a cancelled request.
        /// </summary>
        private ServiceBusClient _serviceBusClient;
        private ServiceBusSender _serviceBusSender;

        /// <summary>
        /// Taken from the cloud id on each connect; it names both the queue the sender writes to
        /// and the queue whose response sessions are accepted.
        /// </summary>
        private string _queueName;

        private readonly string _cloudId;
        /// <summary>
        /// Called on every connect, so a changed hub URL takes effect on the next ConnectAsync.
        /// </summary>
        private readonly Func<string> _getCloudHubUrl;

        public MessageBrokerClient(string cloudId, Func<string> getCloudHubUrl)
        {
            _cloudId = cloudId;
            _getCloudHubUrl = getCloudHubUrl;
        }

        /// <summary>
        /// Without reconnect, a call while a live token source exists does nothing; with reconnect,
        /// the old connection is stopped and fully disposed first.
        /// </summary>
        public async Task ConnectAsync(bool reconnect = false)
        {
            if (_cancellationTokenSource is not null &&
                     !_cancellationTokenSource.IsCancellationRequested)
            {
                if (!reconnect)
                {
                    return;
                }

                // StopAsync cancels and disposes the old token source, client and sender, so the
                // fields below start fresh.
                await StopAsync();
            }

            // Must be set before the hub request, because GetQueueConnectionStringFromHubAsync
            // passes this token to the HTTP call.
            _cancellationTokenSource = new CancellationTokenSource();

            _queueName = _cloudId;

            if (string.IsNullOrEmpty(_queueName))
            {
                throw new CloudConnectionException($"{ResourcesHelper.GetValue("MessageBrokerClient_CloudIdUnknown")}");
            }

            var connectionString = string.Empty;

            // Makes at most three hub requests: a failure with the counter at 0 or 1 counts up and
            // loops, and a third failure (counter 2) rethrows the hub error to the caller.
            var retryCounter = 0;
            while (string.IsNullOrEmpty(connectionString))
            {
                try
                {
                    //Get Queue Connection String from BoxCloudHub
                    connectionString = await GetQueueConnectionStringFromHubAsync(_queueName);
                    // Leaves after the first request that does not throw, even if it returned an
                    // empty string.
                    break;
                }
                catch
                {
                    //Retry 2 Times before error occurs
                    if (retryCounter == 2)
                    {
                        throw;
                    }
                }

                retryCounter++;
            }

            //Modified Code for Chunking 
            _serviceBusClient = new ServiceBusClient(connectionString, new ServiceBusClientOptions()
            {
                RetryOptions = new ServiceBusRetryOptions()
                {
                    TryTimeout = TimeSpan.FromHours(1), //set client try timeout to 1h to stop problems with chunking
                    MaxRetries = 2
                }
            });

            _serviceBusSender = _serviceBusClient.CreateSender(_queueName); //Queue per CloudID
        }

        /// <summary>
        /// Builds one message or several chunks, sends them on a new session, and waits up to
        /// millisecondsTimeout for a reply on the paired response session; a timeout becomes a
        /// TimeoutException and a closing connection becomes a TaskCanceledException.
        /// </summary>
        public async Task<MessageBrokerResponse> SendRequestMessageAsync(string actionName, string messageToSend,
            string username, string password, string accessToken, string deviceUserAccessToken,
            CancellationToken cancellationToken, int millisecondsTimeout = 20000, string actionVersion = null)
        {
            //CancellationToken Given by the ServiceMethod that calls SendRequestMessageAsync

            cancellationToken.ThrowIfCancellationRequested();

            // A fresh id per call keeps each request and its reply in their own sessions, so
            // concurrent calls do not read each other's replies.
            var sessionId = Guid.NewGuid().ToString();
            var responseSessionId = sessionId + "_resp"; //For Better Tracing in the ServiceBus Portal

            var messageByteArray = Encoding.UTF8.GetBytes(messageToSend);

            var messagesToSend = new List<ServiceBusMessage>();

            // 20971520 is 20 × 1024 × 1024 bytes; a body of that size or larger is refused before
            // anything is sent.
            if (messageByteArray.Length >= 20971520) // 20MB
            {
                //Refuse to send Message if it is over 20 MB (5 MB * 4 Nodes)
                throw new CloudConnectionException(
                    $"{ResourcesHelper.GetValue("MessageBrokerClient_MessageExceedsMaximumOf5MbAndCannotBeSendUsingTheCloudConnection")}");
            }

            //If Bytes are bigger than 0.25MB -> Chunk them together
            else if (messageByteArray.Length > 252144) //252144 Bytes are around 0.24 MB - Maximum of Standard is 256 KB per Message
                                                       //Premium is Supporting up to 1 MB in theory but
                                                       //I used 0.25 MB because of big diffrences in bytes
                                                       //and Standard should not get delayed when Service Bus is switched to Premium Menchanically
            {
                // Chunks are filled byte by byte; when one is full or the input ends it becomes a
                // message and a new array sized to the remaining bytes replaces it. For 600000
                // bytes this yields chunks of 252144, 252144 and 95712 bytes.
                var messageChunk = new byte[252144]; //Nearly Message Chunk Max Byte

                var messageByteCounter = 0;

                for (var i = 0; i < messageByteArray.Length; i++)
                {
                    messageChunk[messageByteCounter] = messageByteArray[i];

                    // Index 252143 is the last slot of a full chunk; the second test emits the
                    // last, shorter chunk, whose array was already sized to exactly the bytes
                    // left.
                    if (messageByteCounter == 252143 || i == messageByteArray.Length - 1)
                    {
                        var chunkMessage = new ServiceBusMessage(messageChunk)
                        {
                            SessionId = sessionId,
                            ReplyToSessionId = responseSessionId
                        };
                        // Every chunk repeats the action name and credentials, so each can be
                        // handled on its own; a null actionVersion adds nothing, so "GetData" plus
                        // "2" gives "GetData2" and "GetData" alone stays "GetData".
                        chunkMessage.ApplicationProperties.Add("ActionName", actionName + actionVersion);

                        // Credential priority: an access token wins, then a device user token, and
                        // only when both are blank is "username:password" sent as Base64.
                        if (accessToken.IsNotNullOrWhiteSpace())
                        {
                            chunkMessage.ApplicationProperties.Add("Authentication",
                                JsonConvert.SerializeObject(new AccessTokenAuthentication<string>(accessToken)));
                        }
                        else if (deviceUserAccessToken.IsNotNullOrWhiteSpace())
                        {
                            chunkMessage.ApplicationProperties.Add("Authentication",
                                JsonConvert.SerializeObject(new DeviceUserAccessTokenAuthentication<string>(deviceUserAccessToken)));
                        }
                        else
                        {
                            chunkMessage.ApplicationProperties.Add("Authentication",
                                CryptoHelper.StringToBase64(username + ":" + password));
                        }

                        messagesToSend.Add(chunkMessage);

                        // Counts chunks sent so far times the full chunk size; zero or less means
                        // every byte is packed.
                        var remainingBytes = messageByteArray.Length - messagesToSend.Count * 252144;

                        if (remainingBytes <= 0)
                        {
                            break;
                        }

                        messageChunk =
                            new byte[remainingBytes > 252144 ? 252144 : remainingBytes];
                        // Set to -1 because the increment below runs in the same pass, so the next
                        // byte lands at index 0.
                        messageByteCounter = -1;
                    }

                    messageByteCounter++;
                }

                // Added after all chunks exist because the total count is known only then;
                // MessageOrder is the zero-based position in the list, which the receiver uses to
                // place each chunk.
                foreach (var message in messagesToSend)
                {
                    message.ApplicationProperties.Add("MessagesCount", messagesToSend.Count);
                    message.ApplicationProperties.Add("MessageOrder", messagesToSend.IndexOf(message));
                }
            }
            else
            {
                var normalMessage = new ServiceBusMessage(messageByteArray)
                {
                    SessionId = sessionId,
                    ReplyToSessionId = responseSessionId
                };
                // Same headers as the chunked path, so the receiving side reads both forms the
                // same way.
                normalMessage.ApplicationProperties.Add("ActionName", actionName + actionVersion);

                if (accessToken.IsNotNullOrWhiteSpace())
                {
                    normalMessage.ApplicationProperties.Add("Authentication",
                        JsonConvert.SerializeObject(new AccessTokenAuthentication<string>(accessToken)));
                }
                else if (deviceUserAccessToken.IsNotNullOrWhiteSpace())
                {
                    normalMessage.ApplicationProperties.Add("Authentication",
                        JsonConvert.SerializeObject(new DeviceUserAccessTokenAuthentication<string>(deviceUserAccessToken)));
                }
                else
                {
                    normalMessage.ApplicationProperties.Add("Authentication",
                        CryptoHelper.StringToBase64(username + ":" + password));
                }

                messagesToSend.Add(normalMessage);
            }

            // One token source joins the caller's token, the connection token and the timeout, so
            // any of the three cancels the sends and the receive.
            CancellationTokenSource cts = new(); //Integrated CancellationTokenSource for cancelling awaited tasks

            // Declared outside the try so the catch can tell a timeout from other cancellations
            // and finally can dispose it.
            CancellationTokenSource timeoutCts = null;

            try
            {
                //Because of the behaviour that the reponse message session will not be accepted at a time if sent before calling AcceptSessionAsync
                //we create a session that  should only have one message in it (the response message)
                //Now with the chunking improvement we can send messages from both sides (box and designer) at the the same time
                //plus responses of around 4 MB

                timeoutCts = new CancellationTokenSource();

                // Each registration is disposed on leaving the block, so a late cancel of an outer
                // token no longer reaches a disposed cts; a default registration disposes as a
                // no-op.
                using (var methodCancellationRegistration = cancellationToken.Register(cts.Cancel))
                using (var serverCancellationRegistration =
                       _cancellationTokenSource?.Token.Register(cts.Cancel) ?? default)
                using (var timeoutCancellationRegistration = timeoutCts?.Token.Register(cts.Cancel) ??
                                                             default)
                {
                    var sendMessageTasks = new List<Task>();

                    // Reached after StopAsync or a failed connect; it is reported as a
                    // cancellation, and since the timeout has not fired the catch below rethrows
                    // it unchanged.
                    if (_serviceBusSender == null || _serviceBusClient == null)
                    {
                        throw new TaskCanceledException();
                    }

                    // All chunks are started at once; the receiver puts them back in order by
                    // MessageOrder, not by arrival.
                    foreach (var message in messagesToSend)
                    {
                        sendMessageTasks.Add(
                            _serviceBusSender.SendMessageAsync(message, cts.Token)); //cancelling on given TimeOut
                    }

                    // The response session is accepted while the sends may still be running, so
                    // the reply is not missed.
                    var receiver =
                        await _serviceBusClient.AcceptSessionAsync(_queueName, responseSessionId).ConfigureAwait(false);

                    // The timeout starts only after the session is accepted, so it covers
                    // finishing the sends and waiting for the reply.
                    timeoutCts.CancelAfter(millisecondsTimeout);

                    await Task.WhenAll(sendMessageTasks);

                    return await HandleResponseAsync(receiver, cts.Token).ConfigureAwait(false);
                }
            }
            catch (ServiceBusException sEx)
                when (sEx.Reason == ServiceBusFailureReason.MessagingEntityDisabled &&
                      sEx.Message.Contains("connection is closing"))
            {
                // A disabled entity whose message says the connection is closing is turned into a
                // cancellation, the same as a stopped connection.
                throw new TaskCanceledException("Cloud connection is closing", sEx);
            }
            catch (InvalidOperationException opEx)
                when (opEx.Message.Contains("connection is closing"))
            {
                throw new TaskCanceledException("Cloud connection is closing", opEx);
            }
            catch (TaskCanceledException)
            {
                // A cancellation caused by our own timeout is reported as TimeoutException; one
                // caused by the caller or by StopAsync is rethrown as is.
                if (timeoutCts.IsCancellationRequested)
                {
                    throw new TimeoutException($"{ResourcesHelper.GetValue("MessageBrokerClient_CloudMessageRequestTimedOut")}");
                }

                throw;
            }
            finally
            {
                cts.Dispose();

                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Reads the answer from the response session and takes it as the box's response.
        /// </summary>
        private async Task<MessageBrokerResponse> HandleResponseAsync(ServiceBusSessionReceiver receiver,
            CancellationToken cancellationToken)
        {
            // The reassembled body is expected to be JSON for MessageBrokerResponse.
            var body = await HandleAcceptedSessionAsync(receiver, cancellationToken).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<MessageBrokerResponse>(body);
        }

        /// <summary>
        /// Waits with no time limit of its own, so only the caller's token or the connection token
        /// ends the wait; it returns the whole reply as a UTF-8 string, joined from chunks when
        /// MessagesCount is above 1.
        /// </summary>
        private async Task<string> HandleAcceptedSessionAsync(ServiceBusSessionReceiver receiver,
            CancellationToken cancellationToken)
        {
            using var cts = new CancellationTokenSource(); //Integrated CancellationTokenSource for cancelling awaited tasks

            using var methodCancellationRegistration = cancellationToken.Register(cts.Cancel);
            using var serverCancellationRegistration =
                _cancellationTokenSource?.Token.Register(cts.Cancel) ?? default;
            // Takes over the receiver so the response session is closed when this method ends, on
            // success or on throw.
            await using var sessionReceiver = receiver;

            var receivedMessage = await receiver.ReceiveMessageAsync(TimeSpan.MaxValue, cts.Token)
                .ConfigureAwait(false);

            if (receivedMessage == null)
            {
                throw new CloudConnectionException(ResourcesHelper.GetValue("MessageBrokerClient_HandlingTheCurrentCloudSessionFailed") + " " + ResourcesHelper.GetValue("MessageBrokerClient_NoMessageCouldBeReceived"));
            }

            // Requests carry ReplyToSessionId and replies do not, so a message that has one is not
            // a reply; it is abandoned and the call fails.
            if (!string.IsNullOrEmpty(receivedMessage.ReplyToSessionId))
            {
                receiver.AbandonMessageAsync(receivedMessage).ConfigureAwait(false);

                throw new CloudConnectionException(ResourcesHelper.GetValue("MessageBrokerClient_HandlingTheCurrentCloudSessionFailed") + " " + ResourcesHelper.GetValue("MessageBrokerClient_ReceivedMessageIsNotAValidResponse"));
            }

            // Completed before its properties are read, so the message leaves the session even if
            // the checks below throw.
            await receiver.CompleteMessageAsync(receivedMessage, cts.Token);

            // A missing or non-int MessagesCount means a single, unchunked reply.
            var messagesCount = receivedMessage.ApplicationProperties.ContainsKey("MessagesCount")
                ? (receivedMessage.ApplicationProperties["MessagesCount"] as int?) ?? 1
                : 1;

            string formattedBody;

            if (messagesCount <= 1)
            {
                formattedBody = Encoding.UTF8.GetString(receivedMessage.Body.ToArray());
            }
            else
            {
                // One slot per chunk; each chunk is stored at its MessageOrder, which must lie
                // between 0 and MessagesCount - 1.
                var messagesBytes = new byte[messagesCount][];

                if (receivedMessage.ApplicationProperties.ContainsKey("MessageOrder") &&
                    receivedMessage.ApplicationProperties["MessageOrder"] is int firstMessageOrder)
                {
                    messagesBytes[firstMessageOrder] = receivedMessage.Body.ToArray();
                }
                else
                {
                    throw new CloudConnectionException(ResourcesHelper.GetValue("MessageBrokerClient_HandlingTheCurrentCloudSessionFailed") + " " + ResourcesHelper.GetValue("MessageBrokerClient_ReceivedChunkedMessageWithoutMessageOrderProperty"));
                }

                // Starts at 1 because the first chunk, whatever its order, was already read above.
                for (int i = 1;
                     i < messagesCount;
                     i++)
                {
                    receivedMessage = await receiver.ReceiveMessageAsync(TimeSpan.MaxValue, cts.Token)
                        .ConfigureAwait(false);

                    if (receivedMessage == null)
                    {
                        throw new CloudConnectionException(ResourcesHelper.GetValue("MessageBrokerClient_HandlingTheCurrentCloudSessionFailed") + " " + ResourcesHelper.GetValue("MessageBrokerClient_NoMessageCouldBeReceived"));
                    }

                    if (!string.IsNullOrEmpty(receivedMessage.ReplyToSessionId))
                    {
                        receiver.AbandonMessageAsync(receivedMessage).ConfigureAwait(false);

                        throw new CloudConnectionException(ResourcesHelper.GetValue("MessageBrokerClient_HandlingTheCurrentCloudSessionFailed") + " " + ResourcesHelper.GetValue("MessageBrokerClient_ReceivedMessageIsNotAValidResponse"));
                    }

                    await receiver.CompleteMessageAsync(receivedMessage, cts.Token);

                    if (receivedMessage.ApplicationProperties.ContainsKey("MessageOrder") &&
                        receivedMessage.ApplicationProperties["MessageOrder"] is int j)
                    {
                        messagesBytes[j] = receivedMessage.Body.ToArray();
                    }
                    else
                    {
                        throw new CloudConnectionException(ResourcesHelper.GetValue("MessageBrokerClient_HandlingTheCurrentCloudSessionFailed") + " " + ResourcesHelper.GetValue("MessageBrokerClient_ReceivedChunkedMessageWithoutMessageOrderProperty"));
                    }
                }

                // Joins the slots in index order; with three chunks this is (slot0 + slot1) +
                // slot2, then decoded as UTF-8.
                formattedBody = Encoding.UTF8.GetString(messagesBytes.Aggregate((a, b) => a.Concat(b).ToArray()));
            }

            return formattedBody;
        }

        /// <summary>
        /// Posts the cloud id as JSON to the hub and returns the queue connection string; a
        /// non-success status or any error in the response body throws, and ConnectAsync's retry
        /// loop catches both.
        /// </summary>
        private async Task<string> GetQueueConnectionStringFromHubAsync(string queueName)
        {
            var hubUrl = _getCloudHubUrl.Invoke();

            var url = hubUrl + "/api/BoxCloudCommunication/GetQueueConnection";
            var requestModel = new ConnectionStringRequestModel { BoxCloudID = queueName };

            var requestMessage = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(JsonConvert.SerializeObject(requestModel), Encoding.UTF8,
                                "application/json" //CONTENT-TYPE header
                            ),
            };

            using (requestMessage)
            {
                //Added ApiKey for Connection to Hub Azure-Backend (Server Filter)
                requestMessage.Headers.Add("XApiKey", "YOUR_HUB_API_KEY");


                // Uses the connection token, so StopAsync also cancels a hub request that is still
                // running.
                using var httpResponse =
                    await HttpClientSingleton.Instance.SendAsync(requestMessage,
                        _cancellationTokenSource.Token);

                httpResponse.EnsureSuccessStatusCode();

                var boxCloudResponse =
                    JsonConvert.DeserializeObject<ConnectionStringResponseModel>(await httpResponse.Content
                        .ReadAsStringAsync());

                // Errors may arrive with a success status, so they are checked separately and
                // joined one per line.
                if (boxCloudResponse.Errors?.Length > 0)
                {
                    throw new HttpRequestException(string.Join(Environment.NewLine, boxCloudResponse.Errors));
                }

                return boxCloudResponse.Data.QueueConnectionString;
            }
        }

        /// <summary>
        /// Cancels first so requests waiting on the connection token end, then disposes; client or
        /// sender errors from disposing twice are ignored.
        /// </summary>
        public async Task StopAsync()
        {
            _cancellationTokenSource?.Cancel();

            try
            {
                await DisposeAsync().ConfigureAwait(false);
            }
            catch (ServiceBusException)
            {
                //Ignore because of CLient is already closed or disposed
            }
            catch (InvalidOperationException)
            {
                //Ignore because of sender is already closed or disposed
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the Service Bus objects asynchronously, then runs the sync path with false.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore();

            //Dipose(false) -> Release uncatched dispose stuff
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With true, disposes the client, sender and token source when they implement IDisposable
        /// and clears the fields; with false, this class does nothing.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_serviceBusClient is IDisposable disposableTrackClient)
                {
                    disposableTrackClient.Dispose();
                    _serviceBusClient = null;
                }

                if (_serviceBusSender is IDisposable disposableSender)
                {
                    disposableSender.Dispose();
                    _serviceBusSender = null;
                }

                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
            }
        }

        /// <summary>
        /// The client is disposed before the sender, and each field is cleared even when its
        /// dispose throws one of the ignored exceptions.
        /// </summary>
        protected virtual async ValueTask DisposeAsyncCore()
        {
            // Use ConfigureAwait(false) to avoid keeping the netcode at the caller's context

            if (_serviceBusClient != null)
            {
                try
                {
                    await _serviceBusClient.DisposeAsync().ConfigureAwait(false);
                }
                catch (ServiceBusException)
                {
                    //Ignore because of Client is already closed or disposed
                }
                catch (InvalidOperationException)
                {
                    //Ignore because of Client is already closed or disposed
                }
            }

            _serviceBusClient = null;

            if (_serviceBusSender != null)
            {
                try
                {
                    await _serviceBusSender.DisposeAsync().ConfigureAwait(false);
                }
                catch (ServiceBusException)
                {
                    //Ignore because of sender is already closed or disposed
                }
                catch (InvalidOperationException)
                {
                    //Ignore because of sender is already closed or disposed
                }
            }

            _serviceBusSender = null;

            // Complete the underlying CancellationTokenSource (if present)
            if (_cancellationTokenSource is IAsyncDisposable disposableSource)
            {
                await disposableSource.DisposeAsync().ConfigureAwait(false);
            }
            else
            {
                _cancellationTokenSource?.Dispose();
            }

            // Cleared so a later ConnectAsync sees no live connection and builds a new one.
            _cancellationTokenSource = null;
        }
    }
}
