using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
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
// The log files go into the folder of the given file; without a window nothing is written to the console.
if (logPath != null)
	Obdenix.Common.Logging.Log.Init(Path.HasExtension(logPath) ? Path.GetDirectoryName(Path.GetFullPath(logPath)) : logPath, logInConsole: !headless);
else
	Obdenix.Common.Logging.Log.Init(logInConsole: !headless);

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
		kestrel.ListenUnixSocket(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName));
});
if (pipeName == null && urls != null)
	builder.WebHost.UseUrls(urls);

var app = builder.Build();
var logger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("Obdenix.Runtime.Web");
var boardsFolder = Path.Combine(AppContext.BaseDirectory, "Boards");
var gate = new SemaphoreSlim(1, 1);
PbmxPackage package = null;
BoardRuntime runtime = null;
// The boards stored in this run, by id; the management server lists, activates and deletes them.
var boards = new Dictionary<string, PbmxPackage>();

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

// Stores a package and plays it.
async Task<PbmxPackage> SetCurrentBoardAsync(Stream body, string id)
{
	await PlayAsync(null);
	var loaded = await PbmxPackage.ExtractAsync(body, boardsFolder, id);
	boards[loaded.Id] = loaded;
	await PlayAsync(loaded);
	return loaded;
}

app.MapPost("/api/board", async (HttpRequest request) =>
{
	// The package is read whole first: the zip reader needs a seekable stream.
	using var body = new MemoryStream();
	await request.Body.CopyToAsync(body);
	body.Position = 0;
	try
	{
		var loaded = await GatedAsync(() => SetCurrentBoardAsync(body, null));
		return Results.Ok(new { id = loaded.Id, title = loaded.Title });
	}
	catch (Exception ex) when (ex is IOException or InvalidDataException or System.Xml.XmlException)
	{
		return Results.BadRequest(new { error = ex.Message });
	}
});

app.MapGet("/api/board", () => package == null ? NoBoard() : Results.Ok(RenderModelBuilder.Build(package, preview)));
app.MapGet("/api/snapshot", () => runtime == null ? NoBoard() : Results.Ok(new { screens = runtime.ScreenState.CreateSnapshot(), data = runtime.CreateSnapshots() }));
app.MapGet("/api/data/{name}", (string name) => runtime?.GetSnapshot(name) is { } snapshot ? Results.Ok(snapshot) : Results.NotFound());
app.MapGet("/api/lists/{name}", async (string name, HttpRequest request) =>
	runtime == null ? NoBoard()
	: await runtime.GetParameterizedListAsync(name, request.Query.ToDictionary(q => q.Key, q => q.Value.ToString())) is { } list ? Results.Ok(list)
	: Results.NotFound());
app.MapPost("/api/events/control", async (ControlEvent e) =>
	runtime == null ? NoBoard() : Results.Ok(new { handled = await runtime.ExecuteControlEventAsync(e.ControlName, e.EventName, e.Screen, e.Properties) }));
app.MapPost("/api/events/global", async (GlobalEvent e) =>
	runtime == null ? NoBoard() : Results.Ok(new { handled = await runtime.ExecuteGlobalEventAsync(e.EventName, e.Properties) }));
app.MapPost("/api/bindings", (BindingWrite write) =>
	runtime == null ? NoBoard() : Results.Ok(new { written = runtime.SetBoundValue(write.Path, write.Value) }));
app.MapGet("/api/scripts", () => runtime == null ? NoBoard() : Results.Ok(runtime.ListScripts()));
app.MapPost("/api/scripts", async (ScriptRun run) =>
	runtime == null ? NoBoard() : Results.Ok(new { ran = await runtime.RunScriptActionAsync(run.Kind, run.Name, run.Args) }));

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
		SetCurrentBoardAsync = (body, id) => GatedAsync(() => SetCurrentBoardAsync(body, id)),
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
