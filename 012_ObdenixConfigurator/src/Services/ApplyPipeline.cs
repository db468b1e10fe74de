using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Tasks;
using ZalveLix.Tasks.Services;
using ZalveLix.Tasks.Tasks.Services;

namespace Obdenix.Configurator.Services;

/// <summary>
/// Writes the pending changes of one installation: backs both settings files up, records a
/// journal, builds and validates the new files, stops the affected services that run, writes the
/// files, updates the firewall rules and starts those services again. A failure leaves the backup
/// for <see cref="RestoreAsync"/>.
/// </summary>
public sealed class ApplyPipeline
{
    private readonly InstallationVm _installation;
    private readonly ConfigSnapshot _snapshot;
    private readonly PendingChanges _pending;

    public ApplyPipeline(InstallationVm installation, ConfigSnapshot snapshot, PendingChanges pending)
    {
        _installation = installation;
        _snapshot = snapshot;
        _pending = pending;
    }

    /// <summary>The backup taken by the last run; null before it.</summary>
    public BackupHandle Backup { get; private set; }

    public async Task<ApplyResult> RunAsync(IProgress<string> progress)
    {
        var result = new ApplyResult();
        string step = "Preparing";
        try
        {
            var affected = _pending.Affected();
            string hubService = (affected & AffectedServices.Hub) != 0 ? _installation.Hub?.ServiceName : null;
            string apiService = (affected & AffectedServices.Api) != 0 ? _installation.Api?.ServiceName : null;
            bool hubRunning = hubService != null && ServiceStatusMonitor.Query(hubService).IsRunning;
            bool apiRunning = apiService != null && ServiceStatusMonitor.Query(apiService).IsRunning;

            step = "Building the new configuration";
            progress?.Report(step);
            string hubText = _pending.HubDirty ? BuildHubText() : null;
            string apiText = _pending.ApiDirty ? BuildApiText() : null;
            foreach (var (text, label) in new[] { (hubText, "Hub"), (apiText, "API") })
            {
                if (text != null && !JsonConfigFile.TryParse(text, out _, out var error))
                    throw new InvalidOperationException($"The new {label} configuration is not valid: {error}");
            }

            step = "Backing up the configuration";
            progress?.Report(step);
            Backup = BackupService.Create(_installation.InstallKey, string.Join("; ", _pending.Describe()),
                _installation.Hub?.AppSettingsPath, _installation.Api?.AppSettingsPath, hubRunning, apiRunning);
            BackupService.WriteJournal(Backup, affected.ToString());

            step = "Stopping services";
            progress?.Report(step);
            if (hubRunning) await StopAsync(hubService);
            if (apiRunning) await StopAsync(apiService);

            step = "Writing the configuration";
            progress?.Report(step);
            StageCertificate(_pending.HubCertificate, _installation.Hub?.AppSettingsPath, _pending.HubDirty && !_pending.HasRawHubOverride);
            StageCertificate(_pending.ApiCertificate, _installation.Api?.AppSettingsPath, _pending.ApiDirty && !_pending.HasRawApiOverride);
            if (hubText != null) JsonConfigFile.WriteAtomic(_installation.Hub.AppSettingsPath, hubText);
            if (apiText != null) JsonConfigFile.WriteAtomic(_installation.Api.AppSettingsPath, apiText);

            step = "Updating the firewall rules";
            progress?.Report(step);
            await FirewallRuleUpdater.ReconcileAsync(_installation, _snapshot, _pending, result.Warnings);

            step = "Starting services";
            progress?.Report(step);
            if (hubRunning) await StartAsync(hubService);
            if (apiRunning) await StartAsync(apiService);

            BackupService.ClearJournal();
            result.Success = true;
        }
        catch (Exception ex)
        {
            LogService.LogError($"Apply failed at '{step}'", ex);
            result.Error = $"{step} failed: {ex.Message}";
            result.RestoreOffered = Backup != null;
        }
        return result;
    }

    /// <summary>Puts the backed-up files back and starts the services that ran before the apply.</summary>
    public async Task<ApplyResult> RestoreAsync(IProgress<string> progress)
    {
        var result = new ApplyResult();
        if (Backup == null)
        {
            result.Error = "There is no backup to restore.";
            return result;
        }
        try
        {
            progress?.Report("Restoring the configuration");
            BackupService.RestoreFiles(Backup);
            progress?.Report("Starting services");
            if (Backup.HubWasRunning) await StartAsync(_installation.Hub?.ServiceName);
            if (Backup.ApiWasRunning) await StartAsync(_installation.Api?.ServiceName);
            BackupService.ClearJournal();
            result.Success = true;
        }
        catch (Exception ex)
        {
            LogService.LogError("Restore failed", ex);
            result.Error = "The restore failed: " + ex.Message;
        }
        return result;
    }

