/*
 * Last wizard page: Finish and the close button do the same thing. If the launch box is checked,
 * they start the installed runtime executable, and then they shut the setup application down.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Runtime.UiSetup.Pages;

public partial class InstallationFinishedPage : Page
{
    public InstallationFinishedPage()
    {
        InitializeComponent();
        this.VersionLabel.Content = "Version " + App.SetupInfo.Version;
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        LaunchAndShutdown();
    }

    private void FinishButton_Click(object sender, RoutedEventArgs e)
    {
        LaunchAndShutdown();
    }

    private void LaunchAndShutdown()
    {
        if (this.LaunchCheckBox.IsChecked ?? false)
        {
            try
            {
                ProcessStartInfo processInfo = new ProcessStartInfo();
                // The executable path is passed as an argument to explorer.exe rather than started
                // directly.
                processInfo.FileName = "explorer.exe";
                // The path is quoted because the install folder may contain spaces, e.g.
                // "C:\Program Files\Obdenix\Runtime\Obdenix.Runtime.Wpf.exe".
                processInfo.Arguments = "\"" + App.InstallPath + "\\Runtime\\Obdenix.Runtime.Wpf.exe\"";
                processInfo.UseShellExecute = false;
                // Any exception from starting the process is swallowed, so shutdown below still
                // happens.
                Process.Start(processInfo);
            }
            catch { }
        }

        Application.Current.Shutdown();
    }
}
