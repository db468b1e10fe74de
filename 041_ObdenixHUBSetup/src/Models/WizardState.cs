/*
 * Collects every choice the setup wizard makes for the hub and its API component, reconciles those
 * choices, and turns them into an InstallInfo plan. Pages and silent-mode input set the flags and
 * strings. ApplySilentComponentDefaults fills in components when only a path was given.
 * ResolveHubTargetFromPath and ResolveApiTargetFromPath inspect disk and registry to decide
 * whether a target is a fresh install, an update or a migration, and set the installed version and
 * detected folder. ApplyImplicitDependencies reads that resolved state to force dependent flags,
 * and ToPlan then copies the reconciled values into the plan. The static probe delegates hold the
 * filesystem, IIS, service and manifest checks used by the hub resolve step, and can be
 * reassigned.
 */
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Shared.Services;
using Obdenix.HUB.Setup.Tasks;

namespace Obdenix.HUB.Setup.Models;

public sealed class WizardState
{
    /// <summary>
    /// When set without any hub component flag, ApplySilentComponentDefaults selects the default
    /// hub components and puts the hub in scope.
    /// </summary>
    public bool InstallPathProvided { get; set; }

    /// <summary>
    /// API counterpart of InstallPathProvided: with no API component selected it turns on API
    /// install and service configuration.
    /// </summary>
    public bool ApiInstallPathProvided { get; set; }

    public bool InstallObdenixHub { get; set; }

    public bool InstallNetHostingBundle { get; set; }

    public bool ConfigureHubService { get; set; }

    public bool InstallSqlServerExpress { get; set; }

    public bool InstallObdenixHubApi { get; set; }

    public bool ConfigureApiService { get; set; }

    public bool RemoveOldFolders { get; set; }

    public bool HubMigrationOfferDecided { get; set; }

    public bool ApiMigrationOfferDecided { get; set; }

    /// <summary>
    /// There is no separate migration flag: a non-empty source path is the switch, so clearing
    /// HubMigrateFromPath turns migration off. While active, ApplyImplicitDependencies forces hub
    /// install and service configuration.
    /// </summary>
    public bool HubMigrationActive => !string.IsNullOrEmpty(HubMigrateFromPath);

    public bool ApiMigrationActive => !string.IsNullOrEmpty(ApiMigrateFromPath);

    /// <summary>
    /// A full hub migration takes precedence. When both HubMigrateFromPath and
    /// HubDataMigrateFromPath are set, this is false, and ToPlan passes an empty data-migration
    /// path.
    /// </summary>
    public bool HubDataOnlyMigrationActive => !HubMigrationActive
        && !string.IsNullOrEmpty(HubDataMigrateFromPath);

    /// <summary>
    /// Endpoints are read from the old folder while migrating. For example, HubMigrateFromPath
    /// "D:\Old" yields "D:\Old" even when InstallPath is set.
    /// </summary>
    public string HubEndpointSourcePath => HubMigrationActive ? HubMigrateFromPath : InstallPath;

    public string ApiEndpointSourcePath => ApiMigrationActive ? ApiMigrateFromPath : ApiInstallPath;

    public bool IgnorePortConflicts { get; set; }

    public bool HubHttpsEnabled { get; set; }

    public bool HubKeepExistingCert { get; set; }

    /// <summary>
    /// Null means nothing was chosen. ToPlan turns null into an empty array, and
    /// ClearHubComponentSelection resets this back to null.
    /// </summary>
    public List<IisEndpointChoice>? HubSelectedIisEndpoints { get; set; }

    public List<IisEndpointChoice>? ApiSelectedIisEndpoints { get; set; }

    public bool ApiHttpsEnabled { get; set; }

    public bool ApiKeepExistingCert { get; set; }

    /// <summary>
    /// The *Provided flags are not applied here. ToPlan passes them on as the matching *Explicit
    /// flags, and HubHttpsPortProvided becomes PortExplicit inside the HTTPS binding.
    /// </summary>
    public bool HubHttpPortProvided { get; set; }

    public bool HubHttpsProvided { get; set; }

    public bool ApiHttpPortProvided { get; set; }

    public bool ApiHttpsProvided { get; set; }

    public bool HubHttpsPortProvided { get; set; }

    public bool ApiHttpsPortProvided { get; set; }

    /// <summary>
    /// ApplySilentComponentDefaults only ever turns this on. It gates HubWillConfigureDatabase,
    /// HubPresent in ToPlan, and, for the API flag, the ApiInstallPath redirect in
    /// ApplyImplicitDependencies.
    /// </summary>
    public bool HubInScope { get; set; }

    public bool ApiInScope { get; set; }

    public bool ProductSelectionVisited { get; set; }

    public bool HubComponentsVisited { get; set; }

    public bool ApiComponentsVisited { get; set; }

