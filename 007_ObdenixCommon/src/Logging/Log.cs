/*
 * Static logger that filters entries by level, keeps a bounded in-memory history, notifies
 * subscribers and batches writes to rotating log files. Each level method builds a LogEntry and
 * passes it to WriteEntryAsync, which echoes it to the console if enabled, queues it in the recent
 * buffer, raises OnLogChanged and adds it to a shared cache guarded by _entriesSemaphoreSlim. The
 * first cached entry after a flush starts WriteEntriesAsync, which waits the cache delay, takes
 * the whole cache and writes it under _fileSemaphoreSlim once CheckCurrentLogFileAsync has chosen,
 * rotated or pruned the target file. GetLogEntriesAsync reads the files back by splitting on
 * "<!>", and Init(string,...) must run first because it sets the log directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Common.Logging
{
    public static class Log
    {
        /// <summary>
        /// Entries that compare below this level are dropped after the console echo and never reach
        /// the buffer, subscribers or files.
        /// </summary>
        private static readonly LogLevel _minimumLogLevel = LogLevel.Verbose;

        /// <summary>
        /// Guards _entriesCache and _entryWritingTask, which are shared between WriteEntryAsync and
        /// the background writer.
        /// </summary>
        private static readonly SemaphoreSlim _entriesSemaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Serializes file access between writer tasks and DeleteLogFilesAsync, so the stream
        /// writer and _currentFile are never changed by two of them at once.
        /// </summary>
        private static readonly SemaphoreSlim _fileSemaphoreSlim = new SemaphoreSlim(1, 1);

        private static string _logDirectory;
        /// <summary>
        /// Swapped for a new list rather than cleared, so the writer can format a batch outside the
        /// entries lock while new entries go into the fresh list.
        /// </summary>
        private static List<LogEntry> _entriesCache = new List<LogEntry>();

        /// <summary>
        /// With 200, adding the 201st entry drops the oldest one.
        /// </summary>
        private const int MaxRecentEntries = 200;
        private static readonly object _recentEntriesLock = new object();
        private static readonly Queue<LogEntry> _recentEntries = new Queue<LogEntry>();

        /// <summary>
        /// Non-null while a flush is scheduled; WriteEntriesAsync sets it back to null so the next
        /// cached entry schedules another flush.
        /// </summary>
        private static Task _entryWritingTask;
        /// <summary>
        /// Kilobytes, compared against file lengths in bytes after multiplying by 1024, so 100
        /// means 102400 bytes.
        /// </summary>
        private static long _maxFileSize;

        private static string _currentFile;
        private static FileStream _fileStream;
        private static StreamWriter _streamWriter;
        /// <summary>
        /// Milliseconds the writer waits before taking the cache, so every entry logged in that
        /// window is written in one batch.
        /// </summary>
        private static int _logEntriesCacheDelay;
        /// <summary>
        /// Number of files kept after a new file is opened, counted by most recent write time.
        /// </summary>
        private static int _maxLogFiles;
        private static bool _logInFile;
        private static bool _logInConsole;

        /// <summary>
        /// Configure the logger; this should be called before using the logger.
        /// </summary>
        /// <param name="targetPath">The log folder.</param>
        /// <param name="maxFileSize">The max log file size in kilo bytes.</param>
        /// <param name="logEntriesCacheDelay">The log write cache delay in milliseconds.</param>
        /// <param name="maxLogFiles">The max number of log files.</param>
        /// <param name="logInConsole">Log in the console in addition to files.</param>
        public static void Init(string targetPath, long maxFileSize = 100, int logEntriesCacheDelay = 10,
            int maxLogFiles = 1, bool logInConsole = false)
        {
            // CreateDirectory also returns an existing folder, and its FullName fixes a relative
            // path to an absolute one once.
            var dirInfo = Directory.CreateDirectory(targetPath);

            _maxFileSize = maxFileSize;
            _logDirectory = dirInfo.FullName;
            _logEntriesCacheDelay = logEntriesCacheDelay;
            _maxLogFiles = maxLogFiles;
            // This overload always turns file logging on, because it is the one that supplies the
            // directory and limits.
            _logInFile = true;
            _logInConsole = logInConsole;
        }

        /// <summary>
        /// Configure the logger; this should be called before using the logger.
        /// </summary>
        /// <param name="logInFile">Whether to log in file. If you set this parameter to false, you invoke Init(string,...) to start logging in file.</param>
        /// <param name="logInConsole">Whether to log in console.</param>
        public static void Init(bool logInFile = false, bool logInConsole = false)
        {
            // Only the two switches change here; the directory and file limits stay as an earlier
            // Init(string,...) left them.
            _logInFile = logInFile;
            _logInConsole = logInConsole;
        }

        /// <summary>
        /// Raised with a null sender while the entries semaphore is held, so handlers run one at a
        /// time and a slow handler delays every other caller that logs.
        /// </summary>
        public static event EventHandler<LogEntry> OnLogChanged;

        #region Log methods

        public static Task Verbose(string message)
        {
            return WriteEntryAsync(new LogEntry(LogLevel.Verbose, message));
        }

        public static Task Verbose(string format, params object[] args)
        {
            var message = StringExtensions.ReplaceWith(format, args);
            return WriteEntryAsync(new LogEntry(LogLevel.Verbose, message));
        }

        /// <summary>
        /// The formatted text goes through Verbose(string), so trace entries are stored at Verbose
        /// level.
        /// </summary>
        public static Task TraceAsync(string format, params object[] args)
        {
            var message = StringExtensions.ReplaceWith(format, args);
            return Verbose(message);
        }

        public static Task Info(string message)
        {
            return WriteEntryAsync(new LogEntry(LogLevel.Info, message));
        }

        public static Task User(string message)
        {
            return WriteEntryAsync(new LogEntry(LogLevel.User, message));
        }

        public static Task Info(string format, params object[] args)
        {
            return Info(StringExtensions.ReplaceWith(format, args));
        }

        public static Task Warning(string message)
        {
            return WriteEntryAsync(new LogEntry(LogLevel.Warning, message));
        }

        public static Task Warning(string format, params object[] args)
        {
            return Warning(StringExtensions.ReplaceWith(format, args));
        }

        public static Task Error(string message)
        {
            return WriteEntryAsync(new LogEntry(LogLevel.Error, message));
        }

        public static Task Error(string format, params object[] args)
        {
            return Error(StringExtensions.ReplaceWith(format, args));
        }

        public static Task Error(Exception exception)
        {
            return WriteEntryAsync(new LogEntry(LogLevel.Error, exception));
        }

        public static Task Error(Exception exception, string message)
        {
            return WriteEntryAsync(new LogEntry(LogLevel.Error, message, exception));
        }

        public static Task Error(Exception exception, string format, params object[] args)
        {
            return WriteEntryAsync(
                new LogEntry(LogLevel.Error, StringExtensions.ReplaceWith(format, args), exception));
        }

        /// <summary>
        /// The message is prefixed with "Script error in ", so the text names the script that
        /// failed.
        /// </summary>
        public static Task ErrorScript(string message, Exception exception)
        {
            return WriteEntryAsync(
                new LogEntry(LogLevel.Error, $"Script error in {message}", exception));
        }

        public static Task Critical(string message)
        {
            return WriteEntryAsync(new LogEntry(LogLevel.Critical, message));
        }

        public static Task Critical(string format, params object[] args)
        {
            return WriteEntryAsync(new LogEntry(LogLevel.Critical, StringExtensions.ReplaceWith(format, args)));
        }

        public static Task Critical(Exception exception)
        {
            return WriteEntryAsync(new LogEntry(LogLevel.Critical, exception));
        }

        public static Task Critical(Exception exception, string message)
        {
            return WriteEntryAsync(new LogEntry(LogLevel.Critical, message, exception));
        }

        /// <summary>
        /// Awaits instead of returning the task directly; callers see the same completion either
        /// way.
        /// </summary>
        public static async Task Critical(Exception exception, string format, params object[] args)
        {
            await WriteEntryAsync(new LogEntry(LogLevel.Critical, StringExtensions.ReplaceWith(format, args), exception));
        }

        #endregion

        /// <summary>
        /// Gets recent log entries (for showing log history when opening debug window).
        /// Returns a copy of the recent entries buffer without clearing it.
        /// </summary>
        public static List<LogEntry> GetRecentEntries()
        {
            lock (_recentEntriesLock)
            {
                // The copy is made under the lock so callers can enumerate it while new entries
                // are queued.
                return _recentEntries.ToList();
            }
        }

        /// <summary>
        /// Clears the recent log entries buffer.
        /// </summary>
        public static void ClearRecentEntries()
        {
            lock (_recentEntriesLock)
            {
                _recentEntries.Clear();
            }
        }

        /// <summary>
        /// The returned task completes once the entry is cached and the flush is scheduled, not
        /// when it has reached the file.
        /// </summary>
        public static async Task WriteEntryAsync(LogEntry entry)
        {
            if (_logInConsole)
            {
                Console.WriteLine(entry.ToConsoleString());
            }

            // The console echo above happens before this filter, so it is not limited by the
            // minimum level.
            if (entry == null || entry.Level < _minimumLogLevel)
            {
                return;
            }

            // Store in recent entries buffer (used for debug window history)
            lock (_recentEntriesLock)
            {
                _recentEntries.Enqueue(entry);
                // Trims from the front, so the buffer keeps the newest 200 entries in arrival
                // order.
                while (_recentEntries.Count > MaxRecentEntries)
                {
                    _recentEntries.Dequeue();
                }
            }

            // Exceptions from subscribers or caching are swallowed, so logging never fails the
            // caller.
            try
            {
                await _entriesSemaphoreSlim.WaitAsync().ConfigureAwait(false);

                // Notify subscribers (e.g. Debug Window) of the new log entry
                OnLogChanged?.Invoke(null, entry);

                if (_logInFile)
                {
                    _entriesCache.Add(entry);
                    // Only one flush is pending at a time; entries logged during its delay join
                    // the same batch.
                    if (_entryWritingTask == null)
                    {
                        _entryWritingTask = Task.Run(WriteEntriesAsync);
                    }
                }
            }
            catch
            {
                // Ignored
            }
            finally
            {
                _entriesSemaphoreSlim.Release();
            }
        }

        private static async Task WriteEntriesAsync()
        {
            try
            {
                // The delay is what lets several entries accumulate into one write.
                await Task.Delay(_logEntriesCacheDelay).ConfigureAwait(false);
                await _fileSemaphoreSlim.WaitAsync().ConfigureAwait(false);

                // Nulled here so that WriteEntryAsync can add new entries to the cache and create
                // a new entry-writing task while this task is still preparing to write due to the
                // locks.
                _entryWritingTask = null;

                List<LogEntry> entries;
                try
                {
                    await _entriesSemaphoreSlim.WaitAsync().ConfigureAwait(false);
                    // The cache can be empty when an earlier writer already took the entries this
                    // task was started for.
                    if (_entriesCache.Count == 0)
                    {
                        return;
                    }

                    // Taking the list and installing a new one keeps the time spent under the
                    // entries lock short.
                    entries = _entriesCache;
                    _entriesCache = new List<LogEntry>();
                }
                finally
                {
                    _entriesSemaphoreSlim.Release();
                }

                // Opens or rotates the writer so the batch goes to a file under the size limit.
                await CheckCurrentLogFileAsync().ConfigureAwait(false);
                // The writer stays null when no file could be opened in the retries, and the batch
                // is then dropped.
                if (_streamWriter != null)
                {
                    var sb = new StringBuilder();
                    foreach (var entry in entries)
                    {
                        sb.AppendLine(entry.ToString());
                    }

                    await _streamWriter.WriteAsync(sb.ToString()).ConfigureAwait(false);
                    await _streamWriter.FlushAsync().ConfigureAwait(false);
                }

                return;
            }
            catch
            {
                // Ignored
                return;
            }
            finally
            {
                // Released in finally, so the early return for an empty cache and any swallowed
                // error still free the file lock.
                _fileSemaphoreSlim.Release();
            }
        }

        private static async Task CheckCurrentLogFileAsync()
        {
            // Five tries with 300 ms between failed ones give at most 1.5 seconds of waiting.
            for (var i = 0; i < 5; i++) // Max wait 1.5 seconds.
            {
                try
                {
                    var forceNewFile = false;
                    var createNewFile = false;
                    // File.Exists is false for a null path, so the first call, and the call after
                    // DeleteLogFilesAsync clears _currentFile, always opens a file.
                    if (File.Exists(_currentFile))
                    {
                        // With the default of 100, a file longer than 102400 bytes is rotated.
                        if (new FileInfo(_currentFile).Length > _maxFileSize * 1024)
                        {
                            forceNewFile = true;
                            createNewFile = true;
                        }
                    }
                    else
                    {
                        createNewFile = true;
                    }

                    if (createNewFile)
                    {
                        _streamWriter?.Close();

                        var directoryInfo = new DirectoryInfo(_logDirectory);
                        // Reuses the smallest file in the folder when it is under the limit, so a
                        // restart keeps appending to a file that still has room instead of
                        // starting a new one.
                        var fileInfo = directoryInfo.GetFiles().OrderBy(x => x.Length).FirstOrDefault();
                        string name;
                        // forceNewFile makes an oversized current file always lead to a new
                        // GUID-named file, even if a smaller file exists.
                        if (fileInfo == null || forceNewFile || fileInfo.Length > _maxFileSize * 1024)
                        {
                            name = Guid.NewGuid() + ".log";
                        }
                        else
                        {
                            name = fileInfo.Name;
                        }

                        name = Path.Combine(_logDirectory, name);
                        // Append creates a missing file and writes at its end; FileShare.Read lets
                        // GetLogEntriesAsync read it while it stays open.
                        _fileStream = File.Open(name, FileMode.Append, FileAccess.Write, FileShare.Read);
                        _streamWriter = new StreamWriter(_fileStream);

                        // Keeps the newest _maxLogFiles files by last write time, e.g. with 3 and
                        // five files the two least recently written are deleted.
                        foreach (var file in directoryInfo.GetFiles().OrderByDescending(x => x.LastWriteTime).Skip(_maxLogFiles))
                        {
                            file.Delete();
                        }

                        // Set only after pruning succeeds, so an IOException while deleting makes
                        // the next try open the file again.
                        _currentFile = name;
                    }

                    // Only IOException is retried; any other exception leaves the loop and is
                    // swallowed by WriteEntriesAsync.
                    break;
                }
                catch (IOException)
                {
                    // Handle IO/Disk transient errors (like Antivirus locking the file) by waiting and trying again
                    await Task.Delay(300).ConfigureAwait(false);
                }
            }
        }

        #region LogHistory

        /// <summary>
        /// Each file is split on "&lt;!&gt;" and, after reversing, read in groups of three tokens
        /// as message, level and timestamp, so entries come back newest first within each file;
        /// combinedLogs maps listed levels onto its first item.
        /// </summary>
        public static async Task<List<LogEntry>> GetLogEntriesAsync(LogPeriod logPeriod = LogPeriod.All,
            List<LogLevel> combinedLogs = null)
        {
            var filesPath = Directory.GetFiles(_logDirectory, "*.log");
            var entryList = new List<LogEntry>();
            DateTime? dayStart = null;
            DateTime? dayEnd = null;
            switch (logPeriod)
            {
                case LogPeriod.Today:
                    dayStart = DateTime.Now.Date;
                    break;
                case LogPeriod.Yesterday:
                    dayStart = DateTime.Now.AddDays(-1).Date;
                    break;
                case LogPeriod.LastMinute:
                    dayStart = DateTime.Now.AddMinutes(-1);
                    break;
            }

            // The range ends one second before a day after the start, e.g. Today covers 00:00:00
            // to 23:59:59; All leaves both null and filters nothing.
            dayEnd = dayStart?.AddDays(1).AddSeconds(-1);

            foreach (var filePath in filesPath)
            {
                // FileShare.ReadWrite is necessary here because the log files are still open for writing at this point.
                using (var fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var streamReader = new StreamReader(fileStream))
                {
                    var sumFile = await streamReader.ReadToEndAsync().ConfigureAwait(false);
                    // Tokens that are only a line break between entries are removed before
                    // grouping.
                    var entryListTemp = sumFile.Split(new[] { "<!>" }, StringSplitOptions.None)
                        .Where(s => s != "\r\n" && s != "\n")
                        .ToList();
                    // A file that begins with the separator yields an empty first token, which
                    // would shift every group of three.
                    if (entryListTemp.Count > 0 && string.IsNullOrWhiteSpace(entryListTemp[0]))
                    {
                        entryListTemp.RemoveAt(0);
                    }

                    entryListTemp.Reverse();
                    for (var i = 0; i < entryListTemp.Count; i++)
                    {
                        var created = DateTime.Now;
                        // The timestamp is the third token of each group; a token that does not
                        // match the format throws out of this method.
                        created = DateTime.ParseExact(entryListTemp[i + 2], "MM/dd/yyyy HH:mm:ss.fffff", null);

                        // Files are read newest first, so the first entry older than the range
                        // ends this file.
                        if (dayStart != null && (created < dayStart || created > dayEnd))
                        {
                            // An entry older than the range ends this file, while one newer than
                            // the range is skipped with its two other tokens.
                            if (created < dayStart)
                            {
                                break;
                            }

                            i += 2;
                            continue;
                        }

                        var logEntry = new LogEntry
                        {
                            Created = created,
                            Level = (LogLevel)Enum.Parse(typeof(LogLevel), entryListTemp[i + 1]),
                            Message = entryListTemp[i]
                        };

                        // For example, with Error and Critical listed, Critical entries are
                        // returned as Error.
                        if (combinedLogs?.Contains(logEntry.Level) == true)
                        {
                            logEntry.Level = combinedLogs.First();
                        }

                        if (logEntry.Level == LogLevel.Error || logEntry.Level == LogLevel.Critical)
                        {
                            if (StringExtensions.IsNotNullOrWhiteSpace(logEntry.Message))
                            {
                                var separator = "<!!>";
                                var elements = logEntry.Message.Split(new[] { separator }, StringSplitOptions.None);
                                // For "Boom<!!>{json}<!!>" the parts are "Boom", "{json}" and an
                                // empty last part, so the message becomes "Boom" and the
                                // second-to-last part is read as the error details.
                                if (elements.Length > 2)
                                {
                                    var message = string.Join(separator, elements, 0, elements.Length - 2)
                                        .TrimEnd();
                                    logEntry.Message = message;

                                    var errorDetailsJson = elements[elements.Length - 2];
                                    if (StringExtensions.IsNotNullOrWhiteSpace(errorDetailsJson))
                                    {
                                        try
                                        {
                                            logEntry.ErrorDetails =
                                                JsonSerializer.Deserialize<LogErrorDetails>(errorDetailsJson);
                                        }
                                        catch
                                        {
                                            // Fail silently: the log entry retains its plain message
                                            // but does not have any ErrorDetails.
                                        }
                                    }
                                }
                            }
                        }

                        entryList.Add(logEntry);
                        i += 2;
                    }
                }
            }

            return entryList;
        }

        /// <summary>
        /// Works on bare file names and deletes each one; the current file is closed under the file
        /// lock before deletion, and a failure on one file is logged and the loop goes on.
        /// </summary>
        public static async Task DeleteLogFilesAsync()
        {
            var filePaths = Directory.GetFiles(_logDirectory, "*.log");
            filePaths = filePaths
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(Path.GetFileName)
                .ToArray();

            foreach (var file in filePaths)
            {
                try
                {
                    //check for file type and except files with sub folders
                    if (!file.EndsWith(".log", StringComparison.InvariantCultureIgnoreCase) || file.Contains("\\"))
                        continue;

                    if (_currentFile != null && file.Equals(Path.GetFileName(_currentFile),
                            StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            await _fileSemaphoreSlim.WaitAsync().ConfigureAwait(false);

                            _streamWriter?.Close();
                            // Clearing the name makes the next write open a new file rather than
                            // use the closed writer.
                            _currentFile = null;

                            //There are 2 ways in which file path could be passed in - incase if path contains backslash then process accordingly otherwise be as it is
                            if (File.Exists(_logDirectory + file))
                                File.Delete(_logDirectory + file);
                            else if (File.Exists(_logDirectory + "\\" + file))
                                File.Delete(_logDirectory + "\\" + file);
                        }
                        finally
                        {
                            _fileSemaphoreSlim.Release();
                        }
                    }
                    else
                    {
                        //There are 2 ways in which file path could be passed in - incase if path contains backslash then process accordingly otherwise be as it is
                        if (File.Exists(_logDirectory + file))
                            File.Delete(_logDirectory + file);
                        else if (File.Exists(_logDirectory + "\\" + file))
                            File.Delete(_logDirectory + "\\" + file);
                    }
                }
                catch (Exception e)
                {
                    // Logged as Error, which may itself schedule a write to a new log file.
                    await Error(e.ToString()).ConfigureAwait(false);
                }
            }
        }

        #endregion
    }
}
