using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Common.Services;
using Obdenix.ManagementService.Core;
using Obdenix.ManagementService.ExitPoints;
using Obdenix.ManagementService.Services;

namespace Obdenix.ManagementService;

public sealed class Program
{
    internal static ManagementServer ManagementServer = null!;

        /// <summary>
        /// Order matters: logging first, then stored settings, then the key read from them, and
        /// only then the server and controllers that depend on both.
        /// </summary>
        public static async Task Main(string[] args)
    {
        try
        {
            Log.Init(StringConstants.LogDir);
            // Any unhandled exception is logged and the process ends at once with FailFast, so the
            // host never keeps running in an unknown state.
            AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            {
                var ex = e.ExceptionObject as Exception ?? new Exception(e.ExceptionObject?.ToString() ?? "Unknown fatal error");

                Log.Critical(ex.ToString());
                Environment.FailFast(ex.ToString());
            };
            TaskScheduler.UnobservedTaskException += (_, e) =>
            {
                Log.Critical(e.Exception?.ToString() ?? "Unknown async error");
                Environment.FailFast(e.Exception?.ToString() ?? "Unknown async error");
            };

            await EnvironmentService.InitializeAsync();
            // Must follow InitializeAsync, because the key is read from the loaded environment
            // file.
            CryptoBase.UserDefinedKey = EnvironmentService.GetEnvironmentVariable("UserDefinedEncryptionKey");

            await Log.Info("Management service starting...").ConfigureAwait(false);

            ManagementServer = new ManagementServer();
            ManagementServer.Start();

            ControllerModel.Init();
            await ControllerModel.Controllers.StartAsync().ConfigureAwait(true);
            // Passing true restarts the display program if an update lock file is left and the
            // program is not running.
            await ControllerModel.Controllers.Update.CheckRuntimeStatus(true, ControllerModel.Controllers.Device);
            var timeserverInformation = await ControllerModel.Controllers.Device.ProcessCheckTimeserverAsync().ConfigureAwait(false);

            if (!string.IsNullOrEmpty(timeserverInformation))
            {
                await Log.Verbose("TimerServer information: " + timeserverInformation);
            }

            // Runs after the runtime status check so that post-install work sees the state it left
            // behind.
            await UpdateExitPoint.AfterInstallingUpdateExitPointAsync().ConfigureAwait(false);

            await Log.Info("Management service checks successful.").ConfigureAwait(false);
            await Log.Info("Management service started.").ConfigureAwait(false);
            await CreateHostBuilder(args).Build().RunAsync().ConfigureAwait(false);

        }
        catch (Exception e)
        {
            // The server may be stopped here when startup failed after it started; the exception
            // is then logged and rethrown so the service fails.
            if (ManagementServer is not null)
            {
                await ManagementServer.StopAsync();
            }

            await Log.Critical(e.ToString()).ConfigureAwait(false);
            throw;
        }
    }

    public static IHostBuilder CreateHostBuilder(string[] args)
    {
        return Host.CreateDefaultBuilder(args)
                        .ConfigureLogging(logging => logging.AddEventLog())
                        .UseWindowsService();
    }
}
