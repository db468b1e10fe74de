using System.IO;

namespace Obdenix.ManagementService;

public static class StringConstants
{


    /// <summary>
    /// Installs silently as a service into ObdenixDir, which already ends with a backslash.
    /// </summary>
    internal const string InstallerArgs = @"/serviceInstall=true /S /D=" + ObdenixDir;
    #region Dirs

    /// <summary>
    /// This constant states the installation folder of Obdenix.
    /// </summary>
    private const string ObdenixDir = @"C:\Program Files\Obdenix\";
        
    /// <summary>
    /// Obdenix user localstate directory (e.g. c:\ProgramData\Obdenix\LocalState).
    /// </summary>
    internal static readonly string ObdenixUserLocalStateDir = @"c:\ProgramData\Obdenix\LocalState\";
        
    /// <summary>
    /// Each derived path relies on its base ending with a backslash, so the joined text has no
    /// separator of its own.
    /// </summary>
    internal static readonly string ManagementServerDir = ObdenixUserLocalStateDir + "ManagementServer\\";

    public static readonly string LogDir = ObdenixUserLocalStateDir + @"Logs\ManagementService\";
    #endregion Dirs

    #region File Names
    /// <summary>
    /// Content file.
    /// </summary>
    public const string EnvironmentsJsonFileName = "RuntimeWpf.json";
    #endregion File Names

    #region File Paths
    /// <summary>
    /// Path to the environment json file.
    /// </summary>
    internal static string EnvironmentsPath = @"c:\ProgramData\Obdenix\Environments";
    /// <summary>
    /// Gives c:\ProgramData\Obdenix\Environments\RuntimeWpf.json; the static field is read once,
    /// so later changes to EnvironmentsPath do not reach it.
    /// </summary>
    public static readonly string EnvironmentsJsonFilePath = EnvironmentsPath + @"\" + EnvironmentsJsonFileName;
    #endregion File Paths
}
