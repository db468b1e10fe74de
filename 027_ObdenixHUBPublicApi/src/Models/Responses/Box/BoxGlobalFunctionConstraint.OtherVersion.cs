/*
 * Public shape of a parameter constraint: type name, integer minimum, maximum and tick size, plus
 * allowed values.
 */
using System.Collections.Generic;

namespace Obdenix.HUB.Public.Api.Models.Responses.Box;

public class BoxGlobalFunctionConstraint
{
    public string Type { get; set; }
    public int Min { get; set; }
    public int Max { get; set; }
    public int TickSize { get; set; }
    public List<string> Values { get; set; } = [];
}
