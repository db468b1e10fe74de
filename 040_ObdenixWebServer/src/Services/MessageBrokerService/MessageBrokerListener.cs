using System.Text;
using Azure.Messaging.ServiceBus;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.AzureServiceBus.Models;
using Obdenix.Common.Logging;
using Obdenix.WebServer.Core.Proxy;
using Obdenix.WebServer.Helpers;
using LogLevel = Obdenix.Common.Logging.LogLevel;

namespace Obdenix.WebServer.Services.MessageBrokerService;

/// <summary>
/// Listens for client calls.
/// </summary>
public class MessageBrokerListener : IDisposable, IAsyncDisposable
{
	private CancellationTokenSource? _cancellationTokenSource;
	private const string _logPrx = "CloudServer: ";
	// Multipart messages carry up to 20971520 bytes in chunks of 252144 bytes.
	private const int _maxMultipartMessagesCount = (20971520 + 252144 - 1) / 252144;
	private ServiceBusSender? _serviceBusSender;
	private readonly List<Task> _handleAcceptedSessionTasks = new List<Task>();
	private readonly Func<Task<string>> _getObdenixBoxCloudIDAction;
	private readonly Func<Task<string>> _getCloudHubUrl;
	private readonly Func<string, IReadOnlyDictionary<string, object>, CancellationToken, Task<(string, Func<Task>?)>> _handleReceivedMessageAction;

	/// <summary>
	/// Initializes a new instance of the <see cref="MessageBrokerListener"/> class.
	/// </summary>
	/// <param name="getObdenixBoxCloudIDAction">The function to call to receive the box cloud ID.</param>
	/// <param name="getCloudHubUrl">The function to call to receive the cloud hub URL.</param>
	/// <param name="handleReceivedMessageAction">The function to call when handling the received action.</param>
	public MessageBrokerListener(
		Func<Task<string>> getObdenixBoxCloudIDAction,
		Func<Task<string>> getCloudHubUrl,
		Func<string, IReadOnlyDictionary<string, object>, CancellationToken, Task<(string, Func<Task>?)>> handleReceivedMessageAction)
	{
		_getObdenixBoxCloudIDAction = getObdenixBoxCloudIDAction;
		_getCloudHubUrl = getCloudHubUrl;
		_handleReceivedMessageAction = handleReceivedMessageAction;
	}