    public bool HubServiceConfigVisited { get; set; }

    public bool ApiServiceConfigVisited { get; set; }

    public bool ReconfigureApiDb { get; set; }

    /// <summary>
    /// Resets every hub-side choice to the same values the property initializers use, including
    /// ports, certificates, backup and migration paths. API fields are left untouched.
    /// </summary>
    public void ClearHubComponentSelection()
    {
        InstallObdenixHub = false;
        ConfigureHubService = false;
        // The database settings belong to the hub side, so clearing the hub also stops ToPlan from
        // emitting a database section.
        ConfigureDatabase = false;
        InstallSqlServerExpress = false;
        HubComponentsVisited = false;
        HubServiceConfigVisited = false;
        HubServiceName = string.Empty;
        // Reset to true, the initializer default, not false. ApplyImplicitDependencies turns it
        // off again unless the hub is being installed.
        BackupDatabase = true;
        BackupFolder = string.Empty;
        BackupLocationVisited = false;
        HubHttpPort = "20588";
        HubHttpsEnabled = false;
        HubHttpsPort = "20589";
        HubCertPfxPath = string.Empty;
        HubCertPfxPassword = string.Empty;
        HubCertSubject = string.Empty;
        HubKeepExistingCert = false;
        HubHttpPortProvided = false;
        HubHttpsProvided = false;
        HubHttpsPortProvided = false;
        HubEndpointsFromIis = true;
        HubSelectedIisEndpoints = null;
        HubMigrateFromPath = string.Empty;
        HubMigrationOfferDecided = false;
        HubDataMigrateFromPath = string.Empty;
        HubDataOfferDecidedForPath = string.Empty;
        // RemoveOldFolders is shared by both products, so it is kept while an API migration is
        // still active.
        if (!ApiMigrationActive)
        {
            RemoveOldFolders = false;
        }
    }

    /// <summary>
    /// API counterpart of ClearHubComponentSelection. It resets the API connection string but
    /// leaves the shared database fields alone.
    /// </summary>
    public void ClearApiComponentSelection()
    {
        InstallObdenixHubApi = false;
        ConfigureApiService = false;
        ReconfigureApiDb = false;
        ApiComponentsVisited = false;
        ApiConnectionString = string.Empty;
        ApiServiceConfigVisited = false;
        ApiServiceName = string.Empty;
        ApiHttpPort = "20688";
        ApiHttpsEnabled = false;
        ApiHttpsPort = "20689";
        ApiCertPfxPath = string.Empty;
        ApiCertPfxPassword = string.Empty;
        ApiCertSubject = string.Empty;
        ApiKeepExistingCert = false;
        ApiHttpPortProvided = false;
        ApiHttpsProvided = false;
        ApiHttpsPortProvided = false;
        ApiEndpointsFromIis = true;
        ApiSelectedIisEndpoints = null;
        ApiMigrateFromPath = string.Empty;
        ApiMigrationOfferDecided = false;
        if (!HubMigrationActive)
        {
            RemoveOldFolders = false;
        }
    }

    public bool ConfigureDatabase { get; set; }

    /// <summary>
    /// True only with the hub in scope and either an explicit database choice or a fresh hub
    /// install. With HubInScope and InstallObdenixHub set and ConfigureDatabase off, this is true
    /// before an install is detected and false once IsHubAlreadyInstalled is true.
    /// </summary>
    public bool HubWillConfigureDatabase => HubInScope && (ConfigureDatabase || (InstallObdenixHub && !IsHubAlreadyInstalled));

    public bool CreateDatabase { get; set; }

    public bool DatabaseModeChosen { get; set; }

    public bool DatabaseTargetExplicit { get; set; }

    public bool CreateLogin { get; set; }

    public bool LoginModeChosen { get; set; }

    public bool ClearDatabase { get; set; }

    /// <summary>
    /// Until the login mode is chosen, creating a database implies creating a login. With
    /// LoginModeChosen false and CreateDatabase true this yields true; after a choice, CreateLogin
    /// decides. ToPlan passes this value, not CreateLogin.
    /// </summary>
    public bool EffectiveCreateLogin => LoginModeChosen ? CreateLogin : CreateDatabase;

    public bool AdminUseSqlAuth { get; set; }

    public bool BackupLocationVisited { get; set; }

    public string? DatabaseBackupPath { get; set; }

    public bool DatabaseTouched { get; set; }

    public string? DatabaseBackupDatabaseName { get; set; }

