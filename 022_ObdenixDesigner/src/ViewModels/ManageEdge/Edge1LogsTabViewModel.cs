/*
 * Holds the log entries shown in a logs tab and exposes a view filtered by severity level. All
 * five level checkboxes start checked. Changing one of them, or replacing or clearing the list,
 * raises a change notification for FilteredLogs, which is recomputed on every read rather than
 * stored. Period and Sources only supply selectable values; the filter looks at the level alone.
 */
using Obdenix.Common.Logging;
using Obdenix.Designer.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Designer.ViewModels.ManageEdge
{
    class Edge1LogsTabViewModel : ViewModelBase
    {
        private bool _verbosTypeChecked = true;
        private bool _infoTypeChecked = true;
        private bool _warningTypeChecked = true;
        private bool _errorTypeChecked = true;
        private bool _criticalTypeChecked = true;

        private List<LogEntryViewModel> _logs;

        public Edge1LogsTabViewModel()
        {
            // Defaults the period to the first value of the LogPeriod enumeration.
            Period = Periods[0];
        }

        /// <summary>
        /// Enum.GetValues returns an array of the enum type, which the cast exposes as an IList of
        /// the values in declared order.
        /// </summary>
        public IList<LogPeriod> Periods { get; set; } = (IList<LogPeriod>)Enum.GetValues(typeof(LogPeriod));

        public IList<EdgeServiceTypes> Sources { get; set; } = (IList<EdgeServiceTypes>)Enum.GetValues(typeof(EdgeServiceTypes));

        public bool VerbosTypeChecked
        {
            get { return _verbosTypeChecked; }
            set
            {
                _verbosTypeChecked = value;
                // Notifies FilteredLogs rather than this property, so the bound list re-queries
                // with the new set of levels.
                RaisePropertyChanged(nameof(FilteredLogs));
            }
        }

        public bool InfoTypeChecked
        {
            get { return _infoTypeChecked; }
            set
            {
                _infoTypeChecked = value;
                RaisePropertyChanged(nameof(FilteredLogs));
            }
        }

        public bool WarningTypeChecked
        {
            get { return _warningTypeChecked; }
            set
            {
                _warningTypeChecked = value;
                RaisePropertyChanged(nameof(FilteredLogs));
            }
        }

        public bool ErrorTypeChecked
        {
            get { return _errorTypeChecked; }
            set
            {
                _errorTypeChecked = value;
                RaisePropertyChanged(nameof(FilteredLogs));
            }
        }

        public bool CriticalTypeChecked
        {
            get { return _criticalTypeChecked; }
            set
            {
                _criticalTypeChecked = value;
                RaisePropertyChanged(nameof(FilteredLogs));
            }
        }

        public LogPeriod Period { get; set; }

        public IList<LogEntryViewModel> FilteredLogs
        {
            get
            {
                // An absent or empty list yields null rather than an empty list.
                if (Logs == null || Logs.Count == 0)
                {
                    return null;
                }

                // Builds the allowed levels from the checked boxes; with all five unchecked the
                // list stays empty and every entry is filtered out.
                List<LogLevel> logLevels = new List<LogLevel>();
                if (VerbosTypeChecked)
                {
                    logLevels.Add(LogLevel.Verbose);
                }
                if (InfoTypeChecked)
                {
                    logLevels.Add(LogLevel.Info);
                }
                if (WarningTypeChecked)
                {
                    logLevels.Add(LogLevel.Warn);
                }
                if (ErrorTypeChecked)
                {
                    logLevels.Add(LogLevel.Error);
                }
                if (CriticalTypeChecked)
                {
                    logLevels.Add(LogLevel.Critical);
                }

                // Example: with only Warning and Error checked, entries at Warn and Error pass and
                // Info entries are dropped; a new list is built on each read.
                return Logs.Where(log => logLevels.Contains(log.Level)).ToList();
            }
        }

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

        public void ClearLogs()
        {
            // Empties the existing list in place, so anything holding the same list instance sees
            // it emptied too, and then notifies the filtered view.
            _logs.Clear();
            RaisePropertyChanged(nameof(FilteredLogs));
        }
    }
}
