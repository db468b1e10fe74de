/*
 * String identifiers for the two uninstall components declared here.
 */
namespace Obdenix.HUB.Setup.Shared
{
    public static class UninstallComponentIds
    {
        public const string HubData = "hub-data";
        public const string HubDatabaseUser = "hub-db-user";
    }
}
