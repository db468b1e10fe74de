namespace Obdenix.ExtensionKit.Hosting.Core;

/// <summary>
/// Shortcuts for writing log items.
/// </summary>
public static class ILoggingServiceExtensions
{
    /// <summary>
    /// Write a log item.
    /// </summary>
    /// <param name="level">The level of the log message.</param>
    /// <param name="message">The message to log.</param>   
    public static void Write(this ILoggingService value, ExtensionLogLevel level, string message)
    {
        // A null service, or a level other than the five named ones, is silently ignored. Each
        // level maps to the ILoggingService method of the same name.
        if (value != null)
        {
            if (level == ExtensionLogLevel.Verbose)
                value.Verbose(message);
            else if (level == ExtensionLogLevel.Info)
                value.Info(message);
            else if (level == ExtensionLogLevel.Warning)
                value.Warning(message);
            else if (level == ExtensionLogLevel.Error)
                value.Error(message);
            else if (level == ExtensionLogLevel.Critical)
                value.Critical(message);
        }
    }
}
