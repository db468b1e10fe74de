/*
 * Kinds of entity a SignalR live update concerns, fixed from List 0 to WebRuntimes 8.
 */
namespace Obdenix.HUB.BLL.SignalR.Core
{
    public enum SignalrEntityEnum
    {
        List = 0,
        Alert = 1,
        Variable = 2,
        Box = 3,
        BoxPrivileged = 4,
        BoxSystemInformation = 5,
        BoxesOverview = 6,
        FlowProjects = 7,
        WebRuntimes = 8,
    }
}
