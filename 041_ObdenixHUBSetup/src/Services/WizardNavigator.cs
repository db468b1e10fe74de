using Obdenix.HUB.Setup.Pages;
using System.Windows.Controls;

namespace Obdenix.HUB.Setup.Services;

internal static class WizardNavigator
{
    public static Page AfterWelcome()
    {
        return new ProductSelectionPage();
    }

    public static Page AfterProductSelection()
    {
        return new InstallPathsPage();
    }

    public static Page AfterInstallPaths()
    {
        return FirstComponentPage();
    }

    /// <summary>First screen of the component selection in the fixed HUB → Backup → API order.</summary>
    private static Page FirstComponentPage()
    {
        // The order here sets which page comes first: Hub, then API, then the shared pages.
        if (App.State.HubInScope) return new HubComponentsPage();
        if (App.State.ApiInScope) return new ApiComponentsPage();

        return AfterAllComponents();
    }

    /// <summary>After choosing which Obdenix Hub components to install/update.</summary>
    public static Page AfterHubComponents()
    {
        // Backup location comes right after the Hub components. Only relevant
        // for update + backup.
        return ShowsBackupLocation() ? new BackupLocationPage() : AfterBackupLocation();
    }

    /// <summary>After choosing the DB backup target.</summary>
    public static Page AfterBackupLocation()
    {
        return App.State.ApiInScope ? new ApiComponentsPage() : AfterAllComponents();
    }

    /// <summary>Whether the backup location page applies: updating an installed Hub with a backup requested.</summary>
    internal static bool ShowsBackupLocation()
    {
        // These are the same conditions that make HubComponentsIsLastInput report that a backup
        // page follows.
        return App.State.HubInScope
            && App.State.InstallObdenixHub
            && App.State.IsHubAlreadyInstalled
            && App.State.BackupDatabase;
    }

    /// <summary>Whether the backup location page is the last page with user input.</summary>
    internal static bool BackupLocationIsLastInput()
    {
        // Must stay consistent with the routing after the backup page; if any of these is set,
        // another input page follows.
        return !App.State.ApiInScope
            && !App.State.ConfigureHubService
            && !App.State.ConfigureDatabase;
    }

    /// <summary>Whether the API components selection page is the last page with user input.</summary>
    internal static bool ApiComponentsIsLastInput(bool configureApiService, bool reconfigureApiDb)
    {
        // On a fresh API install a later page always follows, such as the database connection.
        if (!App.State.IsApiAlreadyInstalled)
            return false;

        if (App.State.HubInScope)
            return false;

        // The parameter holds the page's pending, uncommitted choice; the Hub service flag comes
        // from the shared state.
        if (configureApiService || App.State.ConfigureHubService)
            return false; // service configuration page follows

        if (reconfigureApiDb)
            return false;

        return true;
    }

    /// <summary>Whether the Hub component selection is the last page with user input.</summary>
    internal static bool HubComponentsIsLastInput(bool updateBinaries, bool createBackup, bool configureHubService, bool configureDatabase)
    {
        if (!App.State.IsHubAlreadyInstalled)
            return false;

        // Matches ShowsBackupLocation, but uses the page's pending values because the state may
        // not be updated yet.
        if (updateBinaries && createBackup)
            return false; // backup location page follows

        if (App.State.ApiInScope)
            return false; // API selection page follows

        if (configureHubService || App.State.ConfigureApiService)
            return false; // service configuration page follows

        if (configureDatabase)
            return false;

        return true;
    }

    /// <summary>Whether the service configuration page is the last page with user input.</summary>
    internal static bool ServiceConfigurationIsLastInput()
    {
        if (ShowsUserAuthentication())
            return false;

        if (App.State.ConfigureDatabase)
            return false;

        if (ShouldPromptApiDbConnection())
            return false;

        return true;
    }

    public static Page AfterApiComponents()
    {
        return AfterAllComponents();
    }

    /// <summary>
    /// Everything that depends on the full install plan but not on any component
    /// selection: the implicit dependencies (ApplyImplicitDependencies) and the
    /// routing after the last component selection page.
    /// </summary>
    private static Page AfterAllComponents()
    {
        // Runs on every route that leaves the component pages, so the dependencies are applied
        // before any later page reads the flags.
        App.State.ApplyImplicitDependencies();

        if (App.State.ConfigureHubService || App.State.ConfigureApiService)
        {
            return new ServiceConfigurationPage();
        }

        return AfterServiceConfiguration();
    }

    public static Page AfterServiceConfiguration()
    {
        // User authentication is only asked on a fresh Hub install.
        if (ShowsUserAuthentication())
        {
            return new UserAuthenticationPage();
        }

        return DatabaseRouting();
    }

    /// <summary>Whether the user authentication page applies for the current install plan.</summary>
    internal static bool ShowsUserAuthentication()
    {
        // This route and ServiceConfigurationIsLastInput both rely on it; changing it shifts which
        // page is treated as last.
        return App.State.HubInScope
            && App.State.InstallObdenixHub
            && !App.State.IsHubAlreadyInstalled;
    }

    public static Page AfterUserAuthentication()
    {
        return DatabaseRouting();
    }

    /// <summary>Database page when a Obdenix Hub database deployment is planned, otherwise database connection or progress.</summary>
    private static Page DatabaseRouting()
    {
        if (App.State.ConfigureDatabase)
        {
            return new DatabasePage();
        }

        if (ShouldPromptApiDbConnection())
        {
            return new ApiDatabaseConnectionPage();
        }

        return new SetupProgressPage();
    }

    public static Page AfterDatabaseHost()
    {
        return new DatabaseUserPage();
    }

    public static Page AfterDatabaseUser()
    {
        return new SetupProgressPage();
    }

    public static Page AfterApiDatabaseConnection()
    {
        return new SetupProgressPage();
    }

    /// <summary>
    /// Whether the API database connection page applies: the API is in scope,
    /// this setup doesn't deploy the database itself, the run is not silent, and
    /// no connection string was given.
    /// </summary>
    internal static bool ShouldPromptApiDbConnection()
    {
        if (!App.State.ApiInScope || App.State.ConfigureDatabase || App.State.IsSilent)
        {
            return false;
        }

        // An already-installed API keeps its existing connection unless a DB reconfiguration was
        // chosen.
        if (App.State.IsApiAlreadyInstalled && !App.State.ReconfigureApiDb)
        {
            return false;
        }

        // A connection string given via parameters represents the desired end
        // state — no prompt.
        if (!string.IsNullOrEmpty(App.State.ApiConnectionString))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The install/update verb used in the wizard headings: "Update" when an
    /// already-installed Hub or API in scope is being updated, otherwise "Install".
    /// </summary>
    internal static string InstallVerb()
    {
        // Only a product in scope counts, so an installed product outside this run does not turn
        // the heading into "Update".
        bool isUpdate =
            (App.State.HubInScope && App.State.IsHubAlreadyInstalled) ||
            (App.State.ApiInScope && App.State.IsApiAlreadyInstalled);

        return isUpdate ? "Update" : "Install";
    }

    public static Page AfterSetupProgress()
    {
        return new InstallationFinishedPage();
    }

    public static Page Cancelled()
    {
        return new CancelledPage();
    }

    public static Page Failed(string message, bool servicePortBlocked = false)
    {
        return new InstallationFailedPage(message, servicePortBlocked);
    }
}
