/*
 * Maps extension log levels onto Windows event log entry types, folding Fatal into Error and
 * sending every level other than Error, Fatal and Warning to Information.
 */
using System.Diagnostics;
using Obdenix.ExtensionKit.Hosting.Core;

namespace Obdenix.Designer
{
    internal static class ExtensionLogLevelExtensions
    {
        public static EventLogEntryType ToEventLogEntryType(this ExtensionLogLevel value) 
        {
            switch (value)
            {
                case ExtensionLogLevel.Error:
                case ExtensionLogLevel.Fatal:
                    return EventLogEntryType.Error;

                case ExtensionLogLevel.Warning:
                    return EventLogEntryType.Warning;

                default:
                    return EventLogEntryType.Information;
            }
        }
    }
}