	/// <summary>
	/// Start listening.
	/// </summary>
	public async Task StartAsync()
	{
		if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
		{
			await StopAsync();
		}

		var cancellationTokenSource = new CancellationTokenSource();
		_cancellationTokenSource = cancellationTokenSource;

		Log.Info(_logPrx + " Starting server...");

		// Each pass of this outer loop fetches the queue ID and connection string again and builds
		// a new client. An inner break leads here.
		while (!cancellationTokenSource.IsCancellationRequested)
		{
			ServiceBusClient? serviceBusClient = null;
			try
			{
				try
				{
					Log.Verbose(_logPrx + " Getting the BoxCloudID...");

					var queueName = await RetryUntilResultAsync(
						_getObdenixBoxCloudIDAction,
						(exc, tries) =>
						{
							Log.Error(exc, _logPrx + " Failed to get the BoxCloudID. Attempts Count: " + tries);
						});

					Log.Verbose(_logPrx + " The BoxCloudID has been received successfully");

					var queueConnectionString = await RetryUntilResultAsync(
						() => GetQueueConnectionStringFromHubAsync(queueName),
						(exc, tries) =>
						{
							Log.Error(exc, _logPrx + " Failed to get the ConnectionString from the Hub cloud. Attempts Count: " + tries);
						},
						skipDuplicateLogs: true);

					Log.Verbose(_logPrx + " Queue connection string has been received successfully");

					serviceBusClient = new ServiceBusClient(
						queueConnectionString,
						new ServiceBusClientOptions()
						{
							RetryOptions = new ServiceBusRetryOptions()
							{
								TryTimeout = TimeSpan.FromHours(1), // No idle timeout here, since the session is closed at the end of the session.
								MaxRetries = 2
							}
						});
					Log.Verbose(_logPrx + " ServiceBusClient has been created successfully");

					_serviceBusSender = serviceBusClient.CreateSender(queueName);

					Log.Verbose(_logPrx + " ServiceBusSender has been created successfully");

					// The loop can be infinitely used, even if the ServiceBusProcessor throws an error, because
					// the client enters again at the bottom of the while loop. And calls to ReceiveMessagesAsync inside HandleAcceptedSession,
					// will restore the connection to the service.
					while (!cancellationTokenSource.IsCancellationRequested)
					{
						try
						{
							LogVerbose("Starts to accept the next session...");

							// Finished session tasks are pruned so the list only holds sessions
							// that are still running. The finally block below waits on it.
							_handleAcceptedSessionTasks.RemoveAll(c => c.IsCompleted);

							var receiver = await serviceBusClient.AcceptNextSessionAsync(queueName, cancellationToken: cancellationTokenSource.Token).ConfigureAwait(false);

							// Each session is handled on its own task, so the loop can accept the
							// next session at once.
							_handleAcceptedSessionTasks.Add(Task.Run(() => HandleAcceptedSession(receiver), cancellationTokenSource.Token));

							LogVerbose("Accepted sessionId: " + receiver.SessionId);
						}
						catch (ServiceBusException exc) when (exc.Reason == ServiceBusFailureReason.MessagingEntityNotFound)
						{
							if (LogLimiter.ShouldLog(exc, "WebServerWaitSessionLoopTheQueueIsNotFound", LogLevel.Error, 10))
							{
								Log.Error(exc, _logPrx + " The queue is not found.");
							}
							// Breaking rebuilds everything from a fresh BoxCloudID and connection
							// string, in case the queue or its credentials changed.
							break;
						}
						catch (ServiceBusException exc) when (exc.Reason == ServiceBusFailureReason.ServiceTimeout)
						{
							// This is not an error: no session became available within the try
							// timeout, so the loop simply asks again.
							Log.Verbose(_logPrx + " AcceptNextSessionAsync timed out");
							// This catch block is about not infinitely waiting for a session. The purpose is to polling in the background.
							// It should wait until AcceptNextSessionAsync timeout occures and then the call of the method is being retried.
						}
						catch (ServiceBusException exc) when (exc.Reason == ServiceBusFailureReason.ServiceCommunicationProblem)
						{
							if (LogLimiter.ShouldLog(exc, "WebServerWaitSessionLoopServiceCommunicationProblem", LogLevel.Warning, 10))
							{
								Log.Warning(_logPrx + " Service communication problem (network timeout). Retrying connection... Error: " + exc.Message);
							}
							break;
						}
						catch (UnauthorizedAccessException exc)
						{
							if (LogLimiter.ShouldLog(exc, "WebServerWaitSessionLoopUnauthorizedAccessException", LogLevel.Error, 10))
							{
								Log.Error(exc, _logPrx + " Unauthorized access exception when trying to accept the next session. SharedAccessKey or SharedAccessKeyName in the connection string could be an invalid");
							}
							break;
						}
						catch (ServiceBusException exc) when (exc.Reason == ServiceBusFailureReason.GeneralError && exc.Message.ToLowerInvariant().Contains("the connection was inactive for more than the allowed")) // Workaround for: https://github.com/Azure/azure-sdk-for-net/issues/35650
						{
							Log.Verbose(_logPrx + " The connection was inactive: " + exc.Message);
						}
						catch (Exception exc)
						{
							if (LogLimiter.ShouldLog(exc, "WebServerWaitSessionLoop", LogLevel.Error, 10))
							{
								Log.Error(exc, _logPrx + " Failed in the wait session loop.");
							}
							break;
						}
					}

				}
				catch (Exception exc)
				{
					if (LogLimiter.ShouldLog(exc, "WebServerServerStartFailed", LogLevel.Error, 10))
					{
						Log.Error(exc, _logPrx + " Server start failed.");
					}
					// Short pause so a persistent start failure does not spin the outer loop.
					await Task.Delay(500).ConfigureAwait(false);
				}
			}
			finally
			{
				try
				{
					// Gives running sessions up to 2 s to finish before the sender they reply
					// through is disposed. If cancellation is requested, Task.Delay throws, and
					// that exception is swallowed here.
					await Task.WhenAny(Task.WhenAll(_handleAcceptedSessionTasks), Task.Delay(2000, cancellationTokenSource.Token)).ConfigureAwait(false);
				}
				catch
				{ }

				if (_serviceBusSender != null)
				{
					await _serviceBusSender.DisposeAsync().ConfigureAwait(false);
				}

				if (serviceBusClient != null)
				{
					await serviceBusClient.DisposeAsync().ConfigureAwait(false);
				}
			}
		}
	}

