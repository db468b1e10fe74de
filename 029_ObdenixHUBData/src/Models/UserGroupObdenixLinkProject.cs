namespace Obdenix.HUB.Data.Models
{
    /// <summary>
    /// Represents mapping between user groups and obdenix link projects
    /// </summary>
    public class UserGroupObdenixLinkProject
    {
        /// <summary>
        /// Primary key
        /// </summary>
        public int UserGroupObdenixLinkProjectId { get; set; }

        /// <summary>
        /// User group id
        /// </summary>
        public int UserGroupId { get; set; }

        /// <summary>
        /// Obdenix link project id
        /// </summary>
        public int ObdenixLinkProjectId { get; set; }

        /// <summary>
        /// Linked obdenix link project
        /// </summary>
        public virtual ObdenixLinkProject ObdenixLinkProject { get; set; }

        /// <summary>
        /// Linked usergroup
        /// </summary>
        public virtual UserGroup UserGroup { get; set; }
    }
}
