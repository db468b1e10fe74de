/*
 * Resolved is an alias of Recovered and shares its numeric value.
 */
namespace Obdenix.HUB.Web.Common.Hosting;

public enum StartupFailureOutcome
{
    Served,
    Recovered,
    CouldNotServe,
    Stopped,
    Resolved = Recovered
}
