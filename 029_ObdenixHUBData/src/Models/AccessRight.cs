/*
 * Holds a named access right with an optional description, keyed by an integer AccessRightId.
 */
#pragma warning disable CS8632
using System.ComponentModel.DataAnnotations.Schema;

namespace Obdenix.HUB.Data.Models;

public class AccessRight
{
    public int AccessRightId { get; set; }

    public string? Name { get; set; }

    public string? Description { get; set; }
}
