/*
 * A flattened log row that adds a source plus display names for source and level; unlike LogEntry
 * it holds no exception and no formatting.
 */
using System;

namespace Obdenix.HUB.BoxConnection.Shared.Models.BoxLogging
{
    public class LogEntryModel
    {
        public LogEntryModel() { }

        public DateTime Created { get; set; }

        public ELogLevel Level { get; set; }

        public string Message { get; set; }

        public ELogSource Source { get; set; }
        public string SourceName { get; set; }
        public string LevelName { get; set; }
    }
}
