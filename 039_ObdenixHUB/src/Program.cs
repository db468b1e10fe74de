#region

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Obdenix.HUB.BLL.Core.Logging;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Services;
using Obdenix.HUB.Flows.Helpers;
using Obdenix.HUB.Web.Common.Hosting;
using Serilog;

#endregion

namespace Obdenix.HUB
{
  /// <summary>
  /// Entry point that runs the Hub as a Windows service.
  /// </summary>
  public class Program
  {
    /// <summary>
    /// The default HTTP port that Kestrel listens on when no endpoint is configured.
    /// </summary>
    private const int DefaultHttpPort = 20588;

    /// <summary>
    /// The name under which the Hub application registers itself.
    /// </summary>
    private const string ApplicationName = "Obdenix Hub";

    /// <summary>
    /// The label of the database in the log output.
    /// </summary>
    private const string DatabaseDescription = "The Hub database";

    /// <summary>
    /// Main entry point into the process space.
    /// </summary>
    /// <param name="args">The arguments.</param>
    /// <returns>A task in progress.</returns>
    public static async Task Main(string[] args)
    {
      if (WindowsServiceHelpers.IsWindowsService())
      {
        // The service control manager starts services with the system directory as the working
        // directory; relative paths such as appsettings.json must resolve next to the executable.
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
      }

      // Fixing the culture keeps number and date formatting the same on every machine regardless
      // of regional settings.
      CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
      CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.DefaultThreadCurrentCulture;

      // Determine which project is currently running
      ApplicationContext.CurrentProject = ProjectType.Hub;

      Log.Logger = WebHostLoggerProvider.CreateLogger();
      Log.Information("Hub Starting .... !");

      var startupConfiguration = StartupConfiguration.Load(args);

      using IStartupServiceCoordinator serviceCoordinator =
        StartupServiceCoordinator.Create(ApplicationName);

      await serviceCoordinator.BeginAsync();

      try
      {
        // Unzip Extension Kit and Providers
        FlowManagementHelper.UnzipExtensionKit();

        // Each pass builds a fresh host; the loop ends only on a normal shutdown, a stop request
        // during failure handling, or a rethrown error.
        while (true)
        {
          // Reset on every pass so a retry after recovery judges its own failure and not the
          // previous one.
          var hostBuilt = false;

          try
          {
            await StartupDatabaseGate.EnsureAvailableAsync(
              startupConfiguration,
              DatabaseDescription,
              serviceCoordinator.StopRequested);

            var host = CreateHostBuilder(args, serviceCoordinator).Build();
            hostBuilt = true;

            // Initialize Service Locator
            ServiceLocator.Init(host.Services);

            // Start the logger
            var configuration = host.Services.GetRequiredService<IConfiguration>();
            // The device logger takes the connection string from the built host's configuration,
            // so it sees the same settings sources as the web host.
            ObdenixBoxesLogger.Start(configuration["ConnectionStrings:ObdenixConnection"]);

            // Start the ObdenixBoxesPool
            ObdenixBoxesPool.Start(host.Services);

            // Returns when the host shuts down normally, which also ends the retry loop.
            await host.RunAsync();
            break;
          }
          catch (Exception ex)
          {
            Log.Fatal(ex, "The Hub host terminated unexpectedly.");

            // Once the host is built the database has already been reached, so a recovery probe is
            // offered only for failures before that point.
            var recoveryProbe = hostBuilt
              ? null
              : StartupDatabaseGate.RecoveryProbeFor(
                  startupConfiguration,
                  DatabaseDescription,
                  ex);

            var outcome = await StartupFailureHost.TryRunAsync(
              startupConfiguration,
              ApplicationName,
              ex,
              DefaultHttpPort,
              recoveryProbe,
              serviceCoordinator,
              serviceCoordinator.StopRequested);

            // Build a new host from scratch rather than reuse anything from the failed attempt.
            if (outcome == StartupFailureOutcome.Recovered)
            {
              Log.Information("Starting the Hub again now that the cause of the failure is gone.");
              continue;
            }

            if (outcome == StartupFailureOutcome.Stopped)
            {
              break;
            }

            // Any outcome other than recovered or stopped rethrows the startup error, so the
            // finally block flushes the log and the process exits with it.
            throw;
          }
        }
      }
      finally
      {
        await Log.CloseAndFlushAsync();
      }
    }

    /// <summary>
    /// Builds the web host that runs inside the service.
    /// </summary>
    /// <param name="args">The startup arguments.</param>
    /// <param name="serviceCoordinator">The coordinator reporting pending starts to the service control manager.</param>
    /// <returns>The host builder.</returns>
    private static IHostBuilder CreateHostBuilder(string[] args, IStartupServiceCoordinator serviceCoordinator)
    {
      return Host
        .CreateDefaultBuilder(args)
        .UseCoordinatedWindowsService(serviceCoordinator)
        .UseSerilog()
        .UseDefaultServiceProvider(
          (context, options) =>
          {
            // Scope validation costs time at resolve, so it is turned on only in Development.
            options.ValidateScopes = context.HostingEnvironment.IsDevelopment();
            options.ValidateOnBuild = false;
          })
        .ConfigureWebHostDefaults(
          webBuilder =>
          {
            webBuilder.ConfigureKestrel(ConfigureKestrel);
            webBuilder.UseStartup<Startup>();
          });
    }

    /// <summary>
    /// Configures Kestrel for the Hub.
    /// </summary>
    private static void ConfigureKestrel(
      WebHostBuilderContext context,
      KestrelServerOptions options)
    {
      options.Configure(context.Configuration.GetSection("Kestrel"), reloadOnChange: false);
      // Clearing the data-rate limits keeps slow or idle device connections from being cut off by
      // Kestrel.
      options.Limits.MinRequestBodyDataRate = null;
      options.Limits.MinResponseDataRate = null;

      if (context.HostingEnvironment.IsDevelopment())
      {
        return;
      }

      var hasConfiguredEndpoints = context.Configuration
        .GetSection("Kestrel:Endpoints")
        .GetChildren()
        .Any();

      var usesUrls = !string.IsNullOrWhiteSpace(context.Configuration[WebHostDefaults.ServerUrlsKey]);

      // Any explicit endpoint or server URL wins, and adding our own listener alongside it would
      // bind an extra port.
      if (hasConfiguredEndpoints || usesUrls)
      {
        return;
      }

      Log.Warning(
        "No Kestrel endpoints found in configuration. Falling back to port {Port}. Add a Kestrel:Endpoints section to appsettings.json to configure this explicitly.",
        DefaultHttpPort);

      // Listens on all interfaces, IPv4 and IPv6, at the default port.
      options.ListenAnyIP(DefaultHttpPort);
    }
  }
}
