/*
 * Stores one state string for a box under a long id; a box can own many.
 */
#pragma warning disable CS8632
using System.ComponentModel.DataAnnotations.Schema;

namespace Obdenix.HUB.Data.Models;

public class BoxState
{
    public long Id { get; set; }

    public int BoxId { get; set; }

    public string? State { get; set; }

    public virtual Box Box { get; set; }
}
