using System.IO.Compression;
using System.IO.Pipes;
using System.Net;
using System.Net.Http.Json;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Obdenix.HUB.Common.PipeCommunication;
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

	public async Task InitializeAsync()
	{
		_runtime = ObdenixWebRuntime.Start(new ObdenixWebRuntimeOptions { ExecutablePath = ExecutablePath });
		Client = new HttpClient { BaseAddress = new Uri(_runtime.BaseUrl) };
		(await Client.PostAsync("/api/board", new ByteArrayContent(BuildPackage()))).EnsureSuccessStatusCode();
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
			var snapshot = await GetAsync("/api/data/" + element);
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
		Assert.Equal("Hello world", (await board.GetAsync("/api/data/Greeting")).GetProperty("value").GetString());
		var products = await board.WaitForAsync("Products", list => list.GetProperty("rows").GetArrayLength() == 3);
		Assert.Equal(["Apple", "Melon", "Cheese"], BoardFixture.Column(products, "Name"));
	}

	[Fact]
	public async Task Refuses_a_package_whose_definition_file_is_missing_with_the_loader_error()
	{
		// A second runtime, so the board of the other tests keeps running.
		using var runtime = ObdenixWebRuntime.Start(new ObdenixWebRuntimeOptions { ExecutablePath = BoardFixture.ExecutablePath });
		using var client = new HttpClient { BaseAddress = new Uri(runtime.BaseUrl) };

		var response = await client.PostAsync("/api/board", new ByteArrayContent(BoardFixture.BuildPackage("Board.xml")));

		Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
		Assert.Contains("Board.xml", (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("error").GetString());
		Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/snapshot")).StatusCode);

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
	public async Task Serves_the_board_with_its_screens_controls_and_bindings()
	{
		var model = await board.GetAsync("/api/board");

		Assert.Equal((1280, 720), (model.GetProperty("width").GetInt32(), model.GetProperty("height").GetInt32()));
		Assert.Equal(["Main", "Details"], model.GetProperty("screens").EnumerateArray().Select(s => s.GetProperty("title").GetString()));
		var controls = model.GetProperty("screens")[0].GetProperty("root").GetProperty("children");
		Assert.Equal("Greeting", controls[1].GetProperty("boundProperty").GetString());
		Assert.Equal(["KeyInput"], model.GetProperty("globalEvents").EnumerateArray().Select(e => e.GetString()));
	}

	[Fact]
	public async Task Snapshot_holds_the_screens_and_the_loaded_data()
	{
		await board.WaitForAsync("Products", list => list.GetProperty("rows").GetArrayLength() == 3);
		var snapshot = await board.GetAsync("/api/snapshot");

		Assert.Equal("Main", snapshot.GetProperty("screens").GetProperty("activeScreen").GetString());
		var products = snapshot.GetProperty("data").EnumerateArray().Single(e => e.GetProperty("name").GetString() == "Products");
		Assert.Equal(["0.5", "3", "12"], BoardFixture.Column(products, "Price"));
	}

	[Fact]
	public async Task A_control_event_runs_the_control_script()
	{
		await board.WaitForAsync("Products", list => list.GetProperty("rows").GetArrayLength() == 3);
		var before = double.Parse((await board.GetAsync("/api/data/Clicks")).GetProperty("value").GetString()!);

		var response = await board.Client.PostAsJsonAsync("/api/events/control", new { controlName = "AddButton", eventName = "Tapped" });

		Assert.True((await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("handled").GetBoolean());
		// The script adds the number of CSV rows.
		Assert.Equal(before + 3, double.Parse((await board.GetAsync("/api/data/Clicks")).GetProperty("value").GetString()!));
	}

	[Fact]
	public async Task A_global_event_runs_its_script_with_the_event_values()
	{
		var response = await board.Client.PostAsJsonAsync("/api/events/global", new { eventName = "KeyInput", properties = new { text = "ab" } });
		var unknown = await board.Client.PostAsJsonAsync("/api/events/global", new { eventName = "SwipedUp" });

		Assert.True((await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("handled").GetBoolean());
		Assert.False((await unknown.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("handled").GetBoolean());
		Assert.EndsWith("ab", (await board.GetAsync("/api/data/LastKey")).GetProperty("value").GetString());
	}

	[Fact]
	public async Task A_bound_value_is_written_when_it_fits_the_element()
	{
		async Task<bool> Write(string path, string value) =>
			(await (await board.Client.PostAsJsonAsync("/api/bindings", new { path, value })).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("written").GetBoolean();

		Assert.True(await Write("Note", "Hi"));
		Assert.False(await Write("Clicks", "3,5"));
		// The CSV list is reloaded from its file, so its cells are not written.
		Assert.False(await Write("Products[0].Name", "Pear"));
		Assert.Equal("Hi", (await board.GetAsync("/api/data/Note")).GetProperty("value").GetString());
	}

	[Fact]
	public async Task A_parameterised_list_filters_the_csv_rows_by_the_given_parameter()
	{
		await board.WaitForAsync("Products", list => list.GetProperty("rows").GetArrayLength() == 3);

		var cheap = await board.GetAsync("/api/lists/CheapProducts?MaxPrice=5");

		Assert.Equal(["Apple", "Melon"], BoardFixture.Column(cheap, "Name"));
		Assert.Equal(HttpStatusCode.NotFound, (await board.Client.GetAsync("/api/lists/Products")).StatusCode);
	}

	[Fact]
	public async Task A_web_extension_list_gets_its_rows_from_the_extension()
	{
		var squares = await board.WaitForAsync("Squares", list => list.GetProperty("rows").GetArrayLength() == 4);

		Assert.Equal(["1", "4", "9", "16"], BoardFixture.Column(squares, "Square"));
	}

	[Fact]
	public async Task The_management_pipe_answers_the_portal_page_and_the_data_calls_the_box_web_server_relays()
	{
		// A runtime of its own: the last one started holds the management pipe.
		using var runtime = ObdenixWebRuntime.Start(new ObdenixWebRuntimeOptions { ExecutablePath = BoardFixture.ExecutablePath });
		using var client = new HttpClient { BaseAddress = new Uri(runtime.BaseUrl) };
		var id = (await (await client.PostAsync("/api/board", new ByteArrayContent(BoardFixture.BuildPackage()))).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetString();
		for (var i = 0; i < 100 && (await client.GetFromJsonAsync<JsonElement>("/api/data/Products")).GetProperty("rows").GetArrayLength() < 3; i++)
			await Task.Delay(100);
		// As the box web server sends them (RuntimeManagementService).
		var pipe = new NamedPipeClient("RuntimeManagementServerPipeName", "Runtime Management");
		Task<PipeServerResponse> Request(string messageType, object content) => pipe.Request(new PipeServerRequest { MessageType = messageType, Content = content });

		var page = await Request("GetOverviewPage", new Dictionary<string, object> { ["username"] = "admin", ["role"] = new { CanManageVisualizations = true, CanWriteData = true } });
		var data = await Request("ApiGetRuntimeData", new Dictionary<string, object> { ["name"] = "Greeting" });
		var unknown = await Request("ApiNoSuchCall", null);

		var html = (string)page.Content;
		Assert.Equal("text/html", page.ContentType);
		Assert.Contains("<span class=\"sidemenu-board-title\">Shop</span>", html);
		Assert.Contains("data-name=\"Greeting\" data-writable=\"false\"><div class=\"variable-name\">Greeting</div><div class=\"variable-type\">ObdenixString</div><div class=\"variable-value\">Hello world</div>", html);
		Assert.Contains("<div class=\"variable-list-count\">3</div>", html);
		Assert.DoesNotContain("___###!", html);
		Assert.Equal("Hello world", JsonDocument.Parse((string)data.Content).RootElement.GetProperty("ScalarData")[0].GetProperty("Value").GetString());
		Assert.Equal(501, unknown.StatusCode);

		// The board switch the portal offers: stopped, then played again.
		await Request("ApiDeactivate", id);
		Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/snapshot")).StatusCode);
		await Request("ApiActivate", id);
		Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/snapshot")).StatusCode);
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

		(await client.PostAsync("/api/board", new ByteArrayContent(BoardFixture.BuildPackage()))).EnsureSuccessStatusCode();

		Assert.Equal("pipe://" + pipeName, runtime.BaseUrl);
		Assert.Equal("Shop", (await client.GetFromJsonAsync<JsonElement>("/api/board")).GetProperty("title").GetString());
	}
}
