/*
 * Holds cache key strings; UserPreferences has a {0} placeholder for string formatting.
 */
namespace Obdenix.HUB.Data.Common.Cache
{
    public class AsyncCacheKeys
    {
        public static string UserPreferences = "UserPreferences{0}";
        
        public static string BoxScreenshots = "BoxScreenshots";
    }
}