    /// <summary>
    /// Returns null when no backup was recorded. Otherwise it returns the backup path and a RESTORE
    /// statement. With DatabaseBackupDatabaseName empty, DatabaseName "HubDb" and path
    /// "D:\b\hub.bak", the second line contains RESTORE DATABASE [HubDb] FROM DISK =
    /// N'D:\b\hub.bak' WITH REPLACE.
    /// </summary>
    public string? DescribeBackupRestorePoint()
    {
        if (string.IsNullOrEmpty(DatabaseBackupPath))
        {
            return null;
        }

        var database = string.IsNullOrEmpty(DatabaseBackupDatabaseName) ? DatabaseName : DatabaseBackupDatabaseName;
        return $"A pre-update backup exists at:\n{DatabaseBackupPath}"
            + $"\nRestore only if needed:  RESTORE DATABASE [{database}] FROM DISK = N'{DatabaseBackupPath}' WITH REPLACE";
    }

    /// <summary>
    /// Prefers the server and database already written in the existing installation's
    /// appsettings.json. It falls back to the wizard's fields only when the user explicitly
    /// targeted an existing database with both names filled in, since a database that is still to
    /// be created has nothing to back up. On failure both outputs are null.
    /// </summary>
    public bool TryGetBackupTarget(out string? server, out string? database)
    {
        // DetectedHubInstallPath is set by the resolve step and, during a migration, can point at
        // the old folder that holds the current settings file.
        var sourcePath = !string.IsNullOrEmpty(DetectedHubInstallPath) ? DetectedHubInstallPath : InstallPath;
        if (!string.IsNullOrWhiteSpace(sourcePath)
            && DatabaseService.TryReadDatabaseTarget(Path.Combine(sourcePath, "appsettings.json"), out server, out database))
        {
            return true;
        }

        if (ConfigureDatabase
            && DatabaseTargetExplicit
            && !CreateDatabase
            && !string.IsNullOrWhiteSpace(DatabaseServerName)
            && !string.IsNullOrWhiteSpace(DatabaseName))
        {
            server = DatabaseServerName;
            database = DatabaseName;
            return true;
        }

        server = null;
        database = null;
        return false;
    }

    /// <summary>
    /// Narrows TryGetBackupTarget to the case where a backup will actually run: the hub is being
    /// installed, backups are on, and both names are non-blank. The blank check also rejects a
    /// successful read that carries empty values.
    /// </summary>
    public bool TryGetPlannedBackupTarget(out string? server, out string? database)
    {
        if (InstallObdenixHub && BackupDatabase && TryGetBackupTarget(out server, out database)
            && !string.IsNullOrWhiteSpace(server) && !string.IsNullOrWhiteSpace(database))
        {
            return true;
        }

        server = null;
        database = null;
        return false;
    }

    public UserAuthMode UserAuthMode { get; set; }

    public bool UserAuthModeProvided { get; set; }

    public bool IsSilent { get; set; }

    public string? InstalledHubVersion { get; set; }

    public string? InstalledApiVersion { get; set; }

    /// <summary>
    /// Once a resolve method has run, its disk-based answer wins. Before that, any non-empty
    /// recorded version counts. A deployed folder with no version found still counts as installed,
    /// because resolve sets the flag to true and leaves the version null.
    /// </summary>
    public bool IsHubAlreadyInstalled => _hubUpdateResolved ?? !string.IsNullOrEmpty(InstalledHubVersion);

    /// <summary>
    /// Null until ResolveHubTargetFromPath runs; true or false afterwards.
    /// </summary>
    private bool? _hubUpdateResolved;

    public bool IsApiAlreadyInstalled => _apiUpdateResolved ?? !string.IsNullOrEmpty(InstalledApiVersion);

    private bool? _apiUpdateResolved;

