/*
 * Shows a device's log entries in a dialog, collected over HTTP from three of its endpoints:
 * management, web server and runtime. Loading and clearing share one pattern: a per-endpoint
 * helper sends one request on the thread pool and turns every outcome into a result tuple instead
 * of throwing. A fan-out method starts the three helpers in parallel under TaskRunner, waits for
 * all of them, shows one error box per failed source and keeps the rest. Loaded entries go to the
 * view model that serves as the window's DataContext. Export writes entries as comma-separated
 * lines to a text file in the Downloads folder.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Logging;
using Obdenix.Common.Network.Http;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for LogsDialog.xaml
    /// </summary>
    public partial class LogsDialog : Window
    {
        /// <summary>
        /// Supplies the base URI, the Basic-auth credentials and the name used in export file
        /// names.
        /// </summary>
        private readonly ObdenixDevice _device;
        /// <summary>
        /// Holds the loaded and filtered entries and the chosen period; it is also the DataContext,
        /// so assigning its Logs is what refreshes the view.
        /// </summary>
        private readonly LogsDialogViewModel _logsDialogViewModel;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="device">Device.</param>
        internal LogsDialog(ObdenixDevice device)
        {
            // The device is checked before InitializeComponent, so a null device fails before any
            // XAML is built.
            device.ThrowIfNull(nameof(device));
            InitializeComponent();

            _device = device;
            _logsDialogViewModel = new LogsDialogViewModel();
            this.DataContext = _logsDialogViewModel;
            // The first load is deferred to the Loaded event, so the window is shown before any
            // network calls begin.
            this.Loaded += OnLoadedAsync;
        }

        /// <summary>
        /// Is called when the dialog is loaded.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        private async void OnLoadedAsync(object sender, RoutedEventArgs e)
        {
            // If the load fails as a whole or its run result is handled as unsuccessful, the
            // fan-out returns null and Logs is set to null. Sources that fail on their own are
            // simply left out of the list.
            _logsDialogViewModel.Logs = await LoadLogsFromAllEndpointsAsync(_logsDialogViewModel.Period).ConfigureAwait(false);
        }

        /// <summary>
        /// Is called if the close button is clicked and closes the dialog.
        /// </summary>
        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            // TryRun wraps the assignment; setting DialogResult closes a window that was opened
            // with ShowDialog.
            this.TryRun(() =>
            {
                this.DialogResult = true;
            });
        }

        /// <summary>
        /// Is called if the load button is clicked and reloads all log entries from all endpoints.
        /// </summary>
        private async void OnLoadButtonClickAsync(object sender, RoutedEventArgs e)
        {
            // Uses the period currently chosen in the view model, so changing the period has no
            // effect until this button is pressed.
            _logsDialogViewModel.Logs = await LoadLogsFromAllEndpointsAsync(_logsDialogViewModel.Period).ConfigureAwait(false);
        }

        /// <summary>
        /// Is called if the exportAll button is clicked and export all logs of all endpoints to a text file.
        /// </summary>
        private async void OnExportAllButtonClick(object sender, RoutedEventArgs e)
        {
            // Loads with LogPeriod.All no matter which period is chosen, and does not touch the
            // displayed list. If the load returns null, ExportLogs writes nothing.
            var logs = await LoadLogsFromAllEndpointsAsync(LogPeriod.All).ConfigureAwait(false);
            // Only the sources that loaded are exported; each failed source has already been
            // reported by its own error box.
            ExportLogs(logs);
        }

        /// <summary>
        /// Is called if the export button is clicked and export the filtered logs to a text file.
        /// </summary>
        private void OnExportButtonClick(object sender, RoutedEventArgs e)
        {
            // Exports what the filter currently shows, not the full Logs list.
            ExportLogs(_logsDialogViewModel.FilteredLogs);
        }

        /// <summary>
        /// Is called if the clear button is clicked and clears all logs of all endpoints.
        /// </summary>
        private async void OnClearAllButtonClick(object sender, RoutedEventArgs e)
        {
            // Updates the displayed list only for the sources the device reports as cleared; a
            // failed source keeps its entries on screen.
            await ClearLogsFromAllEndpointsAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Loads logs from endpoints of the device.
        /// </summary>
        /// <param name="logPeriod">Log Period. E.g. last month or all.</param>
        /// <returns>All log entries.</returns>
        private async Task<List<LogEntryViewModel>> LoadLogsFromAllEndpointsAsync(LogPeriod logPeriod)
        {
            // Entries from the sources that succeed are collected here. One failing source does
            // not stop the other two from being shown.
            List<LogEntryViewModel> logs = new List<LogEntryViewModel>();
            // These are filled inside the TaskRunner lambda. They stay null if the lambda does not
            // get that far, and such a null is treated the same as a reported failure.
            Tuple<Exception, List<LogEntryViewModel>, bool>? managementLogsResult = null;
            Tuple<Exception, List<LogEntryViewModel>, bool>? webServerLogsResult = null;
            Tuple<Exception, List<LogEntryViewModel>, bool>? runtimeLogsResult = null;
            // Returns null if Handle() on the run result reports no success. Otherwise each source
            // is checked on its own.
            if ((await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_ReadingLogData_"), async cancellationToken =>
            {
                // Load logs in parallel.
                var managementLogsTask = LoadLogs(_device.GetBaseUri() + $"/log?logPeriod={logPeriod}", LogSource.Management, cancellationToken);
                // The same logPeriod query parameter goes to all three endpoints. Each task tags
                // its entries with its own LogSource, so the merged list can still be told apart
                // by source.
                var webServerLogsTask = LoadLogs(_device.GetBaseUri() + $"/api/webserver/logs?logPeriod={logPeriod}", LogSource.WebServer, cancellationToken);
                var runtimeLogsTask = LoadLogs(_device.GetBaseUri() + $"/api/loglist?logPeriod={logPeriod}", LogSource.Runtime, cancellationToken);
                // The LoadLogs tasks catch every exception and return a tuple, so WhenAll
                // completes normally. Reading Result afterwards does not block.
                await Task.WhenAll(managementLogsTask, webServerLogsTask, runtimeLogsTask).ConfigureAwait(false);

                // Add results for further processing.
                managementLogsResult = managementLogsTask.Result;
                // Results are copied to the outer variables because the lambda has no return value
                // for TaskRunner to pass back.
                webServerLogsResult = webServerLogsTask.Result;
                runtimeLogsResult = runtimeLogsTask.Result;
            })
            .ConfigureAwait(true))
            .Handle())
            {
                // The source name fills the placeholder, for example "Can't load logs from the:
                // WebServer".
                string errorMessage = "Can't load logs from the: {0}";
                // Item3 is the success flag. A null result or a false flag both count as failure.
                if (managementLogsResult == null || managementLogsResult.Item3 == false)
                {
                    // When an exception is present it is wrapped in a MessageException so the
                    // error box can show the cause. Otherwise only the plain text is shown.
                    if (managementLogsResult?.Item1 != null)
                    {
                        MessageBoxHelper.ShowError(this, new MessageException(string.Format(errorMessage, LogSource.Management), managementLogsResult?.Item1));
                    }
                    else
                    {
                        MessageBoxHelper.ShowError(this, string.Format(errorMessage, LogSource.Management));
                    }
                }
                else
                {
                    // Item2 is the list of entries. It is only added when the success flag is
                    // true.
                    if (managementLogsResult?.Item2 != null)
                    {
                        logs.AddRange(managementLogsResult.Item2);
                    }
                }

                // Same handling as the management source, applied to the web server result.
                if (webServerLogsResult == null || webServerLogsResult.Item3 == false)
                {
                    if (webServerLogsResult?.Item1 != null)
                    {
                        MessageBoxHelper.ShowError(this, new MessageException(string.Format(errorMessage, LogSource.WebServer), webServerLogsResult?.Item1));
                    }
                    else
                    {
                        MessageBoxHelper.ShowError(this, string.Format(errorMessage, LogSource.WebServer));
                    }
                }
                else
                {
                    if (webServerLogsResult?.Item2 != null)
                    {
                        logs.AddRange(webServerLogsResult.Item2);
                    }
                }

                // Same handling again, for the runtime result.
                if (runtimeLogsResult == null || runtimeLogsResult.Item3 == false)
                {
                    if (runtimeLogsResult?.Item1 != null)
                    {
                        MessageBoxHelper.ShowError(this, new MessageException(string.Format(errorMessage, LogSource.Runtime), runtimeLogsResult?.Item1));
                    }
                    else
                    {
                        MessageBoxHelper.ShowError(this, string.Format(errorMessage, LogSource.Runtime));
                    }
                }
                else
                {
                    if (runtimeLogsResult?.Item2 != null)
                    {
                        logs.AddRange(runtimeLogsResult.Item2);
                    }
                }

                // The merge is sorted by Created, newest first, across all sources. For example,
                // management entries from 10:05 and 09:00 and a runtime entry from 09:30 come out
                // in the order 10:05, 09:30, 09:00.
                logs = logs.OrderByDescending(a => a.Created).ToList();
                return logs;
            }

            return null;
        }

        /// <summary>
        /// Loads log entries via the web API.
        /// </summary>
        /// <param name="url">The URL where the logs can be loaded from.</param>
        /// <param name="logSource">Source assigned to the loaded log entries.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>List of log entries.</returns>
        private Task<Tuple<Exception?, List<LogEntryViewModel>?, bool>> LoadLogs(string url, LogSource logSource, CancellationToken cancellationToken)
        {
            // Runs on the thread pool. The cancellation token goes to the HTTP call only, not to
            // Task.Run.
            return System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    // Each call builds its own request message and disposes it; the HttpClient
                    // comes from a shared singleton.
                    using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                    {
                        // Basic authentication: "username:password" is encoded as ASCII bytes and
                        // then as Base64, on every request.
                        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(_device.Username + ":" + _device.Password)));
                        var result = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);
                        // The body is read before the status is checked, because it is needed both
                        // for the error text and for the entries.
                        var data = await result.Content.ReadAsStringAsync().ConfigureAwait(false);

                        if (!result.IsSuccessStatusCode)
                        {
                            string? message = null;
                            try
                            {
                                // Expects an error body such as {"error":"..."}. If the body is
                                // not JSON, is JSON null, or has no "error" property, the
                                // resulting exception is caught and the raw body becomes the
                                // message.
                                var errorObject = JsonConvert.DeserializeObject<JObject>(data);
                                message = errorObject["error"].ToString();
                            }
                            catch (Exception)
                            {
                                message = data;
                            }
                            // Returns an error, no entries and false. Item3 is what the caller
                            // checks.
                            return new Tuple<Exception?, List<LogEntryViewModel>?, bool>(new Exception(message), null, false);
                        }
                        else
                        {
                            // A success body must be a JSON array of LogEntry. A body of "null"
                            // gives a null list, Select then throws, and the outer catch turns
                            // that into a failure.
                            var logEntries = JsonConvert.DeserializeObject<IList<LogEntry>>(data);
                            // Only Message, Created and Level are copied from each entry; Source
                            // is set from the endpoint the entry came from.
                            var logEntryViewModels = logEntries.Select(a => new LogEntryViewModel() { Source = logSource, Message = a.Message, Created = a.Created, Level = a.Level }).ToList();
                            return new Tuple<Exception?, List<LogEntryViewModel>?, bool>(null, logEntryViewModels, true);
                        }
                    }
                }
                catch (Exception error)
                {
                    // All exceptions end up here, including HTTP failures, cancellation and JSON
                    // errors. The task therefore never faults.
                    return new Tuple<Exception?, List<LogEntryViewModel>?, bool>(error, null, false);
                }
            });
        }

        /// <summary>
        /// Exports all dispalyed log entries in the list view.
        /// </summary>
        /// <param name="logs">Logs to export.</param>
        private void ExportLogs(IList<LogEntryViewModel>? logs)
        {
            // A null or empty list writes no file and opens no Explorer window.
            if (logs != null && logs.Count > 0)
            {
                var logsAsString = new StringBuilder();
                foreach (var log in logs)
                {
                    // Writes one line per entry: Level, Created, Source, Message. Created uses the
                    // current culture's ToString format, and commas inside the message are written
                    // unchanged.
                    logsAsString.AppendLine(
                        log.Level.ToString() + "," +
                        log.Created.ToString() + "," +
                        log.Source.ToString() + "," +
                        log.Message);
                }

                // The file name is the device name, two spaces, then a timestamp with 12-hour
                // time, fractional seconds and AM/PM, formatted with the invariant culture.
                // Because of the fractional seconds, repeated exports give different names.
                var filePath = KnownFoldersHelper.GetPath(KnownFolder.Downloads) + @"\" + _device.Name + "  " + DateTime.Now.ToString("MM-dd-yyyy hh-mm-ss.ffff tt", CultureInfo.InvariantCulture) + ".txt";
                File.WriteAllText(filePath, logsAsString.ToString());
                string selectArgs = $"/select, \"{filePath}\"";
                // The /select argument opens Explorer on the Downloads folder with the new file
                // highlighted.
                Process.Start("explorer.exe", selectArgs);
            }
        }

        /// <summary>
        /// Clears logs from all enpoints of the device.
        /// </summary>
        private async Task ClearLogsFromAllEndpointsAsync()
        {
            // These are filled inside the TaskRunner lambda, and a null here is treated as
            // failure, just as in loading.
            Tuple<Exception?, bool>? managementLogsResult = null;
            Tuple<Exception?, bool>? webServerLogResult = null;
            Tuple<Exception?, bool>? runtimeLogsResult = null;

            // Clear logs in parallel.
            if ((await TaskRunner.RunAsync(this, "Clearing log data...", async cancellationToken =>
            {
                var managementLogsTask = ClearLogs(_device.GetBaseUri() + "/log", cancellationToken);
                var webServerLogsTask = ClearLogs(_device.GetBaseUri() + "/api/webserver/logs", cancellationToken);
                // The runtime source is cleared at "/logs", while it is loaded from
                // "/api/loglist".
                var runtimeLogsTask = ClearLogs(_device.GetBaseUri() + "/logs", cancellationToken);
                // The ClearLogs tasks never fault, so WhenAll completes and reading Result does
                // not block.
                await Task.WhenAll(managementLogsTask, webServerLogsTask, runtimeLogsTask).ConfigureAwait(false);

                // Add results for further processing.
                managementLogsResult = managementLogsTask.Result;
                webServerLogResult = webServerLogsTask.Result;
                runtimeLogsResult = runtimeLogsTask.Result;
            })
            .ConfigureAwait(true))
            .Handle())
            {
                string errorMessage = "Can't clear logs from the: {0}";
                // Collects one predicate for each source the device confirmed as cleared. Only
                // entries matching these predicates are handed to the view model for removal.
                var clearedSources = new List<Predicate<LogEntryViewModel>>();
                // Item2 is the success flag in this two-item tuple.
                if (managementLogsResult == null || managementLogsResult.Item2 == false)
                {
                    if (managementLogsResult?.Item1 != null)
                    {
                        MessageBoxHelper.ShowError(this, new MessageException(string.Format(errorMessage, LogSource.Management), managementLogsResult?.Item1));
                    }
                    else
                    {
                        MessageBoxHelper.ShowError(this, string.Format(errorMessage, LogSource.Management));
                    }
                }
                else
                {
                    // The predicate checks only the Source tag that LoadLogs put on each entry.
                    clearedSources.Add((val) => val.Source == LogSource.Management);
                }

                if (webServerLogResult == null || webServerLogResult.Item2 == false)
                {
                    if (webServerLogResult?.Item1 != null)
                    {
                        MessageBoxHelper.ShowError(this, new MessageException(string.Format(errorMessage, LogSource.WebServer), webServerLogResult?.Item1));
                    }
                    else
                    {
                        MessageBoxHelper.ShowError(this, string.Format(errorMessage, LogSource.WebServer));
                    }
                }
                else
                {
                    clearedSources.Add((val) => val.Source == LogSource.WebServer);
                }

                if (runtimeLogsResult == null || runtimeLogsResult.Item2 == false)
                {
                    if (runtimeLogsResult?.Item1 != null)
                    {
                        MessageBoxHelper.ShowError(this, new MessageException(string.Format(errorMessage, LogSource.Runtime), runtimeLogsResult?.Item1));
                    }
                    else
                    {
                        MessageBoxHelper.ShowError(this, string.Format(errorMessage, LogSource.Runtime));
                    }
                }
                else
                {
                    clearedSources.Add((val) => val.Source == LogSource.Runtime);
                }

                // Runs once after all three sources have been checked. With no successes the list
                // passed is empty.
                _logsDialogViewModel.ClearLogs(clearedSources);
            }
        }

        /// <summary>
        /// Clears logs via the hardware API.
        /// </summary>
        /// <param name="url">URL.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Success.</returns>
        private Task<Tuple<Exception?, bool>> ClearLogs(string url, CancellationToken cancellationToken)
        {
            return System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    // Sends an HTTP DELETE with the same Basic-auth header that loading uses.
                    using (var request = new HttpRequestMessage(HttpMethod.Delete, url))
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(_device.Username + ":" + _device.Password)));
                        var result = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);

                        if (!result.IsSuccessStatusCode)
                        {
                            // The body is read only on failure, to get the error text; a
                            // successful response body is ignored.
                            var data = await result.Content.ReadAsStringAsync().ConfigureAwait(false);

                            string? message = null;
                            try
                            {
                                // Same fallback as in loading: the "error" property of a JSON
                                // body, or else the raw body.
                                var errorObject = JsonConvert.DeserializeObject<JObject>(data);
                                message = errorObject["error"].ToString();
                            }
                            catch (Exception)
                            {
                                message = data;
                            }
                            return new Tuple<Exception?, bool>(new Exception(message), false);
                        }
                        else
                        {
                            return new Tuple<Exception?, bool>(null, true);
                        }
                    }
                }
                catch (Exception error)
                {
                    // Any exception, including cancellation, becomes a false result instead of
                    // faulting the task.
                    return new Tuple<Exception?, bool>(error, false);
                }
            });
        }
    }
}
