/*
 * Describes a HubFlow project with its active flag and update and activation times, the HubFlows
 * it contains, and the user groups linked to it through UserGroupHubFlowProject rows.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class HubFlowProject
    {
        /// <summary>
        /// Both collections start as empty sets, so code can add to them on a new project without a
        /// null check.
        /// </summary>
        public HubFlowProject()
        {
            HubFlows = new HashSet<HubFlow>();
            UserGroupHubFlowProjects = new HashSet<UserGroupHubFlowProject>();
        }

        public int HubFlowProjectId { get; set; }
        public string ApplicationId { get; set; }
        public string DisplayName { get; set; }
        public bool IsActive { get; set; }
        public int? LastUpdatedByUserGroupId { get; set; }
        public DateTime LastUpdated { get; set; }
        public DateTime? LastActivated { get; set; }

        public virtual UserGroup LastUpdatedByUserGroup { get; set; }
        public virtual ICollection<HubFlow> HubFlows { get; set; }
        public virtual ICollection<UserGroupHubFlowProject> UserGroupHubFlowProjects { get; set; }
    }
}
