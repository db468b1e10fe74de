/*
 * Selects which days of logs to include: today, yesterday or all.
 */
namespace Obdenix.HUB.BoxConnection.Shared.Models.BoxLogging
{
    public enum ELogPeriod
    {
        Today,
        Yesterday,
        All
    }
}
