using System.Diagnostics;
using Obdenix.HUB.Setup.Shared.Services;

namespace Obdenix.HUB.Setup.Services
{
    /// <summary>
    /// Cleanup operations the deploy phase calls before the file install. Each step logs its
    /// own outcome but tolerates a missing artifact silently — the goal is "make sure no live
    /// processes or stale locks block the basefiles copy", not "verify everything is gone".
    /// </summary>
    internal static class CleanupService
    {
        // Stopping an IIS site at the sites level is not sufficient to release file handles:
        // the worker process of the application pool keeps running briefly and holds DLL /
        // .config locks. Stop the app pool afterwards. Worker process exit is then polled,
        // because the call returns before the worker processes have actually exited.
        public static async System.Threading.Tasks.Task StopIisSitesAtAsync(
            string installPath,
            System.TimeSpan workerProcessTimeout,
            System.Threading.CancellationToken cancellationToken = default)
        {
            // A null or empty path would match nothing meaningful, so the whole step is skipped
            // rather than stopping sites by accident.
            if (string.IsNullOrEmpty(installPath)) return;
            // Without appcmd there is no way to find or stop sites; the install then proceeds and
            // relies on the later steps.
            if (!AppCmdService.AppCmdAvailable()) return;

            System.Collections.Generic.IReadOnlyList<string> sites;
            try
            {
                sites = await AppCmdService.GetSitesInstalledAtAsync(installPath, cancellationToken)
                                           .ConfigureAwait(false);
            }
            catch (System.Exception ex)
            {
                // Failing to list sites is logged and tolerated, so a broken IIS setup never
                // blocks the install.
                LogService.LogWarning("Could not enumerate IIS sites: " + ex.Message);
                return;
            }

            foreach (var site in sites)
            {
                LogService.Log($"Stopping IIS site '{site}' (matches {installPath})");
                // Each stop is isolated: one failing site or pool must not keep the loop from
                // reaching the others.
                try { await AppCmdService.StopSiteAsync(site, cancellationToken).ConfigureAwait(false); }
                catch (System.Exception ex) { LogService.LogWarning("Failed to stop site '" + site + "': " + ex.Message); }

                string pool = null;
                try { pool = await AppCmdService.GetAppPoolNameOfSiteAsync(site, cancellationToken).ConfigureAwait(false); }
                catch (System.Exception ex) { LogService.LogWarning("Failed to query app pool for site '" + site + "': " + ex.Message); }

                // A null pool can come from a failed query; no pool means there is nothing to stop
                // or wait for.
                if (!string.IsNullOrEmpty(pool))
                {
                    try { await AppCmdService.StopAppPoolAsync(pool, cancellationToken).ConfigureAwait(false); }
                    catch (System.Exception ex) { LogService.LogWarning("Failed to stop pool '" + pool + "': " + ex.Message); }

                    // Stop returns before the worker processes have actually exited. Poll the
                    // pool's WP list until empty or timeout so the file install does not race
                    // against still-open handles.
                    await WaitForWorkerProcessesToExitAsync(pool, workerProcessTimeout, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Kills any Obdenix.HUB.RuntimeService.exe process whose image lives under
        /// installPath. Those processes hold their own file handles, and without this kill
        /// the deploy phase fails with "file in use" when it tries to overwrite the binaries.
        /// </summary>
        public static void StopRuntimeServiceProcesses(string installPath)
        {
            if (string.IsNullOrEmpty(installPath)) return;

            foreach (var proc in System.Diagnostics.Process.GetProcessesByName("Obdenix.HUB.RuntimeService"))
            {
                try
                {
                    // Safe-kill guard: never terminate a process whose image is not
                    // scoped under the chosen install target. Process.Kill() on a
                    // running service is destructive.
                    var imagePath = ProcessPathScope.TryGetImagePath(proc);
                    // A process whose image path cannot be read is left alone, because its
                    // location cannot be proven to be under the install path.
                    if (string.IsNullOrEmpty(imagePath)) continue;
                    if (!ProcessPathScope.IsUnderInstallPath(imagePath, installPath)) continue;

                    LogService.Log($"Killing RuntimeService PID {proc.Id} ({imagePath})");
                    // Kills the whole tree so child processes started by the service do not keep
                    // holding handles.
                    try { proc.Kill(entireProcessTree: true); }
                    catch (System.Exception ex) { LogService.LogWarning("Kill failed: " + ex.Message); }
                    // A timeout or an exception here is ignored; the wait only gives handles up to
                    // 10 seconds to be released.
                    try { proc.WaitForExit(10000); } catch { }
                }
                catch (System.Exception ex)
                {
                    LogService.LogWarning("Could not inspect Obdenix.HUB.RuntimeService process: " + ex.Message);
                }
                finally
                {
                    // Dispose runs on every path, including skipped processes, so no process
                    // handle leaks from GetProcessesByName.
                    proc.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes installPath\wwwroot recursively so the next install's file copy does not
        /// run into locked files. Retries a few times with a short pause for slow
        /// file-handle release.
        /// </summary>
        public static void CleanupWwwroot(string installPath)
        {
            if (string.IsNullOrEmpty(installPath)) return;
            var wwwroot = System.IO.Path.Combine(installPath, "wwwroot");
            if (!System.IO.Directory.Exists(wwwroot)) return;

            const int maxAttempts = 5;
            // The loop has no exit condition of its own; it ends only by a successful return or by
            // rethrowing on the fifth failure.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    System.IO.Directory.Delete(wwwroot, recursive: true);
                    LogService.Log("wwwroot cleaned: " + wwwroot);
                    return;
                }
                catch (System.Exception ex) when (ex is System.IO.IOException or System.UnauthorizedAccessException)
                {
                    // With 5 attempts and a 500 ms pause, giving up takes about 2 seconds of
                    // waiting in total.
                    if (attempt >= maxAttempts)
                    {
                        LogService.LogError($"Could not delete wwwroot at '{wwwroot}' after {maxAttempts} attempts.", ex);
                        throw;
                    }
                    LogService.LogWarning($"Attempt {attempt} to delete wwwroot failed: {ex.Message}. Retrying...");
                    // The pause blocks the calling thread, so this must not be called on the UI
                    // thread.
                    System.Threading.Thread.Sleep(500);
                }
            }
        }

        private static async System.Threading.Tasks.Task WaitForWorkerProcessesToExitAsync(
            string poolName,
            System.TimeSpan timeout,
            System.Threading.CancellationToken cancellationToken)
        {
            var deadline = System.DateTime.UtcNow + timeout;
            // The deadline uses UTC so a clock change to or from daylight saving time cannot
            // stretch or cut the wait.
            while (System.DateTime.UtcNow < deadline)
            {
                System.Collections.Generic.IReadOnlyList<int> pids;
                try { pids = await AppCmdService.GetWorkerProcessPidsAsync(poolName, cancellationToken).ConfigureAwait(false); }
                catch (System.Exception ex) { LogService.LogWarning("WP query failed: " + ex.Message); return; }

                if (pids.Count == 0) return;

                try { await System.Threading.Tasks.Task.Delay(500, cancellationToken).ConfigureAwait(false); }
                catch (System.Threading.Tasks.TaskCanceledException) { return; }
            }
            // Reaching the timeout is only a warning; the install continues and may still meet
            // locked files.
            LogService.LogWarning($"Worker processes for pool '{poolName}' did not exit within {timeout.TotalSeconds:F0}s. Continuing anyway.");
        }
    }
}
