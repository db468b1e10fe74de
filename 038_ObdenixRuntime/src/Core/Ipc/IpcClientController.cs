/*
 * Sends requests to a TCP peer as JSON lines and returns the reply text. InitAsync only stores the
 * endpoint and starts a ten-second dispatcher timer. Each tick probes the connection and, if there
 * is none or the probe fails, replaces the client, reader and writer. Each Call method builds an
 * IpcMessage and sends it through WriteMessageAsync. A single-slot semaphore keeps each request
 * and reply apart from one another and from the probe.
 */
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Common.Types;
using System;
using System.Buffers;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Obdenix.Runtime.Core.Ipc
{
	public sealed class IpcClientController : IDisposable
	{
		private TcpClient _client;
		private StreamWriter _writer;
		private StreamReader _reader;
		private IPAddress _ip;
		private int _port;
		private readonly DispatcherTimer _timer;
		private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
		private readonly StringBuilder _sb = new StringBuilder();
		public IpcClientController()
		{
			// A DispatcherTimer binds to the dispatcher of the thread that creates it, so ticks
			// start on that thread.
			_timer = new DispatcherTimer();
		}

		/// <summary>
		/// Nothing connects here: the first connection is opened by the first tick, ten seconds
		/// after Start, and WriteMessageAsync needs the reader and writer that this tick creates.
		/// </summary>
		public async Task InitAsync(IPAddress ip, int port)
		{
			_ip = ip;
			_port = port;
			_timer.Interval = TimeSpan.FromSeconds(10);
			_timer.Tick += OnTimerTick;
			_timer.Start();
		}

		/// <summary>
		/// KeepAliveAsync catches and logs its own exceptions, so none escape this async void
		/// handler.
		/// </summary>
		private async void OnTimerTick(object sender, EventArgs args)
		{
			await KeepAliveAsync().ConfigureAwait(false);
		}

		public async Task<string> WriteMessageAsync(IpcMessage message)
		{
			if (message == null)
			{
				throw new ArgumentNullException(nameof(message), "The ipc message must not be null.");
			}

			try
			{
				// The semaphore covers both the write and the whole reply read, so a probe or
				// another request cannot fall between a request and its response.
				await _semaphore.WaitAsync().ConfigureAwait(false);

				await _writer.WriteLineAsync(message.ToJson()).ConfigureAwait(false);
				// StreamWriter buffers its output; without the flush the request would not reach
				// the socket and ReadLineAsync would keep waiting.
				await _writer.FlushAsync().ConfigureAwait(false);

				// The one shared builder is touched only while the semaphore is held.
				var _builder = _sb;
				_builder.Clear();
				// The response is the first line, awaited until it arrives, plus every further line
				// read until Peek reports -1. AppendLine adds a newline after each line, so the
				// result ends with one.
				_builder.AppendLine(await _reader.ReadLineAsync().ConfigureAwait(false));
				while (_reader.Peek() != -1)
				{
					_builder.AppendLine(await _reader.ReadLineAsync().ConfigureAwait(false));
				}

				return _builder.ToString();
			}
			finally
			{
				_semaphore.Release();
			}
		}

		/// <summary>
		/// Every Call method logs any exception and returns null instead of throwing.
		/// </summary>
		public async Task<string> CallGetWlanNetworks()
		{
			try
			{
				var m = new IpcMessage
				{
					Procedure = IpcMessageType.GetWlanNetworks
				};
				return await WriteMessageAsync(m).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				Log.Error(e);
				return null;
			}
		}

		public async Task<string> CallDefaultWlanConnectAsync(string ssid, string password, bool isHidden)
		{
			try
			{
				var m = new IpcMessage
				{
					Procedure = IpcMessageType.DefaultWlanConnect
				};
				m.Parameter.Add("ssid", ssid);
				// Only the password goes through CryptoBase.EncryptText; the other values are sent
				// as plain strings.
				m.Parameter.Add("password", CryptoBase.EncryptText(password));
				// The flag is sent as "True" or "False".
				m.Parameter.Add("isHidden", isHidden.ToString(CultureInfo.InvariantCulture));

				return await WriteMessageAsync(m).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				Log.Error(e);
				return null;
			}
		}

		public async Task<string> CallEnterpriseWlanConnect(string ssid, string domain, string user, string password, bool isHidden)
		{
			try
			{
				var m = new IpcMessage
				{
					Procedure = IpcMessageType.EnterpriseWlanConnect
				};
				m.Parameter.Add("ssid", ssid);
				m.Parameter.Add("domain", domain);
				m.Parameter.Add("user", user);
				m.Parameter.Add("password", CryptoBase.EncryptText(password));
				m.Parameter.Add("isHidden", isHidden.ToString(CultureInfo.InvariantCulture));

				return await WriteMessageAsync(m).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				Log.Error(e);
				return null;
			}
		}

		public async Task<string> CallWpsWlanConnect(string ssid)
		{
			try
			{
				var m = new IpcMessage
				{
					Procedure = IpcMessageType.WpsWlanConnect
				};
				m.Parameter.Add("ssid", ssid);

				return await WriteMessageAsync(m).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				Log.Error(e);
				return null;
			}
		}

		public async Task<string> CallRestartDevice(ushort delay)
		{
			try
			{
				var m = new IpcMessage
				{
					Procedure = IpcMessageType.Restart
				};
				m.Parameter.Add("delay", delay.ToString(CultureInfo.InvariantCulture));

				return await WriteMessageAsync(m).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				Log.Error(e);
				return null;
			}
		}

		public async Task<string> CallShutdownDevice(ushort delay)
		{
			try
			{
				var m = new IpcMessage
				{
					Procedure = IpcMessageType.Shutdown
				};
				m.Parameter.Add("delay", delay.ToString(CultureInfo.InvariantCulture));

				return await WriteMessageAsync(m).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				Log.Error(e);
				return null;
			}
		}

		public async Task<string> CallWlanDisconnectAsync()
		{
			try
			{
				var m = new IpcMessage
				{
					Procedure = IpcMessageType.Disconnect
				};

				return await WriteMessageAsync(m).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				Log.Error(e);
				return null;
			}
		}

		private async Task KeepAliveAsync()
		{
			try
			{
				// A live connection ends the tick; otherwise the old client is closed and
				// replaced.
				if (await IsConnectionActiveAsync().ConfigureAwait(false))
				{
					return;
				}

				// The "lost" warning needs an earlier client, so the first connect logs only the
				// "established" message.
				if (_client != null)
				{
					Log.Warning("IPC connection lost.");
				}

				_client?.Close();
				_client = new TcpClient();
				// If ConnectAsync fails, the error is logged and _client stays an unconnected
				// TcpClient, so the next tick sees Connected as false and tries again.
				await _client.ConnectAsync(_ip, _port).ConfigureAwait(false);

				_writer = new StreamWriter(_client.GetStream());
				_reader = new StreamReader(_client.GetStream());

				Log.Warning("IPC connection established.");
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
		}

		private async Task<bool> IsConnectionActiveAsync()
		{
			// A null client or a false Connected fails without a probe. Connected reflects only
			// the last socket operation, which is why a real write follows.
			if (_client == null)
			{
				return false;
			}

			if (_client.Connected == false)
			{
				return false;
			}

			try
			{
				await _semaphore.WaitAsync().ConfigureAwait(false);

				// The bytes go straight to the base stream, past the writer's buffer; any
				// exception from this write counts as a lost connection.
				byte[] buff = new byte[] { 255, 255, 0x0D, 0x0A };
				await _writer.BaseStream.WriteAsync(buff.AsMemory()).ConfigureAwait(false);
			}
			catch
			{
				return false;
			}
			finally
			{
				_semaphore.Release();
			}

			return true;
		}

		public void Dispose()
		{
			// The streams and the client are disposed first; then the timer is stopped and its
			// handler removed so that no tick reconnects afterwards.
			_reader?.Dispose();
			_writer?.Dispose();
			_client?.Dispose();
			_semaphore?.Dispose();

			if (_timer != null)
			{
				_timer.Stop();
				_timer.Tick -= OnTimerTick;
			}
		}
	}
}
