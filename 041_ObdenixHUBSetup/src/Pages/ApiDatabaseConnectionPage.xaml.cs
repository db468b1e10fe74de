/*
 * Collects the connection string the Public API will use and stores it in
 * App.State.ApiConnectionString. The constructor pre-fills the manual fields from earlier answers.
 * It then lists the Hub installs registered on this machine whose appsettings.json yields a
 * connection string. If there are any, reuse is preselected with the first Hub chosen; otherwise
 * only the manual panel is shown. Next either copies the chosen Hub's string unchanged, or
 * validates the manual fields and probes them with a short-timeout connection before storing the
 * fields and a second string built with timeout 0. _isActive, maintained by Loaded and Unloaded,
 * stops a probe that finishes after the page was left from storing anything or navigating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obdenix.HUB.Setup.Services;

namespace Obdenix.HUB.Setup.Pages
{
    /// <summary>
    /// API flow: collects the database connection for the Public API. Two sources: a Hub
    /// installation on this machine — reuse its connection — or a free text-box connection
    /// that is validated by an actual probe before continuing.
    /// </summary>
    public partial class ApiDatabaseConnectionPage : Page
    {
        /// <summary>A detected Hub connection: where it came from and its appsettings
        /// connection string.</summary>
        private sealed record HubOption(string Path, string ConnectionString)
        {
            /// <summary>
            /// Returning only the path gives the combo box, and anything else that shows items by
            /// ToString, the install path instead of the record's default text, which would include
            /// the connection string.
            /// </summary>
            public override string ToString() => Path;
        }

        /// <summary>
        /// Computed once in the constructor. UpdateSource and ValidateAndContinueAsync read it to
        /// know whether the reuse source exists at all.
        /// </summary>
        private readonly bool _hasHubs;

        public ApiDatabaseConnectionPage()
        {
            InitializeComponent();

            // Pre-fill from values already entered in this run.
            ServerNameBox.Text = App.State.DatabaseServerName ?? string.Empty;
            DatabaseNameBox.Text = App.State.DatabaseName ?? string.Empty;
            UsernameBox.Text = App.State.DatabaseUsername ?? string.Empty;

            // Detection runs synchronously during construction, reading the registry and each
            // install's appsettings.json.
            var hubs = DetectHubConnections();
            _hasHubs = hubs.Count > 0;
            if (_hasHubs)
            {
                HubComboBox.ItemsSource = hubs;
                // Selecting the first Hub means the reuse path starts with a valid selection.
                HubComboBox.SelectedIndex = 0;
                HubReusePanel.Visibility = Visibility.Visible;
                ManualRadio.Visibility = Visibility.Visible;
                HubReuseRadio.IsChecked = true;
            }
            else
            {
                // No Hub on this machine: only the manual source exists.
                HubReusePanel.Visibility = Visibility.Collapsed;
                // The manual panel is shown here directly because UpdateSource returns early when
                // there are no Hubs and never sets it.
                ManualRadio.Visibility = Visibility.Collapsed;
                ManualPanel.Visibility = Visibility.Visible;
            }
            // With Hubs present, this shows either the combo box or the manual panel, depending on
            // the radio just checked.
            UpdateSource();

            WizardPageHost.AutoScrollIntoViewOnTextChange(StatusText);
            // This page always labels Next with the install verb.
            NextButton.Content = WizardNavigator.InstallVerb();

            // Loaded fires each time the page is shown again through navigation. It clears the old
            // status and re-enables Next, which a probe still running when the page was left may
            // have disabled.
            Loaded += (_, _) =>
            {
                _isActive = true;
                ResetCheckingState();
            };
            Unloaded += (_, _) => _isActive = false;
        }

        // Connection checks can block for seconds, so the page can be left (Back/Install)
        // before CheckConnectionAsync returns — then _isActive is already false again.
        private bool _isActive;

        /// <summary>
        /// StatusText is null-checked before use; SetButtonsEnabled touches only NextButton.
        /// </summary>
        private void ResetCheckingState()
        {
            if (StatusText != null)
                StatusText.Text = string.Empty;
            SetButtonsEnabled(true);
        }

        /// <summary>
        /// This timeout is used only for the validation probe. The stored connection string is
        /// built with 0 instead.
        /// </summary>
        private const int PreCheckTimeoutSeconds = 6;

        private static List<HubOption> DetectHubConnections()
        {
            var options = new List<HubOption>();
            // Each registered Hub entry is skipped when it has no install path or when no
            // connection string can be read from its appsettings.json.
            foreach (var entry in InstallIdService.Enumerate(@"Software\Obdenix\Hub"))
            {
                if (string.IsNullOrEmpty(entry.InstallPath))
                    continue;
                var cs = DatabaseService.TryReadConnectionString(Path.Combine(entry.InstallPath, "appsettings.json"));
                if (!string.IsNullOrEmpty(cs))
                    options.Add(new HubOption(entry.InstallPath, cs));
            }
            return options;
        }

        private void SourceChanged(object sender, RoutedEventArgs e)
        {
            UpdateSource();
        }

        private void UpdateSource()
        {
            if (StatusText != null)
                StatusText.Text = string.Empty;
            // Without Hubs there is only the manual panel, which the constructor already made
            // visible.
            if (!_hasHubs)
                return;

            var reusing = HubReuseRadio.IsChecked == true;
            HubComboBox.Visibility = reusing ? Visibility.Visible : Visibility.Collapsed;
            ManualPanel.Visibility = reusing ? Visibility.Collapsed : Visibility.Visible;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService?.CanGoBack == true)
            {
                NavigationService.GoBack();
            }
        }

        private async void NextButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ConfigureAwait(true) resumes on the UI thread, so the status text, buttons and
                // navigation can be touched afterwards.
                await ValidateAndContinueAsync().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // An async void handler has no Task to carry exceptions, so every failure is
                // turned into an on-page message and a log entry here.
                SetError("Unexpected error: " + ex.Message);
                LogService.LogWarning("API database connection page failed: " + ex.Message);
            }
        }

        private async Task ValidateAndContinueAsync()
        {
            StatusText.Text = string.Empty;

            // The reuse path skips all field checks and the probe. The Hub's string is stored
            // unchanged, and the server, database and username in App.State are not updated.
            if (_hasHubs && HubReuseRadio.IsChecked == true)
            {
                // Reuse: the chosen Hub's connection is used as-is.
                if (HubComboBox.SelectedItem is not HubOption option)
                {
                    SetError("Select a Hub installation to take the connection from.");
                    return;
                }

                App.State.ApiConnectionString = option.ConnectionString;
                LogService.Log($"API will reuse the database connection from the Hub at: {option.Path}");
                NavigationService?.Navigate(WizardNavigator.AfterApiDatabaseConnection());
                return;
            }

            // Server, database and username are trimmed; the password is used exactly as typed.
            var server = (ServerNameBox.Text ?? string.Empty).Trim();
            var database = (DatabaseNameBox.Text ?? string.Empty).Trim();
            var username = (UsernameBox.Text ?? string.Empty).Trim();
            var password = PasswordBox.Password ?? string.Empty;

            if (string.IsNullOrEmpty(server))
            {
                SetError("The database server must not be empty.");
                return;
            }
            if (string.IsNullOrEmpty(database))
            {
                SetError("The database name must not be empty.");
                return;
            }
            if (string.IsNullOrEmpty(username))
            {
                SetError("The username must not be empty.");
                return;
            }
            if (string.IsNullOrEmpty(password))
            {
                SetError("The password must not be empty.");
                return;
            }
            // A password containing a single quote is rejected here, before any probe is
            // attempted.
            if (password.Contains('\''))
            {
                SetError("The password must not contain single quotes.");
                return;
            }

            // Fail fast: without this probe a wrong password only surfaces at the end of
            // a long API install.
            SetButtonsEnabled(false);
            // SetInfo leaves Next disabled while the probe runs; only SetError and the Loaded
            // reset enable it again.
            SetInfo("Validating connection...");
            try
            {
                // The probe string uses the 6-second timeout, so an unreachable server fails
                // within roughly that time.
                var probeCs = DatabaseService.BuildHubConnectionString(
                    server, database, username, password, PreCheckTimeoutSeconds);
                await DatabaseService.CheckConnectionAsync(probeCs, CancellationToken.None).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                SetError($"Cannot connect to database “{database}” on “{server}” with these credentials. " +
                         "Check the server, database name, username and password.");
                LogService.LogWarning($"API database connection check failed: {ex.Message}");
                return;
            }
            // If the page was unloaded while awaiting, nothing is stored and no navigation
            // happens. The next Loaded re-enables the button.
            if (!_isActive)
                return;

            App.State.DatabaseServerName = server;
            App.State.DatabaseName = database;
            App.State.DatabaseUsername = username;
            // The stored string is rebuilt with timeout 0 rather than reusing the probe string.
            App.State.ApiConnectionString = DatabaseService.BuildHubConnectionString(
                server, database, username, password, 0);
            LogService.Log("API database connection collected and verified (database not configured in this run).");

            StatusText.Text = string.Empty;
            NavigationService?.Navigate(WizardNavigator.AfterApiDatabaseConnection());
        }

        /// <summary>
        /// A single static brush is shared by every instance of the page for error text.
        /// </summary>
        private static readonly Brush ErrorBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xCC, 0x00, 0x00));

        private void SetError(string message)
        {
            // Re-enabling Next here lets the user correct the fields and try again after any
            // error.
            StatusText.Foreground = ErrorBrush;
            StatusText.Text = message;
            SetButtonsEnabled(true);
        }

        private void SetInfo(string message)
        {
            StatusText.Foreground = Brushes.Gray;
            StatusText.Text = message;
        }

        private void SetButtonsEnabled(bool enabled)
        {
            // Only Next is disabled, so Back stays usable during a probe, which is why _isActive
            // is tracked.
            NextButton.IsEnabled = enabled;
        }
    }
}
