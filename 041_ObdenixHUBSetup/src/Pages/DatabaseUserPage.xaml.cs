using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obdenix.HUB.Setup.Models;
using Obdenix.HUB.Setup.Services;

namespace Obdenix.HUB.Setup.Pages;

public partial class DatabaseUserPage : Page
{
    /// <summary>
    /// Per-check time budget, in seconds, for the login permission pre-checks. SQL Server may respond
    /// to those attempts slowly (for example when it has to resolve domain accounts), so each check
    /// is bounded by this timeout.
    /// </summary>
    private const int PreCheckTimeoutSeconds = 6;

    /// <summary>
    /// Set while the page is loaded. An in-flight login check that finishes after the page was left
    /// finds this flag false and stops.
    /// </summary>
    private bool _isActive;

    public DatabaseUserPage()
    {
        InitializeComponent();
        // A saved username that is empty or only whitespace falls back to "pbhub".
        UsernameBox.Text = Prefill(App.State.DatabaseUsername, "pbhub");
        // Until the mode has been chosen on this page, it follows the database choice: a new
        // database defaults to a new login, an existing database to an existing login.
        var createLogin = App.State.LoginModeChosen
            ? App.State.CreateLogin
            : App.State.CreateDatabase;
        CreateUserRadio.IsChecked = createLogin;
        UseExistingUserRadio.IsChecked = !createLogin;
        UpdateMode();
        // Errors (length/format, "already exists", permission refusals) appear here above the Next
        // button; see SetError.
        WizardPageHost.AutoScrollIntoViewOnTextChange(StatusText);
        NextButton.Content = WizardNavigator.InstallVerb();

        Loaded += (_, _) =>
        {
            // Set before restoring input so that checks started on this visit see the page as
            // active; Unloaded clears it again when the page is left.
            _isActive = true;
            RestorePageInput();
            ResetCheckingState();
        };
        Unloaded += (_, _) => _isActive = false;
        UsernameBox.TextChanged += AnyInputChanged;
        PasswordBox.PasswordChanged += AnyInputChanged;
        ConfirmPasswordBox.PasswordChanged += AnyInputChanged;
    }

    /// <summary>
    /// Re-enable Next whenever the input changes, so the page never strands on a disabled button.
    /// </summary>
    private void AnyInputChanged(object sender, RoutedEventArgs e) => SetButtonsEnabled(true);

    /// <summary>
    /// Re-applies the input saved by the previous visit: the login mode, the username and the
    /// password fields.
    /// </summary>
    /// <remarks>
    /// The password boxes are filled at <see cref="System.Windows.Threading.DispatcherPriority.Loaded"/>,
    /// after the page has been loaded.
    /// </remarks>
    private void RestorePageInput()
    {
        var draft = App.State.Draft;
        if (!draft.DatabaseUserVisited)
            return;

        CreateUserRadio.IsChecked = draft.CreateLogin;
        UseExistingUserRadio.IsChecked = !draft.CreateLogin;

        if (!string.IsNullOrEmpty(draft.Username))
            UsernameBox.Text = draft.Username;

        UpdateMode();
        LogService.Log(
            $"Database user page: restoring the input of the previous visit " +
            $"(password kept: {(draft.Password.Length > 0 ? "yes" : "no")}, " +
            $"confirmation kept: {(draft.ConfirmPassword.Length > 0 ? "yes" : "no")}).");

        // Queued at Loaded priority, so it runs after this Loaded handler has returned.
        // RestorePasswordBoxes fills only boxes that are still empty, so anything already in a box
        // is kept.
        Dispatcher.BeginInvoke(
            new Action(RestorePasswordBoxes),
            System.Windows.Threading.DispatcherPriority.Loaded);
    }

    /// <summary>
    /// Fills each password box with the value saved for this session, but only where the box is
    /// still empty.
    /// </summary>
    private void RestorePasswordBoxes()
    {
        var draft = App.State.Draft;
        if (PasswordBox.Password.Length == 0 && !string.IsNullOrEmpty(draft.Password))
            PasswordBox.Password = draft.Password;
        if (ConfirmPasswordBox.Password.Length == 0 && !string.IsNullOrEmpty(draft.ConfirmPassword))
            ConfirmPasswordBox.Password = draft.ConfirmPassword;
    }

