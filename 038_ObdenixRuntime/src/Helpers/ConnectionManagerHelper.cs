using Obdenix.Runtime.ConnectionManager;
using System;
using System.Globalization;
using System.Linq;
using System.Security.Principal;

namespace Obdenix.Runtime.Helpers;

/// <summary>
/// Builds display names and IDs for connections and looks up URL connections by host.
/// </summary>
internal static class ConnectionManagerHelper
{
    /// <summary>
    /// Prefixes the given name with the current date and time.
    /// </summary>
    /// <param name="baseName">Base name.</param>
    /// <returns>Date and time carrying name.</returns>
    public static string CreateNameFromString(string baseName)
    {
        string dt;
        try
        {
            // The invariant culture keeps the separators fixed. Example: "Main" becomes "Main
            // (2024-01-31 - 14:05:09)".
            dt = DateTime.Now.ToString("yyyy-MM-dd - HH:mm:ss", CultureInfo.InvariantCulture);
        }
        catch
        {
            dt = "-";
        }

        return baseName + " (" + dt + ")";
    }

    /// <summary>
    /// Creates a unique ID from the given string.
    /// The ID is created using the machine name and the current system date and time (including milliseconds).
    /// </summary>
    /// <param name="baseId">The string name to use.</param>
    /// <returns>The unique ID.</returns>
    public static string CreateUniqueIdFromString(string? baseId)
    {
        // A null base is treated as empty, so the ID then comes only from the machine name and the
        // time.
        if (baseId == null)
        {
            baseId = string.Empty;
        }

        var machine = string.Empty;
        var dt = string.Empty;
        try
        {
            machine = Environment.MachineName ?? WindowsIdentity.GetCurrent().Name;
            // Millisecond precision: two calls within the same millisecond with the same base and
            // machine give the same hash.
            dt = DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture);
        }
        catch (Exception ex)
        {
            Common.Logging.Log.Error(ex);
        }

        // If the try failed, machine or time may stay empty, and the hash is built from whatever
        // was set.
        return CryptoHelper.Sha1Hash(baseId + machine + dt);
    }

    /// <summary>
    /// Returns the UrlConnection for the given host or null, if the given host cannot be mapped to
    /// a URLConnection.
    /// </summary>
    /// <param name="host">Host to find matching URLConnection for.</param>
    /// <returns>URLConnection matching the host or null if not found.</returns>
    public static UrlResourceConnection? GetUrlConnectionByHost(string host)
    {
        if (string.IsNullOrEmpty(host))
        {
            return null;
        }

        // Host comparison is case-sensitive, and the first matching connection wins.
        return RuntimePage.Current.ViewerEngine.Obdenix.ConnectionCollection
                          .FirstOrDefault(c => c is UrlResourceConnection connection
                                               && connection.Host.Equals(host, StringComparison.InvariantCulture))
               as UrlResourceConnection;
    }
}
