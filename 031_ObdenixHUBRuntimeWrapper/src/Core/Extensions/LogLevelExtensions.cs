/*
 * Translates an extension's log level into the shared logging level so extension messages can go
 * through the common logger. Debug, Information, Warning and Error map one-to-one. Any other
 * value, including one not named in the enum, becomes Trace.
 */
using Obdenix.Common.Logging;
using Obdenix.ExtensionKit.Hosting.Core;

namespace Obdenix.HUB.RuntimeWrapper.Core.Extensions;

internal static class LogLevelExtensions
{
    public static Obdenix.Common.Logging.LogLevel ToLogLevel(this ExtensionLogLevel value)
    {
        switch (value)
        {
            case ExtensionLogLevel.Debug:
                return Obdenix.Common.Logging.LogLevel.Debug;
                
            case ExtensionLogLevel.Information:
                return Obdenix.Common.Logging.LogLevel.Information;
                
            case ExtensionLogLevel.Warning:
                return Obdenix.Common.Logging.LogLevel.Warning;
                
            case ExtensionLogLevel.Error:
                return Obdenix.Common.Logging.LogLevel.Error;
                
            default:
                return Obdenix.Common.Logging.LogLevel.Trace;
        }
    }
}
