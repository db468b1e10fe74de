/*
 * Runs the install as soon as the page loads. InstallAsync builds a setup from SetupService for
 * App.InstallPath and the setup version and executes it on a worker thread, with progress posted
 * back to the UI. On success, the update staging folder is purged and the finished page is shown.
 * On cancellation or any error, CancelAndRollbackAsync restores from *_backup folders if any exist
 * and navigates back. The busy flag is set for the whole run and cleared only at the end of
 * CancelAndRollbackAsync; it decides whether the close button cancels or exits.
 */
using ZalveLix.Tasks.Builders;
using ZalveLix.Tasks.Models;
using Obdenix.Runtime.UiSetup.Services;
using Obdenix.Setup.Shared;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Runtime.UiSetup.Pages;

public partial class SetupProgressPage : Page
{
    /// <summary>
    /// Assigned in InstallAsync and null until then, which is why the cancel paths use ?..
    /// </summary>
    private SetupBuilder? setup;
    private bool busy;

    public SetupProgressPage()
    {
        InitializeComponent();
        this.Loaded += SetupProgressPage_Loaded;
        this.VersionLabel.Content = "Version " + App.SetupInfo.Version;
    }

    private async void SetupProgressPage_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            busy = true;
            LogService.Log($"Installation started. Path: {App.InstallPath}");
            await InstallAsync();

            // setup is non-null here because InstallAsync assigned it before awaiting. A
            // cancellation that ended without throwing also lands here and leads to rollback
            // instead of the finished page.
            if (!setup!.IsCancellationRequested)
            {
                SetupCleanup.PurgeUpdateStagingFolder();
                LogService.Log("Installation completed successfully.");
                this.NavigationService.Navigate(new InstallationFinishedPage());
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
            // The rollback and its navigation back run first; the error details box is shown only
            // after that.
            LogService.LogError("Installation failed.", ex);
            await CancelAndRollbackAsync();

            var details = $"Installation error: [{ex.GetType().Name}] {ex.Message}";
            if (ex.InnerException is not null)
            {
                details += $"\n\nInner exception: [{ex.InnerException.GetType().Name}] {ex.InnerException.Message}";
            }
            details += $"\n\nStack trace:\n{ex.StackTrace}";

            MessageBox.Show(details, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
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
        // Reached only when not busy, for example after a rollback has finished.
        setup?.Cancel();
        Application.Current.Shutdown();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // Only signals cancellation; the rollback runs later in SetupProgressPage_Loaded once the
        // running setup returns or throws.
        setup?.Cancel();
        CancelButton.IsEnabled = false;
        CancelButton.Content = "Cancelling...";
    }

    private async Task CancelAndRollbackAsync()
    {
        // A rollback is attempted if any one of the three *_backup folders under the install path
        // exists; with none of them present it is skipped.
        bool hasBackup = Directory.Exists($@"{App.InstallPath}\ManagementService_backup") ||
                         Directory.Exists($@"{App.InstallPath}\WebServer_backup") ||
                         Directory.Exists($@"{App.InstallPath}\Runtime_backup");

        if (hasBackup)
        {
            LogService.LogWarning("Backup found, restoring previous installation...");
            InstallProgressMessageTxtBlock.Text = "Restoring previous installation...";
            try
            {
                await RollbackAsync();
                LogService.Log("Previous installation restored.");
            }
            catch (Exception ex)
            {
                LogService.LogError("Rollback failed.", ex);
                MessageBox.Show(
                    $"Failed to restore previous installation. " +
                    $"Your backups are in: {App.InstallPath}\n\n" +
                    $"Look for *_backup folders and rename them back to restore.\n\nError: {ex.Message}",
                    "Rollback Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        else
        {
            LogService.Log("No backup found — original installation is intact, skipping rollback.");
        }

        busy = false;

        // Returns to the page that started this install.
        if (this.NavigationService.CanGoBack)
        {
            this.NavigationService.GoBack();
        }
    }

    private async Task RollbackAsync()
    {
        // The restore is done by a separate setup from SetupService, not by the cancelled install
        // setup.
        var rollbackSetup = SetupService.CreateRollbackSetup(App.InstallPath);

        // Progress<T> created on the UI thread posts each report back to it, so the text block can
        // be set from work running on the pool.
        var progress = new Progress<SetupProgress>(p =>
        {
            if (!string.IsNullOrEmpty(p.TaskMessage))
            {
                InstallProgressMessageTxtBlock.Text = p.TaskMessage;
                LogService.Log(p.TaskMessage);
            }
        });

        // The outer ConfigureAwait(true) resumes on the UI thread, where the caller goes on to
        // change controls and navigate.
        await Task.Run(async () =>
        {
            await rollbackSetup.ExecuteAsync(progress).ConfigureAwait(false);
        }).ConfigureAwait(true);
    }

    private async Task InstallAsync()
    {
        SetupService.ConfigureEmbedded7z();

        setup = SetupService.CreateRuntimeSetup(App.InstallPath, App.SetupInfo.Version);

        var progress = new Progress<SetupProgress>(p =>
        {
            if (!string.IsNullOrEmpty(p.TaskMessage))
            {
                InstallProgressMessageTxtBlock.Text = p.TaskMessage;
                LogService.Log(p.TaskMessage);
            }
            // The bar is updated on every report, including those without a message.
            InstallProgressBar.Value = p.OverallPercentComplete;
        });

        await Task.Run(async () =>
        {
            await setup.ExecuteAsync(progress).ConfigureAwait(false);
        }).ConfigureAwait(true);
    }
}
