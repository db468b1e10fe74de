using System;
using System.Diagnostics;

namespace Obdenix.ExtensionKit.Hosting
{
    /// <summary>
    /// Calls back once when a started extension process exits.
    /// </summary>
    internal class ProcessMonitor
    {
        private readonly Action _exited;

        public ProcessMonitor(Action exited)
        {
            _exited = exited;
        }

        public void Start(Process process)
        {
            process?.WaitForExitAsync().ContinueWith(_ => _exited?.Invoke(), TaskScheduler.Default);
        }
    }
}
