using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Tasks;

namespace Obdenix.HUB.Setup.Shared.Services;

/// <summary>
/// Keeps a Windows service from starting while setup replaces its program
/// files. Setup records the original startup type in a marker subkey of the
/// service's registry key under HKLM and sets the startup type to Disabled.
/// A service is only re-enabled once its program files are complete, so a
/// failed or cancelled run leaves it disabled; the marker tells a later run
/// which startup type to restore.
/// </summary>
public static class ServiceStartGuard
{
    public enum DeployState
    {
        /// <summary>Disabled by setup; no deployment is in progress.</summary>
        Suspended = 0,

        /// <summary>Deploying into the folder named by <see cref="Marker.DeployPath"/>.</summary>
        Deploying = 1,

        /// <summary>The program files are complete; the startup type can be restored.</summary>
        Deployed = 2,
    }

    /// <summary>
    /// The distinct usable service names among the given ones.
    /// </summary>
    internal static IEnumerable<string> NamesOf(string serviceName, string? additionalServiceName) =>
        new[] { serviceName, additionalServiceName }
            .Where(IsUsableName)
            .Distinct(StringComparer.OrdinalIgnoreCase);

    // Service Start values and sc.exe exit codes.
    private const int StartAutomatic = 2;
    private const int StartManual = 3;
    private const int StartDisabled = 4;
    private const int ErrorServiceDoesNotExist = 1060;
    private const int ErrorServiceMarkedForDelete = 1072;
    internal const string MarkerSubKey = "ObdenixSetup";

    private static readonly object Sync = new();
    private static readonly HashSet<string> HeldByThisRun =
        new(StringComparer.OrdinalIgnoreCase);

    internal static IServiceRegistry Registry { get; set; } = new WindowsServiceRegistry();
    internal static Func<string, CancellationToken, Task<ProcessRunner.Result>> RunSc { get; set; } = DefaultRunSc;

    /// <summary>
    /// Best-effort protection before a package deployment: when the Windows
    /// service runs a program inside <paramref name="installPath"/>, record
    /// its startup type and set it to Disabled. A service still held by an
    /// earlier run keeps its recorded original startup type.
    /// </summary>
    [SuppressMessage("Style", "VSTHRD200:Use \"Async\" suffix for async methods", Justification = "Named after the operation.")]
    public static async Task SuspendAsync(
        string serviceName,
        string installPath,
        Action<string>? log,
        CancellationToken cancellationToken)
    {
        if (!IsUsableName(serviceName))
        {
            return;
        }

        var service = Registry.ReadService(serviceName);
        if (service is null)
        {
            // The service is not installed. Nothing to protect, and nothing
            // to restore if the same name is installed later.
            return;
        }

        var executable = ResolveServiceNamesTask.ExtractExecutablePath(service.ImagePath);
        if (!ResolveServiceNamesTask.IsUnderPath(executable, installPath))
        {
            log?.Invoke(
                $"Service '{serviceName}' runs \"{executable}\", which is not under \"{installPath}\". " +
                "Its startup type is not changed.");
            return;
        }

        var existing = Registry.ReadMarker(serviceName);
        Marker marker;
        // The marker counts as a leftover hold only while the service is still Disabled. A
        // Deploying marker keeps its path; any other state is reset to Suspended on the new
        // install path.
        if (existing is not null && service.Start == StartDisabled)
        {
            // Still held by an earlier run that was interrupted before it
            // could restore the service. Keep its original startup type.
            marker = existing.State == DeployState.Deploying
                ? existing
                : existing with { State = DeployState.Suspended, DeployPath = installPath };
            log?.Invoke(
                $"Service '{serviceName}' is still held by an earlier setup run. " +
                "Its original startup type is kept.");
        }
        else
        {
            if (!IsManagedStartType(service.Start))
            {
                // Boot, system and unknown startup types are left alone.
                log?.Invoke(
                    $"Service '{serviceName}' has startup type {service.Start}, " +
                    "which setup does not manage. It is not changed.");
                return;
            }

            // A leftover marker from a service which is no longer in this
            // state (its startup type was changed by hand since) is replaced;
            // its record is not kept as the original.
            marker = existing?.State == DeployState.Deploying
                ? new(service.Start, service.DelayedAutostart, DeployState.Deploying, existing.DeployPath)
                : new(service.Start, service.DelayedAutostart, DeployState.Suspended, installPath);
            if (existing is not null)
            {
                log?.Invoke(
                    $"Service '{serviceName}' has an outdated setup record. " +
                    "Its current startup type is kept as the original.");
            }
        }

        // The marker is written before the startup type changes, so a run interrupted between the
        // two steps still knows the original startup type.
        Registry.WriteMarker(serviceName, marker);
        // HeldByThisRun is shared by concurrent calls and by SettleOwnRunAsync; every access goes
        // through Sync.
        lock (Sync)
        {
            HeldByThisRun.Add(serviceName);
        }

        // A service that is already Disabled needs no sc.exe call; its marker alone records the
        // hold.
        if (service.Start != StartDisabled)
        {
            var result = await RunSc(
                $"config \"{serviceName}\" start= disabled",
                cancellationToken).ConfigureAwait(false);

            // Exit code 1060 or 1072 means the service no longer exists or is being deleted, so
            // the hold is dropped instead of failing the run.
            if (IsServiceGone(result.ExitCode))
            {
                Forget(serviceName);
                return;
            }

            if (result.ExitCode != 0)
            {
                // A Deploying marker is kept on failure so a later run still sees the folder as
                // incomplete and keeps the service disabled; only this run's hold is dropped.
                if (marker.State == DeployState.Deploying)
                {
                    lock (Sync)
                    {
                        HeldByThisRun.Remove(serviceName);
                    }
                }
                else
                {
                    // Otherwise the marker is deleted, since the service was never disabled and
                    // there is nothing to restore.
                    Forget(serviceName);
                }

                throw new InvalidOperationException(
                    $"Setup could not set the service '{serviceName}' to Disabled: {Describe(result)}");
            }
        }

        log?.Invoke(
            $"Service '{serviceName}' is disabled while setup updates \"{installPath}\". " +
            $"To restore it by hand: sc config \"{serviceName}\" start= {ScStartMode(marker)}");
    }

