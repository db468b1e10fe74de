/*
 * Backs the data debugger preview panel. SetSelectedItem cancels any pending action, stores the
 * chosen tree node, and LoadData fills the grid, script, parameter and timing properties that fit
 * that node's type. DoAction runs a node's script function or reloads its list on a background
 * task. If the node was selected when the action started, it then re-runs LoadData on the
 * dispatcher. While the panel is visible, error and exception log entries are kept newest-first in
 * LogsCollection, capped at MaxLogEntries. FilteredLogs shows only the entries whose error
 * parameters name the selected node's function or data flow.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Controls.DataDebugger;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime.RuntimePageControls.ViewModels;

public class DataDebuggerPreviewViewModel : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Upper bound on LogsCollection. It is enforced both when live entries arrive and when
    /// SetPanelVisible backfills from recent entries.
    /// </summary>
    private const int MaxLogEntries = 200;
    
    /// <summary>
    /// The setter refreshes FilteredLogs because FilterLogEntry reads the selected node. Without
    /// the refresh, the log list would keep the filter result of the previous node.
    /// </summary>
    public DataDebuggerTreeViewNodeItem SelectedDataExplorerItem
    {
        get => _selectedDataExplorerItem;
        set
        {
            if (Equals(value, _selectedDataExplorerItem))
            {
                return;
            }

            _selectedDataExplorerItem = value;
            OnPropertyChanged();
            _filteredLogs?.Refresh();
        }
    }

    public DataTable GridDataTable
    {
        get => _gridDataTable;
        set
        {
            if (Equals(value, _gridDataTable))
            {
                return;
            }

            _gridDataTable = value;
            OnPropertyChanged();
        }
    }

    public String ScriptContent
    {
        get => _scriptContent;
        set
        {
            if (Equals(value, _scriptContent))
            {
                return;
            }

            _scriptContent = value;
            OnPropertyChanged();
        }
    }

    public List<FunctionScriptParameterInput> ScriptParameters
    {
        get => _scriptParameters;
        set
        {
            if (Equals(value, _scriptParameters))
            {
                return;
            }

            _scriptParameters = value;
            OnPropertyChanged();
        }
    }

    public DataTable VariablesGridDataTable
    {
        get => _variablesGridDataTable;
        set
        {
            if (Equals(value, _variablesGridDataTable))
            {
                return;
            }

            _variablesGridDataTable = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Nullable Equals compares the underlying values, and two nulls count as equal, so setting
    /// null over null raises no notification.
    /// </summary>
    public TimeSpan? AverageLoadTime
    {
        get => _averageLoadTime;
        set
        {
            if (value.Equals(_averageLoadTime))
            {
                return;
            }

            _averageLoadTime = value;
            OnPropertyChanged();
        }
    }

    public TimeSpan? LastLoadTime
    {
        get => _lastLoadTime;
        set
        {
            if (value.Equals(_lastLoadTime))
            {
                return;
            }

            _lastLoadTime = value;
            OnPropertyChanged();
        }
    }

    public int? RowsCount
    {
        get => _rowsCount;
        set
        {
            if (value.Equals(_rowsCount))
            {
                return;
            }

            _rowsCount = value;
            OnPropertyChanged();
        }
    }

    public DateTime? LastReloadTime
    {
        get => _lastReloadTime;
        set
        {
            if (value.Equals(_lastReloadTime))
            {
                return;
            }

            _lastReloadTime = value;
            OnPropertyChanged();
        }
    }

    public bool IsInAction
    {
        get => _isInAction;
        set
        {
            if (value == _isInAction)
            {
                return;
            }
            
            _isInAction = value;
            OnPropertyChanged();
        }
    }

    public ObservableCollection<LogEntryViewModel> LogsCollection
    {
        get => _logsCollection;
        set
        {
            if (Equals(value, _logsCollection)) return;
            _logsCollection = value;
            OnPropertyChanged();
        }
    }

    public ICollectionView FilteredLogs
    {
        get => _filteredLogs;
        private set
        {
            if (Equals(value, _filteredLogs)) return;
            _filteredLogs = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The view wraps LogsCollection, so inserts and removals show up already filtered. The log
    /// subscription made here is removed only in Dispose.
    /// </summary>
    public DataDebuggerPreviewViewModel()
    {
        LogsCollection = new ObservableCollection<LogEntryViewModel>();

        FilteredLogs = new CollectionViewSource
        {
            Source = LogsCollection
        }.View;

        FilteredLogs.Filter = FilterLogEntry;
        
        Log.OnLogChanged += OnLogChangedAsync;
    }

    /// <summary>
    /// An entry passes only when the selected node is a Timer, ScriptFunction, FunctionEvent or
    /// DataFlow, and the entry's ErrorDetails.ErrorParameters holds a matching non-empty string.
    /// For example, with a FunctionScript named "Calc" selected, only entries whose "FunctionName"
    /// parameter is "Calc" are shown. With nothing selected, every entry is hidden.
    /// </summary>
    private bool FilterLogEntry(object item)
    {
        var logEntry = item as LogEntryViewModel;
        if (logEntry == null)
        {
            return false;
        }

        var selectedItem = _selectedDataExplorerItem;
        if (selectedItem == null)
        {
            return false;
        }

        // At most one of these names is filled, chosen by node type. A node whose Object has an
        // unexpected type leaves both empty and matches nothing.
        var functionName = string.Empty;
        var dataFlowName = string.Empty;
        switch (selectedItem.Type)
        {
            case DataDebuggerTreeViewNodeItemTypes.Timer:
                if (selectedItem.Object is Timer timer)
                {
                    functionName = timer.ScriptFuncName;
                }

                break;
            case DataDebuggerTreeViewNodeItemTypes.ScriptFunction:
                if (selectedItem.Object is FunctionScript function)
                {
                    functionName = function.Name;
                }

                break;
            case DataDebuggerTreeViewNodeItemTypes.FunctionEvent:
                if (selectedItem.Object is Event event1)
                {
                    functionName = event1.ScriptFuncName;
                }

                break;
            case DataDebuggerTreeViewNodeItemTypes.DataFlow:
                if (selectedItem.Object is QueryListElement flowElement)
                {
                    dataFlowName = flowElement.Name;
                }

                break;
        }

        object logFunctionName;
        // The comparison uses string ==, so it is exact and case-sensitive. An entry missing the
        // key, or holding an empty or non-string value, is hidden.
        if (!string.IsNullOrWhiteSpace(functionName))
        {
            if (logEntry.ErrorDetails?.ErrorParameters?.TryGetValue("FunctionName", out logFunctionName) == true)
            {
                if (logFunctionName is string str && !string.IsNullOrEmpty(str))
                {
                    return functionName == str;
                }
            }

            return false;
        }
        
        object logDataFlowName;
        if (!string.IsNullOrWhiteSpace(dataFlowName))
        {
            if (logEntry.ErrorDetails?.ErrorParameters?.TryGetValue("DataFlowName", out logDataFlowName) == true)
            {
                if (logDataFlowName is string str && !string.IsNullOrEmpty(str))
                {
                    return dataFlowName == str;
                }
            }

            return false;
        }

        // Variables, Channel and Connection nodes never show log entries.
        return false;
    }

    /// <summary>
    /// Entries that arrive while the panel is hidden are dropped and not buffered. Only Error and
    /// Exception levels are kept; the newest is inserted at index 0 and the oldest are trimmed from
    /// the end.
    /// </summary>
    private void OnLogChangedAsync(object? sender, LogEntry e)
    {
        if (!_isPanelVisible)
        {
            return;
        }
        
        switch (e.Level)
        {
            case LogLevel.Exception:
            case LogLevel.Error:
                LogsCollection.Insert(0, new LogEntryViewModel(e));
                // With 200 entries already present, one insert makes 201, and this loop removes
                // the single oldest entry at the tail.
                while (LogsCollection.Count > MaxLogEntries)
                {
                    LogsCollection.RemoveAt(LogsCollection.Count - 1);
                }
                break;
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;


    /// <summary>
    /// Hiding the panel clears the list so it takes no memory while unseen. Showing it walks the
    /// recent entries from last to first and appends each error or exception. The last entry of
    /// that list therefore lands at index 0, matching the insert-at-front order of live entries.
    /// The walk stops once MaxLogEntries are collected.
    /// </summary>
    public void SetPanelVisible(bool isVisible)
    {
        _isPanelVisible = isVisible;
        if (!isVisible)
        {
            LogsCollection.Clear();
            return;
        }

        var recentEntries = Log.GetRecentEntries();
        for (int i = recentEntries.Count - 1; i >= 0 && LogsCollection.Count < MaxLogEntries; i--)
        {
            var entry = recentEntries[i];
            switch (entry.Level)
            {
                case LogLevel.Exception:
                case LogLevel.Error:
                    LogsCollection.Add(new LogEntryViewModel(entry));
                    break;
            }
        }
    }
    
    /// <summary>
    /// Unsubscribes from the log first so no further entries are added. It then cancels and
    /// disposes the token of any action still running.
    /// </summary>
    public void Dispose()
    {
        Log.OnLogChanged -= OnLogChangedAsync;
        
        _actionCancellationTokenSource?.Cancel();
        _actionCancellationTokenSource?.Dispose();
    }
    
    /// <summary>
    /// CallerMemberName fills in the name of the property whose setter calls this.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Replaced on every DoAction. It is cancelled by SetSelectedItem, by the next DoAction and by
    /// Dispose.
    /// </summary>
    private CancellationTokenSource _actionCancellationTokenSource;
    private DataDebuggerTreeViewNodeItem _selectedDataExplorerItem;

    private DataTable _gridDataTable;
    private bool _isInAction;

    private DataTable _variablesGridDataTable;
    private string _scriptContent;
    private List<FunctionScriptParameterInput> _scriptParameters;
    private ObservableCollection<LogEntryViewModel> _logsCollection;
    private ICollectionView _filteredLogs;
    /// <summary>
    /// Gates OnLogChangedAsync and is set only through SetPanelVisible.
    /// </summary>
    private bool _isPanelVisible;

    private TimeSpan? _averageLoadTime;
    private TimeSpan? _lastLoadTime;
    private DateTime? _lastReloadTime;
    private int? _rowsCount;

    /// <summary>
    /// Cancelling first stops a reload that is still running from posting its results over the new
    /// selection. IsInAction is cleared at once instead of waiting for the cancelled task's finally
    /// block. The new item must not be null, because LoadData reads its Type without a check.
    /// </summary>
    public void SetSelectedItem(DataDebuggerTreeViewNodeItem eNewValue)
    {
        _actionCancellationTokenSource?.Cancel();
        SelectedDataExplorerItem = eNewValue;
        IsInAction = false;
        
        LoadData();
    }

    /// <summary>
    /// Fills only the properties of the selected node's kind. Properties that belong to other kinds
    /// keep their previous values; for example, GridDataTable stays after switching to a Timer
    /// node.
    /// </summary>
    private void LoadData()
    {
        if (SelectedDataExplorerItem.Type == DataDebuggerTreeViewNodeItemTypes.Variables)
        {
            // A Variables node's Object is expected to be a List<DataElement>. Each element
            // becomes one all-string row, and its type label comes from its concrete class, with
            // "Unknown" for any other class.
            var elements = SelectedDataExplorerItem.Object as List<DataElement>;
            var dataTable = new DataTable();
            dataTable.Columns.Add("Type", typeof(string));
            dataTable.Columns.Add("Name", typeof(string));
            dataTable.Columns.Add("Value", typeof(string));
            dataTable.Columns.Add("Last change", typeof(string));

            foreach (DataElement element in elements)
            {
                var type = element is ObdenixNumberElement ? "Number" :
                    element is ObdenixStringElement ? "String" :
                    element is ObdenixBooleanElement ? "Boolean" :
                    "Unknown";
                var name = element.Name;
                // Null values and null last-change times show as empty cells.
                var value = element.Value?.ToString() ?? "";
                var lastChange = element.LastChange?.ToString() ?? "";

                dataTable.Rows.Add(type, name, value, lastChange);
            }

            VariablesGridDataTable = dataTable;
            return;
        }

        switch (SelectedDataExplorerItem.Type)
        {
            case DataDebuggerTreeViewNodeItemTypes.DataFlow:
            case DataDebuggerTreeViewNodeItemTypes.Channel:
            case DataDebuggerTreeViewNodeItemTypes.Connection:
                // DataFlow, Channel and Connection nodes are expected to hold a ListElement. Its
                // ToDataTable snapshot feeds the main grid.
                var data = SelectedDataExplorerItem.Object as ListElement;

                var gridDt = data.ToDataTable();
                
                object tempObject = SelectedDataExplorerItem.Object;
                SelectedDataExplorerItem.Object = null;
                SelectedDataExplorerItem.Object = tempObject;
                
                GridDataTable = gridDt;

                // Only reloadable lists carry timing statistics. For a plain ListElement the three
                // timing properties keep whatever they last held.
                if (data is ReloadableListElement reloadable)
                {
                    AverageLoadTime = reloadable.AverageLoadTime;
                    LastLoadTime = reloadable.LastLoadTime;
                    LastReloadTime = reloadable.LastReloadTime;
                }
        
                // RowsCount becomes null when the list has no Items collection.
                RowsCount = data.Items?.Count;
                break;
            case DataDebuggerTreeViewNodeItemTypes.Timer:
            case DataDebuggerTreeViewNodeItemTypes.ScriptFunction:
            case DataDebuggerTreeViewNodeItemTypes.FunctionEvent:
                // Function-like nodes have no rows, so RowsCount stays null. The timing values are
                // reset and then replaced from FunctionStatsManager below.
                AverageLoadTime = null;
                LastLoadTime = null;
                LastReloadTime = null;
                RowsCount = null;

                object item = SelectedDataExplorerItem.Object;
                string functionName = string.Empty;
                switch (SelectedDataExplorerItem.Type)
                {
                    case DataDebuggerTreeViewNodeItemTypes.Timer:
                        if (item is Timer timer)
                        {
                            ScriptContent = timer.Script;
                            functionName = timer.ScriptFuncName;
                        }
                        break;
                
                    case DataDebuggerTreeViewNodeItemTypes.ScriptFunction:
                        if (item is FunctionScript function)
                        {
                            functionName = function.Name;
                            ScriptContent = function.ExecutableScript;
                            // Rebuilds the editable parameter list from the function's declared
                            // parameters with type defaults. Any values entered for an earlier
                            // selection are discarded. Timer and event nodes leave
                            // ScriptParameters unchanged.
                            ScriptParameters = function.Parameters.Select(p => new FunctionScriptParameterInput
                            {
                                ParameterName = p.ParameterName,
                                ParameterType = p.ParameterType,
                                Value = GetFunctionDefaultValue(p)
                            }).ToList();
                        }
                        break;
                
                    case DataDebuggerTreeViewNodeItemTypes.FunctionEvent:
                        if (item is Event event1)
                        {
                            functionName = event1.ScriptFuncName;
                            ScriptContent = event1.Script;
                        }
                        break;
                }

                // Stats are looked up by script function name. When the Object did not match its
                // node type, the name stays empty. A null result sets all three timing properties
                // to null.
                var functionLoadStats = FunctionStatsManager.GetStatsByFunctionName(functionName);
                AverageLoadTime = functionLoadStats?.AverageLoadingTime;
                LastLoadTime = functionLoadStats?.LastReloadLoadingTime;
                LastReloadTime = functionLoadStats?.LastReload;
                break;
        }
    }

    /// <summary>
    /// Whether the results are shown is decided from the selection at the time of the call, since
    /// the node is compared with SelectedDataExplorerItem using ==. Each call cancels the previous
    /// action's token and makes a new one. Script work runs on the thread pool, and LoadData is
    /// sent back through Dispatcher.Invoke because it sets bound properties.
    /// </summary>
    public void DoAction(DataDebuggerTreeViewNodeItem? treeViewNodeItem)
    {
        var isViewingThisItem = treeViewNodeItem == SelectedDataExplorerItem;
        _actionCancellationTokenSource?.Cancel();
        _actionCancellationTokenSource = new CancellationTokenSource();
        var token = _actionCancellationTokenSource.Token;

        if (treeViewNodeItem is { Type: DataDebuggerTreeViewNodeItemTypes.Timer })
        {
            if (treeViewNodeItem.Object is not Timer timer)
            {
                return;
            }

            _ = Task.Run(async () =>
            {
                // The timer's script receives a context built from the timer's name and its
                // current run count.
                var ctx = new TimerContextUserData(new TimerContext(timer.Name, timer.CurrentRunCount));
                await ScriptHelper.EvalFuncAsync(timer.ScriptFuncName, ctx).ConfigureAwait(false);
                
                if (isViewingThisItem)
                {
                    Application.Current.Dispatcher.Invoke(LoadData);
                }
            }, token);
            return;
        }

        if (treeViewNodeItem is { Type: DataDebuggerTreeViewNodeItemTypes.FunctionEvent })
        {
            if (treeViewNodeItem.Object is not Event reloadEvent)
            {
                return;
            }

            _ = Task.Run(async () =>
            {
                await ScriptHelper.EvalFuncAsync(reloadEvent.ScriptFuncName).ConfigureAwait(false);
                
                if (isViewingThisItem)
                {
                    Application.Current.Dispatcher.Invoke(LoadData);
                }
            }, token);
            return;
        }

        if (treeViewNodeItem is { Type: DataDebuggerTreeViewNodeItemTypes.ScriptFunction })
        {
            if (treeViewNodeItem.Object is not FunctionScript script)
            {
                return;
            }

            // Arguments follow the order of ScriptParameters as built in LoadData when this node is
            // selected; otherwise each parameter gets its type default.
            var args = isViewingThisItem && ScriptParameters != null
                ? ScriptParameters.Select(p => p.Value).ToArray()
                : script.Parameters.Select(p => GetFunctionDefaultValue(p)).ToArray();

            // The token given to Task.Run only prevents the task from starting if cancellation
            // comes first; the script evaluation itself does not receive it.
            _ = Task.Run(async () =>
            {
                var result = await ScriptHelper.EvalFuncAsync(script.Name, args).ConfigureAwait(false);
                
                if (isViewingThisItem)
                {
                    Application.Current.Dispatcher.Invoke(LoadData);
                }
            }, token);
            return;
        }

        // Variables nodes have nothing to run, so the action just takes a fresh snapshot when the
        // node is on screen.
        if (treeViewNodeItem is { Type: DataDebuggerTreeViewNodeItemTypes.Variables })
        {
            if (isViewingThisItem)
            {
                LoadData();
            }
            return;
        }

        // Data nodes that cannot reload only refresh the view.
        if (treeViewNodeItem.Object is not ReloadableListElement reloadable)
        {
            if (isViewingThisItem)
            {
                LoadData();
            }
            return;
        }

        // Set before the task starts so the panel shows as busy right away. The finally block
        // below clears it again.
        if (isViewingThisItem)
        {
            IsInAction = true;
        }
        
        _ = Task.Run(async () =>
        {
            try
            {
                if (isViewingThisItem)
                {
                    // Task.Delay observes the token, so selecting another node within 500 ms
                    // cancels the action before ReloadAsync begins.
                    await Task.Delay(500, token);
                }
                
                // ReloadAsync does not take the token, so once started it runs to completion. The
                // check after it keeps LoadData from running for a cancelled action.
                token.ThrowIfCancellationRequested();
                await reloadable.ReloadAsync();
                token.ThrowIfCancellationRequested();

                if (isViewingThisItem)
                {
                    Application.Current.Dispatcher.Invoke(LoadData);
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Runs on cancellation and on any other exception as well, so the busy flag is
                // always cleared for the node being viewed.
                if (isViewingThisItem)
                {
                    Application.Current.Dispatcher.Invoke(() => IsInAction = false);
                }
            }
        }, token);
    }

    /// <summary>
    /// Gives type defaults: Number maps to the boxed int 0, String to an empty string, Boolean to
    /// false, and any other type to null.
    /// </summary>
    private static object? GetFunctionDefaultValue(FunctionScriptParameter p)
    {
        return p.ParameterType switch
        {
            FunctionScriptParameterType.Number => 0,
            FunctionScriptParameterType.String => string.Empty,
            FunctionScriptParameterType.Boolean => false,
            _ => null
        };
    }
}
