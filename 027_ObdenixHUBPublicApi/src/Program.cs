using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Obdenix.HUB.BLL.Core.Logging;
using Obdenix.HUB.Common;
using Obdenix.HUB.Web.Common.Hosting;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Obdenix.HUB.Public.Api;

public class Program
{
	private const int DefaultHttpPort = 20688;
	private const string ApplicationName = "Obdenix Hub API";
	// Names the hub database in startup messages while it stays offline.
	private const string DatabaseDescription = "The Hub database";

	/// <summary>
	/// Startup runs in a loop. After each failure the process waits for the cause to clear and
	/// starts over, stops cleanly, or rethrows.
	/// </summary>
	public static async Task Main(string[] args)
	{
		// Relative paths such as config files resolve against the executable folder rather than
		// the launching directory, which differs when started as a Windows service.
		Directory.SetCurrentDirectory(AppContext.BaseDirectory);
		ApplicationContext.CurrentProject = ProjectType.PublicApi;
		Log.Logger = WebHostLoggerProvider.CreateLogger();

		// Config files and their load errors are independent of the database, so load them once
		// up front. Early failures fall back to this loaded configuration.
		var startupConfiguration = StartupConfiguration.Load(args);

		using var serviceCoordinator = StartupServiceCoordinator.Create(ApplicationName);
		await serviceCoordinator.BeginAsync();

		try
		{
			while (true)
			{
				// Lets the catch block tell a failure in the database gate or host build apart
				// from one after the host was built.
				var hostBuilt = false;

				try
				{
					await StartupDatabaseGate.EnsureAvailableAsync(startupConfiguration, DatabaseDescription,
						serviceCoordinator.StopRequested);

					var host = CreateHostBuilder(args, serviceCoordinator).Build();
					hostBuilt = true;

					await host.RunAsync();
					// A normal host shutdown ends the process instead of starting another attempt.
					return;
				}
				catch (Exception exception)
				{
					Log.Fatal(exception, "The Hub API host terminated unexpectedly.");

					// Only failures before the host was built get a recovery probe; a built host
					// that then failed gets null.
					var recoveryProbe = hostBuilt
						? null
						: StartupDatabaseGate.RecoveryProbeFor(startupConfiguration, DatabaseDescription, exception);

					var failureOutcome = await StartupFailureHost.TryRunAsync(
						startupConfiguration, ApplicationName, exception, DefaultHttpPort,
						recoveryProbe, serviceCoordinator, serviceCoordinator.StopRequested);

					switch (failureOutcome)
					{
						case StartupFailureOutcome.Resolved:
							Log.Information("Starting the Hub API again now that the cause of the failure is gone.");
							break;
						case StartupFailureOutcome.Stopped:
							return;
						default:
							// Any other outcome rethrows the original exception and leaves the
							// loop, while the finally block still flushes the log.
							throw;
					}
				}
			}
		}
		finally
		{
			Log.CloseAndFlush();
		}
	}

	private static IHostBuilder CreateHostBuilder(string[] args, IStartupServiceCoordinator serviceCoordinator)
	{
		// Enable host-level scope validation in Development only — it throws at resolve
		// time on captive dependencies (e.g. scoped service injected into a singleton),
		// which would surface bugs without affecting prod startup cost. Validation on
		// build stays off.
		return
			Host.CreateDefaultBuilder(args)
			    .UseCoordinatedWindowsService(serviceCoordinator)
			    .UseSerilog()
			    .UseDefaultServiceProvider((context, options) =>
			    {
				    options.ValidateScopes = context.HostingEnvironment.IsDevelopment();
				    options.ValidateOnBuild = false;
			    })
			    .ConfigureAppConfiguration((hostContext, config) =>
			    {
				    config.Build();
			    })
			    .ConfigureWebHostDefaults(webBuilder =>
			    {
				    webBuilder.ConfigureKestrel(ConfigureKestrel);
				    webBuilder.UseStartup<Startup>();
			    });
	}

	private static void ConfigureKestrel(WebHostBuilderContext context, KestrelServerOptions options)
	{
		// Apply the configured Kestrel section without reloading on change and disable the
		// minimum data rates.
		options.Configure(context.Configuration.GetSection("Kestrel"), reloadOnChange: false);
		// Null removes the minimum-rate checks, so slow clients are not disconnected for sending
		// or reading below a data rate.
		options.Limits.MinRequestBodyDataRate = null;
		options.Limits.MinResponseDataRate = null;

		// Fall back to a hard-coded port when no configuration source supplies endpoints or
		// urls. Development is left to its own defaults.
		if (context.HostingEnvironment.IsDevelopment())
		{
			return;
		}

		bool hasKestrelEndpoints = context.Configuration.GetSection("Kestrel:Endpoints").GetChildren().Any();
		bool hasUrls = !string.IsNullOrWhiteSpace(context.Configuration[WebHostDefaults.ServerUrlsKey]);
		if (hasKestrelEndpoints || hasUrls)
		{
			return;
		}

		Log.Warning("No Kestrel endpoints found in configuration. Falling back to port {Port}. Add a Kestrel:Endpoints section to appsettings.json to configure this explicitly.", DefaultHttpPort);
		// Listens on every interface at port 20688.
		options.ListenAnyIP(DefaultHttpPort);
	}
}
