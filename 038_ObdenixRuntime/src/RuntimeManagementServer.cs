/*
 * Serves management requests that arrive over a named pipe: Start creates the pipe server with
 * HandleClientRequestAsync as its callback, and each request's MessageType picks one handler in a
 * large switch. Handlers either return a whole ServerResult (HTML pages, file bytes, status codes)
 * or a value that is placed in its Content, and the dispatcher copies that result field by field
 * into a PipeServerResponse. Several handlers that change the installed packages or touch their
 * resource files share one AsyncLock, so those operations run one at a time. Exceptions become an
 * HTML or a JSON error reply depending on whether the message type starts with "Api". Start must
 * run before requests can arrive, and Stop only cancels the token handed to the pipe server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Models;
using Obdenix.Common.Core.ThreadHandling;
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Helpers;
using Obdenix.Common.Logging;
using Obdenix.Common.Types;
using Obdenix.Common.Win32;
using Obdenix.Common.Win32.Enums;
using Obdenix.Runtime.Helpers;
using Obdenix.Runtime.Management;
using PipeCommunication = Obdenix.HUB.Common.PipeCommunication;
using Obdenix.Runtime.RuntimePageControls;
using Obdenix.Runtime.Scripting;
using System.Reflection;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Globalization;
using System.Net.NetworkInformation;
using Windows.Devices.WiFi;
using Windows.Networking;
using Windows.Networking.Connectivity;
using Microsoft.AspNetCore.StaticFiles;
using System.Net.Http;
using Microsoft.Win32;
using AudioSwitcher.AudioApi;
using AudioSwitcher.AudioApi.CoreAudio;
using System.Diagnostics;
using System.Windows;
using Newtonsoft.Json.Converters;
using System.Security.Cryptography.X509Certificates;
using CefSharp;
using System.ComponentModel;
using CefSharp.Wpf;
using System.Speech.Synthesis;
using Windows.Media.Capture;
using SIPSorcery.SIP;

namespace Obdenix.Runtime
{
    /// <summary>
    /// One instance answers every request; the only state kept between requests is the pipe server,
    /// its cancellation source, the cached screenshot stream and the lock shared by the package and
    /// resource handlers.
    /// </summary>
    internal class RuntimeManagementServer
    {
        /// <summary>
        /// Stays null until Start runs; each Start call replaces it with a new server bound to the
        /// same pipe name.
        /// </summary>
        private PipeCommunication.NamedPipeServer _pipeServer;
        /// <summary>
        /// Its token is passed to RunAsync, so cancelling it through Stop is the only way this
        /// class ends the serve loop.
        /// </summary>
        private CancellationTokenSource _pipeServerCancellation;
        /// <summary>
        /// Last PNG captured for GetScreenshotImage, reused by later calls until a refresh is
        /// requested or reading it throws ObjectDisposedException; it is read and replaced only
        /// while _screenshotLock is held.
        /// </summary>
        private System.IO.Stream _screenshotStream;
        /// <summary>
        /// Guards _screenshotStream; a plain monitor lock works here because the guarded block in
        /// ProcessScreenshotImageAsync contains no await.
        /// </summary>
        private readonly object _screenshotLock = new object();
        /// <summary>
        /// Based on the operating system rather than on the bitness of the process;
        /// ProcessApiDeviceInfo lowercases it, so clients receive "x64" or "x32".
        /// </summary>
        private readonly string _architecture = Environment.Is64BitOperatingSystem ? "X64" : "X32";
        /// <summary>
        /// Message types whose exceptions skip Log.Critical in the dispatcher; the caller still
        /// receives the error response. The constructor adds ApiGetScreenshot as the only entry.
        /// </summary>
        private readonly List<string> _ignoreErrorLoggingEndpoints = new List<string>();
        /// <summary>
        /// Taken with LockAsync by ProcessRessourcesAsync, ProcessResourceUploadPageAsync,
        /// ProcessApiClearObdenixsFolderAsync, the activate, deactivate and delete handlers,
        /// ProcessApiUploadAsync and ProcessApiResourceListAsync; each releases it when its using
        /// block ends, including when it leaves through goto, return or an exception.
        /// </summary>
        private readonly AsyncLock _lock;
        /// <summary>
        /// Read once in the constructor and reported through Version and ProcessApiDeviceInfo.
        /// </summary>
        private readonly ProductVersion _version;

        internal ProductVersion Version => _version;

        /// <summary>
        /// Handler output that HandleClientRequestAsync maps onto the pipe response. Because it is
        /// a struct, the helpers that fill it (ProcessInternalServerError, ProcessNotFoundError)
        /// take it by ref; passing it by value would change only a copy and the caller would return
        /// an empty result.
        /// </summary>
        internal struct ServerResult
        {
            /// <summary>
            /// A non-null value makes the dispatcher flag the response as a file, so handlers that
            /// return HTML or JSON leave it null.
            /// </summary>
            public byte[] FileBytes { get; set; }
            public string FileName { get; set; }
            public string ContentType { get; set; }
            public object Content { get; set; }
            /// <summary>
            /// Null leaves the status to the pipe layer; handlers set 400, 404, 405 or 500 for
            /// their own failures.
            /// </summary>
            public int? StatusCode { get; set; }
            /// <summary>
            /// Set only by the resource download, which asks for the file to be shown rather than
            /// saved.
            /// </summary>
            public bool ShowFileInBrowser { get; internal set; }
        }

        /// <summary>
        /// Creating the lock and reading the version here means both exist before Start can deliver
        /// the first request.
        /// </summary>
        public RuntimeManagementServer()
        {
            _lock = new AsyncLock();
            _version = VersionHelper.GetCurrentVersion();
            Log.Verbose($"Runtime Version: {_version}");
            _ignoreErrorLoggingEndpoints.Add("ApiGetScreenshot");
        }

        /// <summary>
        /// The pipe name and display name are fixed literals. The task from RunAsync is discarded,
        /// so Start returns at once and the serve loop keeps running until the token is cancelled;
        /// faults inside that task are not observed here.
        /// </summary>
        public void Start()
        {
            _pipeServer = new PipeCommunication.NamedPipeServer(
                "RuntimeManagementServerPipeName",
                "Runtime Management",
                HandleClientRequestAsync);
            _pipeServerCancellation = new CancellationTokenSource();
            _ = _pipeServer.RunAsync(_pipeServerCancellation.Token);
        }

        /// <summary>
        /// Null-conditional, so calling Stop before Start only writes the log line; the server
        /// object itself is not disposed here.
        /// </summary>
        public void Stop()
        {
            _pipeServerCancellation?.Cancel();
            Log.Info("The Management server has stopped.");
        }

        /// <summary>
        /// Dispatches one request. result starts as a default ServerResult, and each case either
        /// replaces it or fills only Content; cases that do neither, such as DeleteRuntimeLogs or
        /// ApiDisconnectWifi, still end as a successful response with null content. Anything thrown
        /// by a handler, including an unknown message type, lands in the catch and becomes an error
        /// response instead of propagating into the pipe server.
        /// </summary>
        public async Task<PipeCommunication.PipeServerResponse> HandleClientRequestAsync(PipeCommunication.PipeServerRequest pipeServerRequest)
        {
            var response = new PipeCommunication.PipeServerResponse();
            var result = new ServerResult();
            try
            {
                switch (pipeServerRequest.MessageType)
                {
                    // Returns before the result copy, so a ping reply carries nothing but
                    // IsSuccessful.
                    case "PingData":
                        response.IsSuccessful = true;
                        return response;
                    case "GetOverviewPage":
                        result = ProcessOverviewPage(pipeServerRequest.Content);
                        break;
                    case "GetFavicon":
                        result = await ProcessFaviconAsync().ConfigureAwait(false);
                        break;
                    case "GetScreenshotImage":
                        result = await ProcessScreenshotImageAsync(pipeServerRequest.Content).ConfigureAwait(false);
                        break;
                    case "GetLoginPage":
                        result = GetLoginPageAsync(pipeServerRequest.Content);
                        break;
                    case "ResourceUpload":
                        result = await ProcessResourceUploadPageAsync(pipeServerRequest.Content).ConfigureAwait(false);
                        break;
                    case "ResourceDownload":
                        result = await ProcessRessourcesAsync(pipeServerRequest.Content).ConfigureAwait(false);
                        break;
                    case "GetFile":
                        result = await ProcessFileAsync(pipeServerRequest.Content).ConfigureAwait(false);
                        break;
                    case "GetLocalFile":
                        result = await ProcessLocalFileAsync(pipeServerRequest.Content).ConfigureAwait(false);
                        break;
                    case "DeleteRuntimeLogs":
                        // Log files are deleted by the Log class directly; the reply carries no
                        // content.
                        await Log.DeleteLogFilesAsync().ConfigureAwait(false);
                        break;
                    case "ApiGetDeviceInfo":
                        result.Content = ProcessApiDeviceInfo();
                        break;
                    case "ApiGetHostname":
                        result.Content = ProcessApiHostname();
                        break;
                    case "ApiGetObdenixs":
                        result.Content = ProcessApiObdenixList();
                        break;
                    case "ApiClearObdenixsFolder":
                        result.Content = await ProcessApiClearObdenixsFolderAsync().ConfigureAwait(false);
                        break;
                    case "ApiGetDatabrowse":
                        result.Content = ProcessApiDataBrowse();
                        break;
                    case "ApiGetDataDebuggerTree":
                        result.Content = ProcessApiGetDataDebuggerTree();
                        break;
                    case "ApiGetDataDebuggerPreview":
                        result.Content = ProcessApiGetDataDebuggerPreview(pipeServerRequest.Content);
                        break;
                    case "ApiDataDebuggerAction":
                        result.Content =
                            await ProcessApiDataDebuggerActionAsync(pipeServerRequest.Content).ConfigureAwait(false);
                        break;
                    case "ApiDataDebuggerRunScript":
                        result.Content =
                            await ProcessApiDataDebuggerRunScriptAsync(pipeServerRequest.Content).ConfigureAwait(false);
                        break;
                    case "ApiGetDataread":
                        result.Content = ProcessApiDataRead(pipeServerRequest.Content);
                        break;
                    case "ApiGetRuntimeData":
                        result.Content = ProcessApiGetData(pipeServerRequest.Content);
                        break;
                    case "ApiRuntimeData":
                        result.Content = await ProcessApiPostDataAsync(pipeServerRequest.Content).ConfigureAwait(false);
                        break;
                    case "ApiGetVariables":
                        result.Content = await ProcessApiGetVariablesAsync(pipeServerRequest.Content).ConfigureAwait(false);
                        break;
#pragma warning disable 618
                    // The disable covers only the ApiDatapush case; warning 618 is the compiler
                    // warning for calling a member marked Obsolete.
                    case "ApiDatapush":
                        result.Content = ProcessApiDataPush(pipeServerRequest.Content);
                        break;
#pragma warning restore 618
                    case "ApiGetStoredEdge":
                        result.Content = await ProcessApiGetStoredEdgeAsync(pipeServerRequest.Content);
                        break;
                    case "ApiSetStoredEdge":
                        result.Content = await ProcessApiSetStoredEdgeAsync(pipeServerRequest.Content);
                        break;
                    case "ApiActivate":
                        result = await ProcessApiActivateAsync(pipeServerRequest.Content).ConfigureAwait(false);
                        break;
                    case "ApiDeactivate":
                        result = await ProcessApiDeactivateAsync(pipeServerRequest.Content).ConfigureAwait(false);
                        break;
                    case "ApiDeleteObdenix":
                        result.Content = await ProcessApiDeleteAsync(pipeServerRequest.Content).ConfigureAwait(false);
                        break;
                    case "ApiUpload":
                        result.Content = await ProcessApiUploadAsync(pipeServerRequest.Content).ConfigureAwait(false);
                        break;
                    case "ApiGetLogList":
                        result.Content = await ProcessApiLogListAsync(pipeServerRequest.Content).ConfigureAwait(false);
                        break;
                    case "ApiGetDefaultobdenix":
                        result.Content = ProcessApiDefaultObdenix();
                        break;
                    case "ApiGetProperties":
                        result.Content = ProcessApiGetProperties();
                        break;
                    case "ApiProperties":
                        result.Content = await ProcessApiPropertiesAsync(pipeServerRequest.Content).ConfigureAwait(false);
                        break;
                    case "ApiPropertiesupdated":
                        // Copies environment values into the runtime configuration's properties;
                        // the reply carries no content.
                        ProcessApiPropertiesUpdated();
                        break;
                    case "ApiGetResourcelist":
                        result.Content = await ProcessApiResourceListAsync(pipeServerRequest.Content).ConfigureAwait(false);
                        break;
                    case "ApiGetSystemProperties":
                        result.Content = ProcessApiGetSystemProperties();
                        break;
                    case "ApiGetVoip":
                        result.Content = ProcessApiGetVoipData();
                        break;
                    case "ApiSetVoip":
                        ProcessApiSetVoipDataAsync(pipeServerRequest.Content);
                        break;
                    case "ApiSystemProperties":
                        result.Content = ProcessApiSystemProperties(pipeServerRequest.Content);
                        break;
                    case "ApiUpdateSystemProperties":
                        result.Content = ProcessApiUpdateSystemProperties(pipeServerRequest.Content);
                        break;
                    case "ApiGetProxy":
                        result.Content = ProcessApiGetProxy();
                        break;
                    case "ApiProxy":
                        result.Content = ProcessApiProxy(pipeServerRequest.Content);
                        break;
                    case "ApiGetConnections":
                        result.Content = ProcessApiGetConnections();
                        break;
                    case "ApiConnections":
                        result.Content = ProcessApiConnections(pipeServerRequest.Content);
                        break;
                    case "ApiGetDisplay":
                        result.Content = ProcessApiDisplaySettings();
                        break;
                    case "ApiDisplay":
                        result = await ProcessApiDisplaySettingsChangeAsync(pipeServerRequest.Content).ConfigureAwait(false);
                        break;
                    case "ApiGetDisplayResolution":
                        result.Content = ProcessApiDisplayResolution();
                        break;
                    case "ApiDisplayResolution":
                        result = await ProcessApiDisplayResolutionChangeAsync(pipeServerRequest.Content).ConfigureAwait(false);
                        break;
                    case "ApiGetScreenshot":
                        result = await ProcessApiScreenshotAsync().ConfigureAwait(false);
                        break;
                    case "ApiGetWifiNetworks":
                        result.Content = await GetWifiNetworksAsync().ConfigureAwait(false);
                        break;
                    case "ApiConnectWifi":
                        result = await ConnectWifiAsync(pipeServerRequest.Content).ConfigureAwait(false);
                        break;
                    case "ApiDisconnectWifi":
                        DisconnectWifi();
                        break;
                    case "ApiGetFunctions":
                        // A non-string Content becomes null here, which GetFunctionScripts answers
                        // with the full function list.
                        result = GetFunctionScripts(pipeServerRequest.Content as string);
                        break;
                    case "ApiGetFunctionParameter":
                        result = GetParameter(pipeServerRequest.Content);
                        break;
                    case "ApiExecuteFunction":
                        // ExecuteFunctionAsync turns its own exceptions into a 400 result, so a
                        // failing script function comes back as a normal response with error text
                        // rather than through the catch below.
                        result = await ExecuteFunctionAsync(pipeServerRequest.Content);
                        break;
                    case "GetVisualizationCertificates":
                        result.Content = await ProcessGetVisualizationCertificatesAsync().ConfigureAwait(false);
                        break;
                    case "ApiGetEnvironmentId":
                        result.Content = ProcessGetEnvironmentId();
                        break;
                    case "ApiSetEnvironmentId":
                        result.Content = await ProcessSetEnvironmentIdAsync(pipeServerRequest.Content as string).ConfigureAwait(false);
                        break;
                    case "ClearTimezoneCacheInstruction":
                        ProcessClearTimezoneCache();
                        break;
                    case "StartRuntimeRestartTool":
                        // The browser engine is shut down before the restart tool is launched;
                        // errors from the shutdown are logged and do not prevent the launch.
                        ShutdownCefSharpBeforeRestart();
                        StartUpdateToolM();
                        break;
                    case "GetAudioOutputDevices":
                        result.Content = await ProcessGetAudioOutputDevices();
                        break;
                    case "SetAudioOutputDevice":
                        // The whole request is passed because the handler unboxes Content itself
                        // as a long.
                        result.Content = await ProcessSetAudioOutputDevice(pipeServerRequest);
                        break;
                    case "GetCaptureDevices":
                        result.Content = await ProcessGetCaptureDevices();
                        break;
                    case "SetCaptureDevice":
                        result.Content = await ProcessSetCaptureDevice(pipeServerRequest);
                        break;
                    case "ApiGetDebugMode":
                        result.Content = ProcessApiGetDebugMode();
                        break;
                    case "ApiSetDebugMode":
                        ProcessApiSetDebugMode(pipeServerRequest.Content);
                        break;

                    default:
                        // Thrown inside the try, so an unknown message type produces the same
                        // error response as a failing handler.
                        throw new Exception($"The method '{pipeServerRequest.MessageType}' does not exist.");
                }

                response.Content = result.Content;
                response.ContentType = result.ContentType;
                response.StatusCode = result.StatusCode;
                // IsFile depends only on FileBytes being non-null; a zero-length array still
                // counts as a file.
                response.IsFile = result.FileBytes != null;
                response.FileBytes = result.FileBytes;
                response.FileName = result.FileName;
                response.IsSuccessful = true;
                response.ShowFileInBrowser = result.ShowFileInBrowser;
            }
            catch (Exception ex)
            {
                // Types listed in _ignoreErrorLoggingEndpoints skip the critical log but still get
                // the error reply built below.
                if (!_ignoreErrorLoggingEndpoints.Contains(pipeServerRequest.MessageType))
                {
                    await Log.Critical(ex.ToString()).ConfigureAwait(false);
                }

                response.HasError = true;
                response.ErrorMessage = ex.ToString();
                // The prefix test ignores case. Non-Api types get text/html with Content left
                // null, so the full exception text travels only in ErrorMessage; Api types also
                // get a JSON body built from ex.Message alone, without the stack trace.
                if (!pipeServerRequest.MessageType.StartsWith("Api", StringComparison.InvariantCultureIgnoreCase))
                {
                    response.ContentType = "text/html";
                }
                else
                {
                    response.Content = ProcessJsonError(ex.Message);
                    response.ContentType = "application/json";
                }
            }
            return response;
        }

        /// <summary>
        /// Content arrives as JSON text with "username" and "role". Deserializing into object
        /// values leaves nested objects as JObject, which is why role is cast and converted with
        /// ToObject; a missing role leaves roleObject null, ToObject then throws, and the
        /// dispatcher answers with its HTML error.
        /// </summary>
        private ServerResult ProcessOverviewPage(object args)
        {
            Dictionary<string, object> parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(Convert.ToString(args, CultureInfo.InvariantCulture));
            ServerResult result = new ServerResult();
            object username;
            parameters.TryGetValue("username", out username);
            object roleObj;
            parameters.TryGetValue("role", out roleObj);
            JObject roleObject = roleObj as JObject;
            Role role = roleObject.ToObject<Role>();
            string usernameString = (string)username;

            var page = new OverviewPage(usernameString, role);
            // The page is built against RuntimePage.Current, so it reflects the state of the
            // running runtime at the moment of the request.
            result.Content = page.Build(RuntimePage.Current);
            result.ContentType = "text/html";
            return result;
        }

        /// <summary>
        /// Reads Images\Logo.ico under the application base directory fully into memory; a missing
        /// file throws and reaches the dispatcher's error path.
        /// </summary>
        private async Task<ServerResult> ProcessFaviconAsync()
        {
            ServerResult result = new ServerResult();
            result.ContentType = "image/x-icon";
            using var fs = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "Logo.ico"));
            using var streamReader = new MemoryStream();
            await fs.CopyToAsync(streamReader).ConfigureAwait(false);
            result.FileBytes = streamReader.ToArray();
            return result;
        }

        /// <summary>
        /// Returns one resource file of an activated package. Checks run in a fixed order: the ID
        /// must be known, the package activated, the resource ID must start with "R", the resource
        /// must be in the list and its file must exist. The first four failures jump to ERROR and
        /// produce a 500 HTML page; a missing file on disk returns 404 with plain text.
        /// </summary>
        private async Task<ServerResult> ProcessRessourcesAsync(object args)
        {
            ServerResult result = new ServerResult();
            var parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(args, CultureInfo.InvariantCulture));
            var errorMessage = string.Empty;

            // The whole lookup and copy runs under the shared lock, so
            // ProcessResourceUploadPageAsync cannot replace the same file while it is being read.
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                try
                {
                    var files = await RuntimePage.Current.ReadFileResourceListAsync().ConfigureAwait(false);

                    parameters.TryGetValue("id", out string obdeNixID);

                    if (!RuntimePage.Current.RuntimeConfiguration.ValidateObdenixID(obdeNixID))
                    {
                        errorMessage = "Obdenix ID not available.";
                        // goto leaves both the try and the using block, so the lock is released
                        // before the ERROR label runs.
                        goto ERROR;
                    }

                    if (!RuntimePage.Current.IsObdenixActivated(obdeNixID))
                    {
                        errorMessage = "Obdenix currently not activated and running.";
                        goto ERROR;
                    }

                    parameters.TryGetValue("resid", out string resourceID);
                    // A missing resid becomes "_", which then fails the "R" prefix test, so
                    // missing and malformed IDs give the same message. Example: "R12" passes,
                    // while "r12" and "12" fail because the test is case-sensitive.
                    resourceID = resourceID ?? "_";
                    if (resourceID.IsNullOrWhiteSpace() || !resourceID.StartsWith("R"))
                    {
                        errorMessage = "Obdenix resource ID is not valid.";
                        goto ERROR;
                    }

                    var resource = files.FirstOrDefault(r => r.ID == resourceID);
                    var resParts = ResourceUpdateHelper.GetFileResourceParts(resource);
                    // The download name comes from Item3 of the resource parts, while ContentType
                    // further down is derived from the name of the file found on disk.
                    var fileName = resParts.Item3;

                    if (resource == null)
                    {
                        errorMessage = "Obdenix resource not available.";
                        goto ERROR;
                    }

                    // The resource Source uses the pbmx data scheme; it is converted into a file
                    // URI inside this package's local folder before the lookup, and TryGetFile
                    // yields null when nothing is there.
                    var fileInfo = FileHelper.TryGetFile(new Uri(UriSchemeHelper.ConvertPbmxDataSchemeToLocalFolderInUriStyle(resource.Source, obdeNixID)));

                    if (fileInfo == null)
                    {
                        // A file missing on disk is answered with 404 and plain text, unlike the
                        // HTML 500 page used for the earlier checks.
                        result.StatusCode = 404;
                        result.Content = "Specified file could not be found.";

                        return result;
                    }

                    result.ContentType = MimeTypeHelper.GetMimeTypeFromName(fileInfo.Name);
                    result.FileName = fileName;
                    result.ShowFileInBrowser = true;

                    using (var fs = fileInfo.OpenRead())
                    using (var streamReader = new MemoryStream())
                    {
                        await fs.CopyToAsync(streamReader).ConfigureAwait(false);
                        result.FileBytes = streamReader.ToArray();
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception during lookup or copy becomes a 500 page with the exception
                    // message embedded in the HTML body.
                    errorMessage = "Couldn't download resource file.</p><p>Error: " + ex.Message + "</p>";
                }
            }

            // Reached by the gotos above and by falling out of the catch block.
            ERROR:
            ProcessInternalServerError(ref result, errorMessage);
            return result;
        }

        /// <summary>
        /// Returns a PNG of the screen. Parameter "d" is a delay in milliseconds and "r" set to "1"
        /// forces a new capture; otherwise the cached stream is reused. Example:
        /// {"d":"500","r":"1"} waits half a second, disposes the old capture and stores a new one,
        /// while "d" of "-5" or "x" skips the wait.
        /// </summary>
        private async Task<ServerResult> ProcessScreenshotImageAsync(object args)
        {
            Dictionary<string, string> parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(args, CultureInfo.InvariantCulture));
            var result = new ServerResult();
            result.ContentType = "image/png";
            parameters.TryGetValue("d", out string delayValue);

            if (delayValue != null && int.TryParse(delayValue, out int delay))
            {
                // The wait happens before the lock is taken, so a delayed request does not hold up
                // other screenshot requests.
                if (delay > 0)
                    await Task.Delay(delay).ConfigureAwait(false);
            }

            var refresh = false;
            parameters.TryGetValue("r", out string refreshValue);
            if (refreshValue != null && int.TryParse(refreshValue, out int refreshInt))
            {
                if (refreshInt == 1)
                    refresh = true;
            }

            lock (_screenshotLock)
            {
                // Cached path: used only when a stream exists and no refresh was asked for.
                if (_screenshotStream != null && refresh == false)
                {
                    try
                    {
                        // Rewinding is needed because the previous copy left the stream positioned
                        // at its end, which would otherwise yield zero bytes.
                        _screenshotStream.Seek(0, SeekOrigin.Begin);
                        using (MemoryStream memoryStream = new())
                        {
                            _screenshotStream.CopyTo(memoryStream);
                            result.FileBytes = memoryStream.ToArray();
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        // A disposed cache is dropped and refresh is set, so the block below takes
                        // a new capture within the same call.
                        _screenshotStream = null;
                        refresh = true;
                    }
                }

                // True when there is no cache or a refresh is requested; in the cached case
                // without refresh it is false and the bytes copied above are returned.
                if (_screenshotStream == null || ((_screenshotStream != null) & refresh))
                {
                    if (_screenshotStream != null)
                    {
                        try
                        {
                            // Dispose failures are ignored; the field is cleared either way so the
                            // new capture can take its place.
                            _screenshotStream.Dispose();
                        }
                        catch
                        {
                        }
                        _screenshotStream = null;
                    }

                    var screenshot = new ScreenshotManager().CreatePngScreenshot();
                    // When the capture yields null, the cache stays empty and the reply has no
                    // file bytes, so the next request tries to capture again.
                    if (screenshot != null)
                    {
                        _screenshotStream = screenshot;
                        result.FileBytes = screenshot.ToArray();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Content is null or a value Convert.ToBoolean can read. Only an explicit false adds the
        /// invalid-credentials message; null and true show the plain form. Text such as "False" or
        /// "true" converts, but other strings such as "0" throw and end in the dispatcher's error
        /// page.
        /// </summary>
        private ServerResult GetLoginPageAsync(object args)
        {
            var errorMessage = string.Empty;
            var success = args == null ? (bool?)null : Convert.ToBoolean(args, CultureInfo.InvariantCulture);
            var result = new ServerResult();
            if (success.HasValue && !success.Value)
                errorMessage = "We're sorry, the credentials are not valid.";

            var page = new LoginPage() { ErrorMessage = errorMessage };
            result.Content = page.Build(RuntimePage.Current);
            result.ContentType = "text/html";
            return result;
        }

        /// <summary>
        /// Replaces one resource file with uploaded bytes and then returns the overview page for
        /// the given user. The checks mirror ProcessRessourcesAsync: known ID, activated package,
        /// "R" prefix and resource present. When the package has no resources at all, control
        /// reaches ERROR with an empty message and the client gets the generic 500 page.
        /// </summary>
        private async Task<ServerResult> ProcessResourceUploadPageAsync(object args)
        {
            ServerResult result = new ServerResult();
            var parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(Convert.ToString(args, CultureInfo.InvariantCulture));

            parameters.TryGetValue("file", out object fileObj);
            parameters.TryGetValue("role", out object roleObj);
            parameters.TryGetValue("username", out object usernameObj);
            parameters.TryGetValue("id", out object obdenixIDObj);
            parameters.TryGetValue("resid", out object resourceIDObj);

            var roleObject = roleObj as JObject;
            // As in ProcessOverviewPage, a missing role makes ToObject throw before the file is
            // even looked at.
            Role role = roleObject.ToObject<Role>();
            var file = (string)fileObj;
            var username = (string)usernameObj;
            var obdeNixID = (string)obdenixIDObj;
            var resourceID = (string)resourceIDObj;
            var errorMessage = string.Empty;

            // An empty or whitespace file is rejected before base64 decoding is attempted.
            if (string.IsNullOrWhiteSpace(file))
            {
                errorMessage = "No resource got uploaded.";
                goto ERROR;
            }

            // Decoding happens before the lock and outside the try, so invalid base64 throws
            // FormatException straight to the dispatcher instead of producing the HTML page below.
            var fileBytes = Convert.FromBase64String(file);
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                try
                {
                    var resources = await RuntimePage.Current.ReadFileResourceListAsync().ConfigureAwait(false);

                    // With an empty resource list every check is skipped and the goto after this
                    // block is taken.
                    if (resources.Count > 0)
                    {
                        if (!RuntimePage.Current.RuntimeConfiguration.ValidateObdenixID(obdeNixID))
                        {
                            errorMessage = "Obdenix ID not available.";
                            goto ERROR;
                        }

                        if (!RuntimePage.Current.IsObdenixActivated(obdeNixID))
                        {
                            errorMessage = "Obdenix currently not activated and running.";
                            goto ERROR;
                        }

                        resourceID = resourceID ?? "_";
                        if (resourceID.IsNullOrWhiteSpace() || !resourceID.StartsWith("R"))
                        {
                            errorMessage = "Obdenix resource ID is not valid.";
                            goto ERROR;
                        }

                        var resource = resources.FirstOrDefault(r => r.ID == resourceID);
                        if (resource == null)
                        {
                            errorMessage = "Obdenix resource not available.";
                            goto ERROR;
                        }

                        using (var fileStream = new MemoryStream(fileBytes))
                        {
                            // The uploaded bytes are written over the resource first; Reload runs
                            // only after that write has completed.
                            await ResourceUpdateHelper.ReplaceResourceWithAsync(resource, fileStream).ConfigureAwait(false);
                            resource.Reload();

                            // On success the reply is a freshly built overview page for the same
                            // user and role instead of a status message.
                            result.Content = new OverviewPage(username, role).Build(RuntimePage.Current);
                            result.ContentType = "text/html";
                            return result;
                        }
                    }

                    // Reached only when the resource list is empty; errorMessage is still empty at
                    // this point.
                    goto ERROR;
                }
                catch (Exception ex)
                {
                    // This catch builds its own error page and returns, so it does not pass
                    // through the ERROR label; ReplaceWith fills the {0} placeholder with the
                    // exception message.
                    var message = "Couldn't process resource file.</p><p>Error: {0}</p>".ReplaceWith(ex.Message);
                    ProcessInternalServerError(ref result, message);
                    return result;
                }
            }

            ERROR:
            ProcessInternalServerError(ref result, errorMessage);
            return result;
        }

        /// <summary>
        /// Serves a file from the Assets path built from the executing assembly's location. The
        /// requested name is appended without a separator, so it is expected to start with one, for
        /// example "\css\site.css". IsInsideFolder then rejects names whose resolved path leaves
        /// that folder, such as ones containing "..", and those get the same 404 as a missing file.
        /// </summary>
        private async Task<ServerResult> ProcessFileAsync(object args)
        {
            ServerResult result = new ServerResult();
            var fileName = args as string;
            var workingDir = Assembly.GetExecutingAssembly().Location + "\\Assets";
            var fInfo = new FileInfo(workingDir + fileName);
            // FileInfo resolves the combined path into FullName, so the containment test runs on
            // the normalized path rather than on the raw request text.
            if (!IsInsideFolder(workingDir, fInfo.FullName) || !fInfo.Exists)
            {
                ProcessNotFoundError(ref result);
                return result;
            }

            try
            {
                result.ContentType = MimeTypeHelper.GetMimeTypeFromName(fInfo.Name);
                using (var fs = fInfo.OpenRead())
                using (var streamReader = new MemoryStream())
                {
                    await fs.CopyToAsync(streamReader).ConfigureAwait(false);
                    result.FileBytes = streamReader.ToArray();
                }
            }
            catch (FileNotFoundException)
            {
                // A file removed between the Exists check and the open is reported as 404 as well.
                ProcessNotFoundError(ref result);
            }

            return result;
        }

        /// <summary>
        /// Serves a file from the local state folder, with the same name and containment rules as
        /// ProcessFileAsync. Only files whose parent folder name parses as a GUID, or whose
        /// extension is .png, .jpg, .pbmx, .pbmxpackage or .log in any case, are returned; every
        /// other existing file gets 404. Example: "\Logs\runtime.log" is served, "\settings.xml" is
        /// not unless it sits in a GUID-named folder.
        /// </summary>
        private async Task<ServerResult> ProcessLocalFileAsync(object args)
        {
            ServerResult result = new ServerResult();
            var fileName = args as string;
            var fInfo = new FileInfo(FolderPaths.ObdenixLocalStatePath + fileName);
            if (!IsInsideFolder(FolderPaths.ObdenixLocalStatePath, fInfo.FullName) || !fInfo.Exists)
            {
                ProcessNotFoundError(ref result);
                return result;
            }

            try
            {
                var extension = fInfo.Extension;
                var directoryName = fInfo.Directory.Name;
                if (Guid.TryParse(directoryName, out var _) ||
                    extension.Equals(".png", StringComparison.InvariantCultureIgnoreCase) ||
                    extension.Equals(".jpg", StringComparison.InvariantCultureIgnoreCase) ||
                    extension.Equals(".pbmx", StringComparison.InvariantCultureIgnoreCase) ||
                    extension.Equals(".pbmxpackage", StringComparison.InvariantCultureIgnoreCase) ||
                    extension.Equals(".log", StringComparison.InvariantCultureIgnoreCase))
                {
                    result.ContentType = MimeTypeHelper.GetMimeTypeFromName(fInfo.Name);
                    using (var fs = fInfo.OpenRead())
                    using (var streamReader = new MemoryStream())
                    {
                        await fs.CopyToAsync(streamReader).ConfigureAwait(false);
                        result.FileBytes = streamReader.ToArray();
                        return result;
                    }
                }
            }
            catch (FileNotFoundException) { }

            ProcessNotFoundError(ref result);
            return result;
        }

        /// <summary>
        /// Collects device facts into a DeviceDescription and returns it as indented JSON text.
        /// </summary>
        private string ProcessApiDeviceInfo()
        {
            var obdenixValues = EnvironmentService.GetObdenixValues();

            // BoxId comes from the first environment value whose key is "boxid" in any case; with
            // no match or no environment values at all it ends up null.
            var boxIdPair = obdenixValues?.FirstOrDefault(a => a.Key.ToLowerInvariant() == "boxid");
            var hostNames = NetworkInformation.GetHostNames();
            // Takes the first host name of DomainName type; the result is null when the machine
            // reports none.
            var hostname = hostNames.FirstOrDefault(n => n.Type == HostNameType.DomainName)?.DisplayName;
            var size = RuntimePage.Current.DisplaySize;
            var defaultObdenix = RuntimePage.Current.RuntimeConfiguration.DefaultObdenix;
            var physicalAdresses = string.Empty;


            // The empty seed makes every address start with a separator. Example: adapters with
            // addresses "AABB" and "CCDD" give ";AABB;CCDD", and an adapter without an address
            // adds an empty entry between separators.
            physicalAdresses = NetworkInterface.GetAllNetworkInterfaces()
                .Select(n => n.GetPhysicalAddress().ToString())
                .Aggregate("", (current, next) => current + ";" + next);

            var runOnBox = SetupConfigHelper.GetRunOnBox().ToString();
            var iniVer = SetupConfigHelper.TryGetInitialVersion()?.ToString() ?? string.Empty;


            var description = new DeviceDescription
            {
                RuntimeVersion = _version.ToString(),
                InitialRuntimeVersion = iniVer,
                BranchName = Helpers.VersionHelper.GetBranchName(),
                ScreenHeight = size.Height,
                ScreenWidth = size.Width,
                DefaultID = defaultObdenix ?? string.Empty,
                Obdenixs = RuntimePage.Current.RuntimeConfiguration.Obdenixs.ToArray(),
                PhysicalAddresses = physicalAdresses,
                Architecture = _architecture.ToLower(),
                BoxId = boxIdPair?.Value,
                HostName = hostname,
                RunOnBox = runOnBox,
            };
            var json = JsonConvert.SerializeObject(description, Formatting.Indented);
            return json;
        }

        private string ProcessApiHostname()
        {
            var hostNames = NetworkInformation.GetHostNames();
            var hostname = hostNames.FirstOrDefault(n => n.Type == HostNameType.DomainName)?.DisplayName;
            return hostname;
        }

        /// <summary>
        /// Wraps the "obdeNixs" array member written by CreateJsonObdenixList in braces to form one
        /// JSON object.
        /// </summary>
        private string ProcessApiObdenixList()
        {
            var builder = new StringBuilder();
            builder.AppendLine("{");
            builder.AppendLine(CreateJsonObdenixList());
            builder.AppendLine("}");

            return builder.ToString();
        }

        /// <summary>
        /// On UnauthorizedAccessException or FileLoadException the delete-and-create is attempted
        /// exactly once more; a failure of that second attempt, or any other exception type,
        /// propagates to the dispatcher.
        /// </summary>
        private async Task<string> ProcessApiClearObdenixsFolderAsync()
        {
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                // Deletes and recreates the Obdenixs folder under the lock, so no upload or
                // activation touches it in between.
                var dInfo = new DirectoryInfo(Path.Combine(FolderPaths.ObdenixLocalStatePath, "Obdenixs"));
                try
                {
                    if (dInfo.Exists)
                    {
                        dInfo.Delete(true);
                    }
                    dInfo.Create();
                }
                catch (Exception ex)
                {
                    if (ex is UnauthorizedAccessException || ex is FileLoadException)
                    {
                        if (dInfo.Exists)
                        {
                            dInfo.Delete(true);
                        }
                        dInfo.Create();
                    }
                    else
                    {
                        throw;
                    }
                }
                return "{\r\n\t\"message\": \"OK.\"\r\n}";
            }
        }

        /// <summary>
        /// Builds the pushableElements JSON by hand: one object per variable with its name and
        /// type, plus a constraint object when one has a value. Example: a number variable limited
        /// to 0..100 with tick 1 yields a "constraint" of {"type": "NumberConstraint", "min": 0,
        /// "max": 100, "tickSize": 1}. Any exception is rethrown with its message inside an
        /// InvalidOperationException.
        /// </summary>
        private string ProcessApiDataBrowse()
        {
            string result;
            try
            {
                var vars = DataUpdateHelper.BrowseVariablesWithConstraints(RuntimePage.Current.ViewerEngine.Obdenix.Data);
                if (vars.Count > 0)
                {
                    StringBuilder varList = new StringBuilder();
                    varList.Append("{\r\n\t\"pushableElements\": [\r\n");
                    var i = 0;
                    foreach (var pair in vars)
                    {
                        // Item1 of each entry is the type text written as "type"; Item2 describes
                        // the constraint and is written only when both it and its Value are
                        // non-null.
                        varList.Append("\t\t{ \"name\": \"").Append(pair.Key).Append("\", \"type\": \"").Append(pair.Value.Item1).Append($"\"");
                        if (pair.Value.Item2 != null && pair.Value.Item2.Value != null)
                        {
                            varList.Append(", \"constraint\": {")
                                .Append("\"type\": \"");

                            switch (pair.Value.Item2.Type)
                            {
                                case ConstraintType.StringConstraint:
                                    // A string constraint lists its allowed values in a "values"
                                    // array, each value quoted as it is stored.
                                    var enumConstraint = (ElementConstraintCollection)pair.Value.Item2.Value;
                                    varList.Append(pair.Value.Item2.Type);
                                    varList.Append("\", \"values\": [");
                                    varList.Append(string.Join(",", enumConstraint.Select(x => "\"" + x.Value + "\"")));
                                    varList.Append("]");
                                    break;
                                case ConstraintType.NumberConstraint:
                                    var numberConstraint = (NumberConstraint)pair.Value.Item2.Value;
                                    varList.Append(pair.Value.Item2.Type)
                                        .Append($"\", \"min\": {numberConstraint.Min}")
                                        .Append($", \"max\": {numberConstraint.Max}")
                                        .Append($", \"tickSize\": {numberConstraint.TickSize}");
                                    break;
                            }

                            varList.Append("}");
                        } 
                        // The counter appends a comma after every entry but the last. Example with
                        // three entries: i is 0 and 1 for the first two, which get commas, and 2
                        // for the last, which gets only a line break.
                        varList.Append("}").Append(i++ < (vars.Count - 1) ? ",\r\n" : "\r\n");
                    }
                    varList.Append("\t]\r\n}");
                    result = varList.ToString();
                }
                else
                {
                    // An empty browse result still returns the wrapper object, with an empty
                    // array.
                    result = "{\r\n\t\"pushableElements\": []\r\n}";
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    "Couldn't browse pushable data elements from the currently running Obdenix. (Error: " + ex.Message + ")", ex);
            }

            return result;
        }

        /// <summary>
        /// Dispatcher.Invoke runs the view model on the page's UI thread and blocks this handler
        /// until the serialized tree comes back.
        /// </summary>
        private string ProcessApiGetDataDebuggerTree()
        {
            return RuntimePage.Current.Dispatcher.Invoke(() => new DataDebuggerPanelViewModel().SerializeDataExplorerTree());
        }

        private string ProcessApiGetDataDebuggerPreview(object args)
        {
            // A JSON null payload deserializes to null and is replaced by an empty dictionary, so
            // id, name and type simply stay null.
            Dictionary<string, string> parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(args, CultureInfo.InvariantCulture)) ?? new Dictionary<string, string>();
            parameters.TryGetValue("id", out var id);
            parameters.TryGetValue("name", out var name);
            parameters.TryGetValue("type", out var type);
            return RuntimePage.Current.Dispatcher.Invoke(() => new DataDebuggerPanelViewModel().SerializeNodePreview(id, name, type));
        }

        private async Task<string> ProcessApiDataDebuggerActionAsync(object args)
        {
            Dictionary<string, string> parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(args, CultureInfo.InvariantCulture)) ?? new Dictionary<string, string>();
            parameters.TryGetValue("id", out var id);
            parameters.TryGetValue("name", out var name);
            parameters.TryGetValue("type", out var type);
            parameters.TryGetValue("args", out var actionArgsStr);
            // "args" is itself a JSON array in string form. Example: "[\"1\",\"on\"]" becomes a
            // list of two strings; an empty or missing value gives null.
            var actionArgs = string.IsNullOrEmpty(actionArgsStr) ? null : JsonConvert.DeserializeObject<List<string>>(actionArgsStr);
            // Invoke returns the task started on the UI thread; the await then waits for that task
            // outside the dispatcher call.
            return await RuntimePage.Current.Dispatcher.Invoke(() => new DataDebuggerPanelViewModel().SerializeNodeActionAsync(id, name, type, actionArgs)).ConfigureAwait(false);
        }

        private async Task<string> ProcessApiDataDebuggerRunScriptAsync(object args)
        {
            var script = Convert.ToString(args, CultureInfo.InvariantCulture) ?? string.Empty;
            // Captured before the evaluation so the serializer reports only script errors recorded
            // from this point on.
            var since = DateTime.Now;
            var evaluator = RuntimePage.Current?.ViewerEngine?.ScriptEvaluator;
            if (evaluator != null)
                await evaluator.EvalAsync(script, "UserEnteredScript").ConfigureAwait(false);
            return DataDebuggerPanelViewModel.SerializeScriptDebuggerErrors(since);
        }

        /// <summary>
        /// Reads one or more data sources as JSON. "name" is tried first, then the older "datakey";
        /// one of them must be non-blank, or a JSON error with DATAKEYINVALID is returned instead
        /// of an exception.
        /// </summary>
        private string ProcessApiDataRead(object args)
        {
            Dictionary<string, string> parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(args, CultureInfo.InvariantCulture));
            string result = null;
            try
            {
                if (!parameters.TryGetValue("name", out var dataKey) || dataKey.IsNullOrWhiteSpace())
                {
                    // Backwards compatibility
                    if (!parameters.TryGetValue("datakey", out dataKey) || dataKey.IsNullOrWhiteSpace())
                        return ProcessJsonError("Data source name is not valid.", "DATAKEYINVALID");
                }

                // Several keys are separated by commas and read in order. Example: "a,b" returns
                // the JSON for a, then ",\n", then the JSON for b. Keys are not trimmed, so "a, b"
                // asks for " b".
                foreach (var dataKeyToRead in dataKey.Split(','))
                {
                    // Seperate values with comma as we are not able to return valid JSON array without a wrapper element
                    if (!string.IsNullOrEmpty(result))  
                    {
                        result += ",\n";
                    }
                    result += DataUpdateHelper.ReadAsJson(RuntimePage.Current.ViewerEngine.Obdenix.Data, dataKeyToRead);
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    "Couldn't read pushable data element from the currently running Obdenix. (Error: {0})".ReplaceWith(ex.Message), ex);
            }

            return result;
        }

        /// <summary>
        /// Reads data as JSON. With a visualizationId naming another visualization only a scalar
        /// can be read, from its stored database. Otherwise the running visualization is read
        /// either as one table row (lineNumber and columnNames together) or as whole values
        /// (neither given); giving only one of the two is an error. Every exception is rethrown
        /// wrapped with the read-failure message.
        /// </summary>
        private string ProcessApiGetData(object args)
        {
            Dictionary<string, string> parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(args, CultureInfo.InvariantCulture));
            string result;

            try
            {
                parameters.TryGetValue("name", out var dataKey);
                parameters.TryGetValue("lineNumber", out var lineNumber);
                parameters.TryGetValue("columnNames", out var columnNames);
                parameters.TryGetValue("visualizationId", out var visualizationId);

                if (string.IsNullOrWhiteSpace(dataKey))
                {
                    // A blank name returns a JSON error instead of throwing, so the dispatcher
                    // reports success with this error body.
                    return ProcessJsonError("Data source name is not valid.", "DATAKEYINVALID");
                }

                // The ID comparison is ordinal and case-sensitive; an empty or matching
                // visualizationId takes the running-visualization path below.
                if (!string.IsNullOrEmpty(visualizationId) && !visualizationId.Equals(RuntimePage.Current.ViewerEngine.ObdenixID))
                {
                    // Reading data of another visualization - must be scalar variable and not running
                    if (!DatabaseHelper.ExistsObdenixDatabase(visualizationId))
                        throw new FileNotFoundException(
                            $"No database found for visualization ({visualizationId})");

                    // Both row selectors must be empty here, because another visualization allows
                    // scalar reads alone.
                    if (lineNumber.IsNullOrEmpty() && columnNames.IsNullOrEmpty())
                    {
                        // The reply has ScalarData holding one object with Name, Accessibility
                        // (CanRead and CanWrite taken from the stored flags) and Value, and
                        // ListData as an empty array.
                        var accessibility = DatabaseHelper.ReadVariableAccessibility(visualizationId, dataKey);
                        JObject jsonAccessibility = new JObject();
                        jsonAccessibility.Add("CanRead", accessibility.HasFlag(DatabaseAccessibility.Read));
                        jsonAccessibility.Add("CanWrite", accessibility.HasFlag(DatabaseAccessibility.Write));

                        var dbValue = DatabaseHelper.ReadVariableValue(visualizationId, dataKey, true);
                        JObject jsonScalarObject = new JObject();
                        jsonScalarObject.Add("Name", dataKey);
                        jsonScalarObject.Add("Accessibility", jsonAccessibility);
                        jsonScalarObject.Add("Value", dbValue);

                        JArray scalarArray = new JArray();
                        scalarArray.Add(jsonScalarObject);

                        JObject json = new JObject();
                        json.Add("ScalarData", scalarArray);
                        json.Add("ListData", new JArray());

                        result = json.ToString();
                    }
                    else
                    {
                        throw new InvalidOperationException(
                            "Only scalar values can be read from visualization which are currently not running.");
                    }
                }
                else
                {
                    // Reading data of this visualization (most common case)
                    if (!lineNumber.IsNullOrEmpty() && !columnNames.IsNullOrEmpty())
                    {
                        // Parsed in base 10, so "3" selects row 3 while text such as "x" throws
                        // and ends as the wrapped error. Column names are split on commas and
                        // trimmed, so "A, B" selects columns "A" and "B".
                        var lNumber = Convert.ToInt32(lineNumber, 10);
                        var cNames = columnNames.Split(',').TrimEach();
                        // The name may list several comma-separated data sources here as well.
                        result = DataUpdateHelper.RowToJson(RuntimePage.Current.ViewerEngine.Obdenix.Data,
                            dataKey.Split(','), lNumber, cNames).ToString();
                    }
                    else if (lineNumber.IsNullOrEmpty() && columnNames.IsNullOrEmpty())
                    {
                        result = DataUpdateHelper.FormToJson(RuntimePage.Current.ViewerEngine.Obdenix.Data,
                            dataKey.Split(',')).ToString();
                    }
                    else
                    {
                        throw new InvalidOperationException(
                            "Please specify lineNumber and columnNames to read table cell by cell.");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    "Couldn't read pushable data element from the currently running Obdenix. (Error: {0})".ReplaceWith(ex.Message), ex);
            }

            return result;
        }

        /// <summary>
        /// Older push path that expects "name" and base64 "data". A missing name or data returns a
        /// JSON error; a decoding or update failure is rethrown wrapped. The decoded bytes are
        /// handed as a stream to DataUpdateHelper.Update for that data source.
        /// </summary>
        [Obsolete("This Endpoint will be shut down. It is not consistent with the other endpoints. (Expects CSV data)")]
        private string ProcessApiDataPush(object args)
        {
            Dictionary<string, string> parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(args, CultureInfo.InvariantCulture));
            try
            {
                var hasDataKey = parameters.TryGetValue("name", out var dataKey);
                if (!hasDataKey)
                    return ProcessJsonError("Data key is not valid.", "DATAKEYINVALID");

                var hasData = parameters.TryGetValue("data", out var data);

                if (!hasData)
                    return ProcessJsonError("No data pushed with request.", "NODATAPUSHED");

                using (var dataStream = new MemoryStream(Convert.FromBase64String(data)))
                {
                    DataUpdateHelper.Update(RuntimePage.Current.ViewerEngine.Obdenix.Data, dataKey, dataStream);
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    "Couldn't push data to currently running Obdenix. (Error: {0})".ReplaceWith(ex.Message), ex);
            }

            return "{\r\n\t\"message\": \"OK.\"\r\n}";
        }

        /// <summary>
        /// Applies a JSON instruction set. With no ObdenixId, or one equal to the running
        /// visualization's ID, all instructions run against the running data. With another ID only
        /// scalar Set instructions are stored in that visualization's database; other scalar
        /// opcodes are logged and skipped, and list instructions are not applied on that path.
        /// Every exception becomes a JSON UNKNOWNERROR reply, so the dispatcher still reports
        /// success.
        /// </summary>
        private async Task<string> ProcessApiPostDataAsync(object args)
        {
            try
            {
                var data = args as string;

                if (data.IsNullOrWhiteSpace())
                {
                    return ProcessJsonError("No data pushed with request.", "NODATAPUSHED");
                }

                // The text is parsed once as a JObject to pick up ObdenixId and again into the
                // typed instruction set below.
                var jsonObject = JObject.Parse(data);
                var obdenixId = jsonObject.Value<string>("ObdenixId");
                var content = jsonObject.Value<string>("Content");

                // Parse JSON into memory ...
                ObdenixDataInstructionSet instructionSet = JsonConvert.DeserializeObject< ObdenixDataInstructionSet>(data);

                // Validate
                instructionSet.Validate();
                // Every list and scalar data source named in the instruction set must exist in the
                // running dashboard before anything is run. This keeps a partly valid set from
                // being applied halfway. The check always uses the running dashboard, even when
                // ObdenixId names another one.
                if (instructionSet.ListInstructions.Any(listInstruction => RuntimePage.Current.ViewerEngine.Obdenix.Data[listInstruction.DataSourceName] == null))
                {
                    // The thrown exception carries no message of its own, so the reply shows the
                    // framework's default message text.
                    throw new InvalidOperationException();
                }

                if (instructionSet.ScalarInstructions.Any(scalarInstruction => RuntimePage.Current.ViewerEngine.Obdenix.Data[scalarInstruction.DataSourceName] == null))
                {
                    throw new InvalidOperationException();
                }

                // ... and run
                if (string.IsNullOrEmpty(obdenixId) || RuntimePage.Current.ViewerEngine.ObdenixID.Equals(obdenixId))
                {
                    // CancellationToken.None: once started, the run cannot be cancelled from here.
                    await DataUpdateHelper.ExecuteInstructionSetAsync(RuntimePage.Current.ViewerEngine.Obdenix.Data, instructionSet, CancellationToken.None).ConfigureAwait(false);
                    return "{\r\n\t\"message\": \"OK.\"\r\n}";
                }
                else
                {
                    foreach (ObdenixDataScalarInstruction scalarInstruction in instructionSet.ScalarInstructions)
                    {
                        if (scalarInstruction.OpCode != ObdenixDataScalarInstructionType.Set)
                        {
                            Log.Warning(scalarInstruction.DataSourceName + ": For upload defined variables only 'set' is valid.");
                            continue;
                        }

                        // Non-string data is stored as its ToString text, so a boolean true is
                        // saved as "True".
                        var value = scalarInstruction.Data as string ?? scalarInstruction.Data.ToString();
                        await DatabaseHelper.SaveVariableValueToDatabaseAsync(obdenixId, scalarInstruction.DataSourceName, value, null, true);
                    }

                    return "{\r\n\t\"message\": \"OK.\"\r\n}";
                }
            }
            catch (Exception ex)
            {
                return ProcessJsonError("Couldn't push data to currently running Obdenix. (Error: {0})".ReplaceWith(ex.Message), "UNKNOWNERROR");
            }
        }

        /// <summary>
        /// Returns the values of data variables filtered by "type": "variable" selects string,
        /// boolean and number variables and asks the browse call to read values; "list" selects
        /// lists; anything else, including a missing type, selects all four kinds. The selected
        /// names are then serialized through FormToJson.
        /// </summary>
        private async Task<string> ProcessApiGetVariablesAsync(object args)
        {
            Dictionary<string, string> parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(args, CultureInfo.InvariantCulture));
            string result;

            try
            {
                parameters.TryGetValue("type", out var filter);
                string[] supportedVariableTypes;
                bool readValues = false;
                switch (filter)
                {
                    case "variable":
                        readValues = true;
                        supportedVariableTypes =  new string[] { "ObdenixString", "ObdenixBoolean", "ObdenixNumber" };
                        break;
                    case "list":
                        supportedVariableTypes =  new string[] { "ObdenixList" };
                        break;
                    default:
                        supportedVariableTypes =  new string[] { "ObdenixString", "ObdenixBoolean", "ObdenixNumber", "ObdenixList" };
                        break;
                }

                // Item1 of each browsed entry is the type name used for filtering, and Item2.Name
                // is the name handed to FormToJson.
                var vars = (await RuntimePage.Current.BrowseDataVariablesWithValuesAsync(readValues))
                    .Where(x => supportedVariableTypes.Contains(x.Value.Item1))
                    .Select(p => p.Value.Item2.Name);
                result = DataUpdateHelper.FormToJson(RuntimePage.Current.ViewerEngine.Obdenix.Data, vars.ToArray()).ToString();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    "Couldn't read pushable data element from the currently running Obdenix. (Error: {0})".ReplaceWith(ex.Message), ex);
            }

            return result;
        }

        /// <summary>
        /// Expects Content to arrive already as a JObject, not as JSON text. ObdenixId is required;
        /// "Titles" and "DatasourceName" are optional filters passed as null when absent. A
        /// FileNotFoundException is reported with FILENOTFOUND and anything else with UNKNOWNERROR,
        /// both as JSON bodies.
        /// </summary>
        private async Task<string> ProcessApiGetStoredEdgeAsync(object args)
        {
            try
            {
                if (!(args is JObject jsonObject))
                {
                    throw new ArgumentException("Internal Error: Runtime could not read arguments JSON.");
                }
                if (!jsonObject.ContainsKey("ObdenixId") || string.IsNullOrEmpty(jsonObject.Value<string>("ObdenixId")))
                {
                    // The string here becomes the parameter name of ArgumentNullException, so the
                    // reply text is the standard "Value cannot be null" message naming it.
                    throw new ArgumentNullException("Obdenix ID must be defined.");
                }

                var obdenixId = jsonObject.Value<string>("ObdenixId");
                var titles = jsonObject.ContainsKey("Titles") ? jsonObject.GetValue("Titles").ToObject<List<string>>() : null;
                var dataSourceName = jsonObject.ContainsKey("DatasourceName") ? jsonObject.Value<string>("DatasourceName") : null;
                var edgeDevices = await DatabaseHelper.GetEdgeDevicesAsync(obdenixId, dataSourceName, titles, false).ConfigureAwait(false);
                var result = JObject.FromObject(edgeDevices).ToString();

                return result;
            }
            catch (FileNotFoundException ex)
            {
                return ProcessJsonError("Couldn't read stored obdenix edge mapping. (Error: {0})".ReplaceWith(ex.Message), "FILENOTFOUND");
            }
            catch (Exception ex)
            {
                return ProcessJsonError("Couldn't read stored obdenix edge mapping. (Error: {0})".ReplaceWith(ex.Message), "UNKNOWNERROR");
            }
        }

        /// <summary>
        /// Stores the edge mapping for the given ObdenixId. A missing "EdgeMapping" key passes null
        /// to AddOrUpdateEdgeMappingAsync. Errors return a JSON UNKNOWNERROR body; success returns
        /// the fixed OK message.
        /// </summary>
        private async Task<string> ProcessApiSetStoredEdgeAsync(object args)
        {
            try
            {
                if (!(args is JObject jsonObject))
                {
                    throw new ArgumentException("Internal Error: Runtime could not read arguments JSON.");
                }
                if (!jsonObject.ContainsKey("ObdenixId") || string.IsNullOrEmpty(jsonObject.Value<string>("ObdenixId")))
                {
                    throw new ArgumentNullException("Obdenix ID must be defined.");
                }

                var obdenixId = jsonObject.Value<string>("ObdenixId");
                Dictionary<string, ObdenixEdgeMappingObjectCollection> edgeMapping = null;
                edgeMapping = jsonObject.ContainsKey("EdgeMapping") ? jsonObject.GetValue("EdgeMapping").ToObject<Dictionary<string, ObdenixEdgeMappingObjectCollection>>() : null;

                await DatabaseHelper.AddOrUpdateEdgeMappingAsync(obdenixId, edgeMapping).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                return ProcessJsonError("Couldn't update stored obdenix edge mapping. (Error: {0})".ReplaceWith(ex.Message), "UNKNOWNERROR");
            }

            return "{\r\n\t\"message\": \"OK.\"\r\n}";
        }

        /// <summary>
        /// Activates a package by ID under the shared lock: the configuration is updated first,
        /// then the runtime starts the returned package and its license check begins. An unknown ID
        /// gives 404 with IDNOTFOUND; any exception gives 500 with the stack trace as the error
        /// text. On success the result stays empty, so the reply has no content and no status code.
        /// </summary>
        private async Task<ServerResult> ProcessApiActivateAsync(object args)
        {
            ServerResult result = new ServerResult();
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                try
                {
                    var id = args as string;

                    if (!RuntimePage.Current.RuntimeConfiguration.ValidateObdenixID(id))
                    {
                        result.StatusCode = 404;
                        result.Content = ProcessJsonError("Invalid Obdenix ID", "IDNOTFOUND");
                        return result;
                    }

                    var obdeNix = await RuntimePage.Current.RuntimeConfiguration.ActivateObdenixAsync(id);
                    await RuntimePage.Current.StartObdenixAsync(obdeNix).ConfigureAwait(false);
                    RuntimePage.Current.StartUnlicensedCheck(obdeNix.License, false);
                }
                catch (Exception ex)
                {
                    result.StatusCode = 500;
                    result.Content = ProcessJsonError(ex.StackTrace);
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Reverse of activation under the same lock: the configuration deactivates the package and
        /// returns its description, whose ID is then passed to StopObdenixAsync. Status codes and
        /// error bodies follow ProcessApiActivateAsync.
        /// </summary>
        private async Task<ServerResult> ProcessApiDeactivateAsync(object args)
        {
            ServerResult result = new ServerResult();
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                try
                {
                    var id = args as string;

                    if (!RuntimePage.Current.RuntimeConfiguration.ValidateObdenixID(id))
                    {
                        result.StatusCode = 404;
                        result.Content = ProcessJsonError("Invalid Obdenix ID", "IDNOTFOUND");
                        return result;
                    }

                    var obdenix = await RuntimePage.Current.RuntimeConfiguration.DeactivateObdenixAsync(id);
                    await RuntimePage.Current.StopObdenixAsync(obdenix.ID).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    result.StatusCode = 500;
                    result.Content = ProcessJsonError(ex.StackTrace);
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Stops the package first and removes it from the configuration afterwards, so deletion
        /// happens only once it is no longer running. Errors follow the same 404 and 500 pattern as
        /// activation.
        /// </summary>
        private async Task<ServerResult> ProcessApiDeleteAsync(object args)
        {
            ServerResult result = new ServerResult();
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                try
                {
                    var id = args as string;

                    if (!RuntimePage.Current.RuntimeConfiguration.ValidateObdenixID(id))
                    {
                        result.StatusCode = 404;
                        result.Content = ProcessJsonError("Invalid Obdenix ID", "IDNOTFOUND");
                        return result;
                    }

                    await RuntimePage.Current.StopObdenixAsync(id).ConfigureAwait(false);

                    await RuntimePage.Current.RuntimeConfiguration.DeleteObdenixAsync(id);
                }
                catch (Exception ex)
                {
                    result.StatusCode = 500;
                    result.Content = ProcessJsonError(ex.StackTrace);
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Installs a package. Content is either the base64 package text or a JObject with
        /// "RuntimeFile" (base64), "UploadDefinedData" and "DeleteDatabase". The last two hold JSON
        /// text of their own: the first with optional "Variables" and "StoredEdge" objects, the
        /// second with a boolean under the same key, for example "{\"DeleteDatabase\": true}". The
        /// reply message is "ACTIVE" when the configuration reports the package as active,
        /// otherwise "OK".
        /// </summary>
        private async Task<string> ProcessApiUploadAsync(object args)
        {
            var file = args as string;
            Dictionary<string, string> variablesDict = null;
            Dictionary<string, ObdenixEdgeMappingObjectCollection> edgeMapping = null;
            var deleteDatabase = false;


            // An empty JObject is handled like a missing package: file stays null and the request
            // ends in "No package got uploaded."
            if (args is JObject jsonObject && jsonObject.Children().Any())
            {
                file = jsonObject.Value<string>("RuntimeFile");
                var uploadDefinedData = jsonObject.Value<string>("UploadDefinedData");
                var deleteDatabaseData = jsonObject.Value<string>("DeleteDatabase");

                // Variables
                if (!string.IsNullOrEmpty(uploadDefinedData))
                {
                    var uploadJsonObject = JObject.Parse(uploadDefinedData);
                    if (uploadJsonObject.ContainsKey("Variables"))
                    {
                        var valuesJsonObject = uploadJsonObject.Value<JObject>("Variables");
                        // The pattern is true for a null or empty object, so an empty variable set
                        // is passed on as null.
                        variablesDict = valuesJsonObject is not { Count: not 0 } ? null : valuesJsonObject.ToObject<Dictionary<string, string>>();
                    }
                    if (uploadJsonObject.ContainsKey("StoredEdge"))
                    {
                        var edgeStoreJsonObject = uploadJsonObject.Value<JObject>("StoredEdge");
                        edgeMapping = edgeStoreJsonObject is not { Count: not 0 } ? null : edgeStoreJsonObject.ToObject<Dictionary<string, ObdenixEdgeMappingObjectCollection>>();
                    }
                }

                if (!string.IsNullOrEmpty(deleteDatabaseData))
                {
                    var uploadJsonObject = JObject.Parse(deleteDatabaseData);
                    if (uploadJsonObject.ContainsKey("DeleteDatabase"))
                    {
                        deleteDatabase = uploadJsonObject.Value<bool>("DeleteDatabase");
                    }
                }

            }

            if (string.IsNullOrWhiteSpace(file))
            {
                throw new InvalidOperationException("No package got uploaded.");
            }

            // Decoding runs before the lock and outside the try, so invalid base64 surfaces as a
            // FormatException without the package-processing wrapper.
            var fileBytes = Convert.FromBase64String(file);
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                try
                {
                    using (var fileStream = new MemoryStream(fileBytes))
                    {
                        // The values gathered above reach the configuration in this single call;
                        // Item2 of its result decides between ACTIVE and OK.
                        var obdeNixDescriptionUpload = await RuntimePage.Current.RuntimeConfiguration.AddObdenixExtendedAsync(fileStream, variablesDict, edgeMapping, deleteDatabase).ConfigureAwait(false);
                        return "{\r\n\t\"message\": \"" + (obdeNixDescriptionUpload.Item2 ? "ACTIVE" : "OK") + "\"\r\n}";
                    }
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException(
                        "Couldn't process Obdenix package. (Error: {0})".ReplaceWith(ex.Message), ex);
                }
            }
        }

        /// <summary>
        /// Returns log entries for a period. A JObject payload carries "LogPeriod" as text and an
        /// optional "Version"; "2" returns entries of every level, anything else only Info and
        /// Warning. A plain payload is converted straight to the period. A missing LogPeriod text
        /// converts to 0.
        /// </summary>
        private Task<List<LogEntry>> ProcessApiLogListAsync(object args)
        {
            LogPeriod? logPeriod = null;
            if (args is JObject jsonObject)
            {
                logPeriod = (LogPeriod?)Convert.ToInt32(jsonObject.Value<string>("LogPeriod"), CultureInfo.InvariantCulture);

                if (jsonObject.Value<string>("Version") == "2")
                    return Log.GetLogEntriesAsync(logPeriod.Value, null);
            }
            else
            {
                logPeriod = (LogPeriod?)Convert.ToInt32(args, CultureInfo.InvariantCulture);
            }

            return Log.GetLogEntriesAsync(logPeriod.Value, new List<LogLevel>() { LogLevel.Info, LogLevel.Warning });
        }

        private string ProcessApiDefaultObdenix()
        {
            // The default ID is inserted as it is; a null default becomes an empty string through
            // interpolation.
            var defaultObdenix = RuntimePage.Current.RuntimeConfiguration.DefaultObdenix;

            var builder = new StringBuilder();
            builder.AppendLine("{");
            builder.AppendLine($"\t\"defaultObdenix\": \"{defaultObdenix}\"");
            builder.AppendLine("}");

            return builder.ToString();
        }

        private string ProcessApiGetProperties()
        {
            // Names become dictionary keys, so two properties with the same name would make
            // ToDictionary throw.
            string result = JsonConvert.SerializeObject(RuntimePage.Current.RuntimeConfiguration.Properties.ToDictionary(k => k.Name, e => e.Value));
            return result;
        }

        /// <summary>
        /// Applies a full properties form to the runtime configuration, saves it as XML and returns
        /// the resulting name/value map. Through UpdatePropertiesFromForm, properties left out of
        /// the form are removed, so any property that should stay must be sent again.
        /// </summary>
        private async Task<string> ProcessApiPropertiesAsync(object args)
        {
            Dictionary<string, string> newProperties = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(args, CultureInfo.InvariantCulture));

            RuntimeConfiguration runtimeConfiguration = RuntimePage.Current.RuntimeConfiguration;
            PropertyCollection properties = runtimeConfiguration.Properties;

            UpdatePropertiesFromForm(newProperties, properties);

            await runtimeConfiguration.SaveXmlAsync();

            var result = JsonConvert.SerializeObject(properties.ToDictionary(k => k.Name, e => e.Value));

            return result;
        }

        /// <summary>
        /// Returns the resource list as JSON. "forWebAccess" equal to "true" skips the ID and
        /// activation checks; otherwise each failed check returns a JSON error with IDNOTFOUND or
        /// NOTACTIVATED. "lessThanKb" is parsed as a number and stays -1 when missing or
        /// unparsable; both values are passed to ReadResourceListAsJsonAsync.
        /// </summary>
        private async Task<string> ProcessApiResourceListAsync(object args)
        {
            Dictionary<string, string> parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(args, CultureInfo.InvariantCulture));

            string result = "{}";

            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                try
                {
                    parameters.TryGetValue("id", out var obdeNixID);
                    parameters.TryGetValue("forWebAccess", out var forWebAccess);

                    var lessThanKb = -1d;


                    // double.TryParse without a culture argument uses the current culture for the
                    // decimal separator.
                    if (parameters.TryGetValue("lessThanKb", out var lessThanKbStr) && double.TryParse(lessThanKbStr, out var lessThanKbVal))
                    {
                        lessThanKb = lessThanKbVal;
                    }

                    if (forWebAccess != "true")
                    {
                        if (!RuntimePage.Current.RuntimeConfiguration.ValidateObdenixID(obdeNixID))
                        {
                            return ProcessJsonError("Obdenix ID not available.", "IDNOTFOUND");
                        }

                        if (!RuntimePage.Current.IsObdenixActivated(obdeNixID))
                        {
                            return ProcessJsonError("Obdenix currently not activated and running.", "NOTACTIVATED");
                        }
                    }

                    // bool.TryParse leaves the flag false for a missing or unrecognized value.
                    bool.TryParse(forWebAccess, out var __forWebAccess);
                    result = await RuntimePage.Current.ReadResourceListAsJsonAsync(__forWebAccess, lessThanKb).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException(
                        "Couldn't read pushable data element from the currently running Obdenix. (Error: {0})".ReplaceWith(ex.Message), ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Copies the environment values into a property collection and returns them as a JSON
        /// object; null or empty values give "{}".
        /// </summary>
        private string ProcessApiGetSystemProperties()
        {
            PropertyCollection properties = new PropertyCollection();
            IDictionary<string, string> result = null;

            var obdenixValues = EnvironmentService.GetObdenixValues();
            if (obdenixValues != null && obdenixValues.Count > 0)
            {
                obdenixValues.ForEach(kvp =>
                {
                    properties.Add(new Property { Name = kvp.Key, Value = kvp.Value });
                });
            }

            result ??= properties.ToDictionary(k => k.Name, e => e.Value);
            return JsonConvert.SerializeObject(result);
        }

        private VoipSettingsModel ProcessApiGetVoipData()
        {
            return EnvironmentService.GetVoipSettings();
        }

        private async Task ProcessApiSetVoipDataAsync(object json)
        {
            // Stores the raw JSON text first, then rebuilds the SIP manager so the running engine
            // works with the new settings.
            EnvironmentService.SetVoipSettings((string)json);
            await RuntimePage.Current.ViewerEngine.CreateOrUpdateSipManagerAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Merges the request into the stored environment values: keys already present are updated,
        /// matching names ignoring case, and new keys are added; nothing is removed. Example:
        /// stored {A:1, B:2} with update {a:5} gives {A:5, B:2}. The merged map is written back and
        /// returned.
        /// </summary>
        private string ProcessApiUpdateSystemProperties(object args)
        {
            Dictionary<string, string> propertiesToUpdate = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(args, CultureInfo.InvariantCulture));
            PropertyCollection properties = new PropertyCollection();
            IDictionary<string, string> result = null;

            var obdenixValues = EnvironmentService.GetObdenixValues();
            if (obdenixValues != null && obdenixValues.Count > 0)
            {
                obdenixValues.ForEach(kvp =>
                {
                    properties.Add(new Property { Name = kvp.Key, Value = kvp.Value });
                });
            }

            foreach (KeyValuePair<string, string> propertyToUpdate in propertiesToUpdate)
            {
                var prop = properties.FirstOrDefault(p => p.Name.Equals(propertyToUpdate.Key, StringComparison.OrdinalIgnoreCase));
                if(prop != null)
                {
                    prop.Value = propertyToUpdate.Value;
                }
                else
                {
                    properties.Add(new Property { Name = propertyToUpdate.Key, Value = propertyToUpdate.Value });
                }
            }
            result = properties.ToDictionary(k => k.Name, e => e.Value);
            EnvironmentService.SetObdenixValues(result);

            result ??= properties.ToDictionary(k => k.Name, e => e.Value);
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Unlike ProcessApiUpdateSystemProperties this treats the request as the complete set:
        /// UpdatePropertiesFromForm removes stored values that are not in it. Example: stored {A:1,
        /// B:2} with form {A:5} gives {A:5}. The result is written back and returned.
        /// </summary>
        private string ProcessApiSystemProperties(object args)
        {
            Dictionary<string, string> newProperties = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(args, CultureInfo.InvariantCulture));
            PropertyCollection properties = new PropertyCollection();
            IDictionary<string, string> result = null;

            var obdenixValues = EnvironmentService.GetObdenixValues();
            if(obdenixValues != null && obdenixValues.Count > 0)
            {
                obdenixValues.ForEach(kvp =>
                {
                    properties.Add(new Property { Name = kvp.Key, Value = kvp.Value });
                });
            }

            UpdatePropertiesFromForm(newProperties, properties);

            result = properties.ToDictionary(k => k.Name, e => e.Value);
            EnvironmentService.SetObdenixValues(result);

            result ??= properties.ToDictionary(k => k.Name, e => e.Value);
            return JsonConvert.SerializeObject(result);
        }

        private string ProcessApiGetProxy()
        {
            var proxySettings = ProxySettings.Get();
            if (proxySettings != null && proxySettings.IsEmpty == false)
                return JsonConvert.SerializeObject(proxySettings);
            return "{}";
        }

        /// <summary>
        /// "Enable" equal to "1" turns the proxy on; any other value, or none, turns it off. A
        /// proxy is set only when the address parses as a URI; otherwise the settings stay
        /// unchanged. The reply is the settings read back after the change.
        /// </summary>
        private string ProcessApiProxy(object args)
        {
            Dictionary<string, string> parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(args, CultureInfo.InvariantCulture));
            parameters.TryGetValue("Enable", out var enable);
            if (enable == "1")
            {
                parameters.TryGetValue("Address", out var address);
                if (address == null)
                    address = string.Empty;

                parameters.TryGetValue("BypassProxyOnLocal", out var localBypassValue);
                var bypassOnLocal = localBypassValue == "1";
                parameters.TryGetValue("BypassList", out var bypassList);
                var bypassListString = bypassList ?? string.Empty;
                if (Uri.TryCreate(address, UriKind.RelativeOrAbsolute, out var uri))
                {
                    // With BypassProxyOnLocal "1", "<local>" is added once. Example: BypassList
                    // "*.corp" becomes "*.corp;<local>", an empty list becomes "<local>", and a
                    // list already containing it stays as it is.
                    if (bypassOnLocal && !bypassListString.Contains("<local>"))
                    {
                        if (bypassListString.Length > 0)
                            bypassListString += ";";
                        bypassListString += "<local>";
                    }

                    ProxySettings.Enable(uri.ToString(), bypassListString);
                    // Refresh follows both enabling and disabling, so the change is applied right
                    // away.
                    ProxySettings.Refresh();
                }
            }
            else
            {
                ProxySettings.Disable();
                ProxySettings.Refresh();
            }

            var proxySettings = ProxySettings.Get();
            if (proxySettings != null && proxySettings.IsEmpty == false)
                return JsonConvert.SerializeObject(proxySettings);
            return "{}";
        }

        private string ProcessApiGetConnections()
        {
            try
            {
                IReadOnlyList<IPv4Connection> connections = null;
                connections = IPv4ConnectionHelper.GetConnections();
                JsonSerializerSettings settings = new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore
                };
                // Null members are left out of the JSON; no connections give "[]". Failures are
                // rethrown wrapped with a connection-specific message.
                return connections == null || connections.Count == 0 ? "[]" : JsonConvert.SerializeObject(connections, settings);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    "Couldn't process request for connections. (Error: {0})".ReplaceWith(ex.Message), ex);
            }
        }

        /// <summary>
        /// Applies each connection from the JSON list, records the status message per Id, then
        /// rereads all connections and attaches those messages. A repeated Id keeps the message of
        /// its last occurrence. Example: sending connections 1 and 2 returns every current
        /// connection, with UpdateStatus set from this request on 1 and 2 only.
        /// </summary>
        private string ProcessApiConnections(object args)
        {
            try
            {
                string connectionsSet = args as string;
                IReadOnlyList<IPv4Connection> connections = null;
                Dictionary<string, string> updateStatus = new Dictionary<string, string>();
                // The payload text must be non-empty; an empty payload throws through ReadJson
                // before any connection is touched.
                connections = ReadJson<List<IPv4Connection>>(connectionsSet, true);
                foreach (IPv4Connection connection in connections)
                {
                    IPv4ConnectionHelper.TrySetConnection(connection, out var statusMsg);
                    if (updateStatus.ContainsKey(connection.Id))
                    {
                        updateStatus[connection.Id] = statusMsg;
                    }
                    else
                    {
                        updateStatus.Add(connection.Id, statusMsg);
                    }
                }

                connections = IPv4ConnectionHelper.GetConnections();

                foreach (KeyValuePair<string, string> kvp in updateStatus)
                {
                    IPv4Connection conn = connections.FirstOrDefault(c => c.Id == kvp.Key);
                    if (conn != null)
                    {
                        conn.UpdateStatus = kvp.Value;
                    }
                }

                JsonSerializerSettings settings = new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                return connections == null || connections.Count == 0 ? "[]" : JsonConvert.SerializeObject(connections, settings);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    "Couldn't process request for connections. (Error: {0})".ReplaceWith(ex.Message), ex);
            }
        }

        /// <summary>
        /// Copies environment values into the runtime configuration's properties, adding missing
        /// names and turning null values into empty strings. Nothing is saved to XML here. Any
        /// failure, including no values being returned, is only logged as a warning, and entries
        /// copied before the failure stay.
        /// </summary>
        private void ProcessApiPropertiesUpdated()
        {
            RuntimeConfiguration runtimeConfiguration = RuntimePage.Current.RuntimeConfiguration;
            PropertyCollection properties = runtimeConfiguration.Properties;

            try
            {
                var obdenixValues = EnvironmentService.GetObdenixValues();
                obdenixValues.ForEach(kvp =>
                {
                    properties.AddOrUpdate(kvp.Key, kvp.Value ?? string.Empty);
                });
            }
            catch (Exception ex)
            {
                Log.Warning($"Unable to update Obdenix environment values. [{ex.Message}]");
            }
        }

        /// <summary>
        /// Captures a new screenshot on every call; it neither reads nor fills the cache used by
        /// ProcessScreenshotImageAsync, and the stream is disposed once its bytes are copied.
        /// Errors here reach the dispatcher, which skips the critical log for this message type.
        /// </summary>
        private async Task<ServerResult> ProcessApiScreenshotAsync()
        {
            var result = new ServerResult();
            using var ms = new ScreenshotManager().CreatePngScreenshot();
            result.ContentType = "image/png";
            result.FileBytes = ms.ToArray();
            return result;
        }

        private string ProcessApiDisplaySettings()
        {
            DisplayDeviceInfo ddi = DisplayHelper.QueryDisplayDeviceInfo();
            return JsonConvert.SerializeObject(ddi);
        }

        /// <summary>
        /// Changes height, width and orientation; each is optional and stays -1 when missing or
        /// blank, and a non-numeric value returns 400 with no content. Both Successful and Restart
        /// count as success. The device is restarted unless "restart" is exactly "False"; any other
        /// value, or none, calls CallRestartDeviceAsync with 3. Every other DispChange value
        /// throws.
        /// </summary>
        private async Task<ServerResult> ProcessApiDisplaySettingsChangeAsync(object args)
        {
            ServerResult result = new ServerResult();

            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            Dictionary<string, string> parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(args, CultureInfo.InvariantCulture));
            parameters.TryGetValue("restart", out var RestartBox);

            var height = -1;
            var width = -1;
            var orientation = -1;

            if (parameters.TryGetValue("height", out var heightString) && heightString.IsNotNullOrWhiteSpace() && !int.TryParse(heightString, out height))
            {
                result.StatusCode = 400;
                return result;
            }

            if (parameters.TryGetValue("width", out var widthString) && widthString.IsNotNullOrWhiteSpace() && !int.TryParse(widthString, out width))
            {
                result.StatusCode = 400;
                return result;
            }

            if (parameters.TryGetValue("orientation", out var orientationString) && orientationString.IsNotNullOrWhiteSpace() && !int.TryParse(orientationString, out orientation))
            {
                result.StatusCode = 400;
                return result;
            }

            // The -1 values are passed on, so the helper receives -1 for every setting the request
            // left out.
            var value = DisplayHelper.ChangeDisplaySettings(height, width, orientation);

            string message;
            switch (value)
            {
                // All okay
                case DispChange.Successful:
                case DispChange.Restart:
                    // Restart needed to apply new setting?
                    if (RestartBox != "False")
                    {
                        message = "Device will restart to apply the new settings.";
                        await RuntimePage.Current.ManagementServiceClient.CallRestartDeviceAsync(3).ConfigureAwait(false);
                    }
                    else
                    {
                        message = "Successful";
                    }
                    break;

                // Something went wrong
                default:
                    throw new InvalidOperationException($"Operation failed with error code: {value}");
            }

            result.Content = message;

            return result;
        }

        private string ProcessApiDisplayResolution()
        {
            IReadOnlyList<(uint width, uint height, uint refreshRate)> resolutions = DisplayHelper.GetSupportedScreenResolutions();
            (uint width, uint height, uint refreshRate) primaryResolution = DisplayHelper.GetPrimaryResolution();
            return JsonConvert.SerializeObject(new { primaryResolution = new { primaryResolution.width, primaryResolution.height, primaryResolution.refreshRate }, resolutions = resolutions.Select(r => new { r.width, r.height, r.refreshRate }) });
        }

        /// <summary>
        /// Like ProcessApiDisplaySettingsChangeAsync it reads optional height, width and
        /// refreshRate with -1 defaults and returns 400 for non-numeric text. The change runs
        /// between two 2-second waits, and the resolution flag is set right after it. Failures are
        /// logged and returned as 500 with the exception text, not rethrown.
        /// </summary>
        private async Task<ServerResult> ProcessApiDisplayResolutionChangeAsync(object args)
        {
            ServerResult result = new ServerResult();

            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            Dictionary<string, string> parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(args, CultureInfo.InvariantCulture));

            int height = -1;
            int width = -1;
            int refreshRate = -1;

            if (parameters.TryGetValue("height", out var heightString) && heightString.IsNotNullOrWhiteSpace() && !int.TryParse(heightString, out height))
            {
                result.StatusCode = 400;
                return result;
            }

            if (parameters.TryGetValue("width", out var widthString) && widthString.IsNotNullOrWhiteSpace() && !int.TryParse(widthString, out width))
            {
                result.StatusCode = 400;
                return result;
            }

            if (parameters.TryGetValue("refreshRate", out var refeshRateString) && refeshRateString.IsNotNullOrWhiteSpace() && !int.TryParse(refeshRateString, out refreshRate))
            {
                result.StatusCode = 400;
                return result;
            }
            try
            {
                //Wait for updates to be pushed
                await Task.Delay(2000);
                DisplayHelper.ChangeDisplayResolution(width, height, refreshRate);
                EnvironmentService.SetDisplayResolutionFlag();
                await Task.Delay(2000);
                // Logs the values as requested, including -1 for anything left out.
                Log.Info("Display resolution changed to {0}x{1} @ {2}Hz",width, height, refreshRate);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while changing display resolution.");
                result.StatusCode = 500;
                result.Content = ex.ToString();
                return result;
            }
            result.Content = "Successful";

            return result;
        }

        private string ProcessApiGetDebugMode()
        {
            var debugMode = EnvironmentService.GetDebugMode();
            return JsonConvert.SerializeObject(new { debugMode });
        }

        /// <summary>
        /// Requires "DebugMode" to parse as a boolean; otherwise nothing changes. The original text
        /// is stored, while the parsed value switches the data debugger, so "TRUE" is stored as
        /// written and enables it.
        /// </summary>
        private void ProcessApiSetDebugMode(object args)
        {
            Dictionary<string, string> parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(args, CultureInfo.InvariantCulture));
            if (!parameters.TryGetValue("DebugMode", out var debugModeStr) || debugModeStr.IsNullOrWhiteSpace() || !bool.TryParse(debugModeStr, out bool debugMode))
                return;
            EnvironmentService.SetDebugMode(debugModeStr);
            RuntimePage.Current?.EnableDisableDataDebuggerAsync(debugMode);
        }

        private Task<string> GetWifiNetworksAsync() => WifiHelper.GetWifiNetworksAsync();

        /// <summary>
        /// Connects the Wi-Fi adapter. SSID, password, user and domain arrive base64-encoded UTF-8;
        /// the password is additionally passed through CryptoBase.DecryptText after decoding. The
        /// target is the first available network whose SSID matches exactly and may be null, for
        /// example for a hidden network. Status is 200 only for Success and 400 otherwise, with the
        /// status name as content; an unrecognized method keeps UnspecifiedFailure and so returns
        /// 400.
        /// </summary>
        private async Task<ServerResult> ConnectWifiAsync(object args)
        {
            ServerResult result = new ServerResult();

            try
            {
                var parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(args, CultureInfo.InvariantCulture));
                var wifiAdapter = await WifiHelper.GetWifiAdapterAsync().ConfigureAwait(false);
                parameters.TryGetValue("Method", out string methodString);
                var method = WifiHelper.GetMethodFromString(methodString);
                parameters.TryGetValue("SSID", out string base64SSID);
                var ssid = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64SSID));
                var connectionResult = WiFiConnectionStatus.UnspecifiedFailure;

                if (method == WifiHelper.WifiMethod.Default)
                {
                    parameters.TryGetValue("IsHidden", out string _isHidden);
                    // IsHidden is compared with "True" ignoring case; a missing value makes Equals
                    // throw, which the catch turns into a 400 with the exception text.
                    var isHidden = _isHidden.Equals("True", StringComparison.InvariantCultureIgnoreCase);
                    parameters.TryGetValue("Password", out string base64Password);
                    var password = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64Password));
                    password = CryptoBase.DecryptText(password);
                    connectionResult = await WifiHelper.DefaultConnectAsync(wifiAdapter.NetworkReport.AvailableNetworks.FirstOrDefault(n => n.Ssid.Equals(ssid)), password, ssid, isHidden).ConfigureAwait(false);
                }
                else if (method == WifiHelper.WifiMethod.Enterprise)
                {
                    parameters.TryGetValue("IsHidden", out string _isHidden);
                    var isHidden = _isHidden.Equals("True", StringComparison.InvariantCultureIgnoreCase);
                    var domainName = string.Empty;
                    parameters.TryGetValue("Domain", out string base64DomainName);
                    // Domain is optional and stays empty when missing; user and password are
                    // required, and a missing one makes base64 decoding throw.
                    if (base64DomainName.IsNotNullOrEmpty())
                    {
                        domainName = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64DomainName));
                    }
                    parameters.TryGetValue("User", out string base64Username);
                    parameters.TryGetValue("Password", out string base64Password);
                    var username = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64Username));
                    var password = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64Password));
                    password = CryptoBase.DecryptText(password);
                    connectionResult = await WifiHelper.ConnectEnterpriseAsync(wifiAdapter.NetworkReport.AvailableNetworks.FirstOrDefault(n => n.Ssid.Equals(ssid)), domainName, username, password, ssid, isHidden).ConfigureAwait(false);
                }
                else if (method == WifiHelper.WifiMethod.WPS)
                {
                    // WPS reports only that it was tried; the status of the connection is not
                    // returned.
                    await WifiHelper.WpsConnectAsync(wifiAdapter.NetworkReport.AvailableNetworks.FirstOrDefault(n => n.Ssid.Equals(ssid)));
                    result.Content = $"{{ \"result\" : \"Trying to connect with WPS\" }}";
                    return result;

                }

                result.StatusCode = connectionResult == WiFiConnectionStatus.Success ? 200 : 400;
                result.Content = connectionResult.ToString();



            }
            catch (Exception ex)
            {
                result.StatusCode = 400;
                result.Content = ex.ToString();
            }

            return result;
        }

        private void DisconnectWifi()
        {
            WifiHelper.Disconnect();
        }

        /// <summary>
        /// With no name the whole API function list is returned as JSON; otherwise the function
        /// whose name matches exactly, case included. A missing collection or an unknown name gives
        /// 404, and exceptions give 400 with their text.
        /// </summary>
        private ServerResult GetFunctionScripts(string name)
        {
            var result = new ServerResult();

            try
            {
                // The null-conditional chain yields null when the page, engine or visualization is
                // missing, which leads to the 404 below.
                var functionScripts = RuntimePage.Current?.ViewerEngine?.Obdenix?.FunctionScriptCollection.GetApiFunctions();

                if (functionScripts == null)
                {
                    result.StatusCode = 404;
                    result.Content = "Function script collection is null";
                    return result;
                }

                if (string.IsNullOrEmpty(name))
                {
                    result.Content = JsonConvert.SerializeObject(functionScripts);
                    return result;
                }

                var function = functionScripts.FirstOrDefault(f => f.Name.Equals(name));

                if (function == null)
                {
                    result.StatusCode = 404;
                    result.Content = "No function with the given name was found";
                    return result;
                }

                result.Content = JsonConvert.SerializeObject(function);

            }
            catch (Exception ex)
            {
                result.StatusCode = 400;
                result.Content = ex.ToString();
            }

            return result;
        }

        /// <summary>
        /// Returns the allowed values of one constrained function parameter. Content must be a
        /// JObject with FunctionName and ParameterName. Status 400 marks bad input, 404 an unknown
        /// function or parameter, and 405 a parameter without a constraint; otherwise the content
        /// is the constraint values as a JSON token.
        /// </summary>
        private ServerResult GetParameter(object input)
        {
            var result = new ServerResult();
            try
            {
                var args = input as JObject;

                if (args == null)
                {
                    result.StatusCode = 400;
                    result.Content = "Invalid input";
                    return result;
                }

                if (args == null || !args.ContainsKey("FunctionName") || !args.ContainsKey("ParameterName"))
                {
                    result.StatusCode = 400;
                    result.Content = "Function and parameter name must be defined.";
                    return result;
                }

                var functionName = args.Value<string>("FunctionName");
                var parameterName = args.Value<string>("ParameterName");

                // Function names match exactly, case included, as in GetFunctionScripts.
                var function = RuntimePage.Current?.ViewerEngine?.Obdenix?.FunctionScriptCollection?.GetApiFunctions()?.FirstOrDefault(f => f.Name.Equals(functionName));

                if (function == null)
                {
                    result.StatusCode = 404;
                    result.Content = "No function with the given name was found";
                    return result;
                }

                var parameter = function.Parameters.FirstOrDefault(p => p.ParameterName.Equals(parameterName));

                if (parameter == null)
                {
                    result.StatusCode = 404;
                    result.Content = "No parameter with the given name was found for the function " + functionName;
                    return result;
                }

                if (parameter.UseConstraint == false)
                {
                    result.StatusCode = 405;
                    result.Content = "Parameter not constrainted.";
                    return result;
                }
                else
                {
                    var jsonParameterDefinition = JObject.Parse($@"{{ ""Name"": ""{parameterName}"", ""Type"": ""{parameter.ParameterType}"", ""UseConstraint"": ""{parameter.UseConstraint}"" }}");


                    var constraints = parameter.Constraint.Value.GetConstraintValues();

                    jsonParameterDefinition.Add("Constraints", JToken.FromObject(constraints));


                    result.Content = JToken.FromObject(constraints);
                    return result;
                }


            }
            catch (Exception ex)
            {
                result.StatusCode = 400;
                result.Content = ex.ToString();
            }

            return result;
        }

        /// <summary>
        /// Calls a script function by name. Every scalar entry of the JObject other than
        /// "#FunctionName" becomes an argument, so the nested "hubuser" object is not counted.
        /// Example: {"#FunctionName":"Add","a":1,"b":2,"hubuser":{"name":"x"}} gives arguments a
        /// and b and hub user "x". The count must equal the declared parameters and
        /// CheckFunctionParameters must accept the values before anything runs.
        /// </summary>
        private async Task<ServerResult> ExecuteFunctionAsync(object input)
        {
            var result = new ServerResult();
            try
            {
                var args = input as JObject;

                if (args == null)
                {
                    result.StatusCode = 400;
                    result.Content = "Invalid input";
                    return result;
                }

                var functionName = args.Value<string>("#FunctionName");
                var hubUserJson = args["hubuser"] as JObject;
                var hubUserName = hubUserJson?.Value<string>("name") ?? string.Empty;
                var parameters = new Dictionary<string, object>();

                foreach (var argument in args)
                {
                    if (!argument.Key.Equals("#FunctionName"))
                    {
                        if (argument.Value is JValue value)
                        {
                            parameters.Add(argument.Key, value.Value);
                        }
                    }
                }

                if (string.IsNullOrEmpty(functionName))
                {
                    result.StatusCode = 400;
                    result.Content = "Function name is invalid";
                    return result;
                }

                var functions = RuntimePage.Current?.ViewerEngine?.Obdenix?.FunctionScriptCollection?.GetApiFunctions();
                var function = functions?.FirstOrDefault(f => f.Name.Equals(functionName));

                if (function == null)
                {
                    result.StatusCode = 404;
                    result.Content = "No function with given name was found.";

                    // A case-insensitive match is offered as a suggestion while the status stays
                    // 404.
                    var similarFunction = functions?.FirstOrDefault(f => f.Name.ToLower().Equals(functionName.ToLower()));

                    result.Content = result.Content + (similarFunction != null ? "\n\nDid you mean " + similarFunction.Name : string.Empty );

                    return result;
                    
                }

                // Example: a function declaring two parameters called with three scalar entries is
                // rejected here with 400 before any value check.
                if (function.Parameters.Count != parameters.Count)
                {
                    result.StatusCode = 400;
                    result.Content = $"The function {function.Name} expects {function.Parameters.Count} parameters. {parameters.Count} parameters are given.";
                    return result;
                }

                if (!function.CheckFunctionParameters(parameters, out string errorMessage))
                {
                    result.StatusCode = 400;
                    result.Content = errorMessage;
                    return result;
                }

                // None means no return value and is passed as a null type with the flags for a
                // call without result; Boolean, Number and String map to bool, double and string,
                // and any other value is treated as string.
                var type = function.ReturnType switch
                {
                    FunctionScriptParameterType.None => null,
                    FunctionScriptParameterType.Boolean => typeof(bool),
                    FunctionScriptParameterType.Number => typeof(double),
                    FunctionScriptParameterType.String => typeof(string),
                    _ => typeof(string)
                };

                // Arguments follow the order of the function's declared parameters, not the order
                // of the request; a declared name missing from the request makes the indexer
                // throw, which ends as a 400.
                var arguments = function.Parameters.Select(p => parameters[p.ParameterName]).ToArray();

                // CurrentHubUser holds the caller's name only for the duration of the evaluation;
                // finally resets it to null even when the script throws.
                SystemModule.CurrentHubUser.Value = hubUserName;
                try
                {
                    var value = await RuntimePage.Current?.ViewerEngine?.ScriptEvaluator?.EvalFuncAsync(functionName, type != null, type, type == null, arguments);
                    result.Content = value;
                }
                finally
                {
                    SystemModule.CurrentHubUser.Value = null;
                }
            }
            catch (Exception ex)
            {
                result.StatusCode = 400;
                result.Content = ex.ToString();
            }

            return result;
        }

        /// <summary>
        /// Searches every StoreName value for visualization certificates and returns them grouped
        /// by store; stores without any are left out of the JSON.
        /// </summary>
        private async Task<string> ProcessGetVisualizationCertificatesAsync()
        {
            var storeNameWithCertificates = new Dictionary<StoreName, List<X509Certificate2>>();
            foreach (StoreName storeName in Enum.GetValues(typeof(StoreName)))
            {
                var certificateCollection = X509CertificateHelper.GetCertificates(CertificateType.VisualizationCertificate, storeName, null);
                if (certificateCollection.Count > 0)
                {
                    storeNameWithCertificates.Add(storeName, new List<X509Certificate2>());
                    foreach (X509Certificate2 certificate in certificateCollection)
                    {
                        storeNameWithCertificates[storeName].Add(certificate);
                    }
                }
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(storeNameWithCertificates);
        }

        private string ProcessGetEnvironmentId()
        {
            return RuntimePage.Current.RuntimeConfiguration.EnvironmentId;
        }

        private async Task<string> ProcessSetEnvironmentIdAsync(string environmentId)
        {
            // A null ID is stored as an empty string; the reply is the value read back from the
            // configuration.
            await RuntimePage.Current.RuntimeConfiguration.SetEnvironmentId(environmentId ?? string.Empty).ConfigureAwait(false);

            return ProcessGetEnvironmentId();
        }

        private async Task<string> ProcessGetAudioOutputDevices()
        {
#pragma warning disable CA1416 // Validate platform compatibility
            return await AudioDeviceHelper.GetAudioOutputDevices();
#pragma warning restore CA1416 // Validate platform compatibility
        }


        /// <summary>
        /// Content is unboxed as a long before the checked cast, so a value outside the int range
        /// throws OverflowException and a payload of any other boxed type fails the unboxing.
        /// </summary>
        private async Task<bool> ProcessSetAudioOutputDevice(PipeCommunication.PipeServerRequest pipeServerRequest)
        {
#pragma warning disable CA1416 // Validate platform compatibility
            return await AudioDeviceHelper.SetAudioOutputDevice(checked((int)(long)pipeServerRequest.Content));
#pragma warning restore CA1416 // Validate platform compatibility
        }

        private async Task<string> ProcessGetCaptureDevices()
        {
#pragma warning disable CA1416 // Validate platform compatibility
            return await AudioDeviceHelper.GetCaputreDevices();
#pragma warning restore CA1416 // Validate platform compatibility
        }

        /// <summary>
        /// Same unboxing rules as ProcessSetAudioOutputDevice.
        /// </summary>
        private async Task<bool> ProcessSetCaptureDevice(PipeCommunication.PipeServerRequest pipeServerRequest)
        {
#pragma warning disable CA1416 // Validate platform compatibility
            return await AudioDeviceHelper.SetCaptureDevice(checked((int)(long)pipeServerRequest.Content));
#pragma warning restore CA1416 // Validate platform compatibility
        }

        /// <summary>
        /// Shutdown errors are logged and swallowed so the caller still goes on to start the
        /// restart tool.
        /// </summary>
        private void ShutdownCefSharpBeforeRestart()
        {
            try
            {
                if (CefSharpHelper.IsInitialized)
                {
                    CefSharpHelper.Shutdown();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Starts the restart executable at the fixed ProgramData path through the shell when that
        /// file exists. When neither checked path exists, only an error is logged and nothing is
        /// started.
        /// </summary>
        private void StartUpdateToolM()
        {
            var toolLocation = @"c:\ProgramData\Obdenix\RestartRuntime.exe";
            if (File.Exists("c:\\ProgramData\\Obdenix\\RestartRuntime.exe"))
            {
                var restartIfoStart = new ProcessStartInfo(toolLocation);
                restartIfoStart.UseShellExecute = true;
                Process.Start(restartIfoStart);
            }
            else if (File.Exists(Path.Combine(Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName, @"ManagementService\OutputFiles")))
            {
                var restartIfoStart = new ProcessStartInfo(toolLocation);
                restartIfoStart.UseShellExecute = true;
                Process.Start(restartIfoStart);
            }
            else
            {
                Log.Error("Restart Runtime file not found");
            }
        }

        void ProcessClearTimezoneCache()
        {
            // Drops cached time zone data, so later local time conversions read the system's
            // current zone settings again.
            TimeZoneInfo.ClearCachedData();
        }

        /// <summary>
        /// Applies a form to a property collection as a complete replacement. Each entry updates an
        /// existing property or adds one; MaxLogCount falls back to 100 when not an integer and
        /// MinimumLogLevel to Info when not a LogLevel name. Entries with null values are skipped.
        /// Afterwards every property not named in the form is removed, except MaxLogCount and
        /// MinimumLogLevel. Example: {A, B, MaxLogCount} with form {A:"x", MaxLogCount:"abc"} gives
        /// A="x", MaxLogCount="100" and B removed.
        /// </summary>
        private void UpdatePropertiesFromForm(Dictionary<string, string> newProperties, PropertyCollection properties)
        {
            List<string> propertyNames = properties.Select(p => p.Name).ToList();

            // The two log properties are taken off the removal list up front, so leaving them out
            // of the form keeps their current values.
            if (propertyNames.Contains("MaxLogCount"))
                propertyNames.Remove("MaxLogCount");
            if (propertyNames.Contains("MinimumLogLevel"))
                propertyNames.Remove("MinimumLogLevel");

            foreach (KeyValuePair<string, string> propertyToUpdate in newProperties)
            {
                var name = propertyToUpdate.Key;
                var value = propertyToUpdate.Value;

                // Looked up before the branches so each branch can decide between updating and
                // adding.
                var property = properties[name];

                // The two log names are matched ignoring case, and the parsed or default value is
                // written back as text.
                if (name.Equals("MaxLogCount", StringComparison.OrdinalIgnoreCase))
                {
                    if (!int.TryParse(value, out int result))
                    {
                        result = 100;
                    }
                    if (property != null)
                    {
                        property.Value = result.ToString();
                    }
                    else
                    {
                        properties.Add("MaxLogCount", result.ToString());
                    }
                }
                else if (name.Equals("MinimumLogLevel", StringComparison.OrdinalIgnoreCase))
                {
                    if (!Enum.TryParse(value, out LogLevel result))
                    {
                        result = LogLevel.Info;
                    }
                    if (property != null)
                    {
                        property.Value = result.ToString();
                    }
                    else
                    {
                        properties.Add("MinimumLogLevel", result.ToString());
                    }
                }
                else if (value != null)
                {
                    if (property != null)
                    {
                        property.Value = value;
                    }
                    else
                    {
                        properties.Add(name, value);
                    }

                    // Only names actually written are taken off the removal list; a null value
                    // leaves the name there, so that property is removed afterwards.
                    if (propertyNames.Contains(name))
                    {
                        propertyNames.Remove(name);
                    }
                }
            }

            // Remove obsolete properties
            foreach (string name in propertyNames)
            {
                // This lookup ignores case, unlike the list membership checks above.
                Property property = properties.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

                if (property != null)
                {
                    properties.Remove(property);
                }
            }
        }

        /// <summary>
        /// Writes the "obdeNixs" array member by hand, one object per configured package with its
        /// ID, version fields, upload time, title and description, each JSON-escaped. The 1-based
        /// counter adds a comma after every object except the last. Example with two packages: i is
        /// 1 for the first, which ends with "},", and 2 for the second, which ends with "}".
        /// </summary>
        private string CreateJsonObdenixList()
        {
            var builder = new StringBuilder();
            var obdenixs = RuntimePage.Current.RuntimeConfiguration.Obdenixs;

            builder.AppendLine("\t\"obdeNixs\": [");

            if (obdenixs.Count > 0)
            {
                var i = 1;
                foreach (var obdeNixDescription in obdenixs)
                {
                    builder.AppendLine("\t\t{");
                    builder.AppendFormat("\t\t\t\"id\": \"{0}\",", obdeNixDescription.ID.JsonEscape()).AppendLine();
                    builder.AppendFormat("\t\t\t\"version\": \"{0}\",", obdeNixDescription.Version.JsonEscape()).AppendLine();
                    builder.AppendFormat("\t\t\t\"requiredRuntimeVersion\": \"{0}\",", obdeNixDescription.RequiredRuntimeVersion.JsonEscape()).AppendLine();
                    builder.AppendFormat("\t\t\t\"createdDesignerVersion\": \"{0}\",", obdeNixDescription.CreatedDesignerVersion.JsonEscape()).AppendLine();
                    builder.AppendFormat("\t\t\t\"uploadTime\": \"{0}\",", obdeNixDescription.UploadTime.JsonEscape()).AppendLine();
                    builder.AppendFormat("\t\t\t\"title\": \"{0}\",", obdeNixDescription.Title.JsonEscape()).AppendLine();
                    builder.AppendFormat("\t\t\t\"description\": \"{0}\"", obdeNixDescription.Description.JsonEscape()).AppendLine();

                    if (i++ >= obdenixs.Count)
                    {
                        builder.AppendLine("\t\t}");
                    }
                    else
                    {
                        builder.AppendLine("\t\t},");
                    }
                }
            }

            builder.AppendLine("\t]");

            return builder.ToString();
        }

        /// <summary>
        /// Normalizes the base to a full path ending in exactly one separator and tests the
        /// candidate as a prefix, ignoring case. Example: base "C:\State" becomes "C:\State\";
        /// "C:\State\a.log" is inside, while "C:\StateOld\a.log" is not because of the trailing
        /// separator. An empty base stands for the current directory.
        /// </summary>
        private static bool IsInsideFolder(string basePath, string fullPath)
        {
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            baseFull = Path.TrimEndingDirectorySeparator(baseFull) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// With throwExceptionIfNotAvailable set, null or empty text throws before parsing;
        /// otherwise null is parsed as empty text. Any parse error is rethrown as
        /// InvalidOperationException with the original as inner exception.
        /// </summary>
        private T ReadJson<T>(string jsonValue, bool throwExceptionIfNotAvailable)
        {
            if (jsonValue.IsNullOrEmpty() && throwExceptionIfNotAvailable)
            {
                throw new InvalidOperationException("Couldn't read payload for request.");
            }
            jsonValue = jsonValue ?? string.Empty;
            try
            {
                T result = JsonConvert.DeserializeObject<T>(jsonValue);
                return result;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Couldn't deserialize payload.", ex);
            }
        }

        /// <summary>
        /// Overload without error ID and details; both end up as empty strings in the body.
        /// </summary>
        protected string ProcessJsonError(string errorMessage)
        {
            return ProcessJsonError(errorMessage, null);
        }

        protected string ProcessJsonError(string errorMessage, string errorID)
        {
            return ProcessJsonError(errorMessage, errorID, null);
        }

        /// <summary>
        /// Builds the JSON error body with escaped values; the doubled braces are literal braces in
        /// the format string. A null message becomes "Unknown error." and a null ID or details
        /// become empty strings. Example: ("Invalid Obdenix ID", "IDNOTFOUND") gives error "Invalid
        /// Obdenix ID", errorID "IDNOTFOUND" and an empty errorDetails.
        /// </summary>
        protected string ProcessJsonError(string errorMessage, string errorID, string errorDetails)
        {
            var json = "{{\r\n\t\"error\": \"{0}\",\r\n\t\"errorID\": \"{1}\",\r\n\t\"errorDetails\": \"{2}\"\r\n}}";
            return json.ReplaceWith(errorMessage?.JsonEscape() ?? "Unknown error.", errorID?.JsonEscape() ?? string.Empty, errorDetails?.JsonEscape() ?? string.Empty);
        }

        /// <summary>
        /// Sets status 500, the HTML content type and a fixed error page; the message is appended
        /// after the page's standard paragraph, and a null message adds nothing.
        /// </summary>
        private void ProcessInternalServerError(ref ServerResult serverResult, string message)
        {
            serverResult.StatusCode = 500;
            serverResult.Content = ("<html><head><title>Internal Server Error</title></head>" +
                                    "<body><h1>Internal Server Error</h1>" +
                                    "<p>An internal server error occurred while processing the request.</p>" +
                                    "{0}"
                ).ReplaceWith(message ?? string.Empty);
            serverResult.ContentType = "text/html";
        }

        protected void ProcessNotFoundError(ref ServerResult serverResult)
        {
            // Sets 404 and a general error page with the "Not found" subtitle and the default
            // "Oops!" title.
            serverResult.StatusCode = 404;
            serverResult.Content = ProcessErrorPage(null,
                "Not found",
                "This is somewhat embarrassing, isn't it? It seems we can't find what you're looking for.");
        }

        protected string ProcessObdenixNotFoundError()
        {
            return ProcessErrorPage(null,
                null,
                "Obdenix ID not available.");
        }

        protected string ProcessErrorPage(string title, string subtitle, string message)
        {
            // Null arguments fall back to "Oops!", "An error occured" and an empty message.
            return ProcessGeneralPage(title ?? "Oops!", subtitle ?? "An error occured", message ?? string.Empty);
        }

        private string ProcessGeneralPage(string title, string subtitle, string message)
        {
            // Fills a GeneralPage and renders it against the current runtime page.
            var generalPage = new GeneralPage();

            generalPage.Title = title;
            generalPage.Subtitle = subtitle;
            generalPage.Message = message;

            return generalPage.Build(RuntimePage.Current);


        }
    }
}
