/*
 * A named value handed to a list element query.
 */
using System.Diagnostics;

namespace Obdenix.Runtime;

[DebuggerDisplay("{Name}")]
public class QueryListElementParameter
{
    public string Name { get; set; }
    public object Value { get; set; }
}
