/*
 * Runs the Designer install step of the wizard. When the page loads it builds the setup and runs
 * it on a worker thread, with progress reports updating the message text and bar, then moves to
 * the finished page. A thrown cancel, any other error, or a cancel request seen after the run all
 * lead to one rollback path, which restores the backup folder if it exists. The busy flag is set
 * at load and cleared after rollback; until then Close acts as Cancel.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ZalveLix.Tasks.Models;
using Obdenix.Designer.Setup.Services;

namespace Obdenix.Designer.Setup.Pages
{
    public partial class SetupProgressPage : Page
    {
        /// <summary>
        /// Stays null until InstallAsync builds it, hence the null-conditional calls in the button
        /// handlers. ExecuteAsync gets CancellationToken.None, so Cancel on this object is the only
        /// stop signal.
        /// </summary>
        private ZalveLix.Tasks.Builders.SetupBuilder setup;
        private bool busy;

        public SetupProgressPage()
        {
            InitializeComponent();
            this.Loaded += SetupProgressPage_Loaded;
            VersionLabel.Content = $"Version {App.SetupInfo.Version}";
        }

        /// <summary>
        /// Any error is logged, and its message box appears only after rollback has finished.
        /// </summary>
        private async void SetupProgressPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                busy = true;
                LogService.Log("Starting Designer installation...");
                await InstallAsync();

                if (!setup.IsCancellationRequested)
                {
                    LogService.Log("Designer installation completed successfully.");
                    NavigationService.Navigate(new InstallationFinishedPage());
                }
                else
                {
                    await CancelAndRollbackAsync();
                }
            }
            catch (OperationCanceledException)
            {
                await CancelAndRollbackAsync();
            }
            catch (Exception ex)
            {
                LogService.LogError("Designer installation failed.", ex);
                await CancelAndRollbackAsync();
                MessageBox.Show($"Installation error: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // While setup or rollback runs, close acts as cancel so the rollback can finish first.
            if (busy)
            {
                CancelButton_Click(sender, e);
                return;
            }
            setup?.Cancel();
            Application.Current.Shutdown();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            setup?.Cancel();
            // Disabling the button stops repeated cancel requests.
            CancelButton.IsEnabled = false;
            CancelButton.Content = "Cancelling...";
        }

        private async Task CancelAndRollbackAsync()
        {
            // The backup sits beside the install folder, so C:\Apps\Designer gives
            // C:\Apps\Designer_backup. Whether that folder exists decides if a restore runs.
            string backupPath = App.InstallPath + "_backup";
            if (Directory.Exists(backupPath))
            {
                LogService.Log("Backup found, restoring previous installation...");
                InstallProgressMessageTxtBlock.Text = "Restoring previous installation...";

                try
                {
                    await RollbackAsync();
                    LogService.Log("Previous installation restored.");
                }
                catch (Exception ex)
                {
                    // The error is not rethrown, so the page still goes back or closes below.
                    LogService.LogError("Rollback failed.", ex);
                    MessageBox.Show(
                        $"Failed to restore previous installation. " +
                        $"Your backup is at: {backupPath}\n\n" +
                        $"You can manually rename it back to restore.\n\nError: {ex.Message}",
                        "Rollback Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                LogService.Log("No backup found — original installation is intact, skipping rollback.");
            }

            // Cleared before leaving, so a later Close shuts down instead of cancelling.
            busy = false;

            // With no earlier page, the window stays up five seconds before the app exits.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
            else
            {
                await Task.Delay(5000);
                Application.Current.Shutdown();
            }
        }

        private async Task RollbackAsync()
        {
            // This is a separate object from the setup field, so Cancel clicks during the restore
            // never reach it.
            var rollback = SetupService.CreateRollbackSetup(App.InstallPath);

            // Progress captures the UI context here, so the callback may touch controls. Only the
            // message is shown; the bar keeps its last value.
            var progress = new Progress<SetupProgress>(p =>
            {
                if (!string.IsNullOrEmpty(p.TaskMessage))
                {
                    LogService.Log(p.TaskMessage);
                    InstallProgressMessageTxtBlock.Text = p.TaskMessage;
                }
            });

            // ConfigureAwait(true) resumes on the UI thread, so the caller can navigate
            // afterwards.
            await Task.Run(async () =>
            {
                await rollback.ExecuteAsync(progress, CancellationToken.None).ConfigureAwait(false);
            }).ConfigureAwait(true);
        }

        private async Task InstallAsync()
        {
            SetupService.ConfigureEmbedded7z();

            // Assigned before the run starts, so the Cancel and Close handlers can reach it.
            setup = SetupService.CreateDesignerSetup(App.InstallPath, App.SetupInfo.Version);

            var progress = new Progress<SetupProgress>(p =>
            {
                if (!string.IsNullOrEmpty(p.TaskMessage))
                {
                    LogService.Log(p.TaskMessage);
                    InstallProgressMessageTxtBlock.Text = p.TaskMessage;
                }
                // Set on every report, including reports with no message.
                InstallProgressBar.Value = p.OverallPercentComplete;
            });

            await Task.Run(async () =>
            {
                await setup.ExecuteAsync(progress, CancellationToken.None).ConfigureAwait(false);
            }).ConfigureAwait(true);
        }
    }
}
