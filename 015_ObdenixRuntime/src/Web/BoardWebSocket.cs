using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading.Channels;
using Obdenix.Runtime.Web.Core;

namespace Obdenix.Runtime.Web;

/// <summary>
/// The board's WebSocket (/ws/boards/{boardId}). Each event the BoardRuntime and its ScreenStateStore raise for the web host
/// goes to the client as a JSON message named after the event, {"type":"DataChanged","data":{...}}; the client's messages,
/// named after their records ({"type":"ControlEvent","data":{...}}), go into the matching runtime call.
/// </summary>
public static class BoardWebSocket
{
	public static async Task RunAsync(WebSocket socket, BoardRuntime runtime, CancellationToken cancellationToken)
	{
		// The events come from any thread; one reader sends them in turn, as a WebSocket takes one send at a time.
		var outgoing = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });
		void Send(string type, object data) => outgoing.Writer.TryWrite(JsonSerializer.Serialize(new { type, data }, JsonSerializerOptions.Web));

		var store = runtime.ScreenState;
		var subscriptions = new List<Action>();
		void On<T>(Action<T> add, Action<T> remove, T handler)
		{
			add(handler);
			subscriptions.Add(() => remove(handler));
		}

		On<Action<string>>(h => runtime.DataChanged += h, h => runtime.DataChanged -= h, name => Send("DataChanged", runtime.GetSnapshot(name) ?? new { name }));
		On<Action<string, string, string, object>>(h => store.ControlChanged += h, h => store.ControlChanged -= h, (screen, control, property, value) => Send("ControlChanged", new { screen, control, property, value }));
		On<Action<string, string, int, string, string, object>>(h => store.ItemChildChanged += h, h => store.ItemChildChanged -= h, (screen, list, row, child, property, value) => Send("ItemChildChanged", new { screen, list, row, child, property, value }));
		On<Action<string, string, string>>(h => store.ItemChildStylesCleared += h, h => store.ItemChildStylesCleared -= h, (screen, list, child) => Send("ItemChildStylesCleared", new { screen, list, child }));
		On<Action<string, string, bool>>(h => store.GroupChanged += h, h => store.GroupChanged -= h, (screen, group, visible) => Send("GroupChanged", new { screen, group, visible }));
		On<Action<string>>(h => store.ScreenActivated += h, h => store.ScreenActivated -= h, screen => Send("ScreenActivated", new { screen }));
		On<Action<string, string>>(h => store.SoundRequested += h, h => store.SoundRequested -= h, (kind, value) => Send("SoundRequested", new { kind, value }));
		On<Action<string, string, string, int>>(h => store.AnimateRequested += h, h => store.AnimateRequested -= h, (screen, control, animation, repeatCount) => Send("AnimateRequested", new { screen, control, animation, repeatCount }));
		On<Action<string, string, string>>(h => store.ControlCommandRequested += h, h => store.ControlCommandRequested -= h, (screen, control, command) => Send("ControlCommandRequested", new { screen, control, command }));
		On<Action<NotificationRequest>>(h => store.NotificationRequested += h, h => store.NotificationRequested -= h, request => Send("NotificationRequested", request));
		On<Action>(h => store.NotificationHideRequested += h, h => store.NotificationHideRequested -= h, () => Send("NotificationHideRequested", null));
		On<Action<DialogRequest>>(h => store.DialogRequested += h, h => store.DialogRequested -= h, request => Send("DialogRequested", request));
		On<Action>(h => store.ClearInputRequested += h, h => store.ClearInputRequested -= h, () => Send("ClearInputRequested", null));
		On<Action<string, string, string>>(h => store.PrintRequested += h, h => store.PrintRequested -= h, (mode, screen, group) => Send("PrintRequested", new { mode, screen, group }));

		var sending = SendAllAsync(socket, outgoing.Reader);
		try
		{
			await ReceiveAllAsync(socket, runtime, cancellationToken);
		}
		finally
		{
			foreach (var unsubscribe in subscriptions)
				unsubscribe();
			outgoing.Writer.TryComplete();
		}

		await sending;
		if (socket.State == WebSocketState.CloseReceived)
			await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
	}

	private static async Task SendAllAsync(WebSocket socket, ChannelReader<string> reader)
	{
		await foreach (var text in reader.ReadAllAsync())
		{
			if (socket.State is WebSocketState.Open or WebSocketState.CloseReceived)
				await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
		}
	}

	private static async Task ReceiveAllAsync(WebSocket socket, BoardRuntime runtime, CancellationToken cancellationToken)
	{
		var buffer = new byte[4096];
		using var message = new MemoryStream();
		while (socket.State == WebSocketState.Open)
		{
			var result = await socket.ReceiveAsync(buffer, cancellationToken);
			if (result.MessageType == WebSocketMessageType.Close)
				return;

			message.Write(buffer, 0, result.Count);
			if (!result.EndOfMessage)
				continue;

			await HandleAsync(runtime, message.ToArray());
			message.SetLength(0);
		}
	}

	private static async Task HandleAsync(BoardRuntime runtime, byte[] message)
	{
		using var document = JsonDocument.Parse(message);
		var data = document.RootElement.GetProperty("data");
		T Read<T>() => data.Deserialize<T>(JsonSerializerOptions.Web);

		switch (document.RootElement.GetProperty("type").GetString())
		{
			case nameof(ControlEvent):
				var control = Read<ControlEvent>();
				await runtime.ExecuteControlEventAsync(control.ControlName, control.EventName, control.Screen, control.Properties);
				break;
			case nameof(GlobalEvent):
				var global = Read<GlobalEvent>();
				await runtime.ExecuteGlobalEventAsync(global.EventName, global.Properties);
				break;
			case nameof(BindingWrite):
				var binding = Read<BindingWrite>();
				runtime.SetBoundValue(binding.Path, binding.Value);
				break;
			case nameof(DialogResultEvent):
				var dialog = Read<DialogResultEvent>();
				await runtime.ScreenState.InvokeDialogResultAsync(dialog.DialogId, dialog.ButtonIndex);
				break;
			case nameof(ScriptRun):
				var run = Read<ScriptRun>();
				await runtime.RunScriptActionAsync(run.Kind, run.Name, run.Args);
				break;
		}
	}
}
