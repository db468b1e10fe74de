/*
 * Maps the extension host's log levels onto the shared logging levels, so extension messages can
 * be written through the common logging types.
 */
using Obdenix.Common.Logging;
using Obdenix.ExtensionKit.Hosting.Core;

namespace Obdenix.Runtime
{
    internal static class ExtensionLogLevelExtensions
    {
        public static LogLevel ToLogLevel(this ExtensionLogLevel value)
        {
            switch (value)
            {
                case ExtensionLogLevel.Debug:
                    return LogLevel.Debug;
                case ExtensionLogLevel.Info:
                    return LogLevel.Info;
                case ExtensionLogLevel.Warning:
                    return LogLevel.Warn;
                case ExtensionLogLevel.Error:
                    return LogLevel.Error;
                // Any other value, including an undefined enum value, becomes LogLevel.None
                // instead of throwing.
                default:
                    return LogLevel.None;
            }
        }
    }
}
