using System.ComponentModel;
using System.Runtime.InteropServices;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Process;

/// <summary>
/// Starts a program as the user signed in at the console, so a setup running elevated or as
/// a service can open the installed application on the user's desktop. When no user token can
/// be had (the setup does not run as LocalSystem), the program is started the ordinary way.
/// </summary>
public class StartProcessInUserSessionTask : ISetupTask
{
    public string FileName { get; set; } = string.Empty;
    public string? Arguments { get; set; }

    public StartProcessInUserSessionTask() { }

    public StartProcessInUserSessionTask(string fileName, string? arguments = null)
    {
        FileName = fileName;
        Arguments = arguments;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string fileName = context.Resolve(FileName);
        string? arguments = Arguments != null ? context.Resolve(Arguments) : null;
        progress?.Report(new TaskProgress { Message = $"Starting {fileName} in the user session" });

        uint sessionId = WTSGetActiveConsoleSessionId();
        if (!WTSQueryUserToken(sessionId, out IntPtr userToken))
        {
            return new StartProcessTask(fileName, arguments).ExecuteAsync(context, progress, cancellationToken);
        }

        IntPtr environment = IntPtr.Zero;
        try
        {
            CreateEnvironmentBlock(out environment, userToken, false);
            var startup = new STARTUPINFO { cb = Marshal.SizeOf<STARTUPINFO>(), lpDesktop = @"winsta0\default" };
            string commandLine = arguments is null ? $"\"{fileName}\"" : $"\"{fileName}\" {arguments}";
            if (!CreateProcessAsUser(userToken, null, commandLine, IntPtr.Zero, IntPtr.Zero, false,
                    CreateUnicodeEnvironment, environment, Path.GetDirectoryName(fileName), ref startup, out PROCESS_INFORMATION info))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), $"Could not start {fileName} in the user session");
            }
            CloseHandle(info.hThread);
            CloseHandle(info.hProcess);
        }
        finally
        {
            if (environment != IntPtr.Zero)
                DestroyEnvironmentBlock(environment);
            CloseHandle(userToken);
        }
        return Task.CompletedTask;
    }

    private const uint CreateUnicodeEnvironment = 0x00000400;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct STARTUPINFO
    {
        public int cb;
        public string? lpReserved;
        public string? lpDesktop;
        public string? lpTitle;
        public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
        public short wShowWindow, cbReserved2;
        public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct PROCESS_INFORMATION
    {
        public IntPtr hProcess, hThread;
        public int dwProcessId, dwThreadId;
    }

    [DllImport("kernel32.dll")]
    private static extern uint WTSGetActiveConsoleSessionId();

    [DllImport("wtsapi32.dll", SetLastError = true)]
    private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

    [DllImport("userenv.dll", SetLastError = true)]
    private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

    [DllImport("userenv.dll", SetLastError = true)]
    private static extern bool DestroyEnvironmentBlock(IntPtr environment);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool CreateProcessAsUser(IntPtr token, string? applicationName, string commandLine,
        IntPtr processAttributes, IntPtr threadAttributes, bool inheritHandles, uint creationFlags,
        IntPtr environment, string? currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(IntPtr handle);
}
