/*
 * Defines the names of the global events a script can react to and maps each name to an icon key
 * and a display text for the designer. Both static lookups switch on the same constants, so a new
 * event needs a case in each, or it gets the generic icon and text. CloneOverride supplies an
 * empty instance of this concrete type, and the inherited clone methods copy the script properties
 * into it.
 */
namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Stores all relevant information about a global event script.
    /// </summary>
    public class GlobalEventScriptInfo : EventScriptInfo
    {
        #region Public constants and variables
        /// <summary>
        /// These string values are what both switches match on, so callers must pass exactly these
        /// values; the DTMF constant, for example, matches "VoIPSignalReceived".
        /// </summary>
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
        public const string CallDtmfSignalReceivedEventName = "VoIPSignalReceived";

        #endregion Public constants and variables

        #region Private methods

        /// <summary>
        /// Clones the overrided inherited properties.
        /// </summary>
        protected override object CloneOverride()
        {
            // Returning this type keeps the clone a GlobalEventScriptInfo; Name, Script, Blocks
            // and the package explorer item are copied later by the inherited CloneProperties.
            return new GlobalEventScriptInfo();
        }
        #endregion

        #region public static methods
        /// <summary>
        /// Gets the correct icon of the respective global event 
        /// </summary>
        public static string GetIconOfGlobalEvent(string globalEventName)
        {
            // Matching is exact and case-sensitive, so "swipedup", null or an unknown name all
            // fall through to the default "pb_icon_web" icon.
            switch (globalEventName)
            {
                case SwipedUpEventName:
                    return "pb_icon_chevron_up";
                case SwipedDownEventName:
                    return "pb_icon_chevron_down";
                case SwipedLeftEventName:
                    return "pb_icon_chevron_left";
                case SwipedRightEventName:
                    return "pb_icon_chevron_right";
                case KeyPressedEventName:
                    return "pb_icon_keyboard_enter";
                case KeyInputEventName:
                    return "pb_icon_keyboard_a";
                case ScreenClickedEventName:
                    return "pb_icon_finger";
                // The two failure events share the warning icon, and the four call events below
                // share the phone icon.
                case ScriptErrorEventName:
                    return "pb_icon_warning";
                case DataSourceUpdateFailedEventName:
                    return "pb_icon_warning";
                case CallIncomingEventName:
                    return "pb_icon_phone";
                case CallStartedEventName:
                    return "pb_icon_phone";
                case CallEndedEventName:
                    return "pb_icon_phone";
                case CallDtmfSignalReceivedEventName:
                    return "pb_icon_phone";
                default:  
                    return "pb_icon_web";
            }
        }

        /// <summary>
        /// Returns the correct ressource value for the displayed global event
        /// </summary>
        public static string GetGlobalEventResourceValue(string globalEventName)
        {
            // Same exact, case-sensitive matching as the icon lookup; null or an unknown name
            // returns the general global event resource text.
            switch (globalEventName)
            {
                case SwipedUpEventName:
                    return ResourcesHelper.GetValue("MainWindow_SwipedUp");
                case SwipedDownEventName:
                    return ResourcesHelper.GetValue("MainWindow_SwipedDown");
                case SwipedLeftEventName:
                    return ResourcesHelper.GetValue("MainWindow_SwipedLeft");
                case SwipedRightEventName:
                    return ResourcesHelper.GetValue("MainWindow_SwipedRight");
                case KeyPressedEventName:
                    return ResourcesHelper.GetValue("MainWindow_KeyPressed");
                case KeyInputEventName:
                    return ResourcesHelper.GetValue("MainWindow_KeyInput");
                case ScreenClickedEventName:
                    return ResourcesHelper.GetValue("MainWindow_ScreenClicked");
                case ScriptErrorEventName:
                    return ResourcesHelper.GetValue("MainWindow_ScriptError");
                case DataSourceUpdateFailedEventName:
                    return ResourcesHelper.GetValue("MainWindow_UpdateOfDataSourceFailed");
                // The four call events return fixed English strings rather than resource lookups,
                // so their text is the same whatever resources are loaded.
                case CallIncomingEventName:
                    return "Call incoming";
                case CallStartedEventName:
                    return "Call started";
                case CallEndedEventName:
                    return "Call ended";
                case CallDtmfSignalReceivedEventName:
                    return "Dialing signal received";
                default:
                    return ResourcesHelper.GetValue("_General_GlobalEvent");
            }
        }
        #endregion
    }
}