    /// <summary>
    /// Records that a service is being deployed into <paramref name="installPath"/>,
    /// so an interrupted run keeps it disabled instead of starting it on an
    /// incomplete folder. Only acts when the service has a setup marker and
    /// runs a program of this package.
    /// </summary>
    public static void BeginDeploy(string serviceName, string installPath, Action<string>? log)
    {
        if (!IsUsableName(serviceName))
        {
            return;
        }

        // Only a service that SuspendAsync already recorded is moved to Deploying; without a
        // marker there is no original startup type to restore later.
        var existing = Registry.ReadMarker(serviceName);
        if (existing is null)
        {
            // Nothing setup disabled, so nothing to record.
            return;
        }

        var service = Registry.ReadService(serviceName);
        // A missing service gives a null executable, which is expected to fail the path check and
        // leave the marker as it is.
        var executable = ResolveServiceNamesTask.ExtractExecutablePath(service?.ImagePath);
        if (!ResolveServiceNamesTask.IsUnderPath(executable, installPath))
        {
            return;
        }

        // DeployPath is replaced with this folder, so IsLiveIncomplete checks the folder now being
        // written.
        Registry.WriteMarker(serviceName, existing with
        {
            State = DeployState.Deploying,
            DeployPath = installPath,
        });
        log?.Invoke(
            $"Service '{serviceName}' stays disabled until the program files in \"{installPath}\" are complete.");
    }

    /// <summary>
    /// Marks the program files of the package under this service as complete,
    /// so the startup type can be restored when the run finishes.
    /// </summary>
    public static void EndDeploy(string serviceName, string installPath, Action<string>? log)
    {
        if (!IsUsableName(serviceName))
        {
            return;
        }

        var existing = Registry.ReadMarker(serviceName);
        // Only a Deploying marker is moved to Deployed; Suspended and Deployed markers are left
        // unchanged.
        if (existing is null || existing.State != DeployState.Deploying)
        {
            return;
        }

        var service = Registry.ReadService(serviceName);
        if (!ResolveServiceNamesTask.IsUnderPath(ExecutableOf(service), installPath))
        {
            return;
        }

        Registry.WriteMarker(serviceName, existing with { State = DeployState.Deployed });
        log?.Invoke($"The program files of service '{serviceName}' are complete.");
    }

