using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Obdenix.WebServer;

/// <summary>
/// Resolves keys against the embedded Strings resource, always with the invariant culture.
/// </summary>
internal static class Messages
{
    private static ResourceManager ResourceManager { get; } = new ResourceManager("Obdenix.WebServer.Strings", Assembly.GetExecutingAssembly());

    public static string Get(string key)
    {
        try
        {
            return ResourceManager.GetString(key, CultureInfo.InvariantCulture) ?? key;
        }
        catch
        {
            return key ?? "?";
        }
    }
}
