/*
 * Holds one public static array of five property names for other code to look up by name.
 */
namespace Obdenix.HUB.BoxConnection.Shared.Core
{
    public static class RuntimeConstants
    {
        public static string[] IgnoredPropertyNames = new string[] { "Count", "MaxLogCount", "MinimumLogLevel", "AdminPassword", "DaysToKeepLogFiles" };
    }
}
