/*
 * Join row linking one user group to one HubFlow project; it appears in both sides'
 * UserGroupHubFlowProjects collections.
 */
#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class UserGroupHubFlowProject
    {
        public int UserGroupHubFlowProjectId { get; set; }
        public int UserGroupId { get; set; }
        public int HubFlowProjectId { get; set; }

        public virtual HubFlowProject HubFlowProject { get; set; }
        public virtual UserGroup UserGroup { get; set; }
    }
}
