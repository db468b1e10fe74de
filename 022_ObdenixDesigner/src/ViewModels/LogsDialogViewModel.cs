/*
 * Filters a list of log entries for a logs dialog by level check boxes and by source. Each check
 * box, Source and Logs setter raises a change for FilteredLogs, which rebuilds its list on every
 * read. Period is stored and defaulted but plays no part in filtering. ClearLogs removes entries
 * by predicates and then refreshes the filtered view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obdenix.Common.Logging;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.ViewModels
{
    internal class LogsDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Enum.GetValues returns a LogPeriod[] here, which implements IList&lt;LogPeriod&gt;, so
        /// the cast holds; values come in ascending numeric order.
        /// </summary>
        public IList<LogPeriod> Periods { get; set; } = (IList<LogPeriod>)Enum.GetValues(typeof(LogPeriod));
        public IList<LogSource> Sources { get; set; } = (IList<LogSource>)Enum.GetValues(typeof(LogSource));

        /// <summary>
        /// Every level starts checked, so an unfiltered dialog shows entries of all levels.
        /// </summary>
        private bool _verbosTypeChecked = true;
        private bool _infoTypeChecked = true;
        private bool _warningTypeChecked = true;
        private bool _errorTypeChecked = true;
        private bool _criticalTypeChecked = true;

        /// <summary>
        /// The setter has no equality check and raises FilteredLogs on every assignment, even when
        /// the value is the same.
        /// </summary>
        public bool VerbosTypeChecked
        {
            get => _verbosTypeChecked;
            set
            {
                _verbosTypeChecked = value;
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

        private LogSource _source;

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
        /// Plain auto-property: changing Period sends no notification and does not affect
        /// FilteredLogs.
        /// </summary>
        public LogPeriod Period { get; set; }

        /// <summary>
        /// Returns null, not an empty list, when there are no logs. Example: Verbose unchecked and
        /// Source set to All returns every non-verbose entry; with a specific source only entries
        /// of that source pass, and with no boxes checked the result is empty.
        /// </summary>
        public IList<LogEntryViewModel> FilteredLogs
        {
            get
            {
                if (Logs is null || Logs.Count == 0)
                    return null;

                var logLevels = new List<LogLevel>();
                if (VerbosTypeChecked)
                    logLevels.Add(LogLevel.Verbose);
                if (InfoTypeChecked)
                    logLevels.Add(LogLevel.Info);
                if (WarningTypeChecked)
                    logLevels.Add(LogLevel.Warning);
                if (ErrorTypeChecked)
                    logLevels.Add(LogLevel.Error);
                if (CriticalTypeChecked)
                    logLevels.Add(LogLevel.Critical);

                return Logs.Where(log => logLevels.Contains(log.Level) && (Source == LogSource.All || log.Source == Source)).ToList();
            }
        }

        private List<LogEntryViewModel> _logs;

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
        /// Defaults source and period to the first enum values; _source is written directly so no
        /// change is raised during construction.
        /// </summary>
        public LogsDialogViewModel()
        {
            _source = Sources[0];
            Period = Periods[0];
        }

        /// <summary>
        /// Works on the live _logs list in place, running each predicate in turn; an entry matched
        /// by any predicate is removed. One FilteredLogs notification follows all removals.
        /// </summary>
        public void ClearLogs(List<Predicate<LogEntryViewModel>> removePredicates)
        {
            foreach (var predicate in removePredicates)
            {
                _logs.RemoveAll(predicate);
            }

            RaisePropertyChanged(nameof(FilteredLogs));
        }
    }

    /// <summary>
    /// Plain data row for one log entry; Level and Source are what FilteredLogs tests.
    /// </summary>
    internal class LogEntryViewModel
    {
        public DateTime Created { get; set; }
        public LogLevel Level { get; set; }
        public string Message { get; set; }
        public LogSource Source { get; set; }
    }
}