	private async Task HandleAcceptedSession(ServiceBusSessionReceiver? receiver)
	{
		// Updated before each stage, so the error log names the stage that failed.
		var errorState = "receiving first message";
		try
		{
			if (receiver == null)
			{
				LogVerbose("Handling incoming session failed: Ignore session without session receiver.");
				return;
			}

			LogVerbose("HandleAcceptedSessionMethod: Starts receiving message from the receiver...");

			// There is no client-side time limit. The wait ends on a message, on cancellation, or
			// on the service's own timeout.
			var receivedMessage = await receiver.ReceiveMessageAsync(TimeSpan.MaxValue, _cancellationTokenSource!.Token).ConfigureAwait(false);

			errorState = "reading first message";

			if (receivedMessage == null)
			{
				LogVerbose("Handling incoming session failed: Ignore session, since no message is available.");
				return;
			}

			// Without a ReplyToSessionId there is nowhere to send the reply, so the message is
			// ignored. It is also not completed.
			if (!string.IsNullOrEmpty(receivedMessage.ReplyToSessionId))
			{
				byte[] receivedMessageBytes;

				// Multipart (trying to read remaining parts).
				if (receivedMessage.ApplicationProperties.TryGetValue("MessagesCount", out var messagesCountObject))
				{
					errorState = "receiving multipart messages";

					LogVerbose($"HandleAcceptedSessionMethod: Multipart message received, messages count: {messagesCountObject}");

					var messagesList = new List<ServiceBusReceivedMessage>()
					{
						receivedMessage
					};

					// The cast throws unless the property is an int. The count is bounded to 1..84
					// so a bogus value cannot queue an unbounded number of receives.
					var messagesCount = (int)messagesCountObject;
					if (messagesCount < 1 || messagesCount > _maxMultipartMessagesCount)
					{
						throw new InvalidDataException($"Invalid multipart messages count: {messagesCount}");
					}

					var receiveMessageTasks = new List<Task<ServiceBusReceivedMessage>>();

					// The first chunk is already in hand, so only messagesCount - 1 more are
					// requested, all concurrently.
					for (var index = 0; index < messagesCount - 1; index++)
					{
						if (_cancellationTokenSource.Token.IsCancellationRequested)
						{
							throw new TaskCanceledException();
						}

						// Receives an integer amount of single messages at the same time.
						receiveMessageTasks.Add(receiver.ReceiveMessageAsync(TimeSpan.MaxValue, _cancellationTokenSource.Token));
					}

					await Task.WhenAll(receiveMessageTasks).ConfigureAwait(false);

					errorState = "grouping multipart message bytes";

					messagesList.AddRange(receiveMessageTasks.Select(c => c.Result));

					// Sort available messages by order.
					messagesList = messagesList.OrderBy(c => (int)c.ApplicationProperties["MessageOrder"]).ToList();

					// Get bytes list.
					var messagesBytesList = messagesList.Select(c => c.Body.ToArray()).ToList();

					// Build one big byte array.
					IEnumerable<byte> byteArray = messagesBytesList[0];
					for (var index = 1; index < messagesBytesList.Count; ++index)
					{
						byteArray = byteArray.Concat(messagesBytesList[index]);
					}

					receivedMessageBytes = byteArray.ToArray();

					// Application properties for the handler come from the chunk that carries
					// ActionName, since it may not be the first by order.
					receivedMessage = messagesList.FirstOrDefault(m => m.ApplicationProperties.ContainsKey("ActionName")) ?? messagesList[0];

					// Chunks are completed only after all of them were received and joined. A
					// failure before this point leaves them uncompleted on the queue.
					foreach (var message in messagesList)
					{
						await receiver.CompleteMessageAsync(message, _cancellationTokenSource.Token).ConfigureAwait(false);
					}

					LogVerbose($"HandleAcceptedSessionMethod: Multipart message reading succeed, combined Bytes length: {receivedMessageBytes.Length}");
				}
				else // Single message.
				{
					await receiver.CompleteMessageAsync(receivedMessage, _cancellationTokenSource.Token).ConfigureAwait(false);
					receivedMessageBytes = receivedMessage.Body.ToArray();
				}

				errorState = "extracting message content";

				var receivedMessageString = Encoding.UTF8.GetString(receivedMessageBytes);

				errorState = "handling received message";

				LogVerbose("HandleAcceptedSessionMethod: Received SessionId: " + receivedMessage.SessionId);

				var (messageToSend, followUpAction) = await _handleReceivedMessageAction(
					receivedMessageString,
					receivedMessage.ApplicationProperties,
					_cancellationTokenSource.Token).ConfigureAwait(false);

				errorState = "sending result message";

				// The reply is sent before the follow-up action, so the caller gets its answer
				// even if the follow-up fails.
				await SendMessageAsync(messageToSend, receivedMessage.ReplyToSessionId).ConfigureAwait(false);

				LogVerbose("HandleAcceptedSessionMethod: Successfully handled sessionId: " + receivedMessage.SessionId);

				if (followUpAction is not null)
				{
					errorState = "invoking internal follow up action";

					LogVerbose("HandleAcceptedSessionMethod: Message broker response follow up action invoked.");

					await followUpAction().ConfigureAwait(false);
				}
			}
			else
			{
				LogVerbose("Handling incoming session failed: Received a message without the ReplyToSessionId");
			}
		}
		catch (Exception exc)
		{
			Log.Error(exc, _logPrx + " Handling incoming session failed: Failed the accept session handler when " + errorState);
		}
		finally
		{
			if (receiver is not null)
			{
				await receiver.DisposeAsync().ConfigureAwait(false);
			}
		}
	}

