using System.Text.Json.Nodes;
using Obdenix.Configurator.Services;
using Xunit;

namespace HubSetup.Tests;

public class ConfiguratorTests
{
    private const string HubSettings =
        "{ \"kestrel\": { \"Endpoints\": { \"Http\": { \"Url\": \"http://*:20588\" }, " +
        "\"Https\": { \"Url\": \"https://*:20589\", \"Certificate\": { \"Subject\": \"CN=old\" } }, " +
        "\"IisHttp81\": { \"Url\": \"http://*:81\" } } }, " +
        "\"ConnectionStrings\": { \"ObdenixConnection\": \"Server=.;Database=Hub;User Id=hub;Password=pw1;\" } }";

    private static (ConfigSnapshot Snapshot, string Path) LoadHub(TempFolder folder)
    {
        var path = folder.File("appsettings.json", HubSettings);
        var installation = new InstallationVm { Hub = new InstalledSide { InstallPath = folder.Path, AppSettingsPath = path } };
        return (ConfigSnapshot.Load(installation), path);
    }

    [Fact]
    public void BackupIsRestoredOverAChangedSettingsFileAndTheJournalFindsIt()
    {
        using var folder = new TempFolder();
        var target = folder.File("hub/appsettings.json", "{ \"A\": 1 }");
        var backup = folder.File("backup/hub.appsettings.json", "{ \"A\": 1 }");
        File.WriteAllText(target, "{ \"A\": 2 }");
        var handle = new BackupHandle
        {
            Folder = Path.GetDirectoryName(backup),
            HubFileBackup = backup,
            HubTargetPath = target,
            ApiTargetPath = Path.Combine(folder.Path, "api", "appsettings.json"),
            HubWasRunning = true,
        };

        BackupService.WriteJournal(handle, "Hub");
        var recovered = BackupService.TryReadJournal();
        BackupService.RestoreFiles(recovered!);
        BackupService.ClearJournal();

        Assert.Equal("{ \"A\": 1 }", File.ReadAllText(target));
        Assert.True(recovered!.HubWasRunning);
        Assert.Null(recovered.ApiFileBackup);
        Assert.False(File.Exists(handle.ApiTargetPath));
        Assert.Null(BackupService.TryReadJournal());
    }

    [Fact]
    public void PendingEndpointsCountOnlyWhenTheyDifferFromTheFile()
    {
        using var folder = new TempFolder();
        var pending = new PendingChanges(LoadHub(folder).Snapshot);

        pending.SetHubEndpoints(20588, true, 20589, null, Array.Empty<string>());
        Assert.False(pending.HasChanges);

        pending.SetHubEndpoints(20600, true, 20589, null, Array.Empty<string>());
        Assert.True(pending.HubEndpointsDirty);
        Assert.Equal(AffectedServices.Hub, pending.Affected());
        Assert.Equal(1, pending.ChangeCount);

        pending.SetRawHubText("{ broken");
        Assert.False(pending.CanApply(out var blocker));
        Assert.Contains("not valid", blocker);
        Assert.Equal(new[] { "Hub: the configuration file is replaced by the raw edit" }, pending.Describe());

        pending.DiscardAll();
        Assert.False(pending.HasChanges);
    }

    [Fact]
    public void EndpointsAreWrittenIntoTheFilesOwnSections()
    {
        using var folder = new TempFolder();
        var (snapshot, path) = LoadHub(folder);
        var root = JsonNode.Parse(File.ReadAllText(path))!.AsObject();

        ApplyPipeline.ApplyEndpoints(root, snapshot.Hub!, 20600, true, 20601,
            new CertificateChoice { StoreSubject = "CN=new" }, new[] { "IisHttp81" }, path);
        var endpoints = root["kestrel"]!["Endpoints"]!;

        Assert.Null(root["Kestrel"]);
        Assert.Equal("http://*:20600", (string)endpoints["Http"]!["Url"]!);
        Assert.Equal("https://*:20601", (string)endpoints["Https"]!["Url"]!);
        Assert.Equal("CN=new", (string)endpoints["Https"]!["Certificate"]!["Subject"]!);
        Assert.Null(endpoints["IisHttp81"]);

        ApplyPipeline.ApplyEndpoints(root, snapshot.Hub!, 20600, false, null, null, Array.Empty<string>(), path);
        Assert.Null(endpoints["Https"]);
    }

    [Fact]
    public void SecretsAreMaskedInTheRawView()
    {
        var masked = SecretMask.Mask(HubSettings + "\n{ \"Mail\": { \"SmtpPassword\": \"pw2\" } }");

        Assert.DoesNotContain("pw1", masked);
        Assert.DoesNotContain("pw2", masked);
        Assert.Contains("User Id=hub;Password=" + SecretMask.Mask8, masked);
        Assert.Contains("CN=old", masked);
    }

    [Fact]
    public void ServiceNamesMustBeNewAndPlain()
    {
        Assert.NotNull(ServiceRenamer.ValidateName("  ", "ObdenixHub", "/opt/hub", "Obdenix.HUB.exe"));
        Assert.NotNull(ServiceRenamer.ValidateName("obdenixhub", "ObdenixHub", "/opt/hub", "Obdenix.HUB.exe"));
        Assert.NotNull(ServiceRenamer.ValidateName("Obdenix/Hub", "ObdenixHub", "/opt/hub", "Obdenix.HUB.exe"));
        Assert.Null(ServiceRenamer.ValidateName(" Obdenix Hub 2 ", "ObdenixHub", "/opt/hub", "Obdenix.HUB.exe"));
    }
}
