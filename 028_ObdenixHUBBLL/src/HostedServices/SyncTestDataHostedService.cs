/*
 * Runs the test data sync on weekly schedules read from the database. Every 10 seconds, or every
 * minute while no schedules exist, it loads all schedules and checks each one. A schedule whose
 * UTC weekday matches and whose time of day falls in a 20-second window triggers the sync service,
 * at most once per schedule per UTC date. Last run times live only in memory, keyed by schedule
 * id, so a restart inside a window can run the sync again. Errors in a pass are logged and the
 * loop goes on, and cancellation ends it.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Repositories;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.HostedServices
{
    public class SyncTestDataHostedService : BackgroundService
    {
        private IServiceProvider _serviceProvider;
        private const int ExecutionWindowInSeconds = 20;
        /// <summary>
        /// The check interval is half the window length, so each window is checked at least once
        /// while a pass takes less than the other half.
        /// </summary>
        private const int CheckIntervalInSeconds = 10;
        /// <summary>
        /// Maps a schedule id to the UTC time its last sync started; it is written before the sync
        /// call, so a failed sync is not retried on the same date.
        /// </summary>
        private readonly ConcurrentDictionary<int, DateTime> _lastExecutionUtc;

        public SyncTestDataHostedService(IServiceProvider serviceProvider)
        {
            this._serviceProvider = serviceProvider;
            this._lastExecutionUtc = new ConcurrentDictionary<int, DateTime>();
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            Log.Information("Starting test sync...");
            try
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    try
                    {
                        // A new scope per pass; every due schedule in the pass shares the database
                        // and sync service instances it provides.
                        await using var scope = this._serviceProvider.CreateAsyncScope();
                        var obdenixDatabase = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();
                        var schedules = await obdenixDatabase.TestSyncScheduleRepository.GetAllAsync("TestSyncSchedules");
                        if (!schedules.Any())
                        {
                            // With no schedules the loop waits one minute instead of 10 seconds.
                            await Task.Delay(TimeSpan.FromMinutes(1), stoppingToken);
                            continue;
                        }

                        // One timestamp per pass, so every schedule is judged against the same
                        // instant.
                        DateTime nowUtc = DateTime.UtcNow;

                        foreach (var schedule in schedules)
                        {
                            bool isDue;
                            try
                            {
                                isDue = IsScheduleDue(schedule, nowUtc);
                            }
                            catch (InvalidOperationException ex)
                            {
                                Log.Error(ex, "Skipping test sync schedule {ScheduleId}", schedule.TestSyncScheduleID);
                                continue;
                            }

                            if (!isDue)
                            {
                                continue;
                            }

                            if (WasExecutedToday(schedule.TestSyncScheduleID, nowUtc))
                            {
                                continue;
                            }

                            var syncTestDataService = scope.ServiceProvider.GetRequiredService<ISyncTestDataService>();
                            // If the sync throws, the outer catch logs it and the remaining
                            // schedules of this pass wait for the next pass, ten seconds later.
                            _lastExecutionUtc[schedule.TestSyncScheduleID] = nowUtc;
                            await syncTestDataService.SyncTestDataServiceAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Exception during test data sync!");
                    }

                    // This delay sits outside the inner try, so cancellation here reaches the
                    // TaskCanceledException handler and ends the service.
                    await Task.Delay(TimeSpan.FromSeconds(CheckIntervalInSeconds), stoppingToken);
                }
            }
            catch (TaskCanceledException)
            {
                Log.Information("Forced stop of test sync Service...");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Test sync service unhandled exception...");
            }
        }

        /// <summary>
        /// Compares calendar dates only: a run at 23:59:55 UTC and a check at 00:00:05 UTC the next
        /// day count as different days.
        /// </summary>
        private bool WasExecutedToday(int scheduleId, DateTime utcNow)
        {
            return _lastExecutionUtc.TryGetValue(scheduleId, out var lastUtc) &&
                   lastUtc.Date == utcNow.Date;
        }

        /// <summary>
        /// Parsing ignores case, so "monday" matches DayOfWeek.Monday. Any other value throws,
        /// and that schedule is skipped for the pass.
        /// </summary>
        private static DayOfWeek ParseDayOfWeek(string value)
        {
            if (!Enum.TryParse<DayOfWeek>(value, true, out var dayOfWeek))
            {
                throw new InvalidOperationException($"Invalid DayOfWeek: {value}");
            }
            return dayOfWeek;
        }

        /// <summary>
        /// With TimeOfDay 08:00, checks from 08:00:00 up to but not including 08:00:20 UTC on the
        /// matching weekday are due. A pass every 10 seconds therefore lands in the window at least
        /// once, as long as each pass is short.
        /// </summary>
        private static bool IsScheduleDue(Data.Models.TestSyncSchedule schedule, DateTime utcNow)
        {
            DayOfWeek expectedDay = ParseDayOfWeek(schedule.DayOfWeek);
            if (utcNow.DayOfWeek != expectedDay)
            {
                return false;
            }

            DateTime scheduledTime = utcNow.Date.Add(schedule.TimeOfDay);
            var executionWindow = TimeSpan.FromSeconds(ExecutionWindowInSeconds);
            return utcNow >= scheduledTime && utcNow < scheduledTime.Add(executionWindow);
        }
    }
}
