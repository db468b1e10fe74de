using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Obdenix.WebServer.Helpers;

/// <summary>
/// Puts the files of a runtime update where the management service and the runtime look for them
/// before the update is started over the management pipe.
/// </summary>
public static class UpdateBoxHelper
{
    /// <summary>The installer the management service checks and starts.</summary>
    public const string RuntimeSetupFilePath = @"C:\temp\ObdenixRuntimeSetup.exe";

    /// <summary>The restart tool the runtime starts on "StartRuntimeRestartTool".</summary>
    public const string RestartRuntimeFilePath = @"c:\ProgramData\Obdenix\RestartRuntime.exe";

    /// <summary>
    /// The certificate update XML as text, for XElement.Parse on the management side; a leading
    /// byte order mark is dropped.
    /// </summary>
    public static string GetCertificateUpdateString(byte[] certificateUpdateBytes)
    {
        return new UTF8Encoding(false).GetString(certificateUpdateBytes ?? []).TrimStart('\uFEFF');
    }

    public static Task UpdateRuntimeSetupFile(byte[] updateFileBytes) => WriteAsync(RuntimeSetupFilePath, updateFileBytes);

    public static Task UpdateRestartRuntimeFile(byte[] restartRuntimeFileBytes) => WriteAsync(RestartRuntimeFilePath, restartRuntimeFileBytes);

    private static async Task WriteAsync(string path, byte[] bytes)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        await File.WriteAllBytesAsync(path, bytes).ConfigureAwait(false);
    }
}
