using Microsoft.AspNetCore.Http;
using Obdenix.HUB.Web.Common.Logging.Enums;
using Serilog;
using Serilog.Events;

namespace Obdenix.HUB.BLL.Core.Logging;

/// <summary>
/// Reads and clears the web host's own log files, and shapes its request logging.
/// </summary>
public static class LogHelper
{
    /// <summary>The folder whose logs subfolder holds the host's log files.</summary>
    public static string LoggingPath => AppContext.BaseDirectory;

    private static string LogsFolder => Path.Combine(Path.GetDirectoryName(LoggingPath)!, "logs");

    /// <summary>The host's log entries of the period; none while no log was written.</summary>
    public static async Task<List<LogEntry>> GetLogEntriesAsync(LogPeriod period)
    {
        if (!Directory.Exists(LogsFolder))
        {
            return new List<LogEntry>();
        }
        var entries = await Flows.Common.Helpers.LogHelper.GetLogEntriesAsync(LoggingPath, period).ConfigureAwait(false);
        return entries.Select(e => new LogEntry { Created = e.Created, Level = e.Level, Message = e.Message }).ToList();
    }

    /// <summary>Deletes every log file; a file the logger holds open right now stays.</summary>
    public static Task DeleteAllLogFilesAsync()
    {
        if (Directory.Exists(LogsFolder))
        {
            foreach (var file in Directory.GetFiles(LogsFolder, "*.log", SearchOption.AllDirectories))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    Log.Verbose(ex, "Log file {File} is in use and stays.", file);
                }
            }
        }
        return Task.CompletedTask;
    }

    /// <summary>Adds the host, scheme and endpoint of each request to its completion log entry.</summary>
    public static void EnrichFromRequest(IDiagnosticContext diagnosticContext, HttpContext httpContext)
    {
        var request = httpContext.Request;
        diagnosticContext.Set("RequestHost", request.Host.Value);
        diagnosticContext.Set("RequestScheme", request.Scheme);
        var endpoint = httpContext.GetEndpoint();
        if (endpoint is not null)
        {
            diagnosticContext.Set("EndpointName", endpoint.DisplayName);
        }
    }

    /// <summary>
    /// Request entries are errors when the request failed or answered 5xx, verbose for the
    /// endpoints named in exclude (such as health checks), and information otherwise.
    /// </summary>
    public static Func<HttpContext, double, Exception, LogEventLevel> GetLevel(string[] exclude) =>
        (httpContext, _, exception) =>
        {
            if (exception != null || httpContext.Response.StatusCode > 499)
            {
                return LogEventLevel.Error;
            }
            var endpointName = httpContext.GetEndpoint()?.DisplayName;
            return endpointName != null && exclude.Contains(endpointName, StringComparer.OrdinalIgnoreCase)
                ? LogEventLevel.Verbose
                : LogEventLevel.Information;
        };
}
