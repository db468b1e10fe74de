using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Obdenix.HUB.Web.Common.Hosting;

public static class CoordinatedWindowsServiceExtensions
{
    /// <summary>
    /// Runs the host as a Windows service where the service control manager started it (elsewhere
    /// as a console application), reports it running to the coordinator once it has started, and
    /// stops it when the coordinator is asked to stop.
    /// </summary>
    public static IHostBuilder UseCoordinatedWindowsService(this IHostBuilder hostBuilder, IStartupServiceCoordinator serviceCoordinator)
    {
        return hostBuilder
            .UseWindowsService()
            .ConfigureServices(services => services.AddHostedService(provider =>
                new CoordinatedStartReporter(serviceCoordinator, provider.GetRequiredService<IHostApplicationLifetime>())));
    }

    private sealed class CoordinatedStartReporter : IHostedService
    {
        private readonly IStartupServiceCoordinator _serviceCoordinator;
        private readonly IHostApplicationLifetime _lifetime;
        private CancellationTokenRegistration _started;
        private CancellationTokenRegistration _stopRequested;

        public CoordinatedStartReporter(IStartupServiceCoordinator serviceCoordinator, IHostApplicationLifetime lifetime)
        {
            _serviceCoordinator = serviceCoordinator;
            _lifetime = lifetime;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _started = _lifetime.ApplicationStarted.Register(_serviceCoordinator.ReportRunning);
            _stopRequested = _serviceCoordinator.StopRequested.Register(_lifetime.StopApplication);
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _started.Dispose();
            _stopRequested.Dispose();
            return Task.CompletedTask;
        }
    }
}
