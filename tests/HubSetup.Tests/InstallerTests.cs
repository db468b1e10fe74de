using Obdenix.HUB.Setup.Models;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Shared.Tasks;
using Obdenix.HUB.Setup.Tasks;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Services;
using ZalveLix.Tasks.Tasks.Commands;
using ZalveLix.Tasks.Tasks.ControlFlow;
using ZalveLix.Tasks.Tasks.Services;
using Xunit;

namespace HubSetup.Tests;

public class InstallerTests
{
    private static WizardState FreshHub() => new()
    {
        HubInScope = true,
        InstallObdenixHub = true,
        ConfigureHubService = true,
        InstallPath = @"C:\Program Files\Obdenix\ObdenixHub",
        HubHttpPort = "",
        DatabaseServerName = @".\SQLEXPRESS",
        DatabaseName = "ObdenixHub",
        DatabaseUsername = "hub",
        DatabasePassword = "secret",
        CreateDatabase = true,
    };

    private static WizardState HubAndApiUpdate()
    {
        var state = FreshHub();
        state.InstalledHubVersion = "1.20.0.0";
        state.DetectedHubInstallPath = @"C:\Program Files\Obdenix\ObdenixHub";
        state.ApiInScope = true;
        state.InstallObdenixHubApi = true;
        state.ConfigureApiService = true;
        state.ApiInstallPath = @"C:\Program Files\Obdenix\ObdenixHubApi";
        state.HubHttpsEnabled = true;
        state.HubHttpsPort = "";
        state.HubCertSubject = "CN=hub.example";
        state.ConfigureDatabase = true;
        return state;
    }

    private static List<ISetupTask> Flatten(IEnumerable<ISetupTask> tasks)
        => tasks.SelectMany(t => t switch
        {
            FinallyTask f => new[] { f.Body, f.Finally! },
            ConditionalTask c => c.Tasks.Concat(c.ElseTasks).ToArray(),
            _ => new[] { t },
        }).ToList();

    [Fact]
    public void FreshHubOnlyPlanInstallsHubWithItsDatabaseAndDefaultPorts()
    {
        var state = FreshHub();
        state.ApplyImplicitDependencies();
        var plan = state.ToPlan();

        Assert.True(plan.InstallHub);
        Assert.False(plan.InstallApi);
        Assert.False(plan.ApiPresent);
        Assert.True(plan.InstallNetHostingBundle);
        Assert.True(plan.ConfigureDatabase);
        Assert.True(plan.InitializeHubDataDefaults);
        Assert.Equal("20588", plan.HubHttpPort);
        Assert.Null(plan.HubHttps);
        Assert.NotNull(plan.Database);
        Assert.True(plan.Database!.CreateLogin);
        Assert.Empty(InstallInfoValidator.Validate(plan));
    }

    [Fact]
    public void HubAndApiUpdatePlanKeepsSettingsAndCarriesTheStoreCertificate()
    {
        var state = HubAndApiUpdate();
        state.ApplyImplicitDependencies();
        var plan = state.ToPlan();

        Assert.True(plan.InstallHub && plan.InstallApi && plan.ApiPresent);
        Assert.False(plan.InitializeHubDataDefaults);
        Assert.True(plan.ReuseExistingHubAppSettings);
        Assert.Equal(@"C:\Program Files\Obdenix\ObdenixHub" + Path.DirectorySeparatorChar + "appsettings.json", plan.ExistingHubAppSettingsPath);
        Assert.Equal("20589", plan.HubHttps!.Port);
        Assert.True(plan.HubHttps.FromStore);
        Assert.Null(plan.ApiHttps);
    }

    [Fact]
    public void ValidatorRejectsHttpsWithoutCertificateAndSharedPort()
    {
        var plan = FreshHub().ToPlan() with
        {
            HubHttpPort = "20589",
            HubHttps = new HttpsBindingInfo { Port = "20589" },
        };

        var errors = InstallInfoValidator.Validate(plan);

        Assert.Contains(errors, e => e.Contains("both HTTP and HTTPS"));
        Assert.Contains(errors, e => e.Contains("no certificate"));
    }

