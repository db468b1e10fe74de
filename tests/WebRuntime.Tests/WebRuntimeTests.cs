using System.IO.Compression;
using System.IO.Pipes;
using System.Net;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Obdenix.HUB.Common.PipeCommunication;
using Obdenix.HUB.Flows.Helpers;
using Obdenix.Runtime.Web.Sidecar;
using Xunit;

namespace WebRuntime.Tests;

/// <summary>
/// Builds a board package (two screens, a few controls, a CSV data source, scripts, a dataflow with a parameter
/// and an extension list) and plays it in the real web runtime process, started as the sidecar starts it.
/// </summary>
public sealed class BoardFixture : IAsyncLifetime
{
	private ObdenixWebRuntime _runtime;

	public HttpClient Client { get; private set; }

	public static string ExecutablePath
	{
		get
		{
			var dll = typeof(BoardFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "WebRuntimeDll").Value!;
			return OperatingSystem.IsWindows() ? Path.ChangeExtension(dll, ".exe") : Path.ChangeExtension(dll, null);
		}
	}

	/// <summary>The id the board is posted and played under.</summary>
	public const string BoardId = "shop";

	public string BaseUrl => _runtime.BaseUrl;

	public async Task InitializeAsync()
	{
		_runtime = ObdenixWebRuntime.Start(new ObdenixWebRuntimeOptions { ExecutablePath = ExecutablePath });
		Client = new HttpClient { BaseAddress = new Uri(_runtime.BaseUrl + "/api/boards/" + BoardId + "/") };
		(await Client.PostAsync("/api/board?id=" + BoardId, new ByteArrayContent(BuildPackage()))).EnsureSuccessStatusCode();
	}

	public Task DisposeAsync()
	{
		Client?.Dispose();
		_runtime?.Dispose();
		return Task.CompletedTask;
	}

	public async Task<JsonElement> GetAsync(string path) => await Client.GetFromJsonAsync<JsonElement>(path);

	/// <summary>Reads a data element until it has the expected value; lists load in the background.</summary>
	public async Task<JsonElement> WaitForAsync(string element, Func<JsonElement, bool> condition)
	{
		for (var i = 0; ; i++)
		{
			var snapshot = await GetAsync("data/" + element);
			if (condition(snapshot) || i == 100)
				return snapshot;
			await Task.Delay(100);
		}
	}

	public static string[] Column(JsonElement list, string column) =>
		list.GetProperty("rows").EnumerateArray().Select(row => row.GetProperty(column).GetString()).ToArray();

	/// <summary>
	/// Zips the board in the Board folder (definition, manifest, CSV file) with the example extension in its
	/// Extensions folder, as a package ships an extension. A definition name other than the board's makes a
	/// package that misses its definition file.
	/// </summary>
	public static byte[] BuildPackage(string definitionFile = "Obdenix.xml")
	{
		var board = Path.Combine(AppContext.BaseDirectory, "Board");
		using var stream = new MemoryStream();
		using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
		{
			foreach (var file in Directory.EnumerateFiles(board, "*", SearchOption.AllDirectories).Where(f => Path.GetFileName(f) != "Manifest.xml"))
				zip.CreateEntryFromFile(file, Path.GetRelativePath(board, file).Replace('\\', '/'));

			using (var manifest = new StreamWriter(zip.CreateEntry("Manifest.xml").Open()))
				manifest.Write(File.ReadAllText(Path.Combine(board, "Manifest.xml")).Replace("Obdenix.xml", definitionFile));

			zip.CreateEntryFromFile(Path.Combine(AppContext.BaseDirectory, "Extensions.xml"), "Extensions/Extensions.xml");
			zip.CreateEntryFromFile(Path.Combine(AppContext.BaseDirectory, "ExampleExtension.dll"), "Extensions/ExampleExtension.dll");
		}

		return stream.ToArray();
	}
}

internal static class PipeFolder
{
	/// <summary>
	/// Off Windows a pipe is a socket file in the temp folder, and the runtimes these tests start listen on the
	/// box's fixed management pipe name: a folder of their own keeps them apart from other test runs on this machine.
	/// </summary>
	[ModuleInitializer]
	internal static void Isolate()
	{
		if (!OperatingSystem.IsWindows())
			Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obdenix-web-runtime-tests")).FullName);
	}
}

