/*
 * Represents one log record with a level, a local creation time, and an optional message and
 * exception. The level-taking constructors stamp the time and its formatted text. CombinedMessage
 * merges the message and the exception, and ToString builds a delimited text line from the
 * formatted time, level and merged message.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Obdenix.HUB.Web.Common.Logging.Enums;

namespace Obdenix.HUB.BLL.Core.Logging;

public sealed class LogEntry
{
    /// <summary>
    /// Leaves Created at its default value. CreatedFormatted and Exception stay null because they
    /// are get-only and only the other constructors set them.
    /// </summary>
    public LogEntry()
    {
    }

    public LogEntry(LogLevel level)
    {
        Level = level;
        Created = DateTime.Now;
        // Invariant culture keeps the separators fixed whatever the server locale is, and fffff
        // gives five fractional-second digits.
        CreatedFormatted = Created.ToString("MM/dd/yyyy HH:mm:ss.fffff", CultureInfo.InvariantCulture);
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

    public string Message { get; set; }

    [JsonIgnore]
    public Exception Exception { get; }

    [JsonIgnore]
    public string CreatedFormatted { get; }

    /// <summary>
    /// If both message and exception are null, this gives an empty string. If only one is present,
    /// it gives that one. If both are present, it gives the message, a newline, then the exception
    /// text.
    /// </summary>
    [JsonIgnore]
    public string CombinedMessage => Exception == null
        ? Message ?? string.Empty
        : Message == null
            ? Exception.ToString()
            : $"{Message}{Environment.NewLine}{Exception}";

    public int UserID { get; set; }
        
    public int CompanyID { get; set; }
        

    public override string ToString()
    {
        // Wraps the formatted time, the level name and the combined message in <!> markers, with a
        // marker at each end.
        return $"<!>{CreatedFormatted}<!>{Level}<!>{CombinedMessage}<!>";
    }
}
