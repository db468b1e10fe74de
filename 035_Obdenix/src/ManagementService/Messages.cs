using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Obdenix.ManagementService;

/// <summary>
/// Resolves keys against the embedded Strings resource, always with the invariant culture.
/// </summary>
internal static class Messages
{
        private static ResourceManager ResourceManager { get; }

        static Messages()
    {
        ResourceManager = new ResourceManager(
            "Obdenix.ManagementService.Logic.Strings",
            Assembly.GetExecutingAssembly());
    }  
        
    
    public static string Get(string key)
    {
            try
            {
                return ResourceManager.GetString(key, CultureInfo.InvariantCulture)!;
            }
            catch 
            {
                // Falls back to the key so a lookup failure never hides the message; a missing key
                // without an exception yields null instead.
                return key ?? "?";                    
            }
    }

    public static string Get(string key, params object[] args)
    {
        return string.Format(CultureInfo.InvariantCulture, Get(key), args);
    }
}
