using System.Diagnostics;
using System.Linq;
using System.Management;

namespace Obdenix.Designer
{
    /// <summary>
    /// Provides extension methods for a <see cref="Process"/>.
    /// </summary>
    internal static class ProcessExtensions
    {
        /// <summary>
        /// The command line the process was started with, as Windows reports it; null when it
        /// cannot be read (the process has ended, or access is denied).
        /// </summary>
        public static string GetCommandLine(this Process process)
        {
            try
            {
                using var searcher = new ManagementObjectSearcher(
                    "SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id);
                using var results = searcher.Get();
                return results.Cast<ManagementBaseObject>().FirstOrDefault()?["CommandLine"]?.ToString();
            }
            catch (ManagementException)
            {
                return null;
            }
        }
    }
}
