/*
 * Links an Azure IoT Hub device connection to a list data element whose rows are the latest
 * messages received from the hub. Setup checks the configuration, registers scripts, opens a
 * DeviceClient over MQTT, installs a handler for each configured direct method and starts a
 * background loop. Each loop pass first sends the events that SendEvent queued under _sync. It
 * then waits up to one second for a message, completes it, appends a Timestamp/Topic/Message row
 * trimmed to QueueSize and runs the optional message script. Direct method calls run their script
 * and answer with its JSON result, and all hub calls go through a retry helper that retries only
 * errors whose message mentions retry.
 */
using Microsoft.Azure.Devices.Client;

using Newtonsoft.Json.Linq;

using Obdenix.Common;
using Obdenix.Common.Core.ThreadHandling;
using Obdenix.Common.Logging;
using Obdenix.Runtime.Scripting;

using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
	public class AzureIoTHubListElement : ListElement
	{
		/// <summary>
		/// Guards _sendEventQueue, which SendEvent fills from callers' threads and the receive loop
		/// drains.
		/// </summary>
		private readonly object _sync = new object();
		/// <summary>
		/// Held by Receive and by DirectMethodCallback around their dispatcher calls.
		/// </summary>
		private readonly AsyncLock _lock = new AsyncLock();
		/// <summary>
		/// Set only after setup completes; while it is false SendEvent refuses to queue, so events
		/// sent before setup or after a failed setup are logged and dropped.
		/// </summary>
		private Boolean _initialized;
		private String _scriptFuncName;
		private DeviceClient _client;
		private Task _receiveTask;
		/// <summary>
		/// Cancelled by cleanup; the loop reads its token at the top of each pass and after each
		/// receive.
		/// </summary>
		private CancellationTokenSource _cts;
		private Queue<Message> _sendEventQueue;

		public String ConnectionString
		{
			get; set;
		}

		/// <summary>
		/// Maximum number of rows kept in Items; setup replaces values below 1 with 15.
		/// </summary>
		public Int32 QueueSize
		{
			get; set;
		}

		public String Script
		{
			get; set;
		}

		public AzureIoTHubListElementDirectMethodCollection DirectMethods
		{
			get; set;
		}

		/// <summary>
		/// Setup override for data bank.
		/// </summary>
		protected override async Task SetupOverrideAsync()
		{
			await base.SetupOverrideAsync();

			try
			{
				this.Validate();

				if (this.QueueSize < 1)
				{
					this.QueueSize = 15;
				}

				if (this.Script.IsNotNullOrEmpty())
				{
					// Registers the message script as a function taking one message argument; the
					// loop later evaluates the returned function name.
					var scriptFuncName = await ScriptHelper.AddScriptForDataElement(this.GetType().Name, this.Name, new String[] { "message" }, this.Script);
					this._scriptFuncName = scriptFuncName;
				}

				this._sendEventQueue = new Queue<Message>();

				// The client must exist before direct methods are registered, because each handler
				// is installed on it.
				this._client = DeviceClient.CreateFromConnectionString(this.ConnectionString, TransportType.Mqtt);
				this._client.OperationTimeoutInMilliseconds = 4000;
				// An open failure is logged and setup goes on, as the receive loop keeps trying until
				// the hub answers.
				try
				{
					await this._client.OpenAsync();
				}
				catch (Exception openException)
				{
					Common.Logging.Log.Error(openException);
				}

				#region Register Direct Methods

				// index counts only methods that have a script, so their script functions get the
				// suffixes 1, 2, ... in order; a handler is still registered for every method, and
				// the method object is passed as user context so the callback can find its script.
				if ((this.DirectMethods?.Count ?? 0) > 0)
				{
					var index = 1;
					foreach (var directMethod in this.DirectMethods)
					{
						if (directMethod.Script.IsNotNullOrEmpty())
						{
							var scriptFuncName = await ScriptHelper.AddScriptForDataElement(this.GetType().Name, this.Name, (index++).ToString(), new String[] { "payload" }, directMethod.Script);
							directMethod.ScriptFuncName = scriptFuncName;
						}

						await this.ExecuteWithRetryPolicyAsync(() => this._client.SetMethodHandlerAsync(directMethod.Name, this.DirectMethodCallback, directMethod),
							() => Common.Logging.Log.Error($"Unable to setup method handler for direct method '{directMethod.Name}' for Azure IoT Hub data source."));
					}
				}

				#endregion Register Direct Methods

				// _cts is created before the loop starts so the token it reads is not null;
				// _initialized is set last, so SendEvent accepts events only once the loop has
				// been started.
				this._cts = new CancellationTokenSource();
				this._receiveTask = Task.Run(() => this.Receive(this._cts.Token));

				this._initialized = true;
			}
			catch (Exception e)
			{
				// On any setup failure the client is closed on a best-effort basis, the element
				// stays uninitialized and the original exception is rethrown to the caller.
				try
				{
					if (this._client != null)
					{
						await this._client.CloseAsync();
					}
				}
				catch
				{
					// no-op
				}

				this._initialized = false;
				throw;
			}
		}

		/// <summary>
		/// Cleaup override for data bank.
		/// </summary>
		protected override async Task CleanupOverrideAsync()
		{
			await base.CleanupOverrideAsync();

			#region Closing Client

			if (this._client != null)
			{
				await this._client.CloseAsync();
			}

			#endregion Closing Client

			#region Closing Receive Task

			if (this._receiveTask != null)
			{
				// Cancelling only sets the token; the loop stops at its next cancellation check.
				this._cts.Cancel();
			}

			#endregion Closing Receive Task
		}

		/// <summary>
		/// Schedules the long-running loop on the dispatcher at high priority without awaiting it;
		/// the loop runs until cancellation or until an exception escapes, which is logged and ends
		/// the loop.
		/// </summary>
		protected async Task Receive(CancellationToken cancellationToken)
		{
			using (await this._lock.LockAsync())
			{
				DispatcherHelper.RunAsyncWithHighPriorityAsync(async () =>
				{
					try
					{
						while (true)
						{
							if (cancellationToken.IsCancellationRequested)
							{
								Common.Logging.Log.Verbose(LogMessagesHelper.VerboseObject(nameof(this.Receive), this, "CancellationRequested"));
								break;
							}

							#region Send Events

							// Queued events are copied out under _sync and sent outside the lock,
							// so SendEvent callers never wait on hub calls; events queued during a
							// receive wait go out at the start of the next pass.
							var events = new List<Message>();
							lock (this._sync)
							{
								while (this._sendEventQueue.Count > 0)
								{
									events.Add(this._sendEventQueue.Dequeue());
								}
							}

							foreach (var sendEvent in events)
							{
								// After three retry errors the helper logs and returns normally,
								// so that event is skipped and the next one is sent.
								await this.ExecuteWithRetryPolicyAsync(() => this._client.SendEventAsync(sendEvent), () => Common.Logging.Log.Error($"Unable to send event via Azure IoT Hub list with name '{this.Name}'."));
							}

							#endregion Send Events

							#region Receive event

							Message messageData = null;
							// Retries without limit every 200 ms until the receive call returns or
							// cancellation is requested; a null result (timeout) just starts the next pass.
							while (true)
							{
								try
								{
									messageData = await this.ExecuteWithRetryPolicyAsync(() => this._client.ReceiveAsync(TimeSpan.FromMilliseconds(1000)), () => Common.Logging.Log.Error($"Unable to receive messages from Azure IoT Hub list with name '{this.Name}'."));
									break;
								}
								catch (Exception e1)
								{
									_ = e1;
									if (cancellationToken.IsCancellationRequested)
									{
										break;
									}
									await Task.Delay(200);
									continue;
								}
							}
							// A null result means the one-second wait ended empty, the retries ran
							// out, or cancellation broke the wait; the next pass checks
							// cancellation again.
							if (messageData == null)
							{
								continue;
							}

							#endregion Receive event

							if (cancellationToken.IsCancellationRequested)
							{
								Common.Logging.Log.Verbose(LogMessagesHelper.VerboseObject(nameof(this.Receive), this, "CancellationRequested"));
								break;
							}

							// Local time in year, month and day, a dash, then hours, minutes,
							// seconds and milliseconds.
							var timestamp = DateTime.Now.ToString("yyyyMMdd-HHmmss.fff");
							// The payload is decoded as UTF-8.
							var message = Encoding.UTF8.GetString(messageData.GetBytes());

							#region Complete Message

							// Completion uses the retry policy; an error it does not retry is logged
							// and ends the attempt. The message is acknowledged before it is stored or scripted.
							while (true)
							{
								try
								{
									await this.ExecuteWithRetryPolicyAsync(() => this._client.CompleteAsync(messageData), () => Common.Logging.Log.Error($"Unable to complete message event via Azure IoT Hub list with name '{this.Name}'."));
									break;
								}
								catch (Exception e2)
								{
									Common.Logging.Log.Error(e2);
									break;
								}
							}

							#endregion Complete Message

							#region Dispatch Data

							var handled = false;

							#region List Element

							{
								// Keeps the newest QueueSize - 1 rows in their order and then adds
								// the new row, so the list holds at most QueueSize rows. With
								// QueueSize 15 and 20 rows, drc starts at 14, rows 6 to 19 are
								// kept and the new row makes 15; with QueueSize 1, drc is 0 and no
								// old row is kept.
								List<ObjectElement> removed = new List<ObjectElement>();
								var n = this.Items.Count;
								var drc = this.QueueSize - 1;
								while (n > 0 && drc > 0)
								{
									drc--;
									removed.Insert(0, this.Items[--n]);
								}
								this.Items.Clear();
								foreach (var remove in removed)
								{
									this.Items.Add(remove);
								}

								var objectElement = new ObjectElement();
								// Columns must define Timestamp, Topic and Message; Topic is the
								// message's To value, or empty when that is absent.
								objectElement.Add(this.Columns["Timestamp"].CreateProperty(timestamp));
								objectElement.Add(this.Columns["Topic"].CreateProperty(messageData.To ?? String.Empty));
								objectElement.Add(this.Columns["Message"].CreateProperty(message));
								this.Items.Add(objectElement);
							}

							#endregion List Element

							#region Script Element

							if (this.Script.IsNotNullOrEmpty())
							{
								RuntimeApplication.Current.CheckAccess(RA.Data);
								var data = RuntimeApplication.Current.Data;

								var context = new Scripting.AzureIoTHubMessageContext(timestamp, messageData.To ?? String.Empty, message);
								// The script gets the timestamp, topic and decoded text wrapped in
								// a user-data object; ConfigureAwait(true) resumes on the captured
								// context.
								await ScriptHelper.EvalFuncAsync(this._scriptFuncName, new Scripting.AzureIoTHubMessageUserData(context)).ConfigureAwait(true);
								handled = true;
							}

							#endregion Script Element

							// Update runs only when a script ran, so without a script the rows
							// change but Update is not called.
							if (handled)
							{
								this.Update();
							}

							#endregion Dispatch Data
						}
					}
					catch (Exception e)
					{
						Common.Logging.Log.Error(e);
					}
				});
			}
		}

		/// <summary>
		/// Runs the method's script on the dispatcher and turns its outcome into a hub response. No
		/// result gives 200 with no body, and a JSON result gives 200 with that text as UTF-8. A
		/// non-JSON result, a user context that is not a direct method, or any exception gives 500.
		/// </summary>
		protected async Task<MethodResponse> DirectMethodCallback(MethodRequest methodRequest, Object userContext)
		{
			using (await this._lock.LockAsync())
			{
				MethodResponse responseTask = null;
				await DispatcherHelper.RunAsyncWithHighPriorityAsync(async () =>
				{
					try
					{
						var directMethod = userContext as AzureIoTHubListElementDirectMethod;
						Common.Logging.Log.Verbose(LogMessagesHelper.VerboseObject(nameof(this.DirectMethodCallback), this, $"Name={directMethod?.Name ?? "?"}"));

						RuntimeApplication.Current.CheckAccess(RA.Data);
						var data = RuntimeApplication.Current.Data;

						var context = new Scripting.AzureIoTHubDirectMethodContext(methodRequest.DataAsJson);
						var result = await ScriptHelper.EvalFuncAsync(directMethod.ScriptFuncName, true, null, true, new Scripting.AzureIoTHubDirectMethodUserData(context)).ConfigureAwait(true);

						if (result != null)
						{
							// A result that is not a string is converted with ToString before the
							// JSON check.
							var resultAsString = result as String ?? result.ToString();
							if (resultAsString.IsJsonFormat())
							{
								responseTask = new MethodResponse(Encoding.UTF8.GetBytes(resultAsString), 200);
							}
							else
							{
								Common.Logging.Log.Error(LogMessagesHelper.ErrorObject(nameof(this.DirectMethodCallback), this, "ResultNotInJsonFormat"));
							}
						}
						else
						{
							responseTask = new MethodResponse(200);
						}
					}
					catch (Exception e1)
					{
						Log.Error(e1);
					}

					if (responseTask == null)
					{
						responseTask = new MethodResponse(500);
					}
				});

				return responseTask;
			}
		}

		/// <summary>
		/// Only the connection string is checked; if it is missing, setup stops before any client
		/// is created.
		/// </summary>
		protected void Validate()
		{
			if (this.ConnectionString.IsNullOrEmpty())
			{
				throw new InvalidOperationException("ConnectionString is not defined for Azure IoT Hub data source.");
			}
		}

		/// <summary>
		/// Script comes from an attribute and the rest from child elements matched by exact local
		/// name; unknown children are ignored, and a repeated child overwrites the earlier value.
		/// </summary>
		public override void LoadDataFromXml(XElement element)
		{
			base.LoadDataFromXml(element);

			this.Script = element.AttributeValueOrDefault("Script");

			foreach (var child in element.Elements())
			{
				if (child.Name.LocalName.Equals("ConnectionString", StringComparison.Ordinal))
				{
					this.ConnectionString = child?.Value;
				}
				else if (child.Name.LocalName.Equals("QueueSize", StringComparison.Ordinal))
				{
					// 15 is passed to AsInteger as its default; setup also maps values below 1 to
					// 15.
					this.QueueSize = (child?.Value ?? String.Empty).AsInteger(15);
				}
				else if (child.Name.LocalName.Equals("DirectMethods", StringComparison.Ordinal))
				{
					this.DirectMethods = AzureIoTHubListElementDirectMethodCollection.FromXml(child);
				}
			}
		}

		public new static AzureIoTHubListElement FromXml(XElement element)
		{
			// Creates an empty instance and passes it, with the tag AzureIoTHubList, to the shared
			// DataElement loader.
			return DataElement.FromXml(new AzureIoTHubListElement(), element, "AzureIoTHubList");
		}

		public void SendEvent(String message)
		{
			// A null message is sent with an empty body.
			this.SendEvent(new Message(Encoding.UTF8.GetBytes(message ?? String.Empty)));
		}

		public void SendEvent(String message, IDictionary<String, String> messageProperties)
		{
			var envelope = new Message(Encoding.UTF8.GetBytes(message ?? String.Empty));

			// A null dictionary adds no properties.
			foreach (var messageProperty in messageProperties ?? new Dictionary<String, String>())
			{
				envelope.Properties.Add(messageProperty);
			}

			this.SendEvent(envelope);
		}

		/// <summary>
		/// Only queues the message; the receive loop sends it later. Errors, including a call
		/// before setup, are logged rather than thrown, so callers get no failure signal.
		/// </summary>
		public void SendEvent(Message envelope)
		{
			try
			{
				if (!this._initialized)
				{
					throw new InvalidOperationException("Data source not initialized.");
				}

				envelope.ThrowIfNull(nameof(envelope));
				// An empty MessageId is replaced with a new GUID, so every queued event has an id.
				if (envelope.MessageId.IsNullOrWhiteSpace())
				{
					envelope.MessageId = Guid.NewGuid().ToString();
				}

				lock (this._sync)
				{
					this._sendEventQueue.Enqueue(envelope);
				}
			}
			catch (Exception e)
			{
				Common.Logging.Log.Error(e);
			}
		}

		private Task ExecuteWithRetryPolicyAsync(Func<Task> function)
		{
			return this.ExecuteWithRetryPolicyAsync(function, null);
		}

		/// <summary>
		/// Makes up to three attempts. After an exception whose message contains "retry" it waits
		/// 100, 200 and then 300 ms; any other exception is rethrown at once. After the third retry
		/// error, retry is -1, the failure action (or a generic log) runs, and the call returns
		/// normally instead of throwing.
		/// </summary>
		private async Task ExecuteWithRetryPolicyAsync(Func<Task> function, Action failureAction)
		{
			if (function != null)
			{
				int retry = 2;

				while (retry >= 0)
				{
					try
					{
						await function.Invoke();
						break;
					}
					catch (Exception e1)
					{
						if (e1.Message.Contains("retry"))
						{
							await Task.Delay(100 * (3-retry));
							--retry;
							continue;
						}
						else
						{
							throw; // rethrow exception
						}
					}
				}

				if (retry < 0)
				{
					if (failureAction == null)
					{
						Common.Logging.Log.Error("Unable to execute method on Azure IoT Hub.");
					}
					else
					{
						failureAction();
					}
				}
			}
		}

		private Task<T> ExecuteWithRetryPolicyAsync<T>(Func<Task<T>> function)
		{
			return this.ExecuteWithRetryPolicyAsync(function, null);
		}

		/// <summary>
		/// Uses the same policy as the non-generic overload but returns the function's result; when
		/// the retries run out it returns default, which is null for Message, and the receive loop
		/// treats that like a timeout.
		/// </summary>
		private async Task<T> ExecuteWithRetryPolicyAsync<T>(Func<Task<T>> function, Action failureAction)
		{
			if (function != null)
			{
				int retry = 2;

				while (retry >= 0)
				{
					try
					{
						return await function.Invoke();
					}
					catch (Exception e1)
					{
						if (e1.Message.Contains("retry"))
						{
							await Task.Delay(100 * (3-retry));
							--retry;
							continue;
						}
						else
						{
							throw; // rethrow exception
						}
					}
				}

				if (retry < 0)
				{
					if (failureAction == null)
					{
						Common.Logging.Log.Error("Unable to execute method on Azure IoT Hub.");
					}
					else
					{
						failureAction();
					}
				}
			}

			return default;
		}
	}
}
