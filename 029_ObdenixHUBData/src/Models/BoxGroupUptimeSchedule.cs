/*
 * Holds a box group's start-up and shut-down times as two optional strings in public fields.
 */
#pragma warning disable CS8632
using System.ComponentModel.DataAnnotations.Schema;

namespace Obdenix.HUB.Data.Models;

public class BoxGroupUptimeSchedule
{
    public int BoxGroupUptimeScheduleId;
    public int BoxGroupId;

    public string? StartUpTimes;
    public string? ShutDownTimes;

    public virtual BoxGroup? BoxGroup { get; set; }
}
