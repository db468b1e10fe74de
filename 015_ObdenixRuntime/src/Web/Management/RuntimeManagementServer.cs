/*
 * Answers requests that the management service forwards over a named pipe. Each request carries a
 * message type and a content payload. HandleClientRequestAsync passes it to the handler groups
 * registered in the constructor, in order, and the first group that returns a non-null
 * ServerResult wins. The groups serve portal pages and files, device and network settings, board
 * upload, activation and deletion, data reads and pushes, function execution, and shutdown. The
 * result is copied into a PipeServerResponse; unknown types get 501, and exceptions get 500 with
 * an HTML or JSON body. The environment store and runtime configuration are built lazily and
 * shared by all handlers, and requests can only arrive after Start creates the pipe server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.StaticFiles;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Helpers;
using Obdenix.Common.Logging;
using Obdenix.Common.Models;
using Obdenix.Common.Types;
using Obdenix.Common.Win32.Enums;
using Obdenix.Designer.DataModels;
using PipeCommunication = Obdenix.HUB.Common.PipeCommunication;
using Obdenix.Runtime.Helpers;
using Obdenix.Runtime.Management;
using Obdenix.Runtime.Scripting;
using Obdenix.Runtime.Web.Core;
using Obdenix.Runtime.Web.Management.WebPortal;

namespace Obdenix.Runtime.Web.Management;

/// <summary>
/// Provides the runtime management service which allows (remote)<br/>
/// devices to connect to the runtime in order to manage it.
/// </summary>
internal sealed class RuntimeManagementServer
{
    /// <summary>
    /// Represents the server result of each request.
    /// </summary>
    internal struct ServerResult
    {
        /// <summary>
        /// Gets or sets the file bytes for the requested file.
        /// </summary>
        public byte[] FileBytes { get; set; }

        /// <summary>
        /// Gets or sets the file name as it should appear as default in the file save prompt.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the content type of the requested file.
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// Gets or sets the content of the server's response.
        /// </summary>
        public object Content { get; set; }

        /// <summary>
        /// Gets or sets the status code of the request.
        /// </summary>
        public int? StatusCode { get; set; }

        /// <summary>
        /// Gets a value indicating whether the file is shown in the browser if it is possible.
        /// </summary>
        public bool ShowFileInBrowser { get; internal set; }
    }

    /// <summary>
    /// Shared provider that maps file-name extensions to MIME types. GetContentType falls back to
    /// application/octet-stream when an extension has no entry, so every file answer carries some
    /// content type.
    /// </summary>
    private static readonly FileExtensionContentTypeProvider _contentTypeProvider = new();

    /// <summary>
    /// Created by Start, which passes HandleClientRequestAsync as the callback for every request
    /// the pipe receives.
    /// </summary>
    private PipeCommunication.NamedPipeServer _pipeServer;
    /// <summary>
    /// Its token is handed to the pipe server's RunAsync loop; Stop cancels it to end the loop.
    /// </summary>
    private CancellationTokenSource _pipeServerCancellation;
    /// <summary>
    /// Supplies the installed boards, the active board and runtime, the boards folder, screenshots
    /// and the management service client used by nearly every handler.
    /// </summary>
    private readonly RuntimeManagementContext _context;

    /// <summary>
    /// Backing field for EnvironmentStore; it stays null until a handler first needs environment
    /// values.
    /// </summary>
    private WebEnvironmentService _environmentStore;

    /// <summary>
    /// Built on first access with ??= and then reused, so all environment reads and writes in this
    /// class go through one instance bound to the management service client.
    /// </summary>
    private WebEnvironmentService EnvironmentStore =>
        _environmentStore ??= new WebEnvironmentService(_context.ManagementServiceClient);

    /// <summary>
    /// Backing field for RuntimeConfiguration; loaded once and then cached for the lifetime of this
    /// server object.
    /// </summary>
    private WebRuntimeConfiguration _runtimeConfiguration;

    /// <summary>
    /// Loaded on first use and cached, so property edits in ProcessApiPropertiesAsync and
    /// ProcessApiPropertiesUpdatedAsync change this same object before SaveXmlAsync persists it.
    /// </summary>
    private WebRuntimeConfiguration RuntimeConfiguration =>
        _runtimeConfiguration ??= WebRuntimeConfiguration.Load();

    /// <summary>
    /// Key that UpdatePropertiesFromForm parses as an integer, with 100 as the fallback, instead of
    /// copying the raw form text.
    /// </summary>
    private const string MaxLogCountKey = "MaxLogCount";
    /// <summary>
    /// Key that UpdatePropertiesFromForm parses as a LogLevel, with Information as the fallback;
    /// like MaxLogCountKey it is kept when a form omits it.
    /// </summary>
    private const string MinimumLogLevelKey = "MinimumLogLevel";
    /// <summary>
    /// Name of the environment variable the management service stores the debug flag under; both
    /// the read and the write debug-mode handlers use it.
    /// </summary>
    private const string DebugModeVariableName = "DebugMode";
    /// <summary>
    /// Pause, in milliseconds, between scheduling the update shutdown and calling Environment.Exit,
    /// so the pipe has time to send the acknowledgement first.
    /// </summary>
    private const int ShutdownForUpdateDelayMs = 1000;

    /// <summary>
    /// Message types whose exceptions are not written to the critical log; the error is still
    /// returned to the caller in the response.
    /// </summary>
    private readonly List<string> _ignoreErrorLoggingEndpoints = new();

    /// <summary>
    /// The provider operations, in dispatch order. Each handler handles one logical
    /// group of endpoints and returns a non-null result when it recognizes the request.
    /// </summary>
    private readonly List<Func<PipeCommunication.PipeServerRequest, Task<ServerResult?>>> _handlers = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="RuntimeManagementServer"/> class.
    /// </summary>
    public RuntimeManagementServer(RuntimeManagementContext context)
    {
        // Stored before any handler is registered; the handler lambdas only read it when a request
        // arrives.
        _context = context;

        // Screenshot failures are kept out of the critical log; they still produce a 500 response.
        _ignoreErrorLoggingEndpoints.Add("ApiGetScreenshot");

        // Registration order is the dispatch order. Each message type appears in one group's
        // switch only, so today order only decides how many switches run before a match; a type
        // placed in two groups would be answered by the earlier one.
        RegisterPortalPageHandlers();
        RegisterDeviceInfoHandlers();
        RegisterObdenixHandlers();
        RegisterDataDebuggerHandlers();
        RegisterHardwareHandlers();
    }

    private void RegisterPortalPageHandlers()
    {
        // Portal group: builds HTML pages, the icon, screenshots and files for the browser. Its
        // default branch returns null so dispatch moves on to the next group.
        _handlers.Add(async request =>
        {
            switch (request.MessageType)
            {
                case "GetOverviewPage":
                    // The overview page receives the raw content, which carries the user name and
                    // role flags parsed inside ProcessOverviewPage.
                    return ProcessOverviewPage(request.Content);
                case "GetFavicon":
                    return await ProcessFaviconAsync().ConfigureAwait(false);
                case "GetScreenshotImage":
                    return await ProcessScreenshotImageAsync(request.Content).ConfigureAwait(false);
                case "GetLoginPage":
                    // Content is a flag that says whether the last login attempt failed;
                    // GetLoginPageAsync shows an error message only when it is false.
                    return GetLoginPageAsync(request.Content);
                // Resource executions
                case "ResourceUpload":
                    return await ProcessResourceUploadPageAsync(request.Content).ConfigureAwait(false);
                case "ResourceDownload":
                    // Download of a single resource of the running board, as opposed to GetFile
                    // and GetLocalFile, which read from the Assets and local-state folders.
                    return await ProcessRessourcesAsync(request.Content).ConfigureAwait(false);
                // Devices api endpoints
                case "GetFile":
                    return await ProcessFileAsync(request.Content).ConfigureAwait(false);
                case "GetLocalFile":
                    return await ProcessLocalFileAsync(request.Content).ConfigureAwait(false);
                // Logs execution
                case "DeleteRuntimeLogs":
                    // Deletes the log files and then answers with an empty result; an exception
                    // here reaches the dispatcher's catch and becomes a 500 HTML answer.
                    await Log.DeleteLogFilesAsync().ConfigureAwait(false);
                    // default(ServerResult) inside the nullable return type is a value, not null,
                    // so the request counts as handled and the caller gets a successful response
                    // with no content, status code or file.
                    return default(ServerResult);
                default:
                    // Null means this group does not know the type; the dispatcher then asks the
                    // next group.
                    return null;
            }
        });
    }

    private void RegisterDeviceInfoHandlers()
    {
        // Device group: most answers are strings wrapped by WithContent, which leaves status code
        // and content type unset. The two display changes return their own ServerResult so they
        // can carry a 400 status.
        _handlers.Add(async request =>
        {
            switch (request.MessageType)
            {
                case "ApiGetDeviceInfo":
                    return WithContent(await ProcessApiDeviceInfoAsync().ConfigureAwait(false));
                case "ApiGetHostname":
                    return WithContent(ProcessApiHostname());
                case "ApiGetSystemProperties":
                    return WithContent(await ProcessApiGetSystemPropertiesAsync().ConfigureAwait(false));
                case "ApiSystemProperties":
                    // Replaces the whole set of environment values with the submitted form;
                    // compare ApiUpdateSystemProperties below, which only merges the keys it is
                    // given.
                    return WithContent(await ProcessApiSystemPropertiesAsync(request.Content).ConfigureAwait(false));
                case "ApiUpdateSystemProperties":
                    // Merges only the given keys into the stored environment values and never
                    // removes any.
                    return WithContent(await ProcessApiUpdateSystemPropertiesAsync(request.Content).ConfigureAwait(false));
                // Proxy execution
                case "ApiGetProxy":
                    return WithContent(ProcessApiGetProxy());
                case "ApiProxy":
                    return WithContent(ProcessApiProxy(request.Content));
                // IPv4 Connections
                case "ApiGetConnections":
                    return WithContent(ProcessApiGetConnections());
                case "ApiConnections":
                    return WithContent(ProcessApiConnections(request.Content));
                // Display execution
                case "ApiGetDisplay":
                    return WithContent(ProcessApiDisplaySettings());
                case "ApiDisplay":
                    // Returns its own ServerResult because invalid numbers must be answered with
                    // status 400 rather than thrown.
                    return await ProcessApiDisplaySettingsChangeAsync(request.Content).ConfigureAwait(false);
                // Display resolution execution
                case "ApiGetDisplayResolution":
                    return WithContent(ProcessApiDisplayResolution());
                case "ApiDisplayResolution":
                    return await ProcessApiDisplayResolutionChangeAsync(request.Content).ConfigureAwait(false);
                // Environmentid execution
                case "ApiGetEnvironmentId":
                    return WithContent(ProcessGetEnvironmentId());
                case "ApiSetEnvironmentId":
                    // Content is passed on only when it is a string; any other type becomes null,
                    // which ProcessSetEnvironmentIdAsync stores as an empty id.
                    return WithContent(await ProcessSetEnvironmentIdAsync(request.Content as string)
                        .ConfigureAwait(false));
                // Added to read and write voip specific info from/to the obdenix
                case "ApiGetVoip":
                    return WithContent(await ProcessApiGetVoipDataAsync().ConfigureAwait(false));
                case "ApiSetVoip":
                    await ProcessApiSetVoipDataAsync(request.Content).ConfigureAwait(false);
                    // The set handler returns nothing, so the answer carries an empty object as
                    // content rather than null.
                    return WithContent(new { });
                // Certificates
                case "GetVisualizationCertificates":
                    // Lists the visualization certificates of every certificate store that holds
                    // at least one.
                    return WithContent(await ProcessGetVisualizationCertificatesAsync().ConfigureAwait(false));
                default:
                    return null;
            }
        });
    }

    private void RegisterObdenixHandlers()
    {
        // Board group: lists, uploads, activates, deactivates and deletes boards, reads logs and
        // manages the configuration properties.
        _handlers.Add(async request =>
        {
            switch (request.MessageType)
            {
                // obdeNixs execution
                case "ApiGetObdenixs":
                    return WithContent(ProcessApiObdenixList());
                case "ApiClearObdenixsFolder":
                    // Deletes every board through the context and then recreates an empty boards
                    // folder.
                    return WithContent(await ProcessApiClearObdenixsFolderAsync().ConfigureAwait(false));
                case "ApiActivate":
                    // Activation and deactivation build their own ServerResult so a 404 or 500
                    // status can accompany the JSON error text.
                    return await ProcessApiActivateAsync(request.Content).ConfigureAwait(false);
                case "ApiDeactivate":
                    return await ProcessApiDeactivateAsync(request.Content).ConfigureAwait(false);
                case "ApiDeleteObdenix":
                    return WithContent(await ProcessApiDeleteAsync(request.Content).ConfigureAwait(false));
                case "ApiUpload":
                    // Upload also activates and shows the new board before answering with the
                    // ACTIVE message.
                    return WithContent(await ProcessApiUploadAsync(request.Content).ConfigureAwait(false));
                case "ApiGetLogList":
                    return WithContent(await ProcessApiLogListAsync(request.Content).ConfigureAwait(false));
                case "ApiGetDefaultobdenix":
                    return WithContent(ProcessApiDefaultObdenix());
                case "ApiGetProperties":
                    return WithContent(ProcessApiGetProperties());
                case "ApiProperties":
                    return WithContent(await ProcessApiPropertiesAsync(request.Content).ConfigureAwait(false));
                case "ApiPropertiesupdated":
                    await ProcessApiPropertiesUpdatedAsync().ConfigureAwait(false);
                    // WithContent(null) is still a non-null result, so the request counts as
                    // handled and is answered with empty content.
                    return WithContent(null);
                case "ApiGetResourcelist":
                    return WithContent(await ProcessApiResourceListAsync(request.Content).ConfigureAwait(false));
                default:
                    return null;
            }
        });
    }

    private void RegisterDataDebuggerHandlers()
    {
        // Data group: browses, reads and writes the data elements of the running board or of a
        // stored board database, and serves the data debugger and script debugger.
        _handlers.Add(async request =>
        {
            switch (request.MessageType)
            {
                case "ApiGetDatabrowse":
                    return WithContent(ProcessApiDataBrowse());
                case "ApiGetDataDebuggerTree":
                    return WithContent(ProcessApiGetDataDebuggerTree());
                case "ApiGetDataDebuggerPreview":
                    return WithContent(ProcessApiGetDataDebuggerPreview(request.Content));
                case "ApiDataDebuggerAction":
                    // Runs a method on a node of the data debugger tree; the node and its
                    // arguments come from a JSON map in the content.
                    return WithContent(await ProcessApiDataDebuggerActionAsync(request.Content)
                        .ConfigureAwait(false));
                case "ApiDataDebuggerRunScript":
                    return WithContent(await ProcessApiDataDebuggerRunScriptAsync(request.Content)
                        .ConfigureAwait(false));
                case "ApiGetDataread":
                    // Reads one or more comma-separated elements and answers with their values as
                    // JSON objects.
                    return WithContent(ProcessApiDataRead(request.Content));
                case "ApiGetRuntimeData":
                    return WithContent(ProcessApiGetData(request.Content));
                case "ApiRuntimeData":
                    // Pushes an instruction set either to the running board or into another
                    // board's stored database.
                    return WithContent(await ProcessApiPostDataAsync(request.Content).ConfigureAwait(false));
                case "ApiGetVariables":
                    return WithContent(await ProcessApiGetVariablesAsync(request.Content).ConfigureAwait(false));
                case "ApiDatapush":
                    // Overwrites one element from Base64 data in the form payload.
                    return WithContent(ProcessApiDataPush(request.Content));
                case "ApiGetStoredEdge":
                    return WithContent(await ProcessApiGetStoredEdgeAsync(request.Content).ConfigureAwait(false));
                case "ApiSetStoredEdge":
                    return WithContent(await ProcessApiSetStoredEdgeAsync(request.Content).ConfigureAwait(false));
                default:
                    return null;
            }
        });
    }

    private void RegisterHardwareHandlers()
    {
        // Hardware group: screenshots, Wi-Fi, function scripts, restart and update shutdown, audio
        // devices and the debug flag.
        _handlers.Add(async request =>
        {
            switch (request.MessageType)
            {
                case "ApiGetScreenshot":
                    // Answers with PNG bytes or a 503 JSON error; failures are kept out of the
                    // critical log through _ignoreErrorLoggingEndpoints.
                    return await ProcessApiScreenshotAsync().ConfigureAwait(false);
                // Wifi + Hardware
                case "ApiGetWifiNetworks":
                    return WithContent(await GetWifiNetworksAsync().ConfigureAwait(false));
                case "ApiConnectWifi":
                    // Connection results are reported through the status code: 200 only for a
                    // "Success" answer, 400 otherwise.
                    return await ConnectWifiAsync(request.Content).ConfigureAwait(false);
                case "ApiDisconnectWifi":
                    await DisconnectWifiAsync().ConfigureAwait(false);
                    return default(ServerResult);
                // Functions
                case "ApiGetFunctions":
                    // Non-string content becomes null, which GetFunctionScriptsAsync treats as a
                    // request for every function.
                    return await GetFunctionScriptsAsync(request.Content as string).ConfigureAwait(false);
                case "ApiGetFunctionParameter":
                    return await GetParameterAsync(request.Content).ConfigureAwait(false);
                case "ApiExecuteFunction":
                    return await ExecuteFunctionAsync(request.Content).ConfigureAwait(false);
                // Not used anymore, but request is still sent by management service
                case "ClearTimezoneCacheInstruction":
                    // Clears the process-wide time zone cache and answers with an empty result.
                    ProcessClearTimezoneCache();
                    return default(ServerResult);
                // Restart Runtime Admin Tool
                case "StartRuntimeRestartTool":
                    // Starts the restart tool without arguments; the request is answered right
                    // away without waiting for the tool.
                    StartUpdateToolM(null);
                    return default(ServerResult);
                // Shut this runtime down so the management service can install an update.
                // Answered before the process terminates so the management service can wait for it.
                case "ShutdownRuntimeForUpdate":
                    // Only schedules the exit on a background task; the empty result below is
                    // returned first so the pipe can still answer.
                    ScheduleShutdownForUpdate();
                    return default(ServerResult);
                // Audio device management
                case "GetAudioOutputDevices":
                    return WithContent(await ProcessGetAudioOutputDevices().ConfigureAwait(false));
                case "SetAudioOutputDevice":
                    // The whole request is passed, since ReadDeviceIndex reads the device index
                    // from its content.
                    return WithContent(await ProcessSetAudioOutputDevice(request).ConfigureAwait(false));
                case "GetCaptureDevices":
                    return WithContent(await ProcessGetCaptureDevices().ConfigureAwait(false));
                case "SetCaptureDevice":
                    return WithContent(await ProcessSetCaptureDevice(request).ConfigureAwait(false));
                // Debug mode
                case "ApiGetDebugMode":
                    return WithContent(await ProcessApiGetDebugMode().ConfigureAwait(false));
                case "ApiSetDebugMode":
                    // Invalid or missing values are ignored silently, and the answer is the same
                    // empty result either way.
                    await ProcessApiSetDebugMode(request.Content).ConfigureAwait(false);
                    return default(ServerResult);
                default:
                    return null;
            }
        });
    }

    /// <summary>
    /// Starts the runtime management service.
    /// </summary>
    public void Start()
    {
        // Pipe name, display name and the callback that turns each received request into a
        // response.
        _pipeServer = new PipeCommunication.NamedPipeServer("RuntimeManagementServerPipeName",
            "Runtime Management", HandleClientRequestAsync);
        // RunAsync is started without being awaited so Start returns at once; the cancellation
        // source is created inline so Stop can reach its token.
        _ = _pipeServer.RunAsync((_pipeServerCancellation = new CancellationTokenSource()).Token);
        Log.Info("The Runtime Management server has started.");
    }

    /// <summary>
    /// Stop the runtime management service.
    /// </summary>
    public void Stop()
    {
        // Null-conditional, so Stop before Start only writes the log line; the pipe server object
        // itself is left in place.
        _pipeServerCancellation?.Cancel();
        Log.Info("The Runtime Management server has stopped.");
    }

    /// <summary>
    /// Handles the requests received from the runtime management pipe server.
    /// </summary>
    public async Task<PipeCommunication.PipeServerResponse> HandleClientRequestAsync(
        PipeCommunication.PipeServerRequest pipeServerRequest)
    {
        // A fresh response per request; IsSuccessful is set only on the normal path, while the
        // catch sets HasError and a 500 status instead.
        var response = new PipeCommunication.PipeServerResponse();
        // Default result used when no group recognizes the request, until the 501 answer replaces
        // it.
        var result = new ServerResult();

        try
        {
            // Health check answered before any handler runs, with success and no content.
            if (pipeServerRequest.MessageType == "PingData")
            {
                // Marks the exchange as successful even though no handler produced a result.
                response.IsSuccessful = true;
                return response;
            }

            // Dispatch to the first handler group that recognizes the request.
            var handled = false;

            // Groups are awaited one after another. A group that does not know the type returns
            // null at once, so a hardware request first passes through the four switches
            // registered before its own.
            foreach (var handler in _handlers)
            {
                // Exceptions thrown inside any handler propagate out of this await to the catch
                // below.
                var handlerResult = await handler(pipeServerRequest).ConfigureAwait(false);

                // Property pattern on the nullable: matches only when the group returned a value
                // and binds the unwrapped ServerResult.
                if (handlerResult is { } recognized)
                {
                    result = recognized;
                    handled = true;
                    break;
                }
            }

            if (!handled)
            {
                // Unknown types do not throw; they get a 501 JSON result and still count as a
                // successful pipe exchange.
                result = ProcessNotYetPorted(pipeServerRequest.MessageType);
            }

            // Set process result and return it to the runtime management service
            response.Content = result.Content;
            // Every ServerResult field is copied. IsFile depends only on FileBytes being non-null,
            // so a result with bytes is sent as a file even when Content is also set.
            response.ContentType = result.ContentType;
            response.StatusCode = result.StatusCode;
            response.IsFile = result.FileBytes != null;
            response.FileBytes = result.FileBytes;
            response.FileName = result.FileName;
            // Set after all fields are copied, including for 4xx and 5xx results that handlers
            // returned instead of throwing.
            response.IsSuccessful = true;
            response.ShowFileInBrowser = result.ShowFileInBrowser;
            return response;
        }
        catch (Exception e)
        {
            // Listed endpoints skip the critical log, but their error text still goes back in the
            // response below.
            if (!_ignoreErrorLoggingEndpoints.Contains(pipeServerRequest.MessageType))
            {
                await Log.Critical(e.ToString()).ConfigureAwait(false);
            }

            response.HasError = true;
            // ErrorMessage carries the full exception text, including stack trace and inner
            // exceptions.
            response.ErrorMessage = e.ToString();
            // All exceptions from handlers map to 500, regardless of the exception type.
            response.StatusCode = 500;

            // Just return Internal server error directly to the browser.
            if (!pipeServerRequest.MessageType.StartsWith("Api", StringComparison.InvariantCultureIgnoreCase))
            {
                // Requests whose type does not start with "Api" (compared case-insensitively) are
                // browser pages, so they get text/html with no body set here; for example GetFile
                // takes this path, apiGetHostname the other.
                response.ContentType = "text/html";
            }
            else
            {
                // Api requests get a JSON body with only the exception message, for example
                // {"error":"No Obdenix is currently running."} when GetActiveData finds no board.
                response.Content = ProcessJsonError(e.Message);
                response.ContentType = "application/json";
            }
        }

        return response;
    }

    /// <summary>
    /// Wraps a handler's return value as Content and leaves status code and content type null and
    /// FileBytes empty, so the response is sent as a successful non-file answer.
    /// </summary>
    private static ServerResult WithContent(object content)
    {
        return new ServerResult { Content = content };
    }

    /// <summary>
    /// Returns the last write timestamp of the folder containing the uploaded Obdenix files.
    /// </summary>
    /// <param name="folderPath">Absolute folder path.</param>
    /// <returns>ISO 8601 formatted file time or <see cref="string.Empty"/> if not available.</returns>
    private static string BoardUploadTime(string folderPath)
    {
        // Any exception while reading the folder, such as access denied, gives the same empty
        // string as a missing folder.
        try
        {
            if (Directory.Exists(folderPath))
            {
                var lastModified = Directory.GetLastWriteTimeUtc(folderPath);
                // Round-trip "o" format of the UTC time, which has seven fractional second digits
                // and a trailing Z, written with the invariant culture.
                return lastModified.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        catch
        {
            // Intentionally ignored
        }

        // Reached both when the folder does not exist and when reading its time failed.
        return string.Empty;
    }

    /// <summary>
    /// Returns a json string with the given error message.
    /// </summary>
    /// <param name="message">Error message.</param>
    /// <returns>The json string with the given error message.</returns>
    private static string ProcessJsonError(string message)
    {
        // The serializer escapes the message itself; a null message becomes an empty string,
        // giving {"error":""}.
        return JsonConvert.SerializeObject(new { error = message ?? string.Empty });
    }

    /// <summary>
    /// Returns a json string with the given error message and error id.
    /// </summary>
    /// <param name="errorMessage">Error message.</param>
    /// <param name="errorID">Error ID.</param>
    /// <returns>The json string with the given error message and error id.</returns>
    private static string ProcessJsonError(string errorMessage, string errorID)
    {
        // Forwards with null details, which the three-argument overload writes as an empty string.
        return ProcessJsonError(errorMessage, errorID, null);
    }

    /// <summary>
    /// Returns a json string with the given error message, error id and details.
    /// </summary>
    /// <param name="errorMessage">Error message.</param>
    /// <param name="errorID">Error ID.</param>
    /// <param name="errorDetails">Error details.</param>
    /// <returns>The json string with the given error message and error id.</returns>
    private static string ProcessJsonError(string errorMessage, string errorID, string errorDetails)
    {
        // Hand-built template. The doubled braces produce the literal braces of the JSON object,
        // and CRLF plus tab give the same layout as the other hand-written answers.
        const string messageFormat = "{{\r\n\t\"error\": \"{0}\",\r\n\t\"errorID\": \"{1}\",\r\n\t\"errorDetails\": \"{2}\"\r\n}}";

        // Each value is escaped with JsonEscape before insertion. A null message is sent as
        // "Unknown error.", while null id and details become empty strings.
        return messageFormat.ReplaceWith(errorMessage?.JsonEscape() ?? "Unknown error.", errorID?.JsonEscape() ?? string.Empty,
            errorDetails?.JsonEscape() ?? string.Empty);
    }

    /// <summary>
    /// Returns the not-yet-ported result for the given message type.
    /// </summary>
    private static ServerResult ProcessNotYetPorted(string messageType)
    {
        // 501 with a JSON body naming the message type; HandleClientRequestAsync still marks such
        // an exchange successful.
        return new ServerResult
        {
            StatusCode = 501,
            ContentType = "application/json",
            Content = JsonConvert.SerializeObject(new
            {
                error = $"The endpoint '{messageType}' is not yet ported to the web runtime."
            })
        };
    }

    /// <summary>
    /// Gets the currently running Obdenix instance, if any.
    /// </summary>
    private static Data GetActiveData()
    {
        // Throws instead of returning null, so a data handler that calls this fails inside its own
        // catch, which adds its own message and rethrows or returns an error.
        return RuntimeApplication.Current.Data ??
               throw new InvalidOperationException("No Obdenix is currently running.");
    }

    private string ProcessApiDataBrowse()
    {
        try
        {
            // Builds {"pushableElements":[...]}. Each element has name and type, taken from Item1
            // of the browsed value, plus an optional constraint taken from Item2.
            var payloadObject = new JArray();

            foreach (var variableKvp in DataUpdateHelper.BrowseVariablesWithConstraints(GetActiveData()))
            {
                var elementObject = new JObject
                {
                    ["name"] = variableKvp.Key,
                    ["type"] = variableKvp.Value.Item1
                };

                var constraint = variableKvp.Value.Item2;

                // No "constraint" key is written when the constraint or its value is null, or when
                // its type is neither string nor number.
                if (constraint?.Value is not null)
                {
                    if (constraint.Type == ConstraintType.StringConstraint)
                    {
                        // A string constraint lists only the allowed values as a plain array.
                        var constraintValue = (ElementConstraintCollection)constraint.Value;

                        elementObject.Add("constraint", new JObject
                        {
                            ["type"] = constraint.Type.ToString(),
                            ["values"] = new JArray(constraintValue.Select(value => value.Value))
                        });
                    }
                    else if (constraint.Type == ConstraintType.NumberConstraint)
                    {
                        // A number constraint is sent as min, max and tickSize.
                        var constraintValue = (NumberConstraint)constraint.Value;

                        elementObject.Add("constraint", new JObject
                        {
                            ["type"] = constraint.Type.ToString(),
                            ["min"] = constraintValue.Min,
                            ["max"] = constraintValue.Max,
                            ["tickSize"] = constraintValue.TickSize
                        });
                    }
                }

                payloadObject.Add(elementObject);
            }

            var responseObject = new JObject
            {
                ["pushableElements"] = payloadObject
            };

            return responseObject.ToString();
        }
        catch (Exception e)
        {
            // Any failure, including no running board, is rethrown with the inner message
            // appended; the dispatcher then answers JSON 500 because the type starts with "Api".
            throw new InvalidOperationException(
                "Couldn't browse pushable data elements from the currently running Obdenix. " +
                $"(Error: {e.Message})", e);
        }
    }

    private string ProcessApiGetDataDebuggerTree()
    {
        // Without an active runtime the tree is an empty JSON object rather than an error.
        var runtime = _context.GetActiveRuntime();

        return runtime != null
            ? WebDataDebugger.SerializeDataExplorerTree(runtime)
            : new JObject().ToString();
    }

    private string ProcessApiGetDataDebuggerPreview(object args)
    {
        var runtime = _context.GetActiveRuntime();

        if (runtime == null)
        {
            // Without an active runtime the answer is the JSON literal null.
            return "null";
        }

        // Content is turned into text and parsed as a flat string map. Null content gives an empty
        // string, which the serializer reads as null, so the map falls back to empty.
        var parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(
            Convert.ToString(args, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty) ??
            new Dictionary<string, string>();

        // Missing keys leave id, name or type null, and these nulls are passed on to the preview
        // unchanged.
        parameters.TryGetValue("id", out var id);
        parameters.TryGetValue("name", out var name);
        parameters.TryGetValue("type", out var type);

        // Node lookup and serialization are done entirely by WebDataDebugger from the three
        // strings.
        var preview = WebDataDebugger.SerializeNodePreview(runtime, id, name, type);

        return preview;
    }

    /// <summary>
    /// Executes the method with the given arguments on the node with the given name and category.
    /// The arguments string contains the payload sent by the browser wrapped into a json
    /// collection under the key 'args'.
    /// </summary>
    private async Task<string> ProcessApiDataDebuggerActionAsync(object args)
    {
        // Same guard as the preview: no active runtime answers the JSON literal null without
        // touching the payload.
        var runtime = _context.GetActiveRuntime();

        if (runtime == null)
        {
            return "null";
        }

        var parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(
            Convert.ToString(args, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty) ??
            new Dictionary<string, string>();

        parameters.TryGetValue("id", out var id);
        parameters.TryGetValue("name", out var name);
        parameters.TryGetValue("type", out var type);
        // "args" holds a JSON array encoded as a string inside the map, for example
        // {"id":"4","args":"[\"1\",\"x\"]"}.
        parameters.TryGetValue("args", out var argsString);

        // A missing or empty args value gives null method arguments; otherwise that example yields
        // a list with "1" and "x".
        var methodArgs = string.IsNullOrEmpty(argsString)
            ? null
            : JsonConvert.DeserializeObject<List<string>>(argsString);

        var actionResult = await WebDataDebugger.SerializeNodeActionAsync(runtime, id, name, type, methodArgs)
            .ConfigureAwait(false);

        return actionResult;
    }

    /// <summary>
    /// Executes the script of the Script Debugger on the running script engine and returns
    /// the errors logged since the start of the run.
    /// </summary>
    private async Task<string> ProcessApiDataDebuggerRunScriptAsync(object args)
    {
        // The script text is the whole content; null content runs an empty script.
        var expression = Convert.ToString(args, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
        // Taken before evaluation so that only errors logged during or after this run are
        // returned.
        var since = DateTime.Now;

        var scriptEvaluator = _context.GetActiveRuntime()?.ScriptEvaluator;

        if (scriptEvaluator != null)
        {
            // Without an active runtime no script runs, but errors since the timestamp are still
            // serialized and returned.
            await scriptEvaluator.EvalAsync(expression, "UserEnteredScript").ConfigureAwait(false);
        }

        return WebDataDebugger.SerializeScriptDebuggerErrors(since);
    }

    /// <summary>
    /// Processes the API data read request from the device.
    /// The the name of the requested data element is
    ///   extracted from the given parameters, then its
    ///   value is passed on to the caller.
    /// </summary>
    private string ProcessApiDataRead(object args)
    {
        // The args contain form data, meaning we always receive a dictionary
        var formData = JsonConvert.DeserializeObject<Dictionary<string, string>>(
            Convert.ToString(args, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty) ??
            new Dictionary<string, string>();

        // Starts null so the first element is appended without a separator.
        string payloadObject = null;

        try
        {
            // Extract data
            var data = GetActiveData();

            // "name" has priority; "datakey" is only read when name is missing or blank.
            formData.TryGetValue("name", out var dataSourceNames);

            if (string.IsNullOrWhiteSpace(dataSourceNames))
            {
                formData.TryGetValue("datakey", out dataSourceNames);

                if (string.IsNullOrWhiteSpace(dataSourceNames))
                {
                    // A blank name is answered with a JSON error string as content instead of an
                    // exception.
                    return ProcessJsonError("Data source name is not valid.", "DATAKEYINVALID");
                }
            }

            // Each comma-separated name is read separately. Any name that cannot be read throws,
            // and the whole answer is discarded.
            var readableElements = dataSourceNames.Split(',');

            foreach (var element in readableElements)
            {
                // Elements are joined with ",\n" and not wrapped in an array; for example "a, b"
                // gives two objects separated by a comma.
                payloadObject += !string.IsNullOrEmpty(payloadObject) ? ",\n" : string.Empty;
                // Names are trimmed, so "a, b" reads the elements "a" and "b".
                payloadObject += ReadElementAsJson(data, element.Trim());
            }
        }
        catch (Exception e)
        {
            throw new InvalidOperationException(
                "Couldn't read pushable data element from the currently running Obdenix. " +
                $"(Error: {e.Message})", e);
        }

        return payloadObject;
    }

    /// <summary>
    /// Processes the API get request from the device. The request contains
    /// either a data element name, or a visualization id, with form-data in
    /// the header.
    ///
    /// If a data element name is given, the specified data element's value is returned.
    ///
    /// If a visualization id is given, the specified data element's value from the
    /// given visualization database is returned. Only scalar values are supported
    /// for non-running visualizations. Destination id must not be equal to the
    /// currently running visualization's id.
    ///
    /// All data elements per default return their full value as string. Optional
    /// parameters 'lineNumber' and 'columnNames' define the properties to read.
    /// </summary>
    private string ProcessApiGetData(object args)
    {
        // The args contain form data, meaning we always receive a dictionary
        var formData = JsonConvert.DeserializeObject<Dictionary<string, string>>(
            Convert.ToString(args, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty) ??
            new Dictionary<string, string>();

        try
        {
            // Called before the visualization branch, so reading another board's stored database
            // still requires some board to be running.
            var data = GetActiveData();

            formData.TryGetValue("name", out var dataSourceNames);
            formData.TryGetValue("lineNumber", out var lineNumberStr);
            formData.TryGetValue("columnNames", out var columnNamesStr);
            formData.TryGetValue("visualizationId", out var visualizationId);

            // A blank name is answered with a JSON error string rather than an exception.
            if (string.IsNullOrWhiteSpace(dataSourceNames))
            {
                return ProcessJsonError("Data source name is not valid.", "DATAKEYINVALID");
            }

            // A visualization id that differs from the active board means a read from that board's
            // stored database; an id equal to the active board falls through to the live data.
            if (!string.IsNullOrEmpty(visualizationId) && !visualizationId.Equals(_context.GetActiveBoardId(), StringComparison.Ordinal))
            {
                if (!DatabaseHelper.ExistsObdenixDatabase(visualizationId))
                {
                    throw new FileNotFoundException($"No database found for visualization ({visualizationId})");
                }

                // Stored databases are read as whole scalar values, so a cell read via lineNumber
                // or columnNames is refused there.
                if (!string.IsNullOrEmpty(lineNumberStr) || !string.IsNullOrEmpty(columnNamesStr))
                {
                    throw new InvalidOperationException(
                        "Only scalar values can be read from visualization which are currently not running.");
                }

                // The name text is used as one variable name here; unlike the live path it is not
                // split on commas.
                var dataAccessibility = DatabaseHelper.ReadVariableAccessibility(visualizationId, dataSourceNames);
                var responseObject = new JObject
                {
                    ["ScalarData"] = new JArray
                    {
                        new JObject
                        {
                            ["Name"] = dataSourceNames,
                            ["Accessibility"] = new JObject
                            {
                                ["CanRead"] = dataAccessibility.HasFlag(DatabaseAccessibility.Read),
                                ["CanWrite"] = dataAccessibility.HasFlag(DatabaseAccessibility.Write)
                            },
                            ["Value"] = DatabaseHelper.ReadVariableValue(visualizationId, dataSourceNames, true)
                        }
                    },
                    ["ListData"] = new JArray()
                };

                return responseObject.ToString();
            }

            // Names are split on commas and trimmed, for example "Temp, Rows" becomes "Temp" and
            // "Rows".
            var resultDataSourceNames = dataSourceNames.Split(',').Select(name => name.Trim()).ToArray();

            if (!string.IsNullOrEmpty(lineNumberStr) && !string.IsNullOrEmpty(columnNamesStr))
            {
                // Parsed with base 10; non-numeric text throws a FormatException, which the catch
                // below wraps.
                var lineNum = Convert.ToInt32(lineNumberStr, 10);
                var columnNames = columnNamesStr.Split(',').Select(name => name.Trim()).ToArray();

                var rowObject = DataUpdateHelper.RowToJson(data, resultDataSourceNames, lineNum, columnNames);

                return rowObject.ToString();
            }

            // Giving only one of lineNumber and columnNames is rejected rather than ignored.
            if (!string.IsNullOrEmpty(lineNumberStr) || !string.IsNullOrEmpty(columnNamesStr))
            {
                throw new InvalidOperationException(
                    "Please specify lineNumber and columnNames to read table cell by cell.");
            }

            // Neither parameter given: the full definitions of all named elements are returned.
            return BuildFormJson(data, resultDataSourceNames).ToString();
        }
        catch (Exception e)
        {
            // Errors of both the database branch and the live branch are wrapped with the same
            // read message.
            throw new InvalidOperationException(
                "Couldn't read pushable data element from the currently running Obdenix. " +
                $"(Error: {e.Message})", e);
        }
    }

    /// <summary>
    /// Processes the API data push request from the device.
    /// The name of the data element to push is extracted from the given
    ///   parameters, then its value is pushed to the the running Obdenix.
    /// </summary>
    private string ProcessApiDataPush(object args)
    {
        // The args contain form data, meaning we always receive a dictionary
        var formData = JsonConvert.DeserializeObject<Dictionary<string, string>>(
            Convert.ToString(args, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty) ??
            new Dictionary<string, string>();

        try
        {
            // Both "name" and "data" must be present; a missing one is answered with a JSON error
            // string rather than an exception.
            if (!formData.TryGetValue("name", out var name))
            {
                return ProcessJsonError("Data key is not valid.", "DATAKEYINVALID");
            }

            if (!formData.TryGetValue("data", out var data))
            {
                return ProcessJsonError("No data pushed with request.", "NODATAPUSHED");
            }

            // "data" is Base64. The decoded bytes are handed to DataUpdateHelper.Update as a
            // stream, and invalid Base64 throws a FormatException, which is wrapped below.
            using (var stream = new MemoryStream(Convert.FromBase64String(data)))
            {
                DataUpdateHelper.Update(GetActiveData(), name, stream);
            }
        }
        catch (Exception e)
        {
            throw new InvalidOperationException(
                "Couldn't push data to currently running Obdenix. " +
                $"(Error: {e.Message})", e);
        }

        // Hand-written {"message":"OK."} with CRLF and tab layout; the same text is returned by
        // several other handlers on success.
        return "{\r\n\t\"message\": \"OK.\"\r\n}";
    }

    /// <summary>
    /// Processes the API data post request which either pushes variable data to a running
    /// Obdenix, or instructs runtime to write variable data directly into database of
    /// another Obdenix visualization (which must not be the running one).
    /// </summary>
    /// <param name="args">JSON string with root element.</param>
    /// <returns>JSON string containing information if the call was successful or not.</returns>
    private async Task<string> ProcessApiPostDataAsync(object args)
    {
        try
        {
            // Content must be a non-blank string; a JObject or empty text is answered with the
            // NODATAPUSHED error.
            if (args is not string jsonString || string.IsNullOrWhiteSpace(jsonString))
            {
                return ProcessJsonError("No data pushed with request.", "NODATAPUSHED");
            }

            // Invalid JSON throws here and is reported below as UNKNOWNERROR.
            var jObject = JObject.Parse(jsonString);
            // The envelope may carry an ObdenixId that selects the target board.
            var obdenixId = jObject.Value<string>("ObdenixId");
            // The box web server wraps the posted instructions as "Content" beside the board's id.
            jsonString = jObject.Value<string>("Content") ?? jsonString;
            var instructions = JsonConvert.DeserializeObject<ObdenixDataInstructionSet>(jsonString);

            // Validation runs before either branch, so an invalid set never writes anything.
            instructions.Validate();

            // Default scenario - data elements defined in designer are pushed to running runtime.
            if (string.IsNullOrEmpty(obdenixId) || obdenixId.Equals(_context.GetActiveBoardId(), StringComparison.Ordinal))
            {
                var data = GetActiveData();

                // Every list and scalar instruction must name an existing element. One unknown
                // name aborts the whole set before anything is written.
                if (instructions.ListInstructions.Any(instruction => data[instruction.DataSourceName] == null) ||
                    instructions.ScalarInstructions.Any(instruction => data[instruction.DataSourceName] == null))
                {
                    // Thrown without a message, so the JSON error carries the default text of
                    // InvalidOperationException.
                    throw new InvalidOperationException();
                }

                // Runs the whole set without a cancellation token.
                await DataUpdateHelper.ExecuteInstructionSetAsync(data, instructions, CancellationToken.None)
                    .ConfigureAwait(false);
            }
            else
            {
                // This scenario changes variables in visualization's database.

                foreach (var scalarInstruction in instructions.ScalarInstructions)
                {
                    // For a stored board only scalar Set instructions apply; other opcodes are
                    // logged and skipped, and list instructions are not processed in this branch.
                    if (scalarInstruction.OpCode != ObdenixDataScalarInstructionType.Set)
                    {
                        Log.Warning($"{scalarInstruction.DataSourceName}: For upload defined variables only 'set' is valid.");
                        continue;
                    }

                    // Non-string data is stored in its ToString form, and the variable keeps its
                    // accessibility (a write without one would clear it).
                    var value = scalarInstruction.Data as string ?? scalarInstruction.Data.ToString();

                    // The variable's current accessibility is read first and saved together with
                    // the new value.
                    await DatabaseHelper
                        .SaveVariableValueToDatabaseAsync(obdenixId, scalarInstruction.DataSourceName, value,
                            DatabaseHelper.ReadVariableAccessibility(obdenixId, scalarInstruction.DataSourceName), true)
                        .ConfigureAwait(false);
                }
            }
        }
        catch (Exception e)
        {
            // Errors are returned as JSON content rather than thrown, so the pipe exchange reports
            // success with an error body.
            return ProcessJsonError(
                "Couldn't push data to currently running Obdenix. " +
                $"(Error: {e.Message})", "UNKNOWNERROR");
        }

        // Returned after either branch completes without an exception.
        return "{\r\n\t\"message\": \"OK.\"\r\n}";
    }

    /// <summary>
    /// Processes the API get variables request from the device. Specified type argument
    ///   defines if only scalar values should be included, or only a list elements.
    /// </summary>
    private Task<string> ProcessApiGetVariablesAsync(object args)
    {
        // The args contain form data, meaning we always receive a dictionary
        var formData = JsonConvert.DeserializeObject<Dictionary<string, string>>(
            Convert.ToString(args, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty) ??
            new Dictionary<string, string>();

        try
        {
            // Read all data
            var data = GetActiveData();

            // Optional filter: "variable" gives non-list elements, "list" gives list elements, and
            // any other or missing value gives both.
            formData.TryGetValue("type", out var typeArg);

            // Only readable elements are considered, so BuildFormJson below cannot fail on access
            // rights.
            IEnumerable<DataElement> elements = data.Elements.Where(element => element.CanRead);

            elements = typeArg switch
            {
                "variable" => elements.Where(element => element is not ListElement),
                "list" => elements.Where(element => element is ListElement),
                _ => elements
            };

            var resultDataSourceNames = elements.Select(element => element.Name).ToArray();

            // Runs synchronously and returns a completed task; because the method is not async,
            // its exceptions are thrown at the call itself.
            return Task.FromResult(BuildFormJson(data, resultDataSourceNames).ToString());
        }
        catch (Exception e)
        {
            throw new InvalidOperationException(
                "Couldn't read pushable data element from the currently running Obdenix. " +
                $"(Error: {e.Message})", e);
        }
    }

    private async Task<string> ProcessApiGetStoredEdgeAsync(object args)
    {
        try
        {
            // Expects the content already parsed as a JObject, unlike the handlers that parse
            // string maps.
            if (args is not JObject requestData)
            {
                throw new ArgumentException("Internal Error: Runtime could not read arguments JSON.");
            }

            // A missing or empty ObdenixId throws; the catch below turns that into an UNKNOWNERROR
            // JSON string.
            if (!requestData.ContainsKey("ObdenixId") ||
                string.IsNullOrEmpty(requestData.Value<string>("ObdenixId")))
            {
                throw new ArgumentNullException("Obdenix ID must be defined.");
            }

            var obdenixId = requestData.Value<string>("ObdenixId");
            // Titles and DatasourceName are optional; absent values are passed to
            // GetEdgeDevicesAsync as null.
            var titles = requestData.ContainsKey("Titles") ? requestData.GetValue("Titles").ToObject<List<string>>() : null;

            var datasourceName = requestData.ContainsKey("DatasourceName")
                ? requestData.Value<string>("DatasourceName")
                : null;

            var edgeMapping =
                await DatabaseHelper.GetEdgeDevicesAsync(obdenixId, datasourceName, titles, false).ConfigureAwait(false);

            // The mapping is serialized as a JSON object.
            return JObject.FromObject(edgeMapping).ToString();
        }
        catch (FileNotFoundException e)
        {
            // A FileNotFoundException gets the FILENOTFOUND id; every other failure uses
            // UNKNOWNERROR.
            return ProcessJsonError(
                "Couldn't read stored obdenix edge mapping. " +
                $"(Error: {e.Message})", "FILENOTFOUND");
        }
        catch (Exception e)
        {
            return ProcessJsonError(
                "Couldn't read stored obdenix edge mapping. " +
                $"(Error: {e.Message})", "UNKNOWNERROR");
        }
    }

    private async Task<string> ProcessApiSetStoredEdgeAsync(object args)
    {
        try
        {
            // Same content shape and ObdenixId check as the read handler above.
            if (args is not JObject requestData)
            {
                throw new ArgumentException("Internal Error: Runtime could not read arguments JSON.");
            }

            if (!requestData.ContainsKey("ObdenixId") ||
                string.IsNullOrEmpty(requestData.Value<string>("ObdenixId")))
            {
                throw new ArgumentNullException("Obdenix ID must be defined.");
            }

            var obdenixId = requestData.Value<string>("ObdenixId");

            // A missing EdgeMapping key passes null to AddOrUpdateEdgeMappingAsync.
            var edgeMapping = requestData.ContainsKey("EdgeMapping")
                ? requestData.GetValue("EdgeMapping")
                    .ToObject<Dictionary<string, ObdenixEdgeMappingObjectCollection>>()
                : null;

            await DatabaseHelper.AddOrUpdateEdgeMappingAsync(obdenixId, edgeMapping).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // Errors are returned as JSON content rather than thrown.
            return ProcessJsonError(
                "Couldn't update stored obdenix edge mapping. " +
                $"(Error: {e.Message})", "UNKNOWNERROR");
        }

        return "{\r\n\t\"message\": \"OK.\"\r\n}";
    }

    private static string ReadElementAsJson(Data data, string name)
    {
        // Checks run in order: no elements at all, blank name, unknown name, then read permission.
        // Each throws with its own message, which ProcessApiDataRead wraps.
        if (data.Elements.Count == 0)
        {
            throw new ArgumentException("There are no data sources available.", nameof(data));
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("The name of the data source to read must not be empty.", nameof(name));
        }

        var element = data[name] ?? throw new InvalidOperationException(
            $"Data element with name '{name}' is not available.");

        if (!element.CanRead)
        {
            throw new InvalidOperationException(
                $"Reading data from the element with name '{name}' is not allowed. " +
                "You may allow data pushing for the element using the designer application.");
        }

        var valueObject = new JObject();

        // Strings become text, numbers JSON numbers, Booleans JSON Booleans, and lists a columns
        // and items structure.
        switch (element)
        {
            case StringElement:
                // A null string value is sent as "".
                valueObject.Add("value", (element.Value ?? string.Empty).ToString());
                break;

            case NumberElement:
                // A null number is sent as 0.
                valueObject.Add("value", element.Value != null ? JToken.FromObject(element.Value) : 0);
                break;

            case BooleanElement:
                // Any value other than true, including null, is sent as false.
                valueObject.Add("value", element.Value is true);
                break;

            case ListElement listElement:
            {
                // Null columns are treated as empty, giving "columns":[] and items with no cells.
                var columns = listElement.Columns ?? new ListElementColumnCollection();
                var columnsArray = new JArray();

                foreach (var column in columns)
                {
                    columnsArray.Add(new JObject
                    {
                        ["name"] = column.Name,
                        ["type"] = column.DataType.ToString()
                    });
                }

                valueObject.Add("columns", columnsArray);

                var itemsArray = new JArray();

                if (listElement.Items != null)
                {
                    // Only ObjectElement items are included; other item types are skipped. Each
                    // item becomes an array of {name,value} cells in column order.
                    foreach (var item in listElement.Items.OfType<ObjectElement>())
                    {
                        var cells = new JArray();

                        foreach (var column in columns)
                        {
                            cells.Add(new JObject
                            {
                                ["name"] = column.Name,
                                ["value"] = ScalarValueToken(item[column.Name])
                            });
                        }

                        itemsArray.Add(cells);
                    }
                }

                valueObject.Add("items", itemsArray);
                break;
            }

            default:
                // Element types other than the four handled above cannot be read.
                throw new InvalidOperationException(
                    $"Data cannot be read from elements of type '{element.GetType().Name}'.");
        }

        return valueObject.ToString();
    }

    /// <summary>
    /// Converts a scalar value of a data element into a JSON token. Numbers stay numeric
    /// and Booleans stay Boolean; all other values use their string representation.
    /// </summary>
    private static JToken ScalarValueToken(DataElement property)
    {
        // A column missing from an item makes property null, which matches neither typed arm and
        // becomes "" in the last arm.
        return property switch
        {
            NumberElement => property.Value != null ? JToken.FromObject(property.Value) : (JToken)0,
            BooleanElement => property.Value is true,
            _ => (property?.Value ?? string.Empty).ToString()
        };
    }

    /// <summary>
    /// Builds the form of the FORM / JSON element definitions of the given data.
    /// </summary>
    /// <param name="data">The currently active data.</param>
    /// <param name="dataSourceNames">Data source names of the elements to return. The elements of the collection might be not available.</param>
    /// <returns>Json token for responding the element definitions to the client.</returns>
    private static JToken BuildFormJson(Data data, string[] dataSourceNames)
    {
        // The answer has two arrays: list elements go to ListData with columns and items, and all
        // others to ScalarData with accessibility flags.
        var listFormArray = new JArray();
        var scalarFormArray = new JArray();

        foreach (var dataSourceName in dataSourceNames)
        {
            // The first unknown or unreadable name throws, so the answer is all or nothing.
            var element = data[dataSourceName] ?? throw new InvalidOperationException(
                $"Data element with name '{dataSourceName}' is not available.");

            if (!element.CanRead)
            {
                throw new InvalidOperationException(
                    $"Reading data from the element with name '{dataSourceName}' is not " +
                    "allowed. You may allow data pushing for the element using the designer application.");
            }

            if (element is ListElement listElement)
            {
                // Keys are capitalized (Name, Columns, Column, Value), unlike the lowercase keys
                // of ReadElementAsJson.
                var listElementDefinition = new JObject
                {
                    { "Name", element.Name },
                    { "CanWrite", element.CanWrite }
                };

                var columns = listElement.Columns ?? new ListElementColumnCollection();
                var columnsArray = new JArray();

                foreach (var column in columns)
                {
                    columnsArray.Add(new JObject
                    {
                        { "Name", column.Name },
                        { "Type", column.DataType.ToString() }
                    });
                }

                listElementDefinition.Add("Columns", columnsArray);

                var itemsArray = new JArray();

                // A null item collection gives an empty Items array; only ObjectElement items are
                // written.
                if (listElement.Items != null)
                {
                    foreach (var listElementItem in listElement.Items.OfType<ObjectElement>())
                    {
                        var itemArray = new JArray();

                        foreach (var column in columns)
                        {
                            itemArray.Add(new JObject
                                { { "Column", column.Name }, { "Value", ScalarValueToken(listElementItem[column.Name]) } });
                        }

                        itemsArray.Add(itemArray);
                    }
                }

                listElementDefinition.Add("Items", itemsArray);
                listFormArray.Add(listElementDefinition);
            }
            else
            {
                // CanRead is always true at this point, because unreadable elements were rejected
                // above.
                var scalarFormElement = new JObject
                    { { "Name", element.Name }, { "Accessibility", new JObject
                        { { "CanRead", element.CanRead }, { "CanWrite", element.CanWrite } }
                    }};
                
                // Same null rules as ReadElementAsJson: "" for strings, 0 for numbers, false for
                // Booleans. Other scalar types get Name and Accessibility but no Value or Type.
                switch (element)
                {
                    case StringElement:
                        scalarFormElement.Add("Value", (element.Value ?? string.Empty).ToString());
                        scalarFormElement.Add("Type", "String");
                        break;

                    case NumberElement:
                        scalarFormElement.Add("Value", element.Value != null ? JToken.FromObject(element.Value) : 0);
                        scalarFormElement.Add("Type", "Number");
                        break;

                    case BooleanElement:
                        scalarFormElement.Add("Value", element.Value is true);
                        scalarFormElement.Add("Type", "Boolean");
                        break;
                }
            
                scalarFormArray.Add(scalarFormElement);
            }
        }

        // Both arrays are always present, even when empty.
        var formObject = new JObject
        {
            ["ScalarData"] = scalarFormArray,
            ["ListData"] = listFormArray
        };

        return formObject;
    }

    /// <summary>
    /// Processes the API device info request from the device.
    /// The device info is returned as JSON.
    /// </summary>
    private async Task<string> ProcessApiDeviceInfoAsync()
    {
        // All values are gathered live on each request; environment values come from the
        // management service through EnvironmentStore.
        var hostName = RuntimeApplication.Current?.HostName;
        var primaryDisplayResolution = DisplayHelper.GetPrimaryResolution();
        // MAC addresses of all interfaces are joined with ';' onto an empty seed, so the text
        // starts with ';', for example ";X;Y" for two interfaces.
        var physicalAddresses = NetworkInterface.GetAllNetworkInterfaces()
            .Select(n => n.GetPhysicalAddress().ToString()).Aggregate(string.Empty, (current, next) => current + ";" + next);
        var runOnBox = SetupConfigHelper.GetRunOnBox().ToString();
        var initialVersion = SetupConfigHelper.TryGetInitialVersion()?.ToString() ?? string.Empty;
        var environmentValues = await EnvironmentStore.GetObdenixValuesAsync().ConfigureAwait(false);
        // Case-insensitive lookup of "boxid"; boxId is null when no key matches.
        var boxId = environmentValues.FirstOrDefault(kvp => kvp.Key.Equals("boxid", StringComparison.OrdinalIgnoreCase)).Value;
        // One entry per installed board, each with the upload time of its folder.
        var boards = _context.Boards.Values.Select(board => new
        {
            id = board.Id,
            version = board.ManifestVersion,
            requiredRuntimeVersion = board.RequiredRuntimeVersion,
            createdDesignerVersion = board.CreatedDesignerVersion,
            title = board.Title,
            description = board.Description,
            uploadTime = BoardUploadTime(board.FolderPath)
        }).ToArray();
        
        // Default id chain: the configured DefaultObdenix if it is non-empty, else the active
        // board id, else the first installed board key, else "".
        var defaultId = RuntimeConfiguration.DefaultObdenix is { Length: > 0 } defaultObdenix ? defaultObdenix : _context.GetActiveBoardId() ?? _context.Boards.Keys.FirstOrDefault() ?? string.Empty;
        // Width and height are cast to double, so the serializer writes them as floating-point
        // numbers.
        var responseObject = new
        {
            version = _context.Version,
            initialVersion,
            runtimeChannel = VersionHelper.GetBranchName(),
            displayHeight = (double)primaryDisplayResolution.height,
            displayWidth = (double)primaryDisplayResolution.width,
            defaultObdenix = defaultId,
            obdeNixs = boards,
            mac = physicalAddresses,
            // The names the WPF runtime (038) reports them under, which the HUB and the Designer read.
            RuntimeVersion = _context.Version,
            BranchName = VersionHelper.GetBranchName(),
            PhysicalAddresses = physicalAddresses,
            ScreenWidth = (double)primaryDisplayResolution.width,
            ScreenHeight = (double)primaryDisplayResolution.height,
            DefaultID = defaultId,
            architecture = _context.Architecture.ToLowerInvariant(),
            boxId,
            hostname = hostName,
            runonbox = runOnBox,
            mode = "WEB"
        };

        // Indented JSON of the anonymous object; the property names above become the JSON keys
        // unchanged.
        return JsonConvert.SerializeObject(responseObject, Formatting.Indented);
    }

    /// <summary>
    /// Processes the API hostname request from the device.
    /// </summary>
    private string ProcessApiHostname()
    {
        // Null when no application is current.
        return RuntimeApplication.Current?.HostName;
    }

    /// <summary>
    /// Processes the API get system properties request from the device.
    /// </summary>
    private async Task<string> ProcessApiGetSystemPropertiesAsync()
    {
        // Environment values are copied into a PropertyCollection and then turned back into a
        // name-to-value dictionary.
        var properties = new PropertyCollection();

        var environmentValues = await EnvironmentStore.GetObdenixValuesAsync().ConfigureAwait(false);

        if (environmentValues != null && environmentValues.Count > 0)
        {
            foreach (var kvp in environmentValues)
            {
                properties.Add(new Property
                {
                    Name = kvp.Key,
                    Value = kvp.Value
                });
            }
        }

        // ToDictionary throws if two properties share a name.
        var responseDictionary = properties.ToDictionary(k => k.Name, e => e.Value);

        return JsonConvert.SerializeObject(responseDictionary);
    }

    /// <summary>
    /// Processes the API system properties request from the device.
    /// </summary>
    private async Task<string> ProcessApiSystemPropertiesAsync(object args)
    {
        // The args contain form data, meaning we always receive a dictionary
        var newProperties = JsonConvert.DeserializeObject<Dictionary<string, string>>(
            Convert.ToString(args, System.Globalization.CultureInfo.InvariantCulture)
        );

        // The form is treated as the full desired set; see UpdatePropertiesFromForm for what is
        // removed and how.
        var properties = new PropertyCollection();

        // Current values are read first so that unchanged and log keys can be kept.
        var environmentValues = await EnvironmentStore.GetObdenixValuesAsync().ConfigureAwait(false);

        if (environmentValues != null && environmentValues.Count > 0)
        {
            foreach (var kvp in environmentValues)
            {
                properties.Add(new Property
                {
                    Name = kvp.Key,
                    Value = kvp.Value
                });
            }
        }

        // Keys missing from the form are removed, except the two log keys, and those two are
        // parsed with fallbacks.
        UpdatePropertiesFromForm(newProperties, properties);

        var propertiesDic = properties.ToDictionary(k => k.Name, e => e.Value);

        // The whole resulting set is written back and then echoed to the caller.
        await EnvironmentStore.SetObdenixValuesAsync(propertiesDic).ConfigureAwait(false);

        return JsonConvert.SerializeObject(propertiesDic);
    }

    /// <summary>
    /// Processes the request which only expects to update the given properties.
    /// </summary>
    private async Task<string> ProcessApiUpdateSystemPropertiesAsync(object args)
    {
        var propertiesToUpdate = JsonConvert.DeserializeObject<Dictionary<string, string>>(
            Convert.ToString(args, System.Globalization.CultureInfo.InvariantCulture)
        );

        var properties = new PropertyCollection();

        var environmentValues = await EnvironmentStore.GetObdenixValuesAsync().ConfigureAwait(false);

        if (environmentValues != null && environmentValues.Count > 0)
        {
            foreach (var kvp in environmentValues)
            {
                properties.Add(new Property
                {
                    Name = kvp.Key,
                    Value = kvp.Value
                });
            }
        }

        // Merge: given keys overwrite stored ones matched case-insensitively, unknown keys are
        // added, and nothing is removed. Values are copied as they come, without the log-key
        // parsing.
        foreach (var propertyToUpdate in propertiesToUpdate)
        {
            var propertyFromStore = properties.FirstOrDefault(
                p => p.Name.Equals(propertyToUpdate.Key, StringComparison.OrdinalIgnoreCase));

            if (propertyFromStore != null)
            {
                propertyFromStore.Value = propertyToUpdate.Value;
            }
            else
            {
                properties.Add(new Property
                {
                    Name = propertyToUpdate.Key,
                    Value = propertyToUpdate.Value
                });
            }
        }

        // The merged set is saved in full and echoed.
        var propertiesDic = properties.ToDictionary(k => k.Name, e => e.Value);

        await EnvironmentStore.SetObdenixValuesAsync(propertiesDic).ConfigureAwait(false);

        return JsonConvert.SerializeObject(propertiesDic);
    }
    
    /// <summary>
    /// Makes properties match the form. Example: stored A, B and MaxLogCount with form A="1" and
    /// MaxLogCount="x" gives A=1 and MaxLogCount=100, and B is removed.
    /// </summary>
    private static void UpdatePropertiesFromForm(Dictionary<string, string> newProperties,
        PropertyCollection properties)
    {
        // Every stored name starts out marked for removal; the two log keys are taken off this
        // list so they survive a form that omits them.
        var propertiesToRemove = properties.Select(p => p.Name).ToList();
        propertiesToRemove.Remove(MaxLogCountKey);
        propertiesToRemove.Remove(MinimumLogLevelKey);

        foreach (var newProperty in newProperties)
        {
            string propertyName = newProperty.Key;
            string propertyValue = newProperty.Value;

            var existingProperty = properties[propertyName];

            if (propertyName.Equals(MaxLogCountKey, StringComparison.OrdinalIgnoreCase))
            {
                if (!int.TryParse(propertyValue, out int value))
                {
                    // A MaxLogCount that is not an integer falls back to 100.
                    value = 100;
                }

                if (existingProperty != null)
                {
                    // Stored with the invariant culture, so the text is always a plain integer.
                    existingProperty.Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    properties.Add(MaxLogCountKey, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            else if (propertyName.Equals(MinimumLogLevelKey, StringComparison.OrdinalIgnoreCase))
            {
                if (!Enum.TryParse<LogLevel>(propertyValue, out var value))
                {
                    // A level that cannot be parsed falls back to Information; the stored text is
                    // the enum name.
                    value = LogLevel.Information;
                }

                if (existingProperty != null)
                {
                    existingProperty.Value = value.ToString();
                }
                else
                {
                    properties.Add(MinimumLogLevelKey, value.ToString());
                }
            }
            else if (propertyValue != null)
            {
                // For any other key a null value changes nothing, but the key is still taken off
                // the removal list below.
                if (existingProperty != null)
                {
                    existingProperty.Value = propertyValue;
                }
                else
                {
                    properties.Add(propertyName, propertyValue);
                }
            }

            // Any key named in the form, even with a null value, keeps its stored property.
            propertiesToRemove.Remove(propertyName);
        }

        // Whatever remains was not in the form and is removed from the collection.
        foreach (var toRemove in propertiesToRemove)
        {
            var property = properties[toRemove];

            if (property != null)
            {
                properties.Remove(property);
            }
        }
    }

    /// <summary>
    /// Processes the proxy settings request from the device.
    /// </summary>
    private string ProcessApiGetProxy()
    {
        // Missing or empty settings are answered with "{}".
        var proxy = ProxySettings.Get();

        if (proxy == null || proxy.IsEmpty)
        {
            return "{}";
        }

        return JsonConvert.SerializeObject(proxy);
    }

    /// <summary>
    /// Processes the proxy settings update request from the device.
    /// </summary>
    private string ProcessApiProxy(object args)
    {
        // Content must parse as a string map; "Enable" decides whether a proxy is set.
        var parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(
            Convert.ToString(args, System.Globalization.CultureInfo.InvariantCulture));

        parameters.TryGetValue("Enable", out var enable);

        // Only "1" enables the proxy; any other value, including a missing one, disables it.
        if (enable == "1")
        {
            parameters.TryGetValue("Address", out var address);
            address ??= string.Empty;

            parameters.TryGetValue("BypassProxyOnLocal", out var bypassProxyOnLocalStr);
            // Only "1" means bypass for local addresses.
            var bypassProxyOnLocal = bypassProxyOnLocalStr == "1";

            parameters.TryGetValue("BypassList", out var bypassList);
            var bypassListValue = bypassList ?? string.Empty;

            // RelativeOrAbsolute accepts almost any text. If even that fails, nothing is changed
            // and the current settings are returned.
            if (Uri.TryCreate(address, UriKind.RelativeOrAbsolute, out var uri))
            {
                // Appends "<local>" with a ';' separator unless it is already present, for example
                // "host1;host2" becomes "host1;host2;<local>".
                if (bypassProxyOnLocal && !bypassListValue.Contains("<local>"))
                {
                    if (bypassListValue.Length > 0)
                    {
                        bypassListValue += ";";
                    }

                    bypassListValue += "<local>";
                }

                ProxySettings.Enable(uri.ToString(), bypassListValue);
                ProxySettings.Refresh();
            }
        }
        else
        {
            ProxySettings.Disable();
            ProxySettings.Refresh();
        }

        // Reads the settings back, so the caller sees what actually took effect.
        return ProcessApiGetProxy();
    }

    /// <summary>
    /// Processes the connection settings request from the device.
    /// </summary>
    private string ProcessApiGetConnections()
    {
        try
        {
            var connections = IPv4ConnectionHelper.GetConnections();

            var jsonSerializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            // A null or empty list gives "[]", and null fields are left out of the JSON.
            return connections == null || connections.Count == 0
                ? "[]"
                : JsonConvert.SerializeObject(connections, jsonSerializerSettings);
        }
        catch (Exception e)
        {
            throw new InvalidOperationException(
                "Couldn't process request for connections. (Error: {0})".ReplaceWith(e.Message), e);
        }
    }

    /// <summary>
    /// Processes the connection settings request from the device.
    /// </summary>
    private string ProcessApiConnections(object args)
    {
        try
        {
            var jsonValue = args as string;

            var statusDic = new Dictionary<string, string>();
            // Content must be a non-empty JSON array of connections; otherwise ReadJson throws and
            // the catch below wraps it.
            var connections = ReadJson<List<IPv4Connection>>(jsonValue, true);
            string updateStatus = null;

            foreach (var ipv4Connection in connections)
            {
                // Connections are applied in order. The status text from TrySetConnection is
                // recorded under the connection's Id whether or not it succeeded, and a repeated
                // Id keeps the last status.
                IPv4ConnectionHelper.TrySetConnection(ipv4Connection, out updateStatus);

                statusDic[ipv4Connection.Id] = updateStatus;
            }

            // Connections are read again after the changes, and the recorded status is attached to
            // each one with a matching Id.
            var currentConnections = IPv4ConnectionHelper.GetConnections();

            foreach (var kvp in statusDic)
            {
                var connection = currentConnections.FirstOrDefault(c => c.Id == kvp.Key);

                if (connection != null)
                {
                    connection.UpdateStatus = kvp.Value;
                }
            }

            var jsonSerializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            return currentConnections == null || currentConnections.Count == 0
                ? "[]"
                : JsonConvert.SerializeObject(currentConnections, jsonSerializerSettings);
        }
        catch (Exception e)
        {
            throw new InvalidOperationException(
                "Couldn't process request for connections. (Error: {0})".ReplaceWith(e.Message), e);
        }
    }

    /// <summary>
    /// Processes the display info request from the device.
    /// </summary>
    private string ProcessApiDisplaySettings()
    {
        // Serializes the device information as returned by DisplayHelper.
        return JsonConvert.SerializeObject(DisplayHelper.QueryDisplayDeviceInfo());
    }

    /// <summary>
    /// Processes the display settings change request from the device.
    /// </summary>
    private async Task<ServerResult> ProcessApiDisplaySettingsChangeAsync(object args)
    {
        var result = new ServerResult();

        if (args == null)
        {
            // Null content throws, which the dispatcher answers as JSON 500.
            throw new ArgumentNullException(nameof(args));
        }

        var formData = JsonConvert.DeserializeObject<Dictionary<string, string>>(
            Convert.ToString(args, System.Globalization.CultureInfo.InvariantCulture));

        formData.TryGetValue("restart", out var shouldRestartStr);

        // -1 marks a value that was not supplied and is passed on as such. Blank values keep -1,
        // while non-numeric ones answer 400 with no body.
        int height, width, orientation;
        height = width = orientation = -1;

        formData.TryGetValue("height", out var heightStr);
        if (heightStr.IsNotNullOrWhiteSpace() && !int.TryParse(heightStr, out height))
        {
            result.StatusCode = 400;
            return result;
        }
        
        formData.TryGetValue("width", out var widthStr);
        if (widthStr.IsNotNullOrWhiteSpace() && !int.TryParse(widthStr, out width))
        {
            result.StatusCode = 400;
            return result;
        }

        formData.TryGetValue("orientation", out var orientationStr);
        if (orientationStr.IsNotNullOrWhiteSpace() && !int.TryParse(orientationStr, out orientation))
        {
            result.StatusCode = 400;
            return result;
        }

        // The result code decides both success and whether a restart is requested.
        var changeSuccessful = DisplayHelper.ChangeDisplaySettings(height, width, orientation);

        string message;

        switch (changeSuccessful)
        {
            // Successful and Restart both count as success; any other code throws with the code in
            // the message.
            case DispChange.Successful:
            case DispChange.Restart:
                // Anything other than exactly "False", including a missing flag, asks the
                // management service to restart the device with argument 3.
                if (shouldRestartStr != "False")
                {
                    message = "Device will restart to apply the new settings.";
                    await _context.ManagementServiceClient.CallRestartDeviceAsync(3)
                        .ConfigureAwait(false);
                    break;
                }

                message = "Successful";
                break;
            default:
                throw new InvalidOperationException($"Operation failed with error code: {changeSuccessful}");
        }
        
        // The message becomes the response content with no status code set.
        result.Content = message;

        return result;
    }


    /// <summary>
    /// Processes the display resolution info request from the device.
    /// </summary>
    private string ProcessApiDisplayResolution()
    {
        // Answers the primary resolution and the list of supported modes, each as width, height
        // and refresh rate.
        var resolutions = Common.Helpers.DisplayHelper.GetSupportedScreenResolutions();
        var primaryResolution = Common.Helpers.DisplayHelper.GetPrimaryResolution();

        var result = new
        {
            primaryDisplayResolution = new
            {
                width = primaryResolution.width,
                height = primaryResolution.height,
                refreshRate = primaryResolution.refreshRate
            },
            displayResolutions = resolutions.Select(r => new
            {
                width = r.width,
                height = r.height,
                refreshRate = r.refreshRate
            })
        };

        return JsonConvert.SerializeObject(result);
    }


    /// <summary>
    /// Processes the display resolution change request from the device.
    /// </summary>
    private async Task<ServerResult> ProcessApiDisplayResolutionChangeAsync(object args)
    {
        var result = new ServerResult();
        if (args == null)
        {
            throw new ArgumentNullException(nameof(args));
        }

        var formData = JsonConvert.DeserializeObject<Dictionary<string, string>>(
            Convert.ToString(args, System.Globalization.CultureInfo.InvariantCulture));

        // Same -1 convention as the display settings: blank values stay -1, and non-numeric ones
        // answer 400 without a body.
        int height = -1, width = -1, refreshRate = -1;
        formData.TryGetValue("height", out var heightStr);
        if (heightStr.IsNotNullOrWhiteSpace() && !int.TryParse(heightStr, out height))
        {
            result.StatusCode = 400;
            return result;
        }

        formData.TryGetValue("width", out var widthStr);
        if (widthStr.IsNotNullOrWhiteSpace() && !int.TryParse(widthStr, out width))
        {
            result.StatusCode = 400;
            return result;
        }

        formData.TryGetValue("refreshRate", out var refreshRateStr);
        if (refreshRateStr.IsNotNullOrWhiteSpace() && !int.TryParse(refreshRateStr, out refreshRate))
        {
            result.StatusCode = 400;
            return result;
        }

        try
        {
            // Two-second pauses before and after the change, so the answer arrives only after
            // about four seconds plus the change itself.
            await Task.Delay(TimeSpan.FromSeconds(2)).ConfigureAwait(false);
            DisplayHelper.ChangeDisplayResolution(width, height, refreshRate);
            // Records in the environment store that the resolution was changed, before the second
            // pause.
            await EnvironmentStore.SetDisplayResolutionFlagAsync().ConfigureAwait(false);
            await Task.Delay(TimeSpan.FromSeconds(2)).ConfigureAwait(false);
            Log.Info("Display resolution changed to {0}x{1} @ {2}Hz", width, height, refreshRate);
        }
        catch (Exception e)
        {
            // Errors here are logged and answered as 500 with the exception text, not rethrown, so
            // the dispatcher's catch never sees them.
            Log.Error(e, "Error while changing display resolution.");
            result.StatusCode = 500;
            result.Content = e.ToString();
            return result;
        }

        // Success is plain text content with no status code.
        result.Content = "Successful";
        return result;
    }

    /// <summary>
    /// Processes the api request for the environment id from the device.
    /// </summary>
    private string ProcessGetEnvironmentId()
    {
        // Read from the cached runtime configuration.
        return RuntimeConfiguration.EnvironmentId;
    }

    /// <summary>
    /// Processes the api request to change the environment id from the device.
    /// </summary>
    private async Task<string> ProcessSetEnvironmentIdAsync(string environmentId)
    {
        // A null id is stored as an empty string, and the stored value is read back as the answer.
        await RuntimeConfiguration.SetEnvironmentIdAsync(environmentId ?? string.Empty).ConfigureAwait(false);
        return ProcessGetEnvironmentId();
    }

    /// <summary>
    /// Processes the API request for voip info
    /// </summary>
    private async Task<VoipSettingsModel> ProcessApiGetVoipDataAsync()
    {
        // Returned as an object; serializing it is left to the pipe layer.
        var voipSettings = await EnvironmentStore.GetVoipSettingsAsync().ConfigureAwait(false);
        return voipSettings;
    }

    /// <summary>
    /// Processes the API request for setting the voip settings
    /// </summary>
    private async Task ProcessApiSetVoipDataAsync(object json)
    {
        // Content is cast directly to string, so non-string content throws InvalidCastException
        // and becomes a 500 answer.
        await EnvironmentStore.SetVoipSettingsAsync((string)json).ConfigureAwait(false);
    }

    /// <summary>
    /// Processes the get visualization certificates request.
    /// </summary>
    private Task<string> ProcessGetVisualizationCertificatesAsync()
    {
        // Keyed by StoreName; only stores with at least one visualization certificate appear.
        var certificateDictionary = new Dictionary<StoreName, List<X509Certificate2>>();
        
        // Every value of the StoreName enum is queried, with null as the third filter argument.
        foreach (StoreName store in Enum.GetValues(typeof(StoreName)))
        {
            var collection = X509CertificateHelper.GetCertificates(CertificateType.VisualizationCertificate, store, null);

            if (collection.Count > 0)
            {
                certificateDictionary.Add(store, new List<X509Certificate2>());

                foreach (X509Certificate2 cert in collection)
                {
                    certificateDictionary[store].Add(cert);
                }
            }
        }

        // Runs synchronously and returns a completed task holding the serialized dictionary.
        return Task.FromResult(JsonConvert.SerializeObject(certificateDictionary));
    }
    
    /// <summary>
    /// Throws when the text is empty and the flag is set; otherwise empty text becomes "" and
    /// deserializes to the default of T. Parse errors are wrapped with the same message.
    /// </summary>
    private T ReadJson<T>(string jsonValue, bool throwExceptionIfNotAvailable)
    {
        // Non-short-circuit & evaluates both operands; the result equals && here since neither
        // operand has side effects.
        if (jsonValue.IsNullOrEmpty() & throwExceptionIfNotAvailable)
        {
            throw new InvalidOperationException("Couldn't read payload for request.");
        }

        jsonValue ??= string.Empty;

        try
        {
            return JsonConvert.DeserializeObject<T>(jsonValue);
        }
        catch (Exception e)
        {
            throw new InvalidOperationException("Couldn't deserialize payload.", e);
        }
    }

    /// <summary>
    /// Processes the screenshot request.
    /// </summary>
    private async Task<ServerResult> ProcessApiScreenshotAsync()
    {
        // Null bytes mean no screenshot could be taken, which is answered with 503 JSON; otherwise
        // the PNG bytes are sent as a file.
        var bytes = await _context.CaptureScreenshotAsync().ConfigureAwait(false);

        if (bytes == null)
        {
            return new ServerResult
            {
                StatusCode = 503,
                ContentType = "application/json",
                Content = JsonConvert.SerializeObject(new { error = "No screenshot available." })
            };
        }

        return new ServerResult
        {
            ContentType = "image/png",
            FileBytes = bytes
        };
    }

    /// <summary>
    /// Processes the request to get a list of wifi networks.
    /// </summary>
    private async Task<string> GetWifiNetworksAsync()
    {
        string networks = await _context.ManagementServiceClient.CallGetWlanNetworksAsync().ConfigureAwait(false);
        // A null answer from the management service becomes an empty JSON array.
        return networks ?? "[]";
    }

    /// <summary>
    /// Connects to a wifi network. The payload contains:
    /// Method ("Default" | "Enterprise" | "WPS"), SSID, Password, IsHidden, Domain, User.
    /// </summary>
    private async Task<ServerResult> ConnectWifiAsync(object args)
    {
        var result = new ServerResult();

        try
        {
            var parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(
                Convert.ToString(args, System.Globalization.CultureInfo.InvariantCulture));

            // Content that parses to nothing is answered with 400 and a text message.
            if (parameters == null)
            {
                result.StatusCode = 400;
                result.Content = "No wifi parameters were supplied.";
                return result;
            }

            parameters.TryGetValue("Method", out var method);
            parameters.TryGetValue("SSID", out var ssidEncoded);
            parameters.TryGetValue("IsHidden", out var isHiddenStr);
            // The SSID arrives as Base64 of UTF-8 text; a missing one decodes to "".
            var ssid = DecodeBase64(ssidEncoded);
            // Hidden only for "True", compared case-insensitively.
            var isHidden = string.Equals(isHiddenStr, "True", StringComparison.OrdinalIgnoreCase);

            // WPS needs only the SSID; the answer is a fixed message sent without waiting for the
            // connection result.
            if (string.Equals(method, "WPS", StringComparison.OrdinalIgnoreCase))
            {
                await _context.ManagementServiceClient.CallWpsWlanConnectAsync(ssid).ConfigureAwait(false);

                result.Content = "{{ \"result\" : \"Trying to connect with WPS\" }}";
                return result;
            }

            parameters.TryGetValue("Password", out var passwordEncoded);
            // The password is Base64-decoded and then decrypted with CryptoBase.DecryptText.
            var password = CryptoBase.DecryptText(DecodeBase64(passwordEncoded));

            string value;

            if (string.Equals(method, "Enterprise", StringComparison.OrdinalIgnoreCase))
            {
                // Enterprise logins also need domain and user, both Base64-encoded like the SSID.
                parameters.TryGetValue("Domain", out var domainEncoded);
                parameters.TryGetValue("User", out var userEncoded);

                value = await _context.ManagementServiceClient
                    .CallEnterpriseWlanConnectAsync(ssid, DecodeBase64(domainEncoded), DecodeBase64(userEncoded),
                        password, isHidden)
                    .ConfigureAwait(false);
            }
            else
            {
                value = await _context.ManagementServiceClient
                    .CallDefaultWlanConnectAsync(ssid, password, isHidden)
                    .ConfigureAwait(false);
            }

            // Only "Success", compared case-insensitively, gives 200; any other text gives 400,
            // and a null answer is reported as "UnspecifiedFailure".
            result.StatusCode = string.Equals(value, "Success", StringComparison.OrdinalIgnoreCase) ? 200 : 400;
            result.Content = value ?? "UnspecifiedFailure";
        }
        catch (Exception e)
        {
            // Any failure, including bad Base64 or decryption errors, becomes 400 with the
            // exception text.
            result.StatusCode = 400;
            result.Content = e.ToString();
        }

        return result;
    }

    /// <summary>
    /// Disconnects from the current wifi network.
    /// </summary>
    private async Task DisconnectWifiAsync()
    {
        await _context.ManagementServiceClient.CallWlanDisconnectAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Decodes the base64 encoded utf8 values transported by the wifi payload.
    /// </summary>
    private static string DecodeBase64(string value)
    {
        // Null or empty gives "", while invalid Base64 throws a FormatException.
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        return Encoding.UTF8.GetString(Convert.FromBase64String(value));
    }

    /// <summary>
    /// Processes the API request for information on the functions attached to a running obdenix.
    /// </summary>
    private async Task<ServerResult> GetFunctionScriptsAsync(string name)
    {
        ServerResult result = new();

        try
        {
            // Only functions returned by GetApiFunctions are visible here. No active runtime or no
            // collection gives 404.
            var functionScripts = _context.GetActiveRuntime()?.FunctionScripts?.GetApiFunctions();

            if (functionScripts == null)
            {
                result.StatusCode = 404;
                result.Content = "Function script collection is null";
                return result;
            }

            // Without a name every function is returned, each with its constraints resolved one
            // after another.
            if (string.IsNullOrEmpty(name))
            {
                var resolvedFunctions = new List<FunctionScript>();

                foreach (var functionScript in functionScripts)
                {
                    resolvedFunctions.Add(await functionScript.GetWithResolvedConstraintsAsync().ConfigureAwait(false));
                }

                result.Content = JsonConvert.SerializeObject(resolvedFunctions);

                return result;
            }

            // Names are matched exactly, including case.
            var function = functionScripts.FirstOrDefault(candidate => candidate.Name.Equals(name, StringComparison.Ordinal));

            if (function == null)
            {
                result.StatusCode = 404;
                result.Content = "No function with the given name was found";
                return result;
            }

            var resolvedFunction = await function.GetWithResolvedConstraintsAsync().ConfigureAwait(false);

            result.Content = JsonConvert.SerializeObject(resolvedFunction);
            return result;
        }
        catch (Exception e)
        {
            // Failures are answered with 400 and the exception text instead of being thrown.
            result.StatusCode = 400;
            result.Content = e.ToString();
            return result;
        }
    }

    /// <summary>
    /// Processes the API request for information on the possible values of the parameter of a
    /// function attached to a running obdenix.
    /// </summary>
    private async Task<ServerResult> GetParameterAsync(object input)
    {
        ServerResult result = new();

        try
        {
            var payload = input as JObject;

            // The payload must be a JObject with both FunctionName and ParameterName keys.
            if (payload == null || !payload.ContainsKey("FunctionName") || !payload.ContainsKey("ParameterName"))
            {
                result.StatusCode = 400;
                result.Content = "Function and parameter name must be defined.";
                return result;
            }

            var functionName = payload.Value<string>("FunctionName");
            var parameterName = payload.Value<string>("ParameterName");

            var functionScripts = _context.GetActiveRuntime()?.FunctionScripts?.GetApiFunctions();
            var function = functionScripts?.FirstOrDefault(candidate => candidate.Name.Equals(functionName, StringComparison.Ordinal));

            if (function == null)
            {
                result.StatusCode = 404;
                result.Content = "No function with the given name was found";
                return result;
            }

            // Parameter names are matched exactly, including case.
            var parameter = function.Parameters.FirstOrDefault(candidate => candidate.ParameterName.Equals(parameterName, StringComparison.Ordinal));

            if (parameter == null)
            {
                result.StatusCode = 404;
                result.Content = $"No parameter with the given name was found for the function {functionName}";
                return result;
            }

            // A parameter without a constraint is answered with 405.
            if (!parameter.UseConstraint)
            {
                result.StatusCode = 405;
                result.Content = "Parameter not constrainted.";
                return result;
            }

            // The constraint is resolved with a script id that the function derives for this
            // parameter, and its values are returned as a JSON token.
            var constraint = await ConstraintScriptHelper.ResolveAsync(parameter.Constraint, function.GetConstraintScriptId(parameter)).ConfigureAwait(false);

            result.Content = JToken.FromObject(constraint.Value.GetConstraintValues());
            return result;
        }
        catch (Exception e)
        {
            result.StatusCode = 400;
            result.Content = e.ToString();
            return result;
        }
    }

    /// <summary>
    /// Processes the API request to execute a function attached to a running obdenix.
    /// </summary>
    private async Task<ServerResult> ExecuteFunctionAsync(object input)
    {
        ServerResult result = new();

        try
        {
            // Content must already be a JObject.
            if (input is not JObject payload)
            {
                result.StatusCode = 400;
                result.Content = "Invalid input";
                return result;
            }

            var functionName = payload.Value<string>("#FunctionName");

            // The caller's hub user name is read from an optional nested "hubuser" object and
            // defaults to "".
            var hubUser = (payload["hubuser"] as JObject)?.Value<string>("name") ?? string.Empty;

            if (string.IsNullOrEmpty(functionName))
            {
                result.StatusCode = 400;
                result.Content = "Function name is invalid";
                return result;
            }

            var runtime = _context.GetActiveRuntime();

            // 404 when no board is running.
            if (runtime == null)
            {
                result.StatusCode = 404;
                result.Content = "No board is currently running.";
                return result;
            }

            Dictionary<string, object> parameters = new();

            // Every top-level property except #FunctionName that holds a JValue becomes a
            // parameter. Objects such as "hubuser" are skipped, so
            // {"#FunctionName":"Add","a":1,"b":2,"hubuser":{...}} gives a=1 and b=2.
            foreach (var property in payload)
            {
                if (property.Key.Equals("#FunctionName", StringComparison.Ordinal))
                {
                    continue;
                }

                if (property.Value is JValue value)
                {
                    parameters.Add(property.Key, value.Value);
                }
            }

            var functionScripts = runtime.FunctionScripts?.GetApiFunctions();
            var function = functionScripts?.FirstOrDefault(candidate => candidate.Name.Equals(functionName, StringComparison.Ordinal));

            // Unknown names give 404.
            if (function == null)
            {
                result.StatusCode = 404;
                result.Content = "No function with given name was found.";

                // A case-insensitive search is used only to suggest the right spelling; the answer
                // stays 404.
                var matchingFunction = functionScripts?.FirstOrDefault(candidate => candidate.Name.Equals(functionName, StringComparison.OrdinalIgnoreCase));
                result.Content += matchingFunction != null ? "\n\nDid you mean " + matchingFunction.Name : string.Empty;

                return result;
            }

            // Counts are compared before validation, for example two declared parameters against
            // three given values answers 400.
            if (function.Parameters.Count != parameters.Count)
            {
                result.StatusCode = 400;
                result.Content = $"The function {function.Name} expects {function.Parameters.Count} parameters. {parameters.Count} parameters are given.";
                return result;
            }

            // Item1 says whether the values pass the function's checks, and Item2 carries the
            // reason text returned with 400.
            var parameterCheckResult = await function.CheckFunctionParametersAsync(parameters).ConfigureAwait(false);

            if (!parameterCheckResult.Item1)
            {
                result.StatusCode = 400;
                result.Content = parameterCheckResult.Item2;
                return result;
            }

            // The evaluator needs a CLR type for the result. None passes null and asks the
            // evaluator to expect no value, and unknown return types are read as strings.
            var returnType = function.ReturnType switch
            {
                FunctionScriptParameterType.None => null,
                FunctionScriptParameterType.Boolean => typeof(bool),
                FunctionScriptParameterType.Number => typeof(double),
                FunctionScriptParameterType.String => typeof(string),
                _ => typeof(string)
            };

            // Arguments follow the declared parameter order, not the payload order. A declared
            // name missing from the payload throws KeyNotFoundException, which is answered 400.
            var args = function.Parameters.Select(parameter => parameters[parameter.ParameterName]).ToArray();

            var evaluator = runtime.ScriptEvaluator;

            if (evaluator == null)
            {
                result.StatusCode = 404;
                result.Content = "No board is currently running.";
                return result;
            }

            // The hub user is set only for this evaluation and cleared in finally, so it is reset
            // even when the script throws.
            WebSystemUserData.CurrentHubUser.Value = hubUser;
            try
            {
                // Passes whether a result is expected, its CLR type, whether no value is expected,
                // and the ordered arguments.
                var functionResult = await evaluator.EvalFuncAsync(functionName, returnType != null, returnType,
                    returnType == null, args).ConfigureAwait(false);
                // The raw function result becomes the response content.
                result.Content = functionResult;
            }
            finally
            {
                WebSystemUserData.CurrentHubUser.Value = null;
            }
        }
        catch (Exception e)
        {
            result.StatusCode = 400;
            result.Content = e.ToString();
        }

        return result;
    }

    /// <summary>
    /// Processees the clear timezone cache instruction from the runtime management service.
    /// This is no longer used on the client side but has to remain here as the runtime
    /// management service still sends these requests.
    /// </summary>
    private void ProcessClearTimezoneCache()
    {
        // Clears the process's cached time zone data, so later conversions read the system time
        // zone settings again.
        TimeZoneInfo.ClearCachedData();
    }

    /// <summary>
    /// Starts the runtime restart tool.
    /// </summary>
    /// <param name="arguments">Arguments added to the restart tool.</param>
    private void StartUpdateToolM(string arguments = null)
    {
        // The tool is first looked for at a fixed path and started with the given arguments, or
        // with none.
        if (File.Exists("c:\\ProgramData\\Obdenix\\RestartRuntime.exe"))
        {
            System.Diagnostics.Process.Start("c:\\ProgramData\\Obdenix\\RestartRuntime.exe", arguments ?? string.Empty);
            return;
        }
        
        // Second check uses a path built from the folder above the executing assembly's folder.
        var path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        var checkFloor = Directory.GetParent(path).FullName;
        var checkPath = Path.Combine(checkFloor, "ManagementService", "OutputFiles");

        if (File.Exists(checkPath))
        {
            System.Diagnostics.Process.Start("c:\\ProgramData\\Obdenix\\RestartRuntime.exe", arguments ?? string.Empty);
            return;
        }
        
        // When neither check finds the tool, the error is only logged and no exception is raised.
        Log.Error("Restart Runtime file not found");
    }

    /// <summary>
    /// Shuts the runtime down so the management service can install an update.
    /// The request is acknowledged right away and the process then ends with exit code 10
    /// after a short delay.
    /// </summary>
    private void ScheduleShutdownForUpdate()
    {
        // The exit code is logged first, so the log shows the requested shutdown before the
        // process ends.
        Log.Info($"Shutdown for update requested; ending with exit code {10}.");

        try
        {
            // Starts the restart tool with "--waitonly". A start failure is logged and does not
            // stop the shutdown.
            StartUpdateToolM("--waitonly");
        }
        catch (Exception e)
        {
            Log.Error(e);
        }
        
        // The acknowledgement is queued on the pipe before the process terminates.
        _ = Task.Run(async () =>
        {
            // Fire-and-forget: the task waits ShutdownForUpdateDelayMs (1000 ms) and then ends the
            // process with exit code 10, giving the pipe that interval to send the answer.
            await Task.Delay(ShutdownForUpdateDelayMs).ConfigureAwait(false);
            Environment.Exit(10);
        });
    }

    /// <summary>
    /// Processes the get audio output devices request.
    /// </summary>
    private static Task<string> ProcessGetAudioOutputDevices()
    {
        // Passes the helper's task through unchanged.
        return AudioDeviceHelper.GetAudioOutputDevices();
    }

    /// <summary>
    /// Processes the set audio output device request.
    /// </summary>
    private static Task<bool> ProcessSetAudioOutputDevice(PipeCommunication.PipeServerRequest pipeServerRequest)
    {
        return AudioDeviceHelper.SetAudioOutputDevice(ReadDeviceIndex(pipeServerRequest));
    }

    /// <summary>
    /// Processes the get capture devices request.
    /// </summary>
    private static Task<string> ProcessGetCaptureDevices()
    {
        return AudioDeviceHelper.GetCaputreDevices();
    }

    /// <summary>
    /// Processes the set capture device request.
    /// </summary>
    private static Task<bool> ProcessSetCaptureDevice(PipeCommunication.PipeServerRequest pipeServerRequest)
    {
        return AudioDeviceHelper.SetCaptureDevice(ReadDeviceIndex(pipeServerRequest));
    }

    private static int ReadDeviceIndex(PipeCommunication.PipeServerRequest pipeServerRequest)
    {
        // Content is converted to long and then cast to int in a checked context, so a value such
        // as 3000000000 throws OverflowException, and null content gives index 0.
        return checked((int)Convert.ToInt64(pipeServerRequest.Content, System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Processes the get debug mode request.
    /// </summary>
    private async Task<string> ProcessApiGetDebugMode()
    {
        var environmentVariable = await _context.ManagementServiceClient
            .CallGetEnvironmentVariable(DebugModeVariableName)
            .ConfigureAwait(false);

        // mode is null when the variable, its content, or a string content is missing.
        var value = environmentVariable?.Content as string;

        return JsonConvert.SerializeObject(new { mode = value });
    }

    /// <summary>
    /// Processes the set debug mode request.
    /// </summary>
    private async Task ProcessApiSetDebugMode(object args)
    {
        var jsonParams = JsonConvert.DeserializeObject<Dictionary<string, string>>(
                Convert.ToString(args, System.Globalization.CultureInfo.InvariantCulture));

        // Missing, blank or non-Boolean values are ignored silently, and the caller gets the same
        // empty result.
        if (jsonParams == null ||
            !jsonParams.TryGetValue(DebugModeVariableName, out var debugModePrm) ||
            string.IsNullOrWhiteSpace(debugModePrm) ||
            !bool.TryParse(debugModePrm, out _))
        {
            return;
        }

        // The value is stored through the management service first and only then applied to the
        // running application.
        await _context.ManagementServiceClient.CallSetEnvironmentVariable(
            DebugModeVariableName, debugModePrm).ConfigureAwait(false);

        var application = RuntimeApplication.Current;

        if (application != null)
        {
            // Cannot fail here, since bool.TryParse accepted the same text above.
            application.IsInDebugMode = bool.Parse(debugModePrm);
        }
    }

    /// <summary>
    /// Reads the list of the installed Obdenixs in the index.html format of the runtime management center.
    /// </summary>
    private string ProcessApiObdenixList()
    {
        // Hand-built JSON: the list produced by CreateJsonObdenixList is wrapped in braces.
        var buffer = new StringBuilder();
        buffer.AppendLine("{");
        buffer.AppendLine(CreateJsonObdenixList());
        buffer.AppendLine("}");

        return buffer.ToString();
    }

    /// <summary>
    /// Creates a json representation of the Obdenix list to be returned to the management center client.
    /// </summary>
    private string CreateJsonObdenixList()
    {
        // Writes the "obdeNixs" array by hand, escaping each value with JsonEscape; null text
        // fields are written as "".
        var buffer = new StringBuilder();
        var packages = _context.Boards.Values.ToList();

        buffer.AppendLine("\t\"obdeNixs\": [");

        if (packages.Count > 0)
        {
            int i = 1;

            foreach (var package in packages)
            {
                var uploadTime = BoardUploadTime(package.FolderPath);

                buffer.AppendLine("\t\t{");
                buffer.AppendFormat("\t\t\t\"id\": \"{0}\",", package.Id.JsonEscape()).AppendLine();
                buffer.AppendFormat("\t\t\t\"version\": \"{0}\",", (package.ManifestVersion ?? string.Empty).JsonEscape()).AppendLine();
                buffer.AppendFormat("\t\t\t\"requiredRuntimeVersion\": \"{0}\",", (package.RequiredRuntimeVersion ?? string.Empty).JsonEscape()).AppendLine();
                buffer.AppendFormat("\t\t\t\"createdDesignerVersion\": \"{0}\",", (package.CreatedDesignerVersion ?? string.Empty).JsonEscape()).AppendLine();
                buffer.AppendFormat("\t\t\t\"uploadTime\": \"{0}\",", uploadTime.JsonEscape()).AppendLine();
                buffer.AppendFormat("\t\t\t\"title\": \"{0}\",", (package.Title ?? string.Empty).JsonEscape()).AppendLine();
                buffer.AppendFormat("\t\t\t\"description\": \"{0}\"", (package.Description ?? string.Empty).JsonEscape()).AppendLine();

                // Compares before incrementing, so only the last entry closes without a comma;
                // with three boards, entries 1 and 2 end with "}," and entry 3 with "}".
                if (i++ >= packages.Count)
                {
                    buffer.AppendLine("\t\t}");
                }
                else
                {
                    buffer.AppendLine("\t\t},");
                }
            }
        }

        buffer.AppendLine("\t]");

        return buffer.ToString();
    }

    /// <summary>
    /// Deletes all installed Obdenixs from the filesystem.
    /// </summary>
    private async Task<string> ProcessApiClearObdenixsFolderAsync()
    {
        // The boards the context holds go with their folders, so none stays listed or playable.
        foreach (var boardId in _context.Boards.Keys.ToList())
        {
            // Keys are copied with ToList so the loop does not enumerate the collection that
            // DeleteBoardAsync works on.
            await _context.DeleteBoardAsync(boardId).ConfigureAwait(false);
        }

        // After the boards are removed, the whole folder is wiped and recreated.
        var result = ProcessApiClearObdenixsFolder();
        // Writes the boards the context still lists into the configuration, after the wipe.
        await SyncInstalledBoardsAsync().ConfigureAwait(false);
        return result;
    }

    private string ProcessApiClearObdenixsFolder()
    {
        // The folder is deleted recursively and recreated, so it exists and is empty afterwards.
        var obdenixsFolder = new DirectoryInfo(_context.BoardsFolder);

        try
        {
            if (obdenixsFolder.Exists)
            {
                obdenixsFolder.Delete(true);
            }

            obdenixsFolder.Create();
        }
        catch (Exception e)
        {
            // For access-denied or file-load errors the delete and create are tried once more, and
            // a second failure propagates. Other exceptions are rethrown with their stack.
            if (e is UnauthorizedAccessException or FileLoadException)
            {
                // Fallback if files are still in use.
                if (obdenixsFolder.Exists)
                {
                    obdenixsFolder.Delete(true);
                }

                obdenixsFolder.Create();
            }
            else
            {
                throw;
            }
        }

        return "{\r\n\t\"message\": \"OK.\"\r\n}";
    }

    /// <summary>
    /// Activates a Obdenix visualization.
    /// </summary>
    private async Task<ServerResult> ProcessApiActivateAsync(object args)
    {
        ServerResult result = new();

        try
        {
            // Content must be the string id of an installed board; anything else gives 404 with
            // IDNOTFOUND.
            string id = args as string;

            if (string.IsNullOrEmpty(id) || !_context.Boards.ContainsKey(id))
            {
                result.StatusCode = 404;
                result.Content = ProcessJsonError("Invalid Obdenix ID", "IDNOTFOUND");
                return result;
            }

            // The board is activated and then shown.
            await _context.ActivateBoardAsync(id).ConfigureAwait(false);
            _context.ShowBoard(id);
        }
        catch (Exception e)
        {
            result.StatusCode = 500;
            // The JSON error text carries the exception's stack trace.
            result.Content = ProcessJsonError(e.StackTrace);
            return result;
        }

        return result;
    }

    /// <summary>
    /// Deactivates a Obdenix visualization.
    /// </summary>
    private async Task<ServerResult> ProcessApiDeactivateAsync(object args)
    {
        ServerResult result = new();

        string id = args as string;

        if (string.IsNullOrEmpty(id) || !_context.Boards.ContainsKey(id))
        {
            result.StatusCode = 404;
            result.Content = ProcessJsonError("Invalid Obdenix ID", "IDNOTFOUND");
            return result;
        }

        // Only the active board is stopped; deactivating an inactive installed board returns an
        // empty success.
        if (_context.GetActiveBoardId() == id)
        {
            await _context.StopActiveBoardAsync().ConfigureAwait(false);
        }

        return result;
    }

    /// <summary>
    /// Deletes a Obdenix visualization.
    /// </summary>
    private async Task<string> ProcessApiDeleteAsync(object args)
    {
        var id = args as string;

        if (string.IsNullOrEmpty(id) || !_context.Boards.ContainsKey(id))
        {
            return ProcessJsonError("Invalid Obdenix ID", "IDNOTFOUND");
        }

        try
        {
            // The configuration is synced after the deletion; a failure of either step is answered
            // as a JSON error string.
            await _context.DeleteBoardAsync(id).ConfigureAwait(false);
            await SyncInstalledBoardsAsync().ConfigureAwait(false);
        }
        catch (Exception e)
        {
            return ProcessJsonError(e.Message);
        }

        return "{\r\n\t\"message\": \"OK.\"\r\n}";
    }

    /// <summary>
    /// Writes the currently installed Obdenixs into the persisted runtime configuration.
    /// </summary>
    internal async Task SyncInstalledBoardsAsync()
    {
        try
        {
            // Writes pairs of board id and folder upload time. Failures are only logged as
            // warnings, so callers always continue.
            await RuntimeConfiguration.SyncObdenixsAsync(
                _context.Boards.Values.Select(board =>
                    (board.Id, BoardUploadTime(board.FolderPath)))).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            Log.Warning("Could not update the installed board list: " + e.Message);
        }
    }

    /// <summary>
    /// Uploads a new Obdenix.
    /// </summary>
    private async Task<string> ProcessApiUploadAsync(object args)
    {
        // Two payload shapes: a plain Base64 string, or a JObject with RuntimeFile and optional
        // UploadDefinedData and DeleteDatabase, both of which are JSON strings themselves.
        var encodedFile = args as string;
        Dictionary<string, string> uploadDefinedVariables = null;
        Dictionary<string, ObdenixEdgeMappingObjectCollection> uploadDefinedEdgeMapping = null;

        var deleteDatabase = false;

        // An empty JObject is not a string either, so encodedFile stays null and the upload is
        // refused below.
        if (args is JObject jObj && jObj.Children().Any())
        {
            encodedFile = jObj.Value<string>("RuntimeFile");

            var uploadDefinedData = jObj.Value<string>("UploadDefinedData");

            if (!string.IsNullOrEmpty(uploadDefinedData))
            {
                // UploadDefinedData holds the objects Variables (name to value) and StoredEdge,
                // each used only when it has entries.
                var uploadDefinedParams = JObject.Parse(uploadDefinedData);

                // Variables
                var variables = uploadDefinedParams.Value<JObject>("Variables");

                if (variables != null && variables.Count > 0)
                {
                    uploadDefinedVariables = variables.ToObject<Dictionary<string, string>>();
                }

                // StoredEdge
                var storedEdges = uploadDefinedParams.Value<JObject>("StoredEdge");

                if (storedEdges != null && storedEdges.Count > 0)
                {
                    uploadDefinedEdgeMapping =
                        storedEdges.ToObject<Dictionary<string, ObdenixEdgeMappingObjectCollection>>();
                }
            }

            // DeleteDatabase
            var deleteDatabaseJsonString = jObj.Value<string>("DeleteDatabase");

            if (!string.IsNullOrEmpty(deleteDatabaseJsonString))
            {
                // DeleteDatabase is itself a JSON string holding a DeleteDatabase Boolean, for
                // example {"DeleteDatabase":true}.
                var deleteDatabaseObj = JObject.Parse(deleteDatabaseJsonString);
                deleteDatabase = deleteDatabaseObj.Value<bool>("DeleteDatabase");
            }
        }

        if (string.IsNullOrWhiteSpace(encodedFile))
        {
            // A missing package throws, which the dispatcher answers as JSON 500.
            throw new InvalidOperationException("No package got uploaded.");
        }

        var decoded = Convert.FromBase64String(encodedFile);

        // Keep the current databases so they can be restored after the package was replaced.
        var preservedDatabases = deleteDatabase ? null : ReadStoredDatabases();

        // Databases of every installed board are read before the package is processed, because its
        // id is known only after SetCurrentBoardAsync returns; only the matching board's files are
        // written back.
        PbmxPackage package;

        try
        {
            // The memory stream is disposed when the try block ends.
            using var fileStream = new MemoryStream(decoded);
            package = await _context.SetCurrentBoardAsync(fileStream, null).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            throw new InvalidOperationException(
                "Couldn't process Obdenix package. " +
                $"(Error: {e.Message})", e);
        }

        // Restores the kept files for this id. With deleteDatabase set, nothing was kept and the
        // saved state is deleted instead.
        RestoreStoredDatabase(package.Id, preservedDatabases);

        if (deleteDatabase)
        {
            DeleteSavedState(package);
        }

        if (uploadDefinedVariables != null)
        {
            foreach (var variable in uploadDefinedVariables)
            {
                // Upload-defined variables are stored with both read and write accessibility.
                await DatabaseHelper.SaveVariableValueToDatabaseAsync(package.Id, variable.Key,
                    variable.Value, DatabaseAccessibility.Read | DatabaseAccessibility.Write, false).ConfigureAwait(false);
            }
        }

        if (uploadDefinedEdgeMapping != null)
        {
            await DatabaseHelper.AddOrUpdateEdgeMappingAsync(package.Id, uploadDefinedEdgeMapping).ConfigureAwait(false);
        }

        // The hub URL and hub user group key are reset to empty on every upload.
        DatabaseHelper.WriteVisualizationProperty(package.Id, "HubUrl", string.Empty);
        DatabaseHelper.WriteVisualizationProperty(package.Id, "HubUserGroupKey", string.Empty);

        // Sync, activation and display happen in this order before the ACTIVE answer is returned.
        await SyncInstalledBoardsAsync().ConfigureAwait(false);
        await _context.ActivateBoardAsync(package.Id).ConfigureAwait(false);
        _context.ShowBoard(package.Id);

        return "{\r\n\t\"message\": \"ACTIVE\"\r\n}";
    }

    /// <summary>
    /// Reads the database files of all installed Obdenixs so they can be kept across re-uploads.
    /// </summary>
    private Dictionary<string, List<(string FileName, byte[] Data)>> ReadStoredDatabases()
    {
        // Keyed case-insensitively, so RestoreStoredDatabase finds a board's files whatever the
        // case of the package id.
        var databases = new Dictionary<string, List<(string FileName, byte[] Data)>>(StringComparer.OrdinalIgnoreCase);

        foreach (var boardId in _context.Boards.Keys)
        {
            var files = new List<(string FileName, byte[] Data)>();

            // Only existing files are read; an unreadable file is skipped with a warning.
            foreach (var file in DatabaseHelper.GetDatabaseFiles(boardId).Where(candidate => candidate.Exists))
            {
                try
                {
                    files.Add((file.Name, File.ReadAllBytes(file.FullName)));
                }
                catch (Exception e)
                {
                    Log.Warning($"Could not keep the database file {file.Name} of board {boardId}: {e.Message}");
                }
            }

            // Boards without any readable file are left out of the result.
            if (files.Count > 0)
            {
                databases[boardId] = files;
            }
        }

        return databases;
    }

    /// <summary>
    /// Puts a previously read database back into the state folder of a re-uploaded Obdenix.
    /// </summary>
    private void RestoreStoredDatabase(string boardId, Dictionary<string, List<(string FileName, byte[] Data)>> preserved)
    {
        // Nothing is restored when no databases were kept or the board had none.
        if (preserved == null || !preserved.TryGetValue(boardId, out var files))
        {
            return;
        }

        // The files are written into this folder, which is created if missing, and same-named
        // files are overwritten.
        var folder = DatabaseHelper.GetObdenixFolderFunc(boardId);

        try
        {
            folder.Create();

            foreach (var file in files)
            {
                File.WriteAllBytes(Path.Combine(folder.FullName, file.FileName), file.Data);
            }
        }
        catch (Exception e)
        {
            // A failure is only logged, so a restore may have written just part of the files.
            Log.Warning("Could not restore the database of board " + boardId + ": " + e.Message);
        }
    }

    /// <summary>
    /// Removes the saved state files of a package which shall start fresh.
    /// </summary>
    private static void DeleteSavedState(PbmxPackage package)
    {
        // The file list is materialized before deleting; each failure is logged and the remaining
        // files are still tried.
        foreach (var file in package.EnumerateSavedStateFiles().ToList())
        {
            try
            {
                File.Delete(file);
            }
            catch (Exception e)
            {
                Log.Warning($"Could not delete the saved values {file} of board {package.Id}: {e.Message}");
            }
        }
    }

    /// <summary>
    /// Reads the runtime log entries, filtered by the optionally given log period.
    /// </summary>
    private Task<List<LogEntry>> ProcessApiLogListAsync(object args)
    {
        LogPeriod? logPeriod = null;

        // JObject form: LogPeriod is a string converted to int and cast to the enum. A missing
        // LogPeriod converts from null to 0.
        if (args is JObject jObj)
        {
            logPeriod = (LogPeriod)Convert.ToInt32(jObj.Value<string>("LogPeriod"),
                System.Globalization.CultureInfo.InvariantCulture);
            
            var version = jObj.Value<string>("Version");
            // Version "2" asks for entries of every level, since the level filter is null.
            if (version == "2")
            {
                return Log.GetLogEntriesAsync(logPeriod.Value, null);
            }
        }

        // Otherwise the content itself is the period number unless a JObject already set it; only
        // Information and Error entries are returned.
        var value = logPeriod ?? (LogPeriod)Convert.ToInt32(args, System.Globalization.CultureInfo.InvariantCulture);

        return Log.GetLogEntriesAsync(value, new List<LogLevel>()
        {
            LogLevel.Information,
            LogLevel.Error,
        });
    }

    /// <summary>
    /// Reads the default Obdenix ID.
    /// </summary>
    private string ProcessApiDefaultObdenix()
    {
        // Reports the active board id, not the configured default that device info uses.
        string id = _context.GetActiveBoardId() ?? string.Empty;

        StringBuilder buffer = new StringBuilder();
        buffer.AppendLine("{");
        buffer.AppendLine($"\t\"defaultObdenix\": \"{id.JsonEscape()}\"");
        buffer.AppendLine("}");

        return buffer.ToString();
    }

    /// <summary>
    /// Processes the system properties request from the device.
    /// </summary>
    private string ProcessApiGetProperties()
    {
        var properties = RuntimeConfiguration.Properties;

        // ToDictionary throws if two properties share a name.
        return JsonConvert.SerializeObject(properties.ToDictionary(k => k.Name, e => e.Value));
    }

    /// <summary>
    /// Processes the PUT system properties request from the device.
    /// </summary>
    private async Task<string> ProcessApiPropertiesAsync(object args)
    {
        var formData = JsonConvert.DeserializeObject<Dictionary<string, string>>(
            Convert.ToString(args, System.Globalization.CultureInfo.InvariantCulture));

        var properties = RuntimeConfiguration.Properties;

        // Same replace rules as the system properties, applied to the cached configuration before
        // it is saved as XML.
        UpdatePropertiesFromForm(formData, properties);

        await RuntimeConfiguration.SaveXmlAsync().ConfigureAwait(false);

        return JsonConvert.SerializeObject(properties.ToDictionary(k => k.Name, e => e.Value));
    }
    
    private async Task ProcessApiPropertiesUpdatedAsync()
    {
        // Merges the environment values into the cached configuration properties; null values
        // become "". Nothing is saved here.
        var properties = RuntimeConfiguration.Properties;

        try
        {
            var environmentValues = await EnvironmentStore.GetObdenixValuesAsync().ConfigureAwait(false);

            foreach (var variable in environmentValues)
            {
                properties.AddOrUpdate(variable.Key, variable.Value ?? string.Empty);
            }
        }
        catch (Exception e)
        {
            // Failures are only logged, so the caller always gets a handled empty answer.
            Log.Warning("Unable to update Obdenix environment values. [" + e.Message + "]");
        }
    }

    /// <summary>
    /// Processes the resource list request from the device.
    /// </summary>
    private Task<string> ProcessApiResourceListAsync(object args)
    {
        // Runs synchronously and returns a completed task.
        return Task.FromResult(BuildResourceListJson(args));
    }

    /// <summary>
    /// Builds the JSON representation of the resources of the currently active Obdenix.
    /// Honors the id, forWebAccess and lessThanKb parameters.
    /// </summary>
    private string BuildResourceListJson(object args)
    {
        // Content is parsed as a string map; null or empty content gives an empty map.
        var parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(
            Convert.ToString(args, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty) ??
            new Dictionary<string, string>();

        parameters.TryGetValue("id", out var visualizationId);
        parameters.TryGetValue("forWebAccess", out var forWebAccessValue);
        // Only the exact lowercase "true" turns on web access mode.
        var forWebAccess = forWebAccessValue == "true";

        // -1 means no size limit. The value is parsed with the invariant culture, for example
        // "12.5".
        var lessThanKb = -1.0;
        if (parameters.TryGetValue("lessThanKb", out var lessThanKbValue) &&
            double.TryParse(lessThanKbValue, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out var parsed))
        {
            lessThanKb = parsed;
        }

        string boardFolder = null;

        // Without web access the id must name an installed and active board; in web access mode no
        // id is checked and boardFolder stays null.
        if (!forWebAccess)
        {
            if (string.IsNullOrEmpty(visualizationId) || !_context.Boards.ContainsKey(visualizationId))
            {
                return ProcessJsonError("Obdenix ID not available.", "IDNOTFOUND");
            }

            if (_context.GetActiveBoardId() != visualizationId)
            {
                return ProcessJsonError("Obdenix is not activated.", "NOTACTIVATED");
            }

            boardFolder = _context.Boards[visualizationId].FolderPath;
        }

        // Resources come from the current application's resource manager, whatever id was given; a
        // manager of another type gives null and an empty array.
        var resources = (RuntimeApplication.Current?.ResourceManager as ResourceManager)?.Resources;

        return ReadResourceListAsJson(resources, forWebAccess, lessThanKb, boardFolder);
    }

    /// <summary>
    /// Builds the json array of the given file resources. For web access requests, only
    /// resources which may be read are listed.
    /// </summary>
    private static string ReadResourceListAsJson(IEnumerable<Resource> resources, bool forWebAccessValue,
        double lessThanKb, string boardFolder)
    {
        var buffer = new StringBuilder();
        buffer.Append("[\r\n");

        if (resources != null)
        {
            var count = 0;

            // In web access mode only readable resources are listed; the list is sorted by file
            // name, ignoring case.
            var fileResources = resources
                .OfType<FileResource>()
                .Where(r => !forWebAccessValue || r.CanRead)
                .OrderBy(r => GetFileResourceParts(r).FileName, StringComparer.OrdinalIgnoreCase);

            foreach (var fileResource in fileResources)
            {
                // Resources whose size is known and at least lessThanKb are dropped, and unknown
                // sizes (-1) are kept; with lessThanKb 10, a 10.0 KB file is dropped and a 9.9 KB
                // file kept.
                if (lessThanKb != -1)
                {
                    var sizeInKb = GetFileResourceSizeInKb(fileResource, boardFolder);

                    if (sizeInKb >= 0 && sizeInKb >= lessThanKb)
                    {
                        continue;
                    }
                }

                count++;
                // The separator goes before every entry after the first, so the array gets no
                // trailing comma.
                buffer.Append(count > 1 ? ",\r\n" : "\r\n");

                var (source, path, file) = GetFileResourceParts(fileResource);

                buffer.Append("\t\t{ \"ID\": \"").Append(fileResource.ID)
                    .Append("\", \"path\": \"").Append(path)
                    .Append("\", \"file\": \"").Append(file).Append('\"');
                // Booleans are written as quoted text from bool.ToString, that is "True" or
                // "False".
                buffer.Append(", \"canRead\": \"").Append(fileResource.CanRead).Append('\"');
                buffer.Append(", \"canWrite\": \"").Append(fileResource.CanWrite).Append('\"');
                buffer.Append(", \"source\": \"").Append(source).Append("\" }");
            }
        }

        // The array is always closed, and an empty or null resource set gives an array with no
        // entries.
        buffer.Append("]\r\n");

        return buffer.ToString();
    }

    /// <summary>
    /// Returns the absolute resource source, its folder part and its file part.
    /// </summary>
    private static (string Source, string Path, string FileName) GetFileResourceParts(FileResource fileResource)
    {
        var source = "/" + RemovePbmxDataScheme(fileResource.Source);
        var path = (Path.GetDirectoryName(source) ?? string.Empty).Replace('\\', '/');
        var file = Path.GetFileName(source);

        return (source, path, file);
    }

    private static double GetFileResourceSizeInKb(FileResource fileResource, string boardFolder)
    {
        try
        {
            // The relative source is resolved against the board folder; with a null folder, as in
            // web access mode, it resolves against the working directory.
            var relativeSource = RemovePbmxDataScheme(fileResource.Source).Replace('/', Path.DirectorySeparatorChar);
            var fullPath = string.IsNullOrEmpty(boardFolder)
                ? relativeSource
                : Path.Combine(boardFolder, relativeSource);
            var fileInfo = new FileInfo(fullPath);

            // Bytes divided by 1024.0, for example 2048 bytes gives 2.0; a missing file or any
            // exception gives -1.
            return fileInfo.Exists ? fileInfo.Length / 1024.0 : -1;
        }
        catch
        {
            return -1;
        }
    }

    /// <summary>
    /// Removes the 'protocol://' part from a pbmx data source (e.g. 'res://8/trash.jpg' -> '8/trash.jpg').
    /// Sources without a protocol part are returned without modification.
    /// </summary>
    private static string RemovePbmxDataScheme(string source)
    {
        if (string.IsNullOrEmpty(source))
        {
            return string.Empty;
        }

        var separatorIndex = source.IndexOf("://", StringComparison.OrdinalIgnoreCase);

        return separatorIndex < 0 ? source : source[(separatorIndex + 3)..];
    }

    /// <summary>
    /// Processes the overview page request.
    /// </summary>
    private ServerResult ProcessOverviewPage(object args)
    {
        // Parsed as an object map, so "role" stays a JObject that can be queried below.
        var parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(
                             Convert.ToString(args, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty)
                         ?? new Dictionary<string, object>();

        parameters.TryGetValue("username", out var usernameValue);
        parameters.TryGetValue("role", out var roleValue);

        var username = usernameValue as string ?? string.Empty;

        // True only if role is an object whose key, matched case-insensitively, holds the JSON
        // Boolean true; the string "true" counts as false.
        var canManageVisualizations = roleValue is JObject role && role.TryGetValue("CanManageVisualizations", StringComparison.OrdinalIgnoreCase, out var manageVisualizationsFlag) &&
                     manageVisualizationsFlag.Type == JTokenType.Boolean && manageVisualizationsFlag.Value<bool>();

        var canWriteData = roleValue is JObject role2 && role2.TryGetValue("CanWriteData", StringComparison.OrdinalIgnoreCase, out var writeDataFlag) &&
                      writeDataFlag.Type == JTokenType.Boolean && writeDataFlag.Value<bool>();

        var machineHost = RuntimeApplication.Current?.HostName ?? string.Empty;
        var activeBoardId = _context.GetActiveBoardId();

        // Both PortalBoard flags are set from whether the board is the active one.
        var boards = _context.Boards.Values.Select(package => new PortalBoard(
            package.Id,
            package.Title,
            package.Id == activeBoardId,
            package.Id == activeBoardId)).ToList();

        // The page receives the active runtime, which may be null when no board is running.
        var html = new OverviewPage(machineHost, username, canManageVisualizations, canWriteData, _context.GetActiveRuntime(), boards)
            .Build();

        return new ServerResult
        {
            ContentType = "text/html",
            Content = html
        };
    }

    /// <summary>
    /// Processes the favicon request for the browser tab icon.
    /// </summary>
    private async Task<ServerResult> ProcessFaviconAsync()
    {
        // The icon is read from Images/Logo.ico under the base directory.
        var result = new ServerResult { ContentType = "image/x-icon" };
        var iconPath = Path.Combine(AppContext.BaseDirectory, "Images", "Logo.ico");

        if (!File.Exists(iconPath))
        {
            // ProcessNotFound replaces the image content type with text/html for the 404 page.
            return ProcessNotFound(result);
        }

        await using var fileStream = File.OpenRead(iconPath);
        using var memoryStream = new MemoryStream();

        await fileStream.CopyToAsync(memoryStream).ConfigureAwait(false);
        result.FileBytes = memoryStream.ToArray();

        return result;
    }

    /// <summary>
    /// Processes the screenshot image download requested by the overview page.
    /// The optional delay parameter (milliseconds) is honored before capturing the screenshot.
    /// </summary>
    private async Task<ServerResult> ProcessScreenshotImageAsync(object args)
    {
        var parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(
                             Convert.ToString(args, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty)
                         ?? new Dictionary<string, string>();

        // "d" is an optional delay in milliseconds and only positive values count, for example
        // "d":"500" waits half a second.
        if (parameters.TryGetValue("d", out var delayString) &&
            int.TryParse(delayString, out var delayMilliseconds) && delayMilliseconds > 0)
        {
            await Task.Delay(delayMilliseconds).ConfigureAwait(false);
        }

        // A null capture is answered with 503 plain text, unlike ApiGetScreenshot, which answers
        // JSON.
        var bytes = await _context.CaptureScreenshotAsync().ConfigureAwait(false);

        if (bytes == null)
        {
            return new ServerResult
            {
                StatusCode = 503,
                ContentType = "text/plain",
                Content = "No screenshot available."
            };
        }

        return new ServerResult
        {
            ContentType = "image/png",
            FileBytes = bytes
        };
    }

    /// <summary>
    /// Processes the login page request. The args contain a flag whether the given credentials were invalid.
    /// </summary>
    private ServerResult GetLoginPageAsync(object args)
    {
        var errorMessage = string.Empty;

        // Null content shows no error; content that converts to false shows the message, and
        // non-Boolean text throws, which becomes a 500 HTML answer.
        if (args != null && !Convert.ToBoolean(args, System.Globalization.CultureInfo.InvariantCulture))
        {
            errorMessage = "We're sorry, the credentials are not valid.";
        }

        var machineHost = RuntimeApplication.Current?.HostName ?? string.Empty;

        var html = new LoginPage(machineHost)
        {
            ErrorMessage = errorMessage
        }.Build();

        return new ServerResult
        {
            ContentType = "text/html",
            Content = html
        };
    }

    /// <summary>
    /// Processes the resource upload request which replaces a resource of the
    /// currently running Obdenix visualization.
    /// </summary>
    private async Task<ServerResult> ProcessResourceUploadPageAsync(object args)
    {
        var result = new ServerResult();
        string errorMessage = string.Empty;

        var parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(
                             Convert.ToString(args, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty)
                         ?? new Dictionary<string, object>();

        parameters.TryGetValue("file", out var encodedFileValue);
        parameters.TryGetValue("id", out var idValue);
        parameters.TryGetValue("resid", out var residValue);

        var encodedFile = encodedFileValue as string;
        var obdenixId = idValue as string;
        // A missing resid becomes "_", which the "R" prefix check below rejects.
        var resourceId = residValue as string ?? "_";

        try
        {
            if (string.IsNullOrWhiteSpace(encodedFile))
            {
                return ProcessInternalServerError(result, "No resource got uploaded.");
            }

            // The upload needs an installed board that is also the active one; every refusal is a
            // 500 HTML page.
            if (string.IsNullOrWhiteSpace(obdenixId) || !_context.Boards.TryGetValue(obdenixId, out var board))
            {
                return ProcessInternalServerError(result, "Obdenix ID not available.");
            }

            if (_context.GetActiveBoardId() != obdenixId)
            {
                return ProcessInternalServerError(result, "Obdenix currently not activated and running.");
            }

            // Resource ids must start with an uppercase "R".
            if (string.IsNullOrWhiteSpace(resourceId) || !resourceId.StartsWith("R", StringComparison.Ordinal))
            {
                return ProcessInternalServerError(result, "Obdenix resource ID is not valid.");
            }

            var resourceDirectory = Path.Combine(board.FolderPath, "Resources");
            // Takes the first file in the Resources folder named after the id with any extension,
            // for example R12.png for "R12".
            var existingFile = Directory.Exists(resourceDirectory)
                ? new DirectoryInfo(resourceDirectory).EnumerateFiles(resourceId + ".*").FirstOrDefault()
                : null;

            if (existingFile == null || !IsInsideFolder(resourceDirectory, existingFile.FullName))
            {
                return ProcessInternalServerError(result, "Obdenix resource not available.");
            }

            var decoded = Convert.FromBase64String(encodedFile);
            // The existing file is overwritten with the decoded bytes and keeps its name and
            // extension.
            await File.WriteAllBytesAsync(existingFile.FullName, decoded).ConfigureAwait(false);

            // The board is shown again, and the overview page is built from the same content.
            _context.ShowBoard(obdenixId);

            return ProcessOverviewPage(args);
        }
        catch (Exception e)
        {
            errorMessage = "Couldn't process resource file. Error: " + e.Message;
        }

        // Reached only after an exception, with its message in the page.
        return ProcessInternalServerError(result, errorMessage);
    }

    /// <summary>
    /// Processes the resource download request which returns a resource of the currently
    /// running Obdenix visualization.
    /// </summary>
    private async Task<ServerResult> ProcessRessourcesAsync(object args)
    {
        var result = new ServerResult();
        var errorMessage = string.Empty;

        // The same checks as the upload follow, but a missing resource is answered with 404
        // instead of 500.
        var parameters = JsonConvert
                             .DeserializeObject<Dictionary<string, string>>(
                                 Convert.ToString(args, System.Globalization.CultureInfo.InvariantCulture)) ??
                         new Dictionary<string, string>();

        try
        {
            parameters.TryGetValue("id", out var obdenixId);

            if (string.IsNullOrWhiteSpace(obdenixId) || !_context.Boards.TryGetValue(obdenixId, out var board))
            {
                return ProcessInternalServerError(result, "Obdenix ID not available.");
            }

            if (_context.GetActiveBoardId() != obdenixId)
            {
                return ProcessInternalServerError(result, "Obdenix currently not activated and running.");
            }

            parameters.TryGetValue("resid", out var resourceId);
            // A missing resid becomes "_", which the prefix check rejects.
            resourceId ??= "_";

            if (string.IsNullOrWhiteSpace(resourceId) || !resourceId.StartsWith("R", StringComparison.Ordinal))
            {
                return ProcessInternalServerError(result, "Obdenix resource ID is not valid.");
            }

            var resourceDirectory = Path.Combine(board.FolderPath, "Resources");
            var existingFile = Directory.Exists(resourceDirectory)
                ? new DirectoryInfo(resourceDirectory).EnumerateFiles(resourceId + ".*").FirstOrDefault()
                : null;

            // A missing resource gives 404 plain text with no content type set.
            if (existingFile == null || !IsInsideFolder(resourceDirectory, existingFile.FullName))
            {
                result.StatusCode = 404;
                result.Content = "Specified file could not be found.";
                return result;
            }

            // The MIME type comes from the file name, and ShowFileInBrowser lets the browser
            // display the file inline.
            result.ContentType = GetContentType(existingFile.Name);
            result.FileName = existingFile.Name;
            result.ShowFileInBrowser = true;

            await using var fileStream = existingFile.OpenRead();
            using var memoryStream = new MemoryStream();

            await fileStream.CopyToAsync(memoryStream).ConfigureAwait(false);

            result.FileBytes = memoryStream.ToArray();
            return result;
        }
        catch (Exception e)
        {
            errorMessage = "Couldn't download resource file. Error: " + e.Message;
        }

        return ProcessInternalServerError(result, errorMessage);
    }

    /// <summary>
    /// Processes the API file download request.
    /// </summary>
    private async Task<ServerResult> ProcessFileAsync(object args)
    {
        ServerResult result = new();

        string resource = args as string ?? string.Empty;

        var assetsBasePath = Path.Combine(AppContext.BaseDirectory, "Assets");
        // The request path is appended directly to the Assets folder path, so it is expected to
        // start with a separator, for example "/css/site.css".
        var fileInfo = new FileInfo(assetsBasePath + resource);

        // Paths that resolve outside Assets, for example "/../x", and missing files both get the
        // 404 page.
        if (!IsInsideFolder(assetsBasePath, fileInfo.FullName) || !fileInfo.Exists)
        {
            return ProcessNotFound(result);
        }

        try
        {
            result.ContentType = GetContentType(fileInfo.Name);

            await using var fileStream = fileInfo.OpenRead();
            using var memoryStream = new MemoryStream();

            await fileStream.CopyToAsync(memoryStream).ConfigureAwait(false);

            result.FileBytes = memoryStream.ToArray();
        }
        catch (FileNotFoundException)
        {
            return ProcessNotFound(result);
        }

        return result;
    }

    /// <summary>
    /// Processes the API local file download request.
    /// </summary>
    private async Task<ServerResult> ProcessLocalFileAsync(object args)
    {
        ServerResult result = new();

        string resource = args as string ?? string.Empty;

        // A "/obdenixs/" prefix switches the base to the boards folder and drops "/obdenixs", so
        // "/obdenixs/abc/file.png" reads "/abc/file.png" under it.
        var programDataBasePath = "c:\\ProgramData\\Obdenix\\LocalState";
        // The boards are stored in the start's boards folder: /obdenixs/{file} reads from there.
        if (resource.StartsWith("/obdenixs/", StringComparison.OrdinalIgnoreCase))
        {
            programDataBasePath = _context.BoardsFolder;
            resource = resource["/obdenixs".Length..];
        }
        // The path is built by concatenation, so the remaining resource text must begin with a
        // separator.
        var fileInfo = new FileInfo(programDataBasePath + resource);

        if (!IsInsideFolder(programDataBasePath, fileInfo.FullName) || !fileInfo.Exists)
        {
            return ProcessNotFound(result);
        }

        try
        {
            var extension = fileInfo.Extension;
            var directoryName = fileInfo.Directory?.Name ?? string.Empty;

            // A file is served only if its parent folder name parses as a GUID or its extension is
            // .png, .jpg, .pbmx, .pbmxpackage or .log, compared case-insensitively; other files
            // get 404.
            if (Guid.TryParse(directoryName, out _) || extension.Equals(".png", StringComparison.InvariantCultureIgnoreCase) ||
                extension.Equals(".jpg", StringComparison.InvariantCultureIgnoreCase) || extension.Equals(".pbmx", StringComparison.InvariantCultureIgnoreCase) ||
                extension.Equals(".pbmxpackage", StringComparison.InvariantCultureIgnoreCase) || extension.Equals(".log", StringComparison.InvariantCultureIgnoreCase))
            {
                result.ContentType = GetContentType(fileInfo.Name);

                await using var fileStream = fileInfo.OpenRead();
                using var memoryStream = new MemoryStream();

                await fileStream.CopyToAsync(memoryStream).ConfigureAwait(false);

                result.FileBytes = memoryStream.ToArray();
                return result;
            }
        }
        catch (FileNotFoundException)
        {
            // Ignore
        }

        return ProcessNotFound(result);
    }

    private static bool IsInsideFolder(string basePath, string fullPath)
    {
        // The base gets a trailing separator so a sibling such as "Assets2" does not pass as
        // inside "Assets".
        var baseFullPath = Path.GetFullPath(basePath);

        if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar))
        {
            baseFullPath += Path.DirectorySeparatorChar;
        }

        // Both paths are normalized with GetFullPath, which resolves ".." parts, and compared
        // case-insensitively.
        return Path.GetFullPath(fullPath).StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase);
    }

    private static string GetContentType(string fileName)
    {
        // Extensions the provider does not know fall back to application/octet-stream.
        return _contentTypeProvider.TryGetContentType(fileName, out string contentType)
            ? contentType
            : "application/octet-stream";
    }

    /// <summary>
    /// Returns a placeholder answer for a portal page which is not implemented yet.
    /// </summary>
    private static ServerResult PlaceholderPortalPage(string pageName)
    {
        // Builds a 501 HTML page that shows the given page name as its heading.
        return new ServerResult
        {
            StatusCode = 501,
            ContentType = "text/html",
            Content = $"<html><body><h1>{pageName}</h1>" +
                      "<p>This management portal page is not yet ported to the web runtime.</p></body></html>"
        };
    }

    /// <summary>
    /// Creates a 404 answer for a file which could not be found.
    /// </summary>
    private static ServerResult ProcessNotFound(ServerResult serverResult)
    {
        // ServerResult is a struct passed by value, so this changes a copy; callers must use the
        // returned value.
        serverResult.StatusCode = 404;
        serverResult.ContentType = "text/html";
        serverResult.Content = @"<html><body><h1>404</h1><p>The requested file could not be found.</p></body></html>";
        return serverResult;
    }

    /// <summary>
    /// Returns a simple HTML internal server error result.
    /// </summary>
    private static ServerResult ProcessInternalServerError(ServerResult serverResult, string errorMessage)
    {
        serverResult.StatusCode = 500;
        serverResult.ContentType = "text/html";
        // The message is placed inside a paragraph of a small HTML page with status 500.
        serverResult.Content = $"<html><body><h1>500</h1><p>{errorMessage}</p></body></html>";
        return serverResult;
    }
}
