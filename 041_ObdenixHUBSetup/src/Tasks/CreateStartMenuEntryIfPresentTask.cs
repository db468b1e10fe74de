using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using ZalveLix.Tasks.Tasks.Shortcuts;
using Obdenix.HUB.Setup.Services;

namespace Obdenix.HUB.Setup.Tasks
{
    /// <summary>
    /// Creates (or re-creates) a Start Menu <c>.lnk</c> for an application that may or may not
    /// exist on disk at this point of a setup run. When the target executable is not deployed,
    /// no shortcut is created.
    /// </summary>
    public class CreateStartMenuEntryIfPresentTask : ISetupTask
    {
        public string TargetExePath { get; set; } = string.Empty;
        public string StartMenuDir { get; set; } = string.Empty;
        public string ShortcutName { get; set; } = string.Empty;

        public CreateStartMenuEntryIfPresentTask() { }

        public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
        {
            string? exePath = context.Resolve(this.TargetExePath);

            // A missing executable is logged and skipped, not treated as an error, so optional
            // components deploy without leaving dead shortcuts.
            if (string.IsNullOrWhiteSpace(exePath) || !File.Exists(exePath))
            {
                LogService.Log($"No Start Menu entry created — target not deployed: {exePath}");
                return;
            }

            try
            {
                // The unresolved TargetExePath is passed on, so the inner task resolves the
                // variables itself; only the working directory uses the resolved path.
                CreateStartMenuEntryTask task = new CreateStartMenuEntryTask
                {
                    StartMenuDir = this.StartMenuDir,
                    ShortcutName = this.ShortcutName,
                    ExecutablePath = this.TargetExePath,
                    WorkingDirectory = Path.GetDirectoryName(exePath),
                    IconPath = this.TargetExePath,
                };

                // Any exception from the inner task, including cancellation, lands in the catch
                // below and is only logged as a warning.
                await task.ExecuteAsync(context, progress, cancellationToken);
                LogService.Log($"Start Menu entry '{this.ShortcutName}' created for {exePath}.");
            }
            catch (Exception ex)
            {
                // Non-fatal — a shell shortcut is never worth failing an otherwise-good
                // install/repair over.
                LogService.LogWarning($"Could not create the Start Menu entry '{this.ShortcutName}': {ex.Message}");
            }
        }
    }
}
