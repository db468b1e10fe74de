/*
 * Runs the box group updates scheduled for today and retries boxes that were not reachable when
 * their group was updated. Every 20 seconds the loop first runs the due schedules and then one
 * retry round. For each group, boxes that are in the pool and Working are updated at the same time
 * through the shared BoxUpdateProcessor. Every other box goes into an in-memory retry pool. A
 * history entry records whether the group was updated fully on the first attempt. The retry pool
 * is shared state between the two steps and is only touched from this single sequential loop.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Obdenix.HUB.BLL.Helpers;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.BoxConnection.Models;
using Obdenix.HUB.BoxConnection.Shared.Enum;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Resources;

namespace Obdenix.HUB.BLL.HostedServices;

public class BoxGroupUpdateSchedulerHostedService : BackgroundService
{
    private readonly IServiceProvider _serviceProvider;
    private BoxUpdateProcessor _boxUpdateProcessor;

    /// <summary>
    /// Maps a box ID to the number of failed retry attempts. A box enters with 0 when its group
    /// update finds it unavailable and leaves after it is updated, is deleted or fails too many
    /// times.
    /// </summary>
    private Dictionary<int, int> _boxRetryPool = [];

    public BoxGroupUpdateSchedulerHostedService(IServiceProvider services, BoxUpdateProcessor boxUpdateProcessor)
    {
        _serviceProvider = services;
        _boxUpdateProcessor = boxUpdateProcessor;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                // while waiting, only 20 seconds delay, since otherwise some scheduled updates can be missed
                await Task.Delay(20000, stoppingToken);
                Log.Verbose($"Checking scheduled updates");
                // Scheduled updates run before retries so that boxes skipped in this pass are
                // already in the retry pool for the retry round that follows.
                await ExecuteScheduledUpdatesAsync();
                await RetryUpdateAsync();
            }

            Log.Information("BoxGroup update scheduler stopped.");
        }
        catch (TaskCanceledException)
        {
            Log.Information("BoxGroup update scheduler stopped.");
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
        }
    }

    private async Task ExecuteScheduledUpdatesAsync()
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var db = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();

            var scheduledUpdates = await db.BoxGroupScheduledUpdateRepository.GetTodaysScheduledUpdatesAsync();
            foreach (var scheduledUpdate in scheduledUpdates)
            {
                Log.Verbose($"Executing update for BoxGroup {scheduledUpdate.BoxGroupId}");
                await ExecuteBoxGroupUpdateAsync(scheduledUpdate);
                // The schedule is removed whatever the outcome, because ExecuteBoxGroupUpdateAsync
                // swallows its own errors, and it is saved one at a time so that schedules already
                // handled stay removed if a later one fails.
                db.BoxGroupScheduledUpdateRepository.Remove(scheduledUpdate);
                await db.SaveChangesAsync();
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
        }
    }

    private async Task ExecuteBoxGroupUpdateAsync(BoxGroupScheduledUpdate update)
    {
        try
        {
            var boxGroupId = update.BoxGroupId;
            using var scope = _serviceProvider.CreateScope();
            var db = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();

            var updatedAll = true;
            // Either guard throws before any box is touched. The catch below only logs it, so no
            // history entry is written and no box goes into the retry pool for that schedule.
            if (_boxUpdateProcessor.IsDownloadingUpdateFile)
            {
                throw new Exception(ResourcesHelper.GetValue("_General_DownloadingOfUpdateFileIsAlreadyInProcess"));
            }
            else if(_boxUpdateProcessor.AvailableBoxVersion == null)
            {
                throw new Exception($"No update file available.");
            }

            var boxes = await db.BoxGroups.GetBoxGroupBoxesAsync(boxGroupId);
            var updates = new Dictionary<Task<string>, UserGroupBox>();

            foreach (var box in boxes)
            {
                // Only a box that is in the pool and in the Working state is updated now; a box
                // that is missing or in any other state is deferred to the retry round.
                if (ObdenixBoxesPool.Boxes.ContainsKey(box.BoxId) && ObdenixBoxesPool.Boxes[box.BoxId].State == EObdenixBoxState.Working)
                {
                    // we can not await this here, since we need to be able to schedule more than one update at once
                    updates.Add(_boxUpdateProcessor.UpdateBoxAsync(box.BoxId, new BoxConnectionInfo(box.Box, box)), box);
                }
                else
                {
                    _boxRetryPool[box.BoxId] = 0; // tries for this box will be counted above the same starting index, so the first retry try will be 1
                    updatedAll = false;
                }
            }

            // wait for all updates to complete before carrying on. WhenAny will not be used, since we will need to keep track of all updates
            try
            {
                await Task.WhenAll(updates.Keys.ToArray()).ConfigureAwait(false);
            }
            catch
            {
                // failed updates are reported per box below
            }

            foreach (var resultPair in updates)
            {
                var result = resultPair.Key;
                // A task that failed also fails the group's summary, but unlike an unreachable box
                // it is not added to the retry pool.
                if (result.IsFaulted)
                {
                    Log.Warning("Updating Obdenix Box '" + resultPair.Value.Box.Name + "' failed. " + (result.Exception == null ? "" : "\r\n\r\n" + result.Exception.Message));
                    updatedAll = false;
                }
                else
                {
                    Log.Verbose($"Obdenix Box '{resultPair.Value.Box.Name}' updated successfully to version '{_boxUpdateProcessor.AvailableBoxVersion}'.");
                }
            }

            var boxGroup = await db.BoxGroups.GetAsync(boxGroupId);
            // The schedule time is shown as, for example, 2024-03-05 14:30 using the yyyy-MM-dd
            // HH:mm format. Success requires every box to be updated on the first attempt.
            var message = !updatedAll ? $"Scheduled update for box group '{boxGroup.Name}' at {update.DateTime.ToString("yyyy-MM-dd HH:mm")} did not complete successfully on first try. For further information, please refer to the log." : $"Scheduled update for box group '{boxGroup.Name}' at {update.DateTime.ToString("yyyy-MM-dd HH:mm")} completed successfully.";

            // add a summary of the update to history
            db.BoxGroupScheduledUpdateHistoryRepository.Add(new BoxGroupUpdateHistoryEntry()
            {
                UserGroupId = boxGroup.UserGroupId,
                BoxGroupId = update.BoxGroupId,
                Message = message,
                Successful = updatedAll
            });

            await db.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Scheduled box group update failed for box group {update.BoxGroupId}.");
        }
    }

    private async Task RetryUpdateAsync()
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var db = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();

            var updateTasks = new Dictionary<Task, Box>();
            // The loop iterates the pool's key collection while removing and setting keys, which
            // the dictionary allows mid-enumeration.
            foreach (var boxId in _boxRetryPool.Keys)
            {
                var box = await db.Boxes.GetAsync(boxId);
                if (box == null)
                {
                    // The box was deleted while it waited.
                    _boxRetryPool.Remove(boxId);
                }
                else if (_boxRetryPool[boxId] > 2)
                {
                    _boxRetryPool.Remove(boxId);
                    Log.Error("Box '" + box.Name + "' does not respond and cannot be updated.");
                }
                else if (ObdenixBoxesPool.Boxes.ContainsKey(box.BoxId) && ObdenixBoxesPool.Boxes[boxId].State != EObdenixBoxState.Working)
                {
                    Log.Warning($"Updating Obdenix Box '{box.Name}' try {_boxRetryPool[boxId] + 1} of 3 failed. The box is not available.");
                    _boxRetryPool[boxId]++;
                }
                else
                {
                    var boxGroupBox = await db.UserGroupBoxRepository.GetAsync(boxId);

                    // execute the retries filtered

                    updateTasks.Add(_boxUpdateProcessor.UpdateBoxAsync(box.BoxId, new BoxConnectionInfo(box, boxGroupBox)), box);
                    // The box leaves the retry pool as soon as its update starts, so a failure in
                    // the update itself is only logged below and not retried.
                    _boxRetryPool.Remove(box.BoxId);
                }
            }

            // wait for all tasks to complete before carrying on. WhenAny will not be used, since we will need to keep track of all updates
            try
            {
                await Task.WhenAll(updateTasks.Keys.ToArray()).ConfigureAwait(false);
            }
            catch
            {
                // failed updates are reported per box below
            }

            // show results
            foreach (var resultPair in updateTasks)
            {
                var result = resultPair.Key;
                // Uses IsCompletedSuccessfully, so a cancelled task is also reported as failed;
                // with a cancelled task, Exception is null and the message ends empty.
                if (result.IsCompletedSuccessfully)
                {
                    Log.Verbose($"Obdenix Box '{resultPair.Value.Name}' updated successfully to version '{_boxUpdateProcessor.AvailableBoxVersion}'.");
                }
                else
                {
                    Log.Warning("Updating Obdenix Box '" + resultPair.Value.Name + "' failed.\r\n\r\n" + result.Exception?.Message);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
        }
    }
}