    [Fact]
    public void HubOnlyPipelineDeploysBeforeItRegistersAndStartsTheService()
    {
        var state = FreshHub();
        state.ApplyImplicitDependencies();
        var builder = SetupService.CreateHubSetup(state.ToPlan());
        var tasks = Flatten(builder.Runner.Tasks);
        int IndexOf<T>() => tasks.FindIndex(t => t is T);

        Assert.Single(tasks.OfType<ResolveServiceNamesTask>());
        Assert.True(IndexOf<ResolveServiceNamesTask>() < IndexOf<PreDeployCleanupTask>());
        Assert.True(IndexOf<PreDeployCleanupTask>() < IndexOf<RetryingCopyDirectoryTask>());
        Assert.True(IndexOf<RetryingCopyDirectoryTask>() < IndexOf<MergeMissingJsonEntriesTask>());
        Assert.True(IndexOf<DetectDatabaseStateTask>() < IndexOf<WriteHubUninstallManifestTask>());
        Assert.True(IndexOf<ReleaseServiceStartTask>() < IndexOf<WriteHubUninstallManifestTask>());
        Assert.Equal("20588", builder.Context.Resolve(tasks.OfType<OpenFirewallPortsTask>().Single().Ports));
        Assert.DoesNotContain(tasks, t => t is WriteJsonConfigEntryTask w && w.Path.StartsWith("{ApiInstallPath}"));
        Assert.Equal(@"C:\Program Files\Obdenix\ObdenixHub", builder.Context.Resolve("{InstallPath}"));
    }

