/*
 * Shows the Hub and API Windows services of one installation and lets the user start, stop,
 * restart or rename them, or open their install folders. The constructor paints static labels from
 * the installation data, follows the shell's shared status monitor while the page is loaded, and
 * starts a one-time status query. Monitor ticks, that first query and the per-action refreshes all
 * go through ApplySnapshot, which sets the state dot, the labels and which buttons are enabled. A
 * busy flag for each side blocks overlapping actions on that side and keeps its buttons disabled.
 * A counter lets concurrent start/stop/restart operations on both sides share one acquired write
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Obdenix.Configurator.Services;
using Obdenix.Configurator.Windows;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Shared.Services;
using Obdenix.HUB.Setup.Tasks;
using ZalveLix.Tasks.Services;
using ZalveLix.Tasks.Tasks.Services;

namespace Obdenix.Configurator.Pages
{
    public partial class ServicesPage : Page
    {
        /// <summary>
        /// Dot fills picked by ApplySnapshot: one for running, one for the exact state text
        /// "Stopped", and the neutral one for every other state, for no snapshot and while a
        /// working label is shown.
        /// </summary>
        private static readonly Brush RunningBrush = new SolidColorBrush(Color.FromRgb(26, 138, 74));
        private static readonly Brush StoppedBrush = new SolidColorBrush(Color.FromRgb(231, 76, 60));
        private static readonly Brush NeutralBrush = new SolidColorBrush(Color.FromRgb(158, 158, 158));

        /// <summary>
        /// Supplies the shared status monitor, owns every dialog and is asked to ReloadSelection
        /// after a successful rename.
        /// </summary>
        private readonly MainWindow _shell;
        /// <summary>
        /// Null only when there is no installation; the constructor then returns early, and the
        /// card handlers dereference it with the null-forgiving operator.
        /// </summary>
        private readonly InstallationVm? _installation;

        // Per-side lock: a start/stop/restart or rename runs against one service.
        private bool _hubBusy;
        /// <summary>
        /// ApplySnapshot reads these flags, so a monitor tick during an action keeps that side's
        /// buttons disabled.
        /// </summary>
        private bool _apiBusy;

        // The shared write lock is held while any start/stop/restart on this page runs.
        private int _operationsRunning;
        /// <summary>
        /// _operationsRunning counts in-flight start/stop/restart calls across both sides: the
        /// first acquires the lock and the last releases it. E.g. a Hub restart with an API stop
        /// overlapping it takes the count 0→1→2, acquires once, and releases when the count is back
        /// to 0. Renames do not use the counter or the lock.
        /// </summary>
        private IDisposable? _writeLock;

        public ServicesPage(MainWindow shell, InstallationVm? installation)
        {
            InitializeComponent();
            _shell = shell;
            _installation = installation;

            // With no installation, only the notice stays visible, and the constructor neither
            // subscribes to the monitor nor queries status.
            if (_installation == null)
            {
                NoInstallationText.Visibility = Visibility.Visible;
                CardsGrid.Visibility = Visibility.Collapsed;
                FlowDrainNote.Visibility = Visibility.Collapsed;
                return;
            }

            // 1. Paint every label from the installation data immediately, so the page is never
            //    blank while the status is unknown.
            FillStaticInfo(_installation.Hub, HubServiceNameText, HubVersionText, HubPathText,
                           HubStateText, HubStartupText);
            FillStaticInfo(_installation.Api, ApiServiceNameText, ApiVersionText, ApiPathText,
                           ApiStateText, ApiStartupText);

            // A side only offers renaming when there is a service to rename.
            HubRenameLink.Visibility = _installation.Hub?.ServiceName != null
                ? Visibility.Visible : Visibility.Collapsed;
            ApiRenameLink.Visibility = _installation.Api?.ServiceName != null
                ? Visibility.Visible : Visibility.Collapsed;

            // Without a Hub side the Hub Flow note does not apply.
            if (_installation.Hub == null)
            {
                FlowDrainNote.Visibility = Visibility.Collapsed;
            }

            // 2. Follow the one shared monitor while this page is shown; the shell owns it.
            Loaded += (_, _) => _shell.Monitor.Updated += OnMonitorUpdated;
            // Subscribing on Loaded and detaching on Unloaded means the shell's monitor stops
            // referencing and calling into the page while it is not shown; a page that is loaded
            // again subscribes again.
            Unloaded += (_, _) => _shell.Monitor.Updated -= OnMonitorUpdated;

            // 3. Best-effort initial state; never fatal.
            _ = SeedLiveStateAsync();
        }

        // ------------------------------------------------------------------ status

        private async Task SeedLiveStateAsync()
        {
            // The constructor only starts this after its null check, so _installation is set here.
            InstalledSide? hub = _installation!.Hub;
            InstalledSide? api = _installation.Api;

            try
            {
                // Query both sides off the UI thread.
                (ServiceStatusSnapshot? hubSnap, ServiceStatusSnapshot? apiSnap) = await Task.Run(() =>
                {
                    // A side without a service name gets a null snapshot, which ApplySnapshot
                    // shows as a neutral dot, dashes and no enabled buttons.
                    ServiceStatusSnapshot? h = hub?.ServiceName != null
                        ? ServiceStatusMonitor.Query(hub.ServiceName) : null;
                    ServiceStatusSnapshot? a = api?.ServiceName != null
                        ? ServiceStatusMonitor.Query(api.ServiceName) : null;
                    return (h, a);
                });

                // This runs back on the UI thread after the await, and the busy flags are read
                // now, so an action started in the meantime keeps its buttons disabled.
                ApplySnapshot(hubSnap, _hubBusy, HubStateDot, HubStateText,
                              HubStartupText, HubStartButton, HubStopButton, HubRestartButton);
                ApplySnapshot(apiSnap, _apiBusy, ApiStateDot, ApiStateText,
                              ApiStartupText, ApiStartButton, ApiStopButton, ApiRestartButton);
            }
            catch (Exception ex)
            {
                // Still whatever FillStaticInfo/XAML left - never fatal.
                LogService.LogWarning($"Initial service status seed failed: {ex.Message}");
            }
        }

        /// <summary>Paints the labels that do not depend on the live Windows state.</summary>
        private static void FillStaticInfo(InstalledSide? side, TextBlock serviceText,
                                           TextBlock versionText, TextBlock pathText,
                                           TextBlock stateText, TextBlock startupText)
        {
            // A side that is not part of the installation gets dashes on every label.
            if (side == null)
            {
                serviceText.Text = "Not part of this installation";
                versionText.Text = "-";
                pathText.Text = "-";
                stateText.Text = "-";
                startupText.Text = "-";
                return;
            }

            // IIS-era Hub/API is a folder with no Windows service.
            serviceText.Text = side.ServiceName
                ?? (side.IsIisEra ? "IIS-era folder, no Windows service" : "Not installed as a service");
            versionText.Text = string.IsNullOrWhiteSpace(side.ProductVersion)
                ? "Unknown" : side.ProductVersion;
            pathText.Text = side.InstallPath;
            // The tooltip repeats the path, so the full path can be read on hover.
            pathText.ToolTip = side.InstallPath;

            // Only sides without a service get dashes here; the state and startup labels of
            // service sides are left to ApplySnapshot once a snapshot arrives.
            if (side.ServiceName == null)
            {
                stateText.Text = "-";
                startupText.Text = "-";
            }
        }

        /// <summary>Monitor callback; marshalled to the UI thread.</summary>
        private void OnMonitorUpdated(List<ServiceStatusSnapshot> snapshots)
        {
            // BeginInvoke queues the UI update instead of blocking the monitor's thread; the busy
            // flags are read when the queued action runs, not when the tick fired.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ApplySnapshot(FindFor(_installation?.Hub, snapshots), _hubBusy,
                              HubStateDot, HubStateText, HubStartupText,
                              HubStartButton, HubStopButton, HubRestartButton);
                ApplySnapshot(FindFor(_installation?.Api, snapshots), _apiBusy,
                              ApiStateDot, ApiStateText, ApiStartupText,
                              ApiStartButton, ApiStopButton, ApiRestartButton);
            }));
        }

        private static ServiceStatusSnapshot? FindFor(InstalledSide? side,
                                                       List<ServiceStatusSnapshot> snapshots)
        {
            if (side?.ServiceName == null) return null;
            // The service name match ignores case; a name missing from the monitor's list yields
            // null, which ApplySnapshot shows as unknown.
            return snapshots.FirstOrDefault(s =>
                string.Equals(s.ServiceName, side.ServiceName, StringComparison.OrdinalIgnoreCase));
        }

        private void ApplySnapshot(ServiceStatusSnapshot? snapshot, bool sideBusy,
                                   Ellipse dot, TextBlock stateText, TextBlock startupText,
                                   Button start, Button stop, Button restart)
        {
            // A null snapshot means no service or no data, so the side is shown as unknown with
            // all three buttons off.
            if (snapshot == null)
            {
                dot.Fill = NeutralBrush;
                stateText.Text = "-";
                startupText.Text = "-";
                start.IsEnabled = stop.IsEnabled = restart.IsEnabled = false;
                return;
            }

            // Only the exact text "Stopped" gets the stopped fill, so pending or other states stay
            // neutral.
            if (snapshot.IsRunning)
                dot.Fill = RunningBrush;
            else if (snapshot.StateText == "Stopped")
                dot.Fill = StoppedBrush;
            else
                dot.Fill = NeutralBrush;

            stateText.Text = snapshot.StateText;
            // A null or empty startup type shows as a dash.
            startupText.Text = snapshot.StartupTypeText is { Length: > 0 } s ? s : "-";

            // Buttons need an existing service and an idle side; Start is offered only when not
            // running, and Stop and Restart only when running. E.g. exists, idle, running: Start
            // off, Stop and Restart on.
            bool enabled = snapshot.Exists && !sideBusy;
            start.IsEnabled = enabled && !snapshot.IsRunning;
            stop.IsEnabled = enabled && snapshot.IsRunning;
            restart.IsEnabled = enabled && snapshot.IsRunning;
        }

        // ------------------------------------------------------------------ side actions

        private void HubPath_Click(object sender, MouseButtonEventArgs e) =>
            OpenFolder(_installation?.Hub?.InstallPath);

        private void ApiPath_Click(object sender, MouseButtonEventArgs e) =>
            OpenFolder(_installation?.Api?.InstallPath);

        private static void OpenFolder(string? path)
        {
            // Empty paths and folders that no longer exist are ignored without a message; the path
            // is quoted so spaces stay in one explorer argument.
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path)) return;
            try
            {
                Process.Start(new ProcessStartInfo { FileName = "explorer.exe", Arguments = $"\"{path}\"", UseShellExecute = true });
            }
            catch (Exception ex) { LogService.LogWarning($"Could not open '{path}': {ex.Message}"); }
        }

        /// <summary>
        /// The stop/start flags pick the action: start only, stop only, or both for restart, which
        /// RunAsync runs stop-then-start. The returned task is discarded, so RunAsync reports its
        /// own failures.
        /// </summary>
        private void HubStart_Click(object sender, RoutedEventArgs e) => _ = RunAsync(_installation!.Hub, stop: false, start: true, isHub: true);
        private void HubStop_Click(object sender, RoutedEventArgs e) => _ = RunAsync(_installation!.Hub, stop: true, start: false, isHub: true);
        private void HubRestart_Click(object sender, RoutedEventArgs e) => _ = RunAsync(_installation!.Hub, stop: true, start: true, isHub: true);

        private void ApiStart_Click(object sender, RoutedEventArgs e) => _ = RunAsync(_installation!.Api, stop: false, start: true, isHub: false);
        private void ApiStop_Click(object sender, RoutedEventArgs e) => _ = RunAsync(_installation!.Api, stop: true, start: false, isHub: false);
        private void ApiRestart_Click(object sender, RoutedEventArgs e) => _ = RunAsync(_installation!.Api, stop: true, start: true, isHub: false);

        // ------------------------------------------------------------------ rename

        private void HubRename_Click(object sender, RoutedEventArgs e) =>
            _ = RenameAsync(_installation!.Hub!, "Obdenix.HUB.exe", "Obdenix Hub", isHub: true);

        /// <summary>
        /// Each side gives the dialog and the renamer its own executable name and product title.
        /// </summary>
        private void ApiRename_Click(object sender, RoutedEventArgs e) =>
            _ = RenameAsync(_installation!.Api!, "Obdenix.HUB.Public.Api.exe", "Obdenix Hub API", isHub: false);

        private async Task RenameAsync(InstalledSide side, string exeName, string productTitle, bool isHub)
        {
            // Refuses while the side is busy or has no service name; the rename link is only shown
            // for sides with a service name.
            if (isHub ? _hubBusy : _apiBusy) return;
            if (side.ServiceName == null) return;

            var dialog = new RenameServiceDialog(_shell, productTitle, side.ServiceName, side.InstallPath, exeName)
            {
                Owner = _shell
            };
            // Cancelling returns before the side is marked busy, so nothing needs undoing.
            if (dialog.ShowDialog() != true) return;

            SetSideBusy(isHub, busy: true);
            ShowSideWorking(isHub, "Renaming…");

            // Each rename step is shown on the side's state label.
            var progress = new Progress<string>(step => ShowSideWorking(isHub, $"{step}..."));

            try
            {
                // The other side's install path goes to the renamer as pairedPath, and is null
                // when that side is absent.
                string? pairedPath = isHub ? _installation!.Api?.InstallPath : _installation!.Hub?.InstallPath;

                // The renamer runs on a worker thread; Progress<string> was created on the UI
                // thread, so each step report is posted back there to update the label.
                RenameResult result = await Task.Run(() => ServiceRenamer.RenameAsync(
                    side, exeName, dialog.NewName, pairedPath, progress));

                if (result.Success)
                {
                    // Warnings become the dialog's detail, one per line; with no warnings there is
                    // no detail.
                    string? detail = result.Warnings.Count > 0 ? string.Join("\n", result.Warnings) : null;
                    MessageDialog.Notify(_shell, "Service renamed",
                        $"The service is now called '{dialog.NewName}'. Update anything that referred to the old name.",
                        MessageSeverity.Success, detail);

                    // The in-memory side takes the new name before the refresh below, so
                    // RefreshSideAsync queries the service under its new name.
                    side.ServiceName = dialog.NewName;
                    _shell.ReloadSelection();
                }
                else
                {
                    MessageDialog.Notify(_shell, "The rename failed", result.Error,
                        MessageSeverity.Error, $"Log file: {LogService.LogFilePath}");
                }

                // Refresh while still holding the lock, so a monitor callback from a race
                // cannot clear _busy and re-enable buttons before this query lands.
                await RefreshSideAsync(side, isHub);
            }
            catch (Exception ex)
            {
                LogService.LogError($"Renaming '{side.ServiceName}' failed", ex);
                MessageDialog.Notify(_shell, "The rename failed", ex.Message,
                    MessageSeverity.Error, $"Log file: {LogService.LogFilePath}");
            }
            finally
            {
                // Clearing the flag does not re-enable buttons; the refresh above ran while the
                // side was still busy, so the next monitor update or refresh turns them back on.
                SetSideBusy(isHub, busy: false);
            }
        }

        private async Task RunAsync(InstalledSide? side, bool stop, bool start, bool isHub)
        {
            if (isHub ? _hubBusy : _apiBusy) return;
            if (side?.ServiceName == null) return;

            // Restart and stop briefly break the whole environment on a Hub, because the Hub
            // stops every Hub Flow for the restart. Starting removes nothing and stays quiet.
            if (stop && isHub)
            {
                // Only a Hub stop or restart asks first; declining returns before any flag or lock
                // is touched.
                bool confirmed = MessageDialog.Confirm(_shell,
                    start ? "Restart the Obdenix Hub?" : "Stop the Obdenix Hub?",
                    "Every running Hub Flow is stopped first, so this takes a moment. Boxes, the "
                    + "Designer and open browser windows cannot reach the Hub "
                    + (start ? "until it is running again." : "while it is stopped."),
                    MessageSeverity.Warning);
                if (!confirmed) return;
            }

            // Start refuses a Disabled service.
            SetSideBusy(isHub, busy: true);
            // The side is already marked busy for this pre-check, so a second click is refused. If
            // the query fails, the flag is cleared, a refresh is queued and the exception goes to
            // the discarded task.
            ServiceStatusSnapshot st;
            try
            {
                st = await Task.Run(() => ServiceStatusMonitor.Query(side.ServiceName));
            }
            catch
            {
                SetSideBusy(isHub, busy: false);
                _ = RefreshSideAsync(side, isHub);
                throw;
            }
            // Only a pure start is checked against Disabled; a restart goes ahead, so its stop
            // still runs.
            if (start && !stop && st.IsDisabled)
            {
                // A service held back by the start guard is explained instead of suggesting the manual fix.
                ServiceStartGuard.HeldService? held = ServiceStartGuard.FindIncomplete(side.ServiceName);
                // If the start guard reports the service as held back, its description replaces
                // the generic advice to change the startup type.
                MessageDialog.Notify(_shell, "Service is disabled",
                    held != null
                        ? ServiceStartGuard.Describe(held)
                        : $"'{side.ServiceName}' is set to Disabled and cannot be started. "
                          + "Set its startup type to Automatic (Delayed Start) in the Windows "
                          + "Services app first.",
                    MessageSeverity.Info);
                // Every early exit after the side was marked busy clears the flag and queues a
                // refresh, so the buttons return to match the real state.
                SetSideBusy(isHub, busy: false);
                _ = RefreshSideAsync(side, isHub);
                return;
            }

            // Ownership: service actions are writes and take the shared write lock.
            if (_operationsRunning == 0)
            {
                // A null lock means another holder has it: the action is abandoned with a notice,
                // and the counter is not incremented, so the finally block's release is never
                // reached.
                _writeLock = WriteLock.TryAcquire();
                if (_writeLock == null)
                {
                    MessageDialog.Notify(_shell, "Another change is in progress",
                        "A configuration change is currently being applied, possibly from another "
                        + "session. Try again in a moment.", MessageSeverity.Info);
                    SetSideBusy(isHub, busy: false);
                    _ = RefreshSideAsync(side, isHub);
                    return;
                }
            }
            _operationsRunning++;

            SetSideBusy(isHub, busy: true);
            ShowSideWorking(isHub, stop && start ? "Restarting…" : stop ? "Stopping…" : "Starting…");

            try
            {
                // SCM calls block (StopService waits for a status transition); keep them off the UI thread.
                await Task.Run(async () =>
                {
                    // Both tasks share one context. A restart stops first and then starts,
                    // allowing up to 90 seconds to stop and 60 to start.
                    var context = new TaskContext();

                    if (stop)
                    {
                        var stopTask = new StopServiceTask
                        {
                            ServiceName = side.ServiceName!,
                            TimeoutSeconds = 90
                        };
                        await stopTask.ExecuteAsync(context);
                    }
                    if (start)
                    {
                        var startTask = new StartServiceTask
                        {
                            ServiceName = side.ServiceName!,
                            TimeoutSeconds = 60
                        };
                        await startTask.ExecuteAsync(context);
                    }
                });

                // A fresh query decides the warning. A pure stop warns if the service is still
                // running; any start, including a restart, warns if it is not running.
                ServiceStatusSnapshot final = await Task.Run(() => ServiceStatusMonitor.Query(side.ServiceName));
                if (stop && !start && final.IsRunning)
                {
                    MessageDialog.Notify(_shell, "Service did not stop",
                        $"'{side.ServiceName}' is still running."
                        + (isHub ? " It may still be stopping Hub Flows.": "") +
                        " Check the status again in a moment.",
                        MessageSeverity.Warning);
                }
                else if (start && !final.IsRunning)
                {
                    MessageDialog.Notify(_shell, "Service did not start",
                        $"'{side.ServiceName}' did not reach the Running state.", MessageSeverity.Warning,
                        "Check the Windows Event Log (Application) for the service's own error.");
                }
            }
            catch (Exception ex)
            {
                LogService.LogError($"Service action failed for '{side.ServiceName}'", ex);
                MessageDialog.Notify(_shell, "The action failed", ex.Message,
                                     MessageSeverity.Error, $"Log file: {LogService.LogFilePath}");
            }
            finally
            {
                SetSideBusy(isHub, busy: false);
                // The last operation to finish disposes the write lock that the first one
                // acquired. The busy flag is cleared first and the refresh is queued afterwards,
                // so the refresh sees the side as idle.
                _operationsRunning--;
                if (_operationsRunning == 0)
                {
                    _writeLock!.Dispose();
                    _writeLock = null;
                }
                _ = RefreshSideAsync(side, isHub);   // nudge the monitor now, on top of its next tick
            }
        }

        /// <summary>Shows "Starting..." / "Stopping..." on the affected side while the SCM works.</summary>
        private void ShowSideWorking(bool isHub, string text)
        {
            // Renames also use this, passing each progress step as the text.
            if (isHub)
            {
                HubStateDot.Fill = NeutralBrush;
                HubStateText.Text = text;
            }
            else
            {
                ApiStateDot.Fill = NeutralBrush;
                ApiStateText.Text = text;
            }
        }

        /// <summary>
        /// Queries one side and applies the result with that side's current busy flag. Failures are
        /// only logged, so callers can discard the task; each caller passes a side that has a
        /// service name.
        /// </summary>
        private async Task RefreshSideAsync(InstalledSide side, bool isHub)
        {
            try
            {
                ServiceStatusSnapshot snap = await Task.Run(() => ServiceStatusMonitor.Query(side.ServiceName!));
                if (isHub)
                    ApplySnapshot(snap, _hubBusy, HubStateDot, HubStateText, HubStartupText,
                                  HubStartButton, HubStopButton, HubRestartButton);
                else
                    ApplySnapshot(snap, _apiBusy, ApiStateDot, ApiStateText, ApiStartupText,
                                  ApiStartButton, ApiStopButton, ApiRestartButton);
            }
            catch (Exception ex)
            {
                LogService.LogWarning($"Status refresh failed for '{side.ServiceName}': {ex.Message}");
            }
        }

        private void SetSideBusy(bool isHub, bool busy)
        {
            if (isHub)
            {
                _hubBusy = busy;
                // Disabling all three buttons at once blocks further clicks right away, before any
                // await yields.
                if (busy) HubStartButton.IsEnabled = HubStopButton.IsEnabled = HubRestartButton.IsEnabled = false;
            }
            else
            {
                _apiBusy = busy;
                if (busy) ApiStartButton.IsEnabled = ApiStopButton.IsEnabled = ApiRestartButton.IsEnabled = false;
            }
            // Re-enabling on !busy is handled by RefreshSideAsync/ApplySnapshot, which knows the real state.
        }
    }
}
