/*
 * Startup states, numbered 0 to 4 in declared order.
 */
namespace Obdenix.HUB.Flows.Common.PipeCommunication.DTO;

public enum StartupState
{
    Starting,
    Halted,
    Started,
    Warning,
    Error
}
