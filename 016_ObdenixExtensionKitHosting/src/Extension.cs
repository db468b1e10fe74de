/*
 * Runs one extension in a separate worker, either a child process or an app host created by a
 * factory, and talks to it over a named pipe. LoadAsync drives the whole flow: it records the
 * catalog entry and builds a unique name that is shared by the pipe, the ready event and the
 * worker's arguments. It then starts the pipe server, launches the worker, waits for the ready
 * signal, and asks over the pipe for the definition and custom lists. Log and push messages are
 * passed to application-wide hooks. Error messages and an unexpected process exit go through
 * ReportFatalError, which raises FatalError and sets the ready event so a pending load stops
 * waiting. The later pipe calls need LoadAsync to have run first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.ExtensionKit.Hosting.Core;

namespace Obdenix.ExtensionKit.Hosting
{
    /// <summary>
    /// Definition is null until LoadAsync gets a reply, so the debugger shows nothing before then.
    /// </summary>
    [DebuggerDisplay("{Definition.ID}")]
    public class Extension : ICustomListServiceProxy, IServiceProvider, IDisposable
    {
        /// <summary>
        /// Set first in Dispose, so the worker exiting during shutdown is not reported as a fatal
        /// error.
        /// </summary>
        private bool _isDisposing;
        /// <summary>
        /// Set by UnloadAsync before the request is sent, so the exit that follows an unload is not
        /// treated as a crash.
        /// </summary>
        private bool _extensionUnloading;
        /// <summary>
        /// Set by ReportFatalError. LoadAsync checks it after the ready wait, because a failure
        /// also signals the ready event.
        /// </summary>
        private bool _fatalErrorOccurred;
        /// <summary>
        /// True only when the reported exception is an ExtensionException with the wrong-target
        /// message. LoadAsync then throws WrongTargetError instead of the generic error.
        /// </summary>
        private bool _wrongVersionLoaded;
        private ExtensionStartupInfo _startupInfo;
        private string _name;
        private EventWaitHandle _readyEvent;
        private ExtensionPipeServer _pipe;
        private Process _process;
        private IAppHost _appHost;

        /// <summary>
        /// Looked up on the singleton at each use, so it is null whenever the host never assigned a
        /// logger.
        /// </summary>
        public static ILoggingService Log => ExtensionHostApplication.Current.Log;

        public ExtensionCatalogEntry CatalogEntry { get; protected set; }

        public ExtensionDefinition Definition { get; protected set; }

        public string IconString { get; protected set; }

        public CustomListDefinitionCollection CustomListDefinitions { get; protected set; }

        public Dictionary<string, string> CustomListIconStringMap { get; protected set; }

        public CustomListProxyCollection CustomLists { get; protected set; }

        public event ExtensionErrorEventHandler FatalError;

        public async Task LoadAsync(ExtensionCatalogEntry catalogEntry, string[] elementNames)
        {
            // CatalogEntry is assigned before any step that can fail, so even a failed load blocks
            // a second LoadAsync on the same instance.
            if (CatalogEntry != null)
            {
                throw new InvalidOperationException("Extension with ID '" + CatalogEntry.ID + "' can be loaded only once.");
            }

            CatalogEntry = catalogEntry;

            _startupInfo = new ExtensionStartupInfo
            {
                ID = catalogEntry.ID,
                Class = catalogEntry.Class,
                Parameters = catalogEntry.Parameters,
                AssemblyName = Path.GetFileNameWithoutExtension(catalogEntry.Path),
                FullAssemblyPath = catalogEntry.Path,
            };

            // "PBEKP:" plus 32 uppercase hex digits from a new GUID. The pipe server uses this
            // name, the ready event adds ".Ready", and the worker gets it as its first argument,
            // which is how it finds both.
            _name = "PBEKP:" + Guid.NewGuid().ToString("N").ToUpper();
            // Manual reset keeps the event signalled, so both the worker's ready signal and
            // ReportFatalError release the wait below.
            // Named events exist only on Windows; elsewhere a ready file stands in for the name.
            _readyEvent = OperatingSystem.IsWindows()
                ? new EventWaitHandle(false, EventResetMode.ManualReset, _name + ".Ready")
                : ReadyFile.Watch(_name + ".Ready");

            // The pipe server exists before the worker starts, so the worker can connect as soon
            // as it comes up.
            StartPipeServer();

            if (ExtensionHostApplication.Current.UseAppHost)
            {
                StartAppHost();
            } 
            else
            {
                StartProcess();
            }
            
            // The application setting replaces the 30000 ms default only when it is positive, so 0
            // or a negative value keeps 30 seconds.
            var readyTimeout = 30000;

            if (ExtensionHostApplication.Current.ReadyTimeout > 0)
            {
                readyTimeout = ExtensionHostApplication.Current.ReadyTimeout;
            }

            // A true result means either the worker signalled ready or ReportFatalError set the
            // event; the flags below tell the two apart.
            if (!_readyEvent.WaitOne(readyTimeout))
            {
                throw new InvalidOperationException("Extension process did not respond within timeout period.");
            }

            if (_fatalErrorOccurred)
            {
                if (_wrongVersionLoaded)
                {
                    throw ExtensionException.WrongTargetError();
                }
                else
                {
                    throw new InvalidOperationException("For further information, please check the host process log files.");
                }
            }

            // A null name list is sent as an empty array.
            var loadData = new ExtensionLoadData
            {
                StartupInfo = _startupInfo,
                ElementNames = elementNames ?? Array.Empty<string>()
            };

            var reply = await _pipe.LoadExtensionAsync(loadData, 30000);

            if (reply != null)
            {
                Definition = reply.Definition;
                IconString = reply.IconString;
                CustomListDefinitions = reply.CustomListDefinitions;
                CustomListIconStringMap = reply.CustomListIconStringMap;

                // Create custom list proxies.

                CustomLists = new CustomListProxyCollection();

                // Each list definition's ID must be a key in the icon map, or the indexer throws
                // KeyNotFoundException and the load fails.
                foreach (var customListDefinition in CustomListDefinitions)
                {
                    CustomLists.Add(new CustomListProxy(_pipe, customListDefinition, CustomListIconStringMap[customListDefinition.ID]));
                }
            }
            else
            {
                throw new InvalidOperationException("Unable to load extension.");
            }
        }

        /// <summary>
        /// Looks for the worker executable in a subfolder beside this assembly, then in a sibling
        /// folder one level up, and throws if neither exists.
        /// </summary>
        protected void StartProcess()
        {
            var directoryName = Path.GetDirectoryName(GetType().Assembly.Location);
            var processFileName = Path.Combine(directoryName, ToLocalPath(@"Obdenix.ExtensionKit.Process64\Obdenix.ExtensionKit.Process64.exe"));

            if (!File.Exists(processFileName))
            {
                processFileName = Path.Combine(directoryName, ToLocalPath(@"..\Obdenix.ExtensionKit.Process64\Obdenix.ExtensionKit.Process64.exe"));

                if (!File.Exists(processFileName))
                {
                    throw new InvalidOperationException("Could not find file '" + processFileName + "'.");
                }
            }

            var trace = ExtensionHostApplication.Current.MinimumLevel == ExtensionLogLevel.Verbose ? " -v" : string.Empty;

            // The three arguments are the pipe name, the quoted assembly path and the quoted
            // class, with embedded quotes doubled: a path of a"b.dll is passed as "a""b.dll". A
            // null class becomes "".
            var info = new ProcessStartInfo
            {
                Arguments = $"{_name} \"{_startupInfo.FullAssemblyPath.Replace("\"", "\"\"")}\" \"{_startupInfo.Class?.Replace("\"", "\"\"")}\"{trace}",
                CreateNoWindow = !ExtensionHostApplication.Current.ShowConsole,
                UseShellExecute = false,
                FileName = processFileName,
            };

            _process = Process.Start(info);
            // OnProcessExited is handed to the monitor as its callback for this process.
            new ProcessMonitor(OnProcessExited).Start(_process);

            // Catches a worker that has already exited by this point; a null process skips the
            // check.
            if (_process?.HasExited == true)
            {
                throw new InvalidOperationException("Extension process has terminated unexpectedly.");
            }
        }

        /// <summary>
        /// Outside Windows the path separator is '/' and the program has no ".exe".
        /// </summary>
        private static string ToLocalPath(string path)
        {
            // Example: "..\Obdenix.ExtensionKit.Process64\Obdenix.ExtensionKit.Process64.exe"
            // becomes "../Obdenix.ExtensionKit.Process64/Obdenix.ExtensionKit.Process64" (the last
            // four characters are removed).
            return OperatingSystem.IsWindows() ? path : path.Replace('\\', '/')[..^".exe".Length];
        }

        /// <summary>
        /// Returns at once while the app host runs on a background task. Failures there are only
        /// logged to AppHostLog and never reach ReportFatalError, so LoadAsync keeps waiting until
        /// the ready timeout.
        /// </summary>
        protected void StartAppHost()
        {
            Task.Run(async () =>
            {
                try
                {
                    if (ExtensionHostApplication.Current.CreateAppHostFunc == null)
                    {
                        throw new InvalidOperationException("Unable to initialize AppHost, CreateAppHostFunc is not defined.");
                    }

                    _appHost = ExtensionHostApplication.Current.CreateAppHostFunc(_name, _startupInfo.FullAssemblyPath, _startupInfo.Class);

                    if (_appHost == null)
                    {
                        throw new InvalidOperationException("Unable to create AppHost instance.");
                    }

                    await _appHost.RunAsync(false);
                }
                catch (Exception exception)
                {
                    _appHost?.Stop();
                    ExtensionHostApplication.Current.AppHostLog?.Error(exception.Message);
                }
            });
        }

        /// <summary>
        /// Gives the process up to 5 seconds to exit before killing it. The app host, the pipe (if
        /// it is disposable) and the ready event are released after that.
        /// </summary>
        public void Dispose()
        {
            _isDisposing = true;

            if (_process != null)
            {
                _process.WaitForExit(5000);

                if (!_process.HasExited)
                {
                    Log?.Error("Remote process for " + _startupInfo.ID + " did not exit within timeout period and will be terminated.");
                    _process.Kill();
                }

                _process.Dispose();
            }

            _appHost?.Stop();
            (_pipe as IDisposable)?.Dispose();
            _readyEvent?.Dispose();
        }

        /// <summary>
        /// Only ICustomListServiceProxy resolves, to this instance; every other type yields null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(ICustomListServiceProxy))
            {
                return this;
            }

            return null;
        }

        /// <summary>
        /// Like the calls below, this needs the pipe created by LoadAsync and waits up to 30
        /// seconds for the worker.
        /// </summary>
        public Task<bool> SetupAsync()
        {
            return _pipe.SetupExtensionAsync(30000);
        }

        public Task<bool> CleanupAsync()
        {
            return _pipe.CleanupExtensionAsync(30000);
        }

        public Task<bool> UnloadAsync()
        {
            _extensionUnloading = true;

            return _pipe.UnloadExtensionAsync(30000);
        }

        public Task<bool> SetElementNamesAsync(string[] elementNames)
        {
            return _pipe.SetElementNamesAsync(elementNames, 30000);
        }

        public CustomListProxyCollection GetCustomLists()
        {
            return CustomLists;
        }

        /// <summary>
        /// Null before a successful load; returns null for an unknown ID and the first match when
        /// IDs repeat.
        /// </summary>
        public CustomListProxy GetCustomList(string id)
        {
            return CustomLists.FirstOrDefault(l => l.Definition.ID == id);
        }

        private void OnProcessExited()
        {
            // Only an exit that is not part of dispose, unload or an already reported failure
            // counts as a crash.
            if (!_isDisposing && !_extensionUnloading && !_fatalErrorOccurred)
            {
                ReportFatalError("Extension process terminated unexpectedly.");
            }
        }

        /// <summary>
        /// Can run from pipe or process-monitor callbacks while LoadAsync is still blocked on the
        /// ready event.
        /// </summary>
        private void ReportFatalError(string message, Exception exception = null)
        {
            _fatalErrorOccurred = true;

            if (exception is ExtensionException ee && ee.ContainsWrongTargetMessage())
            {
                _wrongVersionLoaded = true;
            }

            // Handlers run before the ready event is set, so they finish before a waiting
            // LoadAsync resumes.
            FatalError?.Invoke(this, new ExtensionErrorEventArgs(CatalogEntry?.ID, message, exception));

            try
            {
                // Set can throw once Dispose has released the event, and that exception is ignored
                // here.
                _readyEvent.Set();
            }
            catch
            {
                // Ignore the exception.
            }
        }

        private void StartPipeServer()
        {
            _pipe = new ExtensionPipeServer(Log, _name);
            _pipe.Connected += OnPipeConnected;
            _pipe.Closed += OnPipeClosed;
            _pipe.MessageReceived += OnPipeMessageReceived;
        }

        /// <summary>
        /// async void, so every exception must be caught here; on connect it sends this host's
        /// process ID to the worker.
        /// </summary>
        private async void OnPipeConnected(object sender, EventArgs e)
        {
            try
            {
                var hostId = Environment.ProcessId;
                await _pipe.SendHostInformationAsync(hostId, 30000);
            }
            catch (Exception exception)
            {
                Log.Error("Unable to send host information to extension process: " + exception.Message, exception);
            }
        }

        private void OnPipeClosed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Message types other than these three are ignored. A worker error becomes a fatal error
        /// with a null message and the remote details wrapped in an ExtensionException.
        /// </summary>
        private void OnPipeMessageReceived(object sender, PipeMessageEventArgs e)
        {
            if (e.Message is LogMessage logMessage)
            {
                Log?.Write(logMessage.Level, logMessage.Text);
            }
            else if (e.Message is CustomListPushDataMessage pushMessage)
            {
                ExtensionHostApplication.Current.PushFunc?.Invoke(pushMessage.ListName, pushMessage.Info);
            }
            else if (e.Message is ErrorMessage errorMessage)
            {
                ReportFatalError(null, new ExtensionException(errorMessage.Message, errorMessage.StackTrace, errorMessage.TypeName));
            }
        }
    }

}
