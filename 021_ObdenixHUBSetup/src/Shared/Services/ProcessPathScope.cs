using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace Obdenix.HUB.Setup.Shared.Services;

/// <summary>
/// Where a process's executable actually lives, so that a listener can be matched against an
/// installation directory instead of trusting whatever answered on the right port.
///
/// Windows only. The answer comes from QueryFullProcessImageName through a short-lived process handle,
/// with Process.MainModule as the fallback.
/// </summary>
public static class ProcessPathScope
{
    // The least privilege the query needs.
    private const int ProcessQueryLimitedInformation = 0x1000;

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr OpenProcess(int access, bool inheritHandle, int processId);

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool QueryFullProcessImageName(IntPtr process, int flags, StringBuilder exeName, ref int size);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(IntPtr handle);

    // The executable this process is running from, or null when it can't be read — the process has
    // already gone, or it belongs to another user and this one can't open it.
    public static string? TryGetImagePath(Process process)
    {
        var handle = IntPtr.Zero;
        try
        {
            handle = OpenProcess(ProcessQueryLimitedInformation, false, process.Id);
            if (handle != IntPtr.Zero)
            {
                var builder = new StringBuilder(1024);
                // On input the size is the buffer capacity in characters; on success it is
                // overwritten with the path length excluding the terminator.
                var capacity = builder.Capacity;
                if (QueryFullProcessImageName(handle, 0, builder, ref capacity) && capacity > 0)
                    return builder.ToString(0, capacity);
            }
        }
        catch
        {
            // Fall through to the other way of asking.
        }
        finally
        {
            // The handle is closed on every path, including when the query fails or throws, so
            // none is leaked per inspected listener.
            if (handle != IntPtr.Zero) CloseHandle(handle);
        }

        // A process this user started can be read through Process.MainModule; one it can't, no.
        try
        {
            // Reading MainModule can throw for protected or other-user processes and for a process
            // that has exited, so this second attempt is guarded too.
            return process.MainModule?.FileName;
        }
        catch
        {
            return null;
        }
    }

    // True when {imagePath} sits below {installPath}. Directory-aware, because a bare prefix check
    // would treat c:\peak2-old as part of an installation at c:\peak2. A child with a different casing
    // still counts — Windows paths are case-insensitive.
    public static bool IsUnderInstallPath(string imagePath, string installPath)
    {
        if (string.IsNullOrWhiteSpace(imagePath) || string.IsNullOrWhiteSpace(installPath)) return false;

        var image = NormalizeFullPath(imagePath);
        var install = NormalizeFullPath(installPath);
        if (image == null || install == null) return false;

        // The appended separator is what keeps a sibling such as c:\peak2-old from matching
        // c:\peak2; the image path itself equal to the install path does not match here.
        return image.StartsWith(install + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }

    private static string? NormalizeFullPath(string path)
    {
        try
        {
            // Trailing separators and spaces are removed so "c:\peak2\" and "c:\peak2" compare
            // alike; an invalid path makes GetFullPath throw, which becomes null and a non-match.
            return Path.GetFullPath(path.Trim()).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, ' ');
        }
        catch
        {
            return null;
        }
    }
}
