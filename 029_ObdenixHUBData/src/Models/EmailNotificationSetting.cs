/*
 * Holds an email address for a user group with an enabled flag and collects the email
 * notifications tied to it; the constructor gives a new instance an empty set.
 */
#pragma warning disable CS8632
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Obdenix.HUB.Data.Models;

public class EmailNotificationSetting
{
    public EmailNotificationSetting()
    {
        EmailNotifications = new HashSet<EmailNotification>();
    }

    public int EmailNotificationSettingId { get; set; }

    public string EmailAddress { get; set; } = null!;

    public int UserGroupId { get; set; }

    public bool IsEnabled { get; set; }
    public virtual UserGroup UserGroup { get; set; } = null!;
    public virtual ICollection<EmailNotification> EmailNotifications { get; set; }
}
