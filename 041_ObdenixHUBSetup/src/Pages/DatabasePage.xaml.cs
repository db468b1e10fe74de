using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Data.SqlClient;
using Obdenix.HUB.Setup.Models;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Windows;

namespace Obdenix.HUB.Setup.Pages;

/// <summary>
/// Database choice when the Hub itself is installed. Validates server reachability before continuing.
/// </summary>
public partial class DatabasePage : Page
{
    /// <summary>
    /// Used for every pre-check connection on this page, so a server that does not answer reports
    /// back after about 6 seconds instead of hanging the page.
    /// </summary>
    private const int PreCheckTimeoutSeconds = 6;

    // ERROR_NUMBER that SQL Server returns when the login does not map to a database user (sys.messages.message_id).
    private const int ServerPrincipalCannotAccessDatabase = 916;

    private static readonly System.Windows.Media.Brush ErrorBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xCC, 0x00, 0x00));

    private bool _isActive;

    public DatabasePage()
    {
        InitializeComponent();

        ServerNameBox.Text = Prefill(App.State.DatabaseServerName, @"localhost\SQLEXPRESS");
        DatabaseNameBox.Text = Prefill(App.State.DatabaseName, "ObdenixHub");

        // Carry across selections the user already made (e.g. when this page is revisited).
        AdminUsernameBox.Text = App.State.AdminUsername ?? string.Empty;
        AdminPasswordBox.Password = App.State.AdminPassword ?? string.Empty;
        // With a freshly installed Express instance the auth choice is hidden.
        // ValidateAndContinueAsync then treats it as Windows authentication, whatever the radios
        // say.
        if (App.State.InstallSqlServerExpress)
        {
            // A SQL Server Express instance installed by this setup is reached with Windows authentication.
            AdminAuthPanel.Visibility = Visibility.Collapsed;
            WinAuthRadio.IsChecked = true;
        }
        else
        {
            SqlAuthRadio.IsChecked = App.State.AdminUseSqlAuth;
            WinAuthRadio.IsChecked = !App.State.AdminUseSqlAuth;
        }
        UpdateAdminAuthFields();

        // Keep an explicit earlier choice; otherwise default to the existing database when the Hub is already installed.
        bool create = App.State.DatabaseModeChosen
            ? App.State.CreateDatabase
            : !App.State.IsHubAlreadyInstalled;
        CreateNewRadio.IsChecked = create;
        UseExistingRadio.IsChecked = !create;
        SetTitleFromMode(create);

        WizardPageHost.AutoScrollIntoViewOnTextChange(StatusText);

        Loaded += (_, _) =>
        {
            _isActive = true;
            // A visit that was left mid-check would otherwise come back with Next disabled and a
            // stale "Checking..." text.
            ResetCheckingState();
            // Re-fill the password box from the remembered state on every visit.
            RestoreAdminPassword();
        };
        Unloaded += (_, _) => _isActive = false;

        // Typing again should let the user retry — reset any earlier check result.
        ServerNameBox.TextChanged += AnyInputChanged;
        DatabaseNameBox.TextChanged += AnyInputChanged;
    }

    /// <summary>
    /// Re-fills an empty password box with the password remembered in this wizard run.
    /// </summary>
    private void RestoreAdminPassword()
    {
        if (AdminPasswordBox is null || AdminPasswordBox.Password.Length > 0)
            return;

        // The committed password is preferred. The draft only holds what was typed before Back,
        // since Next never writes the draft.
        string remembered = !string.IsNullOrEmpty(App.State.AdminPassword) ? App.State.AdminPassword : App.State.Draft.AdminPassword;
        if (string.IsNullOrEmpty(remembered))
            return;

        // Deferred until the page has finished loading; whatever the user typed in the meantime wins.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            // Checked again inside the callback because the user may have typed before it ran.
            if (AdminPasswordBox.Password.Length is 0)
                AdminPasswordBox.Password = remembered;
        }), DispatcherPriority.Loaded);
    }

    private void RememberAdminPassword()
    {
        if (AdminPasswordBox is not null)
            App.State.Draft.AdminPassword = AdminPasswordBox.Password ?? string.Empty;
    }

    private void ResetCheckingState()
    {
        if (StatusText is not null) StatusText.Text = string.Empty;
        SetButtonsEnabled(true);
    }

    /// <summary>
    /// Only the name boxes are wired to this. Edits to the login or password do not re-enable Next
    /// until a radio changes or a check fails.
    /// </summary>
    private void AnyInputChanged(object sender, RoutedEventArgs e) => SetButtonsEnabled(true);

    /// <summary>
    /// Prefer an explicit choice from this wizard run; otherwise fall back to the default values.
    /// This makes the wizard resume smarter: details typed during a previous Back/Next loop are kept.
    /// </summary>
    private static string Prefill(string current, string fallback) => string.IsNullOrWhiteSpace(current) ? fallback : current;

    private void Mode_Checked(object sender, RoutedEventArgs e)
    {
        SetButtonsEnabled(true);
        if (StatusText is not null) StatusText.Text = string.Empty;
        SetTitleFromMode(CreateNewRadio?.IsChecked == true);
    }

    private void SetTitleFromMode(bool create)
    {
        if (PageHost is null) return; // Checked can fire during InitializeComponent, before this control is connected
        PageHost.Title = create ? "Create Database" : "Use Existing Database";
    }

    private void AdminAuth_Checked(object sender, RoutedEventArgs e)
    {
        SetButtonsEnabled(true);
        if (StatusText is not null) StatusText.Text = string.Empty;
        UpdateAdminAuthFields();
    }

    private void UpdateAdminAuthFields()
    {
        if (SqlAdminFieldsPanel is null) return; // Checked can fire during InitializeComponent, before this control is connected
        SqlAdminFieldsPanel.Visibility = SqlAuthRadio.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        // Remember the typed password so it can be restored when the page is shown again.
        RememberAdminPassword();
        if (NavigationService?.CanGoBack == true) NavigationService.GoBack();
    }

    private async void NextButton_Click(object sender, RoutedEventArgs e)
    {
        // An async void otherwise swallows the exception here — NextButton would then stay disabled forever.
        try { await ValidateAndContinueAsync(); }
        catch (Exception ex)
        {
            SetError("Unexpected error: " + ex.Message);
            SetButtonsEnabled(true);
            LogService.LogWarning($"Database server page failed: {ex.Message}");
        }
    }

    private async Task ValidateAndContinueAsync()
    {
        string server = (ServerNameBox.Text ?? string.Empty).Trim();
        string database = (DatabaseNameBox.Text ?? string.Empty).Trim();
        bool create = CreateNewRadio.IsChecked == true;
        // Hidden when the installer sets up SQL Server Express. Then the value is Windows
        // authentication even if the SQL radio was checked earlier.
        bool adminSqlAuth = AdminAuthPanel.Visibility == Visibility.Visible && SqlAuthRadio.IsChecked == true;
        string adminUser = (AdminUsernameBox.Text ?? string.Empty).Trim();
        string adminPassword = AdminPasswordBox.Password ?? string.Empty;

        // Re-validation must not leave the previous error message on screen.
        StatusText.Text = string.Empty;

        if (string.IsNullOrEmpty(server)) { SetError("Please enter a SQL Server instance."); return; }
        if (string.IsNullOrEmpty(database)) { SetError("Please enter a database name."); return; }
        if (adminSqlAuth)
        {
            if (string.IsNullOrEmpty(adminUser)) { SetError("Please enter the SQL Server admin login."); return; }
            if (string.IsNullOrEmpty(adminPassword)) { SetError("Please enter the SQL Server admin password."); return; }
        }

        // The name is rejected here so it never carries a quote or bracket into a T-SQL identifier
        // or literal.
        if (database.IndexOfAny(new[] { ']', '[', '\'', '"' }) >= 0)
        {
            SetError("Database name must not contain quotes or brackets.");
            return;
        }

        // A SQL instance this installer is about to install is empty definitionally: no database, no login — whatever this page says, the Hub cannot connect to it.
        if (App.State.InstallSqlServerExpress && !create)
        {
            var choice = MessageBox.Show(
                "You chose to install a new SQL Server Express instance, but \"Use an existing database and user\" is selected.\n\n" +
                "A freshly installed instance is empty — without a database and login the Hub cannot connect and will not start.\n\n" +
                "Continue anyway?",
                "Create database and user?", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
            // Anything but an explicit Yes stays on the page. The default button is No.
            if (choice is not MessageBoxResult.Yes) return;
        }

        // Save everything the user explicitly chose in this wizard run before any DB check.
        App.State.DatabaseServerName = server;
        App.State.DatabaseName = database;
        // All choices are written before any server check. If a check fails, state already holds
        // the new answers, and ClearDatabase stays false until a confirmation.
        App.State.CreateDatabase = create;
        // From here on the choice is deliberate: a revisited wizard must keep it instead of re-guessing from what the machine once had.
        App.State.DatabaseModeChosen = true;
        // A confirmation from a previous confirmed click belongs to a different choice now — the database that has to be cleared is the one checked below.
        App.State.ClearDatabase = false;
        // Explicit answer for detection: an existing config must not be able to override what was just chosen here.
        App.State.DatabaseTargetExplicit = true;

        // Persist the chosen admin authentication method and credentials (WindowsAuth = generated SQL login).
        App.State.AdminUseSqlAuth = adminSqlAuth;
        // Credentials are blanked for Windows authentication, so stale SQL credentials never reach
        // later steps.
        App.State.AdminUsername = adminSqlAuth ? adminUser : string.Empty;
        App.State.AdminPassword = adminSqlAuth ? adminPassword : string.Empty;

        // A SQL Server Express instance that is still to be installed cannot be reached yet,
        // and with Windows authentication there are no credentials to pre-test.
        if (adminSqlAuth && !App.State.InstallSqlServerExpress)
        {
            // Disabled while checks run. Every return after this must go through SetError, or Next
            // stays disabled. The early return on !_isActive is covered by Loaded resetting the
            // buttons.
            SetButtonsEnabled(false);
            SetInfo("Checking admin connection...");
            try
            {
                // Preflight against master — no user database is needed for the connection test.
                string adminConn = DatabaseService.BuildAdminConnectionString(server, "master", true, adminUser, adminPassword, PreCheckTimeoutSeconds);
                await DatabaseService.CheckConnectionAsync(adminConn).ConfigureAwait(true);
                // The page was left while the await ran. Its controls must not be touched or
                // navigated from.
                if (!_isActive) return;
            }
            catch (Exception shex)
            {
                SetError(
                    $"Cannot connect to SQL Server “{server}” with the admin login. " +
                    "Check the server name, that it is running, and the login/password.");
                LogService.LogWarning($"Admin connection check failed: {shex.Message}");
                return;
            }
        }

        // Check whether the database exists, so the chosen mode fits what the server holds.
        if (!App.State.InstallSqlServerExpress)
        {
            SetButtonsEnabled(false);
            SetInfo("Checking database...");
            try
            {
                // Explicit timeout (instead of 15-s fallback) — the ERROR/OK state should be visible to the user after seconds, not minutes if the server is unresponsive.
                bool exists = await DatabaseService.DatabaseExistsAsync(server, database, adminSqlAuth, adminUser, adminPassword, PreCheckTimeoutSeconds).ConfigureAwait(true);
                if (!_isActive) return;

                // The mode must match the server: create needs a missing name, reuse needs an
                // existing one.
                if (create && exists)
                {
                    SetError($"A database named '{database}' already exists on {server}. " +
                             "Switch to 'Use an existing database', or drop the database first.");
                    return;
                }
                if (!create && !exists)
                {
                    SetError($"No database named '{database}' was found on {server}. " +
                             "Switch to 'Create a new database', or check the name/server.");
                    return;
                }

                // The name exists — but "exists with content" is fine, as long as the content is the Hub's own tables. Only a non-Hub database has to be confirmed to be cleared.
                if (!create && exists && !await ConfirmClearIfNotEmptyAsync(server, database, adminSqlAuth, adminUser, adminPassword))
                    return;
            }
            catch (Exception chkEx)
            {
                LogService.LogWarning($"Database reachability check failed: {chkEx.Message}");
                SetError($"Cannot reach SQL Server “{server}”. Check that the instance name is correct and the server is running.");
                return;
            }
        }

        NavigationService?.Navigate(WizardNavigator.AfterDatabaseHost());
    }

    /// <summary>
    /// False blocks continuing — the user did not confirm the clear-down, or something is in the way.
    /// </summary>
    private async Task<bool> ConfirmClearIfNotEmptyAsync(string server, string database, bool adminSqlAuth, string adminUser, string adminPassword)
    {
        SetInfo("Checking the database contents...");

        DatabaseContent content;
        try
        {
            content = await DatabaseService.ClassifyDatabaseAsync(server, database, adminSqlAuth, adminUser, adminPassword, PreCheckTimeoutSeconds);
        }
        catch (SqlException ex) when (ex.Number == ServerPrincipalCannotAccessDatabase || DatabaseService.IsCannotOpenDatabase(ex))
        {
            // “Cannot open database … The login failed.” lands here too — it is the same refusal, just one connection further in.
            if (!_isActive) return false;
            SetError(
                $"The database login cannot open the database “{database}” on {server}. " +
                "Creating the Obdenix Hub schema needs a login that is a sysadmin or a member of db_owner in that database.");
            return false;
        }
        catch (Exception ex)
        {
            // Contents could not be read — onward; the schema step gives the proper message if the cause is still there.
            LogService.LogWarning($"Could not classify the target database: {ex.Message}");
            StatusText.Text = string.Empty;
            // An unreadable content check does not block. ClearDatabase stays false, so nothing is
            // cleared on this path.
            return true;
        }
        if (!_isActive) return false;

        StatusText.Text = string.Empty;

        // A database that is reused or cleared needs a login that may set it up.
        if (content is DatabaseContent.ObdenixHub or DatabaseContent.Foreign)
        {
            SetInfo("Checking whether the database login can set up the database...");
            var (canSetUp, reason) = await DatabaseService.TryCanAdminMapLoginAsync(server, database, adminSqlAuth, adminUser, adminPassword, PreCheckTimeoutSeconds);
            if (!_isActive) return false;
            if (!canSetUp)
            {
                SetError(
                    $"The database login cannot set up the database “{database}”: {reason}. " +
                    "Creating the Obdenix Hub schema needs a login that is a sysadmin or a member of db_owner in that database.");
                return false;
            }

            StatusText.Text = string.Empty;
        }

        // Only a database that is neither empty nor a Hub database has to be cleared first.
        if (content is not DatabaseContent.Foreign)
            return true;

        bool confirmed = ConfirmDialog.Confirm(
            Window.GetWindow(this),
            "Clear the selected database?",
            $"The database “{database}” on {server} is not empty and is not a Obdenix Hub database.\n\n" +
            "Obdenix Hub can only be set up in an empty database. If you continue, every table, view, procedure and row that database currently holds is permanently deleted, and the Obdenix Hub schema is created in it.\n\n" +
            DescribeUndo(database),
            "I confirm, that the selected database gets cleared");
        if (!confirmed)
        {
            SetError($"The database “{database}” is not empty. Confirm that it may be cleared, choose an empty or an existing Obdenix Hub database, or create a new one.");
            return false;
        }

        // Set only after an explicit confirmation. It is the sole place in this page that allows
        // clearing.
        App.State.ClearDatabase = true;
        LogService.Log($"User confirmed clearing the non-empty database '{database}' on {server}.");
        return true;
    }

    /// <summary>
    /// Tells whether the data can be brought back after the database is cleared.
    /// </summary>
    private static string DescribeUndo(string database)
    {
        // The backup is named as a way back only when the planned backup target is this same
        // database, compared case-insensitively as SQL Server names usually are.
        if (App.State.TryGetPlannedBackupTarget(out _, out string backupTarget) &&
            string.Equals(backupTarget, database, StringComparison.OrdinalIgnoreCase))
        {
            return "Setup backs the database up before it clears it, and names that backup file if the installation fails. That backup is the only way back — make your own as well if this data still matters.";
        }
        return "There is no undo. Make a backup first if this data still matters.";
    }

    private void SetError(string message)
    {
        // Every error re-enables Next, so a failed check always leaves the user able to retry.
        StatusText.Foreground = ErrorBrush;
        StatusText.Text = message;
        SetButtonsEnabled(true);
    }

    private void SetInfo(string message)
    {
        // It leaves the buttons alone. Callers disable Next themselves before a long check.
        StatusText.Foreground = System.Windows.Media.Brushes.Gray;
        StatusText.Text = message;
    }

    private void SetButtonsEnabled(bool enabled) => NextButton.IsEnabled = enabled;
}