    /// <summary>
    /// Restores the startup type of a service setup disabled. Does nothing
    /// while its program files are incomplete, and refuses a service this run
    /// does not hold whose program is not under <paramref name="installPath"/>.
    /// When the startup type was changed since setup disabled it, only the
    /// record is dropped.
    /// </summary>
    [SuppressMessage("Style", "VSTHRD200:Use \"Async\" suffix for async methods", Justification = "Named after the operation.")]
    public static async Task ReleaseAsync(
        string serviceName,
        string installPath,
        Action<string>? log,
        CancellationToken cancellationToken)
    {
        if (!IsUsableName(serviceName))
        {
            return;
        }

        var marker = Registry.ReadMarker(serviceName);
        if (marker is null)
        {
            return;
        }

        var service = Registry.ReadService(serviceName);
        if (service is null)
        {
            // The service was removed. Nothing to restore.
            Forget(serviceName);
            return;
        }

        var executable = ExecutableOf(service);
        bool heldHere;
        lock (Sync)
        {
            heldHere = HeldByThisRun.Contains(serviceName);
        }

        // A service this run holds is released even when its program is no longer under
        // installPath, which lets SettleOwnRunAsync pass no path.
        if (!heldHere && !ResolveServiceNamesTask.IsUnderPath(executable, installPath))
        {
            log?.Invoke(
                $"Service '{serviceName}' runs \"{executable}\", which is not under \"{installPath}\". " +
                "Its startup type is not changed.");
            return;
        }

        // A Deploying marker whose service still runs from the deploy folder blocks the restore,
        // so the service cannot start on partly copied files.
        if (IsLiveIncomplete(marker, service))
        {
            log?.Invoke(
                $"Service '{serviceName}' stays disabled: the program files in " +
                $"\"{marker.DeployPath}\" are incomplete.");
            return;
        }

        // A startup type other than Disabled was set after setup disabled the service, so only the
        // record is dropped and that setting is kept.
        if (service.Start != StartDisabled)
        {
            // The startup type no longer is what setup wrote, so setup does
            // not restore it.
            Forget(serviceName);
            log?.Invoke(
                $"Service '{serviceName}' keeps the startup type this run configured.");
            return;
        }

        var scMode = ScStartMode(marker);
        // An original of Disabled needs no sc.exe call; dropping the marker is enough.
        if (marker.OriginalStart != StartDisabled)
        {
            var result = await RunSc(
                $"config \"{serviceName}\" start= {scMode}",
                cancellationToken).ConfigureAwait(false);

            // A service that vanished counts as released; any other non-zero exit keeps the marker
            // so a later run can retry.
            if (!IsServiceGone(result.ExitCode) && result.ExitCode != 0)
            {
                throw new InvalidOperationException(
                    $"Setup could not restore the startup type of the service '{serviceName}': {Describe(result)} " +
                    $"Run: sc config \"{serviceName}\" start= {scMode}");
            }
        }

        // The marker is removed only after the startup type is restored, so a failure leaves the
        // record for a later run.
        Forget(serviceName);
        log?.Invoke($"Service '{serviceName}' startup type restored ({scMode}).");
    }

