/*
 * Holds the names of the global runtime events as string constants, so code that raises these
 * events and code that matches them share one spelling.
 */
namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents the text of global internal events.
    /// </summary>
    public class RuntimeEvent
    {
        public const string SwipedUpEventName = "SwipedUp";
        public const string SwipedDownEventName = "SwipedDown";
        public const string SwipedLeftEventName = "SwipedLeft";
        public const string SwipedRightEventName = "SwipedRight";
        public const string KeyPressedEventName = "KeyPressed";
        public const string KeyInputEventName = "KeyInput";
        public const string ScreenClickedEventName = "ScreenClicked";
        public const string ScriptErrorEventName = "ScriptError";
        public const string DataSourceUpdateFailedEventName = "DataSourceUpdateFailed";
        public const string CallIncomingEventName = "CallIncoming";
        public const string CallStartedEventName = "CallStarted";
        public const string CallEndedEventName = "CallEnded";
        /// <summary>
        /// The value differs from the constant's name, so handlers must match the text
        /// "VoIPSignalReceived".
        /// </summary>
        public const string CallDtmfSignalReceivedEventName = "VoIPSignalReceived";
    }
}
