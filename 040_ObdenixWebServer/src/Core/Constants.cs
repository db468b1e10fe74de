using System.IO;

namespace Obdenix.WebServer.Core;

/// <summary>
/// Folders the web server reads and writes. On a box they lie under c:\ProgramData\Obdenix;
/// Program points them elsewhere when the "LocalStateDir" setting is given.
/// </summary>
public static class Constants
{
    /// <summary>
    /// Holds users.json, roles.json, the hub public keys and the WebServer folder; ends with a
    /// separator.
    /// </summary>
    public static string ObdenixUserLocalStateDir { get; set; } = @"c:\ProgramData\Obdenix\LocalState\";

    /// <summary>
    /// Holds the service certificate named after the host (HOSTNAME.pfx); ends with a separator.
    /// </summary>
    public static string ServiceCertificateDir => Path.Combine(ObdenixUserLocalStateDir, "Certificates") + Path.DirectorySeparatorChar;

    /// <summary>
    /// The settings file WebServer.config that the setup writes.
    /// </summary>
    public static string WebServerConfigurationFile => Path.Combine(ObdenixUserLocalStateDir, "WebServer", "WebServer.config");
}
