/*
 * Holds one log entry. LogHelper fills it through the parameterless constructor by setting
 * Created, Level and Message. The level-taking constructors stamp the current time instead.
 * Exception and CreatedFormatted are get-only, so only these constructors set them. Neither is
 * included in JSON output.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Obdenix.HUB.Web.Common.Logging.Enums;

namespace Obdenix.HUB.Flows.Common.Logging;

public sealed class LogEntry
{

    public LogEntry()
    {

    }

    public LogEntry(LogLevel level)
    {
        this.Level = level;
        Created = DateTime.Now;
        // The format gives five fractional-second digits, for example "03/07/2024 14:05:09.12345".
        CreatedFormatted = Created.ToString("MM/dd/yyyy HH:mm:ss.fffff", CultureInfo.InvariantCulture);
    }

    public LogEntry(LogLevel level, string message) : this(level)
    {
        this.Message = message;
    }

    public LogEntry(LogLevel level, Exception exception) : this(level)
    {
        this.Exception = exception;
    }

    public LogEntry(LogLevel level, string message, Exception exception) : this(level)
    {
        this.Message = message;
        this.Exception = exception;
    }

    public DateTime Created { get; set; }

    public LogLevel Level { get; set; }

    public string Message { get; set; }

    [JsonIgnore]
    public Exception Exception { get; }

    [JsonIgnore]
    public string CreatedFormatted { get; }

    [JsonIgnore]
    public string CombinedMessage
    {
        get
        {
            // The result is the message alone, the exception alone, both joined by a newline, or
            // an empty string when both are null.
            if (Exception == null)
                return Message ?? string.Empty;
            return Message == null ? Exception.ToString() : $"{Message}{Environment.NewLine}{Exception}";
        }
    }

    public int UserID { get; set; }

    public int CompanyID { get; set; }

    public override string ToString()
    {
        // This layout differs from the "<!!>" file template and is not what LogHelper parses.
        return $"<!>{CreatedFormatted}<!>{Level}<!>{CombinedMessage}<!>";
    }
}
