using System;

namespace Obdenix.Runtime.SessionRecording
{
    /// <summary>
    /// A single event recorded during a runtime session (screens, components,
    /// data sources, flows, rule-sets, variables).
    /// Events form a causal tree: <see cref="CauseSequence"/> points at the
    /// event that triggered this one.
    /// </summary>
    public sealed class SessionEvent
    {
        /// <summary>Session-wide sequence number of the event.</summary>
        public long Sequence { get; set; }

        /// <summary>
        /// Time of the event, shown by the timeline formatter as HH:mm:ss.fff.
        /// </summary>
        public DateTimeOffset Timestamp { get; set; }

        public SessionEventCategory Category { get; set; }

        public SessionEventStatus Status { get; set; }

        /// <summary>Human readable event name, e.g. "Navigate", "refresh", "Flow 'Sync' step 2 'MAP'".</summary>
        public string Name { get; set; }

        /// <summary>Sequence number of the directly causing event (e.g. navigation trigger a component action, a component action triggers a data refresh, a data refresh triggers a flow/rule-set/variable).</summary>
        public long? CauseSequence { get; set; }

        /// <summary>For completion events, the sequence number of the matching Started event.</summary>
        public long? StartSequence { get; set; }

        /// <summary>Name of the currently active/acting screen, if known.</summary>
        public string Screen { get; set; }

        /// <summary>Name of the component acting or being changed, if any.</summary>
        public string Component { get; set; }

        /// <summary>Component type, e.g. Button, TextBox, Table.</summary>
        public string ComponentType { get; set; }

        /// <summary>Name of the involved data source, if any.</summary>
        public string DataSource { get; set; }

        /// <summary>Kind of the triggering action, e.g. OnClick, OnInit.</summary>
        public string Trigger { get; set; }

        /// <summary>
        /// Elapsed time in milliseconds; null means no duration is shown, while 0 is still printed.
        /// </summary>
        public double? DurationMs { get; set; }

        /// <summary>
        /// Number of rows involved; null leaves the row count out of the timeline.
        /// </summary>
        public int? RowCount { get; set; }

        /// <summary>Value before an assignment or state change.</summary>
        public string Before { get; set; }

        /// <summary>Value after an assignment, or the information carried by an event (e.g. navigation target).</summary>
        public string After { get; set; }

        /// <summary>Additional human readable information, e.g. a resolved query, a column mapping or a navigation argument.</summary>
        public string Details { get; set; }

        /// <summary>
        /// Error message; when set, the timeline prints it prefixed with "ERROR: ".
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// May span several lines; each one is indented under the error in the timeline.
        /// </summary>
        public string StackTrace { get; set; }
    }
}
