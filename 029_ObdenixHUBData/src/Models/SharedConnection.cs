/*
 * Describes a named shared connection of a given type whose properties are kept as JSON text, with
 * an optional owning user and the user groups it is linked to.
 */
using System.Collections.Generic;
using Obdenix.HUB.Data.Common.Attributes;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class SharedConnection
    {
        /// <summary>
        /// The group link collection starts empty, so it is not null on a new connection.
        /// </summary>
        public SharedConnection()
        {
            UserGroupSharedConnections = new HashSet<UserGroupSharedConnection>();
        }

        public int SharedConnectionId { get; set; }
        public string Name { get; set; }
        public int SharedConnectionTypeId { get; set; }
        /// <summary>
        /// Carries the Encrypted attribute, as do the refresh token and box password fields in
        /// these models.
        /// </summary>
        [Encrypted]
        public string PropertiesJson { get; set; }
        public string Identifier { get; set; }
        public int? OwnerUserId { get; set; }

        public virtual User OwnerUser { get; set; }
        public virtual SharedConnectionType SharedConnectionType { get; set; }
        public virtual ICollection<UserGroupSharedConnection> UserGroupSharedConnections { get; set; }
    }
}
