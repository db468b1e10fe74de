/*
 * Models a named group of boxes belonging to one user group, with a default flag, a single
 * optional scheduled update, uptime schedule and application, and collections of boxes, update
 * history, user preferences and scheduled app uploads.
 */
#pragma warning disable CS8632
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Obdenix.HUB.Data.Models;

public class BoxGroup
{
    /// <summary>
    /// The constructor creates three of the four collections; BoxScheduledAppUploads stays null on
    /// a new instance until it is set or loaded.
    /// </summary>
    public BoxGroup()
    {
        UserGroupBoxes = new HashSet<UserGroupBox>();
        BoxUpdateHistory = new HashSet<BoxGroupUpdateHistoryEntry>();
        UserBoxGroupPreferences = new HashSet<UserBoxGroupPreference>();
    }

    public int BoxGroupId { get; set; }
    public string Name { get; set; }

    public int UserGroupId { get; set; }

    public bool IsDefault { get; set; }
    public virtual UserGroup UserGroup { get; set; }

    public virtual BoxGroupScheduledUpdate? ScheduledUpdate { get; set; }

    public virtual BoxGroupUptimeSchedule? UptimeSchedule { get; set; }

    public virtual BoxGroupApplication? BoxGroupApplication { get; set; }

    public virtual ICollection<UserGroupBox> UserGroupBoxes { get; set; }

    public virtual ICollection<BoxGroupUpdateHistoryEntry> BoxUpdateHistory { get; set; }
    public virtual ICollection<UserBoxGroupPreference> UserBoxGroupPreferences { get; set; }

    public virtual ICollection<BoxScheduledAppUpload> BoxScheduledAppUploads { get; set; }
}
