using System;
using System.Threading;
using System.Threading.Tasks;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using Obdenix.HUB.Setup.Services;

namespace Obdenix.HUB.Setup.Tasks
{
    /// <summary>
    /// Queries the system's current .NET runtime state once and promotes two run variables
    /// that gate the conditional runtime install steps: a runtime that is already installed
    /// sets its variable to <c>"False"</c>, a missing one to <c>"True"</c>.
    /// </summary>
    public class DetectDotNetRuntimeTask : ISetupTask
    {
        /// <summary>Run variable for the ASP.NET Core hosting bundle install step. Default: <c>DoInstallHostingBundle</c>.</summary>
        public string HostingBundleVariable { get; set; } = "DoInstallHostingBundle";

        /// <summary>Run variable for the .NET Desktop runtime install step. Default: <c>DoInstallDesktopRuntime</c>.</summary>
        public string DesktopRuntimeVariable { get; set; } = "DoInstallDesktopRuntime";

        public DetectDotNetRuntimeTask() { }

        public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
        {
            // Each runtime is checked separately, so only the missing one gets its install step.
            bool hostingPresent = DotNetRuntimeService.IsAspNetCore8Installed();
            bool desktopPresent = DotNetRuntimeService.IsDesktopRuntime31Installed();

            // The variables are inverted: "True" means the runtime is missing and its install step
            // should run.
            context.SetVariable(HostingBundleVariable, hostingPresent ? "False" : "True");
            context.SetVariable(DesktopRuntimeVariable, desktopPresent ? "False" : "True");

            LogService.Log($".NET runtime detection: ASP.NET Core 8 present={hostingPresent}, .NET Desktop 3.1 present={desktopPresent}.");
            progress?.Report(new TaskProgress
            {
                Message = (hostingPresent && desktopPresent)
                    ? "Required .NET runtimes already installed — skipping."
                    : "Installing missing .NET runtime(s)...",
            });

            return Task.CompletedTask;
        }
    }
}