	private async Task SendMessageAsync(string messageToSend, string replyToSessionId)
	{
		var messageBytes = Encoding.UTF8.GetBytes(messageToSend);

		var messages = new List<ServiceBusMessage>();

		// Only payloads strictly between 252144 and 20971520 bytes are chunked. Anything else,
		// including an empty reply or one of 20971520 bytes or more, goes out as a single message.
		if (messageBytes.Length > 252144 && messageBytes.Length < 20971520)
		{
			// Create max size byte array.
			byte[] batchBytes = new byte[252144];
			var batchByteIndex = 0;

			for (var index = 0; index < messageBytes.Length; ++index)
			{
				batchBytes[batchByteIndex] = messageBytes[index];

				// A chunk is closed when its buffer is full at index 252143 or the last input byte
				// has been copied. For example, 600000 bytes give chunks of 252144, 252144 and
				// 95712 bytes.
				if (batchByteIndex == 252143 || index == messageBytes.Length - 1)
				{
					// Create the current message.

					var batchMessage = new ServiceBusMessage(new BinaryData(batchBytes))
					{
						SessionId = replyToSessionId,
					};

					messages.Add(batchMessage);

					// Get the remaining bytes.

					var remainingBytes = messageBytes.Length - (messages.Count * 252144);
					if (remainingBytes <= 0)
					{
						break;
					}

					// Also fill the remaining bytes in a new batchBytes.

					batchBytes = new byte[remainingBytes > 252144 ? 252144 : remainingBytes];
					// Set to -1 because the increment below makes it 0 for the first byte of the
					// new chunk.
					batchByteIndex = -1;
				}

				++batchByteIndex;
			}

			// Add counting information, so the server know when to stop waiting for further message chunks.
			foreach (var message in messages)
			{
				// The receiver reads MessagesCount from whichever chunk arrives first, and sorts
				// by MessageOrder. Both must be ints, because the receiver casts them with (int).
				message.ApplicationProperties.Add("MessagesCount", messages.Count);
				message.ApplicationProperties.Add("MessageOrder", messages.IndexOf(message));
			}
		}
		else
		{
			var singlMessage = new ServiceBusMessage(new BinaryData(messageBytes))
			{
				SessionId = replyToSessionId,
			};

			messages.Add(singlMessage);
		}

		// Max batch size can be 256.
		// Normally 252*1024 KB blocks for a 64MB queue size. We need to receive more to get up to 20MB for images.

		var sendMessageTasks = new List<Task>();

		foreach (var message in messages)
		{
			// All chunks are sent concurrently. The receiver restores the order from MessageOrder,
			// not from arrival order.
			sendMessageTasks.Add(_serviceBusSender!.SendMessageAsync(message, _cancellationTokenSource!.Token));
		}

		await Task.WhenAll(sendMessageTasks).ConfigureAwait(false);
	}

