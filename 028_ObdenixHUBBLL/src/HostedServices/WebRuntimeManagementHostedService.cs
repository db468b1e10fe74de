/*
 * Keeps the in-memory licensing state for Web Runtime clients and hosts the runtime processes.
 * That state is licensed device keys, a token-to-user map, licensed users, per-user project sets
 * and tokens replaced by newer logins. ExecuteAsync runs InitializeAsync, retrying on failure, and
 * each attempt uses its own DI scope. InitializeAsync resolves the runtime folder from the
 * "WebRuntimeFolder" setting, closes stale connections, reloads the caches from the database,
 * starts active instances and fires an orphan-folder cleanup without awaiting it. After that, a
 * daily loop repeats the cleanup and purges old connection and device rows. ResolveLicensedUser
 * combines three of the caches: the token must map to a user, the user must be licensed, and the
 * user's project set must hold the project.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Obdenix.HUB.Common.Helpers;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Flows.Helpers;
using Obdenix.HUB.Flows.Models;
using Serilog;

namespace Obdenix.HUB.BLL.HostedServices
{
    /// <summary>
    /// The state dictionaries are concurrent so the public methods can read and update them while
    /// startup or the maintenance loop runs on the background thread.
    /// </summary>
    public class WebRuntimeManagementHostedService : BackgroundService
    {
        // Startup initialization talks to SQL and the runtime IPC pipes. Those dependencies can
        // lag right after the host reboots, so retry a few times before giving up.
        private const int InitializeAttempts = 5;
        /// <summary>
        /// The delay runs only between attempts: five attempts give four 30-second waits, so about
        /// two minutes of waiting plus the time each attempt takes before the service gives up.
        /// </summary>
        private static readonly TimeSpan InitializeRetryDelay = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Root provider. Every database use creates its own scope here, so no scoped database
        /// instance lives as long as the service.
        /// </summary>
        private readonly IServiceProvider _services;

        // Web Runtime clients are licensed per device key.
        private readonly ConcurrentDictionary<string, byte> _licensedDeviceKeys = new ConcurrentDictionary<string, byte>(StringComparer.OrdinalIgnoreCase);
        // Runtime tokens mapped to the user that holds them.
        private readonly ConcurrentDictionary<string, int> _userTokens = new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        // Tokens that were replaced by a newer login, remembered together with the user who
        // replaced them and the time of the replacement.
        private readonly ConcurrentDictionary<string, (string UserName, DateTime Released)> _supersededUserTokens = new ConcurrentDictionary<string, (string UserName, DateTime Released)>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The byte value is only a placeholder. This dictionary and the device key dictionary act
        /// as concurrent sets, and only key presence matters.
        /// </summary>
        private readonly ConcurrentDictionary<int, byte> _licensedUserIds = new ConcurrentDictionary<int, byte>();
        /// <summary>
        /// The HashSet values are not thread-safe. Writers replace a whole set instead of changing
        /// one in place, because ResolveLicensedUser may call Contains at the same time. Empty sets
        /// are never stored, since SetUserProjects removes the key instead.
        /// </summary>
        private readonly ConcurrentDictionary<int, HashSet<int>> _userProjectIds = new ConcurrentDictionary<int, HashSet<int>>();

        public WebRuntimeManagementHostedService(IServiceProvider services)
        {
            _services = services;
        }

        public bool IsDeviceLicensed(string deviceKey)
        {
            // A null or empty key always returns false. Keys compare without regard to case, so
            // "ABC" and "abc" are the same device.
            return !string.IsNullOrEmpty(deviceKey) && _licensedDeviceKeys.ContainsKey(deviceKey);
        }

        public void SetDeviceLicensed(string deviceKey, bool licensed)
        {
            // Empty keys are ignored for both granting and revoking, so they can never become
            // licensed.
            if (string.IsNullOrEmpty(deviceKey))
            {
                return;
            }

            if (licensed)
            {
                _licensedDeviceKeys[deviceKey] = 0;
            }
            else
            {
                // Revoking a key that is not present is a no-op.
                _licensedDeviceKeys.TryRemove(deviceKey, out _);
            }
        }

        /// <summary>
        /// Returns the user behind a still-licensed web runtime token for the requested project.
        /// A token can stop its seat when the assigned user is removed, disabled, or no longer
        /// licensed for that project.
        /// </summary>
        public int? ResolveLicensedUser(string tokenKey, int projectId)
        {
            // Three checks in order. Example: token "t1" maps to user 5, user 5 is licensed and
            // has projects {3, 7}. Project 7 returns 5, project 4 returns null, and an unknown
            // token returns null before the license is checked.
            if (string.IsNullOrEmpty(tokenKey) || !_userTokens.TryGetValue(tokenKey, out var userId))
            {
                return null;
            }

            if (!_licensedUserIds.ContainsKey(userId))
            {
                return null;
            }

            if (!_userProjectIds.TryGetValue(userId, out var projectIds) || !projectIds.Contains(projectId))
            {
                return null;
            }

            return userId;
        }

        public void AddUserToken(string tokenKey, int userId)
        {
            if (!string.IsNullOrEmpty(tokenKey))
            {
                // Overwrites any existing mapping, so re-adding a token under another user moves
                // it to that user.
                _userTokens[tokenKey] = userId;
            }
        }

        public void RemoveUserToken(string tokenKey)
        {
            if (!string.IsNullOrEmpty(tokenKey))
            {
                // Only unbinds the token. The user's license and projects are left as they are.
                _userTokens.TryRemove(tokenKey, out _);
            }
        }

        /// <summary>
        /// Stops the seat of the tokens a user holds on other projects. A seat is per user and
        /// project, so a second login for another project would otherwise leave two seats.
        /// </summary>
        public void SupersedeUserTokens(IEnumerable<string> tokenKeys, string userName)
        {
            // One timestamp serves both the expiry check and the new entries, so entries added in
            // this call are never purged by the same call.
            var now = DateTime.UtcNow;

            // Forget replacements older than the retention window.
            foreach (var entry in _supersededUserTokens.Where(e => now - e.Value.Released > SupersededUserTokenRetention).ToList())
            {
                // Expired entries are first copied into a list and then removed. The comparison is
                // strictly greater, so an entry released exactly seven days ago is kept until the
                // next call.
                _supersededUserTokens.TryRemove(entry.Key, out _);
            }

            // tokenKeys must not be null, because the foreach would throw after the purge has
            // already run.
            foreach (var tokenKey in tokenKeys)
            {
                if (string.IsNullOrEmpty(tokenKey))
                {
                    continue;
                }

                // Removing the token from the active map makes ResolveLicensedUser return null for
                // it at once.
                _userTokens.TryRemove(tokenKey, out _);
                // Records who took over, for TryGetSupersededUserToken. Superseding the same token
                // again overwrites the name and restarts its seven-day window.
                _supersededUserTokens[tokenKey] = (userName, now);
            }
        }

        /// <summary>
        /// Names the user whose login replaced the given token. Returns false when the token is
        /// unknown or the replacement is older than the retention window.
        /// </summary>
        public bool TryGetSupersededUserToken(string tokenKey, out string userName)
        {
            userName = null;
            // An expired entry is reported as unknown but is not removed here. It is only dropped
            // by the purge at the start of the next SupersedeUserTokens call.
            if (string.IsNullOrEmpty(tokenKey)
                || !_supersededUserTokens.TryGetValue(tokenKey, out var entry)
                || DateTime.UtcNow - entry.Released > SupersededUserTokenRetention)
            {
                return false;
            }

            userName = entry.UserName;
            return true;
        }

        public void RemoveUserTokens(int userId)
        {
            // A user may hold several tokens, and all of them are removed. The snapshot list
            // avoids changing the dictionary while enumerating it. Superseded entries and the
            // user's license stay untouched.
            foreach (var item in _userTokens.Where(e => e.Value == userId).ToList())
            {
                _userTokens.TryRemove(item.Key, out _);
            }
        }

        public void SetUserLicensed(int userId, bool licensed)
        {
            // Licensing is tracked separately from projects, so revoking a license keeps the
            // project set, but ResolveLicensedUser still rejects the user.
            if (licensed)
            {
                _licensedUserIds[userId] = 0;
            }
            else
            {
                _licensedUserIds.TryRemove(userId, out _);
            }
        }

        public async Task RefreshUserProjectsAsync(IObdenixHUBDatabase obdenixDatabase)
        {
            var projectsByUser = await obdenixDatabase.Users.GetObdenixLinkProjectIdsByUserAsync().ConfigureAwait(false);
            // First drops cached users missing from the fresh result, then replaces each remaining
            // user's set. Example: cache {1:{2}, 4:{5}} and database {1:{2,3}} give {1:{2,3}}. A
            // user returned with an empty list is removed by SetUserProjects.
            foreach (var userId in _userProjectIds.Keys.Where(id => !projectsByUser.ContainsKey(id)).ToList())
            {
                _userProjectIds.TryRemove(userId, out _);
            }

            foreach (var item in projectsByUser)
            {
                SetUserProjects(item.Key, item.Value);
            }
        }

        public void ConfirmUserEntitlement(string tokenKey, int userId, int projectId)
        {
            // Without a token nothing is recorded, not even the license or the project.
            if (string.IsNullOrEmpty(tokenKey))
            {
                return;
            }

            // Binds the token, licenses the user and adds the project without querying the
            // database, so a later RefreshUserProjectsAsync or InitializeAsync load can overwrite
            // these entries.
            _userTokens[tokenKey] = userId;
            _licensedUserIds[userId] = 0;
            // Example: user 9 holds {1}, and confirming project 2 builds a new set {1, 2} and
            // swaps it in. If the set already holds 2, nothing is written.
            if (!_userProjectIds.TryGetValue(userId, out var projectIds) || !projectIds.Contains(projectId))
            {
                // projectIds is null when the user had no entry, and the null-coalescing fallback
                // starts from an empty set in that case.
                _userProjectIds[userId] = new HashSet<int>(projectIds ?? Enumerable.Empty<int>()) { projectId };
            }
        }

        public void SetUserProjects(int userId, IEnumerable<int> projectIds)
        {
            // Null and empty input are treated the same, and duplicate IDs collapse. Example: {4,
            // 4} is stored as {4}, while null removes the user.
            var normalized = projectIds == null ? new HashSet<int>() : new HashSet<int>(projectIds);
            if (normalized.Count == 0)
            {
                _userProjectIds.TryRemove(userId, out _);
            }
            else
            {
                _userProjectIds[userId] = normalized;
            }
        }

        public async Task InitializeAsync(IObdenixHUBDatabase obdenixDatabase)
        {
            // Runs once: after WebRuntimeBaseFolder is set, later calls return at once. An
            // exception thrown before that point lets an ExecuteAsync retry repeat everything.
            if (!string.IsNullOrEmpty(WebRuntimeBaseFolder))
            {
                return;
            }

            var workingFolderSetting = await obdenixDatabase.Settings
                .FirstOrDefaultAsync(p => p.SettingName == "WebRuntimeFolder");

            // A new setting is only added to the change tracker. Its value is empty, so the block
            // below always fills it and saves it.
            if (workingFolderSetting == null)
            {
                workingFolderSetting = new Setting
                {
                    SettingName = "WebRuntimeFolder",
                    SettingValue = string.Empty,
                    SettingType = "PlainText",
                    SettingDescription = "Folder for storing hosted Web Runtime projects"
                };
                obdenixDatabase.Settings.Add(workingFolderSetting);
            }

            if (string.IsNullOrEmpty(workingFolderSetting.SettingValue))
            {
                // The default is written back so the stored setting shows the folder actually
                // used.
                workingFolderSetting.SettingValue = HubDataFolderDefaults.WebRuntimesFolder;
                await obdenixDatabase.SaveChangesAsync();
            }

            var workingFolder = workingFolderSetting.SettingValue;

            // Creates the base folder and its "Runtimes" subfolder. Directory.CreateDirectory also
            // creates any missing parent folders.
            if (!string.IsNullOrEmpty(workingFolder))
            {
                if (!Directory.Exists(workingFolder))
                {
                    Directory.CreateDirectory(workingFolder);
                }

                var runtimesPath = Path.Combine(workingFolder, "Runtimes");
                if (!Directory.Exists(runtimesPath))
                {
                    Directory.CreateDirectory(runtimesPath);
                }
            }

            // Set only after the folders exist. This also makes RuntimesFolder non-empty for
            // StartAllWebRuntimesAsync and the cleanup.
            WebRuntimeBaseFolder = workingFolder;

            // Each of the following load blocks has its own try. One failure is logged without
            // stopping the others or the runtime start, and it does not trigger an ExecuteAsync
            // retry.
            try
            {
                // before restoring anything: a previously hosted runtime never sends a
                // disconnect here, so its open connections still say "Connected" after a restart.
                await obdenixDatabase.WebRuntimeClientConnectionRepository.CloseAllOpenConnectionsAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not reconcile open web runtime client connections on startup.");
            }

            try
            {
                var keys = await obdenixDatabase.WebRuntimeDeviceRepository.GetLicensedDeviceKeysAsync().ConfigureAwait(false);
                // Cleared only after the query has returned, so a failed load keeps whatever the
                // set held before.
                _licensedDeviceKeys.Clear();
                foreach (var key in keys)
                {
                    _licensedDeviceKeys[key] = 0;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not load the licensed Obdenix LINK devices on startup.");
            }

            try
            {
                var legacyTokens = await obdenixDatabase.WebRuntimeUserTokenRepository.GetAllTokenUsersAsync().ConfigureAwait(false);
                var licensedUsers = await obdenixDatabase.Users.GetObdenixLinkLicensedUserIdsAsync().ConfigureAwait(false);
                var projectsByUser = await obdenixDatabase.Users.GetObdenixLinkProjectIdsByUserAsync().ConfigureAwait(false);

                // All three queries finish before any cache is cleared, so a failing query leaves
                // all three caches unchanged.
                _userTokens.Clear();
                foreach (var item in legacyTokens)
                {
                    _userTokens[item.Key] = item.Value;
                }

                _licensedUserIds.Clear();
                foreach (var userId in licensedUsers)
                {
                    _licensedUserIds[userId] = 0;
                }

                _userProjectIds.Clear();
                foreach (var item in projectsByUser)
                {
                    // SetUserProjects drops users whose project list is empty, as it does in
                    // RefreshUserProjectsAsync.
                    SetUserProjects(item.Key, item.Value);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not load the Obdenix LINK user licenses on startup.");
            }

            // StartAllWebRuntimesAsync catches its own exceptions, so a start failure never fails
            // initialization.
            await StartAllWebRuntimesAsync(obdenixDatabase);

            // Background removal of runtime folders that no longer belong to a project, for example when
            // the project database was restored without its runtime folder. Runs detached so startup is not blocked.
            _ = CleanupOrphanedRuntimeFoldersAsync();
        }

        private async Task StartAllWebRuntimesAsync(IObdenixHUBDatabase obdenixDatabase)
        {
            try
            {
                var instances = await obdenixDatabase.WebRuntimeProjectRepository.GetAllInstancesAsync();
                var existingPipes = WebRuntimeManagementHelper.GetExistingPipeNames();
                var startTasks = new List<Task>();

                foreach (var instance in instances)
                {
                    // Instances already in RunningWebRuntimes are skipped, so a repeated call adds
                    // no duplicates.
                    if (!RunningWebRuntimes.ContainsKey(instance.InstanceId))
                    {
                        // boardId is null when the instance has no linked project.
                        var boardId = instance.ObdenixLinkProject?.ApplicationId;
                        var runtime = new WebRuntimeManagementObject(instance.InstanceId, boardId)
                        {
                            AccessCode = instance.AccessCode,
                            ProjectId = instance.ObdenixLinkProjectId
                        };

                        // A pipe with this runtime's name that already exists belongs to a process
                        // left from an earlier Hub run. It is killed before a new process is
                        // started on the same pipe name.
                        if (existingPipes.Contains(runtime.PipeName))
                        {
                            WebRuntimeManagementHelper.TryKillOrphanedRuntime(runtime.PipeName);
                        }

                        // Inactive instances are still added to the collection below, only without
                        // a process.
                        if (instance.IsActive)
                        {
                            var projectFile = Path.Combine(RuntimesFolder, instance.InstanceId, "project.pbmx");
                            if (!File.Exists(projectFile))
                            {
                                Log.Warning("Web runtime instance " + instance.InstanceId + " is active but its project.pbmx is missing; skipping start. Start it from the UI to re-copy the project.");
                                // Added without a process. The continue skips the Add further
                                // down, so each instance is added exactly once.
                                RunningWebRuntimes.Add(runtime);
                                continue;
                            }

                            // Variables are loaded one instance at a time, while the starts
                            // themselves run concurrently and are awaited together below.
                            var storedVariables = await obdenixDatabase.WebRuntimeProjectRepository.GetInstanceVariablesAsync(instance.ObdenixLinkInstanceId);
                            startTasks.Add(StartInstanceAsync(runtime, instance.InstanceId, boardId, storedVariables));
                        }

                        RunningWebRuntimes.Add(runtime);
                    }
                }

                if (startTasks.Count > 0)
                {
                    // StartInstanceAsync catches its own errors, so one failing instance does not
                    // fault this wait.
                    await Task.WhenAll(startTasks).ConfigureAwait(false);
                }

                Log.Information("All active Web Runtimes started");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not start active Web Runtimes.");
            }
        }

        private async Task StartInstanceAsync(WebRuntimeManagementObject runtime, string instanceId, string boardId, System.Collections.Generic.IDictionary<string, string> storedVariables = null)
        {
            // IsStarting covers the whole start. The finally resets it even when the start throws.
            runtime.IsStarting = true;
            try
            {
                // If this throws, Process stays unset, and StopAsync then skips the runtime.
                runtime.Process = await WebRuntimeManagementHelper.StartWebRuntimeProcessAsync(instanceId, RuntimesFolder, runtime.PipeName, boardId).ConfigureAwait(false);
                // Variables are sent over the pipe only after the process has started.
                if (storedVariables != null && storedVariables.Count > 0)
                {
                    // re-apply runtime variables that survived a Hub restart
                    await WebRuntimeManagementHelper.SetRuntimeVariablesAsync(runtime.PipeName, boardId, storedVariables).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not start web runtime instance " + instanceId + ".");
            }
            finally
            {
                runtime.IsStarting = false;
            }
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Task.Yield returns control to the host at once, so the rest of the host's startup
            // does not wait for initialization.
            await Task.Yield();

            // The loop ends after success, after the last failed attempt, or when shutdown is
            // requested.
            for (var attempt = 1; attempt <= InitializeAttempts && !stoppingToken.IsCancellationRequested; attempt++)
            {
                try
                {
                    using (var scope = _services.CreateScope())
                    {
                        var obdenixDatabase = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();
                        await InitializeAsync(obdenixDatabase).ConfigureAwait(false);
                        // Leaving the using block through break still disposes the scope.
                        break;
                    }
                }
                catch (OperationCanceledException)
                {
                    // Shutdown during initialization ends the service without starting the
                    // maintenance loop.
                    return;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Could not initialize hosted Web Runtimes (attempt {attempt} of {InitializeAttempts}). The Hub keeps running.");
                    if (attempt == InitializeAttempts)
                    {
                        Log.Error("Giving up on starting hosted Web Runtimes. The Hub runs normally; web runtimes stay stopped until they are started from the UI.");
                        break;
                    }

                    try
                    {
                        // The wait is cancellable, and shutdown during it returns without running
                        // maintenance.
                        await Task.Delay(InitializeRetryDelay, stoppingToken).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                }
            }

            // The first purge runs right after the attempts, whether initialization succeeded or
            // not.
            await PurgeExpiredClientConnectionsAsync().ConfigureAwait(false);

            try
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    // The first orphan-folder cleanup in this loop comes a day after startup,
                    // because InitializeAsync already started one.
                    await Task.Delay(TimeSpan.FromDays(1), stoppingToken).ConfigureAwait(false);
                    await CleanupOrphanedRuntimeFoldersAsync().ConfigureAwait(false);
                    await PurgeExpiredClientConnectionsAsync().ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Cleanup and purge catch their own exceptions, so only an unexpected error
                // outside them reaches this handler, and it ends the loop.
                Log.Error(ex, "Web Runtime maintenance loop stopped unexpectedly.");
            }
        }

        /// <summary>
        /// Filled by StartAllWebRuntimesAsync and stopped by StopAsync.
        /// </summary>
        public readonly WebRuntimeCollection RunningWebRuntimes = new WebRuntimeCollection();

        /// <summary>
        /// Folder where hosted Web Runtime projects are stored (as set via the settings "WebRuntimeFolder").
        /// </summary>
        public string WebRuntimeBaseFolder { get; set; }

        /// <summary>
        /// Folder where the per-instance Web Runtime project copies live (as set via the settings "WebRuntimeFolder"),
        /// a "Runtimes" subfolder below the base.
        /// </summary>
        public string RuntimesFolder
        {
            get
            {
                // Empty until InitializeAsync sets the base. Example: base "C:\Data\WebRuntimes"
                // gives "C:\Data\WebRuntimes\Runtimes".
                if (!string.IsNullOrEmpty(WebRuntimeBaseFolder))
                {
                    return Path.Combine(WebRuntimeBaseFolder, "Runtimes");
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Removes runtime folders below RuntimesFolder that no ObdenixLinkInstance references anymore.
        /// Such folders arise when the project database is restored (wiped) without its runtime folder.
        /// </summary>
        private async Task CleanupOrphanedRuntimeFoldersAsync()
        {
            try
            {
                // Does nothing before initialization or when the folder is missing.
                if (string.IsNullOrEmpty(RuntimesFolder) || !Directory.Exists(RuntimesFolder))
                {
                    return;
                }

                HashSet<string> knownInstanceIds;
                // Uses its own scope because it also runs detached from InitializeAsync, whose
                // scope may already be disposed.
                using (var scope = _services.CreateScope())
                {
                    var obdenixDatabase = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();
                    var instances = await obdenixDatabase.WebRuntimeProjectRepository.GetAllInstancesAsync().ConfigureAwait(false);
                    // The default string comparer is used, so a folder name must equal an instance
                    // ID exactly, including case, for the folder to be kept.
                    knownInstanceIds = new HashSet<string>(instances.Select(i => i.InstanceId));
                }

                // Only direct subfolders are checked, and each name is compared with the instance
                // IDs.
                foreach (var folder in Directory.EnumerateDirectories(RuntimesFolder))
                {
                    var folderName = Path.GetFileName(folder);
                    if (knownInstanceIds.Contains(folderName))
                    {
                        continue;
                    }

                    try
                    {
                        // Deletes recursively. Each folder has its own try so one locked folder
                        // does not stop the others.
                        Directory.Delete(folder, true);
                        Log.Information("Deleted orphaned web runtime folder: " + folder);
                    }
                    catch (Exception ex)
                    {
                        // Still running (locked) or otherwise not deletable right now; retried on the next cleanup.
                        Log.Debug(ex, "Could not delete orphaned web runtime folder: " + folder);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during orphaned web runtime folder cleanup.");
            }
        }

        /// <summary>
        /// Removes WebRuntimeClientConnection rows whose LastActive timestamp is older than the
        /// retention window. Connection history is ephemeral log data and not worth keeping beyond
        /// one week. Failures are logged but never propagated to callers so that the hosted service
        /// itself cannot crash because of a transient database hiccup.
        /// </summary>
        private const int ClientHistoryRetentionDays = 7;
        /// <summary>
        /// The superseded-token window reuses the client history value, so changing
        /// ClientHistoryRetentionDays changes both.
        /// </summary>
        private static readonly TimeSpan SupersededUserTokenRetention = TimeSpan.FromDays(ClientHistoryRetentionDays);
        private const int UnlicensedDeviceRetentionDays = 7;

        private async Task PurgeExpiredClientConnectionsAsync()
        {
            try
            {
                // The using declaration disposes the scope when the try block ends.
                using var scope = _services.CreateScope();
                var obdenixDatabase = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();
                // No registered database means a quiet return with nothing purged.
                if (obdenixDatabase == null)
                {
                    return;
                }

                // The cutoff is the current UTC time minus seven days.
                var purged = await obdenixDatabase.WebRuntimeClientConnectionRepository
                    .PurgeOlderThanAsync(System.DateTime.UtcNow.AddDays(-ClientHistoryRetentionDays))
                    .ConfigureAwait(false);

                if (purged > 0)
                {
                    Log.Information($"Purged {purged} web runtime client connection(s) older than {ClientHistoryRetentionDays} days.");
                }

                // Runs in the same try, so a failing connection purge also skips the device purge
                // until the next day.
                var purgedDevices = await obdenixDatabase.WebRuntimeDeviceRepository
                    .PurgeUnlicensedOlderThanAsync(System.DateTime.UtcNow.AddDays(-UnlicensedDeviceRetentionDays))
                    .ConfigureAwait(false);

                if (purgedDevices > 0)
                {
                    Log.Information($"Purged {purgedDevices} unlicensed Obdenix LINK device(s) not seen for {UnlicensedDeviceRetentionDays} days.");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error purging expired web runtime client connections.");
            }
        }

        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            Log.Information("Stopping all Web Runtime processes...");

            var stopTasks = new List<Task>();
            // Only runtimes with a process are stopped. The stops run in parallel, and each
            // targets its process by Pid.
            foreach (var runningRuntime in RunningWebRuntimes)
            {
                if (runningRuntime.Process != null)
                {
                    stopTasks.Add(WebRuntimeManagementHelper.StopRuntimeProcessAsync(runningRuntime.Pid));
                }
            }

            if (stopTasks.Count > 0)
            {
                await Task.WhenAll(stopTasks).ConfigureAwait(false);
            }

            Log.Information("All Web Runtime processes stopped.");
            // The base call comes after the processes are stopped, and it cancels the token that
            // ExecuteAsync watches.
            await base.StopAsync(cancellationToken).ConfigureAwait(false);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Disposes the runtime collection after the base class has been disposed.
            RunningWebRuntimes?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
