namespace Obdenix.HUB.Data.Models
{
    /// <summary>
    /// Mapping between UserGroup and SharedConnections
    /// </summary>
    public class UserGroupSharedConnection
    {
        /// <summary>
        /// Get / Set primary key
        /// </summary>
        public int UserGroupSharedConnectionId { get; set; }

        /// <summary>
        /// Get / Set user group id
        /// </summary>
        public int UserGroupId { get; set; }

        /// <summary>
        /// Get / Set shared connection id
        /// </summary>
        public int SharedConnectionId { get; set; }

        /// <summary>
        /// Get / Set shared connection
        /// </summary>
        public virtual SharedConnection SharedConnection { get; set; }

        /// <summary>
        /// Get / Set user group
        /// </summary>
        public virtual UserGroup UserGroup { get; set; }
    }
}
