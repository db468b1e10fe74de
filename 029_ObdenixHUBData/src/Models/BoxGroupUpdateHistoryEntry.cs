/*
 * Records one update attempt for a box group, carrying both the box group id and the user group
 * id, a message and a success flag.
 */
#pragma warning disable CS8632
using System.ComponentModel.DataAnnotations.Schema;

namespace Obdenix.HUB.Data.Models;

public class BoxGroupUpdateHistoryEntry
{
    public int BoxUpdateId { get; set; }

    public int BoxGroupId { get; set; }

    public int UserGroupId { get; set; }

    public string Message { get; set; }
    
    public bool Successful { get; set; }

    public virtual BoxGroup BoxGroup { get; set; }

    public virtual UserGroup UserGroup { get; set; }
}
