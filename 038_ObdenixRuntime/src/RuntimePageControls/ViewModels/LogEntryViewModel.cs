/*
 * Flattens a LogEntry into display-ready values for the log list. It copies the level, messages
 * and error details, formats the creation time, and builds single-line variants for compact rows.
 */
using System.Globalization;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.RuntimePageControls.ViewModels;

public class LogEntryViewModel
{
    public LogLevel Level { get; set;}
    public string Message { get; set;}
    public string MessageSingleLine { get; set;}
    public string CombinedMessage { get; set;}
    public LogErrorDetails ErrorDetails {get; set;}
    public string ScriptSingleLine { get; set;}
    public string DisplayMessage { get; set; }
    public string CombinedMessageSingleLine { get; set;}
    public string CreatedFormattedDisplay { get; set; }

    public LogEntryViewModel(LogEntry logEntry)
    {
        Level = logEntry.Level;
        Message = logEntry.Message;
        CombinedMessage = logEntry.CombinedMessage;
        ErrorDetails = logEntry.ErrorDetails;
        // Invariant culture keeps this month-first, 24-hour format fixed whatever the UI culture
        // is.
        CreatedFormattedDisplay = logEntry.Created.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

        CombinedMessageSingleLine = CombinedMessage.ToSingleLine();
        // Both single-line fields stay null when the entry has no ErrorDetails. DisplayMessage is
        // never set here.
        ScriptSingleLine = logEntry.ErrorDetails?.Script.ToSingleLine();
        MessageSingleLine = logEntry.ErrorDetails?.Message?.ToSingleLine();
    }
}
