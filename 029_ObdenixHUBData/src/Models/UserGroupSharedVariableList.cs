namespace Obdenix.HUB.Data.Models
{
    /// <summary>
    /// Mapping between UserGroup and SharedVariableList
    /// </summary>
    public class UserGroupSharedVariableList
    {
        /// <summary>
        /// Get / Set primary key
        /// </summary>
        public int UserGroupSharedVariableListId { get; set; }

        /// <summary>
        /// Get / Set sharedvariablelist 
        /// </summary>
        public virtual SharedVariableList SharedVariableList { get; set; }

        /// <summary>
        /// Get / Set user group
        /// </summary>
        public virtual UserGroup UserGroup { get; set; }

        /// <summary>
        /// Get or set the id of the UserGroup
        /// </summary>
        public int UserGroupId { get; set; }

        /// <summary>
        /// Get or Set the id of the SharedVariableList
        /// </summary>
        public int SharedVariableListId { get; set; }

        /// <summary>
        /// Specifies whether the associated SharedVariableList has its own folder and in which one
        /// </summary>
        public int? SharedVariableListGroupId { get; set; }

        /// <summary>
        /// Get / Set shared variable list group
        /// </summary>
        public virtual SharedVariableListGroup SharedVariableListGroup { get; set; }

        /// <summary>
        /// UserGroupSharedVariableList permissions
        /// </summary>
        public virtual SharedVariableListPermissions Permissions { get; set;}
    }
}
