namespace Obdenix.Runtime.SessionRecording
{
    /// <summary>
    /// Information about a Obdenix script that is recorded within a Trace (Session Recording).
    /// </summary>
    public sealed record SessionScriptInfo(
        SessionEventCategory Category,
        string Name,
        string? Screen = null,
        string? Component = null,
        string? ComponentType = null,
        string? DataSource = null,
        string? Trigger = null)
    {
        /// <summary>
        /// Shared result for script names that are not traced; its Name is null, so callers can
        /// compare by reference to skip recording.
        /// </summary>
        public static readonly SessionScriptInfo Ignored =
            new(SessionEventCategory.Script, Name: null);

        /// <summary>
        /// Parses a <see cref="SessionScriptInfo"/> from a <paramref name="nameFormat"/> and <paramref name="nameParts"/>
        /// that are passed to the Runtime when a script is executed.
        /// </summary>
        public static SessionScriptInfo FromNameFormat(string? nameFormat, string?[]? nameParts)
        {
            // Returns nameParts[index] or null of index is out of range
            string? Part(int index)
                => nameParts == null || index >= nameParts.Length ? null : nameParts[index];

            // Only the text before the first colon selects the case; a null nameFormat gives a
            // null prefix and falls through to the generic case.
            var prefix = nameFormat?.Split(':')[0]; // Cut off everything after any colon ':'
            // Case order matters: each "when" case must precede its unguarded twin with the same
            // prefix, or the guarded one is never reached.
            return prefix switch
            {
                // Format: "Timer: {0}"
                "Timer"
                    => new(SessionEventCategory.Timer, Part(0), Trigger: "Global timer"),

                // Format: "Screen timer: {0}:{1}"
                "Screen timer"
                    => new(SessionEventCategory.Timer, Part(1), Screen: Part(0), Trigger: "Screen timer"),

                // Format: "Screen activation: {0}"
                "Screen activation"
                    => new(SessionEventCategory.Script, "Screen activation", Screen: Part(0), Trigger: "Screen activated"),

                // Format: "Event: {0}"
                "Event"
                    => new(SessionEventCategory.Script, Part(0), Trigger: "Global event"),

                // Format: "Dataflow: {0}:{1}[:{2}]"
                // In the current Designer, only the old dataflow format contains three name parts
                "Dataflow" when nameParts?.Length > 2
                    => Ignored,

                // Format: "Dataflow: {0}:{1}"
                "Dataflow"
                    => new(SessionEventCategory.DataSource, Name: "Dataflow script", ComponentType: Part(0), DataSource: Part(1), Trigger: "Dataflow"),

                // Format: "Data: {0}:{1}:{2}"
                // {0}: (Screen) area ID, {1}: Data source ID, {2}: Event ID
                "Data" when nameParts?.Length > 2
                    => new(SessionEventCategory.DataSource, Part(2) + " script", ComponentType: Part(0), DataSource: Part(1), Trigger: Part(2)),

                "Data"
                    => new(SessionEventCategory.DataSource, Name: "Data source script", ComponentType: Part(0), DataSource: Part(1), Trigger: null),

                // Format: "Script: {0}"
                // {0}: script handle ID, probably used to cancel running scripts
                "Script"
                    => Ignored,

                // Generic fallback
                _ => new(SessionEventCategory.DataSource, Name: nameFormat is null ? null : string.Format(nameFormat, nameParts ?? [])),
            };
        }
    }
}
