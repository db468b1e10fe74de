/*
 * Hosts the data debugger: an explorer tree whose selection and item actions feed a shared preview
 * view model, beside a data column whose width comes from ColumnWidth and from a splitter that
 * saves the width to the runtime configuration. Detaching takes the control out of its parent
 * panel, collapses the first and splitter columns and shows it as the content of a window owned by
 * the main window. Closing that window, either directly or through Attach, puts the control back
 * at its old index, restores the three column widths and the visibility binding, then toggles the
 * debugger on the runtime page. Attach only works after a detach, because it closes the window
 * that detaching created.
 */
using System;
using System.ComponentModel;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Obdenix.Common.Logging;
using Obdenix.Controls.DataDebugger;
using Obdenix.Runtime.RuntimePageControls;
using Obdenix.Runtime.RuntimePageControls.ViewModels;

namespace Obdenix.Runtime.Controls;

public partial class DataDebuggerPanel : INotifyPropertyChanged
{
    /// <summary>
    /// The change callback only runs when the value actually changes, so the 250 default is not
    /// pushed into DataColumn until ColumnWidth is set to a different value.
    /// </summary>
    public static readonly DependencyProperty ColumnWidthProperty = DependencyProperty.Register("ColumnWidth", typeof(double), typeof(DataDebuggerPanel), new PropertyMetadata(250d, ColumnWidthPropertyChanged));
    /// <summary>
    /// The parent panel and the child index recorded on detach, so PopupWindow_Closed can reinsert
    /// the control at the same position among its siblings.
    /// </summary>
    private Panel _originalParent;
    /// <summary>
    /// Set by the Attach button before closing the window, so PopupWindow_Closed can tell an attach
    /// from the user closing the window.
    /// </summary>
    private bool _isAttaching;
    private int _originalIndex;
    private Window _popupWindow;
    /// <summary>
    /// The data column width from before the detach; it is reused both as the popup window's width
    /// and as the restored column width.
    /// </summary>
    private double _dataColumnWidth;
    /// <summary>
    /// The visibility binding captured on detach and reapplied when the control returns to its
    /// parent.
    /// </summary>
    private BindingBase _visibilityBinding;
    private readonly DataDebuggerPreviewViewModel _previewViewModel;
  public DataDebuggerPanelViewModel ViewModel { get; set; }
  public DataDebuggerPreviewViewModel DataDebuggerPreviewViewModel => _previewViewModel;

    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public DataDebuggerPanel()
    {
        InitializeComponent();
        ViewModel = new DataDebuggerPanelViewModel();
      DataContext = ViewModel;
      _previewViewModel = new DataDebuggerPreviewViewModel();
        PreviewHost.DataContext = _previewViewModel;
        DataDebuggerExplorerTreeView.ItemActionInvoked += OnTreeItemActionInvoked;
        DataDebuggerPreview.ActionInvoked += OnPreviewActionInvoked;
        DataDebuggerPreview.IsVisibleChanged += OnPreviewIsVisibleChanged;
        DataDebuggerPreview.Unloaded += OnPreviewUnloaded;
    }

    /// <summary>
    /// This is the width of the column containing the debugger tree view.
    /// Does not include the LoggingListView.
    /// </summary>
    public double ColumnWidth
    {
        get => (double)GetValue(ColumnWidthProperty);
        set { SetValue(ColumnWidthProperty, value); }
    }

