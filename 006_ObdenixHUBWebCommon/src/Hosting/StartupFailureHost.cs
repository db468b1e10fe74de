using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Serilog;

namespace Obdenix.HUB.Web.Common.Hosting;

/// <summary>
/// When a host fails to start, answers on the host's own endpoints with a page that names the
/// failure (HTTP 503), instead of leaving them dead, and watches whether the cause goes away.
/// </summary>
public static class StartupFailureHost
{
    private static readonly TimeSpan ProbeInterval = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Serves the failure page until the recovery probe reports the cause gone
    /// (<see cref="StartupFailureOutcome.Recovered"/>) or a stop is requested
    /// (<see cref="StartupFailureOutcome.Stopped"/>). Without a page and without a probe there is
    /// nothing to wait for: <see cref="StartupFailureOutcome.CouldNotServe"/>.
    /// </summary>
    public static async Task<StartupFailureOutcome> TryRunAsync(
        StartupConfiguration startupConfiguration,
        string applicationName,
        Exception exception,
        int defaultHttpPort,
        Func<CancellationToken, Task<bool>> recoveryProbe,
        IStartupServiceCoordinator serviceCoordinator,
        CancellationToken stopRequested)
    {
        if (stopRequested.IsCancellationRequested)
        {
            return StartupFailureOutcome.Stopped;
        }

        WebApplication failurePage = null;
        try
        {
            failurePage = BuildFailurePage(startupConfiguration.Configuration, applicationName, exception, defaultHttpPort);
            await failurePage.StartAsync(stopRequested);
            Log.Information("{ApplicationName} answers with its startup failure until the cause is gone.", applicationName);
        }
        catch (OperationCanceledException) when (stopRequested.IsCancellationRequested)
        {
            await DisposeAsync(failurePage);
            return StartupFailureOutcome.Stopped;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "The startup failure of {ApplicationName} could not be served.", applicationName);
            await DisposeAsync(failurePage);
            failurePage = null;
            if (recoveryProbe == null)
            {
                return StartupFailureOutcome.CouldNotServe;
            }
        }

        serviceCoordinator?.ReportRunning();

        try
        {
            while (true)
            {
                await Task.Delay(ProbeInterval, stopRequested);
                if (recoveryProbe != null && await recoveryProbe(stopRequested))
                {
                    return StartupFailureOutcome.Recovered;
                }
            }
        }
        catch (OperationCanceledException) when (stopRequested.IsCancellationRequested)
        {
            return StartupFailureOutcome.Stopped;
        }
        finally
        {
            await DisposeAsync(failurePage);
        }
    }

    private static WebApplication BuildFailurePage(IConfiguration configuration, string applicationName, Exception exception, int defaultHttpPort)
    {
        var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
        builder.WebHost.UseKestrel(options =>
        {
            // The endpoints the host would have used; the default port where none is set.
            var kestrel = configuration.GetSection("Kestrel");
            options.Configure(kestrel, reloadOnChange: false);
            if (!kestrel.GetSection("Endpoints").GetChildren().Any())
            {
                options.ListenAnyIP(defaultHttpPort);
            }
        });

        var app = builder.Build();
        var text = $"{applicationName} could not start: {exception.Message}{Environment.NewLine}The log holds the details.";
        app.Run(async context =>
        {
            context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
            context.Response.ContentType = "text/plain; charset=utf-8";
            await context.Response.WriteAsync(text);
        });
        return app;
    }

    private static async Task DisposeAsync(WebApplication app)
    {
        if (app != null)
        {
            try
            {
                await app.StopAsync();
            }
            catch (Exception ex)
            {
                Log.Debug(ex, "Stopping the startup failure page failed.");
            }

            await app.DisposeAsync();
        }
    }
}
