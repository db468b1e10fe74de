/*
 * Selects logs from today, yesterday, or every period.
 */
namespace Obdenix.HUB.Web.Common.Logging.Enums;
public enum LogPeriod
{
    Today,
    Yesterday,
    All
}
