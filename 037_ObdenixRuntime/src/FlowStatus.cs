/*
 * Tracks whether a flow is ready to run or is currently running.
 */
namespace Obdenix.Runtime
{
    public enum FlowStatus
    {
        ReadyToRun,
        Running
    }
}
