/*
 * Records the sending of one notification to one email notification setting, with the send result,
 * retry count, optional error message and creation time.
 */
#pragma warning disable CS8632
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Obdenix.HUB.Data.Models;

public class EmailNotification
{
    public int EmailNotificationId { get; set; }

    public int EmailNotificationSettingId { get; set; }

    public int NotificationId { get; set; }

    public bool SendResult { get; set; }

    public int SendRetries { get; set; }

    public string? SendErrorMessage { get; set; }

    public DateTime CreateTime { get; set; }

    /// <summary>
    /// The null! initializer only suppresses the nullable warning; both navigations are still null
    /// on a new instance until assigned or loaded.
    /// </summary>
    public virtual EmailNotificationSetting EmailNotificationSetting { get; set; } = null!;

    public virtual Notification Notification { get; set; } = null!;
}
