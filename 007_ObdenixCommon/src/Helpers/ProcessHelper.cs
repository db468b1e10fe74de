/*
 * Process helpers: run a program or PowerShell command and collect its exit code and output; start
 * a program without waiting; kill processes by name; shut down or restart Windows; open a path
 * with its associated application. Another pair of methods launches a program in the active user
 * session: GetSessionUserToken obtains a primary token for that session's user, and
 * StartProcessAsCurrentUser builds that user's environment, creates the process with the token and
 * releases all handles in its finally block.
 */
using Obdenix.Common.Win32;
using Structs = Obdenix.Common.Win32.Structs;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Thread = System.Threading.Thread;

namespace Obdenix.Common.Helpers
{
    public static class ProcessHelper
    {
        /// <summary>
        /// Output holds standard error when that is non-empty, otherwise standard output; both
        /// streams are also kept separately.
        /// </summary>
        public class ProcessResult
        {
            public int ExitCode { get; set; }
            public string Output { get; set; }
            public string StandardOutput { get; set; }
            public string StandardError { get; set; }
        }

        public static async Task<ProcessResult> RunPowerShellCommandAsync(string command)
        {
            // The command is placed inside double quotes after -Command and then runs like any
            // other process here.
            return await StartProcessAndWaitForOutputAsync("powershell.exe", "-Command \"" + command + "\"").ConfigureAwait(false);
        }

        public static void Shutdown(int delay = 0)
        {
            // /t gives the delay in seconds and /c sets a comment of a single space;
            // RunShutdownCommand does not wait for shutdown.exe to finish.
            RunShutdownCommand($"/s /t {delay} /c \" \"");
        }

        public static void Restart(int delay = 0)
        {
            RunShutdownCommand($"/r /t {delay} /c \" \"");
        }

        public static void RunShutdownCommand(string args)
        {
            var psi = new ProcessStartInfo("shutdown", args);
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            Process.Start(psi);
        }

