/*
 * Starts, stops and installs the external runtime process. StartRuntime first kills a running
 * Obdenix.Runtime.WPF, then looks for the executable in four places relative to the Designer's
 * folder and launches it with a comma-separated preview argument string. StartDebugRuntime builds
 * extra comma-separated debug segments and passes them to StartRuntime. KillDebugModeProcess later
 * finds such processes by splitting their command lines on commas and looking for the DebugMode
 * segment. Install kills a running runtime and starts an installer script through PowerShell.
 */
using System.Diagnostics;
using Obdenix.Common.Exceptions;
using System;
using System.IO;
using System.Linq;
#pragma warning disable SYSLIB0013 // Type oder Element ist veraltet

namespace Obdenix.Designer
{
    public class RuntimeHandler
    {
        public void Install()
        {
            // Only the first process named exactly Obdenix.Runtime is killed before the installer
            // starts.
            Process proc =
                Process.GetProcesses().FirstOrDefault(pr => pr.ProcessName.Equals("Obdenix.Runtime"));
            if (proc != null)
                proc.Kill();

            // CMD runs PowerShell with /C and -noexit, so the PowerShell console stays open after
            // the script ends. The allsigned policy runs only signed scripts. The script path is
            // built from the application base directory plus Runtime\RuntimeInstaller.ps1.
            Process.Start(new ProcessStartInfo("CMD.exe")
            {
                Arguments =
                    $"/C PowerShell.exe -noexit -executionpolicy allsigned -File \"{AppDomain.CurrentDomain.BaseDirectory}Runtime\\RuntimeInstaller.ps1\""
            });
        }

        /// <summary>
        /// Kills a potentially running debug process of the runtime.
        /// </summary>
        public static void KillDebugModeProcess()
        {
            // Any process whose name starts with Obdenix.Runtime matches, ignoring case. Only
            // those with a comma-separated argument starting with DebugMode are killed.
            foreach (var process in Process.GetProcesses().Where(pr => pr.ProcessName.StartsWith("Obdenix.Runtime", StringComparison.OrdinalIgnoreCase)))
            {
                // Processes whose command line is null or empty are left running.
                var commandLine = process.GetCommandLine();
                if (!string.IsNullOrEmpty(commandLine))
                {
                    // Splitting on commas matches the argument format built by StartRuntime. For
                    // example, "...Preview?abc,1920x1080,0,DebugMode,DebugTcpPort?5000" yields the
                    // segment "DebugMode", so the process is killed.
                    var arguments = commandLine.Split(',');

                    if (arguments.Any(a => a.StartsWith("DebugMode", StringComparison.OrdinalIgnoreCase)))
                    {
                        process.Kill();
                    }
                }
            }
        }

        public void StartDebugRuntime(string previewId, double width, double height, int debugTcpPort, string debugScreenTitle,
            string debugScriptName, DebugScriptType debugScriptType, int currentScreen,  int? debugControlIndex = null, string? debugDataName = null)
        {
            // Each segment is a key, a question mark and a value, and each starts with a comma.
            // For example, script "Init", screen title "Main" and port 5000 give
            // ",DebugMode,DebugScriptName?Init,DebugScreenTitle?Main,DebugScriptType?" followed by
            // the enum's name and then ",DebugTcpPort?5000".
            var debugArgs =
                $",DebugMode,DebugScriptName?{debugScriptName},DebugScreenTitle?{debugScreenTitle},DebugScriptType?{debugScriptType},DebugTcpPort?{debugTcpPort}"
                + (debugControlIndex != null
                    ? $",DebugControlIndex?{debugControlIndex.Value}"
                    : string.Empty) + (!string.IsNullOrEmpty(debugDataName)
                    ? $",DebugDataName?{debugDataName}"
                    : string.Empty);

            StartRuntime(previewId, width, height, currentScreen,true, debugArgs);
        }

        /// <summary>
        /// Only the first process named Obdenix.Runtime.WPF is killed, if it has not already
        /// exited. Every Process object returned is disposed in the finally block, even if Kill
        /// throws.
        /// </summary>
        private void CloseRuntime()
        {
            Process[] RPpessTest = null;
            try
            {
                RPpessTest = Process.GetProcessesByName("Obdenix.Runtime.WPF");

                if (RPpessTest.Length != 0)
                {
                    var process = RPpessTest[0];
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                }
            }
            finally
            {
                if (RPpessTest != null)
                {
                    foreach (Process p in RPpessTest)
                        p.Dispose(); 
                }
            }           
        }

        public void StartRuntime(string previewId, double width, double height, int currentScreen, bool isDebugMode = false, string debugArgs = null)
        {            
            CloseRuntime();

            string processPath = null;
            string startupOptions = null;

            // Candidate paths are resolved against the folder of the assembly that holds App.
            var baseFolder = Path.GetDirectoryName(typeof(App).Assembly.Location);


            string[] paths =
           {
                "Obdenix.Runtime.WPF.exe",
                "Obdenix.Runtime.WPF\\Obdenix.Runtime.WPF.exe",
                "..\\Obdenix.Runtime.WPF.exe",
                "..\\Obdenix.Runtime.WPF\\Obdenix.Runtime.WPF.exe"
            };

            // The loop does not stop at the first match, so the last existing candidate wins; an
            // exe in ..\Obdenix.Runtime.WPF takes precedence over one beside the Designer.
            foreach (var p in paths)
            {
                var pInfo = new FileInfo(Path.Combine(baseFolder, p));

                if (pInfo.Exists)
                    processPath = pInfo.FullName;
            }

            // If none of the four candidates exists, a MessageException is thrown and nothing is
            // started; the old runtime has already been closed at this point.
            if (processPath == null)
                throw new MessageException("Unable to find runtime application.");

            // Example: preview "abc", 1920 by 1080, screen 0 gives
            // "com.obdenix.runtime:Preview?abc,1920x1080,0" followed by any debug segments.
            startupOptions = $"com.obdenix.runtime:Preview?{previewId},{width}x{height},{currentScreen}{debugArgs}";

            var startInfo = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = processPath,
                Arguments = startupOptions
            };

            // Disposing the Process object only releases this side's handle; the started runtime
            // keeps running.
            using (var startRuntime = new Process())
            {
                startRuntime.StartInfo = startInfo;
                startRuntime.Start();
            }
        }

        public RuntimeHandler()
        {
        }
    }
}
