using System.ComponentModel;
using System.Runtime.InteropServices;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.FileOperations;

/// <summary>
/// Stamps the file version and product version into an executable's version resource
/// (the fixed version numbers that Windows shows and reads), through the Windows resource
/// update API.
/// </summary>
public class SetFileVersionTask : ISetupTask
{
    private const uint FixedInfoSignature = 0xFEEF04BD;
    private const int RtVersion = 16;

    public string ExecutablePath { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string? ProductVersion { get; set; }

    public SetFileVersionTask() { }

    public SetFileVersionTask(string executablePath, string version, string? productVersion = null)
    {
        ExecutablePath = executablePath;
        Version = version;
        ProductVersion = productVersion;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string path = context.Resolve(ExecutablePath);
        System.Version fileVersion = ParseVersion(context.Resolve(Version));
        System.Version productVersion = ProductVersion != null ? ParseVersion(context.Resolve(ProductVersion)) : fileVersion;
        progress?.Report(new TaskProgress { Message = $"Setting version {fileVersion} of {path}" });

        int size = GetFileVersionInfoSize(path, out _);
        if (size == 0)
            throw new InvalidOperationException($"{path} has no version resource.");
        byte[] block = new byte[size];
        if (!GetFileVersionInfo(path, 0, size, block))
            throw new Win32Exception(Marshal.GetLastWin32Error());

        ushort language = 0;
        if (VerQueryValue(block, @"\VarFileInfo\Translation", out IntPtr translation, out uint length) && length >= 2)
            language = (ushort)Marshal.ReadInt16(translation);

        int offset = FindFixedInfo(block);
        WriteVersion(block, offset + 8, fileVersion);
        WriteVersion(block, offset + 16, productVersion);

        // The buffer is larger than the resource; its first word holds the resource's own length.
        uint resourceLength = BitConverter.ToUInt16(block, 0);
        IntPtr update = BeginUpdateResource(path, false);
        if (update == IntPtr.Zero)
            throw new Win32Exception(Marshal.GetLastWin32Error());
        if (!UpdateResource(update, (IntPtr)RtVersion, (IntPtr)1, language, block, resourceLength))
        {
            int error = Marshal.GetLastWin32Error();
            EndUpdateResource(update, true);
            throw new Win32Exception(error);
        }
        if (!EndUpdateResource(update, false))
            throw new Win32Exception(Marshal.GetLastWin32Error());
        return Task.CompletedTask;
    }

    /// <summary>"1.2.3" counts as 1.2.3.0; missing parts are zero.</summary>
    private static System.Version ParseVersion(string text)
    {
        var version = System.Version.Parse(text);
        return new System.Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
    }

    private static int FindFixedInfo(byte[] block)
    {
        for (int i = 0; i + 4 <= block.Length; i += 4)
        {
            if (BitConverter.ToUInt32(block, i) == FixedInfoSignature)
                return i;
        }
        throw new InvalidOperationException("The version resource has no fixed version information.");
    }

    // Most significant word first: major, minor, then build, revision.
    private static void WriteVersion(byte[] block, int offset, System.Version version)
    {
        BitConverter.GetBytes((uint)((version.Major << 16) | (version.Minor & 0xFFFF))).CopyTo(block, offset);
        BitConverter.GetBytes((uint)((version.Build << 16) | (version.Revision & 0xFFFF))).CopyTo(block, offset + 4);
    }

    [DllImport("version.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int GetFileVersionInfoSize(string fileName, out int handle);

    [DllImport("version.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool GetFileVersionInfo(string fileName, int handle, int size, byte[] data);

    [DllImport("version.dll", CharSet = CharSet.Unicode)]
    private static extern bool VerQueryValue(byte[] block, string subBlock, out IntPtr buffer, out uint length);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr BeginUpdateResource(string fileName, bool deleteExistingResources);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool UpdateResource(IntPtr update, IntPtr type, IntPtr name, ushort language, byte[] data, uint size);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool EndUpdateResource(IntPtr update, bool discard);
}
