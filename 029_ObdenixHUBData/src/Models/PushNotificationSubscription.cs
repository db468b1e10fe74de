/*
 * Stores a user's push notification subscription within a user group: the endpoint with its Key
 * and Auth values, a fallback email address, the creation time and a nullable Failed timestamp.
 */
using System;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class PushNotificationSubscription
    {
        public int PushNotificationSubscriptionID { get; set; }
        public int UserId { get; set; }
        public int UserGroupId { get; set; }
        public string FallbackEmail { get; set; }
        public string Endpoint { get; set; }
        public string Key { get; set; }
        public string Auth { get; set; }
        public DateTime? Failed { get; set; }
        public DateTime CreatedAt { get; set; }
        public virtual UserGroup UserGroup { get; set; }
        public virtual User User { get; set; }
    }
}
