using System.Reflection;
using Microsoft.Win32;
using Obdenix.HUB.Setup.Models;
using Obdenix.HUB.Setup.Shared.Tasks;
using Obdenix.HUB.Setup.Tasks;
using ZalveLix.Tasks.Builders;
using ZalveLix.Tasks.Tasks.Archives;
using ZalveLix.Tasks.Tasks.Commands;

namespace Obdenix.HUB.Setup.Services;

/// <summary>
/// Turns the frozen install plan into the setup pipeline: prerequisites, then the Hub, then the
/// Public API, then the database settings and the uninstall manifest, each step only where the
/// plan asks for it. The payload (HubPayload.7z beside the installer) holds the Hub in its Hub
/// folder and the API in its Api folder.
/// </summary>
internal static class SetupService
{
    public const string HubExecutable = "Obdenix.HUB.exe";
    public const string ApiExecutable = "Obdenix.HUB.Public.Api.exe";
    private const string ArpRoot = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

    /// <summary>
    /// The runtime installers, shipped beside the setup as HubPayload.7z is (not in the repository):
    /// the ASP.NET Core 8 Hosting Bundle and the .NET Desktop Runtime 3.1.8 that
    /// <see cref="DotNetRuntimeService"/> looks for and the uninstall manifest offers to remove.
    /// </summary>
    public const string HostingBundleInstaller = "dotnet-hosting-8-win.exe";
    public const string DesktopRuntimeInstaller = "windowsdesktop-runtime-3.1.8-win-x64.exe";

    /// <summary>The database's name comes in as @db; names cannot be parameters of DDL, so it is quoted into it.</summary>
    private const string CreateDatabaseSql =
        "IF DB_ID(@db) IS NULL BEGIN DECLARE @sql nvarchar(max) = N'CREATE DATABASE ' + QUOTENAME(@db); EXEC (@sql); END";
    private const string DropDatabaseSql =
        "IF DB_ID(@db) IS NOT NULL BEGIN DECLARE @sql nvarchar(max) = N'ALTER DATABASE ' + QUOTENAME(@db) + " +
        "N' SET SINGLE_USER WITH ROLLBACK IMMEDIATE; DROP DATABASE ' + QUOTENAME(@db); EXEC (@sql); END";

    /// <summary>Points the 7-Zip extraction at the tools embedded in this installer.</summary>
    public static void ConfigureEmbedded7z()
    {
        Extract7zTask.ConfigureEmbedded7z(
            Assembly.GetExecutingAssembly(),
            "Obdenix.HUB.Setup.Tools.7z.exe",
            "Obdenix.HUB.Setup.Tools.7z.dll");
    }

