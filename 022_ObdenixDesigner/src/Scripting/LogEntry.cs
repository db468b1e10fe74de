/*
 * Immutable log record holding a level, a message and a source line number. The shorter
 * constructors default the level to Info and, when no line is given, the line number to -1.
 */
namespace Obdenix.Designer.Scripting
{
    internal class LogEntry
    {
        public LogLevel Level { get; }

        public string Message { get; }

        public int LineNumber { get; }

        public LogEntry(string message) : this(LogLevel.Info, message, -1) { }

        public LogEntry(string message, int lineNumber) : this(LogLevel.Info, message, lineNumber) { }

        public LogEntry(LogLevel level, string message, int lineNumber)
        {
            Level = level;
            Message = message;
            LineNumber = lineNumber;
        }
    }
}
