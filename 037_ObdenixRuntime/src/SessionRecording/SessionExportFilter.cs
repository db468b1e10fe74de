using System;

namespace Obdenix.Runtime.SessionRecording
{
    /// <summary>
    /// A filter applied to the timeline before exporting it, together with a
    /// description of that filter.
    /// </summary>
    public sealed record SessionExportFilter(Func<SessionEvent, bool> Matches, string Description);
}
