using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Obdenix.Runtime;
using Obdenix.Runtime.Web;
using Obdenix.Runtime.Web.Core;
using Obdenix.Runtime.Web.Management;

// The start of the web runtime, with the arguments Obdenix.Runtime.Web.Sidecar passes:
// --urls=<url> or --listen-pipe <name>, --headless, --context Hub|Preview, --preview, -Log <file>.
// A board package (.pbmx) is posted to /api/board; the runtime then plays it until the next one is posted.
string urls = null, pipeName = null, logPath = null, context = "Hub";
bool headless = false, preview = false;
for (var i = 0; i < args.Length; i++)
{
	switch (args[i])
	{
		case "--urls" when i + 1 < args.Length: urls = args[++i]; break;
		case "--listen-pipe" when i + 1 < args.Length: pipeName = args[++i]; break;
		case "--context" when i + 1 < args.Length: context = args[++i]; break;
		case "-Log" when i + 1 < args.Length: logPath = args[++i]; break;
		case "--headless": headless = true; break;
		case "--preview": preview = true; break;
		default:
			if (args[i].StartsWith("--urls=", StringComparison.Ordinal))
				urls = args[i]["--urls=".Length..];
			break;
	}
}

preview |= string.Equals(context, "Preview", StringComparison.OrdinalIgnoreCase);
// The log files go into the folder of the given file, else into Logs beside the program; without a window nothing is written
// to the console.
if (logPath != null)
	Obdenix.Common.Logging.Log.Init(Path.HasExtension(logPath) ? Path.GetDirectoryName(Path.GetFullPath(logPath)) : logPath, logInConsole: !headless);
else
	Obdenix.Common.Logging.Log.Init(Path.Combine(AppContext.BaseDirectory, "Logs"), logInConsole: !headless);
// An error entry gets its script details (the script debugger finds its errors by them) before it is kept and written.
Obdenix.Common.Logging.Log.OnLogChanged += (_, entry) => WebLogEnricher.Enrich(entry);

var builder = WebApplication.CreateBuilder();
if (headless)
	builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(kestrel =>
{
	if (pipeName == null)
		return;
	// A named pipe on Windows; elsewhere .NET names a pipe by the socket file CoreFxPipe_<name> in the temp folder.
	if (OperatingSystem.IsWindows())
		kestrel.ListenNamedPipe(pipeName);
	else
	{
		// A process that was stopped or killed leaves its socket file behind, on which the listen fails.
		var socketFile = Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName);
		File.Delete(socketFile);
		kestrel.ListenUnixSocket(socketFile);
	}
});
if (pipeName == null && urls != null)
	builder.WebHost.UseUrls(urls);

var app = builder.Build();
var logger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("Obdenix.Runtime.Web");
var boardsFolder = Path.Combine(AppContext.BaseDirectory, "Boards");
var gate = new SemaphoreSlim(1, 1);
PbmxPackage package = null;
BoardRuntime runtime = null;
// The boards stored in this and earlier runs, by id; the management server lists, activates and deletes them.
var boards = new Dictionary<string, PbmxPackage>();
foreach (var folder in Directory.Exists(boardsFolder) ? Directory.GetDirectories(boardsFolder) : [])
{
	if (Path.GetFileName(folder) == PbmxPackage.StateFolderName)
		continue;
	try
	{
		var stored = await PbmxPackage.LoadAsync(folder, Path.GetFileName(folder));
		boards[stored.Id] = stored;
	}
	catch (Exception ex) when (ex is IOException or InvalidDataException or System.Xml.XmlException)
	{
		logger.LogWarning(ex, "The stored board {Folder} could not be read", folder);
	}
}

// The database of a board, which holds the values it saves and plays, lies in the board's state folder.
DatabaseHelper.GetObdenixFolderFunc = id => boards.TryGetValue(id ?? string.Empty, out var stored)
	? Directory.CreateDirectory(stored.StateFolderPath)
	: new DirectoryInfo(Path.Combine(boardsFolder, id ?? string.Empty));
DatabaseHelper.GetActiveObdenixIDFunc = () => package?.Id;

// Stops the running board and plays the given one (or none); callers hold the gate.
async Task PlayAsync(PbmxPackage next)
{
	if (runtime != null)
		await runtime.DisposeAsync();
	(package, runtime) = (null, null);
	if (next == null)
		return;
	var started = new BoardRuntime(next, logger);
	await started.StartAsync();
	(package, runtime) = (next, started);
}

async Task<T> GatedAsync<T>(Func<Task<T>> action)
{
	await gate.WaitAsync();
	try
	{
		return await action();
	}
	finally
	{
		gate.Release();
	}
}

// Stores a package; a package that is refused leaves the board that plays.
async Task<PbmxPackage> StoreBoardAsync(Stream body, string id)
{
	var loaded = await PbmxPackage.ExtractAsync(body, boardsFolder, id);
	boards[loaded.Id] = loaded;
	return loaded;
}

// Stores a package and plays it.
async Task<PbmxPackage> SetCurrentBoardAsync(Stream body, string id)
{
	var loaded = await StoreBoardAsync(body, id);
	await PlayAsync(loaded);
	return loaded;
}

