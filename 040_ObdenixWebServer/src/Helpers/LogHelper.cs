using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Logging;
using Obdenix.WebServer.Services;
using LogLevel = Obdenix.Common.Logging.LogLevel;

namespace Obdenix.WebServer.Helpers;

/// <summary>
/// Reads the log entries of one source (the runtime and the management service over their pipes,
/// the web server from its own files) and returns one page of them, newest first.
/// </summary>
public static class LogHelper
{
    /// <summary>
    /// Gives (entries of the page, page count, entry count by source name). An empty level list
    /// keeps every level; a page size below 1 puts all entries on one page.
    /// </summary>
    public static async Task<Tuple<List<LogEntry>, int, Dictionary<string, string>>> GetAllLogListAsync(LogPeriod logPeriod, List<LogLevel> logLevels, LogSource source,
        int pageSize, int pageNumber, PipeClientService managementService, PipeClientService runtimeManagementService, CancellationToken cancellationToken)
    {
        List<LogEntry> entries = source switch
        {
            LogSource.Runtime => ReadEntries(await runtimeManagementService.RequestAsync("ApiGetLogList",
                new Dictionary<string, object> { { "LogPeriod", ((int)logPeriod).ToString() }, { "Version", "2" } }, cancellationToken).ConfigureAwait(false)),
            LogSource.Web or LogSource.WebServer => await Log.GetLogEntriesAsync(logPeriod).ConfigureAwait(false),
            LogSource.MessageBroker or LogSource.Management => ReadEntries(await managementService.RequestAsync("GetLogFiles", (int)logPeriod, cancellationToken).ConfigureAwait(false)),
            _ => throw new ArgumentException($"The log source '{source}' is not known.")
        };

        var selected = entries
            .Where(entry => logLevels == null || logLevels.Count == 0 || logLevels.Contains(entry.Level))
            .OrderByDescending(entry => entry.Created)
            .ToList();

        var pageCount = pageSize < 1 ? 1 : Math.Max(1, (selected.Count + pageSize - 1) / pageSize);
        var page = pageSize < 1 ? selected : selected.Skip(Math.Max(0, pageNumber - 1) * pageSize).Take(pageSize).ToList();
        var counts = new Dictionary<string, string> { { source.ToString(), selected.Count.ToString() } };

        return Tuple.Create(page, pageCount, counts);
    }

    /// <summary>
    /// The entries a pipe server sent as its content; a failed answer throws with its error.
    /// </summary>
    private static List<LogEntry> ReadEntries(PipeCommunication.PipeServerResponse response)
    {
        if (response == null || response.HasError)
        {
            throw new InvalidOperationException(response?.ErrorMessage ?? "The log source did not answer.");
        }

        return response.Content switch
        {
            null => new List<LogEntry>(),
            string json => JsonConvert.DeserializeObject<List<LogEntry>>(json),
            JToken token => token.ToObject<List<LogEntry>>(),
            _ => JToken.FromObject(response.Content).ToObject<List<LogEntry>>()
        };
    }
}
