using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CefSharp;
using CefSharp.Wpf;
using HwndChromiumWebBrowser = CefSharp.Wpf.HwndHost.ChromiumWebBrowser;
using Obdenix.Runtime.Controls;

namespace Obdenix.Runtime;

/// <summary>
/// Wraps ChromiumWebBrowser (off-screen) or HwndHost.ChromiumWebBrowser (windowed).
/// The switch is permanent: once FullPower is set (either from XAML or code), the browser
/// stays in HwndHost mode for the lifetime of the control instance.
/// </summary>
public class ObdenixChromiumWebBrowser : Grid, IDisposable
{
    /// <summary>
    /// Registered read-only, so only this class can change IsLoading through the key.
    /// </summary>
    private static readonly DependencyPropertyKey IsLoadingPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(IsLoading), typeof(bool), typeof(ObdenixChromiumWebBrowser), new PropertyMetadata(false));

    public static readonly DependencyProperty IsLoadingProperty = IsLoadingPropertyKey.DependencyProperty;

    /// <summary>
    /// At most one of the two inner browsers exists at a time; which one depends on FullPower when
    /// EnsureBrowserCreated first runs.
    /// </summary>
    private ChromiumWebBrowser? _wpfBrowser;
    private HwndChromiumWebBrowser? _hwndBrowser;
    private bool _disposed;
    /// <summary>
    /// True from EnsureBrowserCreated in FullPower mode until the first Loaded builds the HwndHost
    /// browser.
    /// </summary>
    private bool _fullPowerPending;
    /// <summary>
    /// The native window is shown only when this is true and _panelOverrideHidden is false.
    /// </summary>
    private bool _hwndDesiredVisible;       // what the app/page last requested
    private bool _panelOverrideHidden;      // window forces hiding because a panel overlay is open

    // Stored so they can be applied to the HwndHost browser when the pending creation is processed.
    private string? _pendingAddress;
    private IRequestHandler? _pendingRequestHandler;

    public event EventHandler<LoadErrorEventArgs>? LoadError;
    public event EventHandler<LoadingStateChangedEventArgs>? LoadingStateChanged;
    public event EventHandler<VirtualKeyboardRequestedEventArgs>? VirtualKeyboardRequested;

    /// <summary>
    /// When <c>true</c>, uses HwndHost mode (native window).
    /// The switch is permanent for this instance.
    /// </summary>
    public bool FullPower { get; set; }

    /// <summary>The currently active inner browser (WPF or Hwnd).</summary>
    private IWebBrowser? Browser => (_wpfBrowser as IWebBrowser) ?? (_hwndBrowser as IWebBrowser);

    /// <summary>
    /// Dependency property indicating whether the browser is currently loading a page.
    /// Set from the inner browser's LoadingStateChanged event.
    /// </summary>
    public bool IsLoading
    {
        get => (bool)GetValue(IsLoadingProperty);
        private set => SetValue(IsLoadingPropertyKey, value);
    }

    public ObdenixChromiumWebBrowser()
    {
    }

    /// <summary>
    /// Called lazily by every public member that touches the browser, so FullPower must be set
    /// before the first such access; changing it later has no effect on this instance.
    /// </summary>
    public void EnsureBrowserCreated()
    {
        if (_wpfBrowser != null || _hwndBrowser != null)
        {
            return;
        }

        // The HwndHost browser is created on Loaded, or here when the control is already loaded;
        // until then Address and RequestHandler are buffered.
        if (FullPower)
        {
            _fullPowerPending = true;
            Loaded += OnLoadedCreateHwndBrowser;
            if (IsLoaded)
                OnLoadedCreateHwndBrowser(this, null!);
        }
        else
        {
            _wpfBrowser = new ChromiumWebBrowser
            {
                MenuHandler = new CustomMenuHandler(),
                LifeSpanHandler = new CustomLifeSpanHandler()
            };
            // Re-raised with this control as sender, so subscribers never see the inner browser.
            _wpfBrowser.LoadError += (s, e) =>
            {
                LoadError?.Invoke(this, e);
            };
            _wpfBrowser.LoadingStateChanged += OnInnerLoadingStateChanged;
            // Only wired in off-screen mode; the HwndHost branch never raises
            // VirtualKeyboardRequested.
            _wpfBrowser.VirtualKeyboardRequested += (s, e) => VirtualKeyboardRequested?.Invoke(this, e);
            Children.Add(_wpfBrowser);
        }
    }

    private void OnLoadedCreateHwndBrowser(object sender, RoutedEventArgs e)
    {
        // Unsubscribed first so a later Loaded, for example after re-parenting, does not build a
        // second browser.
        Loaded -= OnLoadedCreateHwndBrowser;
        _fullPowerPending = false;

        if (_hwndBrowser != null) return;   // already created (guard against double-call)

        _hwndBrowser = new HwndChromiumWebBrowser
        {
            MenuHandler = new CustomMenuHandler(),
            LifeSpanHandler = new CustomLifeSpanHandler()
        };
        _hwndBrowser.LoadError += (s2, e2) => LoadError?.Invoke(this, e2);
        _hwndBrowser.LoadingStateChanged += OnInnerLoadingStateChanged;

        // Starts hidden; becomes visible only after SetHwndVisible(true) while no overlay panel is
        // open.
        _hwndBrowser.Visibility = Visibility.Collapsed;

        // Static event: it keeps this control reachable until the handler is removed in Dispose or
        // RebuildHwndBrowser.
        RuntimePage.OverlayPanelVisibilityChanged += OnOverlayPanelVisibilityChanged;

        // Apply inverse of the Viewbox scale on the HWND itself.
        ApplyInverseViewboxScale(_hwndBrowser);

        Children.Add(_hwndBrowser);

        // Needs the control to be inside a Window at Loaded; without one, the scale is not updated
        // on resize.
        Window? window = Window.GetWindow(this);
        if (window != null)
            window.SizeChanged += OnWindowSizeChangedUpdateScale;

        // The request handler is assigned before the address so the first navigation already goes
        // through it.
        if (_pendingRequestHandler != null)
        {
            _hwndBrowser.RequestHandler = _pendingRequestHandler;
            _pendingRequestHandler = null;
        }
        if (_pendingAddress != null)
        {
            _hwndBrowser.Address = _pendingAddress;
            _pendingAddress = null;
        }

        // Applies the visibility requested while creation was pending.
        ApplyHwndVisibility();
    }

    /// <summary>
    /// Window resizes can change the Viewbox scale, so the inverse is recomputed.
    /// </summary>
    private void OnWindowSizeChangedUpdateScale(object? sender, SizeChangedEventArgs e)
    {
        if (_hwndBrowser != null)
            ApplyInverseViewboxScale(_hwndBrowser);
    }

    /// <summary>
    /// Cancels the ancestor Viewbox's scaling for the native window. A Viewbox 1920 wide over a
    /// 960-wide child gives scale 2 and a 0.5 transform.
    /// </summary>
    private void ApplyInverseViewboxScale(System.Windows.FrameworkElement element)
    {
        // Reset any previous transform before measuring — stale transforms would skew ActualWidth.
        element.LayoutTransform = Transform.Identity;
        // Forces a synchronous layout pass so the widths read next reflect the reset.
        element.UpdateLayout();

        double scale = GetViewboxScale();
        // Non-positive scales and those within 0.001 of 1, such as 1.0005, keep the identity
        // transform.
        if (scale <= 0 || Math.Abs(scale - 1.0) <= 0.001) return;

        var inv = 1.0 / scale;
        element.LayoutTransform = new ScaleTransform(inv, inv);
    }

    /// <summary>
    /// Walks up the visual tree to find an ancestor <see cref="Viewbox"/> and returns its
    /// effective scale (Viewbox.ActualWidth / Child.ActualWidth). Returns 1.0 if not found.
    /// </summary>
    private double GetViewboxScale()
    {
        System.Windows.DependencyObject? parent = VisualTreeHelper.GetParent(this);
        while (parent != null)
        {
            if (parent is Viewbox vb)
            {
                System.Windows.UIElement? child = vb.Child as System.Windows.UIElement;
                // A Viewbox whose child is not measured yet is skipped and the walk continues
                // upward.
                if (child is System.Windows.FrameworkElement cf && cf.ActualWidth > 0)
                    return vb.ActualWidth / cf.ActualWidth;
            }
            parent = VisualTreeHelper.GetParent(parent);
        }
        return 1.0;
    }

    /// <summary>
    /// Re-raises <see cref="LoadingStateChanged"/> on this control and updates <see cref="IsLoading"/>.
    /// </summary>
    private void OnInnerLoadingStateChanged(object? sender, LoadingStateChangedEventArgs e)
    {
        // The inner event can arrive off the UI thread, and the dependency property may only be
        // set on it.
        _ = Dispatcher.BeginInvoke(() => IsLoading = e.IsLoading);
        // Raised synchronously on the inner browser's thread; handlers must marshal UI work
        // themselves.
        LoadingStateChanged?.Invoke(this, e);
    }

    public string? Address
    {
        get
        {
            EnsureBrowserCreated();
            // While the HwndHost browser is pending, reads and writes go to the buffered value.
            if (_fullPowerPending)
            {
                return _pendingAddress;
            }

            return _wpfBrowser?.Address ?? _hwndBrowser?.Address;
        }
        set
        {
            EnsureBrowserCreated();
            if (_fullPowerPending)
            {
                _pendingAddress = value;
                return;
            }

            if (_wpfBrowser != null)
            {
                _wpfBrowser.Address = value;
            }
            else if (_hwndBrowser != null)
            {
                _hwndBrowser.Address = value;
            }
        }
    }

    public bool IsDisposed => _disposed;

    /// <summary>
    /// False while FullPower creation is still pending.
    /// </summary>
    public bool IsBrowserInitialized
        => _wpfBrowser?.IsBrowserInitialized ?? _hwndBrowser?.IsBrowserInitialized ?? false;

    public IRequestHandler? RequestHandler
    {
        get
        {
            EnsureBrowserCreated();
            if (_fullPowerPending)
            {
                return _pendingRequestHandler;
            }

            return Browser?.RequestHandler;
        }
        set
        {
            EnsureBrowserCreated();
            if (_fullPowerPending)
            {
                _pendingRequestHandler = value;
                return;
            }

            if (Browser is { } browser)
            {
                browser.RequestHandler = value;
            }
        }
    }

    /// <summary>
    /// Shows or hides the native HWND window in the full-power (HwndHost) mode.
    /// No-op in off-screen (non-HwndMode) mode.
    /// </summary>
    public void SetHwndVisible(bool visible)
    {
        // Stored even before the HwndHost browser exists or in off-screen mode, so it applies once
        // that browser is created.
        _hwndDesiredVisible = visible;
        ApplyHwndVisibility();
    }

    private void OnOverlayPanelVisibilityChanged(bool anyPanelOpen)
    {
        // An open panel hides the native window regardless of SetHwndVisible. The flag is set at
        // once; the visibility change is queued on this control's dispatcher.
        _panelOverrideHidden = anyPanelOpen;
        _ = Dispatcher.BeginInvoke(new System.Action(ApplyHwndVisibility));
    }

    private void ApplyHwndVisibility()
    {
        if (_hwndBrowser != null)
        {
            bool shouldShow = _hwndDesiredVisible && !_panelOverrideHidden;
            _hwndBrowser.Visibility = shouldShow ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public IBrowser? GetBrowser()
    {
        EnsureBrowserCreated();
        return Browser?.GetBrowser();
    }

    /// <summary>
    /// Returns a completed task with a null response while no browser exists, such as while
    /// FullPower creation is pending.
    /// </summary>
    public Task<JavascriptResponse> EvaluateScriptAsync(string methodName, params object[] args)
    {
        EnsureBrowserCreated();
        return Browser is { } browser
            ? browser.EvaluateScriptAsync(methodName, args)
            : Task.FromResult<JavascriptResponse>(null!);
    }

    public Task<JavascriptResponse> EvaluateScriptAsPromiseAsync(string script, TimeSpan? timeout = null)
    {
        EnsureBrowserCreated();
        return Browser is { } browser
            ? browser.EvaluateScriptAsPromiseAsync(script, timeout)
            : Task.FromResult<JavascriptResponse>(null!);
    }

    /// <summary>
    /// Reload and LoadHtml do nothing while FullPower creation is pending; unlike Address they are
    /// not buffered.
    /// </summary>
    public void Reload(bool ignoreCache = false)
    {
        EnsureBrowserCreated();
        if (Browser is { } browser)
        {
            browser.Reload(ignoreCache);
        }
    }

    public void LoadHtml(string html, string url)
    {
        EnsureBrowserCreated();
        if (Browser is { } browser)
        {
            browser.LoadHtml(html, url);
        }
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1031")]
    public void Dispose()
    {
        // Runs once; later calls do nothing.
        if (!_disposed)
        {
            _disposed = true;
            RuntimePage.OverlayPanelVisibilityChanged -= OnOverlayPanelVisibilityChanged;
            Window? window = Window.GetWindow(this);
            if (window != null)
                window.SizeChanged -= OnWindowSizeChangedUpdateScale;
            _wpfBrowser?.Dispose();
            if (_hwndBrowser != null)
            {
                // Each step is attempted on its own; a failure in removal never skips disposal or
                // clearing the field.
                try { Children.Remove(_hwndBrowser); } catch { }
                try { _hwndBrowser.Dispose(); } catch { }
                _hwndBrowser = null;
            }
        }
    }

    /// <summary>
    /// Tears down the existing HwndHost browser and immediately creates a fresh one,
    /// preserving the current address and request handler.
    /// </summary>
    public void RebuildHwndBrowser()
    {
        // No-op in off-screen mode and while creation is still pending.
        if (!FullPower || _hwndBrowser == null) return;

        // Captured before disposal so the new browser keeps the same page and handler.
        string? address = _hwndBrowser.Address;
        var requestHandler = _hwndBrowser.RequestHandler;

        // Removed here because the creation path subscribes both handlers again; otherwise each
        // would fire twice.
        RuntimePage.OverlayPanelVisibilityChanged -= OnOverlayPanelVisibilityChanged;
        Window? window = Window.GetWindow(this);
        if (window != null)
            window.SizeChanged -= OnWindowSizeChangedUpdateScale;

        try { Children.Remove(_hwndBrowser); } catch { }
        try { _hwndBrowser.Dispose(); } catch { }
        _hwndBrowser = null;

        _pendingAddress = address;
        _pendingRequestHandler = requestHandler;
        _fullPowerPending = true;

        // Called directly instead of waiting for Loaded; the handler ignores its arguments, so the
        // null ones are never read.
        OnLoadedCreateHwndBrowser(this, null!);
        ApplyHwndVisibility();
    }
}

/// <summary>
/// Clearing the model removes every entry, so no context menu is shown.
/// </summary>
public class CustomMenuHandler : IContextMenuHandler
{
    public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
    {
        model.Clear();
    }

    public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
    {
        return false;
    }

    public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
    {
    }

    public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
    {
        return false;
    }
}

internal class CustomLifeSpanHandler : ILifeSpanHandler
{
    public bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
    {
        return false;
    }

    public void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser)
    {
    }

    public void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
    {
    }

    public bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser? newBrowser)
    {
        // Popup targets navigate the current main frame, so links that would open a window stay in
        // this browser.
        browser.MainFrame.LoadUrl(targetUrl);
        newBrowser = null;

        return true; //Return true to cancel the popup creation copy by cef.
    }
}
