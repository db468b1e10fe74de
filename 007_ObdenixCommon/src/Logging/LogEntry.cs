using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Obdenix.Common.Logging
{
    /// <summary>
    /// One log record, built when logging or rebuilt from a parsed file entry.
    /// </summary>
    public sealed class LogEntry
    {
        private const string CreatedFormat = "MM/dd/yyyy HH:mm:ss.fffff";

        public LogEntry()
        {
        }

        public LogEntry(LogLevel level)
        {
            Level = level;
            Created = DateTime.Now;
        }

        public LogEntry(LogLevel level, string message) : this(level)
        {
            Message = message;
        }

        public LogEntry(LogLevel level, Exception exception) : this(level)
        {
            Exception = exception;
        }

        public LogEntry(LogLevel level, string message, Exception exception) : this(level)
        {
            Message = message;
            Exception = exception;
        }

        public DateTime Created { get; set; }

        public LogLevel Level { get; set; }

        public LogSource LogSource { get; set; }

        public string Message { get; set; }

        public LogErrorDetails ErrorDetails { get; set; }

        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public Exception Exception { get; set; }

        /// <summary>
        /// Message alone, exception text alone, or both split by a newline; empty when both are null.
        /// </summary>
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public string CombinedMessage => Exception == null
            ? Message ?? string.Empty
            : Message == null
                ? Exception.ToString()
                : $"{Message}{Environment.NewLine}{Exception}";

        public string ToConsoleString()
        {
            return $"{Created.ToString(CreatedFormat, CultureInfo.InvariantCulture)} [{Level}] {CombinedMessage}";
        }

        /// <summary>
        /// The file form read back by Log.GetLogEntriesAsync: "&lt;!&gt;created&lt;!&gt;level&lt;!&gt;message&lt;!&gt;".
        /// Error details follow the message as "&lt;!!&gt;json&lt;!!&gt;".
        /// </summary>
        public override string ToString()
        {
            var message = CombinedMessage;
            if (ErrorDetails != null && (Level == LogLevel.Error || Level == LogLevel.Critical))
            {
                message = $"{message}<!!>{System.Text.Json.JsonSerializer.Serialize(ErrorDetails)}<!!>";
            }

            return $"<!>{Created.ToString(CreatedFormat, CultureInfo.InvariantCulture)}<!>{Level}<!>{message}<!>";
        }
    }
}
