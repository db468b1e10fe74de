/*
 * Reads the runtime log files of a single web runtime instance and can also clear that log.
 * ClearAsync first writes the current time to a marker file one directory above the log folder,
 * then deletes whichever .log files it can. ReadAsync reads that marker back and drops parsed
 * entries dated at or before it, so entries in files that could not be deleted still disappear.
 * Parse splits each file's text into entries, and CreateEntry moves trailing exception JSON from
 * the message into Details, using FormatErrorDetails to turn it into text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.Flows.Helpers
{
    /// <summary>
    /// Liest die Log-Dateien einer Web-Laufzeit-Instanz aus. Die Dateien liegen im Format
    /// <c>{LAUFZEITEN-ORDNER}/{InstanceId}/Logs/Runtime/*.log</c>.
    /// </summary>
    public static class WebRuntimeLogReader
    {
        /// <summary>
        /// Parsing against this format is exact, so a header token must have exactly five
        /// fractional digits; a token that differs is treated as message text rather than as the
        /// start of an entry.
        /// </summary>
        private const string TimestampFormat = "MM/dd/yyyy HH:mm:ss.fffff";
        private const string EntrySeparator = "<!>";
        private const string ErrorDetailsMarker = "<!!>";
        private const string ClearedAtFileName = "RuntimeLogClearedAt.txt";

        /// <summary>
        /// Berechnet den Log-Ordner einer Web-Laufzeit-Instanz.
        /// </summary>
        public static string GetLogFolder(string runtimesFolder, string instanceId)
        {
            return Path.Combine(runtimesFolder, instanceId, "Logs", "Runtime");
        }

        // Die Zeitmarke liegt eine Ebene ueber dem Log-Ordner.
        private static string GetClearedAtPath(string logFolder)
        {
            // The trailing separator is trimmed so that a folder given as ".../Runtime/" still
            // yields ".../Logs" and not ".../Runtime" as its parent.
            var runtimeFolder = Path.GetDirectoryName(Path.GetFullPath(logFolder).TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(runtimeFolder!, ClearedAtFileName);
        }

        /// <summary>
        /// Leert das Log einer Web-Laufzeit-Instanz: Dateien, die geoeffnet oder gesperrt sind,
        /// bleiben unangetastet. Die Zeitmarke sorgt dafuer, dass das Leeren auch ohne Zugriff
        /// auf diese Dateien greift.
        /// </summary>
        /// <returns>Anzahl der Log-Dateien, die nicht geloescht werden konnten.</returns>
        public static async Task<int> ClearAsync(string logFolder, CancellationToken cancellationToken = default)
        {
            // The marker is written before any deletion and in the round-trip "o" format, which
            // ReadClearedAtAsync parses with RoundtripKind.
            var clearedAt = DateTime.Now;
            // Creating the parent folder lets the marker be written even when the instance has no
            // log folder yet.
            Directory.CreateDirectory(Path.GetDirectoryName(GetClearedAtPath(logFolder))!);
            await File.WriteAllTextAsync(GetClearedAtPath(logFolder), clearedAt.ToString("o", CultureInfo.InvariantCulture), cancellationToken).ConfigureAwait(false);

            var notDeleted = 0;
            // The marker is already in place at this point, so a missing log folder still counts
            // as cleared, with zero files left over.
            if (!Directory.Exists(logFolder))
                return notDeleted;

            // Each file is deleted on its own, so one locked file does not stop the others from
            // being removed.
            foreach (var file in Directory.GetFiles(logFolder, "*.log"))
            {
                try
                {
                    File.Delete(file);
                }
                catch (IOException) // geoeffnet oder gesperrt
                {
                    notDeleted++;
                }
                catch (UnauthorizedAccessException)
                {
                    notDeleted++;
                }
            }

            return notDeleted;
        }

        /// <summary>
        /// Returns null when the marker is missing, unreadable or unparsable, and in that case
        /// ReadAsync filters nothing out.
        /// </summary>
        private static async Task<DateTime?> ReadClearedAtAsync(string logFolder, CancellationToken cancellationToken)
        {
            try
            {
                var path = GetClearedAtPath(logFolder);
                if (!File.Exists(path))
                    return null;

                var text = await File.ReadAllTextAsync(path, cancellationToken).ConfigureAwait(false);
                return DateTime.TryParse(text.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var clearedAt)
                    ? clearedAt
                    : null;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>
        /// Liest die Einträge, sortiert nach Datum absteigend (neuste zuerst). Bei
        /// <paramref name="maxEntries"/> bleiben die neusten Einträge.
        /// Vor <c>{LAUFZEITEN-ORDNER}/{InstanceId}/Logs/RuntimeLogClearedAt.txt</c> datierte
        /// Einträge werden unterdrückt.
        /// </summary>
        public static async Task<WebRuntimeLogReadResult> ReadAsync(string logFolder, int? maxEntries, CancellationToken cancellationToken = default)
        {
            var result = new WebRuntimeLogReadResult();
            if (!Directory.Exists(logFolder))
                return result;

            result.FolderExists = true;

            // The marker is read once, and every file is filtered against the same time.
            var clearedAt = await ReadClearedAtAsync(logFolder, cancellationToken).ConfigureAwait(false);
            var entries = new List<WebRuntimeLogEntry>();
            foreach (var file in Directory.GetFiles(logFolder, "*.log"))
            {
                cancellationToken.ThrowIfCancellationRequested();

                string content;
                try
                {
                    // Opening with ReadWrite and Delete sharing allows files that another process
                    // is still writing to be read; files that cannot be opened at all are skipped.
                    await using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                    using var reader = new StreamReader(stream, Encoding.UTF8);
                    content = await reader.ReadToEndAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (IOException) // gesperrt oder geloescht
                {
                    continue;
                }
                catch (UnauthorizedAccessException)
                {
                    continue;
                }

                var fileEntries = Parse(content);
                // The comparison is strict, so an entry stamped exactly at the cleared time is
                // hidden as well.
                entries.AddRange(clearedAt == null ? fileEntries : fileEntries.Where(entry => entry.Created > clearedAt.Value));
            }

            // For equal timestamps the index puts entries collected later first; for example, two
            // entries at the same time with indices 3 and 4 come out as 4, then 3.
            var sorted = entries
                .Select((entry, index) => (entry, index))
                .OrderByDescending(x => x.entry.Created)
                .ThenByDescending(x => x.index)
                .Select(x => x.entry)
                .ToList();

            // TotalCount is set before trimming, so with 50 matches and maxEntries 10 it is 50
            // while Entries holds the newest 10.
            result.TotalCount = sorted.Count;
            result.Entries = maxEntries.HasValue && sorted.Count > maxEntries.Value
                ? sorted.GetRange(0, maxEntries.Value)
                : sorted;

            return result;
        }

        /// <summary>
        /// Parst den Inhalt einer Log-Datei. Jeder Eintrag beginnt mit
        /// "{Datum}&lt;!&gt;{Level}&lt;!&gt;" — eine Nachricht mit eingebettetem "&lt;!&gt;" ist
        /// kein Eintragsbeginn, eine Nachricht mit eingebetteter Zeitmarke verbleibt im Eintrag.
        /// </summary>
        internal static List<WebRuntimeLogEntry> Parse(string? text)
        {
            var entries = new List<WebRuntimeLogEntry>();
            if (string.IsNullOrEmpty(text))
                return entries;

            // The separator is removed by the split, so any token that turns out not to start an
            // entry gets it restored on append.
            var tokens = text.Split(EntrySeparator);

            DateTime created = default;
            string? level = null;
            StringBuilder? message = null;

            // Flush reads the current header state, so it must run before that state is
            // overwritten by the next header and once more after the loop.
            void Flush()
            {
                if (message != null)
                    entries.Add(CreateEntry(created, level, message.ToString()));
            }

            for (var i = 0; i < tokens.Length; i++)
            {
                // A header is a token that parses as a timestamp, followed by a token that is a
                // level name, plus a third token that holds the message; a timestamp embedded
                // inside a longer token never matches.
                if (i + 2 < tokens.Length
                    && DateTime.TryParseExact(tokens[i], TimestampFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var timestamp)
                    && IsLevel(tokens[i + 1]))
                {
                    Flush();
                    created = timestamp;
                    level = tokens[i + 1];
                    message = new StringBuilder(tokens[i + 2]);
                    // This skips the level and message tokens that were just consumed.
                    i += 2;
                    continue;
                }

                // Tokens that come before the first header find message still null and are
                // discarded.
                message?.Append(EntrySeparator).Append(tokens[i]);
            }

            Flush();

            return entries;
        }

        private static bool IsLevel(string token)
        {
            // Only exact enum names count as a level here, so numeric strings are not accepted.
            return Enum.IsDefined(typeof(WebRuntimeLogLevel), token);
        }

        private static WebRuntimeLogEntry CreateEntry(DateTime created, string? levelName, string rawMessage)
        {
            // Called from Parse, levelName is always a name that IsLevel accepted, so this parse
            // does not fall back to the default value.
            Enum.TryParse(levelName, out WebRuntimeLogLevel level);

            // Line breaks are trimmed first so that a marker at the very end of the message is
            // still detected.
            var message = rawMessage.TrimEnd('\r', '\n');

            // Exception-Details haengen als JSON zwischen Markierungen am Ende der Nachricht —
            // daraus wird Typ/Name/Position als Text.
            string? details = null;
            if (message.EndsWith(ErrorDetailsMarker, StringComparison.Ordinal))
            {
                // "boom<!!>{json}<!!>" splits into ["boom", "{json}", ""], which gives details
                // from "{json}" and the message "boom". With only one marker there are two parts,
                // and the message is left unchanged.
                var parts = message.Split(ErrorDetailsMarker);
                if (parts.Length > 2)
                {
                    details = FormatErrorDetails(parts[^2]);
                    // Earlier markers inside the message are re-joined, and the message is
                    // shortened even if FormatErrorDetails returns null.
                    message = string.Join(ErrorDetailsMarker, parts[..^2]).TrimEnd();
                }
            }

            return new WebRuntimeLogEntry
            {
                Created = created,
                Level = level,
                Message = message,
                Details = details
            };
        }

        private static string? FormatErrorDetails(string json)
        {
            try
            {
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;

                // Non-string property values are treated as missing.
                string? Value(string name) => root.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String
                    ? v.GetString()
                    : null;

                var name = Value("Name");
                var position = Value("Position");
                // A JSON object that only carries Type yields no details.
                if (string.IsNullOrWhiteSpace(name) && string.IsNullOrWhiteSpace(position))
                    return null;

                // Type "X", Name "Y" and Position "Z" become "X Y at Z", and blank parts are left
                // out.
                var parts = new[] { Value("Type"), name, string.IsNullOrWhiteSpace(position) ? null : "at " + position };
                return string.Join(" ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
