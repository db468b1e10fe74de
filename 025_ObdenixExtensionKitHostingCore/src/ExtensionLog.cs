namespace Obdenix.ExtensionKit.Hosting.Core;

/// <summary>
/// A logging sink class that writes log messages to the console and the host application.
/// </summary>
public class ExtensionLog : ILoggingService
{
    /// <summary>
    /// Both sinks stay off until UseConsoleSink or UseHostAppSink is called, so a fresh instance
    /// writes nothing.
    /// </summary>
    public bool LogToConsoleSink
    {
        get;
        protected set;
    }

    public ExtensionLogLevel ConsoleSinkMinimumLevel
    {
        get;
        protected set;
    }

    public bool LogToHostAppSink
    {
        get;
        protected set;
    }

    public ExtensionLogLevel HostAppSinkMinimumLevel
    {
        get;
        protected set;
    }

    /// <summary>
    /// Gets the action that writes log items to the host application for specific log levels.
    /// </summary>
    public Action<ExtensionLogLevel, string>? HostAppSinkAction
    {
        get;
        protected set;
    }

    /// <summary>
    /// Enables writing log items to the console for specific log levels.
    /// </summary>
    /// <param name="minimumLevel">The log level greater than or equals to which log items will be written.</param>
    /// <returns></returns>
    public virtual ExtensionLog UseConsoleSink(ExtensionLogLevel minimumLevel = ExtensionLogLevel.Verbose)
    {
        // Calling this again only replaces the minimum level. This class never sets the flag back
        // to false.
        this.LogToConsoleSink = true;
        this.ConsoleSinkMinimumLevel = minimumLevel;
        return this;
    }

    /// <summary>
    /// Set the action that writes log items to the host application for specific log levels.
    /// </summary>
    /// <param name="logAction">The action.</param>
    /// <param name="minimumLevel">The log level greater than or equals to which log items will be written.</param>
    /// <returns></returns>
    public virtual ExtensionLog UseHostAppSink(Action<ExtensionLogLevel, string> logAction, ExtensionLogLevel minimumLevel = ExtensionLogLevel.Verbose)
    {
        // A null action is ignored and leaves any earlier host sink configuration in place.
        if (logAction != null)
        {
            this.LogToHostAppSink = true;
            this.HostAppSinkMinimumLevel = minimumLevel;
            this.HostAppSinkAction = logAction;
        }
        return this;
    }

    /// <summary>
    /// For debugging or in-depth diagnostics
    /// </summary>
    /// <param name="message"></param>
    public void Verbose(string message)
    {
        Write(ExtensionLogLevel.Verbose, message);
    }

    /// <summary>
    /// Informational messages
    /// </summary>
    /// <param name="message"></param>
    public void Info(string message)
    {
        Write(ExtensionLogLevel.Info, message);
    }

    /// <summary>
    /// Information that may indicate an issue or need further investigation
    /// </summary>
    /// <param name="message"></param>
    public void Warning(string message)
    {
        Write(ExtensionLogLevel.Warning, message);
    }

    /// <summary>
    /// Information that may indicate an issue or need further investigation
    /// </summary>
    /// <param name="message"></param>
    public void Warning(string message, Exception exception)
    {
        // Only the exception's Message is appended, after ". ". For example, "Load failed" with
        // "File missing" gives "Load failed. File missing". Stack trace and inner exceptions are
        // not written.
        if (exception == null)
            Write(ExtensionLogLevel.Warning, message);
        else
            Write(ExtensionLogLevel.Warning, message + ". " + exception.Message);
    }

    /// <summary>
    /// Something failed that doesn't crash the application
    /// </summary>
    /// <param name="message"></param>
    public void Error(string message)
    {
        Write(ExtensionLogLevel.Error, message);
    }

    /// <summary>
    /// Something failed that doesn't crash the application
    /// </summary>
    /// <param name="message"></param>
    public void Error(string message, Exception exception)
    {
        if (exception == null)
            Write(ExtensionLogLevel.Error, message);
        else
            Write(ExtensionLogLevel.Error, message + ". " + exception.Message);
    }

    /// <summary>
    /// Something failed that is unrecoverable and is probably going to crash the application
    /// </summary>
    /// <param name="message"></param>
    public void Critical(string message)
    {
        Write(ExtensionLogLevel.Critical, message);
    }

    /// <summary>
    /// Something failed that is unrecoverable and is probably going to crash the application
    /// </summary>
    /// <param name="message"></param>
    public void Critical(string message, Exception exception)
    {
        if (exception == null)
            Write(ExtensionLogLevel.Critical, message);
        else
            Write(ExtensionLogLevel.Critical, message + ". " + exception.Message);
    }

    /// <summary>
    /// Null or whitespace messages are dropped. Each sink compares the level by enum order against
    /// its own minimum, and the host sink is written before the console.
    /// </summary>
    public void Write(ExtensionLogLevel level, string message)
    {
        // Any exception from a sink is swallowed, so logging never throws to the caller. If the
        // host sink throws, the console write for that message is skipped as well.
        try
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                if (this.LogToHostAppSink && level >= this.HostAppSinkMinimumLevel)
                    WriteToHostAppSink(level, message);

                if (this.LogToConsoleSink && level >= this.ConsoleSinkMinimumLevel)
                    WriteToConsoleSink(level, message);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Writes the specified log item to the host application.
    /// </summary>
    /// <param name="level"></param>
    /// <param name="message"></param>
    protected virtual void WriteToHostAppSink(ExtensionLogLevel level, string message)
    {
        this.HostAppSinkAction?.Invoke(level, message);
    }

    /// <summary>
    /// Writes the specified log item to the console sink.
    /// </summary>
    /// <param name="level"></param>
    /// <param name="message"></param>
    protected virtual void WriteToConsoleSink(ExtensionLogLevel level, string message)
    {
        // This takes the first three letters of the upper-cased level name, so Warning gives "WAR"
        // and Verbose gives "VER". Every level name must have at least three characters.
        var levelString = level.ToString().ToUpperInvariant().Substring(0, 3);
        var formattedMessage = $"[{levelString}] {message}";

        // Error, critical and warning items go to standard error, and other levels go to standard
        // output. Afterwards the color is set to white, not restored to the previous console
        // color.
        if (level == ExtensionLogLevel.Error || level == ExtensionLogLevel.Critical)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.Error.WriteLine(formattedMessage);
            Console.ForegroundColor = ConsoleColor.White;
        }
        else if (level == ExtensionLogLevel.Warning)
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.Error.WriteLine(formattedMessage);
            Console.ForegroundColor = ConsoleColor.White;
        }
        else
        {
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine(formattedMessage);
        }
    }

}
