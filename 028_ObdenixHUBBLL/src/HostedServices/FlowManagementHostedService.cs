/*
 * Keeps a runtime process and pipe client for each active flow project, tracked in
 * RunningFlowProjects by application id. Before the host loop starts, it reads the flow base
 * folder from the settings table, storing a default when the value is empty. It then creates the
 * base, Flows and Certificates folders, starts processes for active projects and clears out
 * folders and .pbfx files whose names match no project id. ExecuteAsync repeats that cleanup once
 * a day, and StopAsync shuts down every tracked flow in parallel before the base stop. Each
 * database access uses its own service scope, because this service outlives scoped services.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Obdenix.HUB.Common.Helpers;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Repositories;
using Obdenix.HUB.Flows.Helpers;
using Obdenix.HUB.Flows.Models;
using Obdenix.HUB.Flows.PipeCommunication;
using Serilog;

namespace Obdenix.HUB.BLL.HostedServices;

public class FlowManagementHostedService : BackgroundService
{
    private IServiceProvider _services;

    private Timer _signalActiveTimer;

    public string FlowBaseFolder { get; set; }

    /// <summary>
    /// Both derived folders are empty while FlowBaseFolder is unset, so the existence checks and
    /// the cleanup treat an unset base as nothing to do; a base of C:\Hub gives C:\Hub\Flows and
    /// C:\Hub\Certificates.
    /// </summary>
    public string FlowsFolder => string.IsNullOrEmpty(this.FlowBaseFolder)
        ? string.Empty
        : Path.Combine(this.FlowBaseFolder, "Flows");

    public string FlowCertificateFolder => string.IsNullOrEmpty(this.FlowBaseFolder)
        ? string.Empty
        : Path.Combine(this.FlowBaseFolder, "Certificates");

    public FlowManagementHostedService(IServiceProvider services)
        : base()
    {
        _services = services;
    }

    /// <summary>
    /// Holds an entry per known project id, inactive ones included, so a later pass through
    /// StartAllFlowProjectsAsync skips ids that are already present instead of starting them twice.
    /// </summary>
    public readonly FlowManagementCollection RunningFlowProjects = new FlowManagementCollection();

    /// <summary>
    /// StartAsync initializes the flows first and then calls the base, which starts ExecuteAsync
    /// and its daily cleanup loop.
    /// </summary>
    public override async Task StartAsync(CancellationToken cancellationToken)
    {
        using (IServiceScope serviceScope = _services.CreateScope())
        {
            // Note: You can not inject DbContext or any abstracted db repositories
            // to singletons in Startup.cs because they are scoped.
            // Therefore we have access to a service provider to create a scope
            // and to get the required service like db context.
            var dbContext = serviceScope.ServiceProvider.GetService<IObdenixHUBDatabase>();
            // Initialization completes before base.StartAsync, so the daily cleanup loop in
            // ExecuteAsync begins only after folders and flow processes are in place; the scope
            // and its database are released as soon as InitializeAsync returns.
            await this.InitializeAsync(dbContext);
        }

        await base.StartAsync(cancellationToken);
    }

    public async Task InitializeAsync(IObdenixHUBDatabase obdenixDatabase)
    {
        // All of initialization, including starting flows, is skipped when FlowBaseFolder was
        // already assigned before start.
        if (string.IsNullOrEmpty(this.FlowBaseFolder))
        {
            // Load working directory from settings table.
            var workingFolderSetting = await obdenixDatabase.Settings.FirstOrDefaultAsync(p => p.SettingName == "HubFlowFolder");
            if (string.IsNullOrEmpty(workingFolderSetting.SettingValue))
            {
                // An empty stored value is replaced by the default and saved back, so later starts
                // read the same folder from the table.
                workingFolderSetting.SettingValue = HubDataFolderDefaults.FlowsFolder;
                await obdenixDatabase.SaveChangesAsync();
                this.FlowBaseFolder = workingFolderSetting.SettingValue;
            }
            else
            {
                this.FlowBaseFolder = workingFolderSetting.SettingValue;
            }

            // Ensure folders are created.
            if (!string.IsNullOrEmpty(this.FlowBaseFolder))
            {
                // Base Folder
                if (!Directory.Exists(this.FlowBaseFolder))
                {
                    Directory.CreateDirectory(this.FlowBaseFolder);
                }

                // ...\Flows Folder
                if (!Directory.Exists(this.FlowsFolder))
                {
                    Directory.CreateDirectory(this.FlowsFolder);
                }

                // ...\Certificates Folder
                if (!Directory.Exists(this.FlowCertificateFolder))
                {
                    Directory.CreateDirectory(this.FlowCertificateFolder);
                }
            }


            // Startup try to start all active hub flow projects for startup.
            await this.StartAllFlowProjectsAsync(obdenixDatabase);

            // Run an initial cleanup of orphaned Flow project folders.
            this.CleanupOrphanedFlowFoldersAsync();
        }
    }

    /// <summary>
    /// An active project that is not yet tracked gets a started runtime process and a pipe client,
    /// and an untracked inactive project gets a bare entry. An exception ends the loop and is only
    /// logged, so projects after the failing one stay untracked.
    /// </summary>
    private async Task StartAllFlowProjectsAsync(IObdenixHUBDatabase obdenixDatabase)
    {
        try
        {
            var flowProjects = await obdenixDatabase.HubFlowProjectRepository.GetAllAsync();
            foreach (var currentFlowProject in flowProjects)
            {
                if (currentFlowProject.IsActive && !RunningFlowProjects.ContainsKey(currentFlowProject.ApplicationId))
                {
                    var flowManagmentObject = new FlowProjectManagementObject(currentFlowProject.ApplicationId);

                    // Start new process
                    flowManagmentObject.Process = FlowManagementHelper.StartRuntimeServiceProcess(
                        currentFlowProject.ApplicationId,
                        this.FlowsFolder);

                    // Start new client
                    flowManagmentObject.PipeClientService = new HubFlowPipeService(
                        currentFlowProject.ApplicationId);

                    this.RunningFlowProjects.Add(flowManagmentObject);
                }
                else if (!RunningFlowProjects.ContainsKey(currentFlowProject.ApplicationId))
                {
                    this.RunningFlowProjects.Add(new FlowProjectManagementObject(currentFlowProject.ApplicationId));
                }
            }

            Log.Information("All active Hub Flows started");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Could not start active Hub Flows.");
        }
    }

    public void SetMqttState(bool state)
    {
        foreach (var runningFlowObject in this.RunningFlowProjects)
        {
            // The null-conditional calls skip entries without a pipe client, so the new state
            // reaches only flows that have one.
            runningFlowObject?.PipeClientService?.SetMqttState(state);
        }
    }

    public void SetMqttBrokerPort(int port)
    {
        foreach (var runningFlowObject in this.RunningFlowProjects)
        {
            runningFlowObject?.PipeClientService?.SetMqttBrokerPort(port);
        }
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // The delay comes first, so the loop's first cleanup runs a day after start, and the
            // startup cleanup covers the start itself. Cancellation during the delay throws and
            // ends the loop.
            await Task.Delay(TimeSpan.FromDays(1), stoppingToken)
                      .ConfigureAwait(false);
            await CleanupOrphanedFlowFoldersAsync()
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Builds the set of every project id in the database, active or not, and deletes each
    /// subfolder of FlowsFolder and each top-level .pbfx file whose name is not in it. With ids A
    /// and B, folder C and file C.pbfx are removed while A and A.pbfx stay. A failed delete is
    /// logged at Debug level and the rest continue, while an error before the loops ends the pass
    /// with a single error log.
    /// </summary>
    private async Task CleanupOrphanedFlowFoldersAsync()
    {
        try
        {
            // Returns before touching the database when the folder is unset or does not exist.
            if (string.IsNullOrEmpty(FlowsFolder) || !Directory.Exists(FlowsFolder))
            {
                return;
            }
            using IServiceScope scope = _services.CreateScope();
            IObdenixHUBDatabase dbContext = scope.ServiceProvider
                                                    .GetService<IObdenixHUBDatabase>();

            var projects = await dbContext.HubFlowProjectRepository
                                          .GetAllAsync()
                                          .ConfigureAwait(false);

            // The HashSet uses the default case-sensitive string comparison, so a folder whose
            // name differs from an id only in letter case counts as orphaned and is deleted.
            var validIds = new HashSet<string>(projects.Select(p => p.ApplicationId));

            foreach (string dir in Directory.EnumerateDirectories(FlowsFolder))
            {
                string folderName = Path.GetFileName(dir);

                if (!validIds.Contains(folderName))
                {
                    try
                    {
                        Directory.Delete(dir, recursive: true);
                        Log.Information($"Deleted orphaned hub flow folder: {dir}");
                    }
                    catch (Exception ex)
                    {
                        Log.Debug(ex, $"Could not delete orphaned hub flow folder: {dir}");
                    }
                }
            }

            // Delete orphaned .pbfx files in root folder
            foreach (string file in Directory.EnumerateFiles(FlowsFolder, "*.pbfx"))
            {
                string fileName = Path.GetFileNameWithoutExtension(file);

                if (!validIds.Contains(fileName))
                {
                    try
                    {
                        File.Delete(file);
                        Log.Information($"Deleted orphaned hub flow file: {file}");
                    }
                    catch (Exception ex)
                    {
                        Log.Debug(ex, $"Could not delete orphaned hub flow file: {file}");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error during orphaned hub flow folder cleanup.");
        }
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        Log.Information("Stopping all RuntimeService processes...");

        var stopTasks = new List<Task>();

        foreach (var flow in this.RunningFlowProjects)
        {
            // Only entries with a process or a pipe client are stopped; the helper receives the
            // pipe client and Pid as they are, so either may be null here.
            if (flow.Process != null || flow.PipeClientService != null)
            {
                stopTasks.Add(FlowManagementHelper.StopRuntimeServiceProcessAsync(
                    flow.PipeClientService,
                    flow.Pid));
            }
        }

        // Run all pipe stop tasks at once.
        if (stopTasks.Count > 0)
        {
            // Awaiting all stops together makes shutdown take about as long as the slowest flow
            // rather than the sum of all.
            await Task.WhenAll(stopTasks).ConfigureAwait(false);
        }

        Log.Information("All RuntimeService processes stopped.");

        // The base stop comes after the flows are down and cancels the daily cleanup loop.
        await base.StopAsync(cancellationToken).ConfigureAwait(false);
    }

    #region IDisposable Support

    public override void Dispose()
    {
        base.Dispose();
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The managed path stops and releases the timer, then disposes the running-flow
        // collection; nulling the timer field makes a second call leave it alone.
        if (disposing)
        {
            // Beende Timer.
            _signalActiveTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            _signalActiveTimer?.Dispose();
            _signalActiveTimer = null;

            // Dispose running Flows.
            this.RunningFlowProjects?.Dispose();
        }
    }

    #endregion
}
