using ZalveLix.Tasks;
using ZalveLix.Tasks.Builders;
using ZalveLix.Tasks.Models;
using Obdenix.HUB.Setup.Models;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Windows;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Obdenix.HUB.Setup.Pages;

public partial class SetupProgressPage : Page
{
    /// <summary>
    /// Shared by the backup, the pipeline run and the cancel button. It is never disposed, because
    /// the page ends by navigating away.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    // Back-reference kept so the cancel handler can stop the real installation
    // (the pipeline's own CancellationToken), not just our wait on it.
    private SetupBuilder _pipeline;

    // Live per-step progress; null when no model could be built (the bar then
    // stays at 0 until the pipeline completes). Values are 0..100.
    private InstallProgressModel _progressModel;
    private double _shownPercent;
    private double _targetPercent;

    // Eases the shown value towards the target every timer tick — so the bar
    // keeps filling smoothly between step boundaries.
    private const int TickMs = 100;
    /// <summary>
    /// Example: at shown 40 and target 80, the first tick moves to 50 and the next to 57.5, so each
    /// move shrinks as the bar nears its target.
    /// </summary>
    private const double EaseFraction = 0.25;    // fraction of the remaining gap closed per tick
    /// <summary>
    /// Keeps the final approach from stalling, so a gap under 1.6 points still closes in a few
    /// ticks instead of creeping asymptotically.
    /// </summary>
    private const double MinStepPerTick = 0.4;   // percent; minimum forward crawl while behind target
    private DispatcherTimer _creepTimer;
    /// <summary>
    /// -1 means no step has started, so the first report is always treated as a step change and no
    /// duration is recorded for it.
    /// </summary>
    private int _currentStep = -1;
    private readonly Stopwatch _stepClock = new();

    /// <summary>
    /// Makes the cancel button act once; later clicks are ignored.
    /// </summary>
    private bool _cancelling;
    /// <summary>
    /// Set once a result page has been navigated to. ShowFailed and ShowCancelled then do nothing,
    /// and late progress posts are dropped.
    /// </summary>
    private bool _ended;
    private string _failureMessage;

    public SetupProgressPage()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// An async void event handler: every exception is caught here, since one that escaped would
    /// surface on the dispatcher.
    /// </summary>
    private async void Page_Loaded(object sender, RoutedEventArgs e)
    {
        // Ask before an existing installation gets overwritten.
        if (!ConfirmDestructiveUpdate())
        {
            // A declined confirmation returns to the previous page with nothing changed and the
            // install flag still unset.
            this.NavigationService?.GoBack();
            return;
        }
        // Blocks listener start (and peer-driven restart) until this page is left.
        App.InstallInProgress = true;
        try
        {
            await RunInstallAsync().ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            LogService.Log("Setup cancelled by user.");
            ShowCancelled();
        }
        catch (Exception ex)
        {
            LogService.LogError("Setup failed.", ex);
            // A failure message already reported by the pipeline takes priority over the exception
            // text.
            ShowFailed(_failureMessage ?? $"Setup failed: {ex.Message}");
        }
        finally
        {
            // Cleared on every exit path, including cancel and failure, so the listener is never
            // left blocked.
            App.InstallInProgress = false;
        }
    }

    // --------------------------------------------------------------
    // Confirmation for destructive updates
    // --------------------------------------------------------------

    /// <summary>
    /// Updating an existing installation replaces the files and restarts the
    /// Windows services of the live installation, so an explicit confirmation
    /// is required when an existing Obdenix Hub or Public API installation
    /// would be overwritten. Fresh installs are unaffected.
    /// </summary>
    private bool ConfirmDestructiveUpdate()
    {
        // Counts as an update only when something already installed would actually be changed, not
        // merely when it is detected.
        bool hubUpdate = App.State.IsHubAlreadyInstalled &&
                         (App.State.InstallObdenixHub || App.State.ConfigureHubService || App.State.ConfigureDatabase);
        bool apiUpdate = App.State.IsApiAlreadyInstalled &&
                         (App.State.InstallObdenixHubApi || App.State.ConfigureApiService || App.State.ReconfigureApiDb);

        if (!hubUpdate && !apiUpdate)
        {
            return true; // nothing already installed gets touched
        }

        string subject = hubUpdate && apiUpdate
            ? "Obdenix Hub and the Public API"
            : hubUpdate ? "the Obdenix Hub" : "the Public API";

        return ConfirmDialog.Confirm(
            Window.GetWindow(this),
            "Update existing installation?",
            $"An existing installation of {subject} will be updated: the Windows service(s) will be stopped and the program files replaced.\n\nThis changes the live installation. Continue?");
    }

    // --------------------------------------------------------------
    // Setup pipeline
    // --------------------------------------------------------------

