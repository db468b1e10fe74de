using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Tasks;
using Obdenix.HUB.Setup.Windows;

namespace Obdenix.HUB.Setup.Pages
{
    public partial class HubComponentsPage : Page
    {
        /// <summary>
        /// Fixed at construction from the wizard state; every later branch on this page reads it
        /// rather than the state, so a change to IsHubAlreadyInstalled while the page is alive has
        /// no effect here.
        /// </summary>
        private readonly bool _isUpdate;

        // The user's own backup choice, remembered so it can be restored when
        // the program-files box is toggled back on (null = not decided yet).
        private bool? _userBackupChoice;

        // True while the backup box is being updated programmatically, so the
        // change is not mistaken for a user choice.
        private bool _applyingBackupState;

        public HubComponentsPage()
        {
            InitializeComponent();
            // Must be set before ApplyMode, which picks the update or fresh-install layout from
            // it.
            _isUpdate = App.State.IsHubAlreadyInstalled;
            // Runs before the Checked/Unchecked handlers are attached, so the initial IsChecked
            // assignments neither record a user backup choice nor re-run the backup-follows-parent
            // logic.
            ApplyMode();
            WizardPageHost.AutoScrollIntoViewOnTextChange(StatusText);
            ConfigureDatabaseBox.Checked += (_, _) => UpdateNextLabel();
            ConfigureDatabaseBox.Unchecked += (_, _) => UpdateNextLabel();
            ConfigureIisBox.Checked += (_, _) => UpdateNextLabel();
            ConfigureIisBox.Unchecked += (_, _) => UpdateNextLabel();
            // Unchecking the program files auto-unchecks (and disables) the
            // backup box; checking them again re-applies the backup choice.
            UpdateBinariesBox.Checked += (_, _) => ApplyBackupBoxState(followParent: true);
            UpdateBinariesBox.Unchecked += (_, _) => ApplyBackupBoxState(followParent: true);
            CreateBackupBox.Checked += (_, _) => { NoteBackupChoice(true); UpdateNextLabel(); };
            CreateBackupBox.Unchecked += (_, _) => { NoteBackupChoice(false); UpdateNextLabel(); };
            // Handlers were attached after ApplyMode, so the button label has not yet seen the
            // initial checkbox values.
            UpdateNextLabel();
        }

        private void SetBackupChecked(bool value)
        {
            // The flag must be raised before IsChecked changes, because the Checked/Unchecked
            // handler runs synchronously inside the assignment and reads it.
            _applyingBackupState = true;
            try
            {
                CreateBackupBox.IsChecked = value;
            }
            finally
            {
                // Reset in finally so an exception in a handler cannot leave every later user
                // click ignored as programmatic.
                _applyingBackupState = false;
            }
        }

        private void NoteBackupChoice(bool value)
        {
            // Programmatic changes are dropped, so _userBackupChoice only ever holds a click the
            // user made.
            if (!_applyingBackupState) _userBackupChoice = value;
        }

        // Keeps the backup box in step with the program-files box: it can only
        // be checked while the program files are updated, and when the program
        // files come back on it re-applies the remembered choice instead of
        // silently staying off.
        private void ApplyBackupBoxState(bool followParent)
        {
            var programFiles = UpdateBinariesBox.IsChecked == true;
            CreateBackupBox.IsEnabled = programFiles;

            if (followParent)
            {
                // An undecided choice defaults to backing up; with program files off the box is
                // always forced off, and because SetBackupChecked is used the forced value is not
                // remembered as the user's choice.
                SetBackupChecked(programFiles && (_userBackupChoice ?? true));
            }

            UpdateNextLabel();
        }

        private void UpdateNextLabel()
        {
            // The label depends on all four boxes, so every handler that changes one of them calls
            // back here.
            var willInstall = WizardNavigator.HubComponentsIsLastInput(
                updateBinaries: UpdateBinariesBox.IsChecked == true,
                createBackup: CreateBackupBox.IsChecked == true,
                configureHubService: ConfigureIisBox.IsChecked == true,
                configureDatabase: ConfigureDatabaseBox.IsChecked == true);

            NextButton.Content = willInstall ? WizardNavigator.InstallVerb() : "Next";
        }