    /// <summary>
    /// Saves the visible input to the draft so <see cref="RestorePageInput"/> finds it on the next
    /// visit. Called when the user goes Back.
    /// </summary>
    private void RememberPageInput()
    {
        var draft = App.State.Draft;
        draft.DatabaseUserVisited = true;
        // Anything but a checked "Create" radio, including an indeterminate state, is saved as
        // "use an existing user".
        draft.CreateLogin = CreateUserRadio.IsChecked == true;
        draft.Username = UsernameBox.Text ?? string.Empty;
        draft.Password = PasswordBox.Password ?? string.Empty;
        draft.ConfirmPassword = ConfirmPasswordBox.Password ?? string.Empty;
    }

    private static string Prefill(string? current, string fallback)
        => string.IsNullOrWhiteSpace(current) ? fallback : current!;

    private void Mode_Checked(object sender, RoutedEventArgs e) => UpdateMode();

    private void UpdateMode()
    {
        // Switching mode clears the status message and re-enables Next, since a message about the
        // other mode no longer applies.
        SetButtonsEnabled(true);
        if (StatusText != null) StatusText.Text = string.Empty;

        // CreateUserRadio has IsChecked="True" in XAML, so Mode_Checked fires during
        // InitializeComponent, before the elements declared later in the XAML have been created.
        // These null checks, and the one on StatusText above, cover that first call.
        if (ConfirmPasswordLabel == null || ConfirmPasswordBox == null)
            return;

        var creating = CreateUserRadio.IsChecked == true;
        var visibility = creating ? Visibility.Visible : Visibility.Collapsed;
        ConfirmPasswordLabel.Visibility = visibility;
        ConfirmPasswordBox.Visibility = visibility;

        IntroText.Text = creating
            ? "Credentials for the new SQL login the Hub will use."
            : "Credentials of the existing SQL login the Hub will use.";
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        RememberPageInput();
        if (NavigationService?.CanGoBack == true) NavigationService.GoBack();
    }

    /// <summary>
    /// An exception in an async void handler would otherwise escape to the dispatcher. Here it is
    /// shown, Next is re-enabled and the exception is logged.
    /// </summary>
    private async void NextButton_Click(object sender, RoutedEventArgs e)
    {
        // Guard against exceptions in the async void path.
        try
        {
            await ValidateAndContinueAsync();
        }
        catch (Exception ex)
        {
            SetError("Unexpected error: " + ex.Message);
            SetButtonsEnabled(true);
            LogService.LogWarning("Database user page failed: " + ex.Message);
        }
    }

    private async Task ValidateAndContinueAsync()
    {
        // Only the username is trimmed; passwords are used exactly as typed.
        var username = (UsernameBox.Text ?? string.Empty).Trim();
        var password = PasswordBox.Password ?? string.Empty;
        var confirm = ConfirmPasswordBox.Password ?? string.Empty;
        var creating = CreateUserRadio.IsChecked == true;
        var server = App.State.DatabaseServerName ?? string.Empty;
        var database = App.State.DatabaseName ?? string.Empty;

        StatusText.Text = string.Empty;

        if (string.IsNullOrEmpty(username))
        {
            SetError("Username is required.");
            return;
        }

        // A new login name must pass the stricter identifier rule. An existing login only has to
        // avoid characters that break quoting, since its name was fixed when it was created.
        if (creating)
        {
            if (!SqlEscape.IsSafeLoginName(username))
            {
                SetError("Username must start with a letter or underscore and contain only letters, digits and underscores.");
                return;
            }
        }
        else
        {
            // Quotes, brackets and semicolons would break out of a SQL literal, identifier or
            // connection string value.
            if (username.IndexOfAny(new[] { '\'', ']', '[', ';' }) >= 0)
            {
                SetError("Username must not contain quotes, brackets or semicolons.");
                return;
            }
        }

        if (string.IsNullOrEmpty(password))
        {
            SetError("Password is required.");
            return;
        }

        if (creating && password != confirm)
        {
            SetError("Passwords do not match.");
            return;
        }

        // Enforce the SQL Server password policy before the installer is allowed to go further,
        // so a new login is not refused only at the end of the installation. Existing logins are
        // exempt: they were accepted when they were created.
        if (creating && !SqlPasswordPolicy.IsValid(password, username, out var policyViolation))
        {
            SetError(policyViolation);
            return;
        }

        // These values are stored before the pre-checks run, so the state holds them even when a
        // check then refuses to continue.
        App.State.DatabaseUsername = username;
        App.State.DatabasePassword = password;
        App.State.CreateLogin = creating;
        App.State.LoginModeChosen = true;

        // Connection string the Hub will use.
        App.State.ConnectionString = DatabaseService.BuildHubConnectionString(
            server, database, username, password);

        // When SQL Server Express is installed by the setup, the server does not exist yet, so the
        // pre-checks are skipped.
        if (!App.State.InstallSqlServerExpress)
        {
            if (creating)
            {
                if (!await ConfirmNewLoginPossibleAsync(server, database, username))
                    return;
            }
            else
            {
                if (!await ConfirmExistingLoginUsableAsync(server, database, username, password))
                    return;
            }
        }

        // The user may have used Back while a check was still awaiting; in that case
        // the page was navigated away from and navigating again here would add a duplicate
        // entry to the wizard history.
        if (!_isActive) return;

        NavigationService?.Navigate(WizardNavigator.AfterDatabaseUser());
    }

