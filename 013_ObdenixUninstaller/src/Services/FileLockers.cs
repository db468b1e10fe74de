/*
 * Lists the processes that have any of the given files open by asking the Windows Restart Manager.
 * The query runs in its own session: register the file paths, call RmGetList once without a buffer
 * to learn the count, then again with an array of that size. Each process id in the result is
 * turned into a Process. Any failure returns whatever was collected, which is usually an empty
 * list. Once started, the session is always ended.
 */
using System.Runtime.InteropServices;

namespace Obdenix.Uninstaller.Services;

/// <summary>
/// Finds the processes that hold files open, using the Windows Restart Manager.
/// </summary>
internal static class FileLockers
{
    private const int ErrorMoreData = 234; // RmGetList reports how many processes were found this way

    /// <summary>
    /// These match the Restart Manager name limits; the structs below add one slot for the
    /// terminating null.
    /// </summary>
    private const int CchRmMaxAppName = 255;

    private const int CchRmMaxSvcName = 63;

    /// <summary>
    /// Field order and types must follow the native layout, because arrays of these are marshalled
    /// directly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct RmUniqueProcess
    {
        public int ProcessId;

        public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct RmProcessInfo
    {
        public RmUniqueProcess Process;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CchRmMaxAppName + 1)]
        public string AppName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CchRmMaxSvcName + 1)]
        public string ServiceShortName;

        public int ApplicationType;

        public uint AppStatus;

        public uint TSSessionId;

        [MarshalAs(UnmanagedType.Bool)]
        public bool Restartable;
    }

    [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
    private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

    [DllImport("rstrtmgr.dll")]
    private static extern int RmEndSession(uint pSessionHandle);

    [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
    private static extern int RmRegisterResources(
        uint pSessionHandle,
        uint nFiles,
        string[] rgsFilenames,
        uint nApplications,
        RmUniqueProcess[] rgApplications,
        uint nServices,
        string[] rgsServiceNames);

    [DllImport("rstrtmgr.dll")]
    private static extern int RmGetList(
        uint dwSessionHandle,
        out uint pnProcInfoNeeded,
        ref uint pnProcInfo,
        [In, Out] RmProcessInfo[] rgAffectedApps,
        out uint lpdwRebootReasons);

    /// <summary>Processes holding any of <paramref name="files"/>. Best effort — an empty list if the scan fails.</summary>
    public static System.Collections.Generic.IReadOnlyList<System.Diagnostics.Process> Find(
        System.Collections.Generic.IReadOnlyCollection<string> files)
    {
        var holders = new System.Collections.Generic.List<System.Diagnostics.Process>();
        if (files is null || files.Count == 0)
        {
            return holders;
        }

        // Every call uses a fresh session key (32 hex digits in "N" format), so separate scans
        // never share a session.
        var sessionKey = Guid.NewGuid().ToString("N");
        // A non-zero result is an error code; no session exists yet, so the method returns before
        // the finally block.
        if (RmStartSession(out var session, 0, sessionKey) != 0)
        {
            return holders;
        }

        try
        {
            var paths = files.ToArray();
            // Only files are registered, with zero applications and zero services.
            if (RmRegisterResources(session, (uint)paths.Length, paths, 0, null, 0, null) != 0)
            {
                return holders;
            }

            uint needed = 0;
            uint count = 0;
            // The first call passes a zero-length, null buffer. A result of 0 means nobody holds
            // the files, and ErrorMoreData reports the required count in needed.
            if (RmGetList(session, out needed, ref count, null, out _) == ErrorMoreData && needed > 0)
            {
                var infos = new RmProcessInfo[needed];
                // On input, count tells the native side the capacity of infos; on output, it holds
                // the number of entries written.
                count = needed;
                if (RmGetList(session, out needed, ref count, infos, out _) == 0)
                {
                    // Only the entries actually written are read; for example, if needed was 3 and
                    // the second call wrote 2, the third slot is ignored.
                    foreach (var info in infos.Take((int)count))
                    {
                        try
                        {
                            holders.Add(System.Diagnostics.Process.GetProcessById(info.Process.ProcessId));
                        }
                        catch
                        {
                            // it exited between the two calls — nothing to close
                        }
                    }
                }
            }
        }
        catch
        {
        }
        finally
        {
            // Runs on every path after a successful start, including the early return when
            // registration fails.
            RmEndSession(session);
        }

        return holders;
    }
}
