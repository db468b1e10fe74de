using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.SystemOperations
{
    /// <summary>
    /// Task to disable file system redirection for 32-bit operations on 64-bit Windows.
    /// </summary>
    public class DisableFsRedirectionTask : ISetupTask
    {
        public Task ExecuteAsync(
            ITaskContext context,
            IProgress<TaskProgress>? progress = null,
            CancellationToken cancellationToken = default)
        {
            progress?.Report(new TaskProgress { Message = "Disabling file system redirection" });

            // Only attempt on 64-bit Windows when running as 32-bit process
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
            {
                IntPtr oldValue;
                // The old value is stored only when the call succeeds. EnableFsRedirectionTask
                // then does nothing if the variable is missing.
                if (Wow64DisableWow64FsRedirection(out oldValue))
                {
                    // The old value is stored as decimal text, because context variables are
                    // strings. EnableFsRedirectionTask parses it back with IntPtr.TryParse.
                    context.SetVariable("__FsRedirectionOldValue", oldValue.ToString());
                }
            }

            return Task.CompletedTask;
        }

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64DisableWow64FsRedirection(out IntPtr oldValue);
    }
}
