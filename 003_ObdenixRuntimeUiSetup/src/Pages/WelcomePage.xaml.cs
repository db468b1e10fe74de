/*
 * First wizard page: it shows the setup version and, when App reports an existing install, names
 * the installed version and says Start will update it. Start opens the components page.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Runtime.UiSetup.Pages;

/// <summary>
/// Interaction logic for WelcomePage.xaml
/// </summary>
public partial class WelcomePage : Page
{
    public WelcomePage()
    {
        InitializeComponent();
        this.versionTxtBlcok.Text = "Version " + App.SetupInfo.Version;

        if (App.IsAlreadyInstalled)
        {
            WelcomeText.Text = $"Obdenix Runtime {App.InstalledVersion} is already installed.\n" +
                $"Click Start to update to version {App.SetupInfo.Version}.";
        }
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Application.Current.Shutdown();
    }

    private void StartButton_Click(object sender, RoutedEventArgs e)
    {
        this.NavigationService.Navigate(new ComponentsSelectionPage());
    }
}
