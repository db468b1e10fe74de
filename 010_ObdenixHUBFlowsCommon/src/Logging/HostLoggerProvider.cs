/*
 * Builds the host's Serilog logger. Events that pass the level settings go to the console and to
 * rolling files under logs/. An event carrying a "UserLog" property, at any level, goes only to
 * logs/user/info.log. Every other event goes to the single file for its level, in logs/debug,
 * logs/error, logs/fatal, logs/info, logs/verbose or logs/warning. The files use the marker layout
 * that LogHelper parses.
 */
using System;
using System.IO;
using Serilog;
using Serilog.Events;

namespace Obdenix.HUB.Flows.Common.Logging;

public static class HostLoggerProvider
{
    /// <summary>
    /// Each entry starts with "&lt;!&gt;" and has four fields split by "&lt;!!&gt;": a bracketed
    /// timestamp, a three-letter level such as [INF], the literal message, and the exception.
    /// LogHelper depends on this exact layout.
    /// </summary>
    private const string _outputTemplate = "<!>[{Timestamp:yyyy-MM-dd HH:mm:ss}]<!!>[{Level:u3}]<!!>{Message:l}<!!>{Exception}{NewLine}";

    public static Serilog.Core.Logger CreateLogger(string? path)
    {
        // A null or empty path falls back to the application's base directory.
        var basePathToWriteLogs = String.IsNullOrEmpty(path) ? AppDomain.CurrentDomain.BaseDirectory : path;
        // Verbose is the floor for most sources, but the Microsoft namespaces are raised: Entity
        // Framework Core logs only Fatal events. Each file sink rolls daily or at 3 MB (3,145,728
        // bytes), flushes every second, and keeps two files. The sinks are opened shared so that
        // readers and other writers can use the same file.
        return new LoggerConfiguration()
          .Enrich.FromLogContext()
          .MinimumLevel.Verbose()
          .MinimumLevel.Override("Microsoft", LogEventLevel.Information)
          .MinimumLevel.Override("Microsoft.AspNetCore", LogEventLevel.Warning)
          .MinimumLevel.Override("Microsoft.Hosting.Lifetime", LogEventLevel.Information)
          .MinimumLevel.Override("Microsoft.EntityFrameworkCore", LogEventLevel.Fatal)
          .WriteTo.Logger(x => x
              .Filter.ByIncludingOnly(e => e.Properties.ContainsKey("UserLog"))
              .WriteTo.File(Path.Combine(basePathToWriteLogs, "logs/user/info.log"), outputTemplate: _outputTemplate, fileSizeLimitBytes: 1024 * 1024 * 3, flushToDiskInterval: TimeSpan.FromSeconds(1), rollingInterval: RollingInterval.Day, rollOnFileSizeLimit: true, shared: true, retainedFileCountLimit: 2))
          .WriteTo.Logger(x => x
              .Filter.ByIncludingOnly(e => e.Level == LogEventLevel.Debug)
              .Filter.ByExcluding(e => e.Properties.ContainsKey("UserLog"))
              .WriteTo.File(Path.Combine(basePathToWriteLogs, "logs/debug/debug.log"), outputTemplate: _outputTemplate, fileSizeLimitBytes: 1024 * 1024 * 3, flushToDiskInterval: TimeSpan.FromSeconds(1), rollingInterval: RollingInterval.Day, rollOnFileSizeLimit: true, shared: true, retainedFileCountLimit: 2))
          .WriteTo.Logger(x => x
              .Filter.ByIncludingOnly(e => e.Level == LogEventLevel.Error)
              .Filter.ByExcluding(e => e.Properties.ContainsKey("UserLog"))
              .WriteTo.File(Path.Combine(basePathToWriteLogs, "logs/error/error.log"), outputTemplate: _outputTemplate, fileSizeLimitBytes: 1024 * 1024 * 3, flushToDiskInterval: TimeSpan.FromSeconds(1), rollingInterval: RollingInterval.Day, rollOnFileSizeLimit: true, shared: true, retainedFileCountLimit: 2))
          .WriteTo.Logger(x => x
              .Filter.ByIncludingOnly(e => e.Level == LogEventLevel.Fatal)
              .Filter.ByExcluding(e => e.Properties.ContainsKey("UserLog"))
              .WriteTo.File(Path.Combine(basePathToWriteLogs, "logs/fatal/fatal.log"), outputTemplate: _outputTemplate, fileSizeLimitBytes: 1024 * 1024 * 3, flushToDiskInterval: TimeSpan.FromSeconds(1), rollingInterval: RollingInterval.Day, rollOnFileSizeLimit: true, shared: true, retainedFileCountLimit: 2))
          .WriteTo.Logger(x => x
              .Filter.ByIncludingOnly(e => e.Level == LogEventLevel.Information)
              .Filter.ByExcluding(e => e.Properties.ContainsKey("UserLog"))
              .WriteTo.File(Path.Combine(basePathToWriteLogs, "logs/info/info.log"), outputTemplate: _outputTemplate, fileSizeLimitBytes: 1024 * 1024 * 3, flushToDiskInterval: TimeSpan.FromSeconds(1), rollingInterval: RollingInterval.Day, rollOnFileSizeLimit: true, shared: true, retainedFileCountLimit: 2))
          .WriteTo.Logger(x => x
              .Filter.ByIncludingOnly(e => e.Level == LogEventLevel.Verbose)
              .Filter.ByExcluding(e => e.Properties.ContainsKey("UserLog"))
              .WriteTo.File(Path.Combine(basePathToWriteLogs, "logs/verbose/verbose.log"), outputTemplate: _outputTemplate, fileSizeLimitBytes: 1024 * 1024 * 3, flushToDiskInterval: TimeSpan.FromSeconds(1), rollingInterval: RollingInterval.Day, rollOnFileSizeLimit: true, shared: true, retainedFileCountLimit: 2))
          .WriteTo.Logger(x => x
              .Filter.ByIncludingOnly(e => e.Level == LogEventLevel.Warning)
              .Filter.ByExcluding(e => e.Properties.ContainsKey("UserLog"))
              .WriteTo.File(Path.Combine(basePathToWriteLogs, "logs/warning/warning.log"), outputTemplate: _outputTemplate, fileSizeLimitBytes: 1024 * 1024 * 3, flushToDiskInterval: TimeSpan.FromSeconds(1), rollingInterval: RollingInterval.Day, rollOnFileSizeLimit: true, shared: true, retainedFileCountLimit: 2))
          .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
          .CreateLogger();
    }
}