        private void ApplyMode()
        {
            var dir = App.State.InstallPath ?? string.Empty;
            var visited = App.State.HubComponentsVisited;

            if (_isUpdate)
            {
                PageHost.Title = "Update Obdenix Hub";
                var versionPart = string.IsNullOrEmpty(App.State.InstalledHubVersion) ? string.Empty : " " + App.State.InstalledHubVersion;
                IntroText.Text = App.State.HubMigrationActive
                    ? $"An existing Obdenix Hub{versionPart} was found in \"{App.State.HubMigrateFromPath}\" and will be moved to \"{dir}\". Choose what to update or reconfigure."
                    : $"An existing Obdenix Hub{versionPart} was found in \"{dir}\". Choose what to update or reconfigure.";

                UpdateBinariesBox.Content = "Update Hub program files";
                UpdateBinariesBox.IsEnabled = true;
                ConfigureDatabaseBox.IsEnabled = true;

                // Whether a Hub service is registered for the current install path.
                var serviceExists = ResolveServiceNamesTask.ServiceExistsForPath(dir, "Obdenix.HUB.exe");

                if (visited)
                {
                    // Wizard was navigated back/forward - keep the user's selections.
                    UpdateBinariesBox.IsChecked = App.State.InstallObdenixHub;
                    // A missing service keeps the box checked even if the stored choice was off,
                    // matching the lock applied below.
                    ConfigureIisBox.IsChecked = App.State.ConfigureHubService || !serviceExists;
                    ConfigureDatabaseBox.IsChecked = App.State.ConfigureDatabase;
                    SqlExpressBox.IsChecked = App.State.InstallSqlServerExpress;
                    // The visible box is only on when program files are, but the remembered choice
                    // keeps the stored value so re-checking program files restores it.
                    SetBackupChecked(App.State.BackupDatabase && App.State.InstallObdenixHub);
                    _userBackupChoice = App.State.BackupDatabase;
                }
                else
                {
                    UpdateBinariesBox.IsChecked = true;
                    ConfigureIisBox.IsChecked = !serviceExists;
                    ConfigureDatabaseBox.IsChecked = false;  // existing DB usually already fine
                    SqlExpressBox.IsChecked = false;
                    SetBackupChecked(true);
                }
                // followParent is false so the values just set are kept; the call only syncs
                // IsEnabled and the button label.
                ApplyBackupBoxState(followParent: false);

                if (!serviceExists)
                {
                    // No Hub service yet - lock the service checkbox on.
                    ConfigureIisBox.IsEnabled = false;
                }

                // Applied last so it overrides both the visited and first-visit values; the
                // UpdateBinariesBox.Checked handler fires here if it was off and re-applies the
                // backup choice.
                if (App.State.HubMigrationActive)
                {
                    // A migration always installs the program files and sets up the service.
                    UpdateBinariesBox.IsChecked = true;
                    UpdateBinariesBox.IsEnabled = false;
                    ConfigureIisBox.IsChecked = true;
                    ConfigureIisBox.IsEnabled = false;
                }
            }
            else
            {
                PageHost.Title = "Install Obdenix Hub";
                IntroText.Text = $"A new Obdenix Hub will be installed in \"{dir}\".";

                // Program files are ALWAYS installed for a fresh install.
                UpdateBinariesBox.Content = "Install Hub program files";
                UpdateBinariesBox.IsChecked = true;
                UpdateBinariesBox.IsEnabled = false;

                ConfigureDatabaseBox.IsChecked = true;  // a fresh install needs a DB
                ConfigureDatabaseBox.IsEnabled = false;

                // No existing Hub to back up on a fresh install.
                SetBackupChecked(false);
                // Collapsed rather than disabled, since NextButton_Click never reads this box on a
                // fresh install.
                CreateBackupBox.Visibility = System.Windows.Visibility.Collapsed;

                // Fresh install always gets the service - lock it on.
                ConfigureIisBox.IsChecked = true;
                ConfigureIisBox.IsEnabled = false;

                // Keep whatever the user picked when navigating back/forward.
                SqlExpressBox.IsChecked = visited ? App.State.InstallSqlServerExpress : false;
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService?.CanGoBack == true)
            {
                NavigationService.GoBack();
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isUpdate)
            {
                App.State.InstallObdenixHub = UpdateBinariesBox.IsChecked == true;
                App.State.ConfigureDatabase = ConfigureDatabaseBox.IsChecked == true;
                App.State.BackupDatabase = CreateBackupBox.IsChecked == true;
            }
            else
            {
                App.State.InstallObdenixHub = true;
            }
            App.State.ConfigureHubService = ConfigureIisBox.IsChecked == true;
            App.State.InstallSqlServerExpress = SqlExpressBox.IsChecked == true;

            // Only an update can reach an empty selection; a fresh install always has program
            // files on. Backup alone does not count, as it only runs alongside program files.
            if (_isUpdate && !App.State.InstallObdenixHub
                && !App.State.ConfigureHubService && !App.State.ConfigureDatabase && !App.State.InstallSqlServerExpress)
            {
                StatusText.Text = "Select at least one action for the Hub, or go back and unselect it.";
                return;
            }

            // Warn before installing a second SQL Server of the same version
            // on the machine.
            if (App.State.InstallSqlServerExpress)
            {
                var existingSqlInstances = DatabaseService.GetSameVersionSqlInstances();
                if (existingSqlInstances.Count > 0)
                {
                    var proceed = ConfirmDialog.Confirm(
                        Window.GetWindow(this),
                        "SQL Server already installed",
                        "A SQL Server of the same version is already installed on this machine (instance(s): "
                                 + string.Join(", ", existingSqlInstances) + ").\n\n"
                                 + "Installing a new SQL Server Express instance may fail or conflict with the existing "
                                 + "one — especially if a previous SQL Server installation is broken.\n\n"
                                 + "Install a new SQL Server Express instance anyway?\n\n"
                                 + "Choose No to skip it and use the existing SQL Server (you can point the Hub at it "
                                 + "on the database page).");
                    if (!proceed)
                    {
                        // Both the state and the box are cleared so going back to this page shows
                        // the declined choice.
                        App.State.InstallSqlServerExpress = false;
                        SqlExpressBox.IsChecked = false;
                    }
                }
            }

            // Marked visited only once validation passed, so a rejected click keeps the
            // first-visit defaults on return.
            App.State.HubComponentsVisited = true;
            StatusText.Text = string.Empty;
            NavigationService?.Navigate(WizardNavigator.AfterHubComponents());
        }
    }
}