    private string BuildHubText()
    {
        if (_pending.HasRawHubOverride) return _pending.RawHubText;
        var root = Load(_installation.Hub.AppSettingsPath, out var document);
        if (_pending.HubEndpointsDirty)
            ApplyEndpoints(root, _snapshot.Hub, _pending.HubHttpPort, _pending.HubHttpsEnabled, _pending.HubHttpsPort,
                _pending.HubCertificate, _pending.HubRemovedEndpoints, _installation.Hub.AppSettingsPath);
        if (_pending.HubConnectionDirty)
            Section(root, "ConnectionStrings")[Key(Section(root, "ConnectionStrings"), "ObdenixConnection")] = _pending.HubConnectionString;
        if (_pending.HubAuthenticationDirty)
            Section(root, "SiteSettings")[Key(Section(root, "SiteSettings"), "IsPrincipalContextTypeMachine")] = _pending.HubPrincipalContextMachine.Value;
        return document.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
    }

    private string BuildApiText()
    {
        if (_pending.HasRawApiOverride) return _pending.RawApiText;
        var root = Load(_installation.Api.AppSettingsPath, out var document);
        ApplyEndpoints(root, _snapshot.Api, _pending.ApiHttpPort, _pending.ApiHttpsEnabled, _pending.ApiHttpsPort,
            _pending.ApiCertificate, _pending.ApiRemovedEndpoints, _installation.Api.AppSettingsPath);
        return document.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
    }

    private static JsonObject Load(string path, out JsonNode document)
    {
        if (File.Exists(path)) return JsonConfigFile.ParseJsonObject(path, out document);
        var root = new JsonObject();
        document = root;
        return root;
    }

    /// <summary>
    /// Sets the HTTP endpoint and the "Https" endpoint (with its certificate) under
    /// Kestrel:Endpoints and drops the endpoints marked for removal. Keys keep the file's spelling.
    /// </summary>
    internal static void ApplyEndpoints(JsonObject root, SideSnapshot side, int? httpPort, bool? httpsEnabled, int? httpsPort,
        CertificateChoice certificate, IReadOnlyCollection<string> removed, string appSettingsPath)
    {
        var endpoints = Section(Section(root, "Kestrel"), "Endpoints");
        if (httpPort != null)
            Section(endpoints, side.HttpEndpointKey)[Key(Section(endpoints, side.HttpEndpointKey), "Url")] = "http://*:" + httpPort;

        if (httpsEnabled == false)
        {
            var https = Key(endpoints, "Https");
            if (endpoints.ContainsKey(https)) endpoints.Remove(https);
        }
        else if (httpsEnabled == true)
        {
            var https = Section(endpoints, "Https");
            https[Key(https, "Url")] = "https://*:" + (httpsPort ?? side.HttpsEndpoint?.Port);
            // Without a new choice the configured certificate stays as it is.
            if (certificate != null)
            {
                var certKey = Key(https, "Certificate");
                https[certKey] = certificate.IsStore
                    ? new JsonObject { ["Subject"] = certificate.StoreSubject, ["Store"] = "My", ["Location"] = "LocalMachine" }
                    : new JsonObject { ["Path"] = StagedCertificatePath(appSettingsPath), ["Password"] = certificate.PfxPassword ?? string.Empty };
            }
        }

        foreach (var key in removed ?? Array.Empty<string>())
        {
            var existing = WriteJsonConfigEntryTask.FindKey(endpoints, key);
            if (existing != null) endpoints.Remove(existing);
        }
    }

    /// <summary>A chosen PFX file is copied beside the settings, where the backup looks for it.</summary>
    private static void StageCertificate(CertificateChoice certificate, string appSettingsPath, bool structured)
    {
        if (!structured || certificate == null || certificate.IsStore || string.IsNullOrEmpty(appSettingsPath)) return;
        var staged = StagedCertificatePath(appSettingsPath);
        Directory.CreateDirectory(Path.GetDirectoryName(staged)!);
        File.Copy(certificate.PfxPath, staged, overwrite: true);
    }

    private static string StagedCertificatePath(string appSettingsPath)
        => Path.Combine(Path.GetDirectoryName(appSettingsPath) ?? string.Empty, "Certificates", "https.pfx");

    private static string Key(JsonObject parent, string name) => WriteJsonConfigEntryTask.FindKey(parent, name) ?? name;

    /// <summary>The child object under <paramref name="name"/> (any case), created when missing.</summary>
    private static JsonObject Section(JsonObject parent, string name)
    {
        var key = Key(parent, name);
        if (parent[key] is JsonObject existing) return existing;
        var created = new JsonObject();
        parent[key] = created;
        return created;
    }

    private static async Task StopAsync(string serviceName)
    {
        if (string.IsNullOrEmpty(serviceName)) return;
        await new StopServiceTask { ServiceName = serviceName, TimeoutSeconds = 90 }.ExecuteAsync(new TaskContext());
    }

    private static async Task StartAsync(string serviceName)
    {
        if (string.IsNullOrEmpty(serviceName)) return;
        await new StartServiceTask { ServiceName = serviceName, TimeoutSeconds = 60 }.ExecuteAsync(new TaskContext());
        if (!ServiceStatusMonitor.Query(serviceName).IsRunning)
            throw new InvalidOperationException($"'{serviceName}' did not reach the Running state.");
    }
}
