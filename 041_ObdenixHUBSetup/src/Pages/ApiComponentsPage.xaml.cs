/*
 * Sets up and reads back the Public API component choices on one wizard page. The constructor
 * reads whether the API is already installed, and ApplyMode then fills the title, the intro text
 * and three check boxes from the shared App.State. It either restores earlier answers, when the
 * page was visited before, or picks defaults. Toggling the database or service box relabels the
 * Next button through WizardNavigator. NextButton_Click writes the choices back to App.State,
 * rejects an update with nothing selected, marks the page visited and navigates to the page that
 * WizardNavigator.AfterApiComponents returns.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Tasks;

namespace Obdenix.HUB.Setup.Pages
{
    /// <summary>
    /// API flow: pick which API components run. Update mode (the API is already installed)
    /// offers program files / API DB / API service; the service option is forced on when no
    /// API service exists for the install path. On a fresh install all options are fixed to
    /// 'install'.
    /// </summary>
    public partial class ApiComponentsPage : Page
    {
        /// <summary>
        /// The mode is fixed once at construction, so ApplyMode and NextButton_Click branch on the
        /// same value.
        /// </summary>
        private readonly bool _isUpdate;

        public ApiComponentsPage()
        {
            InitializeComponent();

            // This must be set before ApplyMode runs, because ApplyMode branches on it.
            _isUpdate = App.State.IsApiAlreadyInstalled;
            ApplyMode();
            WizardPageHost.AutoScrollIntoViewOnTextChange(StatusText);
            // The handlers are attached after ApplyMode, so the Checked events raised while
            // ApplyMode sets defaults do not reach UpdateNextLabel. Only the service and database
            // boxes affect the label; the program-files box is not wired.
            ConfigureDatabaseBox.Checked += (_, _) => UpdateNextLabel();
            ConfigureDatabaseBox.Unchecked += (_, _) => UpdateNextLabel();
            ConfigureApiIisBox.Checked += (_, _) => UpdateNextLabel();
            ConfigureApiIisBox.Unchecked += (_, _) => UpdateNextLabel();
            // This explicit first call gives the button a label matching the states ApplyMode just
            // set.
            UpdateNextLabel();
        }

        // 'Install' only when this page is the last input step.
        private void UpdateNextLabel()
        {
            // IsChecked is a nullable bool, and comparing it with true treats an indeterminate or
            // null state as unchecked.
            var isFinalInput = WizardNavigator.ApiComponentsIsLastInput(
                ConfigureApiIisBox.IsChecked == true,
                ConfigureDatabaseBox.IsChecked == true);
            NextButton.Content = isFinalInput ? WizardNavigator.InstallVerb() : "Next";
        }

        private void ApplyMode()
        {
            // A null path becomes empty, so both the intro text and ServiceExistsForPath always
            // receive a string.
            var installPath = App.State.ApiInstallPath ?? string.Empty;
            // This is true after an earlier successful Next, so a return through Back restores
            // what the user chose instead of the defaults.
            var visited = App.State.ApiComponentsVisited;

            if (_isUpdate)
            {
                PageHost.Title = "Update Public API";
                // The leading space lets an empty version join cleanly, giving "Public API was
                // found" rather than a double space.
                var version = string.IsNullOrEmpty(App.State.InstalledApiVersion)
                    ? string.Empty : " " + App.State.InstalledApiVersion;
                IntroText.Text =
                    $"An existing Obdenix Hub Public API{version} was found in \"{installPath}\". " +
                    "Choose what to update or reconfigure.";

                UpdateBinariesBox.Content = "Update API program files";
                UpdateBinariesBox.IsEnabled = true;
                ConfigureDatabaseBox.Visibility = Visibility.Visible;
                ConfigureDatabaseBox.IsEnabled = true;

                // Whether an API service exists for the install path decides the service option.
                var hasApiService = ResolveServiceNamesTask.ServiceExistsForPath(installPath, "Obdenix.HUB.Public.Api.exe");
                if (visited)
                {
                    UpdateBinariesBox.IsChecked = App.State.InstallObdenixHubApi;
                    // Even when earlier answers are restored, the service option is turned back on
                    // whenever no API service exists for the path.
                    ConfigureApiIisBox.IsChecked = App.State.ConfigureApiService || !hasApiService;
                    ConfigureDatabaseBox.IsChecked = App.State.ReconfigureApiDb;
                }
                else
                {
                    UpdateBinariesBox.IsChecked = true;
                    ConfigureApiIisBox.IsChecked = !hasApiService;
                    // On a first visit, the database option follows whether the Hub flow will
                    // configure the database.
                    ConfigureDatabaseBox.IsChecked = App.State.HubWillConfigureDatabase;
                }

                if (!hasApiService)
                {
                    // Disabling the box keeps the forced service option from being cleared.
                    ConfigureApiIisBox.IsEnabled = false;
                }
            }
            else
            {
                PageHost.Title = "Install Public API";
                IntroText.Text = "The Obdenix Hub Public API will be installed in \"" + installPath + "\".";

                UpdateBinariesBox.Content = "Install API program files";
                UpdateBinariesBox.IsChecked = true;
                // On a fresh install all three boxes are checked and locked, so the user can only
                // proceed or go back.
                UpdateBinariesBox.IsEnabled = false;

                ConfigureDatabaseBox.Visibility = Visibility.Visible;
                ConfigureDatabaseBox.IsChecked = true;
                ConfigureDatabaseBox.IsEnabled = false;

                ConfigureApiIisBox.IsChecked = true;
                ConfigureApiIisBox.IsEnabled = false;
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Back does nothing when the navigation journal has no earlier page.
            if (NavigationService?.CanGoBack == true)
            {
                NavigationService.GoBack();
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isUpdate)
            {
                // Only update mode takes the boxes' values. A fresh install always installs the
                // files and stores ReconfigureApiDb as false, even though its database box shows
                // as checked.
                App.State.InstallObdenixHubApi = UpdateBinariesBox.IsChecked == true;
                App.State.ReconfigureApiDb = ConfigureDatabaseBox.IsChecked == true;
            }
            else
            {
                App.State.InstallObdenixHubApi = true;
                App.State.ReconfigureApiDb = false;
            }
            // The service flag comes from the box in both modes. On a fresh install the box is
            // locked checked, so the flag is true.
            App.State.ConfigureApiService = ConfigureApiIisBox.IsChecked == true;

            // Only update mode can reach this, because a fresh install forces the files flag on.
            // The page stays put, but the flags written above remain in App.State.
            if (_isUpdate && !App.State.InstallObdenixHubApi
                && !App.State.ConfigureApiService && !App.State.ReconfigureApiDb)
            {
                StatusText.Text = "Select at least one action for the Public API, or go back and unselect it.";
                return;
            }

            // The flag is set only on a successful advance. After a rejected attempt, the page
            // therefore comes back with defaults rather than the rejected choices.
            App.State.ApiComponentsVisited = true;
            StatusText.Text = string.Empty;
            NavigationService?.Navigate(WizardNavigator.AfterApiComponents());
        }
    }
}
