/*
 * Holds a reference to one user group, listed in that group's TestSyncUserGroups collection.
 */
#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class TestSyncUserGroup
    {
        public int TestSyncUserGroupId { get; set; }
        public int UserGroupId { get; set; }

        public virtual UserGroup UserGroup { get; set; }
    }
}
