using System.IO;
namespace Obdenix
{
    /// <summary>
    /// The runtime's folders below the user's Obdenix folder (%LOCALAPPDATA%\Obdenix), where the
    /// Designer writes previews, its direct deploy and ObdenixRuntime.config and the HUB's runtime
    /// wrapper keeps its LocalState; the environments are shared with the management service.
    /// </summary>
    internal static class FolderPaths
    {
        public static readonly string ObdenixPath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obdenix");

        /// <summary>Packages, previews, logs and settings.</summary>
        public static readonly string ObdenixLocalStatePath = Path.Combine(ObdenixPath, "LocalState");

        /// <summary>Files that may be deleted at any time.</summary>
        public static readonly string ObdenixLocalCachePath = Path.Combine(ObdenixPath, "LocalCache");

        public static readonly string ObdenixLocalCertificatesFolder = Path.Combine(ObdenixLocalStatePath, "Certificates");

        /// <summary>The browser engine's cache; a file named ClearCache in it asks for it to be emptied.</summary>
        public static readonly string CefCachePath = Path.Combine(ObdenixLocalCachePath, "CefCache");

        public static readonly string EnvironmentsPath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obdenix", "Environments");

        /// <summary>The environment variables and parameters, shared with the management service.</summary>
        public static readonly string EnvironmentsJsonFilePath = Path.Combine(EnvironmentsPath, "RuntimeWpf.json");
    }
}
