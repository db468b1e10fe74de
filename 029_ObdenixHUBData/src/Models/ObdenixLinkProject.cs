/*
 * Describes an ObdenixLink project: its application id and display name, an optional source file
 * in file management, the group that last changed it, a thumbnail image, the groups linked to it
 * and its instances.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class ObdenixLinkProject
    {
        /// <summary>
        /// Both collections start as empty sets.
        /// </summary>
        public ObdenixLinkProject()
        {
            UserGroupObdenixLinkProjects = new HashSet<UserGroupObdenixLinkProject>();
            ObdenixLinkInstances = new HashSet<ObdenixLinkInstance>();
        }

        public int ObdenixLinkProjectId { get; set; }
        public string ApplicationId { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Nullable, so a project can exist with no source blob head linked.
        /// </summary>
        public long? SourceBlobHeadId { get; set; }
        public int? LastUpdatedByUserGroupId { get; set; }
        public DateTime LastUpdated { get; set; }
        /// <summary>
        /// Raw image bytes held in the row itself.
        /// </summary>
        public byte[] Thumbnail { get; set; }

        public virtual UserGroup LastUpdatedByUserGroup { get; set; }
        public virtual FileManagementBlobHead SourceBlobHead { get; set; }
        public virtual ICollection<UserGroupObdenixLinkProject> UserGroupObdenixLinkProjects { get; set; }
        public virtual ICollection<ObdenixLinkInstance> ObdenixLinkInstances { get; set; }
    }
}
