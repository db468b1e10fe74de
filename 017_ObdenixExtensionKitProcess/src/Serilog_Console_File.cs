/*
 * Implements ExtensionLog on top of Serilog. UseConsoleSink builds a single Serilog logger that
 * tags each event with the padded process ID, writes to the console and optionally to a daily
 * rolling file in the per-user logs folder. WriteToConsoleSink maps each ExtensionLogLevel to the
 * matching Serilog call and drops messages until a logger exists. Each instance can be configured
 * only once, and CloseAndFlush disposes the logger so that buffered file output is written.
 */
using Obdenix.ExtensionKit.Hosting.Core;
using Obdenix.ExtensionKit.Process.Core;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System.Diagnostics;

namespace Obdenix.ExtensionKit.Process;

/// <summary>
/// Builds the per-user log location, for example
/// &lt;LocalApplicationData&gt;\Obdenix\LocalState\Logs\Extensions.
/// </summary>
internal class Constants
{
    public const string ProductName = "Obdenix";

    public const string LocalStateFolderName = "LocalState";

    public const string LogsFolderName = "Logs";

    public const string Process64FolderName = "Extensions";

    public static readonly string AppDataLocalFolder =
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

    public static readonly string AppDataLocalObdenixFolder = Path.Combine(AppDataLocalFolder, ProductName);

    public static readonly string ObdenixCurrentUserLocalStateFolder =
        Path.Combine(AppDataLocalObdenixFolder, LocalStateFolderName);

    public static readonly string ObdenixCurrentUserLocalStateLogsFolder =
        Path.Combine(ObdenixCurrentUserLocalStateFolder, LogsFolderName);

    /// <summary>
    /// The file sink in ExtensionSerilog writes its daily files into this folder.
    /// </summary>
    public static readonly string ObdenixCurrentUserLocalStateProcess64LogsFolder = Path.Combine(
        ObdenixCurrentUserLocalStateLogsFolder,
        Process64FolderName);
}

public class ProcessIDEnricher : Serilog.Core.ILogEventEnricher
{
    private static readonly string _processID;

    static ProcessIDEnricher()
    {
        // Computed once per process and shared by every enricher instance; PadLeft gives a fixed
        // width, for example ID 812 becomes "00812", while longer IDs are kept unchanged.
        _processID = System.Diagnostics.Process.GetCurrentProcess().Id.ToString().PadLeft(5, '0');
    }

    public void Enrich(Serilog.Events.LogEvent logEvent, Serilog.Core.ILogEventPropertyFactory propertyFactory)
    {
        // The property name must match {ProcessID:5} in the file output template; AddOrUpdate
        // replaces any ProcessID the event already carries.
        var processIDProperty = propertyFactory.CreateProperty("ProcessID", _processID);
        logEvent.AddOrUpdateProperty(processIDProperty);
    }
}

public class ExtensionSerilog : ExtensionLog
{
    private Serilog.Core.Logger _logger;

    public override ExtensionLog UseConsoleSink(ExtensionLogLevel minimumLevel = ExtensionLogLevel.Trace)
    {
        if (_logger != null)
        {
            throw new InvalidOperationException("Console sink already configured.");
        }

        // This overload never adds the file sink; only the two-argument call with logToFile true
        // does.
        return UseConsoleSink(minimumLevel, false);
    }

    public ExtensionLog UseConsoleSink(ExtensionLogLevel minimumLevel, bool logToFile)
    {
        if (_logger != null)
        {
            throw new InvalidOperationException("Console sink already configured.");
        }

        base.UseConsoleSink(minimumLevel);

        var logger = new LoggerConfiguration()
            .Enrich.With(new ProcessIDEnricher())
            .WriteTo.Console();

        if (logToFile)
        {
            // With RollingInterval.Day, Serilog inserts the date before ".txt" and starts a new
            // file each day, keeping the newest five; shared: true lets several processes append
            // to the same file. The console sink keeps Serilog's default template, so the process
            // ID appears only in the file.
            logger = logger.WriteTo.File(
               Path.Combine(Constants.ObdenixCurrentUserLocalStateProcess64LogsFolder, "log-.txt"),
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] ({ProcessID:5}) {Message:lj}{NewLine}{Exception}",
                shared: true,
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 5);
        }

        // A level outside these five cases leaves Serilog's default minimum of Information in
        // place.
        switch (minimumLevel)
        {
            case ExtensionLogLevel.Trace:
                logger.MinimumLevel.Verbose();
                break;
            case ExtensionLogLevel.Info:
                logger.MinimumLevel.Information();
                break;
            case ExtensionLogLevel.Warning:
                logger.MinimumLevel.Warning();
                break;
            case ExtensionLogLevel.Error:
                logger.MinimumLevel.Error();
                break;
            case ExtensionLogLevel.Fatal:
                logger.MinimumLevel.Fatal();
                break;
        }

        _logger = logger.CreateLogger();

        return this;
    }

    public void CloseAndFlush()
    {
        // _logger is not cleared after disposal, so a later UseConsoleSink on this instance still
        // throws.
        _logger?.Dispose();
    }

    /// <summary>
    /// The message is passed to Serilog as a message template, so any braces in it are parsed as
    /// property placeholders rather than printed literally.
    /// </summary>
    protected override void WriteToConsoleSink(ExtensionLogLevel level, string message)
    {
        if (_logger != null)
        {
            switch (level)
            {
                case ExtensionLogLevel.Trace:
                    _logger.Verbose(message);
                    break;
                case ExtensionLogLevel.Info:
                    _logger.Information(message);
                    break;
                case ExtensionLogLevel.Warning:
                    _logger.Warning(message);
                    break;
                case ExtensionLogLevel.Error:
                    _logger.Error(message);
                    break;
                case ExtensionLogLevel.Fatal:
                    _logger.Fatal(message);
                    break;
            }
        }
    }
}
