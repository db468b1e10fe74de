/*
 * Holds a notification for a user group, with a priority, the box name, request URL and device id
 * it concerns, solved and deleted flags, a GUID and linked email notification records.
 */
using System;
using System.Collections.Generic;

namespace Obdenix.HUB.Data.Models
{
    public partial class Notification
    {
        /// <summary>
        /// The email collection starts empty, so it is not null on a new instance.
        /// </summary>
        public Notification()
        {
            EmailNotifications = new HashSet<EmailNotification>();
        }

        public int NotificationId { get; set; }
        public string Description { get; set; }
        public int Priority { get; set; }
        public string BoxName { get; set; }
        public string BoxRequestUrl { get; set; }
        public string BoxDeviceId { get; set; }
        public int UserGroupId { get; set; }
        public bool Solved { get; set; }
        public DateTime CreateTime { get; set; }
        public Guid NotificationGuid { get; set; }
        public bool IsDeleted { get; set; }

        public virtual UserGroup UserGroup { get; set; }
        public virtual ICollection<EmailNotification> EmailNotifications { get; set; }
    }
}
