/*
 * Writes designer messages to the Windows event log. The Info, Warning and Error overloads build a
 * message and all end in WriteToLog. WriteToLog uses the event source named by a resource value
 * and falls back to the Application source if that write fails. CreateEventSource registers the
 * named source ahead of time and ignores any failure. LogUpdatedEventArgs carries a timestamp, a
 * category and a message, with nulls replaced by empty strings.
 */
using System;
using System.Diagnostics;

namespace Obdenix.Designer.Helpers {
    internal static class LogHelper {

        #region Information

        public static void Info(String format, params object[] arg) {
            Info(format.ReplaceWith(arg));
        }

        public static void Info(String message) {
            WriteToLog(message, EventLogEntryType.Information);
        }

        #endregion Information

        #region Warning

        public static void Warning(String format, params object[] arg) {
            Warning(format.ReplaceWith(arg));
        }

        public static void Warning(String message) {
            WriteToLog(message, EventLogEntryType.Warning);
        }

        #endregion Warning

        #region Error

        /// <summary>
        /// A null exception is ignored and nothing is logged.
        /// </summary>
        public static void Error(Exception error) {
            if (error != null) {
                WriteToLog(error.ToString(), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Nothing is logged when error is null, even if message has text; otherwise the exception
        /// text follows the message on a new line.
        /// </summary>
        public static void Error(String message, Exception error) {
            if (error != null) {
                if (message.IsNotNullOrEmpty()) {
                    message = message + $"\n{error}";
                }
                else {
                    message = error.ToString();
                }
                WriteToLog(message, EventLogEntryType.Error);
            }
        }

        public static void Error(String message) {
            WriteToLog(message, EventLogEntryType.Error);
        }

        #endregion Error

        #region Base implementation

        public static void WriteToLog(String message, EventLogEntryType eventType) {
            // Null or empty messages are dropped without writing anything.
            if (!String.IsNullOrEmpty(message)) {
                try {
                    EventLog.WriteEntry(ResourcesHelper.GetValue("_General_ObdenixDesigner"), message, eventType);
                }
                catch {
                    // Any failure writing under the named source falls back to the Application
                    // source in the Application log; an exception raised here is not caught.
                    using (EventLog eventLog = new EventLog("Application")) {
                        eventLog.Source = "Application";
                        eventLog.WriteEntry(message, eventType);
                    }
                }
            }
        }

        public static void CreateEventSource() {
            try {
                String eventName = ResourcesHelper.GetValue("_General_ObdenixDesigner");
                // SourceExists and CreateEventSource may need administrative rights. Any exception
                // is swallowed here, and WriteToLog's fallback still covers a source that was
                // never registered.
                if (!EventLog.SourceExists(eventName)) {
                    EventLog.CreateEventSource(eventName, "Application");
                }
            }
            catch {
                // Ignore, since no who knows what to do under such circumstances
            }
        }

        #endregion Base implementation
    }

    #region LogUpdatedEventArgs

    class LogUpdatedEventArgs : EventArgs {

        #region Properties

        public String Timestamp { get; protected set; }

        public String Category { get; protected set; }

        public String Message { get; protected set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Null arguments become empty strings, so handlers can read the properties without null
        /// checks; the protected setters leave later changes to derived classes.
        /// </summary>
        public LogUpdatedEventArgs(String timestamp, String category, String message) {
            Timestamp = timestamp ?? String.Empty;
            Category = category ?? String.Empty;
            Message = message ?? String.Empty;
        }

        #endregion Constructor
    }

    #endregion LogUpdatedEventArgs
}
