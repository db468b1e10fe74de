/*
 * Debug is declared last, so numerically it ranks above Critical.
 */
namespace Obdenix.HUB.Web.Common.Logging.Enums;

public enum LogLevel
{
    Verbose,
    Info,
    Warning,
    Error,
    Critical,
    Debug
}