        /// <summary>
        /// Returns true even when no process has that name. If Kill throws, that process is still
        /// disposed, the loop stops and false is returned, so processes after it are not killed.
        /// </summary>
        public static bool KillProcess(string name)
        {
            try
            {
                var processes = Process.GetProcessesByName(name);
                foreach (var item in processes)
                {
                    try
                    {
                        item.Kill();
                    }
                    finally
                    {
                        item.Dispose();
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        

        public static async Task<ProcessResult> StartProcessAndWaitForOutputAsync(string filename, string args = "", bool hideWindow = true)
        {
            
            using (var p = new Process())
            {
                var startinfo = new ProcessStartInfo
                {
                    FileName = filename,
                    Arguments = args,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                if (hideWindow)
                {
                    startinfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startinfo.CreateNoWindow = true;
                }

                p.StartInfo = startinfo;
                // Output redirection needs UseShellExecute false, which the start info sets.
                p.Start();
                // Stdout and stderr are read concurrently, so neither pipe can fill and block the
                // process.
                var outputTask = p.StandardOutput.ReadToEndAsync();
                var errorTask = p.StandardError.ReadToEndAsync();
                var output = await outputTask;
                var error = await errorTask;
                // Waits on a thread-pool thread after both streams have closed, so ExitCode can be
                // read afterwards.
                await Task.Run(() => p.WaitForExit());

                return new ProcessResult
                {
                    ExitCode = p.ExitCode,
                    Output = string.IsNullOrEmpty(error) ? output : error,
                    StandardOutput = output,
                    StandardError = error
                };
            }
        }

        /// <summary>
        /// Starts the program and returns the result of Start without waiting; disposing the
        /// Process object here does not end the started program.
        /// </summary>
        public static bool StartProcess(string fileName, string args = "", bool hideWindow = true)
        {
            using (var p = new Process())
            {
                var startinfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = args
                    
                };

                if (hideWindow)
                {
                    startinfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startinfo.CreateNoWindow = true;
                }

                p.StartInfo = startinfo;
                return p.Start();
            }
        }

        /// <summary>
        /// Forwards its argument unchanged as the application path of StartProcessAsCurrentUser.
        /// </summary>
        public static int StartKioskMode(string username)
        {
            return StartProcessAsCurrentUser(username);
        }


        /// <summary> 
        /// GetSessionUserToken is used when the service asks to be executed in a user mode.
        /// </summary> 
        /// <param name="phUserToken"></param> 
        /// <returns></returns> 
        static bool GetSessionUserToken(ref IntPtr phUserToken)
        {
            var bResult = false; var hImpersonationToken = IntPtr.Zero;
            // uint.MaxValue marks "no active session found yet".
            var activeSessionId = uint.MaxValue;
            var pSessionInfo = IntPtr.Zero;
            var sCount = 0;

            // Get a handle to the user access token for the current active session.
            if (NativeMethods.WTSEnumerateSessions(Constants.WtsCurrentServerHandle, 0, 1, ref pSessionInfo, ref sCount) != 0)
            {
                var arrayElementSize = Marshal.SizeOf(typeof(Structs.WtsSessionInfo));
                var current = pSessionInfo;

                // Walks the native session array one struct size at a time; if several sessions
                // are active, the last one wins.
                for (var i = 0; i < sCount; i++)
                {
                    var si = (Structs.WtsSessionInfo)Marshal.PtrToStructure((IntPtr)current, typeof(Structs.WtsSessionInfo));
                    current += arrayElementSize;

                    if (si.State == Structs.WtsConnectStateClass.WTSActive)
                    {
                        activeSessionId = si.SessionID;
                    }
                }
            }

            // If enumerating did not work, fall back to the old method
            if (activeSessionId == uint.MaxValue)
            {
                // Used when enumeration fails or reports no active session.
                activeSessionId = NativeMethods.WTSGetActiveConsoleSessionId();
            }

            // A primary token is needed by CreateProcessAsUser, so the token is duplicated and the
            // original handle is closed. phUserToken is set only on success.
            if (NativeMethods.WTSQueryUserToken(activeSessionId, ref hImpersonationToken) != 0)
            {
                // Convert the impersonation token to a primary token
                bResult = NativeMethods.DuplicateTokenEx(hImpersonationToken, 0, IntPtr.Zero,
                    (int)Structs.SecurityImpersonationLevel.SecurityImpersonation, (int)Structs.TokenType.TokenPrimary,
                    ref phUserToken);

                NativeMethods.CloseHandle(hImpersonationToken);
            }

            return bResult;
        }

        public static int StartProcessAsCurrentUser(string appPath, string cmdLine = null, string workDir = null)
        {
            var hUserToken = IntPtr.Zero;
            var startInfo = new Structs.StartupInfo();
            var procInfo = new Structs.ProcessInformation();
            var pEnv = IntPtr.Zero;
            int iResultOfCreateProcessAsUser;

            // cb must hold the struct size before the struct is passed to the native call.
            startInfo.cb = Marshal.SizeOf(typeof(Structs.StartupInfo));

            try
            {
                if (!GetSessionUserToken(ref hUserToken))
                {
                    throw new Exception(Messages.Get("ProcessHelper_StartAsUser_Get_SessionToken_failed"));
                }

                startInfo.wShowWindow = 0; //hide window

                if (!NativeMethods.CreateEnvironmentBlock(ref pEnv, hUserToken, false))
                {
                    Console.WriteLine(Marshal.GetHRForLastWin32Error());
                    throw new Exception(Messages.Get("ProcessHelper_StartAsUser_Create_EnvBlock_failed"));
                }

                // The error code read before CreateProcessAsUser is what a successful call
                // returns, so the result is not a process id.
                iResultOfCreateProcessAsUser = Marshal.GetLastWin32Error();
                Console.WriteLine(iResultOfCreateProcessAsUser);

                // CreateUnicodeEnvironment matches the environment block built by
                // CreateEnvironmentBlock; CreateNoWindow suppresses a console window.
                if (NativeMethods.CreateProcessAsUser(hUserToken,
                    appPath, // Application Name
                    cmdLine, // Command Line
                    IntPtr.Zero,
                    IntPtr.Zero,
                    false,
                    Constants.CreateUnicodeEnvironment | Constants.CreateNoWindow, // Creation Flags
                    pEnv,
                    workDir, // Working directory
                    ref startInfo,
                    out procInfo))
                {
                    return iResultOfCreateProcessAsUser;
                }

                iResultOfCreateProcessAsUser = Marshal.GetLastWin32Error();
                throw new Exception("StartProcessAsCurrentUser: CreateProcessAsUser failed.  Error Code -" + iResultOfCreateProcessAsUser);
            }
            finally
            {
                // Runs on both success and failure, releasing the user token, the environment
                // block and the new process's thread and process handles.
                NativeMethods.CloseHandle(hUserToken);
                if (pEnv != IntPtr.Zero)
                {
                    NativeMethods.DestroyEnvironmentBlock(pEnv);
                }
                NativeMethods.CloseHandle(procInfo.hThread);
                NativeMethods.CloseHandle(procInfo.hProcess);
            }
        }


        /// <summary>
        /// UseShellExecute true lets the shell open files, folders or URLs with their associated
        /// application.
        /// </summary>
        public static void OpenPath(string pathOrUrl)
        {
            var psi = new ProcessStartInfo()
            {
                FileName = pathOrUrl,
                UseShellExecute = true
            };

            Process.Start(psi);
        }
    }
}