public sealed class WebRuntimeTests(BoardFixture board) : IClassFixture<BoardFixture>
{
	[Fact]
	public async Task Loads_the_package_and_runs_its_activation_script_and_csv_source()
	{
		Assert.Equal("Hello world", (await board.GetAsync("data/Greeting")).GetProperty("value").GetString());
		var products = await board.WaitForAsync("Products", list => list.GetProperty("rows").GetArrayLength() == 3);
		Assert.Equal(["Apple", "Melon", "Cheese"], BoardFixture.Column(products, "Name"));
	}

	[Fact]
	public async Task Refuses_a_package_whose_definition_file_is_missing_with_the_loader_error()
	{
		// A second runtime, so the board of the other tests keeps running.
		using var runtime = ObdenixWebRuntime.Start(new ObdenixWebRuntimeOptions { ExecutablePath = BoardFixture.ExecutablePath });
		using var client = new HttpClient { BaseAddress = new Uri(runtime.BaseUrl) };

		var response = await client.PostAsync("/api/board?id=missing", new ByteArrayContent(BoardFixture.BuildPackage("Board.xml")));

		Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
		Assert.Contains("Board.xml", (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("error").GetString());
		Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/boards/missing/snapshot")).StatusCode);

		// A definition named outside the package folder is not read.
		var outside = await client.PostAsync("/api/board", new ByteArrayContent(BoardFixture.BuildPackage("../Obdenix.xml")));
		Assert.Contains("Definition path outside package folder", await outside.Content.ReadAsStringAsync());

		// An entry that would be written outside the package folder stops the extraction.
		using var unsafePackage = new MemoryStream();
		using (var zip = new ZipArchive(unsafePackage, ZipArchiveMode.Create, leaveOpen: true))
			zip.CreateEntry("../outside.txt");
		var unsafeResponse = await client.PostAsync("/api/board", new ByteArrayContent(unsafePackage.ToArray()));
		Assert.Contains("Unsafe zip entry path", await unsafeResponse.Content.ReadAsStringAsync());
	}

	[Fact]
	public async Task Serves_the_board_under_its_id_with_its_screens_controls_and_bindings()
	{
		var model = await board.GetAsync("");

		Assert.Equal((1280, 720), (model.GetProperty("width").GetInt32(), model.GetProperty("height").GetInt32()));
		Assert.Equal(["Main", "Details"], model.GetProperty("screens").EnumerateArray().Select(s => s.GetProperty("title").GetString()));
		var controls = model.GetProperty("screens")[0].GetProperty("root").GetProperty("children");
		Assert.Equal("Greeting", controls[1].GetProperty("boundProperty").GetString());
		Assert.Equal(["KeyInput"], model.GetProperty("globalEvents").EnumerateArray().Select(e => e.GetString()));
		// Another id is not the board that plays.
		Assert.Equal(HttpStatusCode.NotFound, (await board.Client.GetAsync("/api/boards/other/data/Greeting")).StatusCode);
	}

	[Fact]
	public async Task Snapshot_holds_the_screens_and_the_loaded_data()
	{
		await board.WaitForAsync("Products", list => list.GetProperty("rows").GetArrayLength() == 3);
		var snapshot = await board.GetAsync("snapshot");

		Assert.Equal("Main", snapshot.GetProperty("screens").GetProperty("activeScreen").GetString());
		var products = snapshot.GetProperty("data").EnumerateArray().Single(e => e.GetProperty("name").GetString() == "Products");
		Assert.Equal(["0.5", "3", "12"], BoardFixture.Column(products, "Price"));
	}

	[Fact]
	public async Task A_control_event_runs_the_control_script()
	{
		await board.WaitForAsync("Products", list => list.GetProperty("rows").GetArrayLength() == 3);
		var before = double.Parse((await board.GetAsync("data/Clicks")).GetProperty("value").GetString()!);

		var response = await board.Client.PostAsJsonAsync("events/control", new { controlName = "AddButton", eventName = "Tapped" });

		Assert.True((await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("handled").GetBoolean());
		// The script adds the number of CSV rows.
		Assert.Equal(before + 3, double.Parse((await board.GetAsync("data/Clicks")).GetProperty("value").GetString()!));
	}

	[Fact]
	public async Task A_row_dropped_below_the_last_row_of_its_list_lands_at_the_end()
	{
		// A runtime of its own, so the moved row does not change the list the other tests read.
		var moved = new BoardFixture();
		await moved.InitializeAsync();
		try
		{
			await moved.WaitForAsync("Products", list => list.GetProperty("rows").GetArrayLength() == 3);

			await moved.Client.PostAsJsonAsync("events/control", new { controlName = "ProductList", eventName = "ElementDropped", properties = new { sourceList = "Products", sourceIndex = 0, targetIndex = 3 } });

			Assert.Equal(["Melon", "Cheese", "Apple"], BoardFixture.Column(await moved.GetAsync("data/Products"), "Name"));
		}
		finally
		{
			await moved.DisposeAsync();
		}
	}

	[Fact]
	public async Task A_function_a_flow_trigger_names_runs_and_starts_its_flow()
	{
		// A runtime of its own, so its flow's log lines are not written into the shared log file at a stale place.
		var kicked = new BoardFixture();
		await kicked.InitializeAsync();
		try
		{
			// The Tapped script calls kick, whose flow runs bump; the hub info lets flows start.
			await kicked.Client.PostAsJsonAsync("events/control", new { controlName = "KickButton", eventName = "Tapped" });

			Assert.Equal("kicked", (await kicked.GetAsync("data/Note")).GetProperty("value").GetString());
			Assert.Equal("99", (await kicked.WaitForAsync("Clicks", c => c.GetProperty("value").GetString() == "99")).GetProperty("value").GetString());
		}
		finally
		{
			await kicked.DisposeAsync();
		}
	}

	[Fact]
	public async Task The_board_websocket_sends_the_data_change_of_a_control_event_it_takes()
	{
		await board.WaitForAsync("Products", list => list.GetProperty("rows").GetArrayLength() == 3);
		using var socket = new ClientWebSocket();
		await socket.ConnectAsync(new Uri(board.BaseUrl.Replace("http://", "ws://") + "/ws/boards/" + BoardFixture.BoardId), CancellationToken.None);

		var message = JsonSerializer.SerializeToUtf8Bytes(new { type = "ControlEvent", data = new { controlName = "AddButton", eventName = "Tapped" } });
		await socket.SendAsync(message, WebSocketMessageType.Text, true, CancellationToken.None);
		var buffer = new byte[4096];
		using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
		var received = await socket.ReceiveAsync(buffer, timeout.Token);
		var answer = JsonDocument.Parse(buffer.AsMemory(0, received.Count)).RootElement;

		Assert.Equal("DataChanged", answer.GetProperty("type").GetString());
		Assert.Equal("Clicks", answer.GetProperty("data").GetProperty("name").GetString());
		Assert.Equal((await board.GetAsync("data/Clicks")).GetProperty("value").GetString(), answer.GetProperty("data").GetProperty("value").GetString());
		await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
	}

	[Fact]
	public async Task The_view_is_the_stand_in_page_with_the_board_its_screen_and_values()
	{
		using var client = new HttpClient { BaseAddress = new Uri(board.BaseUrl) };

		var page = await client.GetStringAsync("/view/" + BoardFixture.BoardId);

		Assert.Contains("<link rel=\"stylesheet\" href=\"/styles.css\">", page);
		Assert.Contains("<div id=\"runtimeBar\">Shop: <span id=\"screen\">Main</span></div>", page);
		Assert.Contains("<tr><td>Greeting</td><td>Hello world</td></tr>", page);
		Assert.Contains("<div id=\"debugPanel\"></div>", page);
		Assert.Contains("<div id=\"logPanel\"></div>", page);
		Assert.Contains("'/ws/boards/'", page);
		Assert.Equal("text/css", (await client.GetAsync("/styles.css")).Content.Headers.ContentType!.MediaType);
		Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/view/other")).StatusCode);
	}

	[Fact]
	public async Task A_global_event_runs_its_script_with_the_event_values()
	{
		var response = await board.Client.PostAsJsonAsync("events/global", new { eventName = "KeyInput", properties = new { text = "ab" } });
		var unknown = await board.Client.PostAsJsonAsync("events/global", new { eventName = "SwipedUp" });

		Assert.True((await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("handled").GetBoolean());
		Assert.False((await unknown.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("handled").GetBoolean());
		Assert.EndsWith("ab", (await board.GetAsync("data/LastKey")).GetProperty("value").GetString());
	}

	[Fact]
	public async Task A_bound_value_is_written_when_it_fits_the_element()
	{
		async Task<bool> Write(string path, string value) =>
			(await (await board.Client.PostAsJsonAsync("bindings", new { path, value })).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("written").GetBoolean();

		Assert.True(await Write("Note", "Hi"));
		Assert.False(await Write("Clicks", "3,5"));
		// The CSV list is reloaded from its file, so its cells are not written.
		Assert.False(await Write("Products[0].Name", "Pear"));
		Assert.Equal("Hi", (await board.GetAsync("data/Note")).GetProperty("value").GetString());
	}

	[Fact]
	public async Task A_parameterised_list_filters_the_csv_rows_by_the_given_parameter()
	{
		await board.WaitForAsync("Products", list => list.GetProperty("rows").GetArrayLength() == 3);

		var cheap = await board.GetAsync("lists/CheapProducts?MaxPrice=5");

		Assert.Equal(["Apple", "Melon"], BoardFixture.Column(cheap, "Name"));
		Assert.Equal(HttpStatusCode.NotFound, (await board.Client.GetAsync("lists/Products")).StatusCode);
	}

	[Fact]
	public async Task A_web_extension_list_gets_its_rows_from_the_extension()
	{
		var squares = await board.WaitForAsync("Squares", list => list.GetProperty("rows").GetArrayLength() == 4);

		Assert.Equal(["1", "4", "9", "16"], BoardFixture.Column(squares, "Square"));
	}

	[Fact]
	public async Task The_hub_plays_its_board_under_its_board_id_and_its_stored_variables_reach_the_values()
	{
		// As the HUB starts an instance: its copy of the project in <runtimes>/<instance>/project.pbmx, the web
		// runtime in ObdenixRuntimeWeb/Obdenix.Runtime.Web beside the program.
		var instanceId = Guid.NewGuid().ToString("N");
		var runtimes = Directory.CreateTempSubdirectory("web-runtimes-").FullName;
		Directory.CreateDirectory(Path.Combine(runtimes, instanceId));
		File.WriteAllBytes(Path.Combine(runtimes, instanceId, "project.pbmx"), BoardFixture.BuildPackage());
		var beside = Path.GetDirectoryName(WebRuntimeManagementHelper.WebRuntimeExecutablePath)!;
		if (!Directory.Exists(beside))
		{
			Directory.CreateDirectory(Path.GetDirectoryName(beside)!);
			Directory.CreateSymbolicLink(beside, Path.GetDirectoryName(BoardFixture.ExecutablePath)!);
		}

		var pipeName = "ObdenixWebRuntime_" + instanceId;
		using var process = await WebRuntimeManagementHelper.StartWebRuntimeProcessAsync(instanceId, runtimes, pipeName, "hub-board");
		try
		{
			await WebRuntimeManagementHelper.SetRuntimeVariablesAsync(pipeName, "hub-board", new Dictionary<string, string> { ["Note"] = "from the hub", ["Clicks"] = "7" });

			using var invoker = WebRuntimeManagementHelper.CreatePipeInvoker(pipeName);
			async Task<string> ValueAsync(string name)
			{
				using var response = await invoker.SendAsync(new HttpRequestMessage(HttpMethod.Get, "http://localhost/api/boards/hub-board/data/" + name), CancellationToken.None);
				return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("value").GetString();
			}

			Assert.Equal("from the hub", await ValueAsync("Note"));
			Assert.Equal("7", await ValueAsync("Clicks"));
		}
		finally
		{
			process.Kill(true);
		}
	}

	[Fact]
	public async Task The_management_pipe_answers_the_portal_page_and_the_data_calls_the_box_web_server_relays()
	{
		await using var box = await Box.StartAsync();

		var page = await box.RequestAsync("GetOverviewPage", new Dictionary<string, object> { ["username"] = "admin", ["role"] = new { CanManageVisualizations = true, CanWriteData = true } });
		var data = await box.RequestAsync("ApiGetRuntimeData", new Dictionary<string, object> { ["name"] = "Greeting" });
		var unknown = await box.RequestAsync("ApiNoSuchCall", null);

		var html = (string)page.Content;
		Assert.Equal("text/html", page.ContentType);
		Assert.Contains("<span class=\"sidemenu-board-title\">Shop</span>", html);
		Assert.Contains("data-name=\"Greeting\" data-writable=\"false\"><div class=\"variable-name\">Greeting</div><div class=\"variable-type\">ObdenixString</div><div class=\"variable-value\">Hello world</div>", html);
		Assert.Contains("<div class=\"variable-list-count\">3</div>", html);
		Assert.DoesNotContain("___###!", html);
		Assert.Equal("Hello world", JsonDocument.Parse((string)data.Content).RootElement.GetProperty("ScalarData")[0].GetProperty("Value").GetString());
		Assert.Equal(501, unknown.StatusCode);

		// The board switch the portal offers: stopped, then played again.
		await box.RequestAsync("ApiDeactivate", box.BoardId);
		Assert.Equal(HttpStatusCode.NotFound, (await box.Client.GetAsync("snapshot")).StatusCode);
		await box.RequestAsync("ApiActivate", box.BoardId);
		Assert.Equal(HttpStatusCode.OK, (await box.Client.GetAsync("snapshot")).StatusCode);
	}

	[Fact]
	public async Task The_device_info_and_connections_a_hub_reads_to_add_the_box_answer_here()
	{
		await using var box = await Box.StartAsync();

		var deviceInfo = JsonDocument.Parse((string)(await box.RequestAsync("ApiGetDeviceInfo", null)).Content).RootElement;
		var connections = (await box.RequestAsync("ApiGetConnections", null)).Content.ToString();

		// No display mode off Windows; the board is listed.
		Assert.Equal(0, deviceInfo.GetProperty("displayWidth").GetDouble());
		Assert.Contains(deviceInfo.GetProperty("obdeNixs").EnumerateArray(), b => b.GetProperty("id").GetString() == box.BoardId);
		Assert.StartsWith("[", connections.TrimStart());
	}

	[Fact]
	public async Task A_stored_edge_written_for_the_board_is_read_back()
	{
		await using var box = await Box.StartAsync();
		var edges = new Dictionary<string, object> { ["Edges"] = new[] { new { Name = "Press", Device = new { EdgeId = "edge-1", Hostname = "press.local", Port = 1234, Username = "", Password = "" } } } };

		var written = await box.RequestAsync("ApiSetStoredEdge", new Dictionary<string, object> { ["ObdenixId"] = box.BoardId, ["EdgeMapping"] = edges });
		var read = await box.RequestAsync("ApiGetStoredEdge", new Dictionary<string, object> { ["ObdenixId"] = box.BoardId });

		Assert.Contains("OK.", written.Content.ToString());
		var press = JsonDocument.Parse(read.Content.ToString()!).RootElement.GetProperty("Edges")[0];
		Assert.Equal(("Press", "press.local", 1234), (press.GetProperty("Name").GetString(), press.GetProperty("Device").GetProperty("Hostname").GetString(), press.GetProperty("Device").GetProperty("Port").GetInt32()));
	}

	[Fact]
	public async Task The_script_debugger_reports_the_error_a_script_run_raises()
	{
		await using var box = await Box.StartAsync();

		var run = await box.RequestAsync("ApiDataDebuggerRunScript", "error(\"boom\")");

		var error = JsonDocument.Parse(run.Content.ToString()!).RootElement.GetProperty("Errors").EnumerateArray().Single();
		Assert.Equal("boom", error.GetProperty("ErrorDetails").GetProperty("Message").GetString());
	}

	[Fact]
	public async Task The_log_list_reads_the_log_folder_of_a_runtime_started_without_a_log_file()
	{
		await using var box = await Box.StartAsync();

		var logs = await box.RequestAsync("ApiGetLogList", new Dictionary<string, object> { ["LogPeriod"] = "0", ["Version"] = "2" });

		Assert.StartsWith("[", logs.Content.ToString()!.TrimStart());
	}

	[Fact]
	public async Task A_board_uploaded_before_a_restart_is_listed_and_activated_after_it()
	{
		string id;
		await using (var before = await Box.StartAsync())
		{
			var known = await before.BoardIdsAsync();
			Assert.Contains("ACTIVE", (await before.RequestAsync("ApiUpload", Convert.ToBase64String(BoardFixture.BuildPackage()))).Content.ToString());
			id = (await before.BoardIdsAsync()).Except(known).Single();
		}

		await using var after = await Box.StartAsync();
		try
		{
			Assert.Contains(id, await after.BoardIdsAsync());
			await after.RequestAsync("ApiActivate", id);
			Assert.Equal(HttpStatusCode.OK, (await after.Client.GetAsync("/api/boards/" + id + "/snapshot")).StatusCode);
		}
		finally
		{
			await after.RequestAsync("ApiDeleteObdenix", id);
		}
	}

	[Fact]
	public async Task Clearing_the_boards_folder_empties_the_list()
	{
		await using var box = await Box.StartAsync();

		await box.RequestAsync("ApiClearObdenixsFolder", null);

		Assert.Empty(await box.BoardIdsAsync());
		Assert.Equal(HttpStatusCode.NotFound, (await box.Client.GetAsync("snapshot")).StatusCode);
	}

	[Fact]
	public async Task Plays_the_package_over_a_named_pipe()
	{
		var pipeName = "obdenix-web-" + Guid.NewGuid().ToString("N");
		using var runtime = ObdenixWebRuntime.Start(new ObdenixWebRuntimeOptions { ExecutablePath = BoardFixture.ExecutablePath, PipeName = pipeName });
		var handler = new SocketsHttpHandler
		{
			ConnectCallback = async (_, cancellationToken) =>
			{
				var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
				await pipe.ConnectAsync(cancellationToken);
				return pipe;
			}
		};
		using var client = new HttpClient(handler) { BaseAddress = new Uri("http://localhost") };

		var id = (await (await client.PostAsync("/api/board", new ByteArrayContent(BoardFixture.BuildPackage()))).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetString();

		Assert.Equal("pipe://" + pipeName, runtime.BaseUrl);
		Assert.Equal("Shop", (await client.GetFromJsonAsync<JsonElement>("/api/boards/" + id)).GetProperty("title").GetString());
	}

	[Fact]
	public void A_label_rtf_with_uc0_keeps_the_character_after_each_unicode_escape()
	{
		// The runtime's RTF converter is internal, so it is called in the runtime's own build.
		var dll = typeof(BoardFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "WebRuntimeDll").Value!;
		var convert = Assembly.LoadFrom(dll).GetType("Obdenix.Runtime.Web.Core.RtfToHtml")!.GetMethod("Convert", BindingFlags.Public | BindingFlags.Static)!;

		var html = (string)convert.Invoke(null, [System.Text.Encoding.Latin1.GetBytes(@"{\rtf1\ansi\uc0\u8364 5 and {\uc1\u8364?7}\u8364 9}")])!;

		Assert.Equal("<p>\u20ac5 and \u20ac7\u20ac9</p>", html);
	}
}

/// <summary>
/// A web runtime started as the box starts it beside its web server, playing the test board: the last one started
/// holds the box's management pipe, which the tests call as the box web server (040) relays to it.
/// </summary>
internal sealed class Box : IAsyncDisposable
{
	private readonly ObdenixWebRuntime _runtime;
	private readonly NamedPipeClient _pipe = new("RuntimeManagementServerPipeName", "Runtime Management");

	private Box(ObdenixWebRuntime runtime, string boardId)
	{
		_runtime = runtime;
		BoardId = boardId;
		Client = new HttpClient { BaseAddress = new Uri(runtime.BaseUrl + "/api/boards/" + boardId + "/") };
	}

	public string BoardId { get; }

	public HttpClient Client { get; }

	public static async Task<Box> StartAsync()
	{
		var runtime = ObdenixWebRuntime.Start(new ObdenixWebRuntimeOptions { ExecutablePath = BoardFixture.ExecutablePath });
		using var client = new HttpClient { BaseAddress = new Uri(runtime.BaseUrl) };
		var id = (await (await client.PostAsync("/api/board", new ByteArrayContent(BoardFixture.BuildPackage()))).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetString();
		var box = new Box(runtime, id);
		for (var i = 0; i < 100 && (await box.Client.GetFromJsonAsync<JsonElement>("data/Products")).GetProperty("rows").GetArrayLength() < 3; i++)
			await Task.Delay(100);
		return box;
	}

	public Task<PipeServerResponse> RequestAsync(string messageType, object content) =>
		_pipe.Request(new PipeServerRequest { MessageType = messageType, Content = content });

	public async Task<string[]> BoardIdsAsync() =>
		JsonDocument.Parse((await RequestAsync("ApiGetObdenixs", null)).Content.ToString()!).RootElement.GetProperty("obdeNixs").EnumerateArray().Select(b => b.GetProperty("id").GetString()).ToArray();

	public async ValueTask DisposeAsync()
	{
		// The board's folder goes with it, so the runtimes' boards folder does not grow with the test runs.
		await RequestAsync("ApiDeleteObdenix", BoardId);
		Client.Dispose();
		_runtime.Dispose();
	}
}