    public static SetupBuilder CreateHubSetup(InstallInfo plan)
    {
        var b = new SetupBuilder();
        b.SetVariable("ProductName", plan.ProductName)
         .SetVariable("VersionNumber", plan.ProductVersion)
         .SetVariable("ProductPublisher", plan.ProductPublisher)
         .SetVariable("ProductWebSite", plan.ProductWebSite)
         .SetVariable("InstallPath", plan.InstallPath)
         .SetVariable("ApiInstallPath", plan.ApiInstallPath)
         .SetVariable("HubInstallId", plan.HubInstallId)
         .SetVariable("ApiInstallId", plan.ApiInstallId)
         .SetVariable("StagingPath", Path.Combine(Path.GetTempPath(), "ObdenixHubSetup"))
         // Defaults for what the tasks below publish, for the steps that read them when the
         // publishing task is not part of this run.
         .SetVariable("HubServiceName", plan.HubServiceName)
         .SetVariable("ApiServiceName", plan.ApiServiceName)
         .SetVariable("HubDataPath", plan.HubDataPath)
         .SetVariable("HubPendingOldFolder", string.Empty)
         .SetVariable("DoCreateLogin", "False");

        bool hub = plan.InstallHub || plan.ConfigureHubService;
        bool api = plan.InstallApi || plan.ConfigureApiService;

        // Prerequisites: each runtime that is missing is installed (3010: installed, restart pending).
        if (plan.InstallNetHostingBundle)
        {
            b.AddTask(new DetectDotNetRuntimeTask());
            b.If("DoInstallHostingBundle").IsEqualTo("True")
                .Then(t => t.AddTask(new ExecuteCommandTask(Path.Combine(AppContext.BaseDirectory, HostingBundleInstaller), "/install /quiet /norestart")
                    { AdditionalSuccessExitCodes = { 3010 } }))
                .EndIf();
            b.If("DoInstallDesktopRuntime").IsEqualTo("True")
                .Then(t => t.AddTask(new ExecuteCommandTask(Path.Combine(AppContext.BaseDirectory, DesktopRuntimeInstaller), "/install /quiet /norestart")
                    { AdditionalSuccessExitCodes = { 3010 } }))
                .EndIf();
        }
        if (plan.InstallSqlExpress)
        {
            b.AddTask(new EnsureSqlInstanceReadyTask { Server = @".\SQLEXPRESS" });
            b.AddTask(new EnableSqlServerAuthenticationTask { Server = @".\SQLEXPRESS" });
        }
        if (plan.InstallHub || plan.InstallApi)
            b.Extract7zFromStream(PayloadHelper.OpenPayloadStream, "{StagingPath}", displayName: "Unpacking the installation files");

        if (hub)
        {
            b.AddTask(new NormalizeHubDisplayNamesTask { ProductName = "{ProductName}" });
            AddServiceApp(b, plan, new Product(
                Label: "Hub", Key: "Hub", RegRoot: InstallIdService.HubRegRoot, InstallPathVariable: "InstallPath",
                InstallIdVariable: "HubInstallId", Executable: HubExecutable, DefaultServiceName: "ObdenixHub",
                DefaultDisplayName: "Obdenix Hub", ProcessNames: ["Obdenix.HUB", "Obdenix.HUB.RuntimeService"],
                Install: plan.InstallHub, ConfigureService: plan.ConfigureHubService,
                RequestedServiceName: plan.HubServiceName, MigrateFromPath: plan.HubMigrateFromPath,
                LegacyDiscoveryPath: plan.HubLegacyDiscoveryPath, HttpEndpointName: "Http", HttpPort: plan.HubHttpPort,
                Https: plan.HubHttps, ReuseAppSettings: plan.ReuseExistingHubAppSettings,
                ExistingAppSettingsPath: plan.ExistingHubAppSettingsPath,
                LegacyProductKey: LegacyInstallRegistry.HubProductKey, LegacyUninstallKey: LegacyInstallRegistry.HubUninstallKey,
                LegacyUninstaller: LegacyInstallRegistry.HubUninstallerFileName,
                HttpPortExplicit: plan.HubHttpPortExplicit, EndpointsFromIis: plan.HubEndpointsFromIis, IisEndpoints: plan.HubIisEndpoints));

            if (plan.InstallHub)
            {
                // Where the Hub keeps its data, and moving it out of an old folder.
                b.AddTask(new ResolveHubDataPathTask
                {
                    InstallPath = "{InstallPath}",
                    ExistingAppSettingsPath = plan.ExistingHubAppSettingsPath,
                    ExplicitPath = plan.HubDataPath,
                });
                string oldDataFolder = !string.IsNullOrEmpty(plan.HubMigrateFromPath) ? plan.HubMigrateFromPath : plan.HubDataMigrateFromPath;
                if (!string.IsNullOrEmpty(oldDataFolder))
                {
                    b.AddTask(new MigrateHubDataTask
                    {
                        AppSettingsPath = @"{InstallPath}\appsettings.json",
                        OldPath = oldDataFolder,
                        InstallPath = "{InstallPath}",
                        DataPath = "{HubDataPath}",
                    });
                }
                // An update keeps the sign-in mode it runs with unless one was chosen.
                if (plan.UserAuthModeExplicit)
                    b.AddTask(new WriteJsonConfigEntryTask(@"{InstallPath}\appsettings.json", "SiteSettings:IsPrincipalContextTypeMachine",
                        plan.IsPrincipalContextTypeMachine ? "true" : "false"));
            }

            if (plan.ConfigureDatabase && plan.Database != null)
                AddDatabase(b, plan.Database);
            b.AddTask(new EnableConnectionPoolingTask(@"{InstallPath}\appsettings.json"));
        }

        if (api)
        {
            AddServiceApp(b, plan, new Product(
                Label: "Public API", Key: "Api", RegRoot: InstallIdService.ApiRegRoot, InstallPathVariable: "ApiInstallPath",
                InstallIdVariable: "ApiInstallId", Executable: ApiExecutable, DefaultServiceName: "ObdenixHubApi",
                DefaultDisplayName: "Obdenix Hub API", ProcessNames: ["Obdenix.HUB.Public.Api"],
                Install: plan.InstallApi, ConfigureService: plan.ConfigureApiService,
                RequestedServiceName: plan.ApiServiceName, MigrateFromPath: plan.ApiMigrateFromPath,
                LegacyDiscoveryPath: plan.ApiLegacyDiscoveryPath, HttpEndpointName: "Default", HttpPort: plan.ApiHttpPort,
                Https: plan.ApiHttps, ReuseAppSettings: plan.ReuseExistingApiAppSettings,
                ExistingAppSettingsPath: plan.ExistingApiAppSettingsPath,
                LegacyProductKey: LegacyInstallRegistry.ApiProductKey, LegacyUninstallKey: LegacyInstallRegistry.ApiUninstallKey,
                LegacyUninstaller: LegacyInstallRegistry.ApiUninstallerFileName,
                HttpPortExplicit: plan.ApiHttpPortExplicit, EndpointsFromIis: plan.ApiEndpointsFromIis, IisEndpoints: plan.ApiIisEndpoints));

            // Without a connection of its own, the API uses the database this run sets up for the Hub.
            string apiConnection = !string.IsNullOrEmpty(plan.ApiConnectionString) ? plan.ApiConnectionString
                : plan.ConfigureDatabase && plan.Database != null
                    ? DatabaseService.BuildHubConnectionString(plan.Database.Server, plan.Database.Name, plan.Database.Username, plan.Database.Password)
                    : string.Empty;
            if (!string.IsNullOrEmpty(apiConnection))
                b.AddTask(new WriteJsonConfigEntryTask(@"{ApiInstallPath}\appsettings.json", DatabaseService.ConnectionStringKey, apiConnection));
        }

        // Services start last, once their files, settings and database are in place.
        if (hub) AddServiceStart(b, "Hub", "InstallPath");
        if (api) AddServiceStart(b, "Api", "ApiInstallPath");
        if (hub && !string.IsNullOrEmpty(plan.HubMigrateFromPath))
        {
            if (plan.RemoveOldFolders)
                b.AddTask(new DeleteMigratedOldFolderTask
                {
                    OldPath = plan.HubMigrateFromPath,
                    InstallPath = "{InstallPath}",
                    DataPath = "{HubDataPath}",
                    AppSettingsPath = @"{InstallPath}\appsettings.json",
                });
            else
                b.AddTask(new NeutralizeKeptOldFolderTask { OldPath = plan.HubMigrateFromPath });
        }
        if (api && !string.IsNullOrEmpty(plan.ApiMigrateFromPath) && !plan.RemoveOldFolders)
            b.AddTask(new NeutralizeKeptOldFolderTask { OldPath = plan.ApiMigrateFromPath });
        // The manifest comes last, so it records the old folder a migration could not remove yet.
        if (plan.InstallHub)
        {
            // Beside it, the markers of what this run provisioned, which it and the next run read.
            AddMarker(b, "DoInstallHostingBundle", PrerequisiteMarkers.HostingBundle, PrerequisiteMarkers.Content(".NET Hosting Bundle"));
            AddMarker(b, "DoInstallDesktopRuntime", PrerequisiteMarkers.DesktopRuntime, PrerequisiteMarkers.Content(".NET Desktop Runtime 3.1"));
            if (plan.Database != null)
                AddMarker(b, "DoCreateLogin", PrerequisiteMarkers.DatabaseLogin, PrerequisiteMarkers.DatabaseLoginContent(plan.Database.Username));
            b.AddTask(new WriteHubUninstallManifestTask
            {
                ManifestPath = @"{InstallPath}\Uninstall\uninstall.json",
                InstallPath = "{InstallPath}",
                AppName = "{ProductName}",
                AppVersion = "{VersionNumber}",
                DataPath = "{HubDataPath}",
                PendingOldFolder = "{HubPendingOldFolder}",
                MigratedFrom = plan.HubMigrateFromPath,
                HubServiceName = "{HubServiceName}",
                HubUninstallRegistryKey = @"{HKLM}\" + ArpRoot + @"\{HubInstallId}",
                HubProductRegistryKey = @"{HKLM}\" + InstallIdService.HubRegRoot + @"\{HubInstallId}",
                ApiInstallPath = "{ApiInstallPath}",
                ApiServiceName = "{ApiServiceName}",
                ApiUninstallRegistryKey = plan.ApiPresent ? @"{HKLM}\" + ArpRoot + @"\{ApiInstallId}" : string.Empty,
                ApiProductRegistryKey = plan.ApiPresent ? @"{HKLM}\" + InstallIdService.ApiRegRoot + @"\{ApiInstallId}" : string.Empty,
                AppSettingsPath = @"{InstallPath}\appsettings.json",
                IncludeApi = plan.ApiPresent,
                IncludeSqlExpress = plan.InstallSqlExpress,
                IncludeHostingBundle = plan.InstallNetHostingBundle,
                DatabaseLoginCreatedFlag = "{DoCreateLogin}",
                DatabaseUsername = plan.Database?.Username ?? string.Empty,
            });
            b.AddTask(new CreateStartMenuEntryIfPresentTask
            {
                TargetExePath = @"{InstallPath}\Configurator\Obdenix.Configurator.exe",
                StartMenuDir = @"{CommonStartMenuProgramsDir}\Obdenix",
                ShortcutName = "Obdenix Hub Configurator",
            });
        }
        return b;
    }

