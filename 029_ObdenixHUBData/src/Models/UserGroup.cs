/*
 * Describes a user group, to which many other models here attach: boxes and box groups, shared
 * connections and variable lists, users, email notification settings, API keys, access rights,
 * HubFlow and ObdenixLink projects, and MQTT variables. Many links run through join entities such
 * as UserGroupBox, UserGroupUser and UserGroupHubFlowProject, while the LastUpdated collections
 * are the inverse side of each project's LastUpdatedByUserGroup reference.
 */
using System.Collections.Generic;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class UserGroup
    {
        /// <summary>
        /// Creates 15 of the 18 collections as empty sets; MqttVariables, BoxUpdateHistory and
        /// FileManagementAccessRights are left null here, so code that adds to them on a new group
        /// must assign them first.
        /// </summary>
        public UserGroup()
        {
            BoxGroups = new HashSet<BoxGroup>();
            UserGroupBoxes = new HashSet<UserGroupBox>();
            UserGroupSharedConnections = new HashSet<UserGroupSharedConnection>();
            UserGroupSharedVariableLists = new HashSet<UserGroupSharedVariableList>();
            UserGroupUsers = new HashSet<UserGroupUser>();
            EmailNotificationSettings = new HashSet<EmailNotificationSetting>();
            ApiKeys = new HashSet<ApiKey>();
            UserGroupChanges = new HashSet<UserGroupChange>();
            UserGroupAccessRights = new HashSet<UserGroupAccessRight>();
            TestSyncUserGroups = new HashSet<TestSyncUserGroup>();
            UserGroupHubFlowProjects = new HashSet<UserGroupHubFlowProject>();
            LastUpdatedHubFlowProjects = new HashSet<HubFlowProject>();
            UserGroupObdenixLinkProjects = new HashSet<UserGroupObdenixLinkProject>();
            LastUpdatedObdenixLinkProjects = new HashSet<ObdenixLinkProject>();
            SharedVariableListGroups = new HashSet<SharedVariableListGroup>();
        }

        public int UserGroupId { get; set; }
        public string Name { get; set; }
        public string Key { get; set; }
        
        /// <summary>
        /// Nullable, so a group need not have an owning user.
        /// </summary>
        public int? OwnerUserId { get; set; }

        public virtual User OwnerUser { get; set; }
        
        public virtual ICollection<BoxGroup> BoxGroups { get; set; }
        public virtual ICollection<UserGroupBox> UserGroupBoxes { get; set; }
        public virtual ICollection<UserGroupSharedConnection> UserGroupSharedConnections { get; set; }
        public virtual ICollection<UserGroupSharedVariableList> UserGroupSharedVariableLists { get; set; }
        public virtual ICollection<UserGroupUser> UserGroupUsers { get; set; }
        public virtual ICollection<EmailNotificationSetting> EmailNotificationSettings { get; set; }
        /// <summary>
        /// Left null by the constructor, unlike the collections around it.
        /// </summary>
        public virtual ICollection<MqttVariable> MqttVariables { get; set; }
        public virtual ICollection<ApiKey> ApiKeys { get; set; }
        public virtual ICollection<UserGroupChange> UserGroupChanges { get; set; }
        public virtual ICollection<UserGroupAccessRight> UserGroupAccessRights { get; set; }
        public virtual ICollection<TestSyncUserGroup> TestSyncUserGroups { get; set; }

        /// <summary>
        /// Also left null by the constructor.
        /// </summary>
        public virtual ICollection<BoxGroupUpdateHistoryEntry> BoxUpdateHistory { get; set; }
        
        public virtual ICollection<FileManagementUserGroupAccessRight> FileManagementAccessRights { get; set; }

        public virtual ICollection<UserGroupHubFlowProject> UserGroupHubFlowProjects { get; set; }
        /// <summary>
        /// Inverse side of HubFlowProject.LastUpdatedByUserGroup, holding the projects whose last
        /// change is recorded against this group.
        /// </summary>
        public virtual ICollection<HubFlowProject> LastUpdatedHubFlowProjects { get; set; }

        /// <summary>
        /// Join rows linking this group to ObdenixLink projects.
        /// </summary>
        public virtual ICollection<UserGroupObdenixLinkProject> UserGroupObdenixLinkProjects { get; set; }
        /// <summary>
        /// Projects this group last changed, the inverse of
        /// ObdenixLinkProject.LastUpdatedByUserGroup.
        /// </summary>
        public virtual ICollection<ObdenixLinkProject> LastUpdatedObdenixLinkProjects { get; set; }
        public virtual ICollection<SharedVariableListGroup> SharedVariableListGroups { get; set; }
    }
}
