using Obdenix.Designer.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Designer.ViewModels.ManageEdge
{
    /// <summary>
    /// Filters device service logs by the checked levels and by the selected source.
    /// </summary>
    class LogsTabViewModel : ViewModelBase
    {
        private bool _verbosTypeChecked = true;
        private bool _infoTypeChecked = true;
        private bool _warningTypeChecked = true;
        private bool _errorTypeChecked = true;
        private bool _criticalTypeChecked = true;
        private EdgeServiceTypes _source;
        private List<LogEntryViewModel> _logs;

        public LogsTabViewModel()
        {
            // The first enum value becomes the default source.
            _source = Sources[0];
            Period = Periods[0];
        }

        /// <summary>
        /// Gets all log periods.
        /// </summary>
        public IList<Obdenix.Common.Logging.LogPeriod> Periods { get; set; } = (IList<Obdenix.Common.Logging.LogPeriod>)Enum.GetValues(typeof(Obdenix.Common.Logging.LogPeriod));

        /// <summary>
        /// Gets all Edge service which may cause entries in log.
        /// </summary>
        public IList<EdgeServiceTypes> Sources { get; set; } = (IList<EdgeServiceTypes>)Enum.GetValues(typeof(EdgeServiceTypes));

        /// <summary>
        /// Gets or sets whether the verbos-level is checked or not.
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

        /// <summary>
        /// Gets or set whether the info-level is checked or not.
        /// </summary>
        public bool InfoTypeChecked
        {
            get => _infoTypeChecked;
            set
            {
                _infoTypeChecked = value;
                RaisePropertyChanged(nameof(FilteredLogs));
            }
        }

        /// <summary>
        /// Gets or set whether the warning-level is checked or not.
        /// </summary>
        public bool WarningTypeChecked
        {
            get => _warningTypeChecked;
            set
            {
                _warningTypeChecked = value;
                RaisePropertyChanged(nameof(FilteredLogs));
            }
        }

        /// <summary>
        /// Gets or set whether the error-level is checked or not.
        /// </summary>
        public bool ErrorTypeChecked
        {
            get => _errorTypeChecked;
            set
            {
                _errorTypeChecked = value;
                RaisePropertyChanged(nameof(FilteredLogs));
            }
        }

        /// <summary>
        /// Gets or set whether the critical-level is checked or not.
        /// </summary>
        public bool CriticalTypeChecked
        {
            get => _criticalTypeChecked;
            set
            {
                _criticalTypeChecked = value;
                RaisePropertyChanged(nameof(FilteredLogs));
            }
        }

        /// <summary>
        /// Gets or sets the selected source.
        /// </summary>
        public EdgeServiceTypes Source
        {
            get
            {
                return _source;
            }
            set
            {
                // Changing the source refreshes the filtered list straight away.
                _source = value;
                RaisePropertyChanged(nameof(FilteredLogs));
            }
        }

        /// <summary>
        /// Gets or sets the selected Period.
        /// </summary>
        public Obdenix.Common.Logging.LogPeriod Period { get; set; }

        /// <summary>
        /// Get the logs filtered by checked log level and Edge service.
        /// </summary>
        public IList<LogEntryViewModel> FilteredLogs
        {
            get
            {
                // Returns null rather than an empty list when there are no logs.
                if (Logs == null || Logs.Count == 0)
                {
                    return null;
                }

                // When no level is checked the list stays empty and every entry is filtered out.
                List<Obdenix.Common.Logging.LogLevel> logLevels = new List<Obdenix.Common.Logging.LogLevel>();
                if (VerbosTypeChecked)
                {
                    logLevels.Add(Common.Logging.LogLevel.Verbose);
                }
                if (InfoTypeChecked)
                {
                    logLevels.Add(Common.Logging.LogLevel.Info);
                }
                if (WarningTypeChecked)
                {
                    logLevels.Add(Common.Logging.LogLevel.Warn);
                }
                if (ErrorTypeChecked)
                {
                    logLevels.Add(Common.Logging.LogLevel.Error);
                }
                if (CriticalTypeChecked)
                {
                    logLevels.Add(Common.Logging.LogLevel.Critical);
                }

                // Source All turns off the source filter; any other value needs an exact match.
                return Logs.Where(log => logLevels.Contains(log.Level) && (Source == EdgeServiceTypes.All || log.Source == Source)).ToList();
            }
        }

        /// <summary>
        /// Gets logs entries
        /// </summary>
        public List<LogEntryViewModel> Logs
        {
            get
            {
                return _logs;
            }
            set
            {
                _logs = value;
                RaisePropertyChanged(nameof(FilteredLogs));
            }
        }

        /// <summary>
        /// Clear entries from Logs.
        /// </summary>
        /// <param name="removePredicates">Predicates selecting the entries to remove.</param>
        public void ClearLogs(List<Predicate<LogEntryViewModel>> removePredicates)
        {
            // Predicates run one after another; an entry matched by several of them is removed
            // only once.
            foreach (var removePredicate in removePredicates)
            {
                // Throws if Logs was never assigned.
                _logs.RemoveAll(removePredicate);
            }
            // Raised once after all removals instead of once for each predicate.
            RaisePropertyChanged(nameof(FilteredLogs));
        }
    }
}
