using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Common.Core.DataClients;
using Obdenix.Common.Core.DataClients.ObdenixEdge;
using Obdenix.Common.Logging;
using Newtonsoft.Json.Linq;

namespace Obdenix.Runtime
{
	/// <summary>
	/// One TCP connection to an Edge device. Every state change goes through OnConnecting,
	/// OnConnected or OnConnectionClosed. Incoming data is read on a background task that Run
	/// starts.
	/// </summary>
	public class ObdenixEdgeConnection : IDisposable
	{
		private TcpClient _client;
		private StreamWriter _writer;
		private StreamReader _reader;
		private CancellationToken _ct;
		private readonly int _recvTimeout = 5000;
		private readonly int _port;
		/// <summary>
		/// Counts null reads in a row. Ten in a row end the read loop; any non-null line resets it.
		/// </summary>
		private int _nullcounter = 0;
		/// <summary>
		/// Set by OnConnected so that the first parsed message after a connect is forwarded even if
		/// it reports no changed fields.
		/// </summary>
		private bool _init = false;

		public event EventHandler<NewEdgeDataEventArgs> NewEdgeData;

		public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

		public ConnectionState ConnectionState { get; private set; }

		public ObdenixEdgeConnectionTypes ConnectionType { get; private set; }

		public ObdenixEdgeDevice Device { get; }

		public ObdenixEdgeConnection(ObdenixEdgeDevice device, CancellationToken token)
		{
			_ct = token;
			_port = device.Port ?? Constants.EdgeDataPort;
			Device = device;
			_nullcounter = 0;
			ConnectionState = ConnectionState.Disconnected;
			ConnectionType = ObdenixEdgeConnectionTypes.Unknown;
		}

		/// <summary>
		/// Tries to connect to a Obdenix Edge device via TCP/IP. Uses ConnectTcpAsync to detect if connection is established.
		/// </summary>
		/// <param name="cancellationToken">CancellationToken to cancel connecting.</param>
		/// <returns>System.Threading.Tasks.Task including the connection result (if connection is established or not). Result is true if connection is established an false if connection could not be established.</returns>
		public async Task<bool> ConnectAsync(CancellationToken cancellationToken)
		{
			var connected = false;

			OnConnecting();
			ConnectionType = ObdenixEdgeConnectionTypes.Unknown;

			var errorMessage = string.Empty;

			try
			{
				connected = await ConnectTcpAsync(cancellationToken)
					.ConfigureAwait(false);
			}
			catch (EdgeDeviceUnauthorizedException)
			{
				// Wird für den PlayerRetry weitergereicht
				OnConnectionClosed();
				throw;
			}
			catch (Exception e)
			{
				// Any other failure is only logged, and the method returns false.
				errorMessage = e.ToString();
			}

			if (connected)
			{
				ConnectionType = ObdenixEdgeConnectionTypes.Tcp;
				OnConnected();
			}
			else
			{
				Log.Error(errorMessage);
				OnConnectionClosed();
			}

			return connected;
		}

