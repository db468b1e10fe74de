using System.Diagnostics;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.WebRuntime;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.DTO.Response.WebRuntime;
using Obdenix.HUB.BLL.HostedServices;
using Obdenix.HUB.BLL.SignalR.Services.WebRuntimes;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Models;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Flows.Helpers;
using Obdenix.HUB.Flows.Models;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;

namespace Obdenix.HUB.BLL.Services;

/// <summary>
/// Manages the web runtime projects of the caller's user group, their instances (each one a web
/// runtime process the hosted service keeps), the screens (devices) and users that hold a LINK
/// licence, and the per-user page state of the web runtime pages.
/// </summary>
public class WebRuntimeService : IWebRuntimeService
{
    private const string ProjectFileName = "project.pbmx";
    private const string OverviewStatePreference = "WebRuntimesOverviewState";
    private const int ClientRetentionDays = 7;
    private const int RecentWindowHours = 24;
    private const int LogEntriesShown = 500;
    private static readonly TimeSpan FindOverlayDuration = TimeSpan.FromSeconds(60);

    private readonly IObdenixHUBDatabase _obdenixDatabase;
    private readonly IAuthSessionService _session;
    private readonly IServiceProvider _services;
    private readonly IFileManagementStorageService _storage;

    public WebRuntimeManagementHostedService WebRuntimeManagementHostedService { get; }

    public WebRuntimeService(IObdenixHUBDatabase obdenixDatabase, IAuthSessionService session, IFileManagementStorageService storage, IServiceProvider services)
    {
        _obdenixDatabase = obdenixDatabase;
        _session = session;
        _storage = storage;
        _services = services;
        // Only the HUB registers the hosted service; elsewhere the instance calls answer that no
        // runtime is hosted.
        WebRuntimeManagementHostedService = services.GetService<WebRuntimeManagementHostedService>();
    }

    private WebRuntimeCollection Runtimes => WebRuntimeManagementHostedService?.RunningWebRuntimes;

    private string RuntimesFolder => WebRuntimeManagementHostedService?.RuntimesFolder ?? string.Empty;

    #region Projects and instances

    public async Task<ResponseResult<List<WebRuntimeProjectResponse>>> GetWebRuntimesAsync()
    {
        try
        {
            var groupKey = await GetGroupKeyAsync(null);
            var projectIds = await _obdenixDatabase.WebRuntimeProjectRepository.GetProjectIdsForUserGroupAsync(groupKey);
            var projects = (await _obdenixDatabase.WebRuntimeProjectRepository.GetWebRuntimeProjectsAsync())
                .Where(p => projectIds.Contains(p.ObdenixLinkProjectId)).ToList();
            var instances = await _obdenixDatabase.WebRuntimeProjectRepository.GetAllInstancesAsync();

            var result = new List<WebRuntimeProjectResponse>();
            foreach (var project in projects)
            {
                var response = new WebRuntimeProjectResponse(project);
                if (project.SourceBlobHeadId.HasValue)
                {
                    var head = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(project.SourceBlobHeadId.Value);
                    response.SourceFilePath = head?.Path;
                    response.SourceFileName = head?.Filename;
                    // The instances run the copy taken at the last update; a newer file version is
                    // offered through UpdateToCurrentFileVersion.
                    response.SourceVersionOutdated = head != null && head.LastModifiedTime > project.LastUpdated;
                }

                response.Instances = instances.Where(i => i.ObdenixLinkProjectId == project.ObdenixLinkProjectId)
                    .OrderBy(i => i.CreatedAt)
                    .Select(ToInstanceResponse)
                    .ToList();
                result.Add(response);
            }

            return new ResponseResult<List<WebRuntimeProjectResponse>>(null, null, result);
        }
        catch (UnauthorizedAccessException ex)
        {
            return new ResponseResult<List<WebRuntimeProjectResponse>>(ex.Message, null, null, 403);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Could not read the web runtimes.");
            return new ResponseResult<List<WebRuntimeProjectResponse>>(ex.Message, null, null, 500);
        }
    }

    private WebRuntimeInstanceResponse ToInstanceResponse(ObdenixLinkInstance instance)
    {
        var runtime = Runtimes?[instance.InstanceId];
        return new WebRuntimeInstanceResponse
        {
            WebRuntimeInstanceId = instance.ObdenixLinkInstanceId,
            InstanceId = instance.InstanceId,
            Name = instance.Name,
            IsActive = instance.IsActive,
            IsRunning = runtime?.IsActive ?? false,
            IsStarting = runtime?.IsStarting ?? false,
            ConnectedViewers = runtime?.ConnectedViewers ?? 0,
            AccessCodeEnabled = !string.IsNullOrEmpty(instance.AccessCode),
            BoardUrl = $"/view/{instance.InstanceId}",
            CreatedAt = instance.CreatedAt + " UTC"
        };
    }

