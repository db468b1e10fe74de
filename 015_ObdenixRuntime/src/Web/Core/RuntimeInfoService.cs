using System.Collections.Generic;

namespace Obdenix.Runtime.Web.Core
{
    /// <summary>One row of the runtime info: a label, its value and an optional state.</summary>
    public sealed record RuntimeInfoRow(string Label, string Value, string? State = null);

    /// <summary>The full info snapshot: debug rows, status rows and the system time text.</summary>
    public sealed record RuntimeInfoSnapshot(IReadOnlyList<RuntimeInfoRow> Debug, IReadOnlyList<RuntimeInfoRow> Status, string SystemTime);
}