    /// <summary>
    /// Decides among migration, update in place and fresh install for the hub target. It sets
    /// _hubUpdateResolved, InstalledHubVersion and DetectedHubInstallPath, and may switch on a
    /// migration from the legacy default folder.
    /// </summary>
    public void ResolveHubTargetFromPath()
    {
        // The resume check runs only when no migration is chosen, both the chosen folder and the
        // legacy default folder hold deployed apps, and IIS is not known to serve the legacy
        // folder.
        if (!HubMigrationActive && FolderHasDeployedApp(InstallPath)
            && LegacyDeployedProbe("C:\\inetpub\\ObdenixHub")
            && !IisServesPathProbe("C:\\inetpub\\ObdenixHub"))
        {
            var recorded = RecordedMigrationSourceProbe(InstallPath) ?? string.Empty;
            // Resumes only when all three hold: the chosen folder's uninstall manifest names the
            // legacy folder as its migration source, no service runs from the legacy folder, and
            // the resume probe reports Pending. Setting HubMigrateFromPath makes
            // HubMigrationActive true for the next block.
            if (HubDataMigrationPlanner.PathsEqual(recorded, "C:\\inetpub\\ObdenixHub")
                && !ServiceServesPathProbe("C:\\inetpub\\ObdenixHub")
                && ResumeProbe(InstallPath, "C:\\inetpub\\ObdenixHub") == HubDataMigrationResume.Probe.Pending)
            {
                LogService.Log("Interrupted relocation detected: the database still references "
                    + "\"C:\\inetpub\\ObdenixHub\" while the installation already runs from "
                    + "the chosen folder — resuming the data migration.");
                HubMigrateFromPath = "C:\\inetpub\\ObdenixHub";
            }
        }

        // During a migration the version and folder come from the target if it is already
        // deployed, as in the resume case above. Otherwise they come from the source folder.
        if (HubMigrationActive && FolderHasDeployedApp(HubMigrateFromPath))
        {
            _hubUpdateResolved = true;
            if (FolderHasDeployedApp(InstallPath))
            {
                // Looks first for the registry record matching this exact path. The legacy
                // registry entry is used only when its own install path equals this one.
                var current = InstallIdService.FindByInstallPath("Software\\Obdenix\\Hub", InstallPath)?.Version
                    ?? LegacyVersionAt(LegacyInstallRegistry.Hub(), InstallPath);
                InstalledHubVersion = current;
                DetectedHubInstallPath = InstallPath;
            }
            else
            {
                var recorded = InstallIdService.FindByInstallPath("Software\\Obdenix\\Hub", HubMigrateFromPath)
                    ?.Version
                    ?? LegacyVersionAt(LegacyInstallRegistry.Hub(), HubMigrateFromPath);
                InstalledHubVersion = recorded;
                DetectedHubInstallPath = HubMigrateFromPath;
            }

            return;
        }

        // Plain update in place: the chosen folder already holds a deployed hub.
        if (FolderHasDeployedApp(InstallPath))
        {
            _hubUpdateResolved = true;
            var version = InstallIdService.FindByInstallPath("Software\\Obdenix\\Hub", InstallPath)
                            ?.Version ?? LegacyVersionAt(LegacyInstallRegistry.Hub(), InstallPath);
            InstalledHubVersion = version;
            DetectedHubInstallPath = InstallPath;
            return;
        }

        // Fresh install. The detection results are cleared so that values left from an earlier
        // path choice do not carry over.
        _hubUpdateResolved = false;
        InstalledHubVersion = null;
        DetectedHubInstallPath = null;
    }

    /// <summary>
    /// Same decision as for the hub, but without the interrupted-relocation check.
    /// </summary>
    public void ResolveApiTargetFromPath()
    {
        if (ApiMigrationActive && FolderHasDeployedApp(ApiMigrateFromPath))
        {
            _apiUpdateResolved = true;
            if (FolderHasDeployedApp(ApiInstallPath))
            {
                var current = InstallIdService.FindByInstallPath("Software\\Obdenix\\Api", ApiInstallPath)
                                ?.Version ?? LegacyVersionAt(LegacyInstallRegistry.Api(), ApiInstallPath);
                InstalledApiVersion = current;
                DetectedApiInstallPath = ApiInstallPath;
            }
            else
            {
                var recorded = InstallIdService.FindByInstallPath("Software\\Obdenix\\Api", ApiMigrateFromPath)
                    ?.Version
                    ?? LegacyVersionAt(LegacyInstallRegistry.Api(), ApiMigrateFromPath);
                InstalledApiVersion = recorded;
                DetectedApiInstallPath = ApiMigrateFromPath;
            }

            return;
        }

        if (FolderHasDeployedApp(ApiInstallPath))
        {
            _apiUpdateResolved = true;
            var version = InstallIdService.FindByInstallPath("Software\\Obdenix\\Api", ApiInstallPath)
                            ?.Version ?? LegacyVersionAt(LegacyInstallRegistry.Api(), ApiInstallPath);
            InstalledApiVersion = version;
            DetectedApiInstallPath = ApiInstallPath;
            return;
        }

        _apiUpdateResolved = false;
        InstalledApiVersion = null;
        DetectedApiInstallPath = null;
    }

