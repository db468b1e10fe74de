#nullable disable

namespace Obdenix.HUB.Data.Models
{
    /// <summary>
    /// Tracks the last used trigger function and parameters for each user per HubFlow.
    /// This allows showing the update dialog pre-filled with the user's last configuration instead of defaulting to "Update all".
    /// </summary>
    public partial class HubFlowTriggerUserPreference
    {
        /// <summary>
        /// Each row ties one user to the last trigger choice they made for one flow.
        /// </summary>
        public int HubFlowTriggerUserPreferenceId { get; set; }
        /// <summary>
        /// Together with HubFlowId this picks the user's single remembered trigger configuration.
        /// </summary>
        public int UserId { get; set; }
        
        /// <summary>
        /// The HubFlow.ID from the Obdenix HubFlow runtime database (not the HubFlow.HubFlowId from the Hub service database).
        /// This is the authoritative key used to target runtime triggers.
        /// </summary>
        public int HubFlowId { get; set; }
        
        /// <summary>
        /// The name of the trigger function that was used (e.g., "refresh_and_clear_cache").
        /// </summary>
        public string LastUsedTriggerFunctionName { get; set; }
        
        /// <summary>
        /// JSON serialized parameters used with the trigger (e.g., {"RefreshAllOutputs": false, "ClearAllCaches": true}).
        /// </summary>
        public string LastUsedParameters { get; set; }

        public virtual User User { get; set; }
        /// <summary>
        /// This navigation uses the same key value as HubFlowId above, so the
        /// runtime-versus-service id distinction described there applies to it too.
        /// </summary>
        public virtual HubFlow HubFlow { get; set; }
    }
}
