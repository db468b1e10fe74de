/*
 * Stores one scheduled update time for a box group, as a DateTime property named DateTime, linked
 * through BoxGroupId.
 */
#pragma warning disable CS8632
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Obdenix.HUB.Data.Models;

public class BoxGroupScheduledUpdate
{
    public int BoxGroupScheduledUpdateId { get; set; }

    public int BoxGroupId { get; set; }

    public DateTime DateTime { get; set; }

    public virtual BoxGroup? BoxGroup { get; set; }
}
