/*
 * Starts a scheduled application upload for an Obdenix box as soon as the shared box pool reports
 * that the box has started. Each start event launches a thread-pool task that looks up a scheduled
 * upload for that box in a fresh DI scope. If one exists, it runs the upload through the box
 * service and deletes the schedule only when the upload reports no errors. StartAsync subscribes
 * to the static pool event before the host starts the service. StopAsync unsubscribes first, so no
 * new tasks can be added, and then waits for every task already started.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.Data;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.HostedServices;

public class BoxEventProcessingService : BackgroundService
{
    private EventHandler<OnBoxStartedEventArgs> _onBoxStartedHandler;
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Uses a concurrent collection because the event handler may add tasks from whatever thread
    /// raises the event while StopAsync reads the collection.
    /// </summary>
    private readonly ConcurrentBag<Task> _runningTasks = [];
    
    public BoxEventProcessingService(IServiceProvider services)
    {
        _serviceProvider = services;
        _onBoxStartedHandler = new EventHandler<OnBoxStartedEventArgs>(HandleOnBoxStartedEvent);
    }
    
    public override Task StartAsync(CancellationToken cancellationToken)
    {
        ObdenixBoxesPool.OnBoxStarted += _onBoxStartedHandler;
        return base.StartAsync(cancellationToken);
    }

    protected override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        // Only keeps the service alive until shutdown; all the work runs from event handlers.
        await Task.Delay(Timeout.Infinite, cancellationToken);
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        ObdenixBoxesPool.OnBoxStarted -= _onBoxStartedHandler;
        // CheckForScheduledUploadAsync catches every exception, so these tasks do not fault, and
        // stopping waits for uploads that are still in progress.
        await Task.WhenAll(_runningTasks);
        await base.StopAsync(cancellationToken);
    }
    
    private void HandleOnBoxStartedEvent(object? sender, OnBoxStartedEventArgs args)
    {
        var runningTask = Task.Run(async () =>
        {
            await CheckForScheduledUploadAsync(args.BoxID);
        });
        
        _runningTasks.Add(runningTask);
    }

    private async Task CheckForScheduledUploadAsync(int boxId)
    {
        try
        {
            // Each check gets its own scope and database instance because it runs on a thread-pool
            // task outside any request.
            using var scope = _serviceProvider.CreateScope();
            var db = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();

            var scheduledUpload = await db.BoxScheduledAppUploadRepository.GetByBoxIdAsync(boxId);
            if (scheduledUpload is not null)
            {
                await RunScheduledUploadAsync(scheduledUpload);
            }
        }
        catch (Exception ex)
        {
            // Failures, including errors thrown from RunScheduledUploadAsync, are only logged, so
            // a box start never brings the service down.
            Log.Error(ex, ex.Message);
        }
    }

    private async Task RunScheduledUploadAsync(Data.Models.BoxScheduledAppUpload scheduledUpload)
    {
        using var scope = _serviceProvider.CreateScope();
        var db = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();

        var boxService = scope.ServiceProvider.GetService<IBoxService>();

        var data = await db.FileManagementBlobHeadRepository.GetAsync(scheduledUpload.FileManagementBlobHeadId);
        // Reads BoxGroup from the loaded schedule, so a record without that navigation throws
        // here, and the caller's catch logs it.
        var result = await boxService.UploadApplicationFromHubStorageAsync(scheduledUpload.BoxId, scheduledUpload.FileManagementBlobHeadId, scheduledUpload.UploadDefinedVariables, scheduledUpload.BoxGroup.UserGroupId, scheduledUpload.BoxGroupId);
        // On errors the schedule stays in the database and is tried again at the box's next start
        // event.
        if (!result.HasErrors)
        {
            db.BoxScheduledAppUploadRepository.Remove(scheduledUpload);
            await db.SaveChangesAsync();
        }
    }
}
