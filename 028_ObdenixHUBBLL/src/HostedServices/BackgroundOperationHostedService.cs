/*
 * Passes the host's stopping token to the background operation service, then holds this hosted
 * service open until that token fires. ExecuteAsync returns a task that only the cancellation
 * callback completes, so the host treats the service as running for the whole application
 * lifetime.
 */
using Microsoft.Extensions.Hosting;
using Obdenix.HUB.BLL.Abstractions.Services;
using Serilog;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.HostedServices;

public class BackgroundOperationHostedService : BackgroundService
{
    private readonly IBackgroundOperationService _backgroundOperationService;
    
    public BackgroundOperationHostedService(IBackgroundOperationService backgroundOperationService)
    {
        _backgroundOperationService = backgroundOperationService;
    }
    
    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        Log.Information($"Starting Background Operation Service...");
        
        _backgroundOperationService.AttachShutdownToken(stoppingToken);
        
        var tcs = new TaskCompletionSource();
        stoppingToken.Register(() =>
        {
            Log.Information($"Stopping Background Operation Service...");
            // TrySetResult leaves the task as it is if it has already completed.
            tcs.TrySetResult();
        });

        return tcs.Task;
    }
}
