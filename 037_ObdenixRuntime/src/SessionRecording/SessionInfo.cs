using System;

namespace Obdenix.Runtime.SessionRecording
{
    /// <summary>
    /// Metadata of the currently recorded runtime session: identity, project
    /// and version.
    /// </summary>
    public sealed class SessionInfo
    {
        /// <summary>
        /// Identifier of the recorded session.
        /// </summary>
        public string SessionId { get; set; }

        public string ExecutionContext { get; set; }

        public string ProjectName { get; set; }

        public string ProjectId { get; set; }

        /// <summary>
        /// Version of the project being run, separate from the runtime and designer versions.
        /// </summary>
        public string ProjectVersion { get; set; }

        public string ProjectDesignerVersion { get; set; }

        /// <summary>Version of the Obdenix Runtime executing the session.</summary>
        public string RuntimeVersion { get; set; }

        /// <summary>
        /// Time the recorded session began.
        /// </summary>
        public DateTimeOffset StartedAt { get; set; }
    }
}
