/*
 * Toolbar for the runtime preview that toggles full-screen mode, the log panel and the data
 * debugger, and closes the app, keeping each button's icon, tooltip and brush in step with the
 * state it reads from RuntimePage.Current. While loaded, it listens to the static Log.OnLogChanged
 * event. On an Error or Critical entry it switches the log button to a warning icon, unless the
 * log is currently shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Controls;

public partial class PreviewPanel : UserControl
{
    public PreviewPanel()
    {
        InitializeComponent();

        // Both brushes are resolved once from resources and reused for every icon change.
        _previewPanelBackground = (SolidColorBrush)FindResource("PreviewPanelBackground");
        _previewPanelForeground = (SolidColorBrush)FindResource("PreviewPanelForeground");
        this.ToggleFullScreenMode.Icon = "pb_icon_shrink";

        Loaded += OnLoaded;
    }

    private readonly SolidColorBrush _previewPanelBackground;
    private readonly SolidColorBrush _previewPanelForeground;

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Unloaded is attached here and removes itself on unload, so each load pairs one log
        // subscription with one removal.
        Log.OnLogChanged += OnLogEntryChanged;
        Unloaded += OnUnloaded;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        Unloaded -= OnUnloaded;
        Log.OnLogChanged -= OnLogEntryChanged;
    }

    private void OnLogEntryChanged(object sender, LogEntry e)
    {
        // Null entries and any level other than Error or Critical are ignored.
        if (e?.Level is not (LogLevel.Error or LogLevel.Critical))
        {
            return;
        }

        Dispatcher.BeginInvoke(() =>
        {
            // A "pb_icon_hide" icon means the log is shown, so no warning is set then.
            if (ShowLog.Icon != "pb_icon_hide")
            {
                SetShowLogWarningIcon();   
            }
        });
    }

    private void SetShowLogWarningIcon()
    {
        // Red icon on the background brush when the recent entries contain an Error or Critical;
        // otherwise the plain warning icon on the foreground brush.
        ShowLog.Icon = RuntimePage.Current.LoggingPanel.HasErrorLogs
            ? "pb_icon_warning_red"
            : "pb_icon_warning";
            
        (this.ShowLog).Foreground = RuntimePage.Current.LoggingPanel.HasErrorLogs
            ? _previewPanelBackground
            : _previewPanelForeground;
    }

    private void OnLogoGridMouseDown(object sender, MouseButtonEventArgs e)
    {
    }

    private void OnToggleFullScreenModeButtonClick(object sender, RoutedEventArgs e)
    {
        var page = RuntimePage.Current;
        if (page.IsFullScreenMode())
        {
            page.ExitFullScreenMode();
            UpdateFullScreenModeButton(false);
        }
        else
        {
            // The button only changes when entering full-screen mode succeeds.
            if (page.TryEnterFullScreenMode())
            {
                UpdateFullScreenModeButton(true);
            }
        }
    }

    public void UpdateFullScreenModeButton(bool isFullScreenMode)
    {
        this.ToggleFullScreenMode.Icon = isFullScreenMode ? "pb_icon_shrink" : "pb_icon_same_size";
    }

    private void OnShowLogButtonClick(object sender, RoutedEventArgs e)
    {
        // The page toggles the panel first, so ToggleShowLog then reads the new visibility.
        RuntimePage.Current.OnShowLogButtonClick(null, null);
        ToggleShowLog();
    }

    private void OnShowDataDebuggerButtonClick(object sender, RoutedEventArgs e)
    {
        RuntimePage.Current.OnShowDataDebuggerButtonClick(null, null);
        ToggleShowDataDebugger();
    }

    public void ToggleShowLog()
    {
        // Collapsed log: the button shows a warning icon and the "Show log" hint. Visible log: it
        // shows the hide icon.
        if (RuntimePage.Current.LoggingPanel.Visibility == Visibility.Collapsed)
        {
            SetShowLogWarningIcon();
            this.ShowLog.ToolTip = "Show log";
        }
        else
        {
            this.ShowLog.Icon = "pb_icon_hide";
            this.ShowLog.ToolTip = "Hide log";
            this.ShowLog.Foreground = _previewPanelForeground;
        }
    }

    public void ToggleShowDataDebugger()
    {
        if (RuntimePage.Current.DataDebuggerPanel.Visibility == Visibility.Collapsed)
        {
            this.ShowDataDebugger.Icon = "pb_control_table_grid";
            this.ShowDataDebugger.ToolTip = "Show Data";
            this.ShowDataDebugger.Foreground = _previewPanelForeground;
        }
        else
        {
            this.ShowDataDebugger.Icon = "pb_icon_hide";
            this.ShowDataDebugger.ToolTip = "Hide Data";
            this.ShowDataDebugger.Foreground = _previewPanelForeground;
        }
    }

    private void OnOpenFolderButtonClick(object sender, RoutedEventArgs e)
    {
    }

    private void OnCloseAppButtonClick(object sender, RoutedEventArgs e)
    {
        RuntimePage.Current.Close();
    }
}
