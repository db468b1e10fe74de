namespace Obdenix.HUB.Data.Models
{
    /// <summary>
    /// UserGroupUser
    /// </summary>
    public class UserGroupUser
    {
        /// <summary>
        /// Primary key of the UserGroupUser
        /// </summary>
        public int UserGroupUserId { get; set; }

        /// <summary>
        /// Id of the group
        /// </summary>
        public int UserGroupId { get; set; }

        /// <summary>
        /// Id of the user
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Get or sets the user
        /// </summary>
        public virtual User User { get; set; }

        /// <summary>
        /// Get or sets the user group
        /// </summary>
        public virtual UserGroup UserGroup { get; set; }
    }
}
