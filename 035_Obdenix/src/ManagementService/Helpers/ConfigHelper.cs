using System.Collections.Generic;
using System.IO;

namespace Obdenix.ManagementService.Helpers;

/// <summary>
/// Reads the key=value lines of the Setup.config the setup writes in the LocalState folder.
/// </summary>
public static class ConfigHelper
{
    internal static string ConfigFilePath { get; set; } = StringConstants.ObdenixUserLocalStateDir + "Setup.config";

    /// <summary>
    /// The value of the first line "key=value" with the key, ignoring case; null when the file or
    /// the key is missing.
    /// </summary>
    public static string GetConfigValue(string key)
    {
        if (!File.Exists(ConfigFilePath))
        {
            return null;
        }

        foreach (var line in File.ReadAllLines(ConfigFilePath))
        {
            var separator = line.IndexOf('=');
            if (separator > 0 && string.Equals(line.Substring(0, separator).Trim(), key, System.StringComparison.OrdinalIgnoreCase))
            {
                return line.Substring(separator + 1).Trim();
            }
        }

        return null;
    }
}
