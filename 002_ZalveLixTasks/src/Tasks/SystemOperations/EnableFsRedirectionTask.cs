/*
 * Restores WOW64 file system redirection from the value that DisableFsRedirectionTask stored in
 * the context variable "__FsRedirectionOldValue", parsing that string back into a pointer for the
 * kernel32 revert call.
 */
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.SystemOperations
{
    /// <summary>
    /// Task to enable file system redirection (revert disable operation).
    /// </summary>
    public class EnableFsRedirectionTask : ISetupTask
    {
        public Task ExecuteAsync(
            ITaskContext context,
            IProgress<TaskProgress>? progress = null,
            CancellationToken cancellationToken = default)
        {
            progress?.Report(new TaskProgress { Message = "Enabling file system redirection" });

            if (context.HasVariable("__FsRedirectionOldValue"))
            {
                var oldValueStr = context.GetVariable("__FsRedirectionOldValue");

                IntPtr oldValue;
                // A missing, null or unparseable value makes the task a no-op, and the revert
                // call's Boolean result is ignored, so a failed revert still completes normally.
                if (oldValueStr != null && IntPtr.TryParse(oldValueStr, out oldValue))
                {
                    Wow64RevertWow64FsRedirection(oldValue);
                }
            }

            return Task.CompletedTask;
        }

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64RevertWow64FsRedirection(IntPtr oldValue);
    }
}
