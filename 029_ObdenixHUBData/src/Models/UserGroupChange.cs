/*
 * Records a change note for a user group, with flags for showing the description and for having
 * been viewed.
 */
#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class UserGroupChange
    {
        public int Id { get; set; }
        public int UserGroupId { get; set; }
        public string Description { get; set; }
        public bool ShowDescription { get; set; }
        public bool Viewed { get; set; }
    }
}