	/// <summary>
	/// Calls the <paramref name="func"/> until it does not throw any error. The delay between calls grows with each try up to <paramref name="maxWaitSeconds"/>.
	/// </summary>
	/// <typeparam name="T">The type returned by the <paramref name="func"/>.</typeparam>
	/// <param name="func">The function.</param>
	/// <param name="action">The action to call, if the <paramref name="func"/> fails. Contains the last exception and count of tries.</param>
	/// <param name="maxWaitSeconds">The time in seconds to re-try at the most.</param>
	/// <returns>The result of the function.</returns>
	private async Task<T> RetryUntilResultAsync<T>(Func<Task<T>> func, Action<Exception, int> action, int maxWaitSeconds = 15, bool skipDuplicateLogs = false)
	{
		T result = default!;
		var triesCounter = 1;
		(Type type, string message) lastException = (null!, null!);

		// A result equal to default(T), such as a null string, counts as a failure and is retried.
		// On cancellation the loop ends and default is returned, so callers can receive null.
		while (Equals(result, default(T)) && !_cancellationTokenSource!.IsCancellationRequested)
		{
			try
			{
				result = await func();
			}
			catch (Exception exc)
			{
				result = default!;
				var exception = (exc.GetType(), exc.Message);

				// With triesCounter starting at 1, the callback runs on tries 4, 8, 12 and so on.
				// With skipDuplicateLogs it is also skipped when the type and message match the
				// last reported failure.
				if (triesCounter % 4 == 0) // Only report every fourth failed attempt.
				{
					if (!skipDuplicateLogs || lastException.type != exception.Item1 || lastException.message != exception.Item2)
					{
						action(exc, triesCounter);
					}

					lastException = exception!;
				}

				// The wait grows by one second per try and is capped at maxWaitSeconds: 1 s, 2 s,
				// ... then 15 s from the fifth try onward with the default.
				await Task.Delay(TimeSpan.FromSeconds(Math.Min(triesCounter, maxWaitSeconds))).ConfigureAwait(false);
			}
			finally
			{
				++triesCounter;
			}
		}

		return result;
	}

	private async Task<string> GetQueueConnectionStringFromHubAsync(string queueName)
	{
		var hubUrl = await _getCloudHubUrl().ConfigureAwait(false);

		LogVerbose("Url for getting connection string: " + hubUrl);

		using var requestMessage = new HttpRequestMessage()
		{
			Method = HttpMethod.Post,
			RequestUri = new Uri(hubUrl),
			Content = new StringContent(
				System.Text.Json.JsonSerializer.Serialize(
					new ConnectionStringRequestModel
					{
						BoxCloudID = queueName,
					}),
				Encoding.UTF8,
				"application/json")
		};

		requestMessage.Headers.Add("XApiKey", "<API_KEY>");

		var httpClient = await ProxyHttpClientManager.Instance.GetClientAsync().ConfigureAwait(false);

		using var httpResponse = await httpClient.SendAsync(requestMessage, _cancellationTokenSource!.Token).ConfigureAwait(false);

		LogVerbose($"Response status code: {httpResponse.StatusCode}");

		if (!httpResponse.IsSuccessStatusCode)
		{
			// This throws an exception with the error title and data as status code.
			var errorResponseString = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
			// If the body is not JSON with an "errors" array, the parse is abandoned and the raw
			// body is used as the message.
			var errorMessage = errorResponseString;

			try
			{
				var errorResponseObject = JObject.Parse(errorMessage);

				// Get the errors object
				// Write error messages to the log 
				var errorMessages = (JArray)errorResponseObject["errors"]!;
				errorMessage = string.Join(Environment.NewLine, errorMessages.Select(err => err.ToString()));
			}
			catch (Exception)
			{ }

			LogError("Response error message: " + errorMessage);

			if (errorMessage.IsNotNullOrWhiteSpace())
			{
				throw new HttpRequestException("Response error message: " + errorMessage)
				{
					Data =
					{
						{ "StatusCode", httpResponse.StatusCode },
					}
				};
			}
		}

		// Reached with a failing status only when the error body was blank. This then throws the
		// standard status exception.
		httpResponse.EnsureSuccessStatusCode();

		var resultJsonString = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
		var result = System.Text.Json.JsonSerializer.Deserialize<ConnectionStringResponseModel>(resultJsonString)!;

		// A success status can still carry errors in the body. These are treated as a failure so
		// the caller retries.
		if (result!.Errors?.Length > 0)
		{
			throw new HttpRequestException(string.Join(Environment.NewLine, result.Errors));
		}

		if (LogLimiter.ShouldLog(null, "QueueConnectionStringHasBeenRetrieved", LogLevel.Info, 10))
		{
			Log.Info(_logPrx + " Queue connection string has been retrieved from the Hub server: " + hubUrl);
		}

		return result.Data!.QueueConnectionString;
	}

