/*
 * Logs a box's state string together with the date it was recorded, keyed by a long id.
 */
#pragma warning disable CS8632
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Obdenix.HUB.Data.Models;

public class BoxStateLog
{
    public long Id { get; set; }

    public int BoxId { get; set; }

    public string? BoxState { get; set; }

    public DateTime LogDate { get; set; }

    public virtual Box Box { get; set; }
}
