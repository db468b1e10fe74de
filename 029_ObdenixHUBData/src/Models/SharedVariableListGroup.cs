/*
 * Defines a named group under one user group and holds the UserGroupSharedVariableList links
 * assigned to it.
 */
using System.Collections.Generic;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class SharedVariableListGroup
    {
        /// <summary>
        /// The link collection starts empty, so it is not null on a new group.
        /// </summary>
        public SharedVariableListGroup()
        {
            UserGroupSharedVariableLists = new HashSet<UserGroupSharedVariableList>();
        }
        
        public int SharedVariableListGroupId { get; set; }
        public int UserGroupId { get; set; }
        public string Name { get; set; }
        
        public virtual UserGroup UserGroup { get; set; }
        public virtual ICollection<UserGroupSharedVariableList> UserGroupSharedVariableLists { get; set; }
    }
}