    /// <summary>
    /// The runtime and database steps run under the variables the detection tasks set, after
    /// them and in the order each needs the one before; the markers go beside the manifest; the
    /// scripts DatabaseService names ship in the installer; failure actions are in days and seconds.
    /// </summary>
    [Fact]
    public void FreshHubPipelineRunsTheRuntimeAndDatabaseStepsUnderTheDetectedVariables()
    {
        var state = FreshHub();
        state.ApplyImplicitDependencies();
        var tasks = SetupService.CreateHubSetup(state.ToPlan()).Runner.Tasks.ToList();
        int IndexOf<T>() => tasks.FindIndex(t => t is T);
        int First(string variable) => tasks.FindIndex(t => t is ConditionalTask { ExpectedValue: "True" } c && c.Variable == variable);
        List<ISetupTask> Under(string variable) => tasks.OfType<ConditionalTask>()
            .Where(c => c.Variable == variable && c.ExpectedValue == "True").SelectMany(c => c.Tasks).ToList();
        ExecuteSqlScriptTask Script(string variable, string resource) => Assert.Single(Under(variable).OfType<ExecuteSqlScriptTask>(), t => t.ScriptResource == resource);

        Assert.True(IndexOf<DetectDotNetRuntimeTask>() < First("DoInstallHostingBundle"));
        Assert.EndsWith(SetupService.HostingBundleInstaller, Assert.Single(Under("DoInstallHostingBundle").OfType<ExecuteCommandTask>()).Command);
        Assert.Contains(3010, Under("DoInstallDesktopRuntime").OfType<ExecuteCommandTask>().Single().AdditionalSuccessExitCodes);
        Assert.EndsWith(@"\Uninstall\" + PrerequisiteMarkers.HostingBundle, Assert.Single(Under("DoInstallHostingBundle").OfType<WriteTextFileTask>()).Path);

        int detect = IndexOf<DetectDatabaseStateTask>();
        Assert.True(detect < First("DoClearDatabase") && First("DoClearDatabase") < First("DoCreateSchema")
            && First("DoCreateSchema") < First("DoCreateLogin") && First("DoCreateLogin") < First("AddUser"));
        Assert.Contains("Initial Catalog=ObdenixHub", Script("DoCreateSchema", DatabaseService.SchemaScriptResource).ConnectionString);
        Assert.Equal("hub", Script("DoCreateLogin", DatabaseService.CreateUserScriptResource).Parameters["@login"]);
        Assert.Equal("secret", Script("DoCreateLogin", DatabaseService.CreateUserScriptResource).Parameters["@password"]);
        Assert.StartsWith("hub" + Environment.NewLine, Assert.Single(Under("DoCreateLogin").OfType<WriteTextFileTask>()).Content);
        Script("AddUser", DatabaseService.AddUserScriptResource);
        Assert.Single(Under("AddUser").OfType<GrantServiceAccountAccessTask>());
        Assert.True(First("AddUser") < IndexOf<WriteHubUninstallManifestTask>());

        var failure = Assert.Single(tasks.OfType<SetServiceFailureTask>());
        Assert.Equal((1, 60, 60, 60), (failure.ResetPeriod, failure.Delay1, failure.Delay2, failure.Delay3));

        var installer = typeof(SetupService).Assembly;
        foreach (var script in new[] { DatabaseService.CreateUserScriptResource, DatabaseService.AddUserScriptResource })
            Assert.NotNull(installer.GetManifestResourceStream(script));
        using var schema = new StreamReader(installer.GetManifestResourceStream(DatabaseService.SchemaScriptResource)!);
        string text = schema.ReadToEnd();
        // The marker table by which the setup knows a Hub database, and the version the Hub then runs at.
        Assert.Contains("CREATE TABLE [dbo].[VersionHistory]", text);
        Assert.Contains("SET [CurrentVersion] = '1.26.0.0'", text);
    }

    [Fact]
    public void HubAndApiPipelinePointsTheApiAtTheHubDatabase()
    {
        var state = HubAndApiUpdate();
        state.ApplyImplicitDependencies();
        var builder = SetupService.CreateHubSetup(state.ToPlan());
        var tasks = Flatten(builder.Runner.Tasks);

        Assert.Equal(new[] { "HubServiceName", "ApiServiceName" },
            tasks.OfType<ResolveServiceNamesTask>().Select(t => t.ServiceNameVariable));
        var apiConnection = Assert.Single(tasks.OfType<WriteJsonConfigEntryTask>(),
            t => t.Path.StartsWith("{ApiInstallPath}") && t.Key == "ConnectionStrings:ObdenixConnection");
        Assert.Contains("Initial Catalog=ObdenixHub", apiConnection.Value);
        Assert.Equal(new[] { "20588|20589", "20688" },
            tasks.OfType<OpenFirewallPortsTask>().Select(t => builder.Context.Resolve(t.Ports)));
        Assert.Contains(tasks, t => t is WriteJsonConfigEntryTask { Key: "Kestrel:Endpoints:Https:Certificate:Subject", Value: "CN=hub.example" });
        Assert.True(tasks.OfType<WriteHubUninstallManifestTask>().Single().IncludeApi);
    }

    [Fact]
    public async Task JsonEntriesAreWrittenAndRemovedWithTheFilesSpelling()
    {
        using var folder = new TempFolder();
        var path = folder.File("appsettings.json", "{ \"kestrel\": { \"endpoints\": { \"Http\": { \"url\": \"http://*:1\" } } }, \"Logging\": {} }");
        var context = new TaskContext();
        context.SetVariable("Settings", path);

        await new WriteJsonConfigEntryTask("{Settings}", "Kestrel:Endpoints:Http:Url", "http://*:20588").ExecuteAsync(context);
        await new WriteJsonConfigEntryTask("{Settings}", "Kestrel:Endpoints:Https:Url", "https://*:20589").ExecuteAsync(context);
        await new RemoveJsonConfigEntryTask("{Settings}", "kestrel:endpoints:Http").ExecuteAsync(context);
        var text = File.ReadAllText(path);

        Assert.Contains("\"kestrel\"", text);
        Assert.DoesNotContain("\"Kestrel\"", text);
        Assert.Contains("https://*:20589", text);
        Assert.DoesNotContain("http://*:", text);
        Assert.Contains("\"Logging\"", text);
    }

    [Fact]
    public async Task MergeAddsOnlyMissingEntriesAndNeverTheExcludedSections()
    {
        using var folder = new TempFolder();
        var shipped = folder.File("shipped.json",
            "{ \"Logging\": { \"Level\": \"Info\", \"New\": 1 }, \"Feature\": true, \"ConnectionStrings\": { \"Other\": \"x\" } }");
        var installed = folder.File("installed.json",
            "{ \"logging\": { \"level\": \"Debug\" }, \"ConnectionStrings\": { \"ObdenixConnection\": \"keep\" } }");

        await new MergeMissingJsonEntriesTask(shipped, installed).ExecuteAsync(new TaskContext());
        var root = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(installed))!;

        Assert.Equal("Debug", (string)root["logging"]!["level"]!);
        Assert.Equal(1, (int)root["logging"]!["New"]!);
        Assert.True((bool)root["Feature"]!);
        Assert.Null(root["ConnectionStrings"]!["Other"]);
        Assert.Null(root["Logging"]);
    }

