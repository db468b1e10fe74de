/*
 * Code-behind for a box settings tab that reads, pages, exports and clears the log entries of the
 * current Device. Loading first asks DeviceHelper for one combined, server-paged result. If that
 * call fails with the message "NotFound", it turns API paging off in the view model and instead
 * fetches the Management, WebServer and Runtime logs in parallel and merges them. Every server
 * call runs inside TaskRunner.RunAsync with a progress message, and per-source failures are
 * reported afterwards in error boxes while the entries that did arrive are still shown, newest
 * first. Filter and paging handlers reload only after the Loaded event has set _loaded; the level,
 * source and page-size handlers also require ApiPagingEnabled.
 */
using Obdenix.Designer.ViewModels.ManageBox;
using Syncfusion.Windows.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Obdenix.Designer.Core;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Logging;
using Obdenix.Designer.Helpers;
using System.Windows.Controls;
using System.Windows.Input;
using LogLevel = Obdenix.Common.Logging.LogLevel;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews
{
    /// <summary>
    /// Interaction logic for LogsTabView.xaml
    /// </summary>
    public partial class LogsTabView : BoxSettingsTabView
    {
        /// <summary>
        /// Created in the constructor and set as DataContext; it holds the filters, paging state
        /// and the Logs collection that every load writes back to.
        /// </summary>
        private readonly LogsTabViewModel _logsDialogViewModel;
        /// <summary>
        /// Set only by the Loaded handler, so selection and toggle events raised before the tab is
        /// loaded don't trigger server reads.
        /// </summary>
        private bool _loaded = false;
        /// <summary>
        /// Returns false in every case; the tab only reads, exports and clears logs.
        /// </summary>
        public bool CanSave => false;

        public LogsTabView()
        {
            InitializeComponent();
            _logsDialogViewModel = new LogsTabViewModel();
            DataContext = _logsDialogViewModel;
        }

        private void BoxSettingsTabView_Loaded(object sender, RoutedEventArgs e)
        {
            _loaded = true;
        }

        private async void OnExportAllButtonClick(object sender, RoutedEventArgs e)
        {
            // Ignores the on-screen filters: unlimited period, every LogLevel value, Auto source,
            // a page size of int.MaxValue and page 1. isExport true leaves PagesCount and
            // SelectedPageIndex untouched.
            var logs = await LoadLogsFromAllEndpointsAsync(LogPeriod.UnlimitedDate, Enum.GetValues(typeof(LogLevel)).Cast<LogLevel>().ToList(), LogSource.Auto, int.MaxValue, 1, true)
                .ConfigureAwait(false);
            // ExportLogs returns without writing when logs is null or empty, which covers the null
            // returned after a failed run.
            ExportLogs(logs);
        }

        private async void OnExportButtonClick(object sender, RoutedEventArgs e)
        {
            // Exports exactly what the current filters and page select; isExport keeps the paging
            // state as it is.
            var logs = await LoadLogsFromAllEndpointsAsync(_logsDialogViewModel.Period, _logsDialogViewModel.SelectedLogLevels, _logsDialogViewModel.Source, _logsDialogViewModel.SelectedPageSize, _logsDialogViewModel.SelectedPageIndex, true)
                .ConfigureAwait(false);
            ExportLogs(logs);
        }

        private async void OnClearAllButtonClick(object sender, RoutedEventArgs e)
        {
            await ClearLogsFromAllEndpointsAsync().ConfigureAwait(false);
        }

        private async void LogDateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Unlike the level, source and page-size handlers, this one does not check
            // ApiPagingEnabled, since the period is also passed to the per-source reads used when
            // paging is off.
            if (_loaded)
                await LoadDataAsync(true);
        }

        /// <summary>
        /// Returns entries sorted newest first, or null when taskRunner.Handle(null) reports the
        /// run as not handled. The success flag in each result tuple decides whether its entries
        /// are merged or an error box is shown.
        /// </summary>
        private async Task<List<LogEntryViewModel>> LoadLogsFromAllEndpointsAsync(LogPeriod logPeriod, IList<LogLevel> logLevels, LogSource source, int pageSize, int pageIndex, bool isExport = false)
        {
            var logs = new List<LogEntryViewModel>();

            // These three stay null unless the fallback path runs. When the combined read fails
            // with any message other than "NotFound", the combined result has Item3 false, so the
            // early return is skipped. All three checks below then see null, each shows its
            // generic error box, and an empty list is returned.
            Tuple<Exception, List<LogEntryViewModel>, bool>? managementLogsResult = null;
            Tuple<Exception, List<LogEntryViewModel>, bool>? webServerLogsResult = null;
            Tuple<Exception, List<LogEntryViewModel>, bool>? runtimeLogsResult = null;
            Tuple<Exception, List<LogEntryViewModel>, bool, Dictionary<LogSource, string>>? combinedLogsResult = null;
            var taskRunner = await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_ReadingLogData_"), async cancellationToken =>
            {
                var combinedLogsTask = LoadAllLogs(logPeriod, logLevels, source, pageSize, pageIndex, isExport, cancellationToken);

                await Task.WhenAll(combinedLogsTask)
                    .ConfigureAwait(false);

                // On failure Item1 always holds an exception, because both failure branches of
                // LoadAllLogs build one, so reading its Message here cannot hit a null.
                if (!combinedLogsTask.Result.Item3 && combinedLogsTask.Result.Item1.Message == "NotFound")
                {
                    // Records that the server has no combined endpoint; the level, source and
                    // page-size handlers check this flag before reloading.
                    _logsDialogViewModel.ApiPagingEnabled = false;

                    var managementLogsTask = LoadLogs(logPeriod, LogSource.Management, cancellationToken);
                    var webServerLogsTask = LoadLogs(logPeriod, LogSource.WebServer, cancellationToken);
                    var runtimeLogsTask = LoadLogs(logPeriod, LogSource.Runtime, cancellationToken);

                    await Task.WhenAll(managementLogsTask, webServerLogsTask, runtimeLogsTask)
                        .ConfigureAwait(false);

                    managementLogsResult = managementLogsTask.Result;
                    webServerLogsResult = webServerLogsTask.Result;
                    runtimeLogsResult = runtimeLogsTask.Result;
                }
                else
                {
                    _logsDialogViewModel.ApiPagingEnabled = true;
                    combinedLogsResult = combinedLogsTask.Result;
                }
            }).ConfigureAwait(true);

            // ConfigureAwait(true) above resumes on the calling context, so the message boxes
            // below are raised from the thread that started the load.
            if (!taskRunner.Handle(null))
                return null;

            // A format string whose placeholder receives the source name in each error box.
            var message = ResourcesHelper.GetValue("LogsTabView_CanNotLoadLogsFrom_0_");

            if (combinedLogsResult?.Item3 == true)
            {
                logs = combinedLogsResult.Item2;

                logs = logs.OrderByDescending(m => m.Created)
                    .ToList();

                // Item4 maps each source to its own error text. A non-blank entry shows an error
                // box, but the entries that were returned are still kept and returned.
                if (combinedLogsResult.Item4 is not null)
                {
                    if (combinedLogsResult.Item4.TryGetValue(LogSource.Management, out var managementError) && managementError.IsNotNullOrWhiteSpace())
                        MessageBoxHelper.ShowError(ParentWindow, new MessageException($"{string.Format(message, LogSource.Management)}." + $" {managementError}"));
                    if (combinedLogsResult.Item4.TryGetValue(LogSource.Runtime, out var runtimeError) && runtimeError.IsNotNullOrWhiteSpace())
                        MessageBoxHelper.ShowError(ParentWindow, new MessageException($"{string.Format(message, LogSource.Runtime)}." + $" {runtimeError}"));
                    if (combinedLogsResult.Item4.TryGetValue(LogSource.WebServer, out var webServerError) && webServerError.IsNotNullOrWhiteSpace())
                        MessageBoxHelper.ShowError(ParentWindow, new MessageException($"{string.Format(message, LogSource.WebServer)}." + $" {webServerError}"));
                }

                return logs;
            }

            // For each source, a failed result shows an error box, including the exception when
            // one was captured. A successful result appends its entries.
            if (managementLogsResult?.Item3 != true)
            {
                if (managementLogsResult?.Item1 is not null)
                    MessageBoxHelper.ShowError(ParentWindow, new MessageException(string.Format(message, LogSource.Management), managementLogsResult?.Item1));
                else
                    MessageBoxHelper.ShowError(ParentWindow, string.Format(message, LogSource.Management));
            }
            else if (managementLogsResult?.Item2 != null)
            {
                logs.AddRange(managementLogsResult.Item2);
            }

            if (webServerLogsResult?.Item3 != true)
            {
                if (webServerLogsResult?.Item1 is not null)
                    MessageBoxHelper.ShowError(ParentWindow, new MessageException(string.Format(message, LogSource.WebServer), webServerLogsResult?.Item1));
                else
                    MessageBoxHelper.ShowError(ParentWindow, string.Format(message, LogSource.WebServer));
            }
            else if (webServerLogsResult?.Item2 != null)
            {
                logs.AddRange(webServerLogsResult.Item2);
            }

            if (runtimeLogsResult?.Item3 != true)
            {
                if (runtimeLogsResult?.Item1 is not null)
                    MessageBoxHelper.ShowError(ParentWindow, new MessageException(string.Format(message, LogSource.Runtime), runtimeLogsResult?.Item1));
                else
                    MessageBoxHelper.ShowError(ParentWindow, string.Format(message, LogSource.Runtime));
            }
            else if (runtimeLogsResult?.Item2 != null)
            {
                logs.AddRange(runtimeLogsResult.Item2);
            }

            // Entries are appended source by source, so sorting by Created interleaves them. For
            // example, a runtime entry newer than every management entry ends up first.
            logs = logs.OrderByDescending(a => a.Created).ToList();
            return logs;
        }

        /// <summary>
        /// Wraps GetAllLogsAsync in Task.Run and never lets an exception escape; every outcome is
        /// returned as a tuple of exception, entries, success flag and per-source errors.
        /// </summary>
        private Task<Tuple<Exception, List<LogEntryViewModel>, bool, Dictionary<LogSource, string>>> LoadAllLogs(LogPeriod logPeriod, IList<LogLevel> logLevels, LogSource source, int pageSize, int pageIndex, bool isExport, CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                try
                {
                    var serverResult = await DeviceHelper.GetAllLogsAsync(Device, logPeriod, logLevels, source, pageSize, pageIndex, cancellationToken);
                    // A non-empty error string from the server becomes a failed result whose
                    // exception message is that text, which is how "NotFound" reaches the fallback
                    // check.
                    if (serverResult.Item2.IsNotNullOrEmpty())
                    {
                        return new Tuple<Exception, List<LogEntryViewModel>, bool, Dictionary<LogSource, string>>(new Exception(serverResult.Item2), null, false, null);
                    }
                    var logs = serverResult.Item1.Select(e => new LogEntryViewModel(e)).ToList();
                    // Only normal reads update paging. The page count comes from the server and
                    // the selected page is pulled back into range: page 7 with 5 pages becomes
                    // page 5.
                    if(!isExport)
                    {
                        _logsDialogViewModel.PagesCount = serverResult.Item3;
                        if (_logsDialogViewModel.SelectedPageIndex > _logsDialogViewModel.PagesCount)
                            _logsDialogViewModel.SelectedPageIndex = _logsDialogViewModel.PagesCount;
                    }
                    return new Tuple<Exception, List<LogEntryViewModel>, bool, Dictionary<LogSource, string>>(null, logs, true, serverResult.Item4);
                }
                catch (Exception e)
                {
                    return new Tuple<Exception, List<LogEntryViewModel>, bool, Dictionary<LogSource, string>>(e, null, false, null);
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Reads a single source with only the period as a filter; each entry is tagged with
        /// logSource so merged lists keep their origin.
        /// </summary>
        private Task<Tuple<Exception, List<LogEntryViewModel>, bool>> LoadLogs(LogPeriod logPeriod, LogSource logSource, CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                try
                {
                    var serverResult = await DeviceHelper.GetLogsAsync(Device, logPeriod, logSource, cancellationToken);
                    if (serverResult.Item2.IsNotNullOrEmpty())
                    {
                        return new Tuple<Exception, List<LogEntryViewModel>, bool>(new Exception(serverResult.Item2), null, false);
                    }
                    var logs = serverResult.Item1.Select(e => new LogEntryViewModel(e, logSource)).ToList();
                    return new Tuple<Exception, List<LogEntryViewModel>, bool>(null, logs, true);
                }
                catch (Exception e)
                {
                    return new Tuple<Exception, List<LogEntryViewModel>, bool>(e, null, false);
                }
            }, cancellationToken);
        }
        private void ExportLogs(ICollection<LogEntryViewModel> logs)
        {
            if (logs is not { Count: > 0 })
                return;

            var stringBuilder = new StringBuilder();
            // One comma-joined line per entry: level, creation time, source, then message.
            foreach (var log in logs)
                stringBuilder.AppendLine(log.Level + "," + log.Created + "," + log.Source + "," + log.Message);

            // Written to the Downloads folder as the device name, two spaces, then the local time
            // in a 12-hour invariant format with hyphens in place of colons, since colons are not
            // allowed in Windows file names.
            var filePath = KnownFoldersHelper.GetPath(KnownFolder.Downloads) + "\\" + Device.Name + "  " + DateTime.Now.ToString("MM-dd-yyyy hh-mm-ss.ffff tt", CultureInfo.InvariantCulture) + ".txt";

            File.WriteAllText(filePath, stringBuilder.ToString());

            var arg = "/select, \"" + filePath + "\"";

            // The /select switch opens Explorer on the folder with the new file highlighted.
            Process.Start("explorer.exe", arg);
        }


        /// <summary>
        /// Clears all three sources in parallel. When the run is handled, entries are removed from
        /// the view model only for sources whose server-side clear succeeded; the others get an
        /// error box instead.
        /// </summary>
        private async Task ClearLogsFromAllEndpointsAsync()
        {
            Tuple<Exception, bool>? managementLogsResult = null;
            Tuple<Exception, bool>? webServerLogsResult = null;
            Tuple<Exception, bool>? runtimeLogsResult = null;

            var taskRunner = await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("LogsTabView_ClearingLogData_"), async cancellationToken =>
            {
                var managementLogsTask = ClearLogs(LogSource.Management, cancellationToken);
                var webServerLogsTask = ClearLogs(LogSource.WebServer, cancellationToken);
                var runtimeLogsTask = ClearLogs(LogSource.Runtime, cancellationToken);

                await Task.WhenAll(managementLogsTask, webServerLogsTask, runtimeLogsTask)
                    .ConfigureAwait(false);

                managementLogsResult = managementLogsTask.Result;
                webServerLogsResult = webServerLogsTask.Result;
                runtimeLogsResult = runtimeLogsTask.Result;
            }).ConfigureAwait(true);

            var handled = taskRunner.Handle(null);

            var message = ResourcesHelper.GetValue("LogsTabView_Can_tClearLogsFromThe_0_");
            if (handled)
            {
                // One predicate is collected per cleared source, so a partial success removes only
                // that source's entries from the list on screen.
                var sourcesToClear = new List<Predicate<LogEntryViewModel>>();
                if (managementLogsResult?.Item2 != true)
                {
                    if (managementLogsResult?.Item1 is not null)
                        MessageBoxHelper.ShowError(ParentWindow, new MessageException(string.Format(message, LogSource.Management), managementLogsResult?.Item1));
                    else
                        MessageBoxHelper.ShowError(ParentWindow, string.Format(message, LogSource.Management));
                }
                else
                {
                    sourcesToClear.Add(val => val.Source == LogSource.Management);
                }

                if (webServerLogsResult?.Item2 != true)
                {
                    if (webServerLogsResult?.Item1 is not null)
                        MessageBoxHelper.ShowError(ParentWindow, new MessageException(string.Format(message, LogSource.WebServer), webServerLogsResult?.Item1));
                    else
                        MessageBoxHelper.ShowError(ParentWindow, string.Format(message, LogSource.WebServer));
                }
                else
                {
                    sourcesToClear.Add(val => val.Source == LogSource.WebServer);
                }

                if (runtimeLogsResult?.Item2 != true)
                {
                    if (runtimeLogsResult?.Item1 is not null)
                        MessageBoxHelper.ShowError(ParentWindow, new MessageException(string.Format(message, LogSource.Runtime), runtimeLogsResult?.Item1));
                    else
                        MessageBoxHelper.ShowError(ParentWindow, string.Format(message, LogSource.Runtime));
                }
                else
                {
                    sourcesToClear.Add(val => val.Source == LogSource.Runtime);
                }

                _logsDialogViewModel.ClearLogs(sourcesToClear);
            }
        }

        /// <summary>
        /// The server result carries the error text in Item1 and a success flag in Item2. Failures
        /// and exceptions are both returned as a tuple with false rather than thrown.
        /// </summary>
        private Task<Tuple<Exception, bool>> ClearLogs(LogSource logSource, CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                try
                {
                    var serverResult = await DeviceHelper.ClearLogsAsync(Device, logSource, cancellationToken);
                    if (!serverResult.Item2)
                    {
                        return new Tuple<Exception, bool>(new Exception(serverResult.Item1), false);
                    }
                    return new Tuple<Exception, bool>(null, true);
                }
                catch (Exception e)
                {
                    return new Tuple<Exception, bool>(e, false);
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Passing true restarts at page 1 for new filters. Passing false keeps the current page
        /// for the paging buttons and the page box.
        /// </summary>
        public async Task LoadDataAsync(bool resetPageCount)
        {
            if (resetPageCount)
                _logsDialogViewModel.SelectedPageIndex = 1;
            _logsDialogViewModel.Logs = await LoadLogsFromAllEndpointsAsync(_logsDialogViewModel.Period, _logsDialogViewModel.SelectedLogLevels, _logsDialogViewModel.Source, _logsDialogViewModel.SelectedPageSize, _logsDialogViewModel.SelectedPageIndex).ConfigureAwait(false);
        }

        /// <summary>
        /// The base-class entry point always starts from page 1 with the current filters.
        /// </summary>
        public override async Task LoadDataAsync()
        {
            _logsDialogViewModel.SelectedPageIndex = 1;
            _logsDialogViewModel.Logs = await LoadLogsFromAllEndpointsAsync(_logsDialogViewModel.Period, _logsDialogViewModel.SelectedLogLevels, _logsDialogViewModel.Source, _logsDialogViewModel.SelectedPageSize, _logsDialogViewModel.SelectedPageIndex).ConfigureAwait(false);
        }

        private async void LogLevelToggleChanged_OnCheckChanged(object sender, RoutedEventArgs e)
        {
            if (_loaded && _logsDialogViewModel.ApiPagingEnabled)
                await LoadDataAsync(true);
        }

        private async void LogSourceComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_loaded && _logsDialogViewModel.ApiPagingEnabled)
                await LoadDataAsync(true);
        }

        private async void PageSizeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_loaded && _logsDialogViewModel.ApiPagingEnabled)
                await LoadDataAsync(true);
        }

        private async void ButtonChangePage_OnClick(object sender, RoutedEventArgs e)
        {
            // The button Tag holds the step, -1 or 1. Convert.ToInt32 turns a null Tag into 0,
            // which reloads the same page.
            var addPageIndex = Convert.ToInt32((sender as Button)?.Tag);

            // Stops at the edges: on page 1 a step of -1 does nothing, and on page 5 of 5 a step
            // of 1 does nothing. On page 3 of 5, a step of 1 moves to page 4.
            if (_logsDialogViewModel.SelectedPageIndex==1 && addPageIndex == -1)
                return;

            if (_logsDialogViewModel.SelectedPageIndex == _logsDialogViewModel.PagesCount && addPageIndex == 1)
                return;

            _logsDialogViewModel.SelectedPageIndex += addPageIndex;
            if (_loaded)
                await LoadDataAsync(false).ConfigureAwait(false);
        }

        private async void SelectedPageNumberTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Only Enter applies the typed page number. A value equal to the current page is
                // ignored.
                var pageNumber = Convert.ToInt32(SelectedPageNumberTextBox.Value);
                if (pageNumber != _logsDialogViewModel.SelectedPageIndex)
                {
                    // Values below 1 are raised to 1, so typing 0 on page 3 loads page 1.
                    pageNumber = Math.Max(1, pageNumber);
                    _logsDialogViewModel.SelectedPageIndex = pageNumber;
                    if (_loaded)
                        LoadDataAsync(false).ConfigureAwait(false);
                }
            }
        }
    }
}
