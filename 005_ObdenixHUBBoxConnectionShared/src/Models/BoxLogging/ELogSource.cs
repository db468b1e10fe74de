/*
 * Selects a log origin; All is zero and so is the default value.
 */
namespace Obdenix.HUB.BoxConnection.Shared.Models.BoxLogging
{
    public enum ELogSource
    {
        All,
        ManagementServer,
        WebServer,
        Runtime
    }
}