    [Fact]
    public void MigrationPlanMovesDefaultAndRelativeFoldersAndLeavesCustomOnes()
    {
        using var folder = new TempFolder();
        var old = Directory.CreateDirectory(Path.Combine(folder.Path, "old")).FullName;
        var install = Directory.CreateDirectory(Path.Combine(folder.Path, "new")).FullName;
        var data = Directory.CreateDirectory(Path.Combine(folder.Path, "data")).FullName;
        var custom = Directory.CreateDirectory(Path.Combine(folder.Path, "custom")).FullName;
        var fileStorage = HubDataMigrationPlanner.Folders[0];
        var flows = HubDataMigrationPlanner.Folders[1];

        var byDefault = HubDataMigrationPlanner.Decide(fileStorage, rowExists: false, null, old, install, data);
        var relative = HubDataMigrationPlanner.Decide(flows, true, "MyFlows", old, install, data);
        var elsewhere = HubDataMigrationPlanner.Decide(flows, true, custom, old, install, data);
        var insideNew = HubDataMigrationPlanner.Decide(flows, true, Path.Combine(install, "Flows"), old, install, data);

        Assert.Equal(HubDataMigrationPlanner.DecisionKind.Migrate, byDefault.Kind);
        Assert.Equal(Path.Combine(old, "HubFileStorage"), byDefault.Source);
        Assert.Equal(Path.Combine(data, "HubFileStorage") + Path.DirectorySeparatorChar, byDefault.NewValue);
        Assert.Equal(Path.Combine(old, "MyFlows"), relative.Source);
        Assert.Equal(Path.Combine(data, "ObdenixHubFlows"), relative.Target);
        Assert.Equal(HubDataMigrationPlanner.DecisionKind.Skip, elsewhere.Kind);
        Assert.Equal(HubDataMigrationPlanner.DecisionKind.CrashSignatureProbe, insideNew.Kind);
    }

    [Fact]
    public void DataMoveMergesIntoAnExistingFolderAndKeepsTheTargetsFiles()
    {
        using var folder = new TempFolder();
        folder.File(Path.Combine("old", "a.txt"), "old a");
        folder.File(Path.Combine("old", "sub", "b.txt"), "old b");
        folder.File(Path.Combine("data", "a.txt"), "new a");

        var moved = HubDataMover.MoveDirectory(Path.Combine(folder.Path, "old"), Path.Combine(folder.Path, "data"),
            null, out var conflicts, CancellationToken.None);

        Assert.Equal(1, moved);
        Assert.Equal(1, conflicts);
        Assert.Equal("new a", File.ReadAllText(Path.Combine(folder.Path, "data", "a.txt")));
        Assert.Equal("old b", File.ReadAllText(Path.Combine(folder.Path, "data", "sub", "b.txt")));
        Assert.True(File.Exists(Path.Combine(folder.Path, "old", "a.txt")));
    }

    [Fact]
    public async Task MigratedOldFolderIsRemovedButNotWhatALinkInsideItPointsTo()
    {
        using var folder = new TempFolder();
        var old = Path.Combine(folder.Path, "old");
        folder.File(Path.Combine("old", "Obdenix.HUB.dll"), "");
        var kept = folder.File(Path.Combine("elsewhere", "keep.txt"), "keep");
        Directory.CreateSymbolicLink(Path.Combine(old, "linked"), Path.GetDirectoryName(kept)!);
        var context = new TaskContext();
        context.SetVariable("HubDataMigrationComplete", "True");
        context.SetVariable("HubDataMigrationConflicts", "0");
        var data = Path.Combine(folder.Path, "data");
        var task = new DeleteMigratedOldFolderTask
        {
            OldPath = old,
            InstallPath = Path.Combine(folder.Path, "new"),
            DataPath = data,
            ReadConnectionString = _ => "settings",
            OpenStore = (_, _) => Task.FromResult<IHubSettingsStore>(new SettingsAt(data)),
        };

        await task.ExecuteAsync(context);

        Assert.False(Directory.Exists(old));
        Assert.True(File.Exists(kept));
    }

    /// <summary>Hub settings that all name one folder.</summary>
    private sealed class SettingsAt(string path) : IHubSettingsStore
    {
        public Task<(bool Found, string Value)> ReadAsync(string settingName, CancellationToken cancellationToken) => Task.FromResult((true, path));
        public Task UpsertAsync(string settingName, string value, string settingType, string description, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<IReadOnlyList<string>> ReadStoredFileNamesAsync(CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<IReadOnlyList<string>> ReadFlowApplicationIdsAsync(CancellationToken cancellationToken) => throw new NotSupportedException();
        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }

    [Fact]
    public void FolderRulesFindTheInstallFolderAPathLiesIn()
    {
        using var folder = new TempFolder();
        var hub = Path.Combine(folder.Path, "App");

        Assert.True(InstallPathValidation.IsInsideInstallFolder(Path.Combine(hub, "Data"), new[] { null, hub }, out var ancestor));
        Assert.Equal(hub, ancestor);
        Assert.True(InstallPathValidation.IsInsideInstallFolder(hub + Path.DirectorySeparatorChar, new[] { hub }, out _));
        Assert.False(InstallPathValidation.IsInsideInstallFolder(hub + "2", new[] { hub }, out _));
        Assert.Equal(@"C:\", InstallPathValidation.NormalizeTrailingSeparator(@" C:\\ "));
        Assert.Equal(InstallPathValidation.NetworkShare.NotNetwork, InstallPathValidation.ProbeNetworkShare(hub, out _, 100));
    }
}