    public async Task<ResponseResult<List<WebRuntimeSourceFileResponse>>> GetSourceFilesAsync()
    {
        try
        {
            var groupKey = await GetGroupKeyAsync(null);
            var projectIds = await _obdenixDatabase.WebRuntimeProjectRepository.GetProjectIdsForUserGroupAsync(groupKey);
            var projects = await _obdenixDatabase.WebRuntimeProjectRepository.GetAllWithSourceFileAsync();
            var result = projects.Select(p => new WebRuntimeSourceFileResponse
            {
                SourceBlobHeadId = p.SourceBlobHeadId!.Value,
                ApplicationId = p.ApplicationId,
                Accessible = projectIds.Contains(p.ObdenixLinkProjectId)
            }).ToList();
            return new ResponseResult<List<WebRuntimeSourceFileResponse>>(null, null, result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Could not read the web runtime source files.");
            return new ResponseResult<List<WebRuntimeSourceFileResponse>>(ex.Message, null, null, 500);
        }
    }

    public async Task<List<string>> GetWebRuntimeNamesForFilesAsync(ICollection<long> blobHeadIds)
    {
        var projects = await _obdenixDatabase.WebRuntimeProjectRepository.GetBySourceBlobHeadIdsAsync(blobHeadIds);
        return projects.Select(p => p.DisplayName).Distinct().ToList();
    }

    public async Task<ResponseResult<string>> CreateFromFileAsync(long fileManagementBlobHeadId)
    {
        try
        {
            var groupKey = await GetGroupKeyAsync(null);
            var head = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(fileManagementBlobHeadId);
            if (head == null || head.IsDirectory)
            {
                return new ResponseResult<string>("The file does not exist.", null, null, 404);
            }

            var bytes = await _storage.LoadFileAsync(head.UniqueNameOnDisk);
            using var archive = new ZipArchive(new MemoryStream(bytes));
            var manifest = PackageHelper.GetPackageManifest(archive);
            if (string.IsNullOrEmpty(manifest?.Id))
            {
                return new ResponseResult<string>("Missing obdenix manifest", null, null, 400);
            }

            if (await _obdenixDatabase.WebRuntimeProjectRepository.GetProjectByAppIdAsync(groupKey, manifest.Id) != null)
            {
                return new ResponseResult<string>("A web runtime of this project already exists.", null, null, 409);
            }

            using var thumbnail = await PackageHelper.GetThumbnail(archive);
            await _obdenixDatabase.WebRuntimeProjectRepository.AddWebRuntimeProjectAsync(groupKey, manifest.Id, head.Filename, head.FileManagementBlobHeadId, thumbnail?.ToArray());
            return new ResponseResult<string>(null, null, manifest.Id);
        }
        catch (UnauthorizedAccessException ex)
        {
            return new ResponseResult<string>(ex.Message, null, null, 403);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Could not create a web runtime from file {HeadId}.", fileManagementBlobHeadId);
            return new ResponseResult<string>(ex.Message, null, null, 500);
        }
    }

    public async Task<ResponseResult<string>> CreateInstanceAsync(string applicationId)
    {
        try
        {
            var groupKey = await GetGroupKeyAsync(null);
            var project = await _obdenixDatabase.WebRuntimeProjectRepository.GetProjectByAppIdAsync(groupKey, applicationId);
            if (project == null)
            {
                return new ResponseResult<string>("There is no web runtime with the given application ID.", null, null, 404);
            }

            var instance = await _obdenixDatabase.WebRuntimeProjectRepository.AddInstanceAsync(project.ObdenixLinkProjectId);
            await CopyProjectFileAsync(project, instance.InstanceId);
            Runtimes?.Add(new WebRuntimeManagementObject(instance.InstanceId, project.ApplicationId) { ProjectId = project.ObdenixLinkProjectId });
            return new ResponseResult<string>(null, null, instance.InstanceId);
        }
        catch (UnauthorizedAccessException ex)
        {
            return new ResponseResult<string>(ex.Message, null, null, 403);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Could not create an instance of web runtime {ApplicationId}.", applicationId);
            return new ResponseResult<string>(ex.Message, null, null, 500);
        }
    }

    public async Task<ResponseResult> StartInstanceAsync(string instanceId, string groupKey = null)
    {
        return await RunOnInstanceAsync(instanceId, groupKey, async instance =>
        {
            if (WebRuntimeManagementHostedService == null)
            {
                return new ResponseResult("Web runtimes are hosted by the HUB only.", null, 400);
            }

            // A missing copy (for example after the runtime folder was moved) is taken again from
            // the source file.
            if (!File.Exists(ProjectFilePath(instance.InstanceId)))
            {
                await CopyProjectFileAsync(instance.ObdenixLinkProject, instance.InstanceId);
            }

            _obdenixDatabase.WebRuntimeProjectRepository.SetInstanceActive(instance, true);
            await _obdenixDatabase.SaveChangesAsync();

            var runtime = GetOrAddRuntime(instance);
            if (runtime.Process != null)
            {
                await WebRuntimeManagementHelper.StopRuntimeProcessAsync(runtime.Pid);
                runtime.Process = null;
            }

            runtime.IsStarting = true;
            await NotifyStateAsync(runtime);
            try
            {
                runtime.Process = await WebRuntimeManagementHelper.StartWebRuntimeProcessAsync(instance.InstanceId, RuntimesFolder, runtime.PipeName, runtime.BoardId);
                var variables = await _obdenixDatabase.WebRuntimeProjectRepository.GetInstanceVariablesAsync(instance.ObdenixLinkInstanceId);
                if (variables.Count > 0)
                {
                    await WebRuntimeManagementHelper.SetRuntimeVariablesAsync(runtime.PipeName, runtime.BoardId, variables);
                }
            }
            finally
            {
                runtime.IsStarting = false;
                await NotifyStateAsync(runtime);
            }

            return new ResponseResult(null, null, 200);
        });
    }

    public async Task<ResponseResult> StopInstanceAsync(string instanceId, string groupKey = null)
    {
        return await RunOnInstanceAsync(instanceId, groupKey, async instance =>
        {
            _obdenixDatabase.WebRuntimeProjectRepository.SetInstanceActive(instance, false);
            await _obdenixDatabase.SaveChangesAsync();
            await StopRuntimeAsync(instance.InstanceId);
            return new ResponseResult(null, null, 200);
        });
    }

    public async Task<ResponseResult> DeleteInstanceAsync(string instanceId)
    {
        return await RunOnInstanceAsync(instanceId, null, async instance =>
        {
            await RemoveInstanceAsync(instance);
            return new ResponseResult(null, null, 200);
        });
    }

    public async Task<ResponseResult> DeleteAsync(string applicationId)
    {
        return await RunOnProjectAsync(applicationId, async project =>
        {
            foreach (var instance in project.ObdenixLinkInstances.ToList())
            {
                await RemoveInstanceAsync(instance);
            }

            await _obdenixDatabase.WebRuntimeProjectRepository.RemoveWebRuntimeProjectAsync(project);
            return new ResponseResult(null, null, 200);
        });
    }

    public async Task<ResponseResult> RenameAsync(string applicationId, string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return new ResponseResult("The name must not be empty.", null, 400);
        }

        return await RunOnProjectAsync(applicationId, async project =>
        {
            project.DisplayName = name.Trim();
            await _obdenixDatabase.SaveChangesAsync();
            return new ResponseResult(null, null, 200);
        });
    }

