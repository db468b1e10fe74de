/*
 * Shows the wizard's welcome screen with the setup version. When an install already exists, the
 * text becomes an update prompt. Start opens install path selection and Close exits.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Setup.Pages
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : Page
    {
        public WelcomePage()
        {
            InitializeComponent();
            versionTxtBlcok.Text = $"Version {App.SetupInfo.Version}";

            // Both the installed and the new version come from App, read once when the page is
            // built.
            if (App.IsAlreadyInstalled)
            {
                WelcomeText.Text = $"Obdenix Designer {App.InstalledVersion} is already installed.\n" +
                                   $"Click Start to update to version {App.SetupInfo.Version}.";
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new InstallPathSelectionPage());
        }
    }
}
