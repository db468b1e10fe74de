/*
 * Calls UpdateBoxStates on the box states service every 10 seconds until the host stops. It uses a
 * fresh scope each time, so scoped dependencies are released after every call. A failed update is
 * logged and retried after the wait, and cancellation during the wait ends the loop with an
 * information log.
 */
using Microsoft.Extensions.Hosting;
using Obdenix.HUB.BLL.Abstractions.Services;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace Obdenix.HUB.BLL.HostedServices
{
    public class UpdateBoxStatusHostedService : BackgroundService
    {
        private const int ExecutionDelayInSeconds = 10;
        private readonly IServiceProvider _serviceProvider;

        public UpdateBoxStatusHostedService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            Serilog.Log.Information("Starting Update Box Status Service...");
            try
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    try
                    {
                        // The scope is disposed at the end of each iteration, before the delay.
                        using var scope = _serviceProvider.CreateScope();
                        var boxStatesService = scope.ServiceProvider.GetService<IBoxStatesService>();
                        await boxStatesService.UpdateBoxStates();
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Exception during updating boxes statuses!");
                    }

                    // The wait starts after the update finishes, so the real period is 10 seconds
                    // plus the update's run time.
                    await Task.Delay(TimeSpan.FromSeconds(ExecutionDelayInSeconds), stoppingToken);
                }
            }
            catch (TaskCanceledException)
            {
                Serilog.Log.Information("Forced stop of Update Box Status Service...");
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Stopping Update Box Status Service due to unhandled exception...");
            }
        }
    }
}