	private static void LogVerbose(string message)
	{
		// Verbose and error output here depends on an environment switch, so these logs may be
		// silent.
		if (EnvironmentService.GetMessageBrokerListenerLogState())
		{
			Log.Verbose(_logPrx + " " + message);
		}
	}

	private static void LogError(string message)
	{
		if (EnvironmentService.GetMessageBrokerListenerLogState())
		{
			Log.Error(_logPrx + " " + message);
		}
	}

	/// <summary>
	/// Stops the server.
	/// </summary>
	public async Task StopAsync()
	{
		Log.Info(_logPrx + " Stopping server...");

		// Cancel first, so the accept loop, pending receives and retry loops all stop before
		// resources are disposed.
		_cancellationTokenSource?.Cancel();

		if (_serviceBusSender is not null)
		{
			await _serviceBusSender.DisposeAsync().ConfigureAwait(false);
		}

		try
		{
			// Task.Dispose throws for tasks that have not completed. That case is logged and then
			// ignored.
			_handleAcceptedSessionTasks.ForEach(t => t.Dispose());
		}
		catch (Exception exc)
		{
			Log.Verbose("Could not dispose active cloud connection session tasks.\r\n" + exc.ToString());
		}

		_handleAcceptedSessionTasks?.Clear();

		Log.Info(_logPrx + " Server stopped...");
	}

	/// <inheritdoc />
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <inheritdoc />
	public async ValueTask DisposeAsync()
	{
		await DisposeAsyncCore().ConfigureAwait(false);

		Dispose(false);
		GC.SuppressFinalize(this);
	}

	/// <inheritdoc />
	public virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			if (_serviceBusSender is IDisposable serviceBusSenderDisposable)
			{
				serviceBusSenderDisposable.Dispose();
				// Cleared so a later dispose or stop does not touch the sender again.
				_serviceBusSender = null;
			}

			_cancellationTokenSource?.Dispose();
			_cancellationTokenSource = null;
		}
	}

	/// <summary>Performs the asynchronous clean-up of the managed resources currently being used.</summary>
	/// <returns>A value task that represents the asynchronous dispose operation.</returns>
	protected virtual async ValueTask DisposeAsyncCore()
	{
		if (_serviceBusSender is not null)
		{
			await _serviceBusSender.DisposeAsync().ConfigureAwait(false);
		}

		_serviceBusSender = null;

		// CancellationTokenSource is normally not IAsyncDisposable, so the synchronous Dispose
		// branch is the one usually taken.
		if (_cancellationTokenSource is IAsyncDisposable cancellationTokenSourceAsyncDisposable)
		{
			await cancellationTokenSourceAsyncDisposable.DisposeAsync().ConfigureAwait(false);
		}
		else
		{
			_cancellationTokenSource?.Dispose();
		}

		_cancellationTokenSource = null;
	}
}