    private static void ColumnWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var me = (DataDebuggerPanel)d;
        me.ColumnWidthChanged((double)e.NewValue);
    }

    private void ColumnWidthChanged(double newValue)
    {
        UpdateSizeOfColumn(newValue);
    }

    private void UpdateSizeOfColumn(double newWidth)
    {
        DataColumn.Width = new GridLength(newWidth);
    }

    /// <summary>
    /// The configuration is only written for the docked panel, and the stored width is rounded to a
    /// whole number (312.6 becomes 313). Save errors are logged here rather than escaping the async
    /// void handler.
    /// </summary>
    private async void SplitterOnDragCompletedAsync(object sender, DragCompletedEventArgs e)
    {
        if (ViewModel.IsDetached)
            return; // don't store anything on the configuration (only the main panel will be stored!)

        var runtimePage = RuntimePage.Current;
        try
        {
            runtimePage.RuntimeConfiguration.DataDebuggerPanelWidth = Math.Round(DataColumn.ActualWidth); ;
            await runtimePage.RuntimeConfiguration.SaveXmlAsync();
        }
        catch
        {
            Log.Error("Unable to save logging panel width in configuration.");
        }
    }

    private void OnLogEntryCopyClick(object sender, RoutedEventArgs e)
    {
        if (sender is MenuItem menuItem)
        {
            var logEntry = menuItem.DataContext as LogEntryViewModel;
            if (logEntry != null)
            {
                Clipboard.SetText(logEntry.Message);
            }
        }
    }

    private void DetachButton_OnClick(object sender, RoutedEventArgs e)
    {
        ViewModel.IsDetached = true;
        // The binding has to be captured before the control leaves its parent, so that it can be
        // reattached after the window closes.
        _visibilityBinding = BindingOperations.GetBindingBase(this, Window.VisibilityProperty);
        FirstColumn.Width = new GridLength(0);
        SplitterColumn.Width = new GridLength(0);
        DataColumn.Width = new GridLength(1, GridUnitType.Star);
        _originalParent = VisualTreeHelper.GetParent(this) as Panel;
        // ActualWidth still holds the value from the last layout pass, so this records the width
        // from before the star sizing set just above.
        _dataColumnWidth = DataColumn.ActualWidth;
        if (_originalParent != null)
        {
            _originalIndex = _originalParent.Children.IndexOf(this);
            _originalParent.Children.Remove(this);
            var mainWindow = Application.Current.MainWindow;
            if (mainWindow != null)
                _popupWindow = new Window
                {
                    Title = "Data Debugger",
                    Content = this,
                    Width = _dataColumnWidth,
                    Height = mainWindow.ActualHeight * 0.8,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ResizeMode = ResizeMode.CanResizeWithGrip,
                    WindowStyle = WindowStyle.SingleBorderWindow,
                    AllowsTransparency = false,
                    Owner = mainWindow
                };
            _popupWindow.Closed += PopupWindow_Closed;
            _popupWindow.Show();
            return;
        }
    }

    private void PopupWindow_Closed(object sender, EventArgs e)
    {
        // Clearing the window content first releases the control from the window, so it can be
        // inserted as a child of its original panel again.
        _popupWindow.Content = null;
        if (_originalParent != null)
        {
            FirstColumn.Width = new GridLength(1, GridUnitType.Star);
            // Restores the docked layout: the first column takes the remaining space, the splitter
            // is 8 wide and the data column gets back its pre-detach width.
            SplitterColumn.Width = new GridLength(8);
            DataColumn.Width = new GridLength(_dataColumnWidth);
            _originalParent.Children.Insert(_originalIndex, this);
            if (_visibilityBinding != null)
            {
                // When the user closes the window instead of pressing Attach, the panel is
                // collapsed before the binding is reapplied, so the debugger ends up hidden rather
                // than redocked.
                if (!_isAttaching)
                    ViewModel.DataDebuggerPanelVisibility = Visibility.Collapsed;
                BindingOperations.SetBinding(this, UIElement.VisibilityProperty, _visibilityBinding);
            }

            ViewModel.IsDetached = false;
        }

        // Reset on every close so the next close made directly by the user is not treated as an
        // attach.
        _isAttaching = false;
        RuntimePage.Current.ToggleShowDataDebugger();
    }

    public void Attach()
    {
        // Closing the window raises PopupWindow_Closed, which does all the redocking.
        _popupWindow.Close();
    }

    private void AttachButton_OnClick(object sender, RoutedEventArgs e)
    {
        _isAttaching = true;
        Attach();
    }

    private void DataDebuggerExplorerTreeView_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        // A selection that is not a tree node item reaches the preview as null.
        _previewViewModel.SetSelectedItem(e.NewValue as DataDebuggerTreeViewNodeItem);
    }

    private void OnTreeItemActionInvoked(object sender, DataDebuggerTreeViewItemActionEventArgs e)
    {
        _previewViewModel.DoAction(e.Node);
    }

    private void OnPreviewActionInvoked(object sender, EventArgs e)
    {
        _previewViewModel.DoAction(_previewViewModel.SelectedDataExplorerItem);
    }

    private void OnPreviewIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is bool isVisible)
            _previewViewModel.SetPanelVisible(isVisible);
    }

    /// <summary>
    /// The handlers are removed and the preview view model is disposed once the preview unloads, so
    /// the preview must not be used after this point.
    /// </summary>
    private void OnPreviewUnloaded(object sender, RoutedEventArgs e)
    {
        DataDebuggerPreview.IsVisibleChanged -= OnPreviewIsVisibleChanged;
        DataDebuggerPreview.Unloaded -= OnPreviewUnloaded;
        _previewViewModel.Dispose();
    }
}