    private async Task RunInstallAsync()
    {
        // Validate the plan before touching the system.
        var errors = InstallInfoValidator.Validate(App.State.ToPlan());
        if (errors.Count > 0)
        {
            ShowFailed(string.Join("\n", errors));
            // Validation errors go to the failure page before any backup or system change, one
            // error per line.
            return;
        }

        // Updating an existing installation overwrites its files — so back the
        // database up first. No-op for fresh installs and whenever no backup is
        // wanted; declining a failed backup cancels the setup so binaries are
        // never touched unprotected.
        bool proceed = await BackupDatabaseIfUpdatingAsync().ConfigureAwait(true);
        if (!proceed)
        {
            // The user declined to continue after a failed backup, so nothing has been installed
            // yet.
            ShowCancelled();
            return;
        }

        MessageText.Text = "Preparing installation...";
        // Stored before the run so CancelButton_Click and ServicePortWasBlocked can reach the
        // pipeline.
        _pipeline = InstallRunner.BuildPipeline();
        _progressModel = InstallProgressModel.FromPipeline(_pipeline);

        // Eases the shown value towards the target every tick (no step-boundary
        // jumps); while a long task holds a step open, the target keeps creeping.
        StartCreepTimer();

        // A cancel during the backup or its prompt stops here, before any install step runs. It
        // reaches Page_Loaded as OperationCanceledException.
        _cts.Token.ThrowIfCancellationRequested();

        var progress = new Progress<SetupProgress>(ApplyProgress);

        // The pipeline runs off the UI thread so file work and polling don't
        // freeze the window. Updates flow back on the Progress<T> context
        // (SynchronizationContext captured here = UI thread). A task failure
        // inside the pipeline arrives here as a failed SetupProgress.
        await Task.Run(() => InstallRunner.ExecutePipelineAsync(_pipeline, progress, _cts.Token))
                  .ConfigureAwait(true);

        StopCreepTimer();
        // ShowFailed sets _ended, so the check below returns and skips the navigation to the
        // finished page.
        if (_failureMessage != null)
        {
            // A failure reported by the pipeline ends on the failure page.
            ShowFailed(_failureMessage);
        }
        if (_ended)
        {
            return; // already navigated away
        }

        this.NavigationService?.Navigate(WizardNavigator.AfterSetupProgress());
    }

    /// <summary>
    /// Backs up the existing database before a destructive update, when the
    /// user asked for it and the configured database actually exists. A failed
    /// backup asks the user before the update continues — declining cancels
    /// the setup.
    /// </summary>
    /// <returns>False when the user cancels the setup; true to continue.</returns>
    private async Task<bool> BackupDatabaseIfUpdatingAsync()
    {
        // Which DB the update may rewrite is known from the existing config only.
        // Nothing determinable: log and continue without a backup rather than
        // failing the update.
        if (!App.State.TryGetPlannedBackupTarget(out var server, out var db))
        {
            // A warning is logged only when a backup was actually requested; otherwise the skip is
            // silent.
            if (App.State.InstallObdenixHub && App.State.BackupDatabase)
            {
                LogService.LogWarning("Skipping the pre-update database backup: no database could be determined for the existing installation.");
            }

            return true;
        }

        bool exists;
        try
        {
            // The 0 passed before the token is forwarded unchanged; its meaning is set by
            // DatabaseService.
            exists = await DatabaseService.DatabaseExistsAsync(server, db, App.State.AdminUseSqlAuth,
                App.State.AdminUsername, App.State.AdminPassword, 0, _cts.Token).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so that a cancel during the existence check still ends on
            // the cancelled page.
            throw;
        }
        catch (Exception ex)
        {
            // Any other error while checking means no backup can be made, so the user decides
            // whether the update continues.
            LogService.LogError("Could not check whether the database exists before the backup.", ex);
            return MessageBox.Show(
                $"It could not be checked whether the database '{db}' exists, so it was not backed up:" +
                $"\n\n{ex.Message}\n\n" +
                "Without a backup you won't be able to restore the database if the update fails." +
                "\n\nContinue the update anyway?",
                "Database backup failed",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning) == MessageBoxResult.Yes;
        }

        if (!exists)
        {
            return true; // nothing to back up
        }

        // This runs before any new configuration is applied, so a failure here
        // surfaces while the user can still back out of the setup entirely.
        MessageText.Text = $"Backing up database '{db}' before updating...";

        var result = await DatabaseBackupService.BackupAsync(server, db, App.State.InstalledHubVersion,
                App.State.AdminUseSqlAuth, App.State.AdminUsername, App.State.AdminPassword,
                App.State.BackupFolder, _cts.Token).ConfigureAwait(true);

        if (result.Success)
        {
            // The path and database name are recorded in the shared state only after a successful
            // backup.
            App.State.DatabaseBackupPath = result.BackupPath;
            App.State.DatabaseBackupDatabaseName = db;
            return true;
        }

        var choice = MessageBox.Show(
            $"The database '{db}' could not be backed up:" +
            $"\n\n{result.Error}\n\n" +
            "Without a backup you won't be able to restore the database if the update fails." +
            "\n\nContinue the update anyway?",
            "Database backup failed",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning);

        if (choice == MessageBoxResult.Yes)
        {
            LogService.LogWarning("User chose to continue the update WITHOUT a database backup.");
            return true;
        }

        return false;
    }

