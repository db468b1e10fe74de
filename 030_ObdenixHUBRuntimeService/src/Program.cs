/*
 * Runs a flow runtime as a hosted background service. The Worker constructor reads -appid,
 * -workfolder and -parentprocess from the command line, builds the logging path, and starts a pipe
 * server when both an ID and a positive parent process ID are given. ExecuteAsync reads the Hub
 * connection string from the parent folder's appsettings.json and tunes it per flow. It then
 * creates the RuntimeWorker, hands it to the pipe server, and starts watching the parent process.
 * Shutdown comes either from a pipe command or from the parent exiting, and runs through
 * ShutdownAsync. That method sets the graceful flag, so the process-exit handlers do not log a
 * fatal entry.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.Flows.Common.Logging;
using Obdenix.HUB.Flows.Common.PipeCommunication;
using Obdenix.HUB.RuntimeService.Helpers;
using Obdenix.HUB.RuntimeService.PipeCommunication;
using Obdenix.HUB.RuntimeWrapper;
using Obdenix.HUB.RuntimeWrapper.Helpers;
using Serilog;
using System.Diagnostics;
using System.Globalization;

namespace Obdenix.HUB.RuntimeService
{
    public class Program
    {
        /// <summary>
        /// Shared between the Worker and the pipe server; it stays null when no pipe server was
        /// started.
        /// </summary>
        internal static PipeServer _runtimeServicePipeServer;
        public static void Main(string[] args)
        {
            // An initial logger on an empty path. The Worker constructor replaces it once the path
            // is known, so warnings from ReadCommandLineArgs go to this one.
            Log.Logger = HostLoggerProvider.CreateLogger(string.Empty);

            HostApplicationBuilder builder = Host.CreateApplicationBuilder(args);
            builder.Services.AddHostedService<Worker>();

            // Fixes number and date formatting to en-US for threads that have no culture of their
            // own.
            var culture = new CultureInfo(@"en-US");
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;

            IHost host = builder.Build();
            // Blocks until the host stops, for example after ShutdownAsync calls StopApplication.
            host.Run();
        }
    }

    public class Worker : BackgroundService
    {
        private readonly Microsoft.Extensions.Logging.ILogger<Worker> _logger;
        private readonly IHostApplicationLifetime _applicationLifetime;
        private readonly IConfiguration _configuration;
        private RuntimeWorker? _runtimeWorker;

        /// <summary>
        /// A value of 0 or less means no parent to watch; it also prevents the pipe server from
        /// starting.
        /// </summary>
        private int _argParentProcessId;
        private string _argObdenixId;
        private string _argWorkingFolder;
        private bool _stopped;
        /// <summary>
        /// Set at the start of ShutdownAsync and read by both process-exit handlers.
        /// </summary>
        private bool _gracefulShutdown;
        private string? _loggingPath;
        public Worker(Microsoft.Extensions.Logging.ILogger<Worker> logger, IHostApplicationLifetime lifeTime, IConfiguration configuration)
        {
            _configuration = configuration;
            // Set before parsing, so a missing -parentprocess argument leaves it at -1.
            _argParentProcessId = -1;
            ReadCommandLineArgs();

            // For example, working folder "work" and ID "42" give Path.Combine("work", "42"). If
            // either is missing, the path is empty.
            _loggingPath = (!string.IsNullOrEmpty(_argWorkingFolder) && !string.IsNullOrEmpty(_argObdenixId)) ? Path.Combine(_argWorkingFolder, _argObdenixId) : string.Empty;
            Log.Logger = HostLoggerProvider.CreateLogger(_loggingPath);
            

            // The pipe name joins the parent process ID and the flow ID; for example, 1234 and
            // "42" give "1234_42".
            if (!string.IsNullOrEmpty(_argObdenixId) && _argParentProcessId > 0)
            {
                // _runtimeWorker is still null here, because ExecuteAsync creates it later. Until
                // then, the pipe server queues update flags and the worker-dependent requests
                // fail.
                Program._runtimeServicePipeServer = new PipeServer(() => ShutdownAsync("Shutdown invoked by host process"), DeleteLogFilesAsync, _runtimeWorker);
                Program._runtimeServicePipeServer.Start($"{_argParentProcessId}_{_argObdenixId}");
            }

            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            logger.LogInformation("Starting...");

            _logger = logger;
            _applicationLifetime = lifeTime;
        }

        public async Task DeleteLogFilesAsync()
        {
            // With an empty logging path, Path.Combine yields just "logs", which is resolved
            // against the current directory.
            await LogHelper.DeleteAllLogFilesAsync(_loggingPath);
        }

        /// <summary>
        /// Reads the HUB database connection string ("ObdenixConnection") from appsettings.json
        /// located one folder above the application directory, then applies the flow connection
        /// pool/application-name settings (see HubFlowDbConnectionMaxPoolSize & the application name).
        /// </summary>
        private async Task<string> ReadHubDbConnectionStringAsync()
        {
            // A path relative to the application folder, pointing at the file one level up.
            var appSettingsFile = "..\\appsettings.json";
            if (!OperatingSystem.IsWindows())
            {
                // Off Windows a backslash is no separator: the same parent folder's file is named with '/'.
                appSettingsFile = appSettingsFile.Replace('\\', Path.DirectorySeparatorChar);
            }

            var resolvedPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, appSettingsFile);
            // A missing file yields an empty connection string, and the RuntimeWorker is still
            // created with it.
            if (!File.Exists(resolvedPath))
            {
                _logger.LogWarning($"File '{resolvedPath}' not found. Cannot read database connection string.");
                return string.Empty;
            }

            var jsonString = await File.ReadAllTextAsync(resolvedPath).ConfigureAwait(false);
            // Malformed JSON throws out of this method, since it is not caught here.
            var json = Newtonsoft.Json.Linq.JObject.Parse(jsonString);
            // The value is used only when ConnectionStrings is an object and ObdenixConnection
            // inside it is a string. A number, a null or a missing key falls through to the
            // warning.
            if (json?.TryGetValue("ConnectionStrings", out var connStringToken) == true
                && connStringToken is JObject connStringSection
                && connStringSection.TryGetValue("ObdenixConnection", out var connStringValue)
                && connStringValue is JValue connectionStringValue
                && connectionStringValue.Value is string connectionString)
            {
                return await ApplyFlowConnectionSettingsAsync(connectionString, json).ConfigureAwait(false);
            }

            _logger.LogWarning("Database connection string could not be read from appsettings.json");
            return string.Empty;
        }

        /// <summary>
        /// Overrides the connection string's pool size with the configurable HubFlowDbConnectionMaxPoolSize
        /// (default 5) and gives the connection a per-flow Application Name (ObdenixHubFlow_DisplayName_FLOWID).
        /// </summary>
        private async Task<string> ApplyFlowConnectionSettingsAsync(string connectionString, JObject appsettingsJson)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return connectionString;
            }

            // For example, 20 or "20" in appsettings gives 20, while 0, -3 or "abc" keep the
            // default.
            var maxPoolSize = 5;
            if (appsettingsJson.TryGetValue("HubFlowDbConnectionMaxPoolSize", out var poolSizeToken)
                && poolSizeToken is JValue poolSizeValue
                && poolSizeValue.Value is not null
                && int.TryParse(poolSizeValue.Value.ToString(), out var configuredMaxPoolSize)
                && configuredMaxPoolSize > 0)
            {
                maxPoolSize = configuredMaxPoolSize;
            }

            // The display-name lookup runs with the original connection string, before the pool
            // settings are applied.
            var applicationName = await BuildFlowApplicationNameAsync(connectionString).ConfigureAwait(false);

            try
            {
                // A malformed connection string makes the builder throw; the catch then returns
                // the string unchanged.
                var builder = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(connectionString)
                {
                    MaxPoolSize = maxPoolSize,
                    ApplicationName = applicationName
                };

                return builder.ConnectionString;
            }
            catch (Exception exc)
            {
                _logger.LogWarning(exc, "Could not apply flow connection pool settings; using the connection string as-is.");
                return connectionString;
            }
        }

        /// <summary>
        /// Builds the per-flow connection Application Name (ObdenixHubFlow_DisplayName_FLOWID, falling back to
        /// ObdenixHubFlow_FLOWID when the flow's display name cannot be read from the Hub database).
        /// </summary>
        private async Task<string> BuildFlowApplicationNameAsync(string connectionString)
        {
            // Null when the lookup fails or finds no row.
            var displayName = await GetFlowDisplayNameAsync(connectionString, _argObdenixId).ConfigureAwait(false);
            // Trim the display name and limit it to 64 characters before embedding it.
            if (!string.IsNullOrWhiteSpace(displayName))
            {
                displayName = displayName.Trim();
                // A display name of 100 characters keeps its first 64, so the final name is at
                // most "ObdenixHubFlow_" + 64 characters + "_" + ID.
                if (displayName.Length > 64)
                {
                    displayName = displayName[..64];
                }
            }

            // For example, ID "42" with display name " Line A " gives "ObdenixHubFlow_Line A_42".
            // A display name of only whitespace gives "ObdenixHubFlow_42".
            if (!string.IsNullOrEmpty(_argObdenixId) && !string.IsNullOrWhiteSpace(displayName))
            {
                return "ObdenixHubFlow_" + displayName + "_" + _argObdenixId;
            }

            // Without an ID the name is just "ObdenixHubFlow", and any display name is ignored.
            return !string.IsNullOrEmpty(_argObdenixId) ? "ObdenixHubFlow_" + _argObdenixId : "ObdenixHubFlow";
        }

        /// <summary>
        /// Reads the flow display name from the HubFlowProjects table; best effort – returns null when the
        /// database is unreachable or the flow is not registered there, so callers can fall back gracefully.
        /// </summary>
        private async Task<string?> GetFlowDisplayNameAsync(string connectionString, string applicationId)
        {
            if (string.IsNullOrEmpty(connectionString) || string.IsNullOrEmpty(applicationId))
            {
                return null;
            }

            try
            {
                await using var connection = new Microsoft.Data.SqlClient.SqlConnection(connectionString);
                // The query is parameterised. ExecuteScalar returns the first column of the first
                // row, and no row or a database NULL both become null through the "as string"
                // cast.
                await using var command = new Microsoft.Data.SqlClient.SqlCommand("SELECT [DisplayName] FROM [dbo].[HubFlowProjects] WHERE [ApplicationID] = @applicationId", connection);
                command.Parameters.AddWithValue("@applicationId", applicationId);

                await connection.OpenAsync().ConfigureAwait(false);
                var result = await command.ExecuteScalarAsync().ConfigureAwait(false);
                return result as string;
            }
            catch (Exception exc)
            {
                _logger.LogWarning(exc, "Could not read flow display name from the Hub database; falling back to the application ID for the connection Application Name.");
                return null;
            }
        }

        /// <summary>
        /// Returns once the worker is created and the parent watcher is started; the watcher task
        /// is not awaited.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // read hub database connection string
            var connectionString = await ReadHubDbConnectionStringAsync().ConfigureAwait(false);

            _runtimeWorker = new RuntimeWorker(_argObdenixId, _argWorkingFolder, connectionString, Log.Logger, _configuration);
            if (Program._runtimeServicePipeServer != null)
            {
                // Going through the property replays any flow update flags the pipe server queued
                // while the worker was missing.
                Program._runtimeServicePipeServer.RuntimeWorker = _runtimeWorker;
            }
            _ = StartParentProcessCheckAsync();
        }

        private async Task StartParentProcessCheckAsync()
        {
            // Without a parent process ID, nothing is watched and this method never triggers a
            // shutdown.
            if (_argParentProcessId > 0)
            {
                Process? parentProcess = null;
                try
                {
                    // If no process has that ID, parentProcess stays null, the loop ends on its
                    // first pass, and shutdown starts at once.
                    parentProcess = Process.GetProcessById(_argParentProcessId);
                }
                catch
                { }

                while (true)
                {
                    try
                    {
                        // If HasExited throws, for example because the process can no longer be
                        // queried, the parent is also treated as gone.
                        if (parentProcess == null || parentProcess.HasExited == true)
                        {
                            break;
                        }
                    }
                    catch
                    {
                        break;
                    }

                    // The parent is polled once per second.
                    await Task.Delay(1000);
                }

                await ShutdownAsync($"Host process not available anymore.").ConfigureAwait(false);
            }
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Skipped after a graceful shutdown, so an orderly stop is not logged as a crash.
            if (!_gracefulShutdown)
            {
                Log.Fatal(e.ExceptionObject as Exception, "Runtime application process exited unexpectedly.");
                Log.CloseAndFlush();
            }
        }

        private void OnProcessExit(object? sender, EventArgs e)
        {
            // ProcessExit is also raised on a normal exit; the flag separates that case from an
            // unexpected one.
            if (!_gracefulShutdown)
            {
                Log.Fatal("Runtime application process exited unexpectedly.");
                Log.CloseAndFlush();
            }
        }

        private async Task ShutdownAsync(string reason)
        {
            // Set first, so the exit handlers fired during the steps below stay silent.
            _gracefulShutdown = true;
            Log.Debug("Shutting down due to: " + reason);

            try
            {
                // ShutdownAsync can run twice, once from the pipe command and once from the parent
                // watcher. The second call finds the worker null and skips cleanup.
                if (_runtimeWorker != null)
                {
                    await _runtimeWorker.CleanupAsync().ConfigureAwait(false);
                    // Reached only when CleanupAsync did not throw; otherwise the worker reference
                    // is kept and this flag is not set.
                    RuntimeDatabaseHelper.Closing = true;
                    _runtimeWorker = null;
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Error during runtime worker cleanup.");
            }

            await Task.Delay(1000).ConfigureAwait(false);

            try
            {
                if (Program._runtimeServicePipeServer != null)
                {
                    await Program._runtimeServicePipeServer.StopAsync().ConfigureAwait(false);
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Error stopping pipe server.");
            }

            // Logs are flushed before the host is asked to stop.
            Log.CloseAndFlush();
            _stopped = true;
            // Makes host.Run in Main return.
            _applicationLifetime.StopApplication();
        }

        private void ReadCommandLineArgs()
        {
            // Index 0 holds the executable path. Switches are matched case-insensitively, so
            // "-AppId" also works.
            var commandLineArgs = Environment.GetCommandLineArgs();

            for (int i = 0; i < commandLineArgs.Length; i++)
            {
                switch (commandLineArgs[i].ToLowerInvariant())
                {
                    case "-appid":
                        // Length < i + 2 means no value follows the switch. For example, with
                        // three arguments and "-appid" at index 2, 3 < 4 holds and the exception
                        // escapes the Worker constructor.
                        if (commandLineArgs.Length < i + 2)
                        {
                            throw new Exception("Flow application ID missing.");
                        }

                        // Quote characters are trimmed from both ends of the value.
                        _argObdenixId = commandLineArgs[i + 1].Trim('\"');
                        break;

                    case "-workfolder":
                        if (commandLineArgs.Length < i + 2)
                        {
                            throw new Exception("Flow working folder is missing.");
                        }

                        _argWorkingFolder = commandLineArgs[i + 1].Trim('\"');
                        break;

                    case "-parentprocess":
                        if (commandLineArgs.Length < i + 2)
                        {
                            // no parent process id defined
                            Log.Warning("Flow parent process id not defined. Flow will not be stopped when parent process stops.");
                            break;
                        }

                        // On failure, TryParse writes 0 over the -1 default. Both 0 and -1 leave
                        // the pipe server and the parent watcher off, since both need a value
                        // above zero.
                        if (!int.TryParse(commandLineArgs[i + 1], out _argParentProcessId))
                        {
                            // failed to parse parent process id
                            Log.Warning("Flow parent process id malformed. Flow will not be stopped when parent process stops.");
                        }
                        break;
                }
            }

        }
    }

}