// The HUB posts its board with the id it uses for it (?id=); otherwise the board gets a new id.
app.MapPost("/api/board", async (HttpRequest request, string id) =>
{
	// The package is read whole first: the zip reader needs a seekable stream.
	using var body = new MemoryStream();
	await request.Body.CopyToAsync(body);
	body.Position = 0;
	try
	{
		var loaded = await GatedAsync(() => SetCurrentBoardAsync(body, id));
		return Results.Ok(new { id = loaded.Id, title = loaded.Title });
	}
	catch (Exception ex) when (ex is IOException or InvalidDataException or System.Xml.XmlException)
	{
		return Results.BadRequest(new { error = ex.Message });
	}
});

// The board's API, page and WebSocket answer under the id of the board that plays; another id answers 404.
bool Plays(string boardId) => runtime != null && boardId == package?.Id;
var board = app.MapGroup("/api/boards/{boardId}").AddEndpointFilter((context, next) =>
	Plays(context.HttpContext.Request.RouteValues["boardId"] as string) ? next(context) : ValueTask.FromResult<object>(NoBoard()));
board.MapGet("", () => Results.Ok(RenderModelBuilder.Build(package, preview)));
board.MapGet("/snapshot", () => Results.Ok(new { screens = runtime.ScreenState.CreateSnapshot(), data = runtime.CreateSnapshots() }));
board.MapGet("/data/{name}", (string name) => runtime.GetSnapshot(name) is { } snapshot ? Results.Ok(snapshot) : Results.NotFound());
// Values posted for the board's variables are written as a bound value is; the names written are answered.
board.MapPost("/data", (VariablesWrite write) => Results.Ok(new
{
	written = (write.Variables ?? []).Where(v => runtime.SetBoundValue(v.Key, v.Value.ValueKind == JsonValueKind.String ? v.Value.GetString() : v.Value.GetRawText())).Select(v => v.Key).ToList()
}));
board.MapGet("/lists/{name}", async (string name, HttpRequest request) =>
	await runtime.GetParameterizedListAsync(name, request.Query.ToDictionary(q => q.Key, q => q.Value.ToString())) is { } list ? Results.Ok(list) : Results.NotFound());
board.MapPost("/events/control", async (ControlEvent e) =>
	Results.Ok(new { handled = await runtime.ExecuteControlEventAsync(e.ControlName, e.EventName, e.Screen, e.Properties) }));
board.MapPost("/events/global", async (GlobalEvent e) => Results.Ok(new { handled = await runtime.ExecuteGlobalEventAsync(e.EventName, e.Properties) }));
board.MapPost("/bindings", (BindingWrite write) => Results.Ok(new { written = runtime.SetBoundValue(write.Path, write.Value) }));
board.MapGet("/scripts", () => Results.Ok(runtime.ListScripts()));
board.MapPost("/scripts", async (ScriptRun run) => Results.Ok(new { ran = await runtime.RunScriptActionAsync(run.Kind, run.Name, run.Args) }));

app.MapGet("/view/{boardId}", (string boardId) => Plays(boardId) ? Results.Content(BoardPage.Render(package, runtime), "text/html") : NoBoard());
app.MapGet("/styles.css", () => Results.Content(BoardPage.Styles, "text/css"));
app.UseWebSockets();
app.Map("/ws/boards/{boardId}", async (HttpContext context, string boardId) =>
{
	if (!Plays(boardId) || !context.WebSockets.IsWebSocketRequest)
		return NoBoard();
	using var socket = await context.WebSockets.AcceptWebSocketAsync();
	await BoardWebSocket.RunAsync(socket, runtime, context.RequestAborted);
	return Results.Empty;
});

// The box web server hands the portal's pages and the management calls to this server over its pipe.
if (!preview)
{
	Obdenix.Runtime.RuntimeApplication.Current.HostName = System.Net.Dns.GetHostName();
	var managementServiceClient = new ManagementServiceClient();
	var managementServer = new RuntimeManagementServer(new RuntimeManagementContext
	{
		GetActiveRuntime = () => runtime,
		GetActiveBoardId = () => package?.Id,
		Boards = boards,
		BoardsFolder = boardsFolder,
		ActivateBoardAsync = id => GatedAsync(async () => { await PlayAsync(boards[id]); return runtime; }),
		// An upload activates its board once the values it brings are written.
		SetCurrentBoardAsync = (body, id) => GatedAsync(() => StoreBoardAsync(body, id)),
		StopActiveBoardAsync = () => GatedAsync(async () => { await PlayAsync(null); return true; }),
		DeleteBoardAsync = id => GatedAsync(async () =>
		{
			if (package?.Id == id)
				await PlayAsync(null);
			if (boards.Remove(id, out var removed))
				Directory.Delete(removed.FolderPath, true);
			return true;
		}),
		// A browser shows the board that plays; there is no display to switch or capture.
		ShowBoard = _ => { },
		CaptureScreenshotAsync = () => Task.FromResult<byte[]>(null),
		ManagementServiceClient = managementServiceClient,
		WebServerClient = new WebServerClient(managementServiceClient),
		Architecture = System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString(),
		Version = Obdenix.Runtime.VersionHelper.GetCurrentVersion().ToString()
	});
	managementServer.Start();
	app.Lifetime.ApplicationStopping.Register(managementServer.Stop);
}

app.Run();

static IResult NoBoard() => Results.NotFound(new { error = "No board is running." });
