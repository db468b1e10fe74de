using Xunit;
using System.Text.Json;
using Microsoft.Win32;
using ZalveLix.Tasks.Builders;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using ZalveLix.Tasks.Services;
using ZalveLix.Tasks.Tasks.ControlFlow;
using ZalveLix.Tasks.Tasks.FileOperations;
using ZalveLix.Tasks.Tasks.Process;
using ZalveLix.Tasks.Tasks.Registry;
using ZalveLix.Tasks.Tasks.Services;
using ZalveLix.Tasks.Tasks.Shortcuts;

namespace Setup.Tests;

public class SetupEngineTests
{
    private static List<SetupProgress> Reports(out IProgress<SetupProgress> progress)
    {
        var reports = new List<SetupProgress>();
        progress = new SyncProgress(reports.Add);
        return reports;
    }

    private sealed class SyncProgress(Action<SetupProgress> report) : IProgress<SetupProgress>
    {
        public void Report(SetupProgress value) => report(value);
    }

    /// <summary>
    /// Built the way the runtime setup builds its pipeline: old folder moved to a backup, payload
    /// extracted, system files copied without overwriting, staging folder removed, Setup.config
    /// written, a box-only branch, backup removed.
    /// </summary>
    [Fact]
    public async Task RuntimeStylePipeline_InstallsIntoFolder()
    {
        using var temp = new TempFolder();
        temp.Write("Obdenix/Runtime/old.txt", "old");
        temp.Write("State/Setup.config", "InitialVersion=1.0");
        temp.Write("System/kept.dll", "system copy");
        string zip = temp.Zip("Runtime.zip", ("Runtime/app.exe", "new"), ("system32/new.dll", "dll"), ("system32/kept.dll", "payload copy"));

        var setup = new SetupBuilder()
            .SetVariable("InstallPath", temp["Obdenix"])
            .SetVariable("OldInstallPath", "{InstallPath}")
            .SetVariable("StateDir", temp["State"])
            .SetVariable("SystemDir", temp["System"])
            .SetVariable("FullVersion", "3.4.1.7")
            .SetVariable("RunOnObdenixBox", "False")
            .RenameDirectory("{OldInstallPath}/Runtime", "{OldInstallPath}/Runtime_backup", continueOnFailure: true)
            .ExtractZip(zip, "{InstallPath}")
            .CopyFiles(overwrite: false)
                .File("{InstallPath}/system32/new.dll", "{SystemDir}/new.dll")
                .File("{InstallPath}/system32/kept.dll", "{SystemDir}/kept.dll")
            .End()
            .DeleteDirectory("{InstallPath}/system32")
            .WriteConfigEntry("{StateDir}/Setup.config", "InstallPath", "{InstallPath}")
            .WriteConfigEntry("{StateDir}/Setup.config", "InitialVersion", "{FullVersion}", overwrite: false)
            .WriteTextFile("{StateDir}/persistedVersions.json", @"{ ""RuntimeVersion"": ""{FullVersion}""} ${sub}_backup", overwrite: false)
            .If("RunOnObdenixBox").IsEqualTo("True")
                .Then(b => b.WriteTextFile("{StateDir}/box.txt", "box"))
                .Else(b => b.WriteTextFile("{StateDir}/pc.txt", "pc"))
            .EndIf()
            .DeleteDirectory("{OldInstallPath}/Runtime_backup");

        var reports = Reports(out var progress);
        await setup.ExecuteAsync(progress);

        Assert.Equal("new", File.ReadAllText(temp["Obdenix/Runtime/app.exe"]));
        Assert.False(File.Exists(temp["Obdenix/Runtime/old.txt"]));
        Assert.False(Directory.Exists(temp["Obdenix/Runtime_backup"]));
        Assert.False(Directory.Exists(temp["Obdenix/system32"]));
        Assert.Equal("dll", File.ReadAllText(temp["System/new.dll"]));
        Assert.Equal("system copy", File.ReadAllText(temp["System/kept.dll"]));
        Assert.Equal(new[] { "InitialVersion=1.0", "InstallPath=" + temp["Obdenix"] }, File.ReadAllLines(temp["State/Setup.config"]));
        // Variables are filled into the content as into paths; a name that is none stays.
        Assert.Equal(@"{ ""RuntimeVersion"": ""3.4.1.7""} ${sub}_backup", File.ReadAllText(temp["State/persistedVersions.json"]));
        Assert.True(File.Exists(temp["State/pc.txt"]));
        Assert.False(File.Exists(temp["State/box.txt"]));
        Assert.Equal(100, reports.Last().OverallPercentComplete);
        Assert.DoesNotContain(reports, r => r.IsFailed);
    }

