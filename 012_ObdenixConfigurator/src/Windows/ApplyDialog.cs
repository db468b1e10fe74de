/*
 * The constructor builds an ApplyPipeline from the installation, snapshot and pending changes,
 * lists the changes and works out which services will restart. Confirm takes a cross-process write
 * lock, suspends the shell's status monitor and runs the pipeline on a thread-pool task, with
 * Progress reporting each step back to the UI thread. The result panel then shows success,
 * recorded in AppliedSuccessfully, or the error with an optional restore button that runs
 * RestoreAsync the same way. The lock is released and the monitor resumed only when the window
 * closes, and closing is refused while a run is in flight.
 */
namespace Obdenix.Configurator.Windows
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Obdenix.Configurator.Services;

    /// <summary>
    /// The confirm-and-apply dialog: lists what changes on disk, states what is written and
    /// which services restart, runs the apply on a background thread with a progress step line,
    /// then shows the result — closing, or the restore-from-backup button after a failure.
    /// </summary>
    public partial class ApplyDialog : Window
    {
        private readonly MainWindow _shell;
        private readonly ApplyPipeline _pipeline;
        /// <summary>
        /// Held from a successful Confirm until the window closes, so a later restore also runs
        /// under it.
        /// </summary>
        private IDisposable _writeLock;
        /// <summary>
        /// Set around each background run; Window_Closing reads it to cancel any close attempt.
        /// </summary>
        private bool _inFlight;

        /// <summary>True once an apply completed successfully (the shell reloads on it).</summary>
        public bool AppliedSuccessfully { get; private set; }

        public ApplyDialog(MainWindow shell, InstallationVm installation, ConfigSnapshot snapshot, PendingChanges pending)
        {
            this.InitializeComponent();
            this._shell = shell;
            this.Owner = shell;
            this._pipeline = new ApplyPipeline(installation, snapshot, pending);

            this.ChangesList.ItemsSource = pending.Describe().Select(line => "•  " + line).ToList();

            var affected = pending.Affected();

            // Each service flag is cleared when the installation has no service name for it, so
            // the text and button below never promise a restart of a service that has none.
            if (installation == null || installation.Hub?.ServiceName == null)
            {
                affected &= ~AffectedServices.Hub;
            }

            if (installation == null || installation.Api?.ServiceName == null)
            {
                affected &= ~AffectedServices.Api;
            }

            this.AffectedText.Text = affected switch
            {
                AffectedServices.Both => "The Hub and the API services will be restarted.",
                AffectedServices.Hub => "The Hub service will be restarted.",
                AffectedServices.Api => "The API service will be restarted.",
                _ => "The configuration files will be written. No service is restarted.",
            };

            this.ConfirmButton.Content = affected == AffectedServices.None ? "Apply changes" : "Apply and restart";
            // The drain warning shows whenever the Hub flag remains, whether alone or together
            // with the API.
            this.DrainWarning.Visibility = (affected & AffectedServices.Hub) != 0
                ? Visibility.Visible
                : Visibility.Collapsed;

            // Closed fires on cancel as well as after a result. The lock is disposed only if
            // Confirm acquired it, and the monitor is resumed in every case.
            this.Closed += (_, __) =>
            {
                this._writeLock?.Dispose();
                this._shell.Monitor.Resume();
            };
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) => this.Close();

        private async void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Hold the cross-process write lock for the whole operation; if another configurator
            // instance (a second local user's session) is mid-apply, refuse rather than race it.
            this._writeLock = WriteLock.TryAcquire();

            // Returning here changes no panel, so the dialog stays on its confirm view and the
            // user can retry.
            if (this._writeLock == null)
            {
                MessageDialog.Notify(
                    this,
                    "Another change is in progress",
                    "A configuration change or a service start, stop or rename is in progress, possibly from another session. Try again in a moment.",
                    MessageSeverity.Info);
                return;
            }

            this.ConfirmPanel.Visibility = Visibility.Collapsed;
            this.ProgressPanel.Visibility = Visibility.Visible;

            // Stop watching service statuses so a transient rename/stop is not recorded as
            // an external change while the apply has the services in flux.
            this._shell.Monitor.Suspend();

            // Set before the await so Window_Closing blocks closing until the run finishes.
            this._inFlight = true;
            // Progress<T> created here captures the UI synchronization context, so steps reported
            // from the background thread update ProgressText safely.
            var progress = new Progress<string>(step => this.ProgressText.Text = step + "…");

            // Task.Run unwraps the async lambda, and the await resumes on the UI thread, so the
            // control updates below are valid.
            var result = await System.Threading.Tasks.Task.Run(() => this._pipeline.RunAsync(progress));

            this._inFlight = false;

            this.ShowResult(
                result.Success ? "Changes applied" : "Apply failed",
                result.Success
                    ? "The configuration was written. Every service that had to be restarted is running again."
                    : result.Error,
                result);

            if (result.Success)
            {
                this.AppliedSuccessfully = true;
            }
            else
            {
                // The restore button appears only when the pipeline says a restore is possible.
                this.RestoreButton.Visibility = result.RestoreOffered ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private async void Restore_Click(object sender, RoutedEventArgs e)
        {
            this.ResultPanel.Visibility = Visibility.Collapsed;
            this.ProgressPanel.Visibility = Visibility.Visible;
            this._inFlight = true;
            var progress = new Progress<string>(step => this.ProgressText.Text = step + "…");

            // Uses the same pipeline instance, so the restore works from whatever backup the
            // failed apply made.
            var result = await System.Threading.Tasks.Task.Run(() => this._pipeline.RestoreAsync(progress));

            this._inFlight = false;

            this.ShowResult(
                result.Success ? "Previous configuration restored" : "Restore failed",
                result.Success
                    ? "The backed-up configuration files were put back."
                    : result.Error + "\n\nThe backup remains at: " + this._pipeline.Backup?.Folder,
                result);

            // Hidden after any restore attempt, so each dialog offers restore only once.
            this.RestoreButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Each call swaps the progress panel for the result panel and replaces the warnings list
        /// with this result's warnings.
        /// </summary>
        private void ShowResult(string title, string text, ApplyResult result)
        {
            this.ProgressPanel.Visibility = Visibility.Collapsed;
            this.ResultPanel.Visibility = Visibility.Visible;
            this.ResultTitle.Content = title;
            this.ResultText.Text = text;
            this.WarningsList.ItemsSource = result.Warnings.Select(w => "⚠  " + w).ToList();
        }

        private void CloseResult_Click(object sender, RoutedEventArgs e) => this.Close();

        /// <summary>Blocks closing while an apply is in flight.</summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (this._inFlight)
            {
                e.Cancel = true;
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove can throw if the button is no longer pressed. Swallowing the exception
                // keeps it from reaching the app's dispatcher handler, which would shut the
                // application down.
                try
                {
                    this.DragMove();
                }
                catch
                {
                }
            }
        }
    }
}
