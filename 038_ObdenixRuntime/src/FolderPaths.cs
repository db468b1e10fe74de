using System.IO;
namespace Obdenix
{
    /// <summary>
    /// The runtime's folders below the machine-wide Obdenix folder (C:\ProgramData\Obdenix on a
    /// box), the same folders the management service and the HUB's runtime wrapper use.
    /// </summary>
    internal static class FolderPaths
    {
        public static readonly string ObdenixPath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obdenix");

        /// <summary>Packages, previews, logs and settings.</summary>
        public static readonly string ObdenixLocalStatePath = Path.Combine(ObdenixPath, "LocalState");

        /// <summary>Files that may be deleted at any time.</summary>
        public static readonly string ObdenixLocalCachePath = Path.Combine(ObdenixPath, "LocalCache");

        public static readonly string ObdenixLocalCertificatesFolder = Path.Combine(ObdenixLocalStatePath, "Certificates");

        /// <summary>The browser engine's cache; a file named ClearCache in it asks for it to be emptied.</summary>
        public static readonly string CefCachePath = Path.Combine(ObdenixLocalCachePath, "CefCache");

        public static readonly string EnvironmentsPath = Path.Combine(ObdenixPath, "Environments");

        /// <summary>The environment variables and parameters, shared with the management service.</summary>
        public static readonly string EnvironmentsJsonFilePath = Path.Combine(EnvironmentsPath, "RuntimeWpf.json");
    }
}
