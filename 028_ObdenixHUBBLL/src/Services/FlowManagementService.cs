/*
 * Manages hub flow projects end to end. Uploaded PBFX packages are ZIP archives: they are
 * validated, checked against a flow licence limit, extracted into FlowsFolder and stored as a
 * .pbfx copy. Their Obdenix.xml manifest is then synced into database flows and output-list
 * tables. Runtime processes and their pipe clients live in the hosted service's
 * RunningFlowProjects registry, keyed by application ID; start, stop, manual triggering, log
 * deletion and flag updates all go through that registry. Read paths merge the manifest's steps
 * with runtime step states, logs, function triggers and per-user trigger preferences. Output-list
 * data is paged and filtered using per-user column, sort, filter and rows-per-page settings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.BLL.Abstractions;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.HubFlows;
using Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;
using Obdenix.HUB.BLL.DTO.Response.HubFlows;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists;
using Obdenix.HUB.BLL.HostedServices;
using Obdenix.HUB.BLL.Helpers;
using Obdenix.HUB.BLL.DTO.Response.ExternalWebAPI;
using Obdenix.HUB.BLL.DTO.Request.ExternalWebAPI;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists.ExternalWebAPI;
using Obdenix.HUB.BLL.SignalR.Services.FlowProjects;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.PipeCommunication;
using Obdenix.HUB.Common.JsonConverters;
using Obdenix.HUB.Common.Models;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Common.Models.VariableListFilterOptionModels;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Flows.Common.Helpers;
using Obdenix.HUB.Flows.Common.Logging;
using Obdenix.HUB.Flows.Common.PipeCommunication;
using Obdenix.HUB.Flows.Helpers;
using Obdenix.HUB.Flows.Models;
using Obdenix.HUB.Flows.PipeCommunication;
using Obdenix.HUB.Web.Common.DTO;
using Obdenix.HUB.Web.Common.Logging.Enums;
using Serilog;

namespace Obdenix.HUB.BLL.Services;

/// <summary>
/// Many public methods catch their own exceptions and return a ResponseResult carrying the error
/// text and an HTTP-like status (200, 400, 403, 404, 409 or 500). DownloadFlowProjectFileAsync logs
/// and rethrows instead. UpdateFlowFolderAsync, GetFlowListMetaDataAsync and the column, sorting,
/// filter and rows-per-page update methods have no catch, so their exceptions reach the caller
/// unchanged.
/// </summary>
public class FlowManagementService : IFlowManagementService
{
    /// <summary>
    /// Resolved once in the constructor. It holds RunningFlowProjects together with FlowsFolder and
    /// FlowBaseFolder. Every start, stop and lookup in this class reads and writes that registry,
    /// not state kept on this service, so running projects are visible to any code that reaches the
    /// same hosted service.
    /// </summary>
    public FlowManagementHostedService FlowManagementHostedService { get; }

    /// <summary>
    /// Gives access to the repositories and the EF Core context. Most writes in this class are
    /// followed by an explicit SaveChangesAsync. Several flows save more than once, in steps, so
    /// earlier steps stay persisted when a later step throws.
    /// </summary>
    private readonly IObdenixHUBDatabase _obdenixDatabase;
    /// <summary>
    /// Supplies the current user's ID. That ID picks the user group when no group key is passed in,
    /// and it scopes output-list data, column and list settings, and trigger preferences to that
    /// user.
    /// </summary>
    private readonly IAuthSessionService _session;
    private readonly IMqttHubServer _mqttHubServer;
    /// <summary>
    /// Used only after a successful package import, to push the refreshed project to the clients of
    /// the importing user group.
    /// </summary>
    private readonly ISignalrFlowProjectsNotificationService _flowProjectsNotificationService;

    public FlowManagementService(
        IObdenixHUBDatabase obdenixDatabase,
        IAuthSessionService session,
        IMqttHubServer mqttHubServer,
        IServiceProvider services,
        ISignalrFlowProjectsNotificationService flowProjectsNotificationService)
    {
        // Plain assignments of the injected services; the hosted service is resolved separately
        // below.
        _obdenixDatabase = obdenixDatabase;
        _session = session;
        _mqttHubServer = mqttHubServer;
        _flowProjectsNotificationService = flowProjectsNotificationService;
        // GetRequiredService throws when the hosted service is not registered. The catch swallows
        // that exception, so the service is still constructed and the FlowManagementHostedService
        // property stays null.
        try
        {
            FlowManagementHostedService = services.GetRequiredService<FlowManagementHostedService>();
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Sizes down the output-list columns of the flow project, then starts the flow's runtime
    /// service process. Sizing down is best-effort; a failure does not prevent the flow from starting.
    /// </summary>
    private async Task<Process?> StartRuntimeServiceProcessWithColumnShrinkAsync(string applicationId)
    {
        // Runs before every runtime start that goes through this class. Any exception from the
        // column shrink is logged and swallowed, and the process is started with the columns as
        // they are.
        try
        {
            var summary = await _obdenixDatabase.HubFlowOutputListRepository
                .ShrinkOutputListColumnsForProjectAsync(applicationId)
                .ConfigureAwait(false);

            // The log entry is written only when at least one column was changed, e.g. "3
            // output-list column(s) across 2 table(s)". A run that changes nothing stays silent.
            if (summary.ColumnsShrunk > 0)
            {
                Log.Information(
                    "Flow project {ApplicationId}: sized down {Columns} output-list column(s) across {Tables} table(s).",
                    applicationId, summary.ColumnsShrunk, summary.TablesProcessed);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex,
                "Flow project {ApplicationId}: sizing down the output-list columns failed. The flow starts with the current column lengths.",
                applicationId);
        }

        // The process is started from FlowsFolder. The returned Process is nullable by signature,
        // and every caller stores it as-is on the management object.
        return FlowManagementHelper.StartRuntimeServiceProcess(applicationId, FlowManagementHostedService.FlowsFolder);
    }

    /// <summary>
    /// Marks the project started in the database, then launches its runtime. An application ID with
    /// no registry entry gets a new FlowProjectManagementObject. An existing entry is stopped and
    /// relaunched in place, so calling this twice restarts the runtime rather than adding a second
    /// entry. Returns 403 when the user has no group and 500 for any other error.
    /// </summary>
    public async Task<ResponseResult> StartFlowProjectAsync(string applicationId, string groupKey = null)
    {
        try
        {
            // Without an explicit group key the current user's group is used. A user without any
            // group is turned into the 403 result by the UnauthorizedAccessException.
            if (string.IsNullOrEmpty(groupKey))
            {
                var group = await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID);
                if (group == null)
                {
                    throw new UnauthorizedAccessException("The current user is not part of any group");
                }
                groupKey = group.Key;
            }

            var dbFlowProject = await _obdenixDatabase.HubFlowProjectRepository.GetFlowProjectByAppIdAsync(groupKey, applicationId);
            // The started flag is saved before any process is launched. If the launch then fails,
            // the method returns 500 but the project stays flagged as started in the database.
            await _obdenixDatabase.HubFlowProjectRepository.SetStartHubFlowProjectAsync(groupKey, applicationId);
            await _obdenixDatabase.SaveChangesAsync();

            // No registry entry yet: a fresh object is built with its process and pipe client,
            // then added to the registry.
            if (!FlowManagementHostedService.RunningFlowProjects.ContainsKey(applicationId))
            {
                var flowProject = new FlowProjectManagementObject(dbFlowProject.ApplicationId);
                flowProject.Process = await StartRuntimeServiceProcessWithColumnShrinkAsync(dbFlowProject.ApplicationId);
                // The pipe client is created only after the process start returns. Both are keyed
                // by the same application ID.
                flowProject.PipeClientService = new HubFlowPipeService(dbFlowProject.ApplicationId);
                FlowManagementHostedService.RunningFlowProjects.Add(flowProject);
            }
            else
            {
                // Existing entry: whatever is still attached is torn down before the relaunch, so
                // the entry never holds two runtimes at once.
                FlowProjectManagementObject flowProject = FlowManagementHostedService.RunningFlowProjects[applicationId];
                if (flowProject is not null)
                {
                    try
                    {
                        // A stop is attempted only when a process or pipe client is attached. A
                        // failing stop is logged as a warning and the relaunch goes ahead anyway.
                        if (flowProject.Process is not null || flowProject.PipeClientService is not null)
                        {
                            await StopFlowProjectAsync(flowProject).ConfigureAwait(false);
                        }
                    }
                    catch (Exception)
                    {
                        Log.Warning("Could not properly stop a flow which was still running, before restarting it.");
                    }

                    // The registered object is reused; only its Process and PipeClientService
                    // references are replaced.
                    flowProject.Process = await StartRuntimeServiceProcessWithColumnShrinkAsync(dbFlowProject.ApplicationId);
                    flowProject.PipeClientService = new HubFlowPipeService(dbFlowProject.ApplicationId);
                }
            }

            return new ResponseResult(null, null, 200);
        }
        catch (UnauthorizedAccessException ex)
        {
            return new ResponseResult(ex.ToString(), null, 403);
        }
        catch (Exception ex)
        {
            return new ResponseResult(ex.ToString(), null, 500);
        }
    }

    /// <summary>
    /// Stops every registered runtime concurrently and waits for all of them. If any stop throws,
    /// Task.WhenAll rethrows only after all stops have finished.
    /// </summary>
    private async Task StopFlowProjectsAsync()
    {
        var tasks = new List<Task>();

        foreach (FlowProjectManagementObject flow in FlowManagementHostedService.RunningFlowProjects)
        {
            tasks.Add(StopFlowProjectAsync(flow));
        }

        await Task.WhenAll(tasks);
    }

    /// <summary>
    /// Stops the runtime through its pipe client and process ID, then clears both references. Later
    /// checks such as PipeClientService == null then treat the project as not started. The
    /// references are cleared only when the stop call returns without throwing.
    /// </summary>
    private async Task StopFlowProjectAsync(FlowProjectManagementObject flow)
    {
        await FlowManagementHelper.StopRuntimeServiceProcessAsync(flow.PipeClientService, flow.Pid);
        flow.PipeClientService = null;
        flow.Process = null;
    }

    /// <summary>
    /// Flags the project stopped in the database first, then stops its runtime if it is registered.
    /// The registry entry itself stays, with its process and pipe cleared, so IsFlowRunning still
    /// reports the project as added.
    /// </summary>
    public async Task<ResponseResult> StopFlowProjectAsync(string obdenixId, string groupKey = null)
    {
        try
        {
            // Group resolution works exactly as in StartFlowProjectAsync; a user without a group
            // gets 403.
            if (string.IsNullOrEmpty(groupKey))
            {
                var group = await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID);
                if (group == null)
                {
                    throw new UnauthorizedAccessException("The current user is not part of any group");
                }

                groupKey = group.Key;
            }

            await _obdenixDatabase.HubFlowProjectRepository.GetFlowProjectByAppIdAsync(groupKey, obdenixId);
            await _obdenixDatabase.HubFlowProjectRepository.SetStopHubFlowProjectAsync(groupKey, obdenixId);
            await _obdenixDatabase.SaveChangesAsync();

            // An application ID that is not registered only has its database flag changed; no
            // runtime is touched.
            if (FlowManagementHostedService.RunningFlowProjects.ContainsKey(obdenixId))
            {
                FlowProjectManagementObject flow = FlowManagementHostedService.RunningFlowProjects[obdenixId];
                if (flow is not null)
                {
                    await FlowManagementHelper.StopRuntimeServiceProcessAsync(flow.PipeClientService, flow.Pid);
                    flow.PipeClientService = null;
                    flow.Process = null;
                }
            }

            return new ResponseResult(null, null, 200);
        }
        catch (UnauthorizedAccessException ex)
        {
            return new ResponseResult(ex.ToString(), null, 403);
        }
        catch (Exception ex)
        {
            return new ResponseResult(ex.ToString(), null, 500);
        }
    }

    /// <summary>
    /// Relocates the flows base folder. It stops every runtime, moves the old folder's contents
    /// into the new folder, deletes the old folder when it is empty, stores the new path, and
    /// restarts the projects flagged active. There is no catch, so an exception during the move
    /// reaches the caller with all runtimes stopped and FlowBaseFolder unchanged.
    /// </summary>
    public async Task UpdateFlowFolderAsync(string flowFolder)
    {
        var oldFolder = new DirectoryInfo(FlowManagementHostedService.FlowBaseFolder);
        var newFolder = new DirectoryInfo(flowFolder);

        // Both paths are compared fully resolved, with any trailing separator removed and case
        // ignored. For example, '/data/flows/' and '/data/Flows' count as the same folder, and the
        // method returns without stopping anything.
        if (string.Equals(
                oldFolder.FullName.TrimEnd(Path.DirectorySeparatorChar),
                newFolder.FullName.TrimEnd(Path.DirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // Stopping comes before any file moves, so no runtime is attached while its folder is
        // relocated.
        await StopFlowProjectsAsync();

        if (!newFolder.Exists)
        {
            newFolder.Create();
        }

        // A missing old folder skips the move; the new folder still becomes the base and the
        // projects restart there.
        if (oldFolder.Exists)
        {
            MoveDirectoryContents(oldFolder, newFolder);

            // The old folder is deleted only when nothing is left in it. Any remaining entry keeps
            // the folder in place.
            if (!oldFolder.EnumerateFileSystemInfos().Any())
            {
                oldFolder.Delete();
            }
        }

        // Set only after the move finished and before the restart, so the restart happens with the
        // new base folder in place.
        FlowManagementHostedService.FlowBaseFolder = flowFolder;

        await RestartActiveFlowProjectsAsync();
    }

    /// <summary>
    /// Moves the top-level subfolders and files of source into destination. Within one volume root,
    /// subfolders are renamed. Across roots they are copied recursively and then deleted. Roots are
    /// compared ignoring case, so 'C:\' and 'c:\' count as the same root.
    /// </summary>
    private static void MoveDirectoryContents(DirectoryInfo source, DirectoryInfo destination)
    {
        if (!destination.Exists)
        {
            destination.Create();
        }

        var sameRoot = string.Equals(
            Path.GetPathRoot(source.FullName),
            Path.GetPathRoot(destination.FullName),
            StringComparison.OrdinalIgnoreCase);
        // ToList takes a snapshot, because moving entries changes the folder that is being
        // enumerated.
        foreach (var subdirectory in source.EnumerateDirectories().ToList())
        {
            var targetPath = Path.Combine(destination.FullName, subdirectory.Name);
            // DirectoryInfo.MoveTo throws when the target path already exists, so a subfolder with
            // the same name in the destination stops the move at that point.
            if (sameRoot)
            {
                // Same volume - a cheap rename.
                subdirectory.MoveTo(targetPath);
            }
            else
            {
                // Different volume - moving a directory can't cross volume roots. Copy it, then delete the source.
                CopyDirectory(subdirectory, new DirectoryInfo(targetPath));
                // The source is deleted only after CopyDirectory returned, so a failed copy leaves
                // the source subfolder in place.
                subdirectory.Delete(recursive: true);
            }
        }

        foreach (var file in source.EnumerateFiles().ToList())
        {
            // FileInfo.MoveTo without overwrite throws when a file of the same name already exists
            // in the destination.
            file.MoveTo(Path.Combine(destination.FullName, file.Name));
        }
    }

    /// <summary>
    /// Recursive copy that creates the target folder and overwrites files already present there;
    /// subfolders are handled depth-first.
    /// </summary>
    private static void CopyDirectory(DirectoryInfo source, DirectoryInfo destination)
    {
        destination.Create();

        foreach (var file in source.EnumerateFiles())
        {
            file.CopyTo(Path.Combine(destination.FullName, file.Name), overwrite: true);
        }

        foreach (var subdirectory in source.EnumerateDirectories())
        {
            CopyDirectory(subdirectory, new DirectoryInfo(Path.Combine(destination.FullName, subdirectory.Name)));
        }
    }

    /// <summary>
    /// Starts every project the database flags IsActive. GetAllAsync takes no group argument, so
    /// projects of all groups are included. Projects that are not registered yet get a new registry
    /// entry first.
    /// </summary>
    private async Task RestartActiveFlowProjectsAsync()
    {
        var dbFlowProjects = await _obdenixDatabase.HubFlowProjectRepository.GetAllAsync();
        foreach (var dbFlowProject in dbFlowProjects.Where(p => p.IsActive))
        {
            if (!FlowManagementHostedService.RunningFlowProjects.ContainsKey(dbFlowProject.ApplicationId))
            {
                FlowManagementHostedService.RunningFlowProjects.Add(new FlowProjectManagementObject(dbFlowProject.ApplicationId));
            }

            // The entry is read back from the registry, so newly added and already present
            // projects are handled by the same code below.
            FlowProjectManagementObject flowProject = FlowManagementHostedService.RunningFlowProjects[dbFlowProject.ApplicationId];
            // Any already attached process reference is overwritten without a stop here;
            // UpdateFlowFolderAsync stops all runtimes before calling this method.
            flowProject.Process = await StartRuntimeServiceProcessWithColumnShrinkAsync(dbFlowProject.ApplicationId);
            flowProject.PipeClientService = new HubFlowPipeService(dbFlowProject.ApplicationId);
        }
    }

    /// <summary>
    /// Reports the registry state of one project. FlowRunning is true only while a process is
    /// attached and has not exited; a null entry or a null process gives false through the
    /// null-conditional chain. CanManage is always true.
    /// </summary>
    public ResponseResult IsFlowRunning(string obdenixId)
    {
        var result = new Dictionary<string, object>
        {
            { "FlowId", obdenixId },
            { "FlowAdded", FlowManagementHostedService.RunningFlowProjects.ContainsKey(obdenixId) },
            { "FlowActive", FlowManagementHostedService.RunningFlowProjects[obdenixId]?.IsActive ?? false },
            { "FlowRunning", FlowManagementHostedService.RunningFlowProjects[obdenixId]?.Process?.HasExited == false },
            { "CanManage", true }
        };

        return new ResponseResult<Dictionary<string, object>>(null, null, result, 200);
    }

    /// <summary>
    /// Retrieves all flow projects for the current user.
    /// </summary>
    /// <returns>ResponseResult containing a list of HubFlowProjectResponse objects.</returns>
    public async Task<ResponseResult<List<HubFlowProjectResponse>>> GetFlowProjectsAsync()
    {
        try
        {
            // Only projects visible to the current user are listed, but their running state comes
            // from the registry.
            var hubFlowProjects = await _obdenixDatabase.HubFlowProjectRepository.GetHubFlowProjectsForUserAsync(_session.UserID);
            var projects = new List<HubFlowProjectResponse>();

            foreach (var hubFlowProject in hubFlowProjects)
            {
                // IsRunning needs an attached process that has not exited. A project without an
                // entry or without a process reports false.
                var process = FlowManagementHostedService.RunningFlowProjects?[hubFlowProject.ApplicationId]?.Process;
                projects.Add(new HubFlowProjectResponse(hubFlowProject) { IsRunning = (process != null && !process.HasExited) });
            }

            return new ResponseResult<List<HubFlowProjectResponse>>(null, null, projects, 200);
        }
        catch (Exception ex)
        {
            return new ResponseResult<List<HubFlowProjectResponse>>(ex.ToString(), null, null, 500);
        }
    }

    /// <summary>
    /// Starts one flow of a running project over its pipe. A trigger function name starts the flow
    /// through that function with converted parameters; otherwise a plain manual start is sent. The
    /// checks run in this order: the flow exists, it belongs to a project, that project belongs to
    /// the group, the pipe is attached, and the process is alive.
    /// </summary>
    public async Task<ResponseResult> StartFlowManuallyAsync(HubFlowTriggerRequest param, string userGroupKey = null)
    {
        try
        {
            UserGroup? group;
            // An explicit group key is resolved directly, while otherwise the current user's group
            // is taken.
            if (string.IsNullOrEmpty(userGroupKey))
            {
                group = await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID).ConfigureAwait(false);
            }
            else
            {
                group = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupKey).ConfigureAwait(false);
            }

            var dbFlow = await _obdenixDatabase.HubFlowRepository.GetHubFlowAsync(param.HubFlowId);

            if (dbFlow == null)
            {
                throw new ArgumentException("There is no hub flow in the database, with the given ID.");
            }

            if (dbFlow.HubFlowProject == null)
            {
                throw new ArgumentException("No Hub flow project found for the given flow ID");
            }

            // Ownership check: the flow's project must be found under the group's key. A null
            // group fails in the same way.
            if (group == null || await _obdenixDatabase.HubFlowProjectRepository.GetFlowProjectByAppIdAsync(
                    group.Key, dbFlow.HubFlowProject.ApplicationId, false).ConfigureAwait(false) == null)
            {
                throw new UnauthorizedAccessException("The hub flow does not belong to the user group.");
            }

            var flowProject = FlowManagementHostedService.RunningFlowProjects[dbFlow.HubFlowProject.ApplicationId];
            // A missing pipe client means the project was never started or was stopped, since
            // every stop path clears it.
            if (flowProject?.PipeClientService == null)
            {
                throw new InvalidOperationException("Hub flow project is not active. Please start the project first.");
            }
            // An exited process with the pipe still attached means the runtime ended without going
            // through a stop.
            if (flowProject.Process is not null && flowProject.Process.HasExited)
            {
                throw new InvalidOperationException("The flow project stopped unexpected. Try restarting it. If this happens repeatedly there's possibly an issue with the project.");
            }

            // Convert JsonElement parameters to proper .NET types before sending via pipe
            var convertedParameters = ConvertParametersToPrimitives(param.Parameters);

            // A non-empty function name selects the trigger path. Null and the empty string both
            // fall back to the plain manual start, which sends no parameters.
            if (!string.IsNullOrEmpty(param.TriggerFunctionName))
            {
                await flowProject.PipeClientService.StartFlowWithTriggerAsync(
                    dbFlow.ProjectFlowId,
                    param.TriggerFunctionName,
                    convertedParameters,
                    CancellationToken.None);
            }
            else
            {
                await flowProject.PipeClientService.StartFlowManuallyAsync(dbFlow.ProjectFlowId, CancellationToken.None);
            }

            // Save preference after successful start if SavePreference is true
            if (param.SavePreference)
            {
                // A plain manual start is saved with an empty function name.
                // CleanupInvalidTriggerPreferencesAsync never removes preferences with an empty
                // name.
                var functionNameToSave = param.TriggerFunctionName ?? "";
                // Errors while saving are logged inside SaveTriggerPreferenceAsync, so they never
                // turn a successful start into a failure.
                await SaveTriggerPreferenceAsync(param.HubFlowId, _session.UserID, functionNameToSave, convertedParameters);
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Starting flow ({param.HubFlowId}) manually failed.", ex);
            // Only ArgumentException maps to 400. UnauthorizedAccessException,
            // InvalidOperationException and all other errors return 500 with the exception
            // message.
            return new ResponseResult(ex.Message.ToString(), null, ex is ArgumentException ? 400 : 500);
        }

        return new ResponseResult(null, null, 200);
    }

    /// <summary>
    /// Returns the stored {ApplicationId}.pbfx copy from FlowsFolder together with a download name
    /// built from the project's display name. The caller owns the returned MemoryStream. It is
    /// disposed here only when an error occurs, and every error is logged and rethrown.
    /// </summary>
    public async Task<(string fileName, Stream fileStream)> DownloadFlowProjectFileAsync(
        HubFlowProjectRequest param)
    {
        MemoryStream? memoryStream = null;

        try
        {
            var group = await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID);
            // The project is looked up under the current user's group. A missing project becomes
            // an ArgumentException.
            var dbFlowProject = await _obdenixDatabase.HubFlowProjectRepository.GetFlowProjectByAppIdAsync(
                group.Key,
                param.ApplicationId,
                false);
            if (dbFlowProject == null)
            {
                throw new ArgumentException("Flow project ID not found in database");
            }

            string file = Path.Combine(FlowManagementHostedService.FlowsFolder,
                $"{dbFlowProject.ApplicationId}.pbfx");
            // The database row may exist without the stored package; that case throws a plain
            // Exception.
            if (!File.Exists(file))
            {
                throw new Exception("There are no application files for the requested Hub flow project.");
            }

            string fileName = dbFlowProject.DisplayName;

            if (!fileName.EndsWith(".pbfx", StringComparison.InvariantCultureIgnoreCase) &&
                !fileName.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                fileName += ".pbfx";
            }

            await using var fileStream = File.Open(file, FileMode.Open);

            // Copy the file to a memory stream here, otherwise, the stream access fails when used in the controller
            memoryStream = new MemoryStream();
            await fileStream.CopyToAsync(memoryStream);

            fileStream.Position = 0;
            // The memory stream is rewound, so the caller reads the package from its first byte.
            memoryStream.Position = 0;
            fileStream.Close();

            return (fileName, memoryStream);
        }
        catch (Exception e)
        {
            memoryStream?.Dispose();
            Log.Error(e, "Downloading Hub flow project failed.");
            throw;
        }
    }

    /// <summary>
    /// Asks the running runtime to delete its own log files over the pipe, so this works only while
    /// the project is started. Returns 400 when the project is not found for the user's group, and
    /// 500 for any other failure, including a project that is not started.
    /// </summary>
    public async Task<ResponseResult> DeleteFlowProjectLogFilesAsync(
        HubFlowProjectRequest param)
    {
        try
        {
            var group = await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID);
            if (group == null || await _obdenixDatabase.HubFlowProjectRepository.GetFlowProjectByAppIdAsync(
                    group.Key, param.ApplicationId, false) == null)
            {
                throw new ArgumentException("Flow project ID not found in database");
            }

            var flowProject = FlowManagementHostedService.RunningFlowProjects[param.ApplicationId];
            if (flowProject?.PipeClientService == null)
            {
                throw new InvalidOperationException("Hub flow project is not active. Please start the project first.");
            }

            await flowProject.PipeClientService.DeleteLogFilesAsync(CancellationToken.None);
        }
        catch (Exception ex)
        {
            Log.Error("Deleting flow project (" + param.ApplicationId + ") failed.", ex);
            return new ResponseResult(ex.Message.ToString(), null,
                ex is ArgumentException ? 400 : 500);
        }

        return new ResponseResult(null, null, 200);
    }

    /// <summary>
    /// Removes a project completely. It stops the project, removes the output lists of all its
    /// flows, deletes the project row, drops the registry entry, and then deletes the extracted
    /// folder and the .pbfx copy from FlowsFolder. Returns true with 200, or the exception text
    /// with 500.
    /// </summary>
    public async Task<ResponseResult> DeleteFlowProjectAsync(
        HubFlowProjectRequest param)
    {
        try
        {
            var group = await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID).ConfigureAwait(false);
            // The ResponseResult of the stop is not inspected, so the deletion continues even when
            // stopping reported an error.
            await StopFlowProjectAsync(param.ApplicationId, group.Key);

            var hubFlowProject = await _obdenixDatabase.HubFlowProjectRepository
                .GetFlowProjectByAppIdAsync(group.Key, param.ApplicationId, true).ConfigureAwait(false);
            if (hubFlowProject != null)
            {
                // Output lists are removed one at a time and saved before the project row is
                // removed. The project row is then saved in a second SaveChangesAsync.
                foreach (var step in hubFlowProject.HubFlows)
                {
                    foreach (var outputList in step.HubFlowOutputLists)
                    {
                        await _obdenixDatabase.HubFlowOutputListRepository.RemoveHubFlowOutputListAsync(
                            outputList.HubFlowOutputListId, group.UserGroupId).ConfigureAwait(false);
                    }
                }

                await _obdenixDatabase.SaveChangesAsync().ConfigureAwait(false);
                await _obdenixDatabase.HubFlowProjectRepository.RemoveHubFlowProjectAsync(hubFlowProject).ConfigureAwait(false);
                await _obdenixDatabase.SaveChangesAsync().ConfigureAwait(false);
            }

            // Dropping the entry means later lookups by this application ID find no registered
            // runtime.
            FlowManagementHostedService.RunningFlowProjects.Remove(param.ApplicationId);

            // Both names must resolve directly inside FlowsFolder. An ID such as '../x' or 'a/b'
            // therefore throws before any folder or file on disk is touched.
            if (!IsDirectChildOfFolder(FlowManagementHostedService.FlowsFolder, param.ApplicationId) ||
                !IsDirectChildOfFolder(FlowManagementHostedService.FlowsFolder, $"{param.ApplicationId}.pbfx"))
            {
                throw new ArgumentException("The application ID is not a valid flow project folder name.");
            }

            string flowFolder = Path.Combine(FlowManagementHostedService.FlowsFolder, param.ApplicationId);
            string pbfxFile = Path.Combine(FlowManagementHostedService.FlowsFolder, $"{param.ApplicationId}.pbfx");

            // Makes up to 10 attempts to delete the folder, waiting 1 s after each failed attempt.
            // A folder that keeps failing costs about 10 s in total. A folder that does not exist
            // ends the loop at once.
            Exception? lastError = null;
            for (var i = 0; i < 10; i++)
            {
                try
                {
                    if (Directory.Exists(flowFolder))
                    {
                        Log.Debug("Try delete hub flow project " + flowFolder);
                        Directory.Delete(flowFolder, true);
                        lastError = null;
                    }

                    break;
                }
                catch (Exception ex)
                {
                    lastError = ex;
                }

                await Task.Delay(1000);
            }

            // The .pbfx copy is deleted once, without retries. A failure here throws into the 500
            // branch.
            if (File.Exists(pbfxFile))
            {
                File.Delete(pbfxFile);
            }

            // A folder that still could not be deleted is only logged as a warning; the call still
            // returns true with 200.
            if (lastError is not null)
            {
                Log.Warning(lastError,
                    $"Could not delete hub flow project folder {flowFolder}. The folder may need to be deleted manually after stopping the Hub.");
            }

            return new ResponseResult<bool>(null, null, true, 200);
        }
        catch (Exception ex)
        {
            return new ResponseResult(ex.ToString(), null, 500);
        }
    }

    /// <summary>
    /// Only the stored display name changes. The extracted folder and the .pbfx file keep the
    /// application ID as their name.
    /// </summary>
    public async Task<ResponseResult> RenameFlowProjectAsync(HubFlowProjectRenameRequest param)
    {
        try
        {
            var group = await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID);
            await _obdenixDatabase.HubFlowProjectRepository.RenameHubFlowProjectAsync(group.Key, param.ApplicationId,
                param.Name);
            await _obdenixDatabase.SaveChangesAsync();

            return new ResponseResult(null, null, 200);
        }
        catch (Exception ex)
        {
            return new ResponseResult(ex.ToString(), null, 500);
        }
    }

    /// <summary>
    /// Checks that the given name resolves to an entry directly inside the given folder.
    /// </summary>
    private static bool IsDirectChildOfFolder(string baseFolder, string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }

        // Both paths are resolved to full paths, and the base loses any trailing separator; an
        // empty base means the current directory. With base '/data/flows', the name 'abc' resolves
        // to '/data/flows/abc', whose parent is the base, so the result is true. '../abc' resolves
        // to '/data/abc', and 'a/b' has parent '/data/flows/a', so both give false.
        var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        var fullPath = Path.GetFullPath(Path.Combine(basePath + Path.DirectorySeparatorChar, name));
        var parent = Path.GetDirectoryName(fullPath)?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        // The parent is compared with the base ordinally, which is case-sensitive.
        return string.Equals(parent, basePath, StringComparison.Ordinal);
    }

    /// <summary>
    /// Reads the root flow count from the Obdenix.xml manifest of a PBFX package.
    /// </summary>
    private static int CountFlowsInPackage(ZipArchive archive)
    {
        // Looks for the manifest at the archive root under its exact entry name. A package without
        // Obdenix.xml, or without a Flows element in it, counts as 0 flows.
        var protocolEntry = archive.GetEntry("Obdenix.xml");
        if (protocolEntry == null)
        {
            return 0;
        }

        using var entryStream = protocolEntry.Open();
        var xml = XElement.Load(entryStream);
        var ns = xml.GetDefaultNamespace();

        // Counts the direct children of Flows, which are the same elements
        // AddOrUpdateFlowProjectAsync later imports one by one as flows.
        var flows = xml.Element(ns + "Flows");
        return flows?.Elements().Count() ?? 0;
    }

    /// <summary>
    /// Imports an uploaded PBFX package. It validates the package, enforces the flow licence,
    /// records the project and stops its runtime. It then replaces the extracted files, syncs flows
    /// and output lists with Obdenix.xml, and restarts the runtime. Finally it removes stale
    /// trigger preferences and notifies the group. Returns the manifest ID with 200, or 400, 403,
    /// 409 or 500.
    /// </summary>
    public async Task<ResponseResult> AddOrUpdateFlowProjectAsync(
        IFormFile flowApplicationFile,
        string userGroupKey,
        bool deleteDatabase = false,
        int licensedFlows = int.MaxValue)
    {
        FlowProjectManagementObject? flowProject = null;
        try
        {
            HubFlowProject? dbFlowProject = null;

            UserGroup? group;
            // Without a key, the current user's group is used and its key is carried on in
            // userGroupKey for all later calls.
            if (string.IsNullOrEmpty(userGroupKey))
            {
                group = await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID);
                userGroupKey = group?.Key;
            }
            else
            {
                group = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupKey);
            }

            // The whole upload is buffered in memory and opened as a ZIP archive. The same
            // IFormFile is copied a second time further down to store the .pbfx file.
            await using var stream = new MemoryStream();
            await flowApplicationFile.CopyToAsync(stream);
            using var archive = new ZipArchive(stream);

            string? errorMessage = null;
            // The structural package checks run before anything is changed. A failure returns
            // their message with 400.
            if (!Obdenix.HUB.Common.PackageHelper.GetFlowProjectErrors(archive, out errorMessage))
            {
                Log.Error($"Flow '{flowApplicationFile.FileName}' could not be uploaded: {errorMessage}");
                return new ResponseResult(errorMessage, null, 400);
            }

            PbmxManifest? manifest = Obdenix.HUB.Common.PackageHelper.GetPackageManifest(archive);
            // A package without a manifest ID returns an error result without an explicit status
            // code.
            if (manifest?.Id == null)
            {
                Log.Error($"Flow '{flowApplicationFile.FileName}' could not be uploaded: Obdenix manifest missing.");
                return new ResponseResult("Missing obdenix manifest", null);
            }

            // The manifest ID becomes both a folder name and a file name inside FlowsFolder, so it
            // must resolve directly inside that folder.
            if (!IsDirectChildOfFolder(FlowManagementHostedService.FlowsFolder, manifest.Id) ||
                !IsDirectChildOfFolder(FlowManagementHostedService.FlowsFolder, $"{manifest.Id}.pbfx"))
            {
                Log.Error($"Flow '{flowApplicationFile.FileName}' could not be uploaded: the manifest ID is not a valid folder name.");
                return new ResponseResult("Invalid obdenix manifest ID", null, 400);
            }

            // Enforce the flow licence limit. Re-uploading a project whose flows already
            // count against the limit is allowed; adding any other flow is not.
            if (licensedFlows != int.MaxValue)
            {
                // Only a limit other than int.MaxValue triggers the count. The total is the flows
                // of all other projects plus the flows in this package. For example, limit 10 with
                // 7 flows elsewhere and 4 in the package gives 11, which returns 409. A package
                // with 3 flows gives 10, which passes.
                var incomingFlows = CountFlowsInPackage(archive);
                var existingFlows = await _obdenixDatabase.HubFlowRepository
                    .CountFlowsExceptProjectAsync(manifest.Id)
                    .ConfigureAwait(false);
                var totalFlows = incomingFlows + existingFlows;

                if (totalFlows > licensedFlows)
                {
                    Log.Error(
                        $"Flow '{flowApplicationFile.FileName}' could not be uploaded: {totalFlows} flows would exceed the licensed limit of {licensedFlows}.");
                    return new ResponseResult(
                        $"The total number of flows across all flow projects ({totalFlows}) exceeds the limit of {licensedFlows} for your license. Please reduce the number of flows or upgrade your license.",
                        null, 409);
                }
            }

            try
            {
                string name = Path.GetFileNameWithoutExtension(flowApplicationFile.FileName);
                // Creates or updates the project row under the group. The stored name is the
                // upload's file name without its extension. An UnauthorizedAccessException from
                // the repository becomes 403.
                dbFlowProject =
                    await _obdenixDatabase.HubFlowProjectRepository.AddOrUpdateHubFlowProjectAsync(userGroupKey, manifest.Id!, name)
                        .ConfigureAwait(false);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error($"Flow '{flowApplicationFile.FileName}' could not be uploaded: Unauthorized - {ex.Message}");
                return new ResponseResult(ex.Message, null, 403);
            }

            // Stop running flow project, and create a new process object if there is no running flow project yet
            flowProject =
                FlowManagementHostedService.RunningFlowProjects.ContainsKey(manifest.Id!)
                    ? FlowManagementHostedService.RunningFlowProjects[manifest.Id!]
                    : null;

            // A registered project has its runtime stopped before its files are replaced, and its
            // object is reused. Otherwise a new object is created here but registered only further
            // down, once files and database are synced.
            if (flowProject is not null)
            {
                await FlowManagementHelper.StopRuntimeServiceProcessAsync(flowProject.PipeClientService, flowProject.Pid)
                    .ConfigureAwait(false);
            }
            else
            {
                flowProject = new FlowProjectManagementObject(manifest.Id!);
            }

            // Extract files
            string targetFolder = Path.Combine(FlowManagementHostedService.FlowsFolder, manifest.Id!);

            // First import: the folder is created and every archive entry is extracted into it.
            if (!Directory.Exists(targetFolder))
            {
                Directory.CreateDirectory(targetFolder);
                archive.ExtractToDirectory(targetFolder);
            }
            else
            {
                // Re-import: the folder is cleared except for the parts that hold the runtime's
                // data and logs.
                List<FileInfo> databaseFiles = new();

                if (!deleteDatabase)
                {
                    // Database files found by FlowDatabaseHelper are kept unless deleteDatabase is
                    // set; with deleteDatabase they are deleted like any other file.
                    databaseFiles = FlowDatabaseHelper.GetDatabaseFiles(targetFolder, manifest.Id);
                }

                // Only files at the top level of the folder are compared with the kept database
                // files, by exact full path.
                foreach (string file in Directory.EnumerateFiles(targetFolder))
                {
                    // When we delete the database, don't check for DB files
                    if (deleteDatabase || !databaseFiles.Any(f => f.FullName.Equals(file, StringComparison.InvariantCulture)))
                    {
                        File.Delete(file);
                    }
                }

                foreach (string folder in Directory.EnumerateDirectories(targetFolder))
                {
                    // Every subfolder whose path ends in 'logs', ignoring case, survives together
                    // with its contents. All other subfolders are deleted recursively.
                    if (!folder.EndsWith("logs", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Directory.Delete(folder, true);
                    }
                }

                // overwriteFiles is false. An archive entry that collides with a kept file
                // therefore makes the extraction throw, and the import ends with 500.
                archive.ExtractToDirectory(targetFolder, false);
            }

            // Stores the uploaded package as {ManifestId}.pbfx in FlowsFolder. FileMode.Create
            // replaces an older copy, and this is the file DownloadFlowProjectFileAsync serves.
            await using var outputApplicationFile = File.Open(
                Path.Combine(
                    FlowManagementHostedService.FlowsFolder,
                    $"{manifest.Id}.pbfx"),
                FileMode.Create,
                FileAccess.Write);

            await flowApplicationFile.CopyToAsync(outputApplicationFile);
            await outputApplicationFile.FlushAsync();
            outputApplicationFile.Close();

            // Get flow file names
            XElement xml =
                XElement.Parse(
                    File.ReadAllText(Path.Combine(targetFolder, "Obdenix.xml")));
            // The manifest is read from the extracted copy on disk. Element lookups use its
            // default namespace, while attributes such as Name and ID are read without a
            // namespace.
            XNamespace ns = xml.GetDefaultNamespace();
            var flows = xml.Element(ns + "Flows");

            // A manifest without a Flows element ends the import with 500, after the files have
            // been replaced and the project row saved.
            if (flows == null)
            {
                throw new InvalidOperationException("The uploaded project does not contain any flows. Execution will be stopped.");
            }

            // Remember the incoming flows, later used to remove old flows missing in the new file.
            var incomingFlowIds = new List<string>();

            // Each child of Flows is one flow. Both its Name and ID attributes are required, and
            // the ID is the key that matches database flows across uploads.
            foreach (XElement flow in flows.Elements())
            {
                string flowName = flow.Attribute("Name")?.Value ?? string.Empty;
                string projectFlowId = flow.Attribute("ID")?.Value ?? string.Empty;

                if (string.IsNullOrEmpty(flowName))
                {
                    throw new InvalidOperationException("At least one flow is malformed. FlowName is missing. Please check your Obdenix Designer version.");
                }

                if (string.IsNullOrEmpty(projectFlowId))
                {
                    throw new InvalidOperationException("At least one flow is malformed. FlowId is missing. Please check your Obdenix Designer version.");
                }

                incomingFlowIds.Add(projectFlowId);

                // The flow is matched by its project flow ID within this project, so a renamed
                // flow keeps its database row and its output lists.
                HubFlow? dbFlow = await _obdenixDatabase.HubFlowRepository
                    .GetHubFlowByProjectFlowIdAsync(dbFlowProject.HubFlowProjectId, projectFlowId);

                // A flow that is not in the database yet can't have any output lists there either
                bool isNewFlow = dbFlow == null;

                if (dbFlow == null)
                {
                    // A new flow row takes the project's ID, the manifest flow ID and the name; an
                    // existing row only gets its name updated.
                    dbFlow = new HubFlow { HubFlowProjectId = dbFlowProject.HubFlowProjectId, ProjectFlowId = projectFlowId, Name = flowName };
                }
                else
                {
                    dbFlow.Name = flowName;
                }

                // Saved right away so that a new flow has its HubFlowId before the output-list
                // calls below use it.
                await _obdenixDatabase.HubFlowRepository.AddOrUpdateHubFlowAsync(dbFlow);
                await _obdenixDatabase.SaveChangesAsync().ConfigureAwait(false);

                // This list might contain output lists, if we add or update a project
                var steps = flow.Element(ns + "Steps");
                var processedOutputListNames = new List<string>();

                if (steps is not null)
                {
                    // Only OutputToList steps matter here. Each names an output list whose columns
                    // are described under the manifest's Data element.
                    foreach (XElement step in steps.Elements())
                    {
                        if (!step.Name.LocalName.Equals("OutputToList"))
                        {
                            continue;
                        }

                        // The list name becomes a table name in the database, so it is validated
                        // as an SQL identifier before use.
                        string outputListName = step.Attribute("Name")?.Value ?? string.Empty;

                        // Skip output lists whose table name is not a valid SQL Server identifier,
                        // as the name is used as a table name in the database.
                        if (!string.IsNullOrEmpty(outputListName) &&
                            !DataTableHelper.IsValidSqlIdentifierName(outputListName))
                        {
                            Log.Warning(
                                "Skipping Hub Flow output list with an invalid name (flow {FlowId}); the name contains characters not allowed in a list name.",
                                dbFlow.HubFlowId);
                            continue;
                        }

                        // An empty list name yields null and the step is skipped. A name without a
                        // matching Data entry yields an empty column list and continues.
                        List<HubFlowOutputListColumnData>? outputDataColumns = string.IsNullOrEmpty(outputListName) ?
                            null : await ParseOutputDataColumnsAsync(xml, outputListName);

                        if (outputDataColumns == null)
                        {
                            continue;
                        }

                        // An output list might exist already, if the flow is not new
                        var outputListType = isNewFlow ?
                            0 :
                            await _obdenixDatabase.HubFlowOutputListRepository.IsHubFlowOutputListAddedAsync(
                                dbFlow.HubFlowId,
                                outputListName);

                        // A new flow always gets type 0 without asking the database. Type 1
                        // updates the existing table with the new columns, type 0 creates a table,
                        // and any value above 1 removes the existing list first and then creates
                        // it again.
                        if (outputListType == 1)
                        {
                            await _obdenixDatabase.HubFlowOutputListRepository.UpdateTableAsync(
                                outputListName,
                                dbFlow.HubFlowId,
                                group.UserGroupId,
                                outputDataColumns);
                        }
                        else
                        {
                            if (outputListType > 1)
                            {
                                await _obdenixDatabase.HubFlowOutputListRepository.RemoveHubFlowOutputListAsync(
                                    outputListName,
                                    dbFlow.HubFlowId,
                                    group.UserGroupId);
                            }

                            await _obdenixDatabase.HubFlowOutputListRepository.CreateNewTableAsync(
                                outputListName,
                                dbFlow.HubFlowId,
                                outputDataColumns);
                        }

                        // Saved after each output list, so earlier lists stay persisted if a later
                        // one fails.
                        await _obdenixDatabase.SaveChangesAsync().ConfigureAwait(false);

                        // Remember the output lists belonging to a flow that is part of this project
                        if (!processedOutputListNames.Contains(outputListName))
                        {
                            processedOutputListNames.Add(outputListName);
                        }
                    }
                }

                // At this point we have a new or update HubFlow and new or updated output lists,
                // but outputs may also be missing in a new import file. Remove output lists which
                // are not part of the flow in the new import file.
                if (dbFlow.HubFlowOutputLists is not null)
                {
                    // Lists named in processedOutputListNames survive, and every other list of
                    // this flow is removed. For example, a flow that had lists A and B but now
                    // only writes A loses B.
                    foreach (var outputList in dbFlow.HubFlowOutputLists)
                    {
                        if (processedOutputListNames.Contains(outputList.DataName))
                        {
                            continue;
                        }

                        await _obdenixDatabase.HubFlowOutputListRepository.RemoveHubFlowOutputListAsync(
                            outputList.HubFlowOutputListId,
                            group.UserGroupId).ConfigureAwait(false);
                    }
                }

                // Saves the removals for this flow before moving on to the next flow element.
                await _obdenixDatabase.SaveChangesAsync().ConfigureAwait(false);
            }

            await _obdenixDatabase.SaveChangesAsync().ConfigureAwait(false);

            // Remove old flows which are not part of the new project file anymore.
            foreach (var existingFlow in dbFlowProject.HubFlows.ToList())
            {
                // Flows whose project flow ID is not in the package first lose their output lists
                // and are then removed. ToList snapshots both collections, because removing
                // entries changes them.
                if (incomingFlowIds.Contains(existingFlow.ProjectFlowId))
                {
                    continue;
                }

                foreach (var outputList in existingFlow.HubFlowOutputLists.ToList())
                {
                    await _obdenixDatabase.HubFlowOutputListRepository.RemoveHubFlowOutputListAsync(
                        outputList.HubFlowOutputListId,
                        group.UserGroupId).ConfigureAwait(false);
                }

                // ChangeTracker.Clear stops tracking every entity of the context, not just this
                // flow's, and it runs only when the flow had output lists.
                if (existingFlow.HubFlowOutputLists.Any())
                {
                    // Drop the tracked entities before the flow itself is removed.
                    _obdenixDatabase.Context.ChangeTracker.Clear();
                }

                await _obdenixDatabase.HubFlowRepository.RemoveHubFlowAsync(existingFlow.HubFlowId)
                    .ConfigureAwait(false);
            }

            // The project is flagged started before its runtime launches, in the same order
            // StartFlowProjectAsync uses.
            await _obdenixDatabase.HubFlowProjectRepository.SetStartHubFlowProjectAsync(userGroupKey, flowProject.ApplicationId);
            await _obdenixDatabase.SaveChangesAsync();

            // A newly created object enters the registry only now, after files and database are in
            // sync.
            if (flowProject is not null && !FlowManagementHostedService.RunningFlowProjects.ContainsKey(manifest.Id!))
            {
                FlowManagementHostedService.RunningFlowProjects.Add(flowProject);
            }

            // Launches the runtime on the new files, shrinking output-list columns first. The pipe
            // client is replaced with a new instance in both the new and the reused case.
            flowProject.Process = await StartRuntimeServiceProcessWithColumnShrinkAsync(manifest.Id!).ConfigureAwait(false);
            flowProject.PipeClientService = new HubFlowPipeService(manifest.Id!);

            await _obdenixDatabase.SaveChangesAsync().ConfigureAwait(false);

            // Trigger preferences naming functions the new package no longer offers are removed;
            // failures there are only logged.
            await CleanupInvalidTriggerPreferencesAsync(manifest.Id, dbFlowProject.HubFlowProjectId, incomingFlowIds)
                .ConfigureAwait(false);

            // The project is read back after all changes. The response marks it running, names the
            // group as the last updater, and is sent to that group's clients.
            var dbUpdatedFlowProject = await _obdenixDatabase.HubFlowProjectRepository.GetFlowProjectByAppIdAsync(userGroupKey, manifest.Id, true).ConfigureAwait(false);
            var updatedFlowProjectReponse = new HubFlowProjectResponse(dbUpdatedFlowProject)
            {
                IsRunning = true,
                LastUpdatedByUserGroup = group.Name
            };
            await _flowProjectsNotificationService.SendFlowProjectsUpdatedNotificationAsync(group.UserGroupId, updatedFlowProjectReponse).ConfigureAwait(false);

            return new ResponseResult<string>(null, null, manifest.Id, 200);
        }
        catch (Exception ex)
        {
            // Errors are logged with the upload's file name and returned with the full exception
            // text and 500. Steps that were already saved or extracted before the error stay as
            // they are.
            Log.Error($"Flow '{flowApplicationFile.FileName}' could not be uploaded: {ex.Message}");

            return new ResponseResult<string>(ex.ToString(), null, null, 500);
        }
    }

    /// <summary>
    /// Lists every registered project by application ID. FlowRunning here reflects the entry's
    /// IsActive flag, not the process check that IsFlowRunning uses.
    /// </summary>
    public ResponseResult GetFlows()
    {
        var result = new Dictionary<string, Dictionary<string, object>>();
        foreach (var flow in this.FlowManagementHostedService.RunningFlowProjects)
        {
            var item = new Dictionary<string, object>
            {
                { "FlowRunning", flow.IsActive },
                { "CanManage", true },
            };
            result.Add(flow.ApplicationId, item);
        }

        return new ResponseResult<Dictionary<string, Dictionary<string, object>>>(null, null, result, 200);
    }

    /// <summary>
    /// Builds the detail view of one flow: steps from Obdenix.xml with their last runtime states,
    /// output-list IDs on output steps, logs, function triggers, and the user's saved trigger
    /// preference. Returns 404 for an unknown flow and 403 when the user has no access.
    /// </summary>
    public async Task<ResponseResult<HubFlowDetailsResponse>> GetFlowDetailsAsync(HubFlowRequest request)
    {
        try
        {
            var dbFlow = await _obdenixDatabase.HubFlowRepository.GetHubFlowAsync(request.HubFlowId);
            if (dbFlow == null)
            {
                return new ResponseResult<HubFlowDetailsResponse>("No Hub Flow found for the given id.", null, null, 404);
            }

            // Checking if user has access to this flow.
            if (!await _obdenixDatabase.HubFlowRepository.CheckFlowUserAsync(request.HubFlowId, _session.UserID))
            {
                return new ResponseResult<HubFlowDetailsResponse>("Insufficient permissions for the requested Hub Flow", null, null, 403);
            }

            var steps = new List<HubFlowStepItemResponse>();
            // Everything in this block is best effort. A failure is logged as a warning, and the
            // response carries whatever steps were parsed, or none if parsing itself failed.
            try
            {
                steps = await ParseFlowStepsAsync(dbFlow.HubFlowProject.ApplicationId, dbFlow.ProjectFlowId);

                if (FlowManagementHostedService.RunningFlowProjects.ContainsKey(dbFlow.HubFlowProject.ApplicationId))
                {
                    var runningProject = FlowManagementHostedService.RunningFlowProjects[dbFlow.HubFlowProject.ApplicationId];
                    if (runningProject?.PipeClientService != null)
                    {
                        // The runtime answers with its last processing details; only a JArray
                        // content is used, and any other answer leaves every step at its parsed
                        // state.
                        var runtimeSteps = await runningProject.PipeClientService.GetFlowStepStatesAsync(dbFlow.ProjectFlowId, CancellationToken.None) as PipeServerResponse;

                        if (runtimeSteps?.Content is JArray content)
                        {
                            Newtonsoft.Json.JsonSerializer serializer = new();

                            serializer.Converters.Add(new CustomExceptionJsonConverter());
                            var lastProcessingDetails = content.ToObject<HubFlowStepStateResponse>(serializer);

                            // Resetting / removing error state
                            var nonTriggerSteps = steps.Where(s => s.Type != FlowStepType.Trigger);
                            // Non-trigger steps are matched by their position among the
                            // non-trigger steps, in the order ParseFlowStepsAsync returns them.
                            // With trigger, function f and output L, f has index 0 and L index 1.
                            // Details for index 0 alone set f to State 1 and L to 0, and a
                            // detail's Error becomes the step's ErrorMessage.
                            if (lastProcessingDetails is not null && lastProcessingDetails.Any())
                            {
                                for (int i = 0; i < nonTriggerSteps.Count(); i++)
                                {
                                    var step = nonTriggerSteps.ElementAt(i);

                                    var processingDetails =
                                        lastProcessingDetails.FirstOrDefault(s => !s.IsTrigger && s.Index == i);

                                    if (step is not null)
                                    {
                                        step.State = processingDetails is null ? 0 : 1;
                                        step.ErrorMessage = processingDetails?.Error?.ToString();
                                    }
                                }
                            }

                            // Mark an executed trigger step as well, so trigger icons show their last execution state.
                            var triggerProcessingDetails = lastProcessingDetails?.FirstOrDefault(s => s.IsTrigger);
                            // The trigger detail's Index selects among trigger steps only. An
                            // index out of range throws and lands in the warning catch, keeping
                            // the steps as marked so far.
                            if (triggerProcessingDetails is not null)
                            {
                                var triggerStep = steps.Where(s => s.Type == FlowStepType.Trigger)
                                    .ElementAt(triggerProcessingDetails.Index);

                                triggerStep.State = 1;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not load flow steps for flow {FlowId}", request.HubFlowId);
            }

            // Mark steps that write to output lists with their output list ID
            if (dbFlow.HubFlowOutputLists?.Any() == true)
            {
                // Output steps carry their list name in Data. The name is matched ordinally and
                // case-sensitively, and a name without a list leaves the ID null.
                foreach (var step in steps.Where(s => s.Type == FlowStepType.Output && !string.IsNullOrEmpty(s.Data)))
                {
                    step.HubFlowOutputListId = dbFlow.HubFlowOutputLists.FirstOrDefault(l =>
                        string.Equals(l.DataName, step.Data, StringComparison.Ordinal))?.HubFlowOutputListId;
                }
            }

            // Logs cover today when the request gives no period.
            var logs = await GetFlowLogsAsync(dbFlow.HubFlowProject.ApplicationId, request.LogPeriod ?? LogPeriod.Today).ConfigureAwait(false);
            // Function triggers are derived from the steps parsed above, so a step parsing failure
            // also yields no triggers.
            var functionTriggers = await GetFunctionTriggersAsync(dbFlow.HubFlowProject.ApplicationId, steps).ConfigureAwait(false);
            var triggerPreference = await GetTriggerPreferenceAsync(request.HubFlowId, this._session.UserID).ConfigureAwait(false);

            // LastStarted comes from the database row, not from the runtime.
            var result = new HubFlowDetailsResponse
            {
                HubFlowId = request.HubFlowId,
                ProjectFlowId = dbFlow.ProjectFlowId,
                ApplicationId = dbFlow.HubFlowProject.ApplicationId,
                LastStarted = dbFlow.LastStarted,
                Steps = steps.ToArray(),
                Logs = logs.ToArray(),
                FunctionTriggers = functionTriggers,
                TriggerPreference = triggerPreference
            };

            return new ResponseResult<HubFlowDetailsResponse>(null, null, result, 200);
        }
        catch (Exception ex)
        {
            return new ResponseResult<HubFlowDetailsResponse>(ex.Message, null, null, 500);
        }
    }

    /// <summary>
    /// Finds the first Data child whose Name equals the list name exactly, and returns one column
    /// per child of its Columns element. No Data element, no matching child or no Columns element
    /// gives an empty list, never null.
    /// </summary>
    private async Task<List<HubFlowOutputListColumnData>?> ParseOutputDataColumnsAsync(XElement obdenixXml, string datasourceName)
    {
        var columnDataItems = new List<HubFlowOutputListColumnData>();

        XNamespace ns = obdenixXml.GetDefaultNamespace();

        XElement projectElement = obdenixXml.Element(ns + "Data");
        if (projectElement is null)
        {
            return columnDataItems;
        }
        foreach (XElement element in projectElement.Elements())
        {
            if (element.Attribute("Name")?.Value is { } name && name.Equals(datasourceName))
            {
                XElement columns = element.Element(ns + "Columns");
                if (columns is null)
                {
                    return columnDataItems;
                }
                foreach (XElement item in columns.Elements())
                {
                    // A missing DataType counts as String. Enum.Parse is case-sensitive here, and
                    // a value that is not a member of the enum throws, which fails the whole
                    // import with 500.
                    var type = Enum.Parse<SharedVariableListColumnTypeEnum>(item.Attribute("DataType")?.Value ?? "String");
                    // The column's name as the runtime reads it, which the flow's writes use: its Name, else its
                    // element name (an attribute beside a constraint, else the text).
                    var columnName = item.Attribute("Name")?.Value ?? item.Attribute("ElementName")?.Value ?? item.Value.ToString();
                    columnDataItems.Add(new HubFlowOutputListColumnData { Name = columnName, Type = type });
                }

                // Only the first matching Data entry is read; later entries with the same name are
                // ignored.
                break;
            }
        }

        return columnDataItems;
    }

    /// <summary>
    /// Returns the output lists visible to the current user, grouped per project and sorted by
    /// display name. Projects without any list are dropped. Errors return the message without an
    /// explicit status code.
    /// </summary>
    public async Task<ResponseResult> GetFlowListsAsync()
    {
        try
        {
            var items = await _obdenixDatabase.HubFlowOutputListRepository.GetHubFlowOutputListsAsync(_session.UserID);

            var result = new List<HubFlowOutputListProjectResponse>();

            var projects = items.OrderBy(x => x.DisplayName);

            foreach (var item in projects)
            {
                var project = new HubFlowOutputListProjectResponse(item);

                if (project.Child.Any())
                    result.Add(project);
            }

            return new ResponseResult<List<HubFlowOutputListProjectResponse>>(null, null, result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);

            return new ResponseResult<List<HubFlowOutputListProjectResponse>>(ex.Message, null, null);
        }
    }

    /// <summary>
    /// Same as GetFlowListsAsync but keyed by a group. includeWithoutList keeps projects without
    /// lists, and it is passed on to the response so empty projects can be represented.
    /// </summary>
    public async Task<ResponseResult> GetFlowListsByUserGroupKeyAsync(string userGroupKey, bool includeWithoutList = false)
    {
        try
        {
            var items = await _obdenixDatabase.HubFlowOutputListRepository.GetHubFlowOutputListsByUserGroupAsync(userGroupKey);

            var result = new List<HubFlowOutputListProjectResponse>();

            var projects = items.OrderBy(x => x.DisplayName);

            foreach (var item in projects)
            {
                var project = new HubFlowOutputListProjectResponse(item, includeWithoutList);

                if (includeWithoutList || project.Child.Any())
                    result.Add(project);
            }

            return new ResponseResult<List<HubFlowOutputListProjectResponse>>(null, null, result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);

            return new ResponseResult<List<HubFlowOutputListProjectResponse>>(ex.Message, null, null);
        }
    }

    /// <summary>
    /// Loads one page of an output list for the current user, sorted by the user's column sort
    /// settings and filtered by the request. If loading fails once, the user's stored filters for
    /// that list are cleaned and the load is tried a second time.
    /// </summary>
    public async Task<ResponseResult> GetFlowListDataAsync(SharedVariableListGetDataRequest getParam)
    {
        SharedVariableListDataResponse? result;
        try
        {
            // A null SharedVariableListID throws on .Value and ends in the generic failure
            // message.
            var dbModel =
                await _obdenixDatabase.HubFlowOutputListRepository.GetUserHubFlowOutputListAsync(
                    getParam.SharedVariableListID.Value, _session.UserID);

            var schemaInfo = dbModel == null ? null : await _obdenixDatabase.HubFlowOutputListRepository.GetHubFlowOutputListSchemaData(dbModel.HubFlowOutputListId);

            var columnSettings = await _obdenixDatabase.HubFlowOutputListColumnUserSettingRepository.GetColumnUserSettings(getParam.SharedVariableListID!.Value);

            if (dbModel != null)
            {
                List<Tuple<string, bool>> colSet = null;
                Tuple<DataTable, int, Dictionary<string, List<object>>> dataTableResult = null;

                for (var attempt = 0; attempt < 2; attempt++)
                {
                    // Sort columns are the settings with SortOrder 0 or above, in ascending
                    // SortOrder, each with its direction. For example, B at 0 and A at 1 sort by
                    // B, then A; -1 means the column is not sorted.
                    colSet = columnSettings
                        .Where(x => x.SortOrder >= 0).OrderBy(x => x.SortOrder).Select(x =>
                            new Tuple<string, bool>(x.ColumnName, x.SortDirection)).ToList();

                    try
                    {
                        dataTableResult = await _obdenixDatabase.HubFlowOutputListRepository.GetDataTableAsync(
                            dbModel.DbObjectName,
                            _session.UserID,
                            getParam.PageSize,
                            getParam.PageIndex,
                            getParam.FilterParams,
                            colSet);

                        break;
                    }
                    catch
                    {
                        // A second failure is rethrown to the outer catch, which logs it and
                        // returns the localized failure text.
                        if (attempt == 1)
                        {
                            throw;
                        }

                        // This probably happens because the structure of a flow output list has changed. An invalid filter
                        // might be one of the reasons. Removing filters might work, but this is only recommendable for this list
                        Log.Warning(
                            $"Loading list '{dbModel.DataName}' failed on first try, clean filters and try again.");
                        var user = await _obdenixDatabase.Users.GetUserAsync(_session.UserID).ConfigureAwait(false);
                        var userName = user?.UserName ?? _session.UserID.ToString();

                        // A failure while cleaning filters is only logged, and the retry still
                        // runs.
                        try
                        {
                            await _obdenixDatabase.HubFlowOutputListUserSettingRepository.CleanFiltersForUserListAsync(
                                dbModel, _session.UserID, null).ConfigureAwait(false);
                        }
                        catch (Exception cleanupEx)
                        {
                            Log.Warning(cleanupEx,
                                $"A problem occurred while deleting invalid filters for user '{userName}' and list '{dbModel.DataName}'.");
                        }
                    }
                }

                result = new SharedVariableListDataResponse(dataTableResult.Item1);

                foreach (var column in result.Columns)
                {
                    // Each column gets its default value from the table schema, matched by exact
                    // name.
                    column.DefaultValue = schemaInfo?.SingleOrDefault(x => x.Name == column.Name)?.DefaultValue;
                }

                // RowsCount takes the count returned alongside the table by GetDataTableAsync.
                result.RowsCount = dataTableResult.Item2;
            }
            else
            {
                return new ResponseResult(
                    ResourcesHelper.GetValue("_General_TheVariableListCouldNotBeFound"));
            }

            return new ResponseResult<SharedVariableListDataResponse>(null, null, result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult(ResourcesHelper.GetValue("SharedVariableListControllerHandler_GettingSharedVariableListDataIsFailed"));
        }
    }


    /// <summary>
    /// Maps simple query parameters onto the full overload. Only exactly 'asc' gives ascending
    /// order, so null or 'ASC' sort descending. A HubListRequest is always passed, so the filter
    /// model is built even when no filter is given.
    /// </summary>
    public async Task<ResponseResult> GetFlowListDataByUserGroupKeyAsync(
        string userGroupKey,
        int listId,
        string sortColumn = null,
        string sortOrder = null,
        int? maxRows = null,
        int? skipRows = null,
        string? sqlScript = null)
    {
        return await GetFlowListDataByUserGroupKeyAsync(
            userGroupKey,
            null,
            listId,
            sortOrder == "asc",
            maxRows,
            hubListRequestModel: new HubListRequest
            {
                Columns = [], // Dummy init
                SortColumnName = sortColumn,
                SqlScript = sqlScript
            },
            skipRows: skipRows);
    }

    /// <summary>
    /// External Web API output list function with additional filter parameter.
    /// </summary>
    /// <param name="userGroupKey">Specific UserGroupKey (Equal to userKey)</param>
    /// <param name="name">List selection by name </param>
    /// <param name="listId">List selection by Id </param>
    /// <param name="isAscendingOrder">Descending or not</param>
    /// <param name="maxRows">Limit the numbers of rows that you want to recieve.</param>
    /// <param name="filterOptionModelJson">Specify your specific column filtering. </param>
    public async Task<ResponseResult> GetFlowListDataByUserGroupKeyAsync(
        string userGroupKey,
        string? name,
        int? listId,
        bool isAscendingOrder,
        int? maxRows,
        string? filterOptionModelJson = null,
        HubListRequest? hubListRequestModel = null,
        int? skipRows = null)
    {
        try
        {
            VariableListFilterOptionModel? variableListFilterOptionModel = null;
            VariableListDataResponse? variableListDataResponse;

            // When a request model is given, filterOptionModelJson is ignored; otherwise the JSON
            // text is parsed into a request model.
            if (!string.IsNullOrEmpty(filterOptionModelJson) || hubListRequestModel != null)
            {
                hubListRequestModel ??= JsonConvert.DeserializeObject<HubListRequest>(filterOptionModelJson);

                // DataFilter may come without its outer braces. For example,
                // '"AndBlockConditionItems":[]' is wrapped into '{"AndBlockConditionItems":[]}',
                // and a null filter becomes '{}'.
                var dataFilterModel = JsonConvert.DeserializeObject<HubListDataFilterModel>(
                    hubListRequestModel?.DataFilter?.StartsWith("{") ?? false
                                    ? hubListRequestModel?.DataFilter
                                    : "{" + hubListRequestModel?.DataFilter + "}");

                variableListFilterOptionModel = new VariableListFilterOptionModel();

                variableListFilterOptionModel.SortColumn = hubListRequestModel.SortColumnName;
                variableListFilterOptionModel.Columns = hubListRequestModel.Columns;
                variableListFilterOptionModel.SqlScript = hubListRequestModel.SqlScript;

                if (dataFilterModel != null)
                {
                    // Copies the filter structure one to one: top-level AND conditions, plus OR
                    // blocks that each hold AND conditions. Each condition takes the raw LeftValue
                    // and prefers RightValue's runtime value over its raw value.
                    var rule = new Data.Common.Models.VariableListFilterOptionModels.VariableListFilterConditionModel();

                    foreach (var andBlock in dataFilterModel?.AndBlockConditionItems!)
                    {
                        rule.AndBlockConditionItems.Add(
                            new Data.Common.Models.VariableListFilterOptionModels.ContitionBlockItemModel()
                            {
                                LeftValue = andBlock.LeftValue.RawValue,
                                Operator = GetHubListOperator(andBlock.Operator),
                                RightValue = andBlock.RightValue.RuntimeValue ?? andBlock.RightValue.RawValue
                            });
                    }

                    foreach (var orBlock in dataFilterModel?.OrBlockItems!)
                    {
                        var orBlockItem = new OrBlockItemModel();
                        rule.OrBlockItems.Add(orBlockItem);

                        foreach (var orBlockItemModel in orBlock.AndBlockConditionItems)
                        {
                            orBlockItem.AndBlockConditionItems.Add(
                                new Data.Common.Models.VariableListFilterOptionModels.ContitionBlockItemModel()
                                {
                                    LeftValue = orBlockItemModel.LeftValue.RawValue,
                                    Operator = GetHubListOperator(orBlockItemModel.Operator),
                                    RightValue = orBlockItemModel.RightValue.RuntimeValue
                                                 ?? orBlockItemModel.RightValue.RawValue
                                });
                        }
                    }

                    variableListFilterOptionModel.VariableListFilterConditionModel = rule;
                }
            }

            // The list is selected by name or listId. Order, row limit, skipped rows and filter
            // are all handed to the repository call.
            variableListDataResponse =
                new VariableListDataResponse(await _obdenixDatabase.HubFlowOutputListRepository
                    .GetHubFlowOutputListDataAsync(
                        userGroupKey,
                        name,
                        listId,
                        isAscendingOrder,
                        maxRows,
                        variableListFilterOptionModel,
                        skipRows));

            return new ResponseResult<VariableListDataResponse>(null, null, variableListDataResponse);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);

            return new ResponseResult(ex.Message);
        }
    }

    /// <summary>
    /// Describes an output list for the grid. Capabilities are fixed: clear only, and every column
    /// read-only. The user's rows-per-page and filter are included, plus one column per schema
    /// column merged with its column settings.
    /// </summary>
    public async Task<ResponseResult<SharedVariableListMetaDataResponse>> GetFlowListMetaDataAsync(int hubFlowOutputListID, int userGroupId)
    {
        var dbUserSettings = await _obdenixDatabase.HubFlowOutputListRepository.GetHubFlowOutputListUserSettings(hubFlowOutputListID, _session.UserID);

        var columnSettings = await _obdenixDatabase.HubFlowOutputListColumnUserSettingRepository.GetColumnUserSettings(hubFlowOutputListID);

        var schemaInfo = await _obdenixDatabase.HubFlowOutputListRepository.GetHubFlowOutputListSchemaData(hubFlowOutputListID);

        var result = new SharedVariableListMetaDataResponse
        {
            SharedVariableListId = hubFlowOutputListID,
            CanAddRows = false,
            CanDeleteRows = false,
            CanClear = true,
            CanModifyStructure = false,
            RowsPerPage = dbUserSettings?.RowsPerPage ?? 10,
            FilterJson = dbUserSettings?.FilterJson
        };

        // No user setting gives 10 rows per page; a stored value of 0 or below gives 12.
        if (result.RowsPerPage <= 0)
        {
            result.RowsPerPage = 12;
        }

        foreach (var schemaData in schemaInfo)
        {
            // Settings are matched by exact column name. Without a setting, a column falls back to
            // width -1, display index -1, visible, sort order -1 and a SortDirection of false.
            var colSetting = columnSettings.FirstOrDefault(c => c.ColumnName.Equals(schemaData.Name));
            // The PB_ID_ column is reported as a Number without a default value only when a
            // setting exists for it; otherwise it goes through the schema branch like any other
            // column.
            if (!string.IsNullOrEmpty(colSetting?.ColumnName) && colSetting.ColumnName.Equals("PB_ID_"))
            {
                result.Columns.Add(new SharedVariableListColumnMetaDataResponse
                {
                    Name = "PB_ID_",
                    DataType = SharedVariableListColumnTypeEnum.Number.ToString(),
                    IsReadOnly = true,
                    Width = colSetting?.Width ?? -1,
                    DisplayIndex = colSetting?.DisplayIndex ?? -1,
                    IsVisible = colSetting?.Visible ?? true,
                    SortOrder = colSetting?.SortOrder ?? -1,
                    SortDirection = colSetting?.SortDirection ?? false,
                    DefaultValue = null
                });
            }
            else
            {
                result.Columns.Add(new SharedVariableListColumnMetaDataResponse
                {
                    Name = schemaData.Name,
                    DataType = schemaData?.Type.ToString() ?? "",
                    IsReadOnly = true,
                    Width = colSetting?.Width ?? -1,
                    DisplayIndex = colSetting?.DisplayIndex ?? -1,
                    IsVisible = colSetting?.Visible ?? true,
                    SortOrder = colSetting?.SortOrder ?? -1,
                    SortDirection = colSetting?.SortDirection ?? false,
                    DefaultValue = schemaData?.DefaultValue
                });
            }
        }

        return new ResponseResult<SharedVariableListMetaDataResponse>(null, null, result);
    }

    /// <summary>
    /// Clears all rows of a list the user can reach, then unbinds every MQTT variable bound to that
    /// list.
    /// </summary>
    public async Task<ResponseResult> DeleteHubFlowListDataAll(SharedVariableListBaseRequest getParam)
    {
        try
        {
            var dbModel = await _obdenixDatabase.HubFlowOutputListRepository.GetUserHubFlowOutputListAsync(
                getParam.SharedVariableListID.Value, _session.UserID);


            var result = false;

            if (dbModel != null)
            {
                result =
                    await _obdenixDatabase.HubFlowOutputListRepository.DeleteTableAllDataAsync(dbModel.DbObjectName, _session.UserID);

                await this.UnbindMqttVariablesOfList(dbModel.HubFlowOutputListId);
            }
            else
            {
                return new ResponseResult(ResourcesHelper.GetValue("_General_TheVariableListCouldNotBeFound"));
            }

            return new ResponseResult<bool>(null, null, result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult(ResourcesHelper.GetValue("_General_DeletingSharedVariableListIsFailed"));
        }
    }

    /// <summary>
    /// Removes the current user's column settings and list setting for one list, in that order.
    /// </summary>
    public async Task RemoveAllListUserSettingsAsync(int hubFlowListId)
    {
        await _obdenixDatabase.HubFlowOutputListColumnUserSettingRepository.RemoveColumnSettings(hubFlowListId, _session.UserID).ConfigureAwait(false);
        await _obdenixDatabase.HubFlowOutputListUserSettingRepository.RemoveListUserSetting(hubFlowListId, _session.UserID).ConfigureAwait(false);
    }

    /// <summary>
    /// Retrieves logs for a specific HubFlow.
    /// The logs are stored in a local file and parsed into a list of HubFlowLogItemResponse objects.
    /// </summary>
    /// <param name="request">The HubFlow request containing the flow ID.</param>
    /// <returns>ResponseResult containing the HubFlowLogResponse with log items.</returns>
    public async Task<ResponseResult<HubFlowLogResponse>> GetHubFlowLogsAsync(HubFlowRequest request)
    {
        try
        {
            // Retrieve the HubFlow details from the database
            var hubFlow = await _obdenixDatabase.HubFlowRepository.GetHubFlowAsync(request.HubFlowId);
            if (hubFlow == null)
            {
                return new ResponseResult<HubFlowLogResponse>("No Hub Flow found for the given id.", null, null, 404);
            }

            if (!await _obdenixDatabase.HubFlowRepository.CheckFlowUserAsync(request.HubFlowId, _session.UserID))
            {
                return new ResponseResult<HubFlowLogResponse>("Insufficient permissions for the requested Hub Flow", null, null, 403);
            }

            // Reads from the same log source as GetFlowDetailsAsync, defaulting to today.
            var logItems = await GetFlowLogsAsync(hubFlow.HubFlowProject.ApplicationId, request.LogPeriod.GetValueOrDefault(LogPeriod.Today));

            var hubFlowLogResponse = new HubFlowLogResponse
            {
                Items = logItems,
            };

            return new ResponseResult<HubFlowLogResponse>(null, null, hubFlowLogResponse, 200);
        }
        catch (Exception ex)
        {
            return new ResponseResult<HubFlowLogResponse>(ex.Message, null, null, 500);
        }
    }

    /// <summary>
    /// Reads log entries from FlowsFolder/{applicationId}/logs for the given period. A missing
    /// folder gives an empty list.
    /// </summary>
    private async Task<List<HubFlowLogItemResponse>> GetFlowLogsAsync(string applicationId, LogPeriod period)
    {
        string logsFolder = Path.Combine(FlowManagementHostedService.FlowsFolder, applicationId, "logs");

        if (!Directory.Exists(logsFolder))
        {
            return new List<HubFlowLogItemResponse>();
        }

        List<LogEntry> logLines = await LogHelper.GetLogEntriesAsync(logsFolder, period);

        // Sort by date, newest first
        logLines.Sort((a, b) => b.Created.CompareTo(a.Created));

        // Map items to a fitting response
        var logEntries = new List<HubFlowLogItemResponse>();

        // IDs are assigned 0, 1, 2 and so on after sorting, so ID 0 is always the newest entry and
        // IDs change between calls.
        int nextId = 0;

        foreach (var logItem in logLines)
        {
            logEntries.Add(new HubFlowLogItemResponse
            {
                Id = nextId++,
                Message = logItem.Message,
                Created = logItem.Created,
                Level = (int)logItem.Level,
                LevelName = logItem.Level.ToString(),
                Error = logItem.Exception?.ToString() ?? string.Empty
            });
        }

        return logEntries;
    }

    /// <summary>
    /// Parses the steps of a HubFlow project, which defined which function should be run on an event for example.
    /// The steps are retrieved from the Obdenix.xml file of the project, specific to the given flow ID.
    /// </summary>
    /// <param name="applicationId">The application ID of the Hub Flow project.</param>
    /// <param name="flowId">Project's flow ID.</param>
    /// <returns>List of HubFlowStepItemResponse objects</returns>
    /// <exception cref="FileNotFoundException"> When the project could not be found in the Hub Flows directory.</exception>
    /// <exception cref="Exception">When parsing the XML failed or the project's XML was empty or the flow could not be found.</exception>
    private async Task<List<HubFlowStepItemResponse>> ParseFlowStepsAsync(string applicationId, string flowId)
    {
        // The manifest is read from the extracted project folder, so steps reflect the last
        // imported package even while the runtime is stopped.
        var flowFile = Path.Combine(FlowManagementHostedService.FlowsFolder, applicationId, "Obdenix.xml");
        if (!File.Exists(flowFile))
        {
            throw new FileNotFoundException($"Project file for project {applicationId} does not exists");
        }

        await using var stream = File.Open(flowFile, FileMode.Open, FileAccess.Read);
        using var reader = new StreamReader(stream);
        XElement xml = await XElement.LoadAsync(reader, LoadOptions.None, CancellationToken.None);

        if (xml == null)
        {
            throw new Exception($"Project file for project {applicationId} is empty.");
        }

        XNamespace ns = xml.GetDefaultNamespace();
        // Flows are matched by their ID attribute with an exact, case-sensitive comparison.
        XElement? foundFlow = xml.Element(ns + "Flows")?.Elements()
            .FirstOrDefault(e => e.Attribute("ID")?.Value is { } id && id.Equals(flowId));

        if (foundFlow is null)
        {
            throw new Exception($"Could not find flow with id {flowId} in project {applicationId}.");
        }

        var flowSteps = new List<HubFlowStepItemResponse>();

        // Add triggers and steps
        var triggers = foundFlow.Element(ns + "Triggers");
        var steps = foundFlow.Element(ns + "Steps");

        // Triggers are added before steps. GetFlowDetailsAsync's positional matching of runtime
        // states relies on that order.
        foreach (var trigger in triggers?.Elements() ?? Array.Empty<XElement>())
        {
            var name = trigger.Name.LocalName;
            // Data per trigger kind: Periodic shows its Interval, List a fixed 'On Reload', and
            // Function its FunctionName or else its Name. Any other kind gets an empty string.
            var data = name switch
            {
                "Periodic" => trigger?.Attribute("Interval")?.Value ?? "",
                "List" => "On Reload",
                "Function" => trigger?.Attribute("FunctionName")?.Value ?? trigger?.Attribute("Name")?.Value ?? "",
                _ => ""
            };

            flowSteps.Add(new HubFlowStepItemResponse { Type = FlowStepType.Trigger, Name = name, Data = data });
        }

        foreach (var step in steps?.Elements() ?? Array.Empty<XElement>())
        {
            var name = step.Name.LocalName;
            // Only OutputToList steps carry Info, taken from the Action attribute. This check is
            // case-sensitive, while the type check below ignores case.
            var info = name == "OutputToList" ? (step?.Attribute("Action")?.Value ?? string.Empty) : string.Empty;

            // Every step that is not an output step is typed ExecuteFunction. Data is the step's
            // Name attribute, which for output steps is the list name.
            flowSteps.Add(new HubFlowStepItemResponse
            {
                Type = name.Equals("OutputToList", StringComparison.InvariantCultureIgnoreCase) ? FlowStepType.Output : FlowStepType.ExecuteFunction,
                Name = name,
                Info = info,
                Data = step?.Attribute("Name")?.Value ?? string.Empty
            });
        }

        return flowSteps;
    }

    /// <summary>
    /// Retrieves function triggers for a project flow list of steps.
    /// Reads the ScriptFunctionCollection.json file from the project folder,
    /// and checks each function step if the function is a shared (trigger) function,
    /// saving the function name and parameters to the result list.
    /// </summary>
    /// <param name="applicationId">The application ID of the Hub Flow project.</param>
    /// <param name="steps">List of steps of the project flow.</param>
    /// <returns>List of HubFlowFunctionTriggerResponse objects containing function names and parameters.</returns>
    private async Task<List<HubFlowFunctionTriggerResponse>> GetFunctionTriggersAsync(string applicationId, List<HubFlowStepItemResponse> steps)
    {
        var functionTriggers = new List<HubFlowFunctionTriggerResponse>();

        // Only Function triggers with a name are considered, and each name only once.
        var functionTriggerNames = steps
            .Where(s => s.Type == FlowStepType.Trigger && s.Name == "Function" && !string.IsNullOrEmpty(s.Data))
            .Select(s => s.Data)
            .Distinct()
            .ToList();

        if (functionTriggerNames.Count == 0)
        {
            return functionTriggers;
        }

        // Path to ScriptFunctionCollection.json file
        var scriptFunctionCollectionPath = Path.Combine(FlowManagementHostedService.FlowsFolder, applicationId, "Resources", "ScriptFunctionCollection.json");

        // A project without the function collection file has no manually startable triggers.
        if (!File.Exists(scriptFunctionCollectionPath))
        {
            return functionTriggers;
        }

        try
        {
            // Read and parse the JSON file
            var jsonContent = await File.ReadAllTextAsync(scriptFunctionCollectionPath);
            var functionCollection = JArray.Parse(jsonContent);

            // Find and process each function
            foreach (var functionName in functionTriggerNames)
            {
                // Find the function trigger by name
                var functionDef = functionCollection.FirstOrDefault(f =>
                    string.Equals((string)f["Name"], functionName, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals((string)f["Name"], functionName.Replace(".", string.Empty), StringComparison.OrdinalIgnoreCase));

                // Names match ignoring case, either directly or after removing dots from the
                // trigger name. For example, trigger 'Plant.Reset' matches a function named
                // 'PlantReset'. A name found neither way is skipped.
                if (functionDef is null)
                {
                    continue;
                }

                // Check if it's a shared function (trigger)
                var isSharedFunction = (bool?)functionDef["IsSharedFunction"] ?? false;

                // Check if this it a valid trigger that can be executed manually
                if (!isSharedFunction)
                {
                    continue;
                }

                // Extract parameters if they exist
                var triggerResponse = new HubFlowFunctionTriggerResponse
                {
                    Name = functionName,
                    Parameters = [],
                };

                // Missing parameters, or parameters that are not an array, leave the trigger with
                // an empty parameter list.
                var parameters = functionDef["Parameters"] as JArray;

                if (parameters is not null)
                {
                    foreach (var param in parameters)
                    {
                        var constraintObject = param["Constraint"] as JObject;
                        HubFlowFunctionParameterConstraintResponse? constraint = null;
                        // A constraint is read only when UseConstraint is true and a Constraint
                        // object is present.
                        if (((bool?)param["UseConstraint"] ?? false) && constraintObject != null)
                        {
                            var constraintType = (string)constraintObject["Type"];
                            constraint = new HubFlowFunctionParameterConstraintResponse
                            {
                                Type = constraintType
                            };

                            // Handle numeric constraint
                            if (constraintType?.Contains("Number", StringComparison.OrdinalIgnoreCase) == true)
                            {
                                // Any constraint type containing 'Number', ignoring case, reads
                                // Min, Max and TickSize as nullable doubles. Other types read
                                // Values: an array becomes the allowed values, a string becomes a
                                // regex pattern, and anything else leaves both unset.
                                constraint.MinValue = (double?)constraintObject["Min"];
                                constraint.MaxValue = (double?)constraintObject["Max"];
                                constraint.TickSize = (double?)constraintObject["TickSize"];
                            }
                            else // Text constraint - either list or regex
                            {
                                if (constraintObject["Values"] is JArray valuesArray)
                                {
                                    // Handle list of allowed values
                                    constraint.AllowedValues = valuesArray.Select(v => (string)v).ToList();
                                }
                                else if (constraintObject["Values"]?.Type == JTokenType.String)
                                {
                                    // Handle regex pattern
                                    constraint.RegexPattern = (string)constraintObject["Values"];
                                }
                            }
                        }

                        triggerResponse.Parameters.Add(new HubFlowFunctionParameterResponse
                        {
                            ParameterName = (string)param["ParameterName"],
                            ParameterType = (string)param["ParameterType"],
                            UseConstraint = (bool?)param["UseConstraint"] ?? false,
                            Constraint = constraint
                        });
                    }
                }

                functionTriggers.Add(triggerResponse);
            }
        }
        catch (Exception ex)
        {
            // A malformed file is logged; triggers collected before the error are still returned.
            Log.Warning($"Could not parse ScriptFunctionCollection.json for application {applicationId}: {ex.Message}");
        }

        return functionTriggers;
    }

    /// <summary>
    /// Gets the last used trigger function and parameters for a specific user and HubFlow.
    /// </summary>
    /// <param name="hubFlowId">The HubFlow ID.</param>
    /// <param name="userId">The user ID.</param>
    /// <returns>The trigger preference response or null if no preference exists.</returns>
    private async Task<HubFlowTriggerPreferenceResponse> GetTriggerPreferenceAsync(int hubFlowId, int userId)
    {
        try
        {
            var preference = await _obdenixDatabase.HubFlowTriggerUserPreferenceRepository
                .GetByFlowAndUserAsync(hubFlowId, userId);

            if (preference == null)
            {
                // Null means the user has no saved preference for this flow.
                return null;
            }

            Dictionary<string, object> parameters = null;
            if (!string.IsNullOrEmpty(preference.LastUsedParameters))
            {
                try
                {
                    // Newtonsoft yields JValue, JArray and JObject values here, which
                    // ConvertToPrimitive unwraps into plain types.
                    var rawParameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(preference.LastUsedParameters);
                    // Convert JsonElement objects to primitive types
                    parameters = ConvertParametersToPrimitives(rawParameters);
                }
                catch
                {
                    // If parameter deserialization fails, return just the function name
                }
            }

            return new HubFlowTriggerPreferenceResponse
            {
                LastUsedTriggerFunctionName = preference.LastUsedTriggerFunctionName,
                LastUsedParameters = parameters
            };
        }
        catch (Exception ex)
        {
            Log.Warning($"Could not get trigger preference for flow {hubFlowId}: {ex.Message}");
            // Any lookup error also yields null, so the details view simply shows no preference.
            return null;
        }
    }

    /// <summary>
    /// Saves the trigger function name and parameters to user preferences.
    /// </summary>
    /// <param name="hubFlowId">The HubFlow ID.</param>
    /// <param name="userId">The user ID.</param>
    /// <param name="functionName">The function name of the trigger.</param>
    /// <param name="parameters">The parameters used.</param>
    /// <returns>Task.</returns>
    private async Task SaveTriggerPreferenceAsync(int hubFlowId, int userId, string functionName, Dictionary<string, object> parameters)
    {
        try
        {
            // Null parameters are stored as null rather than as the JSON text 'null'.
            var parametersJson = parameters != null ? JsonConvert.SerializeObject(parameters) : null;
            await _obdenixDatabase.HubFlowTriggerUserPreferenceRepository
                .SavePreferenceAsync(hubFlowId, userId, functionName, parametersJson);
        }
        catch (Exception ex)
        {
            Log.Warning($"Could not save trigger preference for flow {hubFlowId}: {ex.Message}");
            // Don't fail the operation if preference saving fails
        }
    }

    /// <summary>
    /// Removes saved trigger preferences that name a function the current package no longer offers
    /// as a shared Function trigger. The repository is asked only for flows of this project among
    /// the given project flow IDs.
    /// </summary>
    private async Task CleanupInvalidTriggerPreferencesAsync(string applicationId, int hubFlowProjectId, List<string> projectFlowIds)
    {
        try
        {
            // Get all flows with preferences for this project
            var flowsWithPreferences = await _obdenixDatabase.HubFlowTriggerUserPreferenceRepository
                .GetFlowsWithPreferencesAsync(hubFlowProjectId, projectFlowIds);

            var allInvalidPreferences = new List<HubFlowTriggerUserPreference>();

            foreach (var flow in flowsWithPreferences)
            {
                if (!flow.HubFlowTriggerUserPreferences.Any())
                {
                    continue;
                }

                // Steps and triggers are read from the freshly extracted files. A flow missing
                // from the manifest throws and ends the whole cleanup with a warning, so no
                // preference is removed in that case.
                var steps = await ParseFlowStepsAsync(applicationId, flow.ProjectFlowId);
                var functionTriggers = await GetFunctionTriggersAsync(applicationId, steps);

                var availableFunctionNames = functionTriggers.Select(t => t.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);

                // Check each user preference for this flow
                var invalidPreferences = flow.HubFlowTriggerUserPreferences
                    .Where(p => !string.IsNullOrEmpty(p.LastUsedTriggerFunctionName) &&
                               !availableFunctionNames.Contains(p.LastUsedTriggerFunctionName))
                    .ToList();

                // Preferences with an empty function name stand for plain manual starts and are
                // never removed. Names are compared ignoring case, so 'reset' still matches
                // trigger 'Reset'.
                if (invalidPreferences.Any())
                {
                    allInvalidPreferences.AddRange(invalidPreferences);
                    Log.Information($"Removed {invalidPreferences.Count} invalid trigger preferences for flow '{flow.Name}' (ID: {flow.HubFlowId})");
                }
            }

            // Remove all invalid preferences at once
            if (allInvalidPreferences.Any())
            {
                // All invalid preferences, across every flow, are removed in one repository call.
                await _obdenixDatabase.HubFlowTriggerUserPreferenceRepository
                    .RemoveInvalidPreferencesAsync(allInvalidPreferences);
            }
        }
        catch (Exception ex)
        {
            Log.Warning($"Could not cleanup invalid trigger preferences for project {applicationId}: {ex.Message}");
        }
    }

    /// <summary>
    /// Converts JsonElement objects to their primitive equivalents (string, long, double, bool, etc.).
    /// This prevents the pipe service from interpreting JsonElement as another user-defined type.
    /// </summary>
    /// <param name="parameters">Dictionary of parameters, potentially containing JsonElement values.</param>
    /// <returns>Dictionary with primitive values instead of JsonElements.</returns>
    private Dictionary<string, object> ConvertParametersToPrimitives(Dictionary<string, object> parameters)
    {
        if (parameters == null)
        {
            return null;
        }

        // Keys are copied unchanged and only the values are converted. A null input dictionary
        // returns null.
        var result = new Dictionary<string, object>();
        foreach (var param in parameters)
        {
            result[param.Key] = ConvertToPrimitive(param.Value);
        }
        return result;
    }

    /// <summary>
    /// Recursively converts a value to its primitive equivalent if it's a JsonElement.
    /// Handles both System.Text.Json.JsonElement and Newtonsoft.Json.Linq.JToken.
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <returns>The primitive equivalent of the value.</returns>
    private object ConvertToPrimitive(object value)
    {
        if (value == null)
        {
            return null;
        }

        // Handle System.Text.Json.JsonElement
        if (value is JsonElement jsonElement)
        {
            return ConvertJsonElementToPrimitive(jsonElement);
        }

        // Handle Newtonsoft.Json.Linq.JToken
        if (value is JValue jValue)
        {
            // JValue has a Value property that holds the actual value
            // Convert Int64 to the appropriate .NET type
            var innerValue = jValue.Value;
            // Newtonsoft integers always come back as long, e.g. an int 5 becomes 5L. Floats come
            // back as double and booleans as bool. Strings, dates and other kinds return the
            // wrapped value itself.
            return jValue.Type switch
            {
                JTokenType.Integer => innerValue is long l ? l :
                                     innerValue is int i ? (long)i :
                                     Convert.ToInt64(innerValue),
                JTokenType.Float => innerValue is double d ? d : Convert.ToDouble(innerValue),
                JTokenType.Boolean => Convert.ToBoolean(innerValue),
                _ => innerValue // String and other types are fine as-is
            };
        }

        // Arrays become List<object> and objects become Dictionary<string, object>, converted
        // element by element, so nested parameters also end up as plain types.
        if (value is JArray jArray)
        {
            return jArray.Select(item => ConvertToPrimitive(item)).ToList();
        }

        if (value is JObject jObject)
        {
            var dict = new Dictionary<string, object>();
            foreach (var property in jObject.Properties())
            {
                dict[property.Name] = ConvertToPrimitive(property.Value);
            }

            return dict;
        }

        // Return the value as-is if it's already a primitive type
        return value;
    }

    /// <summary>
    /// Converts a System.Text.Json.JsonElement to its primitive .NET equivalent.
    /// </summary>
    /// <param name="element">The JsonElement to convert.</param>
    /// <returns>The primitive equivalent (string, long, double, bool, or null).</returns>
    private object ConvertJsonElementToPrimitive(JsonElement element)
    {
        // Numbers prefer long and fall back to double: 42 becomes 42L, while 4.5 and 1e20 (outside
        // the long range) become doubles. Null and Undefined become null, and arrays and objects
        // are converted recursively. Any other kind returns its raw JSON text.
        return element.ValueKind switch
        {
            JsonValueKind.String => element.GetString(),
            JsonValueKind.Number => element.TryGetInt64(out var longValue) ? (object)longValue : element.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Null => null,
            JsonValueKind.Undefined => null,
            JsonValueKind.Array => element.EnumerateArray().Select(item => ConvertJsonElementToPrimitive(item)).ToList(),
            JsonValueKind.Object => element.EnumerateObject().ToDictionary(
                property => property.Name,
                property => ConvertJsonElementToPrimitive(property.Value)),
            _ => element.GetRawText() // Fallback for unknown types
        };
    }

    /// <summary>
    /// Stores the width of one column for the current user. A new setting starts with display index
    /// and sort order -1 and visible, so only its width differs from the defaults.
    /// </summary>
    public async Task UpdateColumnWidthAsync(ResizeColumnRequest viewModel)
    {
        var settings = await _obdenixDatabase.HubFlowOutputListRepository.GetHubFlowOutputListColumnUserSettings(
            viewModel.SharedVariableListId, viewModel.Column, _session.UserID);

        if (settings == null)
        {
            settings = new HubFlowOutputListColumnUserSettings()
            {
                ColumnName = viewModel.Column,
                DisplayIndex = -1,
                SortOrder = -1,
                Visible = true,
                User = await _obdenixDatabase.Users.GetUserAsync(_session.UserID),
                Width = viewModel.Width,
                HubFlowOutputList =
                    await _obdenixDatabase.HubFlowOutputListRepository.GetHubFlowOutputListAsync(
                        viewModel.SharedVariableListId)
            };

            await _obdenixDatabase.HubFlowOutputListRepository.AddHubFlowOutputListColumnSettings(settings);
        }
        else
        {
            settings.Width = viewModel.Width;
            _obdenixDatabase.HubFlowOutputListColumnUserSettingRepository.Update(settings);
        }

        await _obdenixDatabase.SaveChangesAsync();
    }

    /// <summary>
    /// Saves a new column order for the current user. When the requested order equals the order
    /// GetHubFlowListColumnNamesAsync returns, it counts as the default, and stored display indices
    /// are cleared instead of saved.
    /// </summary>
    public async Task UpdateColumnIndicesAsync(ReorderColumnsRequest viewModel)
    {
        var allColumnIndices =
            await _obdenixDatabase.HubFlowOutputListColumnUserSettingRepository.GetHubFlowListColumnNamesAsync(viewModel.SharedVariableListId);

        var defaultSorting = true;
        if (allColumnIndices.Count == viewModel.Indices.Count)
        {
            foreach (var columnParams in viewModel.Indices)
            {
                // The stored value is one above the zero-based index, so a saved 1 matches request
                // index 0. Stored {A:1, B:2} with request A at 0 and B at 1 is the default order,
                // while B at 0 is not. A different column count is never the default.
                var savedIndexPlus1 =
                    allColumnIndices.ContainsKey(columnParams.ColumnName)
                        ? allColumnIndices[columnParams.ColumnName]
                        : -1;

                if (savedIndexPlus1 == -1 || savedIndexPlus1 - 1 != columnParams.Index)
                {
                    defaultSorting = false;
                    break;
                }
            }
        }
        else
        {
            defaultSorting = false;
        }

        foreach (var columnParams in viewModel.Indices)
        {
            var settings = await _obdenixDatabase.HubFlowOutputListRepository.GetHubFlowOutputListColumnUserSettings(
                viewModel.SharedVariableListId, columnParams.ColumnName, _session.UserID);

            if (settings == null)
            {
                // In the default order, no setting is created for columns that have none.
                if (!defaultSorting)
                {
                    settings = await NewColumnUserSettingsAsync(viewModel.SharedVariableListId,
                        columnParams.ColumnName);

                    settings.DisplayIndex = columnParams.Index;
                    await _obdenixDatabase.HubFlowOutputListRepository.AddHubFlowOutputListColumnSettings(settings);
                }
            }
            else
            {
                if (defaultSorting)
                {
                    // Clearing the index may leave a setting with only default values. Such a row
                    // is deleted instead of updated.
                    settings.DisplayIndex = null;

                    if (settings.IsDefault())
                    {
                        _obdenixDatabase.HubFlowOutputListColumnUserSettingRepository.Remove(settings);
                    }
                    else
                    {
                        _obdenixDatabase.HubFlowOutputListColumnUserSettingRepository.Update(settings);
                    }
                }
                else
                {
                    settings.DisplayIndex = columnParams.Index;
                    _obdenixDatabase.HubFlowOutputListColumnUserSettingRepository.Update(settings);
                }
            }
        }

        await _obdenixDatabase.SaveChangesAsync();
    }

    /// <summary>
    /// Applies sort order and direction per column for the current user, and saves once after all
    /// columns are processed.
    /// </summary>
    public async Task UpdateSortingAsync(SortRequest viewModel)
    {
        foreach (var columnParams in viewModel.ColumnParams)
        {
            var settings = await _obdenixDatabase.HubFlowOutputListRepository.GetHubFlowOutputListColumnUserSettings(
                viewModel.SharedVariableListId, columnParams.SortColumn, _session.UserID);

            var isNewSettings = settings == null;
            if (isNewSettings)
            {
                // A negative SortOrder on a column without a setting has nothing to store, so that
                // column is skipped.
                if (columnParams.SortOrder < 0)
                {
                    continue;
                }

                settings = await NewColumnUserSettingsAsync(viewModel.SharedVariableListId, columnParams.SortColumn);
            }

            settings.SortOrder = columnParams.SortOrder;
            settings.SortDirection = columnParams.SortAscending;

            if (isNewSettings)
            {
                await _obdenixDatabase.HubFlowOutputListRepository.AddHubFlowOutputListColumnSettings(settings);
            }
            else if (settings.IsDefault())
            {
                // An existing setting that became default after the change is deleted.
                _obdenixDatabase.HubFlowOutputListColumnUserSettingRepository.Remove(settings);
            }
            else
            {
                _obdenixDatabase.HubFlowOutputListColumnUserSettingRepository.Update(settings);
            }
        }

        await _obdenixDatabase.SaveChangesAsync();
    }

    /// <summary>
    /// Gets or creates the user's list setting and stores the rows per page as given.
    /// GetFlowListMetaDataAsync later maps values of 0 or below to 12.
    /// </summary>
    public async Task UpdateRowsPerPageAsync(RowsPerPageRequest viewModel)
    {
        var settings = await _obdenixDatabase.HubFlowOutputListRepository.GetOrCreateHubFlowOutputListUserSettings(
            viewModel.SharedVariableListId, _session.UserID);

        settings.RowsPerPage = viewModel.RowsPerPage;
        _obdenixDatabase.HubFlowOutputListUserSettingRepository.Update(settings);
        await _obdenixDatabase.SaveChangesAsync();
    }

    public async Task UpdateFilterAsync(FilterRequest viewModel)
    {
        var settings = await _obdenixDatabase.HubFlowOutputListRepository.GetOrCreateHubFlowOutputListUserSettings(
            viewModel.SharedVariableListId, _session.UserID);

        // An empty JSON object such as '{}' clears the stored filter. Text that is not a JSON
        // object makes JObject.Parse throw to the caller.
        if (!JObject.Parse(viewModel.FilterJson).HasValues)
        {
            settings.FilterJson = null;
        }
        else
        {
            settings.FilterJson = viewModel.FilterJson;
        }

        _obdenixDatabase.HubFlowOutputListUserSettingRepository.Update(settings);
        await _obdenixDatabase.SaveChangesAsync();
    }

    /// <summary>
    /// Stores visibility per column for the current user and saves once at the end.
    /// </summary>
    public async Task UpdateColumnVisibilityAsync(SharedVariableListMetaDataRequest viewModel)
    {
        foreach (var columnParams in viewModel.Columns)
        {
            var settings = await _obdenixDatabase.HubFlowOutputListRepository.GetHubFlowOutputListColumnUserSettings(
                viewModel.SharedVariableListId, columnParams.Name, _session.UserID);

            if (settings == null)
            {
                settings = await NewColumnUserSettingsAsync(viewModel.SharedVariableListId, columnParams.Name);
                settings.Visible = columnParams.IsVisible;

                // A new setting is only added when it differs from the defaults, e.g. when a
                // column is hidden.
                if (!settings.IsDefault())
                {
                    settings.Visible = columnParams.IsVisible;
                    await _obdenixDatabase.HubFlowOutputListRepository.AddHubFlowOutputListColumnSettings(settings);
                }
            }
            else
            {
                settings.Visible = columnParams.IsVisible;

                // An existing setting that returns to default values is deleted.
                if (settings.IsDefault())
                {
                    _obdenixDatabase.HubFlowOutputListColumnUserSettingRepository.Remove(settings);
                }
                else
                {
                    _obdenixDatabase.HubFlowOutputListColumnUserSettingRepository.Update(settings);
                }
            }
        }

        await _obdenixDatabase.SaveChangesAsync();
    }

    /// <summary>
    /// Creates an unsaved setting for the current user and list, with width and sort order -1,
    /// visible, and no display index. Callers decide whether to add it.
    /// </summary>
    private async Task<HubFlowOutputListColumnUserSettings> NewColumnUserSettingsAsync(int flowListId,
        string columnName)
    {
        return new HubFlowOutputListColumnUserSettings()
        {
            ColumnName = columnName,
            Width = -1,
            Visible = true,
            User = await _obdenixDatabase.Users.GetUserAsync(_session.UserID),
            SortOrder = -1,
            HubFlowOutputList =
                await _obdenixDatabase.HubFlowOutputListRepository.GetHubFlowOutputListAsync(flowListId),
        };
    }

    /// <summary>
    /// Translates the list operator codes of the filter model to the repository's operators. An
    /// unknown code falls back to EqualTo.
    /// </summary>
    private RuleChangerDataOperators GetHubListOperator(HubListDataFilterChangerOperators oprt)
    {
        return oprt switch
        {
            HubListDataFilterChangerOperators.EQ => RuleChangerDataOperators.EqualTo,
            HubListDataFilterChangerOperators.LT => RuleChangerDataOperators.LessThan,
            HubListDataFilterChangerOperators.LE => RuleChangerDataOperators.LessThanOrEqualTo,
            HubListDataFilterChangerOperators.GT => RuleChangerDataOperators.GreaterThan,
            HubListDataFilterChangerOperators.GE => RuleChangerDataOperators.GreaterThanOrEqualTo,
            HubListDataFilterChangerOperators.NE => RuleChangerDataOperators.NotEqualTo,
            HubListDataFilterChangerOperators.StartWith => RuleChangerDataOperators.StartsWith,
            HubListDataFilterChangerOperators.EndsWith => RuleChangerDataOperators.EndsWith,
            HubListDataFilterChangerOperators.Contains => RuleChangerDataOperators.Contains,
            _ => RuleChangerDataOperators.EqualTo
        };
    }

    /// <summary>
    /// Sends a flow update flag for a given flow via the hub flow pipe.
    /// If the pipe or flow is not reachable, the failure is logged and swallowed.
    /// </summary>
    public async Task SetFlowUpdateFlagAsync(string applicationId, string projectFlowId, bool enabled, string hubPipeName)
    {
        try
        {
            // Check if project exists
            if (!FlowManagementHostedService.RunningFlowProjects.ContainsKey(applicationId))
            {
                // Unregistered projects, and projects without a pipe client, are skipped without
                // an error.
                return;
            }

            var flowProject = FlowManagementHostedService.RunningFlowProjects[applicationId];
            if (flowProject?.PipeClientService == null)
            {
                return;
            }

            // Send flow update flag to running process
            await flowProject.PipeClientService.SetFlowUpdateFlagAsync(projectFlowId, enabled, hubPipeName, CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Failures on the pipe are logged and swallowed, so the caller never sees them.
            Log.Error(ex, "Failed to set flow update flag for {ApplicationId}:{ProjectFlowId}", applicationId, projectFlowId);
        }
    }

    /// <summary>
    /// Update a single MQTT variable bound to a cell.
    /// </summary>
    private async Task UpdateBoundMqttVariableAsync(
        int flowListId,
        long rowId,
        SharedVariableListDataRowItemModel cell,
        string mqttServer,
        int port
    )
    {
        try
        {
            // Every variable bound to this row and column of the list gets the cell value as text.
            // An error is logged and ends the remaining sends for this cell.
            foreach (var variable in await _obdenixDatabase.MqttVariableRepository
                         .GetMqttVariablesByCellBindingAsync(flowListId, rowId, cell.ColumnName, true))
            {
                await MqttVariableHelper.SendMqttMessage(variable, cell.Value.ToString(), mqttServer, port);
            }
        }
        catch (Exception e)
        {
            Log.Error("Failed updating Variable");
            Log.Error(e.Message);
        }
    }

    /// <summary>
    /// Update all MQTT variables bound to the given shared variable list.
    /// </summary>
    private async Task UpdateBoundMqttVariablesAsync(
        int flowListId,
        Dictionary<long, List<SharedVariableListDataRowItemModel>> rows,
        int[] deletedRowIds,
        string mqttServer,
        int port
    )
    {
        // Added or edited cells
        foreach (var row in rows)
        {
            // Rows are keyed by row ID, and each changed cell is sent on its own, in row order and
            // then cell order.
            foreach (var cell in row.Value)
            {
                await UpdateBoundMqttVariableAsync(flowListId, row.Key, cell, mqttServer, port);
            }
        }

        // Deleted rows
        foreach (int id in deletedRowIds)
        {
            // Variables bound to a deleted row are unbound rather than updated. A single
            // SaveChangesAsync at the end persists all unbinding.
            foreach (var variable in await _obdenixDatabase.MqttVariableRepository
                         .GetMqttVariablesByListBindingRowAsync(flowListId, id, true))
            {
                await _obdenixDatabase.MqttVariableRepository.UnbindVariable(variable.MqttVariableId);
            }
        }

        await _obdenixDatabase.SaveChangesAsync();
    }

    /// <summary>
    /// Unbinds every MQTT variable bound to any cell of the list, then saves once at the end.
    /// </summary>
    private async Task UnbindMqttVariablesOfList(int flowListId)
    {
        foreach (var variable in await _obdenixDatabase.MqttVariableRepository
                     .GetMqttVariablesByListBindingAsync(flowListId, true))
        {
            await _obdenixDatabase.MqttVariableRepository.UnbindVariable(variable.MqttVariableId);
        }

        await _obdenixDatabase.SaveChangesAsync();
    }
}