    private sealed record Product(
        string Label, string Key, string RegRoot, string InstallPathVariable, string InstallIdVariable,
        string Executable, string DefaultServiceName, string DefaultDisplayName, string[] ProcessNames,
        bool Install, bool ConfigureService, string RequestedServiceName, string MigrateFromPath,
        string LegacyDiscoveryPath, string HttpEndpointName, string HttpPort, HttpsBindingInfo Https,
        bool ReuseAppSettings, string ExistingAppSettingsPath,
        string LegacyProductKey, string LegacyUninstallKey, string LegacyUninstaller,
        bool HttpPortExplicit, bool EndpointsFromIis, IReadOnlyList<IisEndpointChoice> IisEndpoints);

    /// <summary>Service name, file deployment, settings, service registration, firewall and registry of one product.</summary>
    private static void AddServiceApp(SetupBuilder b, InstallInfo plan, Product p)
    {
        string path = "{" + p.InstallPathVariable + "}";
        string service = "{" + p.Key + "ServiceName}";
        string settings = path + @"\appsettings.json";
        string endpoints = "Kestrel:Endpoints:";

        // The ports as planned; the discovery of a legacy IIS site below may take over its ports.
        var firewallPorts = new List<string> { p.HttpPort };
        if (p.Https != null) firewallPorts.Add(p.Https.Port);
        firewallPorts.AddRange(p.IisEndpoints.Select(e => e.Port));
        b.SetVariable(p.Key + "HttpPort", p.HttpPort)
         .SetVariable(p.Key + "HttpPortExplicit", p.HttpPortExplicit ? "True" : "False")
         .SetVariable(p.Key + "FirewallPorts", string.Join("|", firewallPorts.Distinct()))
         .SetVariable(p.Key + "PlanHttpsActive", p.Https != null ? "True" : "False")
         .SetVariable(p.Key + "CarryIis", p.EndpointsFromIis ? "True" : "False")
         .SetVariable(p.Key + "IisSiteFound", "False")
         .SetVariable(p.Key + "IisHttpsFound", "False");

        b.AddTask(new ResolveServiceNamesTask
        {
            InstallPath = path,
            MigrateFromPath = p.MigrateFromPath,
            ServiceNameVariable = p.Key + "ServiceName",
            DisplayNameVariable = p.Key + "ServiceDisplayName",
            NewServiceVariable = p.Key + "ServiceIsNew",
            PreviousServiceNameVariable = p.Key + "PreviousServiceName",
            RenameVariable = p.Key + "ServiceRenamed",
            DefaultServiceName = p.DefaultServiceName,
            DefaultDisplayName = p.DefaultDisplayName,
            ExpectedExecutableName = p.Executable,
            RequestedServiceName = p.RequestedServiceName,
        });

        if (!string.IsNullOrEmpty(p.LegacyDiscoveryPath) || !string.IsNullOrEmpty(p.MigrateFromPath))
        {
            b.AddTask(new DiscoverLegacyIisSiteTask
            {
                PhysicalPath = string.IsNullOrEmpty(p.MigrateFromPath) ? p.LegacyDiscoveryPath : p.MigrateFromPath,
                SiteFoundVariable = p.Key + "IisSiteFound",
                SiteVariable = p.Key + "IisSite",
                AppPoolVariable = p.Key + "IisAppPool",
                HttpsFoundVariable = p.Key + "IisHttpsFound",
                HttpsPortVariable = p.Key + "IisHttpsPort",
                CertSubjectVariable = p.Key + "IisCertSubject",
                CertStoreVariable = p.Key + "IisCertStore",
                HttpPortTargetVariable = p.Key + "HttpPort",
                HttpPortExplicitVariable = p.Key + "HttpPortExplicit",
                FirewallPortsVariable = p.Key + "FirewallPorts",
                PlanHttpsActiveVariable = p.Key + "PlanHttpsActive",
                CarryHttpGateVariable = p.Key + "CarryIis",
                CarryHttpsGateVariable = p.Key + "CarryIis",
            });
        }

        if (p.Install)
        {
            b.AddTask(new PreDeployCleanupTask
            {
                InstallPath = path,
                ServiceName = service,
                AdditionalServiceName = "{" + p.Key + "PreviousServiceName}",
                ProcessNames = p.ProcessNames,
            });
            b.AddTask(new BeginFolderDeployTask { ServiceName = service, InstallPath = path });
            b.AddTask(new PreserveFileTask { FilePath = settings, Mode = PreserveFileTask.PreserveMode.Backup, TargetVariable = p.Key + "SettingsPreserved" });
            b.AddTask(new FinallyTask(
                new RetryingCopyDirectoryTask(@"{StagingPath}\" + p.Key, path),
                new EndFolderDeployTask { ServiceName = service, InstallPath = path }));
            b.AddTask(new PreserveFileTask { FilePath = settings, Mode = PreserveFileTask.PreserveMode.Restore, TargetVariable = p.Key + "SettingsPreserved" });
            if (p.ReuseAppSettings)
                b.AddTask(new CopyFileIfPresentTask(p.ExistingAppSettingsPath, settings, skipWhenTargetExists: true));
            if (!string.IsNullOrEmpty(p.MigrateFromPath))
                b.AddTask(new CopyFileIfPresentTask(Path.Combine(p.MigrateFromPath, "appsettings.json"), settings, skipWhenTargetExists: true));
            // New settings of this version join the kept file without touching what is there.
            b.AddTask(new MergeMissingJsonEntriesTask(@"{StagingPath}\" + p.Key + @"\appsettings.json", settings));
            b.AddTask(new RemoveLegacyWebConfigTask { Path = path + @"\web.config" });
            b.AddTask(new RemoveLegacyUninstallerTask { InstallPath = path, FileName = p.LegacyUninstaller });
        }
        else
        {
            // Without a fresh copy, the files an interrupted earlier deploy left must not be started.
            b.AddTask(new RequireCompleteProgramFilesTask { ServiceName = service, ComponentName = p.DefaultDisplayName });
        }

        if (p.ConfigureService)
        {
            b.AddTask(new WriteJsonConfigEntryTask(settings, endpoints + p.HttpEndpointName + ":Url", "http://*:{" + p.Key + "HttpPort}"));
            if (p.Https == null)
            {
                // Without HTTPS in the plan, the HTTPS binding of a replaced IIS site is taken over.
                b.If(p.Key + "IisHttpsFound").IsEqualTo("True")
                    .Then(t => t
                        .AddTask(new WriteJsonConfigEntryTask(settings, endpoints + "Https:Url", "https://*:{" + p.Key + "IisHttpsPort}"))
                        .AddTask(new WriteJsonConfigEntryTask(settings, endpoints + "Https:Certificate:Subject", "{" + p.Key + "IisCertSubject}"))
                        .AddTask(new WriteJsonConfigEntryTask(settings, endpoints + "Https:Certificate:Store", "{" + p.Key + "IisCertStore}"))
                        .AddTask(new WriteJsonConfigEntryTask(settings, endpoints + "Https:Certificate:Location", "LocalMachine")))
                    .Else(t => t.AddTask(new RemoveJsonConfigEntryTask(settings, endpoints + "Https")))
                    .EndIf();
            }
            else if (!p.Https.KeepExisting)
            {
                b.AddTask(new WriteJsonConfigEntryTask(settings, endpoints + "Https:Url", "https://*:" + p.Https.Port));
                if (p.Https.FromStore)
                {
                    b.AddTask(new WriteJsonConfigEntryTask(settings, endpoints + "Https:Certificate:Subject", p.Https.Subject));
                    b.AddTask(new WriteJsonConfigEntryTask(settings, endpoints + "Https:Certificate:Store", "My"));
                    b.AddTask(new WriteJsonConfigEntryTask(settings, endpoints + "Https:Certificate:Location", "LocalMachine"));
                }
                else
                {
                    b.AddTask(new WriteJsonConfigEntryTask(settings, endpoints + "Https:Certificate:Path", p.Https.PfxPath));
                    b.AddTask(new WriteJsonConfigEntryTask(settings, endpoints + "Https:Certificate:Password", p.Https.PfxPassword));
                }
            }

            // The chosen endpoints of the legacy IIS site, one Kestrel endpoint each.
            foreach (var e in p.IisEndpoints)
            {
                string key = endpoints + (e.Https ? "IisTls" : "IisHttp") + e.Port;
                string host = string.IsNullOrEmpty(e.Host) ? "*" : e.Host;
                b.AddTask(new WriteJsonConfigEntryTask(settings, key + ":Url", (e.Https ? "https://" : "http://") + host + ":" + e.Port));
                if (e.Https)
                {
                    b.AddTask(new WriteJsonConfigEntryTask(settings, key + ":Certificate:Subject", e.CertSubject));
                    b.AddTask(new WriteJsonConfigEntryTask(settings, key + ":Certificate:Store", string.IsNullOrEmpty(e.CertStore) ? "My" : e.CertStore));
                    b.AddTask(new WriteJsonConfigEntryTask(settings, key + ":Certificate:Location", "LocalMachine"));
                }
            }

            // The Windows service replaces the IIS site that served this folder.
            b.If(p.Key + "IisSiteFound").IsEqualTo("True")
                .Then(t => t.ExecuteCommand(AppCmdService.AppCmdPath, "delete site \"{" + p.Key + "IisSite}\""))
                .EndIf();
            b.If(p.Key + "IisAppPool")
                .Then(t => t.ExecuteCommand(AppCmdService.AppCmdPath, "delete apppool \"{" + p.Key + "IisAppPool}\""))
                .EndIf();

            b.AddTask(new EnsureNoHubProcessesUnderPathTask { Path = path, ProcessNames = string.Join("|", p.ProcessNames) });
            // A renamed service replaces the one registered before for this folder.
            string previous = "{" + p.Key + "PreviousServiceName}";
            b.If(p.Key + "ServiceRenamed").IsEqualTo("True")
                .Then(t => t.StopService(previous).RemoveService(previous))
                .EndIf();
            b.If(p.Key + "ServiceIsNew").IsEqualTo("True")
                .Then(t => t.InstallService(service, "{" + p.Key + "ServiceDisplayName}", path + @"\" + p.Executable))
                .EndIf();
            // Restart after a minute on every failure; the count resets after a day.
            b.SetServiceFailure(service, resetPeriod: 1, delay1: 60, delay2: 60, delay3: 60);

            if (plan.ConfigureFirewall)
            {
                b.AddTask(new OpenFirewallPortsTask
                {
                    RuleName = p.DefaultDisplayName,
                    Ports = "{" + p.Key + "FirewallPorts}",
                    TargetVariable = p.Key + "FirewallRuleNames",
                });
            }
        }

        // Registry: this installation's product and Add/Remove Programs entries.
        string productKey = @"{HKLM}\" + p.RegRoot + @"\{" + p.InstallIdVariable + "}";
        string arpKey = @"{HKLM}\" + ArpRoot + @"\{" + p.InstallIdVariable + "}";
        b.WriteRegistryKey(productKey, "InstallPath", path, RegistryValueKind.String);
        if (p.Install)
        {
            b.WriteRegistryKey(productKey, "Version", "{VersionNumber}", RegistryValueKind.String);
            b.WriteRegistryKey(arpKey, "DisplayName", p.DefaultDisplayName, RegistryValueKind.String);
            b.WriteRegistryKey(arpKey, "DisplayVersion", "{VersionNumber}", RegistryValueKind.String);
            b.WriteRegistryKey(arpKey, "Publisher", "{ProductPublisher}", RegistryValueKind.String);
            b.WriteRegistryKey(arpKey, "URLInfoAbout", "{ProductWebSite}", RegistryValueKind.String);
            b.WriteRegistryKey(arpKey, "InstallLocation", path, RegistryValueKind.String);
        }
        b.AddTask(new RemoveDuplicateInstallEntriesTask
        {
            RegRoot = p.RegRoot,
            InstallPath = path,
            KeepInstallId = "{" + p.InstallIdVariable + "}",
            ProductLabel = p.Label,
        });
        b.AddTask(new RemoveLegacyInstallRegistryTask
        {
            ProductKey = p.LegacyProductKey,
            UninstallKey = p.LegacyUninstallKey,
            InstallPath = path,
            MigratedFromPath = p.MigrateFromPath,
            ProductLabel = p.Label,
        });
    }

    /// <summary>Prepares the Hub database on the server and points the Hub's settings at it.</summary>
    private static void AddDatabase(SetupBuilder b, DatabaseInfo db)
    {
        string admin = DatabaseService.BuildAdminConnectionString(db.Server, "master", db.AdminUseSqlAuth, db.AdminUsername, db.AdminPassword);
        b.AddTask(new EnsureSqlInstanceReadyTask { Server = db.Server });
        b.AddTask(new DeleteOrphanedDbFilesTask { ConnectionString = admin, DatabaseName = db.Name });
        b.AddTask(new DetectDatabaseStateTask
        {
            ConnectionString = admin,
            DatabaseName = db.Name,
            Username = db.Username,
            CreateDatabaseFlag = db.CreateDatabase ? "True" : "False",
            CreateLoginFlag = db.CreateLogin ? "True" : "False",
            ClearDatabaseFlag = db.ClearDatabase ? "True" : "False",
        });
        b.AddTask(new MarkDatabaseTouchedTask { Reason = "database '" + db.Name + "' on " + db.Server + " is configured" });

        // What DetectDatabaseStateTask found decides the steps: a foreign database confirmed for
        // clearing is dropped and created anew; a missing, empty or cleared one gets the Hub schema;
        // a missing login is created; the Hub's login and the services' account become its users.
        string hubDb = DatabaseService.BuildAdminConnectionString(db.Server, db.Name, db.AdminUseSqlAuth, db.AdminUsername, db.AdminPassword);
        var name = new Dictionary<string, string> { ["@db"] = db.Name };
        b.If("DoClearDatabase").IsEqualTo("True")
            .Then(t => t.AddTask(new ExecuteSqlScriptTask { ConnectionString = admin, Sql = DropDatabaseSql, Parameters = name, Description = "Clearing database " + db.Name }))
            .EndIf();
        b.If("DoCreateSchema").IsEqualTo("True")
            .Then(t => t
                .AddTask(new ExecuteSqlScriptTask { ConnectionString = admin, Sql = CreateDatabaseSql, Parameters = name, Description = "Creating database " + db.Name })
                .AddTask(new ExecuteSqlScriptTask { ConnectionString = hubDb, ScriptResource = DatabaseService.SchemaScriptResource, Description = "Creating the Hub schema" }))
            .EndIf();
        b.If("DoCreateLogin").IsEqualTo("True")
            .Then(t => t.AddTask(new ExecuteSqlScriptTask
            {
                ConnectionString = admin, ScriptResource = DatabaseService.CreateUserScriptResource,
                Parameters = { ["@login"] = db.Username, ["@password"] = db.Password }, Description = "Creating SQL login " + db.Username,
            }))
            .EndIf();
        b.If("AddUser").IsEqualTo("True")
            .Then(t => t
                .AddTask(new ExecuteSqlScriptTask
                {
                    ConnectionString = hubDb, ScriptResource = DatabaseService.AddUserScriptResource,
                    Parameters = { ["@login"] = db.Username }, Description = "Adding " + db.Username + " to database " + db.Name,
                })
                .AddTask(new GrantServiceAccountAccessTask { ConnectionString = hubDb }))
            .EndIf();
        b.AddTask(new WriteJsonConfigEntryTask(@"{InstallPath}\appsettings.json", DatabaseService.ConnectionStringKey,
            DatabaseService.BuildHubConnectionString(db.Server, db.Name, db.Username, db.Password)));
    }

    /// <summary>Writes a prerequisite marker into the manifest's folder when the run variable is True.</summary>
    private static void AddMarker(SetupBuilder b, string variable, string marker, string content)
    {
        b.If(variable).IsEqualTo("True")
            .Then(t => t.AddTask(new WriteTextFileTask(@"{InstallPath}\Uninstall\" + marker, content)))
            .EndIf();
    }

    /// <summary>Lets the product's service start again and starts it.</summary>
    private static void AddServiceStart(SetupBuilder b, string key, string installPathVariable)
    {
        string service = "{" + key + "ServiceName}";
        b.AddTask(new ReleaseServiceStartTask { ServiceName = service, InstallPath = "{" + installPathVariable + "}" });
        b.StartService(service, 60);
    }
}
