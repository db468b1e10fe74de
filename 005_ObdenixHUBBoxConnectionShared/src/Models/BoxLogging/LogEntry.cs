/*
 * Represents one log record with level, message and optional exception, and renders it as one
 * delimited line. Constructors that take a level stamp local time and cache a formatted timestamp;
 * the exception and that text are get-only and JSON-ignored, so they exist only on entries built
 * in-process.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace Obdenix.HUB.BoxConnection.Shared.Models.BoxLogging
{
    public sealed class LogEntry
    {
        /// <summary>
        /// Leaves Created at its default and CreatedFormatted null, so ToString prints an empty
        /// timestamp field.
        /// </summary>
        public LogEntry() { }

        public LogEntry(ELogLevel level)
        {
            Level = level;
            Created = DateTime.Now;
            CreatedFormatted = Created.ToString("MM/dd/yyyy HH:mm:ss.fffff", CultureInfo.InvariantCulture);
        }

        public LogEntry(ELogLevel level, string message) : this(level)
        {
            Message = message;
        }

        public LogEntry(ELogLevel level, Exception exception) : this(level)
        {
            Exception = exception;
        }

        public LogEntry(ELogLevel level, string message, Exception exception) : this(level)
        {
            Message = message;
            Exception = exception;
        }

        public DateTime Created { get; set; }

        public ELogLevel Level { get; set; }

        public string Message { get; set; }

        [JsonIgnore]
        public Exception Exception { get; }

        [JsonIgnore]
        public string CreatedFormatted { get; }

        [JsonIgnore]
        public string CombinedMessage => (Exception == null ? Message : Message == null ? Exception.ToString() : $"{Message}{Environment.NewLine}{Exception}") ?? string.Empty;

        public override string ToString()
        {
            // Wraps each field in <!> markers, giving <!>time<!>Warning<!>text<!>.
            return $"<!>{CreatedFormatted}<!>{Level}<!>{CombinedMessage}<!>";
        }
    }
}
