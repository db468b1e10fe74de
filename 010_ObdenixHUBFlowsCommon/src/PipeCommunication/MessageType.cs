/*
 * String constants that name message types. Each value equals its own field name, so both sides of
 * the pipe can match on the same literal. Only the strings matter here: renaming a value breaks
 * any peer that still sends or checks the old string.
 */
namespace Obdenix.HUB.Flows.Common.PipeCommunication
{
    public static class MessageType
    {
        public const string PingData = "PingData";
        public const string ContinuousActivePing = "ContinuousActivePing";
        public const string Shutdown = "Shutdown";
        public const string StartFlow = "StartFlow";
        public const string StartFlowWithTrigger = "StartFlowWithTrigger";
        public const string DeleteLogFiles = "DeleteLogFiles";
        public const string GetFlowStepStates = "GetFlowStepStates";
		public const string SetMqttState = "SetMqttState";
		public const string SetMqttBrokerPort = "SetMqttBrokerPort";
		public const string Authenticate = "Authenticate";
        public const string FlowStepStateChanged = "FlowStepStateChanged";
        public const string FlowLogUpdated = "FlowLogUpdated";
        public const string SetFlowUpdateFlag = "SetFlowUpdateFlag";
    }
}
