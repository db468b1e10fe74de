/*
 * List of LogEntry records with shortcuts that build Info or Error entries. The overloads without
 * a line number store -1, the same default LogEntry's short constructors use.
 */
using System.Collections.Generic;

namespace Obdenix.Designer.Scripting
{
    internal class Logs : List<LogEntry>
    {
        public void Add(string message)
        {
            Add(new LogEntry(LogLevel.Info, message, -1));
        }

        public void Add(string message, int lineNumber)
        {
            Add(new LogEntry(LogLevel.Info, message, lineNumber));
        }

        public void AddError(string message)
        {
            Add(new LogEntry(LogLevel.Error, message, -1));
        }

        public void AddError(string message, int lineNumber)
        {
            Add(new LogEntry(LogLevel.Error, message, lineNumber));
        }
    }
}
