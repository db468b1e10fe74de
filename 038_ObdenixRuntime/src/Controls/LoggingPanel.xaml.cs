/*
 * Shows the application's log entries in a list that can be filtered by level and detached into
 * its own window. Entries arrive through the static Log.OnLogChanged event, which is subscribed on
 * load and removed on unload. Each entry is wrapped in a LogEntryViewModel on the dispatcher,
 * appended to the unfiltered _logs, and added to _logsFiltered when its level's checkbox is
 * checked. Both lists are trimmed to 200 as entries arrive. After every filter rebuild,
 * LogsCollection and _logsFiltered are the same collection object, so the list view sees additions
 * directly. Hiding the panel empties both lists and showing it refills them from
 * Log.GetRecentEntries. Detaching moves the control from its parent panel into a tool window, and
 * closing that window puts it back at the same index.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Runtime.RuntimePageControls.ViewModels;
using Log = Obdenix.Common.Logging.Log;

namespace Obdenix.Runtime.Controls;

public partial class LoggingPanel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Cap on entries kept in _logs and _logsFiltered: BackfillLogs takes only the newest this many
    /// recent entries, and live updates drop the oldest entries beyond it.
    /// </summary>
    private const int MaxLogEntries = 200;

    /// <summary>
    /// Read from the global recent-entries store, not from the panel's lists, so it still reports
    /// errors after the panel has been hidden and cleared; the clear actions reset it through
    /// Log.ClearRecentEntries.
    /// </summary>
    public bool HasErrorLogs
    {
        get
        {
            return Log.GetRecentEntries().Any(p => p.Level is LogLevel.Error or LogLevel.Critical);
        }
    }

    /// <summary>
    /// Together with _originalIndex, records where the control sat before detaching, so
    /// PopupWindow_Closed can reinsert it at the same position in the same panel.
    /// </summary>
    private Panel _originalParent;
    /// <summary>
    /// Set only by the Attach button, so the close handler can tell a deliberate reattach from the
    /// user closing the window.
    /// </summary>
    private bool _isAttaching = false;
    private int _originalIndex;
    private Window _popupWindow;
    /// <summary>
    /// Width of the logs column at detach time; it becomes the popup's width and is restored as the
    /// column width on reattach.
    /// </summary>
    private double _logsColumnWidth;

    /// <summary>
    /// The Visibility binding captured at detach, which is reapplied after the control is put back
    /// into its parent.
    /// </summary>
    private System.Windows.Data.BindingBase _visibilityBinding;
    private ObservableCollection<LogEntryViewModel> _logsCollection = new ObservableCollection<LogEntryViewModel>();

    /// <summary>
    /// Logs from <see cref="Log.OnLogChanged"/> are collected in this list. This list is not filtered.
    /// </summary>
    private FilterableList<LogEntryViewModel> _logs;

    /// <summary>
    /// The logs that are displayed are in this filtered list.
    /// </summary>
    private ObservableCollection<LogEntryViewModel> _logsFiltered;
    
    /// <summary>
    /// Contains the filtered logs (<see cref="_logsFiltered"/>).
    /// </summary>
    public ObservableCollection<LogEntryViewModel> LogsCollection
    {
        get
        {
            return _logsCollection;
        }
        set
        {
            _logsCollection = value;
            OnPropertyChanged(nameof(LogsCollection));
        }
    }

    /// <summary>
    /// Defaults to 250; each change sets LogsColumn to that many pixels through ColumnWidthChanged.
    /// </summary>
    public static readonly DependencyProperty ColumnWidthProperty = DependencyProperty.Register(
        nameof(ColumnWidth), typeof(double), typeof(LoggingPanel), new PropertyMetadata(250.0, ColumnWidthPropertyChanged));

    public double ColumnWidth
    {
        get => (double)GetValue(ColumnWidthProperty);
        set => SetValue(ColumnWidthProperty, value);
    }

    private bool _isDetached;
    /// <summary>
    /// Raises PropertyChanged only on a real change. While it is true, splitter drags do not
    /// persist a width.
    /// </summary>
    public bool IsDetached
    {
        get => _isDetached;
        set
        {
            if (value == _isDetached)
            {
                return;
            }
            _isDetached = value;
            OnPropertyChanged(nameof(IsDetached));
        }
    }

    private static void ColumnWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((LoggingPanel) d).ColumnWidthChanged((double)e.NewValue);
    }

    protected virtual void ColumnWidthChanged(double newValue)
    {
        UpdateSizeOfColumn(newValue);
    }

    /// <summary>
    /// _logs is created and the filter is run before any log subscription, so _logsFiltered and
    /// LogsCollection exist, empty, before OnLoaded or an event can add to them; FilterLogList
    /// reads checkboxes that InitializeComponent has just created.
    /// </summary>
    public LoggingPanel()
    {
        InitializeComponent();

        _logs = new FilterableList<LogEntryViewModel>();
        UpdateLogListFilter();

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Removing before adding keeps a single handler when Loaded fires again, such as after the
        // control is moved between parents.
        Log.OnLogChanged -= OnLogChangedAsync;
        Log.OnLogChanged += OnLogChangedAsync;
        IsVisibleChanged -= OnIsVisibleChanged;
        IsVisibleChanged += OnIsVisibleChanged;

        // Backfill only when visible and still empty; a later show is handled by
        // OnIsVisibleChanged.
        if (IsVisible && _logs.Count == 0)
        {
            BackfillLogs();
        }
    }

    private void BackfillLogs()
    {
        var recent = Log.GetRecentEntries();
        // Starts at the newest MaxLogEntries entries: with 350 recent entries, i runs from 150 to
        // 349 (200 entries); with 40, from 0. Each entry passes FilterLogList, so the shown list
        // matches the checkboxes.
        for (int i = System.Math.Max(0, recent.Count - MaxLogEntries); i < recent.Count; i++)
        {
            var entry = new LogEntryViewModel(recent[i]);
            _logs.Add(entry);

            if (FilterLogList(entry))
            {
                _logsFiltered.Add(entry);
            }
        }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        IsVisibleChanged -= OnIsVisibleChanged;
        Log.OnLogChanged -= OnLogChangedAsync;
    }

    /// <summary>
    /// The pattern skips any NewValue that is not a boxed bool.
    /// </summary>
    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is not bool isVisible)
        {
            return;
        }

        // Clear collections when panel is hidden to save memory
        if (!isVisible)
        {
            _logs?.Clear();
            _logsFiltered?.Clear();
            return;
        }

        BackfillLogs();
    }

    /// <summary>
    /// An async void handler, so TaskCanceledException is caught both inside and around the
    /// dispatched work to keep cancellation from escaping. The view model is built on the raising
    /// thread, and all collection changes happen inside Dispatcher.RunAsync.
    /// </summary>
    private async void OnLogChangedAsync(object sender, LogEntry e)
    {
        try
        {
            var logEntryExtended = new LogEntryViewModel(e);

            await Dispatcher.RunAsync(async () =>
            {
                try
                {
                    // Skip UI updates when panel is not visible
                    if (!IsVisible)
                    {
                        return;
                    }

                    // Rewrites the shared LogEntry: "INTERNAL ERROR: " plus the message, then "\n
                    // => " and the location only when the location is non-empty. Clearing
                    // Exception stops the next check from replacing the message with the exception
                    // text.
                    if (e.Exception is RuntimeApplicationException exception)
                    {
                        string location = exception.GetLocation();
                        e.Message = "INTERNAL ERROR: " + exception.Message + (location.IsNotNullOrEmpty() ? "\n => " : string.Empty) + location;
                        e.Exception = null;
                    }

                    if (e.Message.IsNullOrEmpty() && e.Exception != null)
                    {
                        e.Message = e.Exception.ToString();
                    }

                    _logs.Add(logEntryExtended);

                    // Trim oldest entries to prevent unbounded memory growth
                    while (_logs.Count > MaxLogEntries)
                    {
                        var removed = _logs[0];
                        _logs.RemoveAt(0);
                        _logsFiltered?.Remove(removed);
                    }

                    if (FilterLogList(logEntryExtended))
                    {
                        _logsFiltered.Add(logEntryExtended);

                        // The filtered list gets its own cap, because it can hold entries that
                        // were added by a backfill.
                        while (_logsFiltered.Count > MaxLogEntries)
                        {
                            _logsFiltered.RemoveAt(0);
                        }
                    }

                    if (LogsCollection.Count <= 0)
                    {
                        return;
                    }

                    if (LogListAutoscroll.IsChecked != true)
                    {
                        return;
                    }

                    // The 70 ms wait happens before the visual tree is inspected, so the scroll
                    // runs after the new item has had a chance to be laid out.
                    await Task.Delay(70);

                    if (VisualTreeHelper.GetChildrenCount(LogsListView.LogList) <= 0)
                    {
                        return;
                    }

                    // Expects the list's first child's first child to be its ScrollViewer; if the
                    // template differs, no scroll happens.
                    if (VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(LogsListView.LogList, 0), 0) is ScrollViewer scrollViewer)
                    {
                        scrollViewer.ScrollToBottom();
                    }
                }
                catch (TaskCanceledException)
                {
                }
            });
        }
        catch (TaskCanceledException)
        {
        }
    }

    /// <summary>
    /// Returns true only when the checkbox for the entry's level is checked; an unchecked or null
    /// IsChecked, or any other level, hides the entry. For example, a Warning with
    /// LogListFilterWarning checked is shown.
    /// </summary>
    private bool FilterLogList(LogEntryViewModel entry)
    {
        if (entry.Level == LogLevel.Verbose && LogListFilterVerbose.IsChecked == true)
        {
            return true;
        }

        if (entry.Level == LogLevel.Info && LogListFilterInfo.IsChecked == true)
        {
            return true;
        }

        if (entry.Level == LogLevel.Warning && LogListFilterWarning.IsChecked == true)
        {
            return true;
        }

        if (entry.Level == LogLevel.Critical && LogListFilterCritical.IsChecked == true)
        {
            return true;
        }

        if (entry.Level == LogLevel.Error && LogListFilterError.IsChecked == true)
        {
            return true;
        }

        if (entry.Level == LogLevel.User && LogListFilterUser.IsChecked == true)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Updates the <see cref="_logsFiltered"/> property by re-evaluating the <see cref="_logs"/> collection.
    /// </summary>
    private void UpdateLogListFilter()
    {
        // Builds a new collection from the surviving _logs items and assigns it to both fields;
        // the LogsCollection setter raises PropertyChanged so the bound list switches to the new
        // instance.
        LogsCollection = _logsFiltered = new ObservableCollection<LogEntryViewModel>(_logs.Filter(FilterLogList));
    }

    private void UpdateSizeOfColumn(double newWidth)
    {
        LogsColumn.Width = new GridLength(newWidth);
    }

    /// <summary>
    /// Persists the column's rounded ActualWidth to the runtime configuration and saves it; any
    /// failure is logged, not thrown. Math.Round rounds halves to even by default, so 312.6 becomes
    /// 313 and 312.5 becomes 312.
    /// </summary>
    private async void SplitterOnDragCompletedAsync(object sender, DragCompletedEventArgs e)
    {
        if (IsDetached)
        {
            return;
        }

        RuntimePage page = RuntimePage.Current;
        try
        {
            page.RuntimeConfiguration.LoggingPanelWidth = Math.Round(LogsColumn.ActualWidth);
            await page.RuntimeConfiguration.SaveXmlAsync();
        }
        catch
        {
            Log.Error("Unable to save logging panel width in configuration.");
        }
    }

    private void LogListAutoscroll_OnChecked(object sender, RoutedEventArgs e)
    {
        if (_logs != null && LogsCollection.Count > 0)
        {
            LogsListView.LogList.ScrollIntoView(LogsCollection[LogsCollection.Count - 1]);
        }
    }

    private void LogListAutoscroll_OnUnchecked(object sender, RoutedEventArgs e)
    {
        if (_logs != null && LogsCollection.Count > 0)
        {
            // Unchecking jumps to the selected item, or to the first entry when nothing is
            // selected.
            LogsListView.LogList.ScrollIntoView(LogsListView.LogList.SelectedItem ?? LogsCollection[0]);
        }
    }

    private void OnLogListFilterChecked(object sender, RoutedEventArgs e)
    {
        // Checkbox events can fire during InitializeComponent, before the constructor has created
        // _logs, so the null check skips those early calls.
        if (_logs != null)
        {
            UpdateLogListFilter();
        }
    }

    private void OnLogListFilterUnchecked(object sender, RoutedEventArgs e)
    {
        if (_logs != null)
        {
            UpdateLogListFilter();
        }
    }

    private void OnLogListClearButtonClick(object sender, RoutedEventArgs e)
    {
        if (_logs == null)
        {
            return;
        }

        // Clears the local list and the global store, and the rebuild then gives the view a new
        // empty collection.
        _logs.Clear();

        Log.ClearRecentEntries();

        UpdateLogListFilter();
    }

    /// <summary>
    /// Clears the collections in place, not by replacing them, so bindings keep the same instance.
    /// </summary>
    public void ClearLogs()
    {
        Log.ClearRecentEntries();
        if (_logs.Count > 0)
        {
            _logs.Clear();
            _logsFiltered.Clear();
            LogsCollection.Clear();
        }
    }

    private void DetachButton_OnClick(object sender, RoutedEventArgs e)
    {
        IsDetached = true;
        // The binding must be captured before the control is reparented.
        _visibilityBinding = BindingOperations.GetBindingBase(this, VisibilityProperty);

        #region Grid collapse
        // Collapses the first and splitter columns so the logs column fills the popup window.
        FirstColumn.Width = new GridLength(0);
        SplitterColumn.Width = new GridLength(0);
        LogsColumn.Width = new GridLength(1, GridUnitType.Star);
        #endregion

        _originalParent = VisualTreeHelper.GetParent(this) as Panel;
        // ActualWidth still reflects the last layout, the width before the star change above,
        // because no layout pass has run in between.
        _logsColumnWidth = LogsColumn.ActualWidth;
        
        if (_originalParent != null)
        {
            _originalIndex = _originalParent.Children.IndexOf(this);
            // The control has to leave its parent panel before it can become the window's Content.
            // The window height is 80% of the main window: 900 gives 720.
            _originalParent.Children.Remove(this);

            Window mainWindow = Application.Current.MainWindow;
            
            if (mainWindow != null)
            {
                _popupWindow = new Window
                {
                    Title = "Logs",
                    Content = this,
                    Width = _logsColumnWidth,
                    Height = mainWindow.ActualHeight * 0.8,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ResizeMode = ResizeMode.CanResize,
                    WindowStyle = WindowStyle.ToolWindow,
                    AllowsTransparency = false,
                    Owner = mainWindow
                };
            }
            
            _popupWindow.Closed += PopupWindow_Closed;
            _popupWindow.Show();
        }
    }

    /// <summary>
    /// Clearing Content releases the control from the closing window so it can be inserted back
    /// into the original panel. The grid then gets its star, 8-pixel splitter and saved logs widths
    /// back. The page's log toggle runs whether or not a parent was found.
    /// </summary>
    private void PopupWindow_Closed(object sender, EventArgs e)
    {
        _popupWindow.Content = null;
        if (_originalParent != null)
        {
            FirstColumn.Width = new GridLength(1, GridUnitType.Star);
            SplitterColumn.Width = new GridLength(8);
            LogsColumn.Width = new GridLength(_logsColumnWidth);

            _originalParent.Children.Insert(_originalIndex, this);
            
            if (_visibilityBinding != null)
            {
                // if this is not our proper attaching, we just restore visibility which would have been collapsed. This
                // may happen if user closes the window by clicking the close button
                if (_isAttaching == false && Parent is FrameworkElement parent)
                    ((RuntimePageViewModel)parent.DataContext).LogPanelVisibility = Visibility.Collapsed;

                SetBinding(VisibilityProperty, _visibilityBinding);
            }

            IsDetached = false;
        }

        _isAttaching = false;
        
        RuntimePage.Current.ToggleShowLog();
    }
 
    /// <summary>
    /// Closing the window raises Closed, and PopupWindow_Closed does the actual reattach; this
    /// requires an earlier detach.
    /// </summary>
    public void Attach()
    {
        _popupWindow.Close();
    }

    private void AttachButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Must be set before Attach, because the close handler reads it synchronously.
        _isAttaching = true;
        Attach();
    }

    private void OnShowPackageFolderClick(object sender, RoutedEventArgs e)
    {
        // show the folder of the obdenix
        var viewer = RuntimePage.Current.ViewerEngine;
        if (viewer != null)
        {
            // Opens the folder returned by FolderHelper.GetObdenixFolder for the viewer's
            // ObdenixID with the shell, only when a viewer exists and the folder is on disk.
            var folder = FolderHelper.GetObdenixFolder(viewer.ObdenixID);
            if (folder.Exists)
            {
                Process.Start(new ProcessStartInfo(folder.FullName) { UseShellExecute = true });
            }
        }        
    }

    private async void ExecuteUserScriptButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Evaluates the text box contents as a script named "UserEnteredScript"; a null anywhere
        // in the chain skips it.
        var evaluation = RuntimePage.Current?.ViewerEngine?.ScriptEvaluator?.EvalAsync(this.UserScriptTextBox.Text, "UserEnteredScript");
        if (evaluation != null)
        {
            await evaluation;
        }
    }
}