    /// <summary>
    /// A runtime update whose payload is missing: built the way the runtime setup builds it, the
    /// run stops with the old folders moved to *_backup and the recovery script in place, which
    /// is what the progress page looks for before it runs the rollback pipeline; that pipeline,
    /// built as CreateRollbackSetup builds it, brings the old install back.
    /// </summary>
    [Fact]
    public async Task FailedUpdate_LeavesTheBackupsAndTheRollbackPipelineRestoresThem()
    {
        using var temp = new TempFolder();
        foreach (string part in new[] { "ManagementService", "WebServer", "Runtime" })
            temp.Write($"Obdenix/{part}/old.txt", "old " + part);

        var update = new SetupBuilder()
            .SetVariable("InstallPath", temp["Obdenix"])
            .SetVariable("OldInstallPath", "{InstallPath}")
            .WriteTextFile("{InstallPath}/recovery.ps1", "$installPath = '{OldInstallPath}'\n$subBackup = \"$installPath\\${sub}_backup\"")
            .RenameDirectory("{OldInstallPath}/ManagementService", "{OldInstallPath}/ManagementService_backup", continueOnFailure: true)
            .RenameDirectory("{OldInstallPath}/WebServer", "{OldInstallPath}/WebServer_backup", continueOnFailure: true)
            .RenameDirectory("{OldInstallPath}/Runtime", "{OldInstallPath}/Runtime_backup", continueOnFailure: true)
            .CreateDirectory(temp["ProgramData/LocalState"])
            .Extract7zFromStream(() => throw new FileNotFoundException("Archive not found: Runtime.7z"), "{InstallPath}", true, "Runtime.7z");

        var reports = Reports(out var progress);
        await Assert.ThrowsAsync<FileNotFoundException>(() => update.ExecuteAsync(progress));

        Assert.Contains(reports, r => r.IsFailed);
        Assert.Equal($"$installPath = '{temp["Obdenix"]}'\n$subBackup = \"$installPath\\${{sub}}_backup\"", File.ReadAllText(temp["Obdenix/recovery.ps1"]));
        Assert.Equal("old Runtime", File.ReadAllText(temp["Obdenix/Runtime_backup/old.txt"]));
        Assert.False(Directory.Exists(temp["Obdenix/Runtime"]));

        var rollback = new SetupBuilder()
            .SetVariable("InstallPath", temp["Obdenix"])
            .SetVariable("OldInstallPath", "{InstallPath}")
            .DeleteDirectory("{InstallPath}/ManagementService")
            .DeleteDirectory("{InstallPath}/WebServer")
            .DeleteDirectory("{InstallPath}/Runtime")
            .RenameDirectory("{OldInstallPath}/ManagementService_backup", "{OldInstallPath}/ManagementService", continueOnFailure: false)
            .RenameDirectory("{OldInstallPath}/WebServer_backup", "{OldInstallPath}/WebServer", continueOnFailure: false)
            .RenameDirectory("{OldInstallPath}/Runtime_backup", "{OldInstallPath}/Runtime", continueOnFailure: false);
        await rollback.ExecuteAsync();

        foreach (string part in new[] { "ManagementService", "WebServer", "Runtime" })
        {
            Assert.Equal("old " + part, File.ReadAllText(temp[$"Obdenix/{part}/old.txt"]));
            Assert.False(Directory.Exists(temp[$"Obdenix/{part}_backup"]));
        }
    }

    /// <summary>
    /// The Designer setup's last step removes the backup of the old install; one file there in use
    /// leaves that file, and the new install stands: the run ends as a success, so the progress
    /// page never rolls the backup back over it.
    /// </summary>
    [Fact]
    public async Task FailingCleanupOfTheBackup_KeepsTheNewInstall()
    {
        using var temp = new TempFolder();
        temp.Write("Designer/old.dll", "old");
        temp.Write("Designer/locked.dll", "old, in use");
        string zip = temp.Zip("Designer.zip", ("Obdenix.Designer.exe", "new"));

        var setup = new SetupBuilder()
            .SetVariable("InstallPath", temp["Designer"])
            .SetVariable("OldInstallPath", "{InstallPath}")
            .RenameDirectory("{OldInstallPath}", "{OldInstallPath}_backup", true)
            .ExtractZip(zip, "{InstallPath}")
            .SaveUninstallManifest("{InstallPath}/Uninstall/uninstall.json", "Obdenix Designer", "2.1", "{InstallPath}", true)
            .AddTask(new LockTask(temp, "Designer_backup/locked.dll"))
            .DeleteDirectory("{OldInstallPath}_backup");

        var reports = Reports(out var progress);
        await setup.ExecuteAsync(progress);

        Assert.DoesNotContain(reports, r => r.IsFailed);
        Assert.Equal(100, reports.Last().OverallPercentComplete);
        Assert.Equal("new", File.ReadAllText(temp["Designer/Obdenix.Designer.exe"]));
        Assert.True(File.Exists(temp["Designer/Uninstall/uninstall.json"]));
        Assert.False(File.Exists(temp["Designer_backup/old.dll"]));
        Assert.True(File.Exists(temp["Designer_backup/locked.dll"]));
        Assert.Contains(reports, r => r.TaskMessage?.StartsWith("Could not delete 1 item(s)") == true);
    }

