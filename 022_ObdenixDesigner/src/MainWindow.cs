/*
 * Main designer window (a partial class on ObdenixWindow) holding per-window state for tree-view
 * dragging, z-order preview, the AI create and edit chat sessions, auto-save and the Peakbot
 * action bar. The two Peakbot properties store a value, push it straight into a named UI element
 * on that element's dispatcher thread, then raise OnPropertyChanged. A static constructor forces
 * standard menu drop alignment by writing a private SystemParameters field through reflection, and
 * re-applies it whenever any SystemParameters static property changes. The user32 imports and SWP
 * constants support owner, z-order and foreground handling of native windows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using Obdenix.Designer.Views;
using Syncfusion.Windows.Tools.Controls;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using DataObject = System.Windows.DataObject;
using DragDrop = System.Windows.DragDrop;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Style = System.Windows.Style;
using TabControl = System.Windows.Controls.TabControl;
using TextBox = System.Windows.Controls.TextBox;

namespace Obdenix.Designer;

public partial class MainWindow : ObdenixWindow
{

    private ScrollViewer _menuScrollViewer;
    private string _extensionsSnapshotFolderPath;
    private System.IO.FileSystemWatcher _fileWatcher;
    private bool _suppressFileWatcher;

    private TaskbarInstanceBadge _taskbarBadge;

    /// <summary>
    /// Static access point to the window; only code inside this class can assign it.
    /// </summary>
    public static MainWindow Current { get; private set; }

    private TreeViewItem _dragTreeViewItem;
    private Cursor _dragDropCursor;
    private System.Windows.Media.Animation.Storyboard _debugPanelStoryboard;
    private DesignPropertyInfo _multipleSelectionModel;
    private MenuItem _reuseCloudResourceConnectionsMenuItem;
    private List<ObdenixDevice> _devices;

    /// <summary>
    /// Unlike the Peakbot properties, this setter has no equality check, so it raises a change
    /// notification even when the same value is assigned again.
    /// </summary>
    public string UseCasesMenuSelectedTemplates
    {
        get => _useCasesMenuSelectedTemplates;
        set
        {
            _useCasesMenuSelectedTemplates = value;
            OnPropertyChanged(nameof(UseCasesMenuSelectedTemplates));
        }
    }

    // Keep a static reference to the private field for restoring standard WPF popup alignment.
    private static readonly FieldInfo _menuDropAlignmentField = typeof(SystemParameters).GetField(
        "_menuDropAlignment",
        BindingFlags.NonPublic | BindingFlags.Static);

    internal DesignerExtensionManager ExtensionManager { get; private set; }

    internal UndoBlock UndoBlock { get; }

    /// <summary>
    /// Exposes the readonly backing field, which can only be assigned during construction, so
    /// bindings see one view model for the window's lifetime.
    /// </summary>
    internal Obdenix.Designer.ViewModels.MainWindowViewModel ViewModel
    {
        get => _viewModel;
    }
    
    private readonly Obdenix.Designer.ViewModels.MainWindowViewModel _viewModel;

    private System.Windows.Controls.Primitives.DragStartedEventHandler _dragStartEvent;
    private System.Windows.Controls.Primitives.DragCompletedEventHandler _dragCompletedEvent;

    private System.Timers.Timer _autoSaveTime;

    private Obdenix.Designer.DataModels.FlowInfo _selectedFlow;

    internal bool TemplateSelected { get; set; }

    internal Obdenix.Designer.Core.ObdenixTemplate SelectedTemplate { get; set; }

    internal bool IsClosing { get; set; }

    bool _oldIsVideosSectionAvailable;

    private bool _userClickedExpandOrCollapse;
    private bool _isPeakbotActionBarVisible;
    private string _peakbotActionBarText;
    private bool _treeViewItemDoubleClickHandled;
    private TabSessionViewModel _tabSession;
    private int _recentFilesColumnCount;

    private List<CreateWithAIExample> _aiExamples;
    private bool _createWithAiChatHooked;
    private Guid? _createWithAiSessionId;
    private bool _createWithAiChatDragHooked;
    private bool _createWithAiChatDragging;
    private Point _createWithAiChatDragStartScreen;
    private double _createWithAiChatStartOffsetH;
    private double _createWithAiChatStartOffsetV;

    private int _editWithAiAppliedIndex;
    private string _editWithAiProjectId;
    private bool _editWithAiInitPrompted;
    private Guid? _editWithAiSessionId;

    private const int MaxFixAttempts = 5;

    private static readonly string[] PromoteLayoutCategories = { "LAYOUT" };

    private ZOrderSliderAdorner _zOrderSliderAdorner;
    private IDisposable _zOrderDragScope;
    private TreeViewNodeItem _zOrderDragScreenNode;
    private ControlInfo _zOrderDragControl;
    private ControlGroupInfo _zOrderDragGroup;
    private bool _zOrderDragIsGroup;
    private const int ZOrderPreviewBaseZIndex = 1000;
    private List<List<DesignerControl>> _zOrderPreviewSlots;
    private Dictionary<DesignerControl, int> _zOrderPreviewOriginalZIndex;
    private int _zOrderOriginSlot;
    private int _zOrderPreviewSlot;

    public bool IsPeakbotActionBarVisible
    {
        get => _isPeakbotActionBarVisible;
        set
        {
            // Returning early on an unchanged value skips both the visibility write and the change
            // notification.
            if (_isPeakbotActionBarVisible == value)
                return;

            _isPeakbotActionBarVisible = value;

            // If the border is null, only the field and the notification change, so the stored
            // value can differ from what is on screen.
            var border = PeakbotActionBarBorder;
            if (border != null)
            {
                var visibility = value ? Visibility.Visible : Visibility.Collapsed;
                // The setter may run on any thread, and Invoke is synchronous, so a background
                // caller waits until the UI thread has applied the visibility.
                if (border.Dispatcher.CheckAccess())
                    border.Visibility = visibility;
                else
                    border.Dispatcher.Invoke(() => border.Visibility = visibility);
            }

            OnPropertyChanged(nameof(IsPeakbotActionBarVisible));
        }
    }

    public string PeakbotActionBarText
    {
        get => _peakbotActionBarText;
        set
        {
            // String equality here is ordinal value comparison, and two nulls compare equal, so
            // assigning null twice returns early.
            if (_peakbotActionBarText == value)
                return;

            _peakbotActionBarText = value;

            var textBlock = PeakbotActionBarTextBlock;
            if (textBlock != null)
            {
                // Null is shown as empty text, while the backing field and getter keep returning
                // null.
                var text = value ?? string.Empty;
                if (textBlock.Dispatcher.CheckAccess())
                    textBlock.Text = text;
                else
                    textBlock.Dispatcher.Invoke(() => textBlock.Text = text);
            }

            OnPropertyChanged(nameof(PeakbotActionBarText));
        }
    }

    /// <summary>
    /// Runs once per process before the first use of MainWindow, and the static event subscription
    /// it adds is never removed.
    /// </summary>
    static MainWindow()
    {
        // Ensure the standard (Windows 10/11) popup alignment is used instead of the Win7 Aero style.
        EnsureStandardPopupAlignment();
        System.Windows.SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;
    }

    /// <summary>
    /// Reacts to any static property change, not only MenuDropAlignment; the check inside
    /// EnsureStandardPopupAlignment makes extra calls cheap.
    /// </summary>
    private static void SystemParameters_StaticPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        EnsureStandardPopupAlignment();
    }

    private static void EnsureStandardPopupAlignment()
    {
        // Writes only when alignment currently reads true and reflection found the field; if
        // GetField returned null, alignment is left as the system reports it.
        if (System.Windows.SystemParameters.MenuDropAlignment && _menuDropAlignmentField != null)
        {
            _menuDropAlignmentField.SetValue(null, false);
        }
    }
    

    [DllImport("user32.dll")]
    static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

    [DllImport("user32.dll")]
    static extern bool SetForegroundWindow(IntPtr hWnd);
    
    /// <summary>
    /// Win32 index for SetWindowLongPtr that replaces a top-level window's owner handle rather than
    /// a style value.
    /// </summary>
    const int GWLP_HWNDPARENT = -8;

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
    private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int index, IntPtr newValue);
    
    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(
        IntPtr hWnd,
        IntPtr hWndInsertAfter,
        int x,
        int y,
        int cx,
        int cy,
        uint flags);
    
    /// <summary>
    /// Passed as hWndInsertAfter to SetWindowPos, this removes a window's topmost state.
    /// </summary>
    private static readonly IntPtr HWND_NOTOPMOST = new(-2);
    /// <summary>
    /// Combined as SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE (0x0002 | 0x0001 | 0x0010 = 0x0013),
    /// the flags make SetWindowPos ignore x, y, cx and cy and leave activation alone, so only the
    /// z-order changes.
    /// </summary>
    private const uint SWP_NOMOVE = 0x0002;
    private const uint SWP_NOSIZE = 0x0001;
    private const uint SWP_NOACTIVATE = 0x0010;
}
