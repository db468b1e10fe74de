/*
 * Reads, exports and clears the edge service logs of the selected device. Loading and clearing run
 * through TaskRunner with a progress message. Each worker wraps its device call in Task.Run and
 * reports failure as a value (a tuple or false) instead of throwing. Loaded entries become
 * LogEntryViewModel items sorted newest first. Exports write comma-separated lines to a .txt file
 * in Downloads and select it in Explorer.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels.ManageEdge;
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
using Obdenix.Common.Exceptions;

namespace Obdenix.Designer.Views.Administration.ManageEdgeViews;

/// <summary>
/// Interaction logic for Edge1LogsTabView.xaml
/// </summary>
public partial class Edge1LogsTabView : EdgeSettingsTabView
{
    private readonly Edge1LogsTabViewModel _logsDialogViewModel;

    public Edge1LogsTabView()
    {
        InitializeComponent();

        _logsDialogViewModel = new Edge1LogsTabViewModel();
        DataContext = _logsDialogViewModel;
    }

    public bool CanSave => false;

    /// <summary>
    /// Exports a new read from the device rather than the filtered list on screen.
    /// </summary>
    private async void OnExportAllButtonClick(object sender, RoutedEventArgs e)
    {
        var logs = await LoadLogsFromAllEndpointsAsync().ConfigureAwait(false);
        ExportLogs(logs);
    }

    private void OnExportButtonClick(object sender, RoutedEventArgs e)
    {
        // Exports only the entries the view model's filter currently shows.
        ExportLogs(_logsDialogViewModel.FilteredLogs);
    }

    private async void OnClearAllButtonClick(object sender, RoutedEventArgs e)
    {
        await ClearLogsFromAllEndpointsAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Returns null when TaskRunner's result is not handled. Otherwise it returns a list, which is
    /// empty if the load failed after the error has been shown.
    /// </summary>
    private async Task<List<LogEntryViewModel>?> LoadLogsFromAllEndpointsAsync()
    {
        var logs = new List<LogEntryViewModel>();

        Tuple<Exception?, List<LogEntryViewModel>?, bool>? edgeServiceLogsResult = null;

        if ((await TaskRunner.RunAsync(ParentWindow,
                ResourcesHelper.GetValue("_General_ReadingLogData_"), async cancellationToken =>
                {
                    var edgeServiceTask = LoadLogs(cancellationToken);
                    await Task.WhenAll(edgeServiceTask).ConfigureAwait(false);

                    // Task.WhenAll has already finished the task, so reading Result here does not
                    // block.
                    edgeServiceLogsResult = edgeServiceTask.Result;
                }).ConfigureAwait(true)).Handle())
        {
            var message = ResourcesHelper.GetValue("LogsTabView_CanNotLoadLogsFrom_0_");

            // A failed load shows an error. It includes the caught exception when there is one,
            // and otherwise just the message.
            if (edgeServiceLogsResult is not { Item3: true })
            {
                if (edgeServiceLogsResult?.Item1 != null)
                {
                    MessageBoxHelper.ShowError(ParentWindow, new MessageException(string.Format(message), edgeServiceLogsResult?.Item1));
                }
                else
                { 
                    MessageBoxHelper.ShowError(ParentWindow, string.Format(message));
                }
            }
            else if(edgeServiceLogsResult?.Item2 != null)
            {
                logs.AddRange(edgeServiceLogsResult.Item2);
            }
            

            // Sorts newest first by Created, so the latest entries come at the top.
            logs = logs.OrderByDescending(a => a.Created).ToList();

            return logs;
        }

        return null;
    }

    /// <summary>
    /// Returns (exception, entries, success). Every exception is caught, cancellation included, and
    /// comes back as (ex, null, false), so the calling lambda does not throw on a failed read.
    /// </summary>
    private Task<Tuple<Exception?, List<LogEntryViewModel>?, bool>> LoadLogs(CancellationToken cancellationToken)
    {
        return Task.Run(async () =>
        {
            try
            {
                var logEntries = await EdgeHelper.GetEdge1LogsAsync(Device.Identifier, Device.Username, Device.Password, cancellationToken).ConfigureAwait(false);
                var logEntriesViewModel = logEntries.Select(a => new LogEntryViewModel { Message = a.Message, Created = a.Created, Level = a.Level }).ToList();
                return new Tuple<Exception?, List<LogEntryViewModel>?, bool>(null, logEntriesViewModel, true);
            }
            catch (Exception ex)
            {
                return new Tuple<Exception?, List<LogEntryViewModel>?, bool>(ex, null, false);
            }
        });
    }

    private void ExportLogs(IList<LogEntryViewModel>? logs)
    {
        // A null or empty list writes no file and opens no Explorer window.
        if (logs != null && logs.Count > 0)
        {
            var csvLines = new StringBuilder();

            foreach (var line in logs)
            {
                // Each line is level, creation time in the current culture, source and message,
                // separated by commas.
                csvLines.AppendLine(line.Level.ToString() + "," + line.Created.ToString() + "," + line.Source.ToString() + "," + line.Message);

            }
            // The file name is the device name, two spaces and an invariant-culture timestamp,
            // with a .txt extension.
            string filePath = KnownFoldersHelper.GetPath(KnownFolder.Downloads) + "\\" + Device.Name + "  " + DateTime.Now.ToString("MM-dd-yyyy hh-mm-ss.ffff tt", CultureInfo.InvariantCulture) + ".txt"; 
            File.WriteAllText(filePath, csvLines.ToString());

            var args = "/select, \"" + filePath + "\"";
            Process.Start("explorer.exe", args);


        }
    }

    private async Task ClearLogsFromAllEndpointsAsync()
    {
        var edgeServiceLogsResult = false;

        if ((await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("LogsTabView_ClearingLogData_"),
                async cancellationToken =>
                {
                    var edgeServiceTask = ClearLogs(cancellationToken);
                    await Task.WhenAll(edgeServiceTask).ConfigureAwait(false);

                    edgeServiceLogsResult = edgeServiceTask.Result;

                }).ConfigureAwait(true)).Handle())
        {
            var message = ResourcesHelper.GetValue("LogsTabView_Can_tClearLogsFromThe_0_");

            // The error is shown when the device reports false or the call threw; in both cases
            // ClearLogs returns false.
            if (!edgeServiceLogsResult)
            {
                MessageBoxHelper.ShowError(ParentWindow, "Could not delete logs.");
            }

            // The displayed list is cleared whenever TaskRunner's result is handled, even if the
            // device-side delete failed.
            _logsDialogViewModel.ClearLogs();
        }
    }

    private Task<bool> ClearLogs(CancellationToken cancellationToken)
    {
        return Task.Run(async () =>
        {
            try
            {
                // Any exception, cancellation included, becomes false.
                return await EdgeHelper.DeleteEdge1LogFilesAsnyc(Device.Identifier, Device.Username, Device.Password, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return false;
            }
        });
    }

    public override async Task LoadDataAsync()
    {
        // Logs becomes null when the load was not handled, and an empty list when the load failed.
        _logsDialogViewModel.Logs = await LoadLogsFromAllEndpointsAsync().ConfigureAwait(false);
    }
}
