/*
 * Writes informational, warning and error messages to the Windows event log, with every overload
 * ending in WriteToLog.
 */
using System;
using System.Diagnostics;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Universal log that can be used by blocks.
    /// </summary>
    internal static class LogHelper
    {
        #region Methods

        #region Info

        public static void Info(string format, params object[] arg)
        {
            Info(StringExtensions.ReplaceWith(format, arg));
        }

        public static void Info(string message)
        {
            WriteToLog(message, EventLogEntryType.Information);
        }

        #endregion
        #region Warning

        public static void Warning(string format, params object[] arg)
        {
            Warning(StringExtensions.ReplaceWith(format, arg));
        }

        public static void Warning(string message)
        {
            WriteToLog(message, EventLogEntryType.Warning);
        }

        #endregion
        #region Error

        public static void Error(Exception error)
        {
            if (error != null)
            {
                // ToString keeps the exception type, message and stack trace, while a null
                // exception writes nothing.
                WriteToLog(error.ToString(), EventLogEntryType.Error);
            }
        }
        
        public static void Error(string message)
        {
            WriteToLog(message, EventLogEntryType.Error);
        }

        #endregion

        #region Helper methods

        public static void WriteToLog(string message, EventLogEntryType eventType)
        {
            // Null or empty messages are dropped without logging.
            if (!String.IsNullOrEmpty(message))
            {
                try
                {
                    // Writes under the "Obdenix Designer" source, which can fail, for example when
                    // that source is not registered and cannot be created.
                    EventLog.WriteEntry("Obdenix Designer", message, eventType);
                }
                catch
                {
                    // Any failure of the first write falls back to the Application log with the
                    // "Application" source. An exception from this write is not caught and reaches
                    // the caller.
                    using (var log = new EventLog("Application"))
                    {
                        // Source-Property muss verwendet werden, da sonst bei NT-Diensten
                        // beim Versuch, die Source-Eigenschaft zu speichern, eine Exception auftritt!
                        log.Source = "Application";
                        log.WriteEntry(message, eventType);
                    }
                }
            }
        }
        
        #endregion
        #endregion
    }
}
