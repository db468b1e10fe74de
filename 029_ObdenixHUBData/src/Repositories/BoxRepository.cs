/*
 * Data access for boxes: EF Core queries load boxes with their group links, filtered by user group
 * or by user, and a purge removes a box and its dependent rows once no group links it. Screenshot
 * and IP columns are read and written with raw SqlCommand calls on a separate connection built
 * from the context's connection string. Screenshots are also kept in an in-memory dictionary under
 * one cache key. GetBoxScreenshotsAsync builds that dictionary, and SaveBoxScreenshotAsync updates
 * it in place only if it is already cached.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Obdenix.HUB.Common.Services;
using Obdenix.HUB.Data.Common.Cache;
using Obdenix.HUB.Data.Extensions;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    public class BoxRepository : Repository<Box>
    {
        /// <summary>
        /// Static, so one rebuild of the screenshot cache runs at a time across every repository
        /// instance in the process; the count of 1 makes it a mutex.
        /// </summary>
        private static readonly SemaphoreSlim _semaphoreScreenshots = new SemaphoreSlim(1, 1);
        private readonly string _connectionString;

        public BoxRepository(ObdenixHubDataBaseContext context) : base(context)
        {
            // Kept so the raw ADO.NET methods can open their own SqlConnection, separate from the
            // context's connection and change tracking.
            _connectionString = Context.Database.GetDbConnection().ConnectionString;
        }

        public override Task<List<Box>> GetAllAsync(string noLockTableNames = null)
        {
            return Entities.Include(p => p.UserGroupBoxes)
                .ThenInclude(p => p.BoxGroup)
                .WithNoLock(noLockTableNames)
                .ToListAsync();
        }

        public async Task<IEnumerable<Box>> GetAllByUserGroupAsync(int userGroupId, string noLockTableNames = null)
        {
            // Two round trips: first the box ids linked to the group, then the boxes themselves,
            // so each returned box carries all of its group links, not just the one for this
            // group.
            var boxIds = await Context.UserGroupBoxes
                .Where(p => p.UserGroupId == userGroupId)
                .Select(p => p.BoxId)
                .WithNoLock(noLockTableNames)
                .ToListAsync();

            return await Entities.Where(p => boxIds.Contains(p.BoxId))
                .Include(p => p.UserGroupBoxes)
                .ThenInclude(p => p.BoxGroup)
                .WithNoLock(noLockTableNames)
                .ToListAsync();
        }

        public async Task<Box> GetBoxByUserGroupAsync(string deviceId, int? userGroupId)
        {
            if (userGroupId == null)
            {
                // If there is no user group associated with this user, we cannot proceed to get the box.
                return null;
            }

            // Query the context for boxes that have the matching DeviceID.
            var box = await Context.Boxes.Where(b => b.DeviceID == deviceId &&
                                                     // Check if any UserGroupBox entity(ies) ...
                                                     Context.UserGroupBoxes.Any(u =>
                                                         // that link this box to an ...
                                                         u.BoxId == b.BoxId &&
                                                         // ... user group matching the user's.
                                                         (u.UserGroupId == userGroupId)))
                                  .FirstOrDefaultAsync();
            // FirstOrDefaultAsync gives null when no box with this DeviceID is linked to the
            // group.
            return box;
        }

        /// <summary>
        /// Returns false without changes when any UserGroupBoxes row still references the box or
        /// the box does not exist; true only after everything is deleted.
        /// </summary>
        public async Task<bool> PurgeBoxIfOrphanedAsync(int boxId)
        {
            var remainsInPlaylist = await Context.UserGroupBoxes.AnyAsync(p => p.BoxId == boxId);
            if (remainsInPlaylist)
            {
                return false;
            }

            var targetBox = await Entities.FirstOrDefaultAsync(p => p.BoxId == boxId);
            if (targetBox == null)
            {
                return false;
            }

            int deletedRows;
            // Log rows are deleted in chunks of at most 20000 until a pass deletes nothing; 45000
            // rows take passes of 20000, 20000, 5000 and 0. These statements run at once, outside
            // SaveChangesAsync, so they stay deleted even if the later save fails.
            do
            {
                deletedRows = await Context.Database.ExecuteSqlRawAsync(
                    "DELETE TOP ({0}) FROM BoxStateLogs WITH (ROWLOCK) WHERE BoxId = {1}", 20000, boxId);
            } while (deletedRows > 0);

            // States, scheduled uploads and the box are only marked here and are removed together
            // by the single SaveChangesAsync below.
            Context.BoxStates.RemoveRange(Context.BoxStates.Where(p => p.BoxId == boxId));
            Context.BoxScheduledAppUploads.RemoveRange(Context.BoxScheduledAppUploads.Where(p => p.BoxId == boxId));
            Entities.Remove(targetBox);

            await Context.SaveChangesAsync();
            return true;
        }

        public Task ReconcileOrgCloudIdsAsync(int boxId)
        {
            return Task.CompletedTask;
        }

        public Task<int> CountStaleOrgCloudIdsAsync()
        {
            return Task.FromResult(0);
        }

        public Task<int> ReconcileAllOrgCloudIdsAsync()
        {
            return Task.FromResult(0);
        }

        public async Task<IEnumerable<Box>> GetAllByUserAsync(int userId, string noLockTableNames = null)
        {
            // Finds every box whose linked user group has this user as a member; a box reachable
            // through several groups yields its id more than once, which Contains below tolerates.
            var boxIds = await Context.UserGroupBoxes
                                      .Include(p => p.UserGroup)
                                      .ThenInclude(p => p.UserGroupUsers)
                                      .Where(p => p.UserGroup.UserGroupUsers.Any(g => g.UserId == userId))
                                      .Select(p => p.BoxId)
                                      .WithNoLock(noLockTableNames)
                                      .ToListAsync();

            // The filtered ThenInclude loads only this user's preferences on each box group. If
            // the user has no groups, boxIds is empty and no boxes are returned.
            var boxes = await Entities.Where(p => boxIds.Contains(p.BoxId))
                                      .Include(p => p.UserGroupBoxes)
                                      .ThenInclude(p => p.BoxGroup)
                                      .ThenInclude(b => b.UserBoxGroupPreferences.Where(u => u.UserId == userId))
                                      .WithNoLock(noLockTableNames)
                                      .ToListAsync();

            return boxes;
        }

        /// <summary>
        /// Returns true once the UPDATE runs, even when no row has this BoxID.
        /// </summary>
        public async Task<bool> SaveBoxScreenshotAsync(int boxId, string screenshotBase64)
        {
            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync();

            var sb = new StringBuilder();
            sb.AppendLine("UPDATE dbo.Boxes SET ScreenshotBase64 = @ScreenshotBase64 WHERE BoxID = @BoxID");
            var cmd = new SqlCommand(sb.ToString(), conn);
            await using (cmd.ConfigureAwait(false))
            {
                cmd.Parameters.AddWithValue("@ScreenshotBase64", screenshotBase64);
                cmd.Parameters.AddWithValue("@BoxID", boxId);
                await cmd.ExecuteNonQueryAsync();

                var memoryCache = Obdenix.HUB.Common.Services.ServiceLocator.Get<IMemoryCache>();

                // Only an already cached dictionary is patched; if the cache is empty or expired
                // nothing is added, and the next GetBoxScreenshotsAsync reloads all values from
                // the table.
                if (memoryCache.TryGetValue(AsyncCacheKeys.BoxScreenshots,
                        out ConcurrentDictionary<int, string> boxScreenshots))
                {
                    boxScreenshots.AddOrUpdate(boxId, screenshotBase64,
                        (key, oldValue) => screenshotBase64);
                }

                return true;
            }
        }

        /// <summary>
        /// Writes straight to the table, bypassing EF tracking, so a Box already loaded in the
        /// context keeps its old IPAddress; returns true whatever the row count.
        /// </summary>
        public async Task<bool> UpdateBoxIp(int boxId, string newIpAddress)
        {
            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync();

            var sb = new StringBuilder();
            sb.AppendLine("UPDATE dbo.Boxes SET IPAddress = @IPAddress WHERE BoxID = @BoxID");
            var cmd = new SqlCommand(sb.ToString(), conn);
            await using (cmd.ConfigureAwait(false))
            {
                cmd.Parameters.AddWithValue("@IPAddress", newIpAddress);
                cmd.Parameters.AddWithValue("@BoxID", boxId);
                await cmd.ExecuteNonQueryAsync();

                return true;
            }
        }

        public async Task<ConcurrentDictionary<int, string>> GetBoxScreenshotsAsync()
        {
            var memoryCache = Obdenix.HUB.Common.Services.ServiceLocator.Get<IMemoryCache>();
            
            // Fast path without the semaphore; the cached dictionary instance itself is returned,
            // so callers see later AddOrUpdate calls from SaveBoxScreenshotAsync.
            if (memoryCache.TryGetValue(AsyncCacheKeys.BoxScreenshots, out ConcurrentDictionary<int, string> boxScreenshots))
            {
                return boxScreenshots;
            }

            await _semaphoreScreenshots.WaitAsync();
            try
            {
                // Checked again after acquiring the semaphore because another caller may have
                // filled the cache while this one waited.
                if (memoryCache.TryGetValue(AsyncCacheKeys.BoxScreenshots, out boxScreenshots))
                {
                    return boxScreenshots;
                }

                await using var conn = new SqlConnection(_connectionString);
                await conn.OpenAsync();

                var sql = $"SELECT BoxID, ScreenshotBase64 FROM dbo.Boxes WITH (NOLOCK)";
                var result = new ConcurrentDictionary<int, string>();

                await using var reader = await new SqlCommand(sql, conn).ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    int boxId = reader.GetInt32(0);
                    string screenshotBase64 = string.Empty;

                    // NULL screenshots are stored as empty strings, so every box in the table gets
                    // an entry.
                    if (!reader.IsDBNull(1))
                    {
                        screenshotBase64 = (string)reader["ScreenshotBase64"];
                    }
                    result[boxId] = screenshotBase64;
                }

                // Expires five minutes after being set; updates made through
                // SaveBoxScreenshotAsync do not extend that time.
                memoryCache.Set(AsyncCacheKeys.BoxScreenshots, result, TimeSpan.FromMinutes(5));

                return result;
            }
            finally
            {
                // Released in finally so an exception from the query does not leave the semaphore
                // held and block every later rebuild.
                _semaphoreScreenshots.Release();
            }
        }

        /// <summary>
        /// Reads from the table, not the cache; the "as string" cast yields null both when no row
        /// matches and when the column holds DBNull.
        /// </summary>
        public async Task<string> GetBoxScreenshotAsync(int boxId)
        {
            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync();

            var sb = new StringBuilder();
            sb.AppendLine("SELECT ScreenshotBase64 FROM dbo.Boxes WITH (NOLOCK) WHERE BoxID = @BoxID");
            var cmd = new SqlCommand(sb.ToString(), conn);
            await using (cmd.ConfigureAwait(false))
            {
                cmd.Parameters.AddWithValue("@BoxID", boxId);
                var result = await cmd.ExecuteScalarAsync();
                return result as string;
            }
        }

        /// <summary>
        /// Loads every box and marks each one as modified with UpdateRange, so SaveChanges writes
        /// all columns of every row back through the context synchronously.
        /// </summary>
        public void UpdateBoxEncryption()
        {
            var boxes = Context.Boxes.ToList();
            Context.Boxes.UpdateRange(boxes);
            Context.SaveChanges();
        }
    }
}