    /// <summary>
    /// Restores the startup type of every service this run disabled, using
    /// the startup type each one had when setup took control of it. Restores
    /// nothing belonging to a run this process did not perform.
    /// </summary>
    public static async Task SettleOwnRunAsync(Action<string>? log)
    {
        string[] held;
        lock (Sync)
        {
            // A snapshot is taken because ReleaseAsync removes names from the set while the loop
            // runs.
            held = HeldByThisRun.ToArray();
        }

        foreach (var serviceName in held)
        {
            try
            {
                // A null path is passed because every name here is held by this run, so the path
                // check is skipped; an incomplete deployment still blocks the restore.
                await ReleaseAsync(serviceName, null!, log, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                log?.Invoke($"Could not restore the startup type of service '{serviceName}': {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Services this run disabled whose program files are incomplete, or an
    /// empty list. Used after a failed or cancelled run to show the hold
    /// explicitly instead of only in the log.
    /// </summary>
    public static IReadOnlyList<HeldService> HeldIncomplete()
    {
        string[] held;
        lock (Sync)
        {
            held = HeldByThisRun.ToArray();
        }

        var heldIncomplete = new List<HeldService>();
        foreach (var serviceName in held)
        {
            // FindIncomplete rereads the registry, so a service whose deployment has finished
            // since is left out.
            var incomplete = FindIncomplete(serviceName);
            if (incomplete is not null)
            {
                heldIncomplete.Add(incomplete);
            }
        }

        return heldIncomplete;
    }

    /// <summary>
    /// Returns the held state of a single service: its name and the program
    /// folder it is deploying, or null when it has no Deploying marker or its
    /// program is not in that folder. Reports a service no matter whether this
    /// setup run disabled it, so a hold from an interrupted earlier run is
    /// reported too.
    /// </summary>
    public static HeldService? FindIncomplete(string serviceName)
    {
        if (!IsUsableName(serviceName))
        {
            return null;
        }

        try
        {
            var marker = Registry.ReadMarker(serviceName);
            if (marker is null)
            {
                return null;
            }

            var service = Registry.ReadService(serviceName);
            return IsLiveIncomplete(marker, service) ? new(serviceName, marker.DeployPath) : null;
        }
        catch
        {
            // Permissions or registry access failures must not take a status
            // screen down; the hold stays unreported instead.
            return null;
        }
    }

    /// <summary>
    /// A service counts as incomplete only while its marker is Deploying and its program lies
    /// inside the deploy folder; a service moved elsewhere is not held.
    /// </summary>
    private static bool IsLiveIncomplete(Marker marker, ServiceRecord? service) =>
        marker.State == DeployState.Deploying &&
        ResolveServiceNamesTask.IsUnderPath(ExecutableOf(service), marker.DeployPath);

    private static string? ExecutableOf(ServiceRecord? service) =>
        service is null
            ? null
            : ResolveServiceNamesTask.ExtractExecutablePath(service.ImagePath);

    /// <summary>Wording of the hold message for a held service.</summary>
    public static string Describe(HeldService held) =>
        $"The program files in \"{held.ProgramFolder}\" are incomplete. " +
        $"The service '{held.ServiceName}' is disabled. Run setup again.";

    private static void Forget(string serviceName)
    {
        Registry.DeleteMarker(serviceName);
        lock (Sync)
        {
            HeldByThisRun.Remove(serviceName);
        }
    }

    /// <summary>
    /// Names containing '{' are treated as unusable and skipped by every public entry point.
    /// </summary>
    private static bool IsUsableName(string? serviceName) =>
        !string.IsNullOrWhiteSpace(serviceName) && serviceName.IndexOf('{') < 0;

    private static bool IsManagedStartType(int start) =>
        start == StartAutomatic || start == StartManual || start == StartDisabled;

    private static bool IsServiceGone(int exitCode) =>
        exitCode is ErrorServiceDoesNotExist or ErrorServiceMarkedForDelete;

    /// <summary>
    /// Maps a Start value to an sc.exe start= word, for example Start 2 with delayed autostart
    /// gives "delayed-auto" and Start 3 gives "demand". Other values give "disabled".
    /// </summary>
    internal static string ScStartMode(Marker marker) =>
        marker.OriginalStart switch
        {
            StartAutomatic => marker.OriginalDelayedAutostart ? "delayed-auto" : "auto",
            StartManual => "demand",
            _ => "disabled",
        };

    private static string Describe(ProcessRunner.Result result)
    {
        var output = (result.StandardOutput + " " + result.StandardError).Trim();
        // Multi-line sc.exe output is joined on one line so it fits in an exception message.
        output = string.Join(" ", output.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()));
        return string.IsNullOrEmpty(output) ? $"sc.exe exit code {result.ExitCode}." : output;
    }

    private static Task<ProcessRunner.Result> DefaultRunSc(string arguments, CancellationToken cancellationToken) =>
        ProcessRunner.ExecuteAsync("sc.exe", arguments, cancellationToken: cancellationToken);

    /// <summary>
    /// Resets shared state between tests. Also restores default registry
    /// access and sc.exe execution in case a test replaced them.
    /// </summary>
    internal static void ResetForTests()
    {
        lock (Sync)
        {
            HeldByThisRun.Clear();
        }

        Registry = new WindowsServiceRegistry();
        RunSc = DefaultRunSc;
    }

    /// <summary>
    /// One held service in the shape status screens need to say which folder
    /// it is deploying.
    /// </summary>
    public sealed record HeldService(string ServiceName, string ProgramFolder);

    internal sealed record ServiceRecord(string? ImagePath, int Start, bool DelayedAutostart);

    internal sealed record Marker(int OriginalStart, bool OriginalDelayedAutostart, DeployState State, string DeployPath);

    internal interface IServiceRegistry
    {
        ServiceRecord? ReadService(string serviceName);

        Marker? ReadMarker(string serviceName);

        void WriteMarker(string serviceName, Marker marker);

        void DeleteMarker(string serviceName);
    }

    private sealed class WindowsServiceRegistry : IServiceRegistry
    {
        private const string ServicesRoot = @"SYSTEM\CurrentControlSet\Services\";

        public ServiceRecord? ReadService(string serviceName)
        {
            using var baseKey = OpenKey(ServicesRoot + serviceName, writable: false);
            // A missing Start value is read as -1, which is not a managed start type, so such a
            // service is left alone.
            return baseKey is null
                ? null
                : new ServiceRecord(
                    baseKey.GetValue("ImagePath") as string,
                    baseKey.GetValue("Start") is int start ? start : -1,
                    baseKey.GetValue("DelayedAutostart") is int delayed && delayed == 1);
        }

        public Marker? ReadMarker(string serviceName)
        {
            using var markerKey = OpenKey(ServicesRoot + serviceName + @"\" + MarkerSubKey, writable: false);
            if (markerKey is null)
            {
                return null;
            }

            // A marker with a missing or unmanaged OriginalStart is treated as absent, so an
            // unknown value is never written back as a startup type.
            if (markerKey.GetValue(OriginalStartValue) is not int start || !IsManagedStartType(start))
            {
                return null;
            }

            // Enum.TryParse also accepts numeric strings, so IsDefined rejects numbers outside the
            // three states.
            if (!Enum.TryParse<DeployState>(markerKey.GetValue(StateValue) as string, true, out var state) ||
                !Enum.IsDefined(typeof(DeployState), state))
            {
                return null;
            }

            return new(
                start,
                markerKey.GetValue(OriginalDelayedAutostartValue) is int delayed && delayed == 1,
                state,
                markerKey.GetValue(DeployPathValue) as string ?? string.Empty);
        }

        [SuppressMessage("Security", "CA1416:Validate platform compatibility", Justification = "Runs on Windows only, the setup host.")]
        public void WriteMarker(string serviceName, Marker marker)
        {
            // The marker is never created for a service whose key is missing; the write fails
            // instead.
            using var baseKey = OpenKey(ServicesRoot + serviceName, writable: true)
                ?? throw new InvalidOperationException($"The registry key of the service '{serviceName}' does not exist.");
            using var markerKey = baseKey.CreateSubKey(MarkerSubKey, writable: true);
            markerKey.SetValue(OriginalStartValue, marker.OriginalStart, RegistryValueKind.DWord);
            markerKey.SetValue(OriginalDelayedAutostartValue, marker.OriginalDelayedAutostart ? 1 : 0, RegistryValueKind.DWord);
            markerKey.SetValue(StateValue, marker.State.ToString(), RegistryValueKind.String);
            markerKey.SetValue(DeployPathValue, marker.DeployPath ?? string.Empty, RegistryValueKind.String);
        }

        public void DeleteMarker(string serviceName)
        {
            using var baseKey = OpenKey(ServicesRoot + serviceName, writable: true);
            baseKey?.DeleteSubKeyTree(MarkerSubKey, throwOnMissingSubKey: false);
        }

        [SuppressMessage("Security", "CA1416:Validate platform compatibility", Justification = "Runs on Windows only, the setup host.")]
        private static RegistryKey? OpenKey(string path, bool writable)
        {
            // The 64-bit view is opened so a 32-bit process reads the real Services key, not a
            // redirected one.
            using var machineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            return machineKey.OpenSubKey(path, writable);
        }

        private const string OriginalStartValue = "OriginalStart";
        private const string OriginalDelayedAutostartValue = "OriginalDelayedAutostart";
        private const string StateValue = "State";
        private const string DeployPathValue = "DeployPath";
    }
}
