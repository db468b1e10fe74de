/*
 * Shown when an Obdenix.Runtime.Wpf process was found before installing. Next asks each instance
 * to close and kills any that do not exit within 3 seconds. It then polls for up to about 10 more
 * seconds until none are left. It moves on to the progress page whether or not any instance
 * remains.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Runtime.UiSetup.Pages;

public partial class RuntimeRunningWarningPage : Page
{
    public RuntimeRunningWarningPage()
    {
        InitializeComponent();
        this.VersionLabel.Content = "Version " + App.SetupInfo.Version;
        this.Loaded += (s, e) =>
        {
            this.NextButton.IsEnabled = true;
            this.BackButton.IsEnabled = true;
        };
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Application.Current.Shutdown();
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        if (this.NavigationService.CanGoBack)
        {
            this.NavigationService.GoBack();
        }
    }

    private async void NextButton_Click(object sender, RoutedEventArgs e)
    {
        // Both buttons are disabled so the close-and-wait sequence cannot start twice or be left
        // halfway. They are re-enabled when this page is loaded again after navigating back.
        this.NextButton.IsEnabled = false;
        this.BackButton.IsEnabled = false;

        CloseRunningInstances("Obdenix.Runtime.Wpf");

        const int maxWaitSeconds = 10;
        // Checks at most 10 times, one second apart. For example, if the last instance is gone by
        // the third check, the loop breaks after two 1-second delays. After 10 checks the page
        // navigates anyway.
        for (int i = 0; i < maxWaitSeconds; i++)
        {
            if (IsProcessRunning("Obdenix.Runtime.Wpf"))
                await Task.Delay(1000);
            else
                break;
        }

        this.NavigationService.Navigate(new SetupProgressPage());
    }

    /// <summary>
    /// Reads the count before disposing; the finally block disposes every fetched Process object
    /// even though only the count is returned.
    /// </summary>
    private static bool IsProcessRunning(string processName)
    {
        var processes = Process.GetProcessesByName(processName);
        try
        {
            return processes.Length > 0;
        }
        finally
        {
            foreach (var process in processes)
                process.Dispose();
        }
    }

    private static void CloseRunningInstances(string processName)
    {
        var processes = Process.GetProcessesByName(processName);
        foreach (var process in processes)
        {
            try
            {
                // CloseMainWindow asks the process to close as a user would. If it has not exited
                // within 3000 ms, it is killed. Instances are handled one after another, so each
                // can add up to 3 seconds.
                process.CloseMainWindow();
                if (!process.WaitForExit(3000))
                    process.Kill();
            }
            catch (Exception)
            {
                // Process already exited or could not be closed, safe to ignore
            }
            finally
            {
                process.Dispose();
            }
        }
    }
}