    public async Task<ResponseResult> RenameInstanceAsync(string instanceId, string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return new ResponseResult("The name must not be empty.", null, 400);
        }

        return await RunOnInstanceAsync(instanceId, null, async instance =>
        {
            instance.Name = name.Trim();
            await _obdenixDatabase.SaveChangesAsync();
            return new ResponseResult(null, null, 200);
        });
    }

    public async Task<ResponseResult> UpdateToCurrentFileVersionAsync(string applicationId)
    {
        return await RunOnProjectAsync(applicationId, async project =>
        {
            if (!project.SourceBlobHeadId.HasValue)
            {
                return new ResponseResult("The web runtime has no source file.", null, 400);
            }

            foreach (var instance in project.ObdenixLinkInstances.ToList())
            {
                var wasRunning = Runtimes?[instance.InstanceId]?.IsActive ?? false;
                await StopRuntimeAsync(instance.InstanceId);
                await CopyProjectFileAsync(project, instance.InstanceId);
                if (wasRunning)
                {
                    await StartInstanceAsync(instance.InstanceId);
                }
            }

            project.LastUpdated = DateTime.UtcNow;
            await _obdenixDatabase.SaveChangesAsync();
            return new ResponseResult(null, null, 200);
        });
    }

    #endregion

    #region Instance details

    public async Task<ResponseResult<WebRuntimeInstanceResourcesResponse>> GetInstanceResourcesAsync(string instanceId)
    {
        return await RunOnInstanceAsync(instanceId, null, async instance =>
        {
            var response = new WebRuntimeInstanceResourcesResponse { InstanceId = instance.InstanceId };
            var runtime = Runtimes?[instance.InstanceId];
            if (runtime?.IsActive == true)
            {
                try
                {
                    // CPU load is the processor time the process used over a short sample, shared
                    // out over all cores.
                    var process = runtime.Process;
                    process.Refresh();
                    var cpuBefore = process.TotalProcessorTime;
                    var watch = Stopwatch.StartNew();
                    await Task.Delay(500);
                    process.Refresh();
                    response.CpuPercent = Math.Round((process.TotalProcessorTime - cpuBefore).TotalMilliseconds * 100
                        / (watch.Elapsed.TotalMilliseconds * System.Environment.ProcessorCount), 1);
                    response.MemoryBytes = process.WorkingSet64;
                    response.IsRunning = !process.HasExited;
                }
                catch (InvalidOperationException)
                {
                    response.IsRunning = false;
                }
            }

            return new ResponseResult<WebRuntimeInstanceResourcesResponse>(null, null, response);
        });
    }

    public async Task<ResponseResult<WebRuntimeInstanceLogsResponse>> GetInstanceLogsAsync(string instanceId)
    {
        return await RunOnInstanceAsync(instanceId, null, async instance =>
        {
            var read = await WebRuntimeLogReader.ReadAsync(WebRuntimeLogReader.GetLogFolder(RuntimesFolder, instance.InstanceId), LogEntriesShown);
            var response = new WebRuntimeInstanceLogsResponse
            {
                InstanceId = instance.InstanceId,
                LogFolderExists = read.FolderExists,
                TotalCount = read.TotalCount,
                Items = read.Entries.Select((e, index) => new WebRuntimeLogItemResponse
                {
                    Id = index,
                    Created = e.Created,
                    Level = (int)e.Level,
                    LevelName = e.Level.ToString(),
                    Message = e.Message,
                    Details = e.Details
                }).ToList()
            };
            return new ResponseResult<WebRuntimeInstanceLogsResponse>(null, null, response);
        });
    }

    public async Task<ResponseResult<byte[]>> ExportInstanceLogsAsync(WebRuntimeExportLogsRequest request)
    {
        return await RunOnInstanceAsync(request?.InstanceId, null, async instance =>
        {
            var read = await WebRuntimeLogReader.ReadAsync(WebRuntimeLogReader.GetLogFolder(RuntimesFolder, instance.InstanceId), request.ExportAll ? null : LogEntriesShown);
            var text = new StringBuilder();
            foreach (var entry in read.Entries.Where(e => request.Levels == null || request.Levels.Count == 0 || request.Levels.Contains((int)e.Level)))
            {
                text.AppendLine($"{entry.Created:yyyy-MM-dd HH:mm:ss} [{entry.Level}] {entry.Message}");
                if (!string.IsNullOrEmpty(entry.Details))
                {
                    text.AppendLine(entry.Details);
                }
            }

            return new ResponseResult<byte[]>(null, null, Encoding.UTF8.GetBytes(text.ToString()));
        });
    }

    public async Task<ResponseResult> ClearInstanceLogsAsync(string instanceId)
    {
        return await RunOnInstanceAsync(instanceId, null, async instance =>
        {
            await WebRuntimeLogReader.ClearAsync(WebRuntimeLogReader.GetLogFolder(RuntimesFolder, instance.InstanceId));
            return new ResponseResult(null, null, 200);
        });
    }

    public async Task<ResponseResult<BoxUploadDefinedVariablesResponse>> GetInstanceVariablesAsync(string instanceId)
    {
        return await RunOnInstanceAsync(instanceId, null, async instance =>
        {
            var variables = await ReadUploadDefinedVariablesAsync(instance.ObdenixLinkProject);
            var stored = await _obdenixDatabase.WebRuntimeProjectRepository.GetInstanceVariablesAsync(instance.ObdenixLinkInstanceId);
            foreach (var variable in variables)
            {
                variable.BoxValue = stored.TryGetValue(variable.Name ?? string.Empty, out var value) ? value : variable.DesignerValue;
            }

            var response = new BoxUploadDefinedVariablesResponse
            {
                HasUploadDefinedVariables = variables.Count > 0,
                UploadDefinedVariables = variables
            };
            return new ResponseResult<BoxUploadDefinedVariablesResponse>(null, null, response);
        });
    }

    public async Task<ResponseResult> SetInstanceVariablesAsync(string instanceId, string variablesJson)
    {
        List<UploadDefinedVariable> variables;
        try
        {
            variables = JsonConvert.DeserializeObject<List<UploadDefinedVariable>>(variablesJson ?? string.Empty) ?? [];
        }
        catch (JsonException)
        {
            return new ResponseResult("The variables are not valid JSON.", null, 400);
        }

        return await RunOnInstanceAsync(instanceId, null, async instance =>
        {
            var values = variables.Where(v => !string.IsNullOrEmpty(v.Name))
                .GroupBy(v => v.Name)
                .ToDictionary(g => g.Key, g => Convert.ToString(g.Last().BoxValue, System.Globalization.CultureInfo.InvariantCulture));
            await _obdenixDatabase.WebRuntimeProjectRepository.SetInstanceVariablesAsync(instance.ObdenixLinkInstanceId, values);
            await _obdenixDatabase.SaveChangesAsync();

            var runtime = Runtimes?[instance.InstanceId];
            if (runtime?.IsActive == true)
            {
                await WebRuntimeManagementHelper.SetRuntimeVariablesAsync(runtime.PipeName, runtime.BoardId, values.Where(v => v.Value != null).ToDictionary(v => v.Key, v => v.Value));
            }

            return new ResponseResult(null, null, 200);
        });
    }

    public async Task<ResponseResult<WebRuntimeInstanceAccessResponse>> GetInstanceAccessAsync(string instanceId)
    {
        return await RunOnInstanceAsync(instanceId, null, instance =>
            Task.FromResult(new ResponseResult<WebRuntimeInstanceAccessResponse>(null, null, ToAccessResponse(instance))));
    }

    public async Task<ResponseResult<WebRuntimeInstanceAccessResponse>> SetInstanceAccessControlAsync(string instanceId, bool enabled)
    {
        return await RunOnInstanceAsync(instanceId, null, async instance =>
        {
            // Switching on keeps a code the instance had; switching off drops it.
            await SetAccessCodeAsync(instance, enabled ? instance.AccessCode ?? NewAccessCode() : null);
            return new ResponseResult<WebRuntimeInstanceAccessResponse>(null, null, ToAccessResponse(instance));
        });
    }

    public async Task<ResponseResult<WebRuntimeInstanceAccessResponse>> RegenerateInstanceAccessCodeAsync(string instanceId)
    {
        return await RunOnInstanceAsync(instanceId, null, async instance =>
        {
            await SetAccessCodeAsync(instance, NewAccessCode());
            return new ResponseResult<WebRuntimeInstanceAccessResponse>(null, null, ToAccessResponse(instance));
        });
    }

    private async Task SetAccessCodeAsync(ObdenixLinkInstance instance, string code)
    {
        instance.AccessCode = code;
        await _obdenixDatabase.SaveChangesAsync();
        var runtime = Runtimes?[instance.InstanceId];
        if (runtime != null)
        {
            runtime.AccessCode = code;
        }
    }

    private static string NewAccessCode() => RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");

    private static WebRuntimeInstanceAccessResponse ToAccessResponse(ObdenixLinkInstance instance) => new()
    {
        Enabled = !string.IsNullOrEmpty(instance.AccessCode),
        Code = instance.AccessCode
    };

    #endregion

    #region Clients, devices and users

    public async Task<ResponseResult> FindInstanceClientsAsync(string instanceId)
    {
        return await RunOnInstanceAsync(instanceId, null, async instance =>
        {
            var runtime = Runtimes?[instance.InstanceId];
            if (runtime?.IsActive != true)
            {
                return new ResponseResult("The web runtime instance is not running.", null, 400);
            }

            // For a minute every screen of the instance shows its device name and pairing code.
            var devices = await _obdenixDatabase.WebRuntimeDeviceRepository.GetAllAsync();
            runtime.FindOverlayDevices = new System.Collections.Concurrent.ConcurrentDictionary<string, WebRuntimeFindOverlayDevice>(
                devices.Where(d => !string.IsNullOrEmpty(d.DeviceKey)).ToDictionary(d => d.DeviceKey, d => new WebRuntimeFindOverlayDevice { Name = d.Name, PairingCode = d.PairingCode }),
                StringComparer.OrdinalIgnoreCase);
            runtime.FindOverlayInstanceName = instance.Name;
            runtime.FindOverlayUntilUtc = DateTime.UtcNow + FindOverlayDuration;
            return new ResponseResult(null, null, 200);
        });
    }

    public async Task<ResponseResult<WebRuntimeInstanceClientsResponse>> GetInstanceClientsAsync(string instanceId)
    {
        return await RunOnInstanceAsync(instanceId, null, async instance =>
        {
            var clients = await _obdenixDatabase.WebRuntimeClientConnectionRepository
                .GetClientsForInstanceAsync(instance.ObdenixLinkInstanceId, DateTime.UtcNow.AddDays(-ClientRetentionDays));
            var devices = (await BuildDeviceResponsesAsync()).ToDictionary(d => d.DeviceId);
            var response = new WebRuntimeInstanceClientsResponse
            {
                InstanceId = instance.InstanceId,
                RetentionDays = ClientRetentionDays,
                ConnectedCount = clients.Count(c => c.IsConnected),
                License = await BuildLicenseUsageAsync()
            };
            foreach (var client in clients.Where(c => devices.ContainsKey(c.DeviceId)))
            {
                var device = devices[client.DeviceId];
                device.IsConnected = client.IsConnected;
                device.LastSeen = client.LastSeen?.ToString("u") ?? device.LastSeen;
                device.LicensedUserName = client.UserName ?? device.LicensedUserName;
                device.IsWaitingNow = client.WasDenied && !client.IsConnected;
                response.Devices.Add(device);
            }

            return new ResponseResult<WebRuntimeInstanceClientsResponse>(null, null, response);
        });
    }

    public async Task<ResponseResult> RenameInstanceClientAsync(string instanceId, int? deviceId, string name)
    {
        if (deviceId == null)
        {
            return new ResponseResult("The client has no device.", null, 400);
        }

        return await RunOnInstanceAsync(instanceId, null, async _ => await RenameDeviceAsync(deviceId.Value, name));
    }

    public async Task<ResponseResult<WebRuntimeLicenseUsageResponse>> GetLicenseUsageAsync()
    {
        try
        {
            return new ResponseResult<WebRuntimeLicenseUsageResponse>(null, null, await BuildLicenseUsageAsync());
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Could not read the Obdenix LINK licence usage.");
            return new ResponseResult<WebRuntimeLicenseUsageResponse>(ex.Message, null, null, 500);
        }
    }

    public async Task<bool> IsObdenixLinkLicensedAsync()
    {
        return (await BuildLicenseUsageAsync()).IsLicensed;
    }

    public async Task<ResponseResult<WebRuntimeDevicesResponse>> GetDevicesAsync()
    {
        try
        {
            var all = await BuildDeviceResponsesAsync();
            var cutoff = DateTime.UtcNow.AddHours(-RecentWindowHours);
            // Unlicensed screens that have not been seen for a day are only counted.
            var shown = all.Where(d => d.IsLicensed || d.IsConnected || d.IsWaitingForLicense
                || (DateTime.TryParse(d.LastSeen, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var seen) && seen >= cutoff)).ToList();
            var response = new WebRuntimeDevicesResponse
            {
                License = await BuildLicenseUsageAsync(),
                Devices = shown,
                RecentWindowHours = RecentWindowHours,
                HiddenUnlicensedCount = all.Count - shown.Count
            };
            return new ResponseResult<WebRuntimeDevicesResponse>(null, null, response);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Could not read the Obdenix LINK devices.");
            return new ResponseResult<WebRuntimeDevicesResponse>(ex.Message, null, null, 500);
        }
    }

    public async Task<ResponseResult<WebRuntimeDevicesResponse>> SetDeviceLicenseAsync(int deviceId, bool licensed)
    {
        var device = await _obdenixDatabase.WebRuntimeDeviceRepository.GetByIdAsync(deviceId);
        if (device == null)
        {
            return new ResponseResult<WebRuntimeDevicesResponse>("The device does not exist.", null, null, 404);
        }

        if (licensed && !device.IsLicensed)
        {
            var usage = await BuildLicenseUsageAsync();
            if (!usage.IsLicensed || usage.Free <= 0)
            {
                return new ResponseResult<WebRuntimeDevicesResponse>("No free Obdenix LINK licence is left.", null, null, 400);
            }
        }

        await _obdenixDatabase.WebRuntimeDeviceRepository.SetLicensedAsync(deviceId, licensed);
        await _obdenixDatabase.SaveChangesAsync();
        WebRuntimeManagementHostedService?.SetDeviceLicensed(device.DeviceKey, licensed);
        return await GetDevicesAsync();
    }

    public async Task<ResponseResult> RenameDeviceAsync(int deviceId, string name)
    {
        if (!await _obdenixDatabase.WebRuntimeDeviceRepository.RenameAsync(deviceId, name))
        {
            return new ResponseResult("The device does not exist.", null, 404);
        }

        await _obdenixDatabase.SaveChangesAsync();
        return new ResponseResult(null, null, 200);
    }

    public async Task<ResponseResult<WebRuntimeUsersResponse>> GetUsersAsync()
    {
        try
        {
            var users = await _obdenixDatabase.Users.GetObdenixLinkUsersAsync();
            var lastSeen = await _obdenixDatabase.Users.GetObdenixLinkLastSeenByUserAsync();
            var response = new WebRuntimeUsersResponse { License = await BuildLicenseUsageAsync() };
            foreach (var user in users)
            {
                var group = user.UserGroupUsers?.FirstOrDefault()?.UserGroup;
                response.Users.Add(new WebRuntimeUserResponse
                {
                    UserId = user.UserId,
                    UserName = user.UserName,
                    UserGroupId = group?.UserGroupId,
                    UserGroupName = group?.Name,
                    IsLicensed = user.IsObdenixLinkUserLicensed,
                    LicensedAt = user.IsObdenixLinkUserLicensed ? user.ObdenixLinkUserLicensedAt?.ToString("u") : null,
                    LastSeen = lastSeen.TryGetValue(user.UserId, out var seen) ? seen.ToString("u") : null
                });
            }

            return new ResponseResult<WebRuntimeUsersResponse>(null, null, response);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Could not read the Obdenix LINK users.");
            return new ResponseResult<WebRuntimeUsersResponse>(ex.Message, null, null, 500);
        }
    }

    public async Task<ResponseResult<WebRuntimeLicenseUsageResponse>> SetUserLicenseAsync(int userId, bool licensed)
    {
        if (licensed)
        {
            var usage = await BuildLicenseUsageAsync();
            var alreadyLicensed = (await _obdenixDatabase.Users.GetObdenixLinkLicensedUserIdsAsync()).Contains(userId);
            if (!alreadyLicensed && (!usage.IsLicensed || usage.UserFree <= 0))
            {
                return new ResponseResult<WebRuntimeLicenseUsageResponse>("No free Obdenix LINK user licence is left.", null, null, 400);
            }
        }

        if (!await _obdenixDatabase.Users.SetObdenixLinkLicensedAsync(userId, licensed))
        {
            return new ResponseResult<WebRuntimeLicenseUsageResponse>("The user does not exist.", null, null, 404);
        }

        await _obdenixDatabase.SaveChangesAsync();
        WebRuntimeManagementHostedService?.SetUserLicensed(userId, licensed);
        return await GetLicenseUsageAsync();
    }

    public async Task RefreshUserEntitlementsAsync()
    {
        if (WebRuntimeManagementHostedService != null)
        {
            await WebRuntimeManagementHostedService.RefreshUserProjectsAsync(_obdenixDatabase);
        }
    }

    public async Task RevokeUserTokensAsync(int userId)
    {
        await _obdenixDatabase.WebRuntimeUserTokenRepository.DeleteByUserAsync(userId);
        WebRuntimeManagementHostedService?.RemoveUserTokens(userId);
    }

    private async Task<List<WebRuntimeDeviceResponse>> BuildDeviceResponsesAsync()
    {
        var devices = await _obdenixDatabase.WebRuntimeDeviceRepository.GetAllAsync();
        var openCounts = await _obdenixDatabase.WebRuntimeClientConnectionRepository.GetOpenInstanceCountsByDeviceAsync();
        var lastDisconnects = await _obdenixDatabase.WebRuntimeClientConnectionRepository.GetLastDisconnectByDeviceAsync();
        var boards = await _obdenixDatabase.WebRuntimeClientConnectionRepository.GetBoardsByDeviceAsync();
        var userNames = await _obdenixDatabase.WebRuntimeClientConnectionRepository.GetCurrentUserNamesByDeviceAsync();
        var tracking = _services.GetService<IWebRuntimeClientTrackingService>();

        return devices.Select(d =>
        {
            var (browser, os) = WebRuntimeUserAgentParser.Parse(d.LastUserAgent);
            var openInstances = openCounts.TryGetValue(d.ObdenixLinkDeviceId, out var count) ? count : 0;
            var lastSeen = lastDisconnects.TryGetValue(d.ObdenixLinkDeviceId, out var disconnected) && disconnected > d.LastSeen ? disconnected : d.LastSeen;
            var userName = userNames.TryGetValue(d.ObdenixLinkDeviceId, out var name) ? name : null;
            var waiting = tracking?.IsWaitingForLicense(d.ObdenixLinkDeviceId) ?? false;
            return new WebRuntimeDeviceResponse
            {
                DeviceId = d.ObdenixLinkDeviceId,
                PairingCode = d.PairingCode,
                Name = d.Name,
                IsLicensed = d.IsLicensed,
                IsUserLicensed = userName != null,
                LicensedUserName = userName,
                IsConnected = openInstances > 0,
                IsWaitingForLicense = waiting,
                IsWaitingNow = waiting && openInstances == 0,
                OpenInstances = openInstances,
                IpAddress = d.LastIpAddress,
                Browser = browser,
                OperatingSystem = os,
                UserAgent = d.LastUserAgent,
                FirstSeen = d.FirstSeen.ToString("u"),
                LastSeen = lastSeen.ToString("u"),
                LicensedAt = d.LicensedAt?.ToString("u"),
                Boards = boards.Where(b => b.DeviceId == d.ObdenixLinkDeviceId)
                    .Select(b => new WebRuntimeDeviceBoardResponse { InstanceName = b.InstanceName, ProjectName = b.ProjectName }).ToList()
            };
        }).ToList();
    }

    /// <summary>
    /// Screens and users the HUB's licence grants against those that hold a LINK licence.
    /// </summary>
    private async Task<WebRuntimeLicenseUsageResponse> BuildLicenseUsageAsync()
    {
        var license = await (_services.GetService<ILicenseService>()?.CheckHubLicenseAsync() ?? Task.FromResult<DTO.Response.Licensing.CheckLicenseResult>(null));
        var total = license?.IsValid == true ? license.ObdenixLinks : 0;
        var userTotal = license?.IsValid == true ? license.ObdenixLinkUsers : 0;
        var assigned = await _obdenixDatabase.WebRuntimeDeviceRepository.CountLicensedAsync();
        var userAssigned = await _obdenixDatabase.Users.CountObdenixLinkLicensedAsync();
        return new WebRuntimeLicenseUsageResponse
        {
            IsLicensed = total > 0 || userTotal > 0,
            Total = total,
            Assigned = assigned,
            Free = Math.Max(0, total - assigned),
            UserTotal = userTotal,
            UserAssigned = userAssigned,
            UserFree = Math.Max(0, userTotal - userAssigned)
        };
    }

    #endregion

    #region Page state

    public async Task<ResponseResult<WebRuntimeOverviewStateRequest>> GetOverviewStateAsync()
    {
        var json = await _obdenixDatabase.UserPreferenceRepository.GetUserPreferenceAsync<string>(_session.UserID, OverviewStatePreference);
        var state = JsonConvert.DeserializeObject<WebRuntimeOverviewStateRequest>(json) ?? new WebRuntimeOverviewStateRequest();
        return new ResponseResult<WebRuntimeOverviewStateRequest>(null, null, state);
    }

    public async Task<ResponseResult> SaveOverviewStateAsync(WebRuntimeOverviewStateRequest state)
    {
        await _obdenixDatabase.UserPreferenceRepository.SaveUserPreferenceAsync(_session.UserID, OverviewStatePreference,
            JsonConvert.SerializeObject(state ?? new WebRuntimeOverviewStateRequest()));
        return new ResponseResult(null, null, 200);
    }

    public async Task<ResponseResult<WebRuntimeListSortRequest>> GetListSortAsync(string list)
    {
        if (string.IsNullOrEmpty(list))
        {
            return new ResponseResult<WebRuntimeListSortRequest>("The list is missing.", null, null, 400);
        }

        try
        {
            var json = await _obdenixDatabase.UserPreferenceRepository.GetUserPreferenceAsync<string>(_session.UserID, ListSortPreference(list));
            var entry = JsonConvert.DeserializeObject<WebRuntimeListSortEntry>(json) ?? new WebRuntimeListSortEntry();
            return new ResponseResult<WebRuntimeListSortRequest>(null, null, new WebRuntimeListSortRequest { List = list, Field = entry.Field, Ascending = entry.Ascending });
        }
        catch (KeyNotFoundException)
        {
            return new ResponseResult<WebRuntimeListSortRequest>("The list is unknown.", null, null, 400);
        }
    }

    public async Task<ResponseResult> SaveListSortAsync(WebRuntimeListSortRequest sort)
    {
        if (string.IsNullOrEmpty(sort?.List))
        {
            return new ResponseResult("The list is missing.", null, 400);
        }

        await _obdenixDatabase.UserPreferenceRepository.SaveUserPreferenceAsync(_session.UserID, ListSortPreference(sort.List),
            JsonConvert.SerializeObject(new WebRuntimeListSortEntry { Field = sort.Field, Ascending = sort.Ascending }));
        return new ResponseResult(null, null, 200);
    }

    /// <summary>"Devices" is stored as WebRuntimeDevicesSort.</summary>
    private static string ListSortPreference(string list) => $"WebRuntime{list}Sort";

    #endregion

    #region Helpers

    private async Task<string> GetGroupKeyAsync(string groupKey)
    {
        if (!string.IsNullOrEmpty(groupKey))
        {
            return groupKey;
        }

        var group = await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID);
        return group?.Key ?? throw new UnauthorizedAccessException("The current user is not part of any group");
    }

    /// <summary>
    /// Runs the action on an instance of the caller's group: 404 for an unknown instance, 403 for
    /// one of another group.
    /// </summary>
    private async Task<T> RunOnInstanceAsync<T>(string instanceId, string groupKey, Func<ObdenixLinkInstance, Task<T>> action) where T : ResponseResult
    {
        try
        {
            var instance = await _obdenixDatabase.WebRuntimeProjectRepository.GetInstanceByIdAsync(await GetGroupKeyAsync(groupKey), instanceId);
            if (instance == null)
            {
                return Error<T>("There is no web runtime instance with the given id.", 404);
            }

            return await action(instance);
        }
        catch (UnauthorizedAccessException ex)
        {
            return Error<T>(ex.Message, 403);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Web runtime instance {InstanceId}: the request failed.", instanceId);
            return Error<T>(ex.Message, 500);
        }
    }

    private async Task<ResponseResult> RunOnProjectAsync(string applicationId, Func<ObdenixLinkProject, Task<ResponseResult>> action)
    {
        try
        {
            var project = await _obdenixDatabase.WebRuntimeProjectRepository.GetProjectByAppIdAsync(await GetGroupKeyAsync(null), applicationId);
            if (project == null)
            {
                return new ResponseResult("There is no web runtime with the given application ID.", null, 404);
            }

            return await action(project);
        }
        catch (UnauthorizedAccessException ex)
        {
            return new ResponseResult(ex.Message, null, 403);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Web runtime {ApplicationId}: the request failed.", applicationId);
            return new ResponseResult(ex.Message, null, 500);
        }
    }

    /// <summary>Builds ResponseResult or ResponseResult&lt;X&gt; carrying only an error.</summary>
    private static T Error<T>(string error, int statusCode) where T : ResponseResult
    {
        if (typeof(T) == typeof(ResponseResult))
        {
            return (T)new ResponseResult(error, null, statusCode);
        }

        return (T)Activator.CreateInstance(typeof(T), error, null, null, statusCode);
    }

    private WebRuntimeManagementObject GetOrAddRuntime(ObdenixLinkInstance instance)
    {
        var runtime = Runtimes[instance.InstanceId];
        if (runtime == null)
        {
            runtime = new WebRuntimeManagementObject(instance.InstanceId, instance.ObdenixLinkProject?.ApplicationId);
            Runtimes.Add(runtime);
        }

        runtime.AccessCode = instance.AccessCode;
        runtime.ProjectId = instance.ObdenixLinkProjectId;
        return runtime;
    }

    private async Task StopRuntimeAsync(string instanceId)
    {
        var runtime = Runtimes?[instanceId];
        if (runtime?.Process == null)
        {
            return;
        }

        await WebRuntimeManagementHelper.StopRuntimeProcessAsync(runtime.Pid);
        runtime.Process = null;
        await NotifyStateAsync(runtime);
    }

    private async Task RemoveInstanceAsync(ObdenixLinkInstance instance)
    {
        await StopRuntimeAsync(instance.InstanceId);
        Runtimes?.Remove(instance.InstanceId);
        await _obdenixDatabase.WebRuntimeProjectRepository.RemoveInstanceAsync(instance);
        var folder = string.IsNullOrEmpty(RuntimesFolder) ? null : Path.Combine(RuntimesFolder, instance.InstanceId);
        if (folder != null && Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
    }

    private async Task NotifyStateAsync(WebRuntimeManagementObject runtime)
    {
        var notifications = _services.GetService<ISignalrWebRuntimeNotificationService>();
        if (notifications != null)
        {
            await notifications.SendWebRuntimeStateUpdatedNotificationAsync(runtime.BoardId, runtime.InstanceId, runtime.IsActive, runtime.ConnectedViewers, runtime.IsStarting);
        }
    }

    private string ProjectFilePath(string instanceId) => Path.Combine(RuntimesFolder, instanceId, ProjectFileName);

    /// <summary>
    /// Copies the project's source file from the file management into the instance's folder, where
    /// its web runtime opens it.
    /// </summary>
    private async Task CopyProjectFileAsync(ObdenixLinkProject project, string instanceId)
    {
        if (string.IsNullOrEmpty(RuntimesFolder) || project?.SourceBlobHeadId == null)
        {
            return;
        }

        var head = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(project.SourceBlobHeadId.Value);
        if (head == null)
        {
            throw new FileNotFoundException("The source file of the web runtime no longer exists.");
        }

        Directory.CreateDirectory(Path.Combine(RuntimesFolder, instanceId));
        await File.WriteAllBytesAsync(ProjectFilePath(instanceId), await _storage.LoadFileAsync(head.UniqueNameOnDisk));
    }

    private async Task<List<UploadDefinedVariable>> ReadUploadDefinedVariablesAsync(ObdenixLinkProject project)
    {
        if (project?.SourceBlobHeadId == null)
        {
            return [];
        }

        var head = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(project.SourceBlobHeadId.Value);
        if (head == null)
        {
            return [];
        }

        using var archive = new ZipArchive(new MemoryStream(await _storage.LoadFileAsync(head.UniqueNameOnDisk)));
        var obdenixJson = PackageHelper.GetObdenixJson(archive);
        return obdenixJson == null ? [] : PackageHelper.GetUploadDefinedVariables(obdenixJson);
    }

    #endregion
}
