/*
 * Warns that a product instance is running at the chosen install path. On Next, it kills designer
 * and runtime processes whose executables sit under that path, polls for up to ten seconds until
 * none are left, and then moves on to the progress page. The running check and the kill filter
 * both read App.InstallPath, so that value must already hold the resolved path when this page is
 * shown. If processes outlive the wait, the user is told and stays on this page to try again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Setup.Services;

namespace Obdenix.Designer.Setup.Pages
{
    public partial class DesignerRunningWarningPage : Page
    {
        /// <summary>
        /// headerLblText is the running product name, shown as "Obdenix &lt;name&gt; seems to be
        /// running currently."
        /// </summary>
        public DesignerRunningWarningPage(string headerLblText)
        {
            InitializeComponent();
            // The caller passes the name returned by App.IsDesignerOrRuntimeRunning, so the header
            // names whichever product was detected.
            HeaderLBL.Content = $"Obdenix {headerLblText} seems to be running currently.";
            VersionLabel.Content = $"Version {App.SetupInfo.Version}";
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Close ends the whole setup application, not just this page.
            Application.Current.Shutdown();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
        }

        /// <summary>
        /// The handler is async void because it is an event handler; awaiting the delay keeps the
        /// UI responsive while the processes exit.
        /// </summary>
        private async void NextButton_Click(object sender, RoutedEventArgs e)
        {
            LogService.Log("Closing running Designer/Runtime instances...");

            // Both process names are handled the same way, and each process is killed only if its
            // executable directory lies under the install path, so instances running from other
            // folders are left alone.
            KillProcessWithPath("Obdenix.Designer", App.InstallPath);
            KillProcessWithPath("Obdenix.Runtime.Wpf", App.InstallPath);

            // Wait up to 10 seconds for all processes to terminate
            var waited = 0;
            // The loop polls every 500 ms and runs at most 20 times. For example, a process that
            // exits after 1.2 s is still seen at the checks at 0, 500 and 1000 ms and is found
            // gone at the check after 1500 ms.
            while (waited < 10000 && IsDesignerRunning())
            {
                await System.Threading.Tasks.Task.Delay(500);
                waited += 500;
            }

            // This second check is needed because the loop can also end on the timeout while
            // processes are still alive.
            if (IsDesignerRunning())
            {
                LogService.LogWarning("Processes did not terminate within 10 seconds.");
                MessageBox.Show("Could not close all running instances. Please close them manually and try again.",
                    "Obdenix Designer Setup", MessageBoxButton.OK, MessageBoxImage.Warning);
                // Returning keeps the user on this page, so Next can be pressed again after the
                // instances are closed by hand.
                return;
            }

            LogService.Log("All running instances closed successfully.");
            NavigationService.Navigate(new SetupProgressPage());
        }

        /// <summary>
        /// Checks whether the Designer (or Runtime) is still running.
        /// Uses the current App.InstallPath as reference.
        /// </summary>
        private static bool IsDesignerRunning()
        {
            // Only the flag is used here; the product name in the returned tuple is discarded.
            var (isRunning, _) = App.IsDesignerOrRuntimeRunning(App.InstallPath);
            return isRunning;
        }

        private static bool IsProcessRunning(string processName)
        {
            var processes = Process.GetProcessesByName(processName);
            try
            {
                return processes.Length > 0;
            }
            finally
            {
                foreach (var p in processes) p.Dispose();
            }
        }

        /// <summary>
        /// Matching is a case-insensitive prefix test on the executable's directory, so subfolders
        /// of the install path match too. A failure on one process, such as an access error when
        /// reading MainModule, is logged and the loop moves on to the next process. Every process
        /// object is disposed in finally, whether or not it was killed.
        /// </summary>
        private static void KillProcessWithPath(string processName, string installPath)
        {
            try
            {
                var processes = Process.GetProcessesByName(processName);
                foreach (var p in processes)
                {
                    try
                    {
                        var fullPath = p.MainModule?.FileName;
                        var exeDir = Path.GetDirectoryName(fullPath);
                        LogService.Log($"  PID {p.Id}: exeDir='{exeDir}'");
                        // A null MainModule gives a null directory, and such a process is skipped
                        // rather than killed.
                        if (!string.IsNullOrEmpty(exeDir) &&
                            exeDir.StartsWith(installPath, System.StringComparison.OrdinalIgnoreCase))
                        {
                            LogService.Log($"Killing process: {processName} (PID: {p.Id}), path='{exeDir}'");
                            // Kill does not wait for the process to exit; the polling loop in
                            // NextButton_Click takes care of that.
                            p.Kill();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogService.LogWarning($"Could not inspect/kill process {processName} PID {p.Id} (may require elevated privileges): {ex.Message}");
                    }
                    finally
                    {
                        p.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch covers a failure of the process enumeration itself, in which case
                // nothing is killed.
                LogService.LogWarning($"Error getting processes {processName}: {ex}");
            }
        }
    }
}
