/*
 * Remembers, for one user and one box group, whether that group is shown expanded.
 */
#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class UserBoxGroupPreference
    {
        public int UserBoxGroupPreferenceId { get; set; }

        public int UserId { get; set; }
        public int BoxGroupId { get; set; }
        public bool GroupExpanded { get; set; }

        public virtual User User { get; set; }
        public virtual BoxGroup BoxGroup { get; set; }
    }
}
