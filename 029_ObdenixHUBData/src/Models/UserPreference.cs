namespace Obdenix.HUB.Data.Models
{
    /// <summary>
    /// UserPreference
    /// </summary>
    public class UserPreference
    {
        /// <summary>
        /// Primary key of the UserPreference
        /// </summary>
        public int UserPreferenceId { get; set; }

        /// <summary>
        /// Id of the user
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Get or sets the name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Get or sets the value
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// The Description is just for information
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Get or sets the user
        /// </summary>
        public virtual User User { get; set; }
    }
}