    /// <summary>
    /// Returns the legacy version only when the entry has a version and its install path matches
    /// after full-path normalization, trailing-backslash trimming and case-insensitive comparison.
    /// For example, "C:\Apps\Hub\" matches "c:\apps\hub". A null legacy install path becomes "",
    /// GetFullPath throws, and the result is null.
    /// </summary>
    private static string? LegacyVersionAt(LegacyInstallRegistry.LegacyEntry? legacy, string path)
    {
        if (legacy == null || string.IsNullOrWhiteSpace(legacy.Value.Version) || string.IsNullOrWhiteSpace(path))
        {
            return null;
        }

        try
        {
            return string.Equals(
                    Path.GetFullPath(legacy.Value.InstallPath ?? string.Empty).TrimEnd('\\'),
                    Path.GetFullPath(path).TrimEnd('\\'),
                    StringComparison.OrdinalIgnoreCase)
                ? legacy.Value.Version
                : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Narrower than FolderHasDeployedApp: an assembly match alone is not enough, and a web.config
    /// must be present.
    /// </summary>
    internal static bool IsIisEraInstall(string path)
    {
        try
        {
            return FolderHasDeployedApp(path) && File.Exists(Path.Combine(path, "web.config"));
        }
        catch
        {
            return false;
        }
    }

    internal static bool IsInLegacyDefaultLocation(string path)
    {
        return IsLegacyDefaultFolder(path) && FolderHasDeployedApp(path);
    }

    /// <summary>
    /// Matches only the two fixed inetpub default folders, compared through
    /// HubDataMigrationPlanner.PathsEqual. Blank input or an exception yields false.
    /// </summary>
    internal static bool IsLegacyDefaultFolder(string path)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            return HubDataMigrationPlanner.PathsEqual(path, "C:\\inetpub\\ObdenixHub")
                   || HubDataMigrationPlanner.PathsEqual(path, "C:\\inetpub\\ObdenixHubApi");
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// True when at least one planner-managed subfolder exists and is non-empty; empty subfolders
    /// do not count. Any I/O exception yields false.
    /// </summary>
    internal static bool HoldsManagedDataFolders(string path)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
            {
                return false;
            }

            foreach (var folder in HubDataMigrationPlanner.Folders)
            {
                var candidate = Path.Combine(path, folder.DefaultSubfolder);
                if (Directory.Exists(candidate) && Directory.EnumerateFileSystemEntries(candidate).Any())
                {
                    return true;
                }
            }

            return false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Compares drive roots case-insensitively, so "d:\x" and a data root of "D:\Data" both give a
    /// root of "D:\" and the result is true. A relative path resolves against the current
    /// directory, and an invalid path yields false.
    /// </summary>
    internal static bool OnDataRootVolume(string path)
    {
        try
        {
            return string.Equals(
                Path.GetPathRoot(Path.GetFullPath(path)),
                Path.GetPathRoot(DefaultPaths.DefaultDataRoot),
                StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Requires appsettings.json plus either web.config or a matching hub assembly. Both resolve
    /// methods use it for hub and API folders alike, and any access error counts as no app.
    /// </summary>
    internal static bool FolderHasDeployedApp(string path)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            if (!File.Exists(Path.Combine(path, "appsettings.json")))
            {
                return false;
            }

            return File.Exists(Path.Combine(path, "web.config"))
                   || Directory.EnumerateFiles(path, "Obdenix.HUB*.dll").Any();
        }
        catch
        {
            return false;
        }
    }

    public string? DetectedHubInstallPath { get; set; }

    public string? DetectedApiInstallPath { get; set; }

    /// <summary>
    /// Assigns ids only for products being installed or configured, and never overwrites an
    /// existing id. During a migration, the id recorded for the source folder is tried first so
    /// that it carries over; otherwise an id is resolved from the install path.
    /// </summary>
    public void EnsureInstallIds()
    {
        var needsHubId = InstallObdenixHub || ConfigureHubService;
        var needsApiId = InstallObdenixHubApi || ConfigureApiService;

        if (needsHubId && string.IsNullOrEmpty(HubInstallId))
        {
            if (HubMigrationActive)
            {
                HubInstallId = InstallIdService.FindInstallIdForPath(
                    "Software\\Obdenix\\Hub",
                    HubMigrateFromPath);
            }

            if (string.IsNullOrEmpty(HubInstallId) && !string.IsNullOrEmpty(InstallPath))
            {
                HubInstallId = InstallIdService.ResolveHubInstallId(InstallPath);
            }
        }

        if (needsApiId && string.IsNullOrEmpty(ApiInstallId))
        {
            if (ApiMigrationActive)
            {
                ApiInstallId = InstallIdService.FindInstallIdForPath(
                    "Software\\Obdenix\\Api",
                    ApiMigrateFromPath);
            }

            if (string.IsNullOrEmpty(ApiInstallId) && !string.IsNullOrEmpty(ApiInstallPath))
            {
                ApiInstallId = InstallIdService.ResolveApiInstallId(ApiInstallPath);
            }
        }
    }

    /// <summary>
    /// Used by ResolveHubTargetFromPath in place of a direct call. By default it runs the real
    /// pending-migration detection.
    /// </summary>
    internal static Func<string, string, HubDataMigrationResume.Probe> ResumeProbe { get; set; }
        = HubDataMigrationResume.DetectPending;

    /// <summary>
    /// Used only for the legacy default folder in the resume check; by default it is the same
    /// deployment test.
    /// </summary>
    internal static Func<string, bool> LegacyDeployedProbe { get; set; } = FolderHasDeployedApp;

    /// <summary>
    /// Uncertainty counts as served. If the reader is not definite, or throws, the result is true
    /// and the resume is blocked. For example, isDefinite false with zero sites returns true.
    /// </summary>
    internal static Func<string, bool> IisServesPathProbe { get; set; }
        = path =>
        {
            try
            {
                var siteNames = IisConfigReader.GetSiteNamesAt(path, out var isDefinite);
                return !isDefinite || siteNames.Count > 0;
            }
            catch
            {
                return true;
            }
        };

    internal static Func<string, string?> RecordedMigrationSourceProbe { get; set; }
        = installPath => PreviousManifestVariable.For(
            Path.Combine(installPath ?? string.Empty, "Uninstall", "uninstall.json"),
            "MigratedFrom");

    /// <summary>
    /// True when a registered service runs the hub executable from the given folder.
    /// </summary>
    internal static Func<string, bool> ServiceServesPathProbe { get; set; }
        = path => ResolveServiceNamesTask.ServiceExistsForPath(
            path,
            "Obdenix.HUB.exe");

    /// <summary>
    /// Given only a path, this selects the default hub set: app, hosting bundle and service. SQL
    /// Server Express and the database are not added. The scope flags are only ever raised: for
    /// example, with InstallPathProvided and ConfigureDatabase set, no defaults are added, but
    /// HubInScope becomes true.
    /// </summary>
    public void ApplySilentComponentDefaults()
    {
        var anyComponentSelected = InstallObdenixHub
                                    || InstallNetHostingBundle
                                    || ConfigureHubService
                                    || InstallSqlServerExpress
                                    || ConfigureDatabase;
        if (InstallPathProvided && !anyComponentSelected)
        {
            InstallObdenixHub = true;
            InstallNetHostingBundle = true;
            ConfigureHubService = true;
        }

        var anyApiComponentSelected = InstallObdenixHubApi || ConfigureApiService;
        if (ApiInstallPathProvided && !anyApiComponentSelected)
        {
            InstallObdenixHubApi = true;
            ConfigureApiService = true;
        }

        HubInScope = HubInScope || InstallPathProvided || InstallObdenixHub || ConfigureHubService
                     || ConfigureDatabase || InstallSqlServerExpress;
        ApiInScope = ApiInScope || ApiInstallPathProvided || InstallObdenixHubApi || ConfigureApiService;
    }

    /// <summary>
    /// Order matters. Migration forcing runs first so that the later rules see the install flags.
    /// The database rule forces configuration on for a fresh install and off when there is neither
    /// an install nor an existing hub, and keeps the user's choice for an existing hub.
    /// </summary>
    public void ApplyImplicitDependencies()
    {
        if (HubMigrationActive)
        {
            InstallObdenixHub = true;
            ConfigureHubService = true;
        }

        if (ApiMigrationActive)
        {
            InstallObdenixHubApi = true;
            ConfigureApiService = true;
        }

        if (InstallObdenixHub || InstallObdenixHubApi)
        {
            InstallNetHostingBundle = true;
        }

        // Service configuration needs something to configure: with ConfigureHubService set,
        // InstallObdenixHub false and no detected install, the flag drops to false.
        ConfigureHubService = ConfigureHubService && (InstallObdenixHub || IsHubAlreadyInstalled);
        ConfigureApiService = ConfigureApiService && (InstallObdenixHubApi || IsApiAlreadyInstalled);

        if (InstallObdenixHub && !IsHubAlreadyInstalled)
        {
            ConfigureDatabase = true;
        }
        else if (!InstallObdenixHub && !IsHubAlreadyInstalled)
        {
            ConfigureDatabase = false;
        }

        // When only reconfiguring, the later steps must act on the folder that actually holds the
        // installation, so InstallPath is redirected to the detected folder.
        if (!InstallObdenixHub && (ConfigureHubService || ConfigureDatabase)
            && !string.IsNullOrEmpty(DetectedHubInstallPath))
        {
            InstallPath = DetectedHubInstallPath;
        }

        // The API folder is also redirected when the API is in scope and the shared database is
        // being configured.
        if (!InstallObdenixHubApi && (ConfigureApiService || (ApiInScope && ConfigureDatabase))
            && !string.IsNullOrEmpty(DetectedApiInstallPath))
        {
            ApiInstallPath = DetectedApiInstallPath;
        }

        // Backups apply only to hub installs. This runs last so that an install forced by a
        // migration keeps the backup.
        BackupDatabase = BackupDatabase && InstallObdenixHub;
    }

    public InstallInfo ToPlan()
    {
        // The plan forces the hosting bundle again whenever a product is installed, and emits
        // HTTPS and database sections only when enabled. Blank ports fall back to the defaults. A
        // fresh hub install makes the hub data defaults and the user-auth mode explicit. Existing
        // appsettings are reused only for updates with a detected folder, and a product counts as
        // present if it is being installed or is an in-scope existing install.
        return new InstallInfo
        {
            InstallHub = InstallObdenixHub,
            InstallPath = InstallPath ?? string.Empty,
            InstallNetHostingBundle = InstallNetHostingBundle || InstallObdenixHub || InstallObdenixHubApi,
            ConfigureHubService = ConfigureHubService,
            InstallSqlExpress = InstallSqlServerExpress,
            InstallApi = InstallObdenixHubApi,
            ApiInstallPath = ApiInstallPath ?? string.Empty,
            ConfigureApiService = ConfigureApiService,
            ConfigureFirewall = ConfigureFirewall,
            HubServiceName = (HubServiceName ?? string.Empty).Trim(),
            ApiServiceName = (ApiServiceName ?? string.Empty).Trim(),
            HubMigrateFromPath = HubMigrateFromPath ?? string.Empty,
            ApiMigrateFromPath = ApiMigrateFromPath ?? string.Empty,
            HubDataMigrateFromPath = HubDataOnlyMigrationActive ? HubDataMigrateFromPath : string.Empty,
            HubDataPath = (HubDataPath ?? string.Empty).Trim(),
            RemoveOldFolders = RemoveOldFolders,
            InitializeHubDataDefaults = InstallObdenixHub && !IsHubAlreadyInstalled,
            HubEndpointsFromIis = HubEndpointsFromIis,
            ApiEndpointsFromIis = ApiEndpointsFromIis,
            HubIisEndpoints = (IReadOnlyList<IisEndpointChoice>?)HubSelectedIisEndpoints ?? Array.Empty<IisEndpointChoice>(),
            ApiIisEndpoints = (IReadOnlyList<IisEndpointChoice>?)ApiSelectedIisEndpoints ?? Array.Empty<IisEndpointChoice>(),
            HubHttpPort = string.IsNullOrWhiteSpace(HubHttpPort) ? "20588" : HubHttpPort,
            HubHttpPortExplicit = HubHttpPortProvided,
            HubHttpsExplicit = HubHttpsProvided,
            HubHttps = HubHttpsEnabled
                ? new HttpsBindingInfo
                {
                    Port = string.IsNullOrWhiteSpace(HubHttpsPort) ? "20589" : HubHttpsPort,
                    PortExplicit = HubHttpsPortProvided,
                    PfxPath = HubCertPfxPath ?? string.Empty,
                    PfxPassword = HubCertPfxPassword ?? string.Empty,
                    Subject = HubCertSubject ?? string.Empty,
                    KeepExisting = HubKeepExistingCert,
                }
                : null,
            ApiHttpPort = string.IsNullOrWhiteSpace(ApiHttpPort) ? "20688" : ApiHttpPort,
            ApiHttpPortExplicit = ApiHttpPortProvided,
            ApiHttpsExplicit = ApiHttpsProvided,
            ApiHttps = ApiHttpsEnabled
                ? new HttpsBindingInfo
                {
                    Port = string.IsNullOrWhiteSpace(ApiHttpsPort) ? "20689" : ApiHttpsPort,
                    PortExplicit = ApiHttpsPortProvided,
                    PfxPath = ApiCertPfxPath ?? string.Empty,
                    PfxPassword = ApiCertPfxPassword ?? string.Empty,
                    Subject = ApiCertSubject ?? string.Empty,
                    KeepExisting = ApiKeepExistingCert,
                }
                : null,
            HubLegacyDiscoveryPath = DetectedHubInstallPath ?? string.Empty,
            ApiLegacyDiscoveryPath = DetectedApiInstallPath ?? string.Empty,
            ConfigureDatabase = ConfigureDatabase,
            HubPresent = InstallObdenixHub || (HubInScope && IsHubAlreadyInstalled),
            ApiPresent = InstallObdenixHubApi || (ApiInScope && IsApiAlreadyInstalled),
            Database = ConfigureDatabase
                ? new DatabaseInfo
                {
                    Server = DatabaseServerName ?? string.Empty,
                    Name = DatabaseName ?? string.Empty,
                    CreateDatabase = CreateDatabase,
                    CreateLogin = EffectiveCreateLogin,
                    ClearDatabase = ClearDatabase,
                    Username = DatabaseUsername ?? string.Empty,
                    Password = DatabasePassword ?? string.Empty,
                    AdminUseSqlAuth = AdminUseSqlAuth,
                    AdminUsername = AdminUsername ?? string.Empty,
                    AdminPassword = AdminPassword ?? string.Empty,
                }
                : null,
            ApiConnectionString = ApiConnectionString ?? string.Empty,
            IsPrincipalContextTypeMachine = UserAuthMode == UserAuthMode.LocalUsers,
            UserAuthModeExplicit = UserAuthModeProvided || (InstallObdenixHub && !IsHubAlreadyInstalled),
            HubInstallId = HubInstallId ?? string.Empty,
            ApiInstallId = ApiInstallId ?? string.Empty,
            ReuseExistingHubAppSettings = InstallObdenixHub && IsHubAlreadyInstalled && !string.IsNullOrEmpty(DetectedHubInstallPath),
            ExistingHubAppSettingsPath = string.IsNullOrEmpty(DetectedHubInstallPath)
                ? string.Empty
                : Path.Combine(DetectedHubInstallPath, "appsettings.json"),
            ReuseExistingApiAppSettings = InstallObdenixHubApi && IsApiAlreadyInstalled && !string.IsNullOrEmpty(DetectedApiInstallPath),
            ExistingApiAppSettingsPath = string.IsNullOrEmpty(DetectedApiInstallPath)
                ? string.Empty
                : Path.Combine(DetectedApiInstallPath, "appsettings.json"),
            ProductName = ProductName ?? "Obdenix Hub",
            ProductVersion = ProductVersion ?? "0.0.0.0",
            ProductPublisher = ProductPublisher ?? "Obdenix GmbH",
            ProductWebSite = ProductWebSite ?? "https://www.vendor.example",
        };
    }

    /// <summary>
    /// May be replaced by DetectedHubInstallPath in ApplyImplicitDependencies.
    /// </summary>
    public string InstallPath { get; set; } = string.Empty;

    public string ApiInstallPath { get; set; } = string.Empty;

    public string HubServiceName { get; set; } = string.Empty;

    public string ApiServiceName { get; set; } = string.Empty;

    public string HubMigrateFromPath { get; set; } = string.Empty;

    public string ApiMigrateFromPath { get; set; } = string.Empty;

    public string HubDataPath { get; set; } = string.Empty;

    public string HubDataMigrateFromPath { get; set; } = string.Empty;

    public string HubDataOfferDecidedForPath { get; set; } = string.Empty;

    /// <summary>
    /// Keep these defaults in step with ClearHubComponentSelection and the blank-port fallbacks in
    /// ToPlan, which repeat the same values.
    /// </summary>
    public string HubHttpPort { get; set; } = "20588";

    public string HubHttpsPort { get; set; } = "20589";

    public string HubCertPfxPath { get; set; } = string.Empty;

    public string HubCertPfxPassword { get; set; } = string.Empty;

    public string HubCertSubject { get; set; } = string.Empty;

    public bool HubEndpointsFromIis { get; set; } = true;

    public bool ApiEndpointsFromIis { get; set; } = true;

    public string ApiHttpPort { get; set; } = "20688";

    public string ApiHttpsPort { get; set; } = "20689";

    public string ApiCertPfxPath { get; set; } = string.Empty;

    public string ApiCertPfxPassword { get; set; } = string.Empty;

    public string ApiCertSubject { get; set; } = string.Empty;

    public bool ConfigureFirewall { get; set; } = true;

    public string DatabaseServerName { get; set; } = string.Empty;

    public string DatabaseName { get; set; } = string.Empty;

    public string DatabaseUsername { get; set; } = string.Empty;

    public string DatabasePassword { get; set; } = string.Empty;

    public string AdminUsername { get; set; } = string.Empty;

    public string AdminPassword { get; set; } = string.Empty;

    /// <summary>
    /// Page-level input kept apart from the committed fields above; neither Clear method resets it.
    /// </summary>
    public PageDraft Draft { get; } = new();

    public sealed class PageDraft
    {
        public bool DatabaseUserVisited { get; set; }

        public bool CreateLogin { get; set; }

        public bool BackupFolderVisited { get; set; }

        public bool HubDataFolderVisited { get; set; }

        public string AdminPassword { get; set; } = string.Empty;

        public string Username { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        public string ConfirmPassword { get; set; } = string.Empty;

        public string BackupFolder { get; set; } = string.Empty;

        public string HubDataFolder { get; set; } = string.Empty;
    }

    /// <summary>
    /// Starts true; ApplyImplicitDependencies clears it unless the hub is being installed.
    /// </summary>
    public bool BackupDatabase { get; set; } = true;

    public string BackupFolder { get; set; } = string.Empty;

    public string ConnectionString { get; set; } = string.Empty;

    public string ApiConnectionString { get; set; } = string.Empty;

    public string HubInstallId { get; set; } = string.Empty;

    public string ApiInstallId { get; set; } = string.Empty;

    /// <summary>
    /// ToPlan uses the same values as fallbacks when these are null.
    /// </summary>
    public string ProductName { get; set; } = "Obdenix Hub";

    public string ProductVersion { get; set; } = "0.0.0.0";

    public string ProductPublisher { get; set; } = "Obdenix GmbH";

    public string ProductWebSite { get; set; } = "https://www.vendor.example";
}