    // ------------------------------------------------------------------------
    // Pre-checks before leaving the page
    // ------------------------------------------------------------------------

    /// <summary>
    /// "Create a new user" — refuse early if a login with that name already exists, or if the
    /// login used in the previous step cannot create another login or add database users. Either
    /// would otherwise only surface during the installation.
    /// </summary>
    private async Task<bool> ConfirmNewLoginPossibleAsync(string server, string database, string username)
    {
        // On this path Next stays disabled after a successful check until the page navigates or
        // the input changes; SetError re-enables it on every refusal.
        SetButtonsEnabled(false);
        SetInfo("Checking login...");

        try
        {
            var exists = await DatabaseService.LoginExistsAsync(
                server, username,
                App.State.AdminUseSqlAuth,
                App.State.AdminUsername,
                App.State.AdminPassword);
            if (exists)
            {
                SetError($"A SQL Server login named '{username}' already exists on {server}. " +
                         $"Choose a different username, switch to 'Use an existing user', or drop the login first.");
                return false;
            }
        }
        catch (Exception ex)
        {
            // A failed existence check only logs a warning; the page goes on to the next check
            // instead of blocking on it.
            LogService.LogWarning("Login existence check failed: " + ex.Message);
        }

        // Each await may finish after the user has gone Back; in that case nothing more is shown
        // and the method reports failure, so no navigation follows.
        if (!_isActive) return false;
        SetInfo("Checking whether the setup login can create the login...");

        try
        {
            var (canCreate, reason) = await DatabaseService.TryCanAdminCreateLoginAsync(
                server,
                App.State.AdminUseSqlAuth,
                App.State.AdminUsername,
                App.State.AdminPassword,
                connectTimeoutSeconds: PreCheckTimeoutSeconds);
            if (!_isActive) return false;
            if (!canCreate)
            {
                SetError($"The database login selected in the previous step cannot create the SQL login " +
                         $"“{username}”: {reason}. Use a setup login with sufficient rights, or switch to " +
                         $"'Use an existing user' and name a login that already exists.");
                return false;
            }
        }
        catch (Exception ex)
        {
            // As above, a permission check that throws does not block; only a definite "cannot"
            // refuses.
            LogService.LogWarning("Create-login permission check failed: " + ex.Message);
        }

        if (!_isActive) return false;
        // When the setup creates the database itself, there is no existing database to map the
        // login into, so this check runs only for an existing database.
        if (!App.State.CreateDatabase)
        {
            // The new login has to be added to the existing database, which needs a setup login
            // with sufficient rights on that database.
            SetInfo("Checking whether the setup login can grant access...");
            try
            {
                var (canMap, reason) = await DatabaseService.TryCanAdminMapLoginAsync(
                    server, database,
                    App.State.AdminUseSqlAuth,
                    App.State.AdminUsername,
                    App.State.AdminPassword,
                    connectTimeoutSeconds: PreCheckTimeoutSeconds);
                if (!_isActive) return false;
                if (!canMap)
                {
                    SetError($"The database login selected in the previous step cannot add the new login " +
                             $"“{username}” to the database “{database}”: {reason}. Use a setup login with " +
                             $"sufficient rights on that database.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // A failed mapping check is logged and does not block the user.
                LogService.LogWarning("Add-user permission check failed: " + ex.Message);
            }
        }

        if (!_isActive) return false;
        StatusText.Text = string.Empty;
        return true;
    }

    /// <summary>
    /// "Use an existing user" — accept the login when it already opens <paramref name="database"/>,
    /// or when the setup login can add it to that database.
    /// </summary>
    private async Task<bool> ConfirmExistingLoginUsableAsync(
        string server, string database, string username, string password)
    {
        SetButtonsEnabled(false);
        SetInfo("Validating connection...");

        try
        {
            // First, whether the login authenticates at all, checked against master. A login that
            // cannot connect is rejected here.
            try
            {
                // The check against master uses the shorter pre-check TCP timeout, so an
                // unreachable server fails in about six seconds rather than after the default
                // connect timeout.
                await DatabaseService.CheckConnectionAsync(
                    DatabaseService.BuildHubConnectionString(server, "master", username, password,
                        connectTimeoutSeconds: PreCheckTimeoutSeconds));
            }
            catch (Microsoft.Data.SqlClient.SqlException ex) when (DatabaseService.IsCannotOpenDatabase(ex))
            {
                // Authenticated, but master cannot be opened; the named database may still be
                // openable, which the next check answers.
                LogService.Log($"SQL login '{username}' authenticated but cannot open 'master'; " +
                               $"continuing with the database check.");
            }
            catch (Microsoft.Data.SqlClient.SqlException ex)
            {
                SetError("Cannot connect with these credentials: " + ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                SetError("Cannot connect: " + ex.Message);
                return false;
            }

            if (!_isActive) return false;

            // When the setup creates the database, authenticating is enough; mapping the login
            // happens during the installation.
            if (App.State.CreateDatabase)
            {
                StatusText.Text = string.Empty;
                return true;
            }

            // Second, whether the login already reaches the database.
            try
            {
                await DatabaseService.CheckConnectionAsync(
                    DatabaseService.BuildHubConnectionString(server, database, username, password,
                        connectTimeoutSeconds: PreCheckTimeoutSeconds));
                if (!_isActive) return false;
                StatusText.Text = string.Empty;
                return true;
            }
            catch (Microsoft.Data.SqlClient.SqlException ex)
            {
                // Any SqlException here, whether a refused login to the database or something
                // else, falls through to the mapping check instead of refusing.
                LogService.Log($"SQL login '{username}' cannot open database '{database}' yet " +
                               $"({ex.Message.Trim()}) — checking whether the setup login can add it.");
            }

            // The login cannot open that database yet, so the setup login has to be able to add
            // it to the database.
            if (!_isActive) return false;
            SetInfo("Checking whether the setup login can grant access...");
            // Unlike the new-login path, an exception from this check is not caught here; it
            // reaches NextButton_Click, which shows it as an unexpected error.
            var (canMap, reason) = await DatabaseService.TryCanAdminMapLoginAsync(
                server, database,
                App.State.AdminUseSqlAuth,
                App.State.AdminUsername,
                App.State.AdminPassword,
                connectTimeoutSeconds: PreCheckTimeoutSeconds);
            if (!_isActive) return false;
            if (!canMap)
            {
                SetError(
                    $"The SQL login “{username}” has no access to the database “{database}”, and the " +
                    $"database login selected in the previous step cannot grant it: {reason}. " +
                    $"Use a setup login with sufficient rights on that database, or a Hub login that " +
                    $"already has access.");
                return false;
            }

            // Accepting here means the installation must add the login to the database; only the
            // setup login's ability to do that has been confirmed.
            LogService.Log($"SQL login '{username}' will be added to database '{database}' during the installation.");
            StatusText.Text = string.Empty;
            return true;
        }
        finally
        {
            // Every exit from this method, including an exception, leaves Next enabled again.
            SetButtonsEnabled(true);
        }
    }

    private void ResetCheckingState()
    {
        if (StatusText != null) StatusText.Text = string.Empty;
        // Each visit starts with no leftover status message and an enabled Next button.
        SetButtonsEnabled(true);
    }

    // ------------------------------------------------------------------------
    // UI helpers
    // ------------------------------------------------------------------------

    private static readonly Brush ErrorBrush = new SolidColorBrush(Color.FromRgb(0xCC, 0x00, 0x00));

    private void SetError(string message)
    {
        StatusText.Foreground = ErrorBrush;
        StatusText.Text = message;
        // Every error leaves Next enabled, so the user can correct the input and try again.
        SetButtonsEnabled(true);
    }

    private void SetInfo(string message)
    {
        StatusText.Foreground = System.Windows.Media.Brushes.Gray;
        StatusText.Text = message;
    }

    private void SetButtonsEnabled(bool enabled)
    {
        // Only Next is toggled. Back stays usable during a check, which is why the checks test
        // _isActive after each await.
        if (NextButton != null) NextButton.IsEnabled = enabled;
    }
}