		/// <summary>
		/// Establishes a connection to a Obdenix Edge V1 via TcpClient.
		/// </summary>
		/// <returns>System.Threading.Tasks.Task including if the connection attempt was successfull.</returns>
		private async Task<bool> ConnectTcpAsync(CancellationToken cancellationToken)
		{
			bool canConnect;

			// Edge1 devices are reached by Identifier directly. Other types must resolve their
			// hostname first, and a failed resolution returns false without opening a socket.
			if (Device.EdgeType == ObdenixEdgeType.Edge1)
			{
				canConnect = true;
			}
			else
			{
				canConnect = await Device.ResolveHostnameAsync().ConfigureAwait(false);
			}

			if (canConnect == false)
			{
				return false;
			}

			if (string.IsNullOrEmpty(Device.Identifier))
			{
				return false;
			}

			// Every attempt gets a new TcpClient, because a closed or disposed TcpClient cannot
			// connect again.
			if (_client == null)
			{
				// Erstelle einen neuen TcpClient mit Default-Einstellungen
				_client = new TcpClient();
			}
			else
			{
				// Verwerfe den bestehenden TcpClient und erstelle einen Neuen
				_client.Dispose();
				_client = new TcpClient();
			}

			cancellationToken.ThrowIfCancellationRequested();

			// ConnectAsync here takes no token. Closing the client on cancellation is what aborts
			// a pending connect.
			using (var registrationToken = cancellationToken.Register(() => { _client.Close(); }))
			{
				try
				{
					cancellationToken.ThrowIfCancellationRequested();
					await _client.ConnectAsync(Device.Identifier, _port).ConfigureAwait(false);
				}
				catch (NullReferenceException)
				when (cancellationToken.IsCancellationRequested)
				{
					// Aktuell kann der Aufruf von _client.Close in einer internen NullReferenceException enden,
					// bzw. innerhalb von .NET wird dann ein Aufruf mit nicht gesetztem Wert gemacht (wird als
					// Fehler im Log abgelegt) kann aber ignoriert werden.
					Log.Info($"Connecting to Obdenix Edge {Device.EdgeId} ({Device.Identifier}) was canceled.");
					cancellationToken.ThrowIfCancellationRequested();
				}
			}

			//Stream erstellen (für die Authentifizierung zuerst noetig)
			if (_writer != null)
			{
				_writer.Dispose();
			}

			if (_reader != null)
			{
				_reader.Dispose();
			}

			// Reader and writer wrap the same network stream. Disposing either one closes it,
			// which is why the old pair is dropped before new ones are made.
			_writer = new StreamWriter(_client.GetStream());
			_reader = new StreamReader(_client.GetStream());

			// Verbindung muss autorisiert werden (ohne eine Antwort wird die Verbindung nach 3 Sekunden geschlossen)
			await WriteDataAsync(CryptoHelper.StringToBase64(Device.Username + ":" + Device.Password)).ConfigureAwait(false);

			var reply = await _reader.ReadLineAsync().ConfigureAwait(false);

			// Any reply other than "Authorized", ignoring case, counts as a denial.
			if (reply.Equals("Authorized", StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}

			// The socket is released before the exception leaves, so a failed login leaves no open
			// connection.
			_client.Dispose();
			throw new EdgeDeviceUnauthorizedException($"Access to Obdenix Edge {Device.EdgeId} ({Device.Identifier}) denied. Please check your credentials.");
		}

		/// <summary>
		/// Runs handle connection handler in a async task.
		/// </summary>
		/// <exception cref="Exception">Thrown due to missing connection.</exception>
		public void Run()
		{
			// Call only after ConnectAsync has returned true.
			if (ConnectionState != ConnectionState.Connected)
			{
				throw new Exception("A connection has to be established before Obdenix Edge (" + Device.EdgeId + ") data can be handled.");
			}

			// Fire-and-forget. Exceptions are only logged, and OnConnectionClosed runs after every
			// exit, whether the loop ended normally or by an exception.
			_ = Task.Run(async () =>
			  {
				  try
				  {
					  await HandleConnectionAsync().ConfigureAwait(false);
				  }
				  catch (Exception e)
				  {
					  Log.Error(e);
				  }

				  OnConnectionClosed();
			  }, _ct);
		}

		/// <summary>
		/// Handling connection based on the device type.
		/// </summary>
		/// <returns>System.Threading.Tasks.Task of the connection handling.</returns>
		/// <exception cref="InvalidOperationException">Thrown due to unsupported ObdenixEdgeType.</exception>
		private async Task HandleConnectionAsync()
		{
			if (Device.EdgeType == ObdenixEdgeType.Edge1)
			{
				await HandleConnectionEdge1Async().ConfigureAwait(false);
			}
			else
			{
				string ddet = "Unknown";
				try
				{
					ddet = Enum.GetName(typeof(ObdenixEdgeType), Device.EdgeType);
				}
				catch { }

				throw new InvalidOperationException($"Cannot handle Obdenix Edge ({Device.EdgeId}) type {ddet}.");
			}
		}

		/// <summary>
		/// Connection handling for Obdenix Edge V1.
		/// </summary>
		/// <returns>System.Threading.Tasks.Task of the V1 connection handling.</returns>
		private async Task HandleConnectionEdge1Async()
		{
			_client.ReceiveTimeout = _recvTimeout;

			var line = string.Empty;

			while (!_ct.IsCancellationRequested && _client.Connected)
			{
				try
				{
					line = await _reader.ReadLineAsync().ConfigureAwait(false);

					// Null means the stream has ended. Up to nine nulls in a row are tolerated;
					// the tenth ends the loop.
					if (line == null)
					{
						_nullcounter++;
						if (_nullcounter == 10)
						{
							break;
						}

						continue;
					}

					_nullcounter = 0;

					if (line.Length == 0)
					{
						continue;
					}

					// One line may hold leading noise or several JSON objects. Each pass cuts from
					// the first '{' to the third '}'. For {"x":{},"y":{}} the third '}' is at
					// index 14, so all 15 characters are parsed.
					while (!string.IsNullOrEmpty(line) && line.Contains("{"))
					{
						var startIndex = line.IndexOf("{", StringComparison.InvariantCulture);

						line = line.Substring(startIndex);

						// Fewer than three '}' makes jsonData invalid. Parsing then fails, and the
						// rest of the line is dropped.
						var last = IndexOfOccurance(line, "}", 3);

						var jsonData = line.Substring(0, last + 1);

						JObject data;
						try
						{
							data = JObject.Parse(jsonData);
						}
						catch (Exception e)
						{
							Log.Error("ObdenixEdgeConnection: Parsing json exception occured: " + e.Message);
							break;
						}

						// Text after the object stays in line for the next pass.
						if (line.Length > last + 1)
						{
							line = line.Substring(last + 1);
						}
						else
						{
							line = string.Empty;
						}

						var newDataFields = IsNewData(data);

						// Raised only when the device lists changed fields, or once for the first
						// message after a connect.
						if (newDataFields.Count > 0 || _init == true)
						{
							_init = false;
							var args = new NewEdgeDataEventArgs(data, newDataFields);

							OnNewEdgeData(args);
						}
					}
				}
				catch (IOException)
				{
					// An IOException ends the loop and so the connection. Other errors are logged,
					// and reading continues.
					break;
				}
				catch (Exception e)
				{
					Log.Error("ObdenixEdgeConnection: Connection handling exception occured: " + e.Message);
				}
			}
		}

		/// <summary>
		/// Sends a message to the connected Obdenix Edge.
		/// </summary>
		/// <param name="data">JSON data to send.</param>
		/// <returns>System.Threading.Tasks.Task to await.</returns>
		public async Task WriteDataAsync(string data)
		{
			// The writer exists only after ConnectTcpAsync has run.
			if (_writer == null)
			{
				throw new Exception("Cannot write data to Obdenix Edge " + Device.EdgeId + ".");
			}

			try
			{
				await Task.Run(async () =>
				{
					await _writer.WriteLineAsync(data).ConfigureAwait(false);
					await _writer.FlushAsync().ConfigureAwait(false);
				}, _ct);
			}
			catch (Exception)
			{
				OnConnectionClosed();
			}
		}

		/// <summary>
		/// Event executed if new data from Obdenix Edge meets criteria.
		/// Currently, only data fields that have at least one value changed are passed on.
		/// </summary>
		/// <param name="args">args containing the new data as a JObject and a list with the names of the data fields that have changed values.</param>
		protected virtual void OnNewEdgeData(NewEdgeDataEventArgs args)
		{
			NewEdgeData?.Invoke(this, args);
		}

		/// <summary>
		/// Event executed on connecting to the Obdenix Edge to broadcast a connection state change to all subscribers.
		/// </summary>
		protected virtual void OnConnecting()
		{
			Log.Info($"Connecting to Obdenix Edge {Device.EdgeId} ({Device.Identifier}).");

			var args = new ConnectionStateChangedEventArgs
			{
				EdgeId = Device.EdgeId,
				Port = _port,
				NewConnectionState = ConnectionState.Connecting,
				OldConnectionState = ConnectionState
			};

			ConnectionState = args.NewConnectionState;
			ConnectionStateChanged?.Invoke(this, args);
		}

		/// <summary>
		/// Event executed on successfully connecting to the Obdenix Edge to broadcast a connection state change to all subscribers.
		/// </summary>
		protected virtual void OnConnected()
		{
			var args = new ConnectionStateChangedEventArgs
			{
				EdgeId = Device.EdgeId,
				Port = _port,
				NewConnectionState = ConnectionState.Connected,
				OldConnectionState = ConnectionState
			};

			_init = true;

			Log.Info($"Connection to Obdenix Edge {Device.EdgeId} ({Device.Identifier}) established.");

			ConnectionState = args.NewConnectionState;
			ConnectionStateChanged?.Invoke(this, args);
		}

		/// <summary>
		/// Event executed after the connection was closed to broadcast a connection state change to all subscribers.
		/// </summary>
		protected virtual void OnConnectionClosed()
		{
			// The fields are null before the first connect and may already be closed. Errors here
			// are ignored so the state change is always raised.
			try
			{
				_client.Close();
				_writer.Close();
				_reader.Close();
			}
			catch { }

			// The event is raised on every call, even when the state is already Disconnected.
			if (ConnectionState == ConnectionState.Connected)
			{
				Log.Info($"Connection to Obdenix Edge {Device.EdgeId} ({Device.Identifier}) closed.");
			}

			var args = new ConnectionStateChangedEventArgs
			{
				EdgeId = Device.EdgeId,
				Port = _port,
				NewConnectionState = ConnectionState.Disconnected,
				OldConnectionState = ConnectionState
			};

			ConnectionState = args.NewConnectionState;
			ConnectionStateChanged?.Invoke(this, args);
		}

		/// <summary>
		/// Use to trigger a Obdenix Edge to play a sound on its buzzer.
		/// </summary>
		/// <param name="sound">Defined notes as a <see cref="EdgeSoundEfxEnum"/></param>
		/// <param name="volume">Volume to play the note in percent. Range from 0 to 100</param>
		public void PlaySound(EdgeSoundEfxEnum sound, int volume)
		{
			var efx = new { Sound = sound, Volume = volume };
			var jsonData = JObject.FromObject(efx);

			// The device reads one message per line, so line breaks must be removed from the
			// indented JSON. This blocks until the write finishes.
			WriteDataAsync(jsonData.ToString().Replace("\r\n", string.Empty)).GetAwaiter().GetResult();
		}

		private int IndexOfOccurance(string line, string value, int occurances)
		{
			// An occurrence count of zero or less yields 0.
			return occurances <= 0 ? 0 : IndexOfOccurance(line, 0, value, occurances);
		}

		/// <summary>
		/// Finds the n-th occurrence of value, each search starting after the previous hit. For
		/// example, ("a}b}c}", "}", 3) gives 5.
		/// </summary>
		private int IndexOfOccurance(string line, int startIndex, string value, int occurances)
		{
			return occurances <= 1
				? line.IndexOf(value, startIndex, StringComparison.InvariantCulture)
				: IndexOfOccurance(line, line.IndexOf(value, startIndex, StringComparison.InvariantCulture) + 1, value,
					occurances - 1);
		}

		private System.Collections.Generic.List<string> IsNewData(JObject newData)
		{
			try
			{
				var lstDifferences = new System.Collections.Generic.List<string>();

				if (newData == null)
				{
					return lstDifferences;
				}

				// Without "Changes", an empty list is returned. Only the first message after a
				// connect is then forwarded.
				if (newData.TryGetValue("Changes", out var jChanges))
				{
					lstDifferences = jChanges.ToObject<System.Collections.Generic.List<string>>();
				}
				else
				{
					Log.Warning("Could not find the key \"Changes\" in the received Obdenix Edge data. Please update your Obdenix Edge (" + Device.EdgeId + ").");
				}

				return lstDifferences;
			}
			catch (Exception e)
			{
				// If "Changes" cannot be converted, every listed field is reported as changed, so
				// subscribers still receive the data.
				Log.Error(e);

				return new System.Collections.Generic.List<string>
				{
					"IN0",
					"IN1",
					"IN2",
					"IN3",
					"OUT0",
					"OUT1",
					"OUT2",
					"OUT3",
					"Text"
				};
			}
		}

		/// <summary>
		/// Disposes TcpClient and StreamReader/Writer.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes TcpClient and StreamReader/Writer.
		/// </summary>
		/// <param name="disposing">true to dispose all members</param>
		protected virtual void Dispose(bool disposing)
		{
			// There is nothing to release when disposing is false.
			if (disposing)
			{
				_reader?.Dispose();
				_writer?.Dispose();
				_client?.Dispose();
			}
		}
	}
}