    /// <summary>Puts a file in use once the run has reached this step.</summary>
    private sealed class LockTask(TempFolder temp, string relative) : ISetupTask
    {
        public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
        {
            temp.Lock(relative);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The setup pages' Cancel button: the run stops before the next step and reports itself
    /// cancelled; what ran stays for the page's own rollback.
    /// </summary>
    [Fact]
    public async Task Cancel_StopsTheRun()
    {
        using var temp = new TempFolder();
        var setup = new SetupBuilder();
        bool cancelledEvent = false;
        setup.Cancelled += (_, _) => cancelledEvent = true;
        setup.CreateDirectory(temp["First"])
            .AddTask(new CancelSetupTask(setup))
            .CreateDirectory(temp["Second"]);

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => setup.ExecuteAsync());

        Assert.True(setup.IsCancellationRequested);
        Assert.True(cancelledEvent);
        Assert.False(setup.IsRunning);
        Assert.True(Directory.Exists(temp["First"]));
        Assert.False(Directory.Exists(temp["Second"]));
    }

    /// <summary>Presses Cancel while the setup runs.</summary>
    private sealed class CancelSetupTask(SetupBuilder setup) : ISetupTask
    {
        public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
        {
            setup.Cancel();
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The Designer setup's manifest steps: an uninstall task registered first, the manifest saved
    /// into the install folder, which the uninstaller then removes. The uninstaller runs from that
    /// folder, so its file is in use: the uninstall still completes (on to the finished page, whose
    /// deferred cleanup removes what is left).
    /// </summary>
    [Fact]
    public async Task SavedUninstallManifest_IsReadByUninstallerAndRemovesTheInstallation()
    {
        using var temp = new TempFolder();
        temp.Write("Data/run.log", "log");
        temp.Write("Data/settings.json", "{}");
        string zip = temp.Zip("Designer.zip", ("Obdenix.Designer.exe", "exe"), ("Uninstall/uninstall.exe", "uninstaller"));
        string manifestPath = temp["Designer/Uninstall/uninstall.json"];

        var setup = new SetupBuilder()
            .SetVariable("ProductName", "Obdenix Designer")
            .SetVariable("VersionNumber", "2.1")
            .SetVariable("InstallPath", temp["Designer"])
            .SetVariable("UninstallFilename", "{InstallPath}/Uninstall/uninstall.exe")
            .ExtractZip(zip, "{InstallPath}")
            .AddUninstallTask(new DeleteFilesTask(temp["Data"], "*.log"))
            .SaveUninstallManifest("{InstallPath}/Uninstall/uninstall.json", "{ProductName}", "{VersionNumber}", "{InstallPath}", true);
        await setup.ExecuteAsync();

        using (var doc = JsonDocument.Parse(File.ReadAllText(manifestPath)))
        {
            Assert.Equal("Obdenix Designer", doc.RootElement.GetProperty("appName").GetString());
            var variables = doc.RootElement.GetProperty("variables");
            Assert.Equal(temp["Designer"], variables.GetProperty("InstallPath").GetString());
            Assert.Equal("{InstallPath}/Uninstall/uninstall.exe", variables.GetProperty("UninstallFilename").GetString());
            Assert.False(variables.TryGetProperty("WinDir", out _));
            Assert.False(variables.TryGetProperty("CommonStartupDir", out _));
        }

        SetupBuilder? uninstaller = SetupBuilder.FromUninstallManifest(manifestPath);
        Assert.NotNull(uninstaller);
        temp.Lock("Designer/Uninstall/uninstall.exe");
        var reports = Reports(out var progress);
        await uninstaller!.ExecuteAsync(progress);

        Assert.DoesNotContain(reports, r => r.IsFailed);
        Assert.Equal(new[] { temp["Designer/Uninstall/uninstall.exe"] }, Directory.GetFiles(temp["Designer"], "*", SearchOption.AllDirectories));
        Assert.False(File.Exists(temp["Data/run.log"]));
        Assert.True(File.Exists(temp["Data/settings.json"]));
    }

    [Fact]
    public void UninstallTasks_UndoRegistryShortcutAndServiceInReverseOrder_AndSurviveTheManifest()
    {
        using var temp = new TempFolder();
        var setup = new SetupBuilder()
            .WriteRegistryKey("{ProductUninstallKey}", "DisplayName", "{ProductName}", RegistryValueKind.String)
            .CreateStartMenuEntry("{CommonStartMenuProgramsDir}", "{ProductName}", "{InstallPath}/Obdenix.Designer.exe")
            .InstallService("Obdenix.WebServer", "Obdenix WebServer", "{InstallPath}/Obdenix.WebServer.exe");

        var manifest = new UninstallManifest
        {
            Tasks = new List<ISetupTask> { new KillProcessTask("Obdenix.Designer", true, 10) }
        };
        manifest.Tasks.AddRange(setup.GetUninstallTasks());
        string path = temp["uninstall.json"];
        TaskSerializer.SaveToFile(manifest, path);
        UninstallManifest loaded = TaskSerializer.LoadFromFile(path)!;

        Assert.Collection(loaded.Tasks,
            t => Assert.Equal(10, Assert.IsType<KillProcessTask>(t).TimeoutSeconds),
            t => Assert.Collection(Assert.IsType<CompositeTask>(t).Tasks,
                stop => Assert.Equal("Obdenix.WebServer", Assert.IsType<StopServiceTask>(stop).ServiceName),
                remove => Assert.Equal("Obdenix.WebServer", Assert.IsType<RemoveServiceTask>(remove).ServiceName)),
            t => Assert.Equal("{ProductName}", Assert.IsType<DeleteShortcutTask>(t).ShortcutName),
            t => Assert.Equivalent(new DeleteRegistryValueTask("{ProductUninstallKey}", "DisplayName"), Assert.IsType<DeleteRegistryValueTask>(t)));
    }

    /// <summary>The HUB uninstaller strips unknown steps by the type name this message carries.</summary>
    [Fact]
    public void LoadFromFile_UnknownTaskType_NamesTheType()
    {
        using var temp = new TempFolder();
        string path = temp.Write("uninstall.json", """{ "appName": "Hub", "tasks": [ { "$type": "FooTask", "x": 1 } ] }""");

        var error = Assert.ThrowsAny<JsonException>(() => TaskSerializer.LoadFromFile(path));
        Assert.Contains("Unknown task type: FooTask.", error.Message);
    }

    [Fact]
    public async Task FromUninstallManifest_RunsRequiredAndSelectedComponentsOnly()
    {
        using var temp = new TempFolder();
        foreach (string name in new[] { "hub", "api", "data" })
            Directory.CreateDirectory(temp[name]);
        var manifest = new UninstallManifest
        {
            Variables = { ["Root"] = temp.Root },
            Components =
            {
                new UninstallComponent { Id = "hub", Required = true, Tasks = { new DeleteDirectoryTask("{Root}/hub") } },
                new UninstallComponent { Id = "api", Tasks = { new DeleteDirectoryTask("{Root}/api") } },
                new UninstallComponent { Id = "data", Tasks = { new DeleteDirectoryTask("{Root}/data") } }
            }
        };

        await SetupBuilder.FromUninstallManifest(manifest, new[] { "api" }).ExecuteAsync();

        Assert.False(Directory.Exists(temp["hub"]));
        Assert.False(Directory.Exists(temp["api"]));
        Assert.True(Directory.Exists(temp["data"]));
    }

    [Fact]
    public void Resolve_ExpandsNestedVariablesAndKeepsOtherBraces()
    {
        var context = new TaskContext();
        context.SetVariable("ProductName", "Obdenix Runtime");
        context.SetVariable("ProductUninstallKey", @"{HKLM}\Software\Microsoft\Windows\CurrentVersion\Uninstall\{ProductName}");

        Assert.Equal(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Uninstall\Obdenix Runtime", context.Resolve("{ProductUninstallKey}"));
        Assert.Equal(@"Clients\{56EB18F8-B008-4CBD-B6D2-8C97FE7E9062}\{Unknown}", context.Resolve(@"Clients\{56EB18F8-B008-4CBD-B6D2-8C97FE7E9062}\{Unknown}"));
    }
}
