/*
 * Reads back the log files that the Serilog setup writes and turns their entries into LogEntry
 * objects. It scans every *.log file under a "logs" folder in the directory that contains
 * loggingPath, keeping recently created files only. Each file is split on the "<!>" entry marker
 * and the "<!!>" field marker. Entries are then filtered by the chosen period and returned newest
 * first within each file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Obdenix.HUB.Flows.Common.Logging;
using Obdenix.HUB.Web.Common.Logging.Enums;

namespace Obdenix.HUB.Flows.Common.Helpers;

public static class LogHelper
{
    public static async Task<List<LogEntry>> GetLogEntriesAsync(string loggingPath, LogPeriod logPeriod = LogPeriod.All)
    {
        // The check keeps files created on today or the four days before. If today is the 10th,
        // the cutoff is the 5th, so a file created on the 5th is skipped.
        var files = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(loggingPath), "logs"), "*.log", SearchOption.AllDirectories).Where(x => (new FileInfo(x).CreationTime.Date > DateTime.Today.Date.AddDays(-5)));
        var entries = new List<LogEntry>();
        DateTime? exportFrom = null;
        switch (logPeriod)
        {
            case LogPeriod.Today:
                exportFrom = DateTime.Now.Date;
                break;
            case LogPeriod.Yesterday:
                exportFrom = DateTime.Now.AddDays(-1).Date;
                break;
        }
        // The window runs from 00:00:00 to 23:59:59 of the chosen day. Any period other than Today
        // or Yesterday leaves both bounds null, so no entry is filtered out.
        DateTime? exportTo = exportFrom?.AddDays(1).AddSeconds(-1);
        foreach (var item in files)
        {
            // FileShare.ReadWrite lets the file open while the shared file sink still holds it for
            // writing.
            await using var stream = File.Open(item, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var reader = new StreamReader(stream);
            var content = (await reader.ReadToEndAsync()).Split(new[] { "<!>" },
                    StringSplitOptions.RemoveEmptyEntries)
                .Where(s => s != "\r\n").ToList();

            if (content.Count > 0 && string.IsNullOrWhiteSpace(content[0]))
            {
                content.RemoveAt(0);
            }

            // The files are appended to in time order, so reversing puts the newest entry first.
            content.Reverse();
            for (var i = 0; i < content.Count; i++)
            {
                var s = content[i];
                var split = s.Split(new[] { "<!!>" },
                    StringSplitOptions.RemoveEmptyEntries);

                var dateTime = DateTime.Now;
                // split[0] is "[yyyy-MM-dd HH:mm:ss]", and the brackets are stripped before
                // parsing. A chunk that does not parse throws out of the whole call.
                dateTime = DateTime.Parse(split[0].TrimStart('[').TrimEnd(']'));

                if (exportFrom != null && dateTime < exportFrom)
                {
                    continue;
                }

                if (exportTo != null && dateTime > exportTo)
                {
                    continue;
                }

                var entry = new LogEntry();
                var hasException = false;

                entry.Level = split[1] switch
                {
                    "[DBG]" => LogLevel.Debug,
                    "[ERR]" => LogLevel.Error,
                    "[FTL]" => LogLevel.Critical,
                    "[INF]" => LogLevel.Info,
                    "[VRB]" => LogLevel.Verbose,
                    "[WRN]" => LogLevel.Warning,
                    _ => entry.Level
                };

                entry.Created = dateTime;
                // An empty exception field can leave only a line break in split[3], so the break
                // is trimmed before the test.
                hasException = split.Length >= 4 && !String.IsNullOrEmpty(split[3].Trim('\r').Trim('\n'));

                entry.Message = $"{split[2]} {(hasException ? $": {split[3]}" : "")}";

                entries.Add(entry);
            }
        }

        return entries;
    }
}
