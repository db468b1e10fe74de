/*
 * Opens the wizard by showing the product version and fixed welcome texts, plus an IIS migration
 * hint when any IIS installation is detected. The hint's link opens in the browser. Start hands
 * over to the next wizard page, and Close ends the application.
 */
using Obdenix.HUB.Setup.Services;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Obdenix.HUB.Setup.Pages;

public partial class WelcomePage : Page
{
    public WelcomePage()
    {
        this.InitializeComponent();

        // A null product version leaves the label reading just "Version " with nothing after it.
        string version = App.SetupInfo.ProductVersion ?? string.Empty;

        VersionText.Text = "Version " + version;

        TitleText.Text = "Welcome to the Obdenix Hub!";
        MessageText.Text = "Click below to begin.";
        StartButton.Content = "Install Obdenix Hub";
        StartButton.Style = (Style)FindResource("WelcomeWhiteButtonStyle");

        // IIS-based installations get a hint pointing to the migration help.
        if (IisInstallationDetector.AnyIisInstallation())
        {
            IisMigrationHelpText.Visibility = Visibility.Visible;
        }
    }

    private void IisMigrationHelpLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        try
        {
            // UseShellExecute makes the shell open the URL in the default browser, since a URL is
            // not an executable to start.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Could not open {e.Uri.AbsoluteUri} in the browser: {ex.Message}");
        }
        // Set on both paths so the hyperlink never navigates the wizard's own frame to the URL.
        e.Handled = true;
    }

    private void ShowUpgradeWarningIfNeeded()
    {
        // Update only and only below 1.20.1.4 display this warning
        if (!Version.TryParse(App.State.InstalledHubVersion, out var installed))
            return;

        var threshold = new Version(1, 20, 1, 4);
        if (installed < threshold)
        {
            UpgradeWarningText.Text = $"Starting with version 1.20.1.4 user roles have been combined into user group permissions, which involves substantial database changes. Please back up your database before continuing.";
            UpgradeWarningBox.Visibility = Visibility.Visible;
        }
    }

    private void StartButton_Click(object sender, RoutedEventArgs e)
    {
        this.NavigationService?.Navigate(WizardNavigator.AfterWelcome());
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Application.Current.Shutdown();
    }
}
