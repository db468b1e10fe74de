/*
 * Backs a logs tab by holding a list of log entry view models and exposing a view of them filtered
 * by the checked level flags and the chosen source. Each level-flag setter, the Source setter, the
 * Logs setter and ClearLogs raise a change notice for FilteredLogs, so a bound view recomputes the
 * filter on its next read. LogEntryViewModel wraps one LogEntry for display, trimming trailing
 * line breaks and building a header line. LogErrorDetailsVideModel copies the entry's error
 * details or, for Error and Critical entries without details, fills in an Internal type and the
 * entry's message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Obdenix.Common.Logging;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.ViewModels.ManageBox
{
    internal class LogsTabViewModel : ViewModelBase
    {
        private LogSource _source;
        private List<LogEntryViewModel> _logs;

        /// <summary>
        /// Every level flag starts false, so until at least one is set, FilteredLogs yields an
        /// empty list even when Logs has entries.
        /// </summary>
        private bool _verbosTypeChecked;
        private bool _userTypeChecked;
        private bool _infoTypeChecked;
        private bool _warningTypeChecked;
        private bool _errorTypeChecked;
        private bool _criticalTypeChecked;
        private int _pagesCount;
        private int _selectedPageIndex;
        private bool _apiPagingEnabled;

        public bool VerbosTypeChecked
        {
            get => _verbosTypeChecked;
            set
            {
                _verbosTypeChecked = value;
                // This raises a notice for FilteredLogs, not for this property, so a view bound to
                // the flag itself is not told of later code-side changes; the other level flags
                // and Source do the same.
                RaisePropertyChanged(nameof(FilteredLogs));
            }
        }

        public bool UserTypeChecked
        {
            get => _userTypeChecked;
            set
            {
                _userTypeChecked = value;
                RaisePropertyChanged(nameof(FilteredLogs));
            }
        }

        public bool InfoTypeChecked
        {
            get => _infoTypeChecked;
            set
            {
                _infoTypeChecked = value;
                RaisePropertyChanged(nameof(FilteredLogs));
            }
        }

        public bool WarningTypeChecked
        {
            get => _warningTypeChecked;
            set
            {
                _warningTypeChecked = value;
                RaisePropertyChanged(nameof(FilteredLogs));
            }
        }

        public bool ErrorTypeChecked
        {
            get => _errorTypeChecked;
            set
            {
                _errorTypeChecked = value;
                RaisePropertyChanged(nameof(FilteredLogs));
            }
        }

        public bool CriticalTypeChecked
        {
            get => _criticalTypeChecked;
            set
            {
                _criticalTypeChecked = value;
                RaisePropertyChanged(nameof(FilteredLogs));
            }
        }

        public LogSource Source
        {
            get => _source;
            set
            {
                _source = value;
                RaisePropertyChanged(nameof(FilteredLogs));
            }
        }

        /// <summary>
        /// Periods, Sources, Period, PageSizes and SelectedPageSize raise no change notice, so a
        /// view bound to them does not see later assignments.
        /// </summary>
        public IList<LogPeriod> Periods { get; set; }

        public IList<LogSource> Sources { get; set; }

        public LogPeriod Period { get; set; }

        public bool ApiPagingEnabled
        {
            get => _apiPagingEnabled;
            set
            {
                _apiPagingEnabled = value;
                RaisePropertyChanged(nameof(ApiPagingEnabled));
            }
        }

        public IList<int> PageSizes { get; set; }

        public int SelectedPageSize { get; set; }

        public int PagesCount
        {
            get => _pagesCount;
            set
            {
                _pagesCount = value;
                RaisePropertyChanged(nameof(PagesCount));
            }
        }

        public int SelectedPageIndex
        {
            get => _selectedPageIndex;
            set
            {
                _selectedPageIndex = value;
                RaisePropertyChanged(nameof(SelectedPageIndex));
            }
        }

        /// <summary>
        /// Each read builds and returns a new list, so edits to the returned list do not reach
        /// Logs.
        /// </summary>
        public IList<LogEntryViewModel> FilteredLogs
        {
            get
            {
                // When there are no logs this returns null, not an empty list, so bindings must
                // accept null.
                if (Logs == null || Logs.Count == 0)
                    return null;
                List<LogLevel> logLevels = new List<LogLevel>();
                if (VerbosTypeChecked)
                    logLevels.Add(LogLevel.Verbose);
                if (UserTypeChecked)
                    logLevels.Add(LogLevel.User);
                if (InfoTypeChecked)
                    logLevels.Add(LogLevel.Info);
                if (WarningTypeChecked)
                    logLevels.Add(LogLevel.Warning);
                if (ErrorTypeChecked)
                    logLevels.Add(LogLevel.Error);
                if (CriticalTypeChecked)
                    logLevels.Add(LogLevel.Critical);
                // With Source set to LogSource.Box, every entry passes the source test; any other
                // Source keeps only entries with exactly that source. For example, with only
                // Warning and Error checked and Source Box, entries of level Info and Warning give
                // back only the Warning one.
                return Logs.Where(log => logLevels.Contains(log.Level) && (Source == LogSource.Box || log.Source == Source)).ToList();
            }
        }

        /// <summary>
        /// This builds the same level list as FilteredLogs, from the same flags and in the same
        /// order, so a new level must be added in both places.
        /// </summary>
        public IList<LogLevel> SelectedLogLevels
        {
            get
            {
                List<LogLevel> result = new List<LogLevel>();
                if (VerbosTypeChecked)
                    result.Add(LogLevel.Verbose);
                if (UserTypeChecked)
                    result.Add(LogLevel.User);
                if (InfoTypeChecked)
                    result.Add(LogLevel.Info);
                if (WarningTypeChecked)
                    result.Add(LogLevel.Warning);
                if (ErrorTypeChecked)
                    result.Add(LogLevel.Error);
                if (CriticalTypeChecked)
                    result.Add(LogLevel.Critical);
                return result;
            }
        }

        public List<LogEntryViewModel> Logs
        {
            get => _logs;
            set
            {
                _logs = value;
                RaisePropertyChanged(nameof(FilteredLogs));
            }
        }

        /// <summary>
        /// Every predicate is applied in turn to the list itself, so an entry matched by any of
        /// them is removed; _logs must be non-null. FilteredLogs is notified once at the end.
        /// </summary>
        public void ClearLogs(List<Predicate<LogEntryViewModel>> removePredicates)
        {
            foreach (var rPredicate in removePredicates)
                _logs.RemoveAll(rPredicate);
            RaisePropertyChanged(nameof(FilteredLogs));
        }
    }

    internal class LogEntryViewModel : ViewModelBase
    {
        private bool _isExpanded;

        public LogEntryViewModel(LogEntry logEntry, LogSource? logSource = null)
        {
            Created = logEntry.Created;
            Level = logEntry.Level;
            // TrimEnd strips any run of trailing CR and LF, so "Done\r\n" becomes "Done"; a null
            // message stays null.
            Message = logEntry.Message?.TrimEnd('\r', '\n');
            // A given logSource overrides the entry's own source, and the header below uses the
            // overriding value.
            Source = logSource != null ? (LogSource)logSource : logEntry.LogSource;
            ErrorDetails = new LogErrorDetailsVideModel(logEntry);
            CombinedMessage = logEntry.CombinedMessage?.TrimEnd('\r', '\n');
            // Invariant culture keeps the month/day/year order and 24-hour clock the same whatever
            // the user's culture is; three spaces separate the time from the source.
            Header = $"{logEntry.Created.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)}   {Source}";
        }

        public DateTime Created { get; set; }
        public LogLevel Level { get; set; }
        public string Message { get; set; }
        public LogSource Source { get; set; }

        public LogErrorDetailsVideModel ErrorDetails { get; set; }

        public string CombinedMessage { get; set; }

        public string Header { get; private set; }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // The notice is raised only on a real change, so assigning the current value again
                // is silent.
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    RaisePropertyChanged(nameof(IsExpanded));
                }
            }
        }

    }

    public class LogErrorDetailsVideModel
    {
        public LogErrorDetailsVideModel(LogEntry logEntry)
        {
            // When details are absent and the level is below Error, no branch runs and every
            // property stays null.
            if (logEntry.ErrorDetails != null)
            {
                Type = logEntry.ErrorDetails.Type.ToString();
                Script = logEntry.ErrorDetails.Script;
                Position = logEntry.ErrorDetails.Position;
                Message = logEntry.ErrorDetails.Message;
                Name = logEntry.ErrorDetails.Name;
            }
            else if((logEntry.Level == LogLevel.Critical) || (logEntry.Level == LogLevel.Error))
            {
                // Error and Critical entries without details get type Internal and the entry's own
                // message, leaving Script, Position and Name null.
                Type = LogErrorType.Internal.ToString();
                Message = logEntry.Message;
            }
        }
        public string Type { get; set; }
        public string Script { get; set; }
        public string Position { get; set; }
        public string Message { get; set; }
        public string Name { get; set; }
    }
}
