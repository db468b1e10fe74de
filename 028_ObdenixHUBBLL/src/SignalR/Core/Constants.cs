/*
 * Client method names for SignalR live updates of lists, variables, boxes, the box overview, flow
 * projects, flow steps and logs, finished operations and web runtime state. Each string must match
 * a handler name the client registers, since SignalR dispatches by that name.
 */
namespace Obdenix.HUB.BLL.SignalR.Core
{
    public static class Constants
    {
        public const string ClientMethodNameListUpdated = "ListUpdated";
        public const string ClientMethodNameVariableUpdated = "VariableUpdated";
        public const string ClientMethodNameBoxUpdated = "BoxUpdated";
        public const string ClientMethodNameBoxOverviewUpdated = "BoxOverviewUpdated";
        public const string ClientMethodNameFlowProjectsUpdated = "FlowProjectsUpdated";
        public const string ClientMethodNameFlowStepStateUpdated = "FlowStepStateUpdated";
        public const string ClientMethodNameFlowLogUpdated = "FlowLogUpdated";
        public const string ClientMethodNameOperationCompleted = "OperationCompleted";
    public const string ClientMethodNameWebRuntimeStateUpdated = "WebRuntimeStateUpdated";
    }
}
