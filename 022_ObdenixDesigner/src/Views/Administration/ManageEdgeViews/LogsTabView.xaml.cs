/*
 * Loads, exports and clears the log entries of the edge device shown in this tab. LoadDataAsync
 * and the export-all button both call LoadLogsFromAllEndpointsAsync. That method runs LoadLogs
 * through TaskRunner with a progress text, turns socket failures into a failed device state, and
 * merges the per-source lists into one list sorted newest first. Export writes a list as
 * comma-separated lines to a text file in Downloads and opens Explorer on it. Clearing asks
 * EdgeHelper to clear every source on the device, then removes entries of the three known sources
 * from the view model.
 */
using Obdenix.Common.Exceptions;
using Obdenix.Common.Logging;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels.ManageEdge;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Views.Administration.ManageEdgeViews
{
    /// <summary>
    /// Interaction logic for LogsTabView.xaml
    /// </summary>
    public partial class LogsTabView : EdgeSettingsTabView
    {
        public bool CanSave => false;
        /// <summary>
        /// Created in the constructor and also set as DataContext, so the XAML bindings and this
        /// code-behind share the same Logs, FilteredLogs and Period.
        /// </summary>
        private LogsTabViewModel _logsDialogViewModel;

        public LogsTabView()
        {
            InitializeComponent();

            _logsDialogViewModel = new LogsTabViewModel();
            DataContext = _logsDialogViewModel;
        }

        private async void OnExportAllButtonClick(object sender, RoutedEventArgs e)
        {
            // Loads all periods regardless of the view's Period selection; a null result passes
            // through to ExportLogs, which then writes nothing.
            var logs = await LoadLogsFromAllEndpointsAsync(LogPeriod.All).ConfigureAwait(false);
            ExportLogs(logs);
        }

        private void OnExportButtonClick(object sender, RoutedEventArgs e)
        {
            // Exports only the entries the view model currently filters, without contacting the
            // device.
            ExportLogs(_logsDialogViewModel.FilteredLogs);
        }

        private async void OnClearAllButtonClick(object sender, RoutedEventArgs e)
        {
            await ClearLogsFromAllEndpointsAsync().ConfigureAwait(false);
        }

        private async Task<List<LogEntryViewModel>> LoadLogsFromAllEndpointsAsync(LogPeriod logPeriod)
        {
            var logs = new List<LogEntryViewModel>();

            #region load logs

            // Filled inside the lambda: Item1 carries a failure, Item2 the entries per source, and
            // Item3 is true only when the device returned no error text. It stays null if the
            // lambda does not complete.
            Tuple<Exception, Dictionary<EdgeServiceTypes, List<LogEntryViewModel>>, bool> logResult = null;
            var taskResult = await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue(nameof(global::Obdenix.Resources._General_ReadingLogData_)), async (cancellationToken) =>
            {
                logResult = await LoadLogs(logPeriod, EdgeServiceTypes.All, cancellationToken);
            }).ConfigureAwait(true);

            // When the task failed with a SocketException, the device is marked Failed, the
            // message is shown, the device's tab is selected and the method returns null.
            if (taskResult.HandleError<SocketException>((e) =>
            {
                // Code 10065 gets the localized not-reachable message; any other socket error
                // shows the exception's own text.
                var message = e.ErrorCode == 10065
                    ? ResourcesHelper.GetValue(nameof(global::Obdenix.Resources.ObdenixEdgeManageDialog_ObdenixEdgeIsNotReachable))
                    : e.Message;

                Device.State = ObdenixDeviceStates.Failed;
                Device.Message = message;
                MessageBoxHelper.ShowError(ParentWindow, message);
                ParentWindow.TabsView.SelectTab(Device);
            }))
            {
                return null;
            }

            // Entries are gathered only on the branch where Handle returns true; otherwise the
            // method returns null.
            var isError = taskResult.Handle();
            if (isError)
            {
                var logsCantBeLoaded = ResourcesHelper.GetValue(nameof(global::Obdenix.Resources.LogsTabView_CanNotLoadLogsFrom_0_), "Obdenix Edge");
                if (!taskResult.IsUserCanceled)
                {
                    // A missing result or a false Item3 shows the can't-load message, with the
                    // device's error text attached as the inner exception when there is one.
                    if (logResult == null || !logResult.Item3)
                    {
                        if (logResult?.Item1 != null)
                        {
                            MessageBoxHelper.ShowError(ParentWindow, new MessageException(string.Format(logsCantBeLoaded, EdgeServiceTypes.EdgeService), logResult?.Item1));
                        }
                        else
                        {
                            MessageBoxHelper.ShowError(ParentWindow, string.Format(logsCantBeLoaded, EdgeServiceTypes.EdgeService));
                        }
                    }
                    else if (logResult?.Item2 != null)
                    {
                        foreach (var dictEntry in logResult.Item2)
                        {
                            logs.AddRange(dictEntry.Value);
                        }
                    }
                }

                // Sorted newest first by Created; after a user cancel the list stays empty but is
                // still returned.
                logs = logs.OrderByDescending(a => a.Created).ToList();
                return logs;
            }
            return null;
            #endregion
        }

        private Task<Tuple<Exception, Dictionary<EdgeServiceTypes, List<LogEntryViewModel>>, bool>> LoadLogs(LogPeriod logPeriod, EdgeServiceTypes logSource, CancellationToken cancellationToken)
        {
            // Runs on the thread pool, so the fetch and the conversion stay off the UI thread.
            return Task.Run(async () =>
            {
                var result = await EdgeHelper.GetLogsAsync(Device, logPeriod, logSource, cancellationToken).ConfigureAwait(false);
                // Item2 of the helper's result is error text; any non-empty text turns the whole
                // call into a failed tuple with no entries.
                if (result.Item2.IsNotNullOrEmpty())
                {
                    return new Tuple<Exception, Dictionary<EdgeServiceTypes, List<LogEntryViewModel>>, bool>(new Exception(result.Item2), null, false);
                }

                var dict = new Dictionary<EdgeServiceTypes, List<LogEntryViewModel>>();
                foreach (var dictEntry in result.Item1)
                {
                    // Each raw entry is copied into a LogEntryViewModel tagged with the key it
                    // came under, which the export line and the clear filters later read.
                    dict.Add(dictEntry.Key, dictEntry.Value.Select(a => new LogEntryViewModel()
                    {
                        Source = dictEntry.Key,
                        Message = a.Message,
                        Created = a.Created,
                        Level = a.Level
                    }).ToList());
                }
                return new Tuple<Exception, Dictionary<EdgeServiceTypes, List<LogEntryViewModel>>, bool>(null, dict, true);
            });
        }

        private void ExportLogs(IList<LogEntryViewModel> logs)
        {
            // Null or empty lists write no file and start no process.
            if (logs != null && logs.Count > 0)
            {
                var logString = new StringBuilder();
                foreach (var i in logs)
                {
                    // One line per entry as Level,Created,Source,Message; Message is not quoted,
                    // so any commas in it stay as written.
                    logString.AppendLine(i.Level.ToString() + "," + i.Created.ToString() + "," + i.Source.ToString() + "," + i.Message);
                }
                // The file name is the device name, two spaces, then a timestamp of month-day-year
                // and 12-hour time to ten-thousandths of a second with AM/PM, so exports made at
                // different moments get different names.
                string location = KnownFoldersHelper.GetPath(KnownFolder.Downloads) + "\\" + Device.Name + "  " + DateTime.Now.ToString("MM-dd-yyyy hh-mm-ss.ffff tt", System.Globalization.CultureInfo.InvariantCulture) + ".txt";
                System.IO.File.WriteAllText(location, logString.ToString());
                // The /select switch makes Explorer open the folder with the new file highlighted.
                string argument = "/select, \"" + location + "\"";
                Process.Start("explorer.exe", argument);
            }
        }

        private async Task ClearLogsFromAllEndpointsAsync()
        {
            var taskResult = await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue(nameof(global::Obdenix.Resources.LogsTabView_ClearingLogData_)), async (cancellationToken) =>
            {
                await ClearLogs(EdgeServiceTypes.All, cancellationToken);
            }).ConfigureAwait(true);
            // The view model's entries are removed only on the branch where Handle returns true.
            var isError = taskResult.Handle();
            var logsCantBeDeleted = ResourcesHelper.GetValue(nameof(global::Obdenix.Resources.LogsTabView_Can_tClearLogsFromThe_0_), "Obdenix Edge");

            if (isError)
            {
                // One predicate per known source, so entries from EdgeService, ManagementService
                // and WebService are all handed to the view model's ClearLogs.
                var filters = new List<Predicate<LogEntryViewModel>>()
                        {
                            val => val.Source == EdgeServiceTypes.EdgeService,
                            val => val.Source == EdgeServiceTypes.ManagementService,
                            val => val.Source == EdgeServiceTypes.WebService,
                        };
                _logsDialogViewModel.ClearLogs(filters);
            }
        }

        private Task ClearLogs(EdgeServiceTypes logSource, CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                await EdgeHelper.ClearLogs(Device, logSource, cancellationToken);
            });
        }

        public async override Task LoadDataAsync()
        {
            // Uses the view model's selected Period; when loading returns null, Logs is set to
            // null.
            _logsDialogViewModel.Logs = await LoadLogsFromAllEndpointsAsync(_logsDialogViewModel.Period).ConfigureAwait(false);
        }
    }
}
