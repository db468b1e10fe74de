using System.Collections.Generic;

namespace Obdenix.Common.Logging
{
    public enum LogErrorType
    {
        Internal,
        Script,
        Event
    }

    /// <summary>
    /// Structured details of an Error or Critical entry; the file log stores them as JSON after the message.
    /// </summary>
    public class LogErrorDetails
    {
        public LogErrorType Type { get; set; }

        public string Name { get; set; }

        public string Message { get; set; }

        public string Script { get; set; }

        public string Position { get; set; }

        public Dictionary<string, object> ErrorParameters { get; set; } = new Dictionary<string, object>();
    }
}
