/*
 * Polls the database for box group applications flagged as pending upload and pushes each one to
 * every box in its group. A pass runs at start and then every 10 seconds. Each pass uses its own
 * DI scope, clears the pending flag on each handled entry and writes all the changes in one save
 * at the end.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.HostedServices;

public class BoxGroupApplicationHostedService : BackgroundService
{
    private IServiceProvider _serviceProvider;

    public BoxGroupApplicationHostedService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }
    
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                // Each pass catches its own exceptions, so in practice only the cancelled delay
                // ends this loop.
                await UpdatePendingBoxGroupApplicationsAsync();
                await Task.Delay(10000, stoppingToken); // delay of 10 seconds
            }
            
            Log.Information("BoxGroup-Application upload service stopped.");
        }
        catch (TaskCanceledException)
        {
            Log.Information("BoxGroup-Application upload service stopped.");
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
        }
    }
    
    private async Task UpdatePendingBoxGroupApplicationsAsync()
    {
        try
        {
            var completedUpdates = new List<BoxGroupApplication>();
            using var scope = _serviceProvider.CreateScope();
            var db = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();

            var pendingUpdates = await db.BoxGroupApplicationRepository.GetPendingAppUploads();
            var boxService = scope.ServiceProvider.GetService<IBoxService>();

            foreach (var pendingUpdate in pendingUpdates)
            {
                var boxIds = (await db.BoxGroups.GetBoxGroupBoxesAsync(pendingUpdate.BoxGroupId)).Select(b => b.BoxId).ToList();
                // The result of the upload call is not checked; the entry counts as handled once
                // the call returns without throwing.
                await boxService.UploadApplicationToBoxGroupAsync(boxIds, pendingUpdate.FileManagementBlobHeadId, pendingUpdate.BoxGroupId, null, pendingUpdate.BoxGroup.UserGroupId);
                
                pendingUpdate.UpdatePending = false;
                completedUpdates.Add(pendingUpdate);
            }
            
            // Saves the whole batch at once, so an exception on any group skips the save and every
            // pending flag from this pass stays set for the next pass.
            db.BoxGroupApplicationRepository.UpdateRange(completedUpdates);
            await db.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
        }
    }
}