    private void ApplyProgress(SetupProgress progress)
    {
        if (progress == null || _ended) return; // late Progress posts after a cancel are dropped

        InstallRunner.LogProgress(progress);

        if (progress.IsFailed)
        {
            // A failed task: keep the first failure message; it is shown once
            // the pipeline returns.
            StopCreepTimer();
            // ??= keeps the first failure; later failed reports never overwrite it.
            _failureMessage ??= string.IsNullOrEmpty(progress.TaskMessage)
                ? $"Setup failed: {progress.Error?.Message ?? "unknown error"}"
                : progress.TaskMessage;
            return;
        }

        if (!string.IsNullOrEmpty(progress.TaskMessage))
        {
            MessageText.Text = progress.TaskMessage;
            MessageText.ToolTip = progress.TaskMessage;
        }

        // Runs on every change of task index, not only forward moves. Each step's clock restarts
        // at its first report.
        if (progress.CurrentTaskIndex != _currentStep)
        {
            // Step transition: feed the just-finished step's duration back into
            // the history for a less guessy estimate next time.
            if (_currentStep >= 0 && _stepClock.IsRunning)
            {
                // Records the elapsed time only if a previous step actually ran, because the clock
                // starts only on the first transition.
                _progressModel?.NoteStepDuration(_currentStep, _stepClock.Elapsed);
            }
            _currentStep = progress.CurrentTaskIndex;
            _stepClock.Restart();
        }

        UpdateProgressBar();

        if (progress.IsComplete)
        {
            StopCreepTimer();
            // Completion overrides easing and sets the bar to 100 at once, so it never ends short
            // of full.
            _targetPercent = 100;
            _shownPercent = 100;
            ProgressBar.Value = 100;
        }
    }

    private void UpdateProgressBar()
    {
        // With no progress model this is 0, so the target stays at 0 and the bar only jumps to 100
        // on completion.
        int percent = _progressModel?.PercentFor(_currentStep, _stepClock.Elapsed) ?? 0;
        if (percent > _targetPercent)
        {
            // Only ever move the target forward: a step-boundary drop would
            // otherwise make the bar retreat visibly.
            _targetPercent = Math.Min(100, percent);
        }
        EaseTowardsTarget();
    }

    private void EaseTowardsTarget()
    {
        // Never moves backwards: the shown value only rises towards a target that itself only
        // rises.
        if (_shownPercent >= _targetPercent)
        {
            return;
        }

        // Close a constant fraction of the remaining gap each tick with a small
        // forward floor, so the bar glides smoothly towards every new target.
        double step = Math.Max(MinStepPerTick, (_targetPercent - _shownPercent) * EaseFraction);
        _shownPercent = Math.Min(_targetPercent, _shownPercent + step);
        ProgressBar.Value = _shownPercent;
    }

    private void StartCreepTimer()
    {
        // Idempotent, so a second call cannot start a second timer.
        if (_creepTimer != null) return;

        // Background priority lets progress posts and input run before the ticks.
        _creepTimer = new DispatcherTimer(DispatcherPriority.Background)
        {
            Interval = TimeSpan.FromMilliseconds(TickMs)
        };
        _creepTimer.Tick += (_, _) => UpdateProgressBar();
        _creepTimer.Start();
    }

    private void StopCreepTimer()
    {
        if (_creepTimer == null) return;
        _creepTimer.Stop();
        _creepTimer = null;
    }

    // --------------------------------------------------------------
    // Cancel handling
    // --------------------------------------------------------------

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        if (_cancelling) return;
        _cancelling = true;
        CancelButton.IsEnabled = false;
        CancelButton.Content = "Cancelling...";

        try
        {
            // Cancels the page's own waits: the existence check, the backup and the pipeline task.
            _cts?.Cancel();
        }
        catch
        {
            // ignore — best effort
        }

        try
        {
            // Also stops the pipeline through its own cancellation, which the token alone may not
            // reach.
            _pipeline?.Cancel();
        }
        catch
        {
            // ignore — best effort
        }
    }

    private void ShowFailed(string message)
    {
        if (_ended) return;
        _ended = true;
        // The result screen reads the port diagnosis straight from the
        // pipeline context.
        this.NavigationService?.Navigate(WizardNavigator.Failed(message, ServicePortWasBlocked()));
    }

    /// <summary>
    /// Whether the pipeline found the service port already bound by another
    /// process. Reads the pipeline context. Best-effort and never throws into
    /// the failure path.
    /// </summary>
    private bool ServicePortWasBlocked()
    {
        try
        {
            string blocked = _pipeline?.Runner?.Context?.Resolve("{ServicePortBlocked}");
            // The context value is compared as a string; only a case-insensitive "True" counts as
            // blocked.
            return string.Equals(blocked, "True", StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception ex)
        {
            LogService.LogWarning("Could not read the port diagnosis for the failure page: " + ex.Message);
            return false;
        }
    }

    private void ShowCancelled()
    {
        if (_ended) return;
        _ended = true;
        StopCreepTimer();
        this.NavigationService?.Navigate(WizardNavigator.Cancelled());
    }
}
