using System;
using System.Collections.Generic;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class User
    {
        /// <summary>
        /// Every collection starts empty so a new user can be given related rows before the first
        /// save.
        /// </summary>
        public User()
        {
            Sessions = new HashSet<Session>();
            SharedConnections = new HashSet<SharedConnection>();
            SharedVariableLists = new HashSet<SharedVariableList>();
            UserGroupUsers = new HashSet<UserGroupUser>();
            UserGroups = new HashSet<UserGroup>();
            UserPreferences = new HashSet<UserPreference>();
            BoxTrustRequests = new HashSet<BoxTrustRequest>();
            UserBoxGroupPreferences = new HashSet<UserBoxGroupPreference>();
            HubFlowTriggerUserPreferences = new HashSet<HubFlowTriggerUserPreference>();
            ObdenixLinkUserTokens = new HashSet<ObdenixLinkUserToken>();
        }

        public int UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// The login name. DomainUserName holds a separate domain login name.
        /// </summary>
        public string UserName { get; set; }
        public string DomainUserName { get; set; }

        /// <summary>
        /// Whether this user is licensed to use ObdenixLink. This is required to get a token,
        /// but on top of that, the user can be removed from their PBL user group, in which case they can log in but won't see PBL projects or instances.
        /// </summary>
        public bool IsObdenixLinkUserLicensed { get; set; }

        /// <summary>
        /// When the user first got a ObdenixLink license (for pricing). This is not reset if IsObdenixLinkUserLicensed is set to false and back to true.
        /// </summary>
        public DateTime? ObdenixLinkUserLicensedAt { get; set; }

        public virtual ICollection<Session> Sessions { get; set; }
        public virtual ICollection<SharedConnection> SharedConnections { get; set; }
        public virtual ICollection<SharedVariableList> SharedVariableLists { get; set; }
        public virtual ICollection<UserGroupUser> UserGroupUsers { get; set; }
        /// <summary>
        /// Groups the user owns, reached through UserGroup.OwnerUserId. Membership is held in
        /// UserGroupUsers.
        /// </summary>
        public virtual ICollection<UserGroup> UserGroups { get; set; }
        public virtual ICollection<UserPreference> UserPreferences { get; set; }
        public virtual ICollection<BoxTrustRequest> BoxTrustRequests { get; set; }
        public virtual ICollection<UserBoxGroupPreference> UserBoxGroupPreferences { get; set; }
        public virtual ICollection<HubFlowTriggerUserPreference> HubFlowTriggerUserPreferences { get; set; }
        public virtual ICollection<ObdenixLinkUserToken> ObdenixLinkUserTokens { get; set; }
    }
}
