/*
 * Links a user group to a box within a box group, with a username, a password marked Encrypted, an
 * optional Windows admin flag and a box permission.
 */
using Obdenix.HUB.Data.Common.Attributes;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class UserGroupBox
    {
        public int UserGroupBoxId { get; set; }
        public int UserGroupId { get; set; }
        public int BoxId { get; set; }
        public int BoxGroupId { get; set; }
        public string Username { get; set; }
        [Encrypted]
        public string Password { get; set; }
        public bool? IsWindowsAdminUser { get; set; }

        public virtual BoxPermission BoxPermission { get; set; }
        public virtual Box Box { get; set; }
        public virtual BoxGroup BoxGroup { get; set; }
        public virtual UserGroup UserGroup { get; set; }
    }
}
