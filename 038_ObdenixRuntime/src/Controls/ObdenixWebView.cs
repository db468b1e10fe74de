/*
 * Hosts a Chromium browser in a WPF control whose dependency properties drive navigation, zoom,
 * scrolling, timed reloads, a scripted form login and an injected script. A requested URL is kept
 * in _url and loaded only when the template is applied and the control is signaled. Otherwise
 * _navigationDeferred is set, and SignalOverride performs the pending navigation later.
 * NavigateToUrl rebuilds the authentication data and hands it, with WebMode, to the request
 * handler before it changes the address or forces a reload. When a load finishes, zoom, scroll and
 * login are applied once per navigation, and the injection script runs after every finished load.
 * Hiding or ending the signal stops the refresh timer and marks the browser host hidden to cut CPU
 * use.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CefSharp;
using Obdenix.Common.Logging;
using CefSharp.Wpf;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Net.Http;
using Newtonsoft.Json;

namespace Obdenix.Runtime.Controls
{
    public class ObdenixWebView : BrowserBasedObdenixControl<ObdenixChromiumWebBrowser>
    {
        #region Dependency Properties
        /// <summary>
        /// Defaults to true and is copied into the browser in InitializeTemplate; when false,
        /// OnIsVisibleChanged ignores visibility changes entirely.
        /// </summary>
        public static readonly DependencyProperty FullPowerProperty = DependencyProperty.Register(nameof(FullPower), typeof(bool), typeof(ObdenixWebView), new PropertyMetadata(true));
        public bool FullPower
        {
            get { return (bool)GetValue(FullPowerProperty); }
            set { SetValue(FullPowerProperty, value); }
        }

        /// <summary>
        /// Registering a default value does not invoke the change callback, so _url stays null
        /// until Source or Url is set; NavigateToUrl then falls back to DefaultUri.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(nameof(Source), typeof(string), typeof(ObdenixWebView), new PropertyMetadata("about:blank", OnSourcePropertyChanged));
        /// <summary>
        /// The getter returns the browser's current address, or null before the template exists,
        /// not the last requested _url. Before the template is applied the setter only stores the
        /// value, and InitializeTemplate navigates to it later.
        /// </summary>
        public string Url
        {
            get
            {
                return BaseControl?.Address;
            }
            set
            {
                _url = value;
                if (TemplateApplied)
                {
                    if (IsSignaled)
                    {
                        NavigateToUrl(value);
                    }
                    else
                    {
                        _navigationDeferred = true;
                    }
                }
            }
        }

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
        private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixWebView)d).Url = (string)e.NewValue;
        }

        /// <summary>
        /// Only pushed to the request handler inside NavigateToUrl, so a change takes effect on the
        /// next navigation.
        /// </summary>
        public static readonly DependencyProperty WebModeProperty = DependencyProperty.Register(nameof(WebMode), typeof(ObdenixWebViewModes), typeof(ObdenixWebView), new PropertyMetadata(ObdenixWebViewModes.Phone));
        public ObdenixWebViewModes WebMode
        {
            get { return (ObdenixWebViewModes)GetValue(WebModeProperty); }
            set { SetValue(WebModeProperty, value); }
        }

        /// <summary>
        /// Interpreted as seconds by UpdateRefreshTime; 0 or a negative value stops the timer
        /// instead of starting it.
        /// </summary>
        public static readonly DependencyProperty RefreshTimeProperty = DependencyProperty.Register(nameof(RefreshTime), typeof(int), typeof(ObdenixWebView), new PropertyMetadata(0, OnRefreshTimePropertyChanged));
        public int RefreshTime
        {
            get { return (int)GetValue(RefreshTimeProperty); }
            set { SetValue(RefreshTimeProperty, value); }
        }
        private static void OnRefreshTimePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixWebView)d).OnRefreshTimeChanged((int)e.OldValue, (int)e.NewValue);
        }
        protected virtual void OnRefreshTimeChanged(int oldValue, int newValue)
        {
            if (TemplateApplied)
            {
                UpdateRefreshTime(newValue);
            }
        }

        /// <summary>
        /// Percentage applied through page script; 100 is treated as no zoom after a load, e.g. 150
        /// yields document.body.style.zoom = "150%".
        /// </summary>
        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(nameof(Zoom), typeof(int), typeof(ObdenixWebView), new PropertyMetadata(100, OnZoomPropertyChanged));
        public int Zoom
        {
            get { return (int)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }
        private static void OnZoomPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixWebView)d).OnZoomChanged((int)e.OldValue, (int)e.NewValue);
        }
        protected virtual void OnZoomChanged(int oldValue, int newValue)
        {
            if (TemplateApplied)
            {
                SetZoom(newValue);
            }
        }

        /// <summary>
        /// Passed as the y argument of window.scrollTo, so a new value scrolls to (HScroll,
        /// VScroll) rather than by a relative amount.
        /// </summary>
        public static readonly DependencyProperty VScrollProperty = DependencyProperty.Register(nameof(VScroll), typeof(int), typeof(ObdenixWebView), new PropertyMetadata(0, OnVScrollPropertyChanged));
        public int VScroll
        {
            get { return (int)GetValue(VScrollProperty); }
            set { SetValue(VScrollProperty, value); }
        }
        private static void OnVScrollPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixWebView)d).OnVScrollChanged((int)e.OldValue, (int)e.NewValue);
        }
        protected virtual void OnVScrollChanged(int oldValue, int newValue)
        {
            if (TemplateApplied)
            {
                ScrollVertical(newValue);
            }
        }

        public static readonly DependencyProperty HScrollProperty = DependencyProperty.Register(nameof(HScroll), typeof(int), typeof(ObdenixWebView), new PropertyMetadata(0, OnHScrollPropertyChanged));
        public int HScroll
        {
            get { return (int)GetValue(HScrollProperty); }
            set { SetValue(HScrollProperty, value); }
        }
        private static void OnHScrollPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixWebView)d).OnHScrollChanged((int)e.OldValue, (int)e.NewValue);
        }
        protected virtual void OnHScrollChanged(int oldValue, int newValue)
        {
            if (TemplateApplied)
            {
                ScrollHorizontal(newValue);
            }
        }

        /// <summary>
        /// The five login properties are copied into a fresh authentication object on every
        /// navigation; the *Input and LoginButton values are used as DOM element ids by Login.
        /// </summary>
        public static readonly DependencyProperty LoginNameProperty = DependencyProperty.Register(nameof(LoginName), typeof(string), typeof(ObdenixWebView), new PropertyMetadata(string.Empty));
        public string LoginName
        {
            get { return (string)GetValue(LoginNameProperty); }
            set { SetValue(LoginNameProperty, value); }
        }

        public static readonly DependencyProperty LoginNameInputProperty = DependencyProperty.Register(nameof(LoginNameInput), typeof(string), typeof(ObdenixWebView), new PropertyMetadata(string.Empty));
        public string LoginNameInput
        {
            get { return (string)GetValue(LoginNameInputProperty); }
            set { SetValue(LoginNameInputProperty, value); }
        }

        public static readonly DependencyProperty LoginPasswordProperty = DependencyProperty.Register(nameof(LoginPassword), typeof(string), typeof(ObdenixWebView), new PropertyMetadata(string.Empty));
        public string LoginPassword
        {
            get { return (string)GetValue(LoginPasswordProperty); }
            set { SetValue(LoginPasswordProperty, value); }
        }

        public static readonly DependencyProperty LoginPasswordInputProperty = DependencyProperty.Register(nameof(LoginPasswordInput), typeof(string), typeof(ObdenixWebView), new PropertyMetadata(string.Empty));
        public string LoginPasswordInput
        {
            get { return (string)GetValue(LoginPasswordInputProperty); }
            set { SetValue(LoginPasswordInputProperty, value); }
        }

        public static readonly DependencyProperty LoginButtonProperty = DependencyProperty.Register(nameof(LoginButton), typeof(string), typeof(ObdenixWebView), new PropertyMetadata(string.Empty));
        public string LoginButton
        {
            get { return (string)GetValue(LoginButtonProperty); }
            set { SetValue(LoginButtonProperty, value); }
        }

        /// <summary>
        /// Cast directly to WebViewAuthenticationType; 0 selects the unauthorized path and skips
        /// copying credentials.
        /// </summary>
        public static readonly DependencyProperty AuthTypeProperty = DependencyProperty.Register(nameof(AuthType), typeof(int), typeof(ObdenixWebView), new PropertyMetadata(0));
        public int AuthType
        {
            get { return (int)GetValue(AuthTypeProperty); }
            set { SetValue(AuthTypeProperty, value); }
        }

        /// <summary>
        /// Run through ScriptHelper's prepare/eval step before being executed in the page after
        /// each finished load.
        /// </summary>
        public static readonly DependencyProperty InjectionScriptProperty = DependencyProperty.Register(nameof(InjectionScript), typeof(string), typeof(ObdenixWebView), new PropertyMetadata(string.Empty));
        public string InjectionScript
        {
            get { return (string)GetValue(InjectionScriptProperty); }
            set { SetValue(InjectionScriptProperty, value); }
        }
        #endregion

        /// <summary>
        /// Cached prepared form of InjectionScript, reused while the script text stays the same.
        /// </summary>
        private PreparedText _injectionScriptPerepared;
        /// <summary>
        /// Cleared at each navigation so the post-load zoom, scroll and login steps run only on the
        /// first finished load after it.
        /// </summary>
        private bool _sourceLoadingFinished = false;
        private WebViewAuthentication _authentication;
        private string _url;
        /// <summary>
        /// Set whenever navigation is requested while not signaled; SignalOverride clears it and
        /// navigates to _url.
        /// </summary>
        private bool _navigationDeferred;

        /// <summary>
        /// Created in InitializeTemplate, so it is null before the template is applied; every user
        /// checks for that.
        /// </summary>
        protected DispatcherTimer RefreshTimer { get; set; }

        public ObdenixWebView()
        {
            _authentication = new WebViewAuthentication();

            DefaultStyleKey = typeof(ObdenixWebView);
            Loaded += BaseControl_Loaded;
            Unloaded += OnUnloaded;
            IsVisibleChanged += OnIsVisibleChanged;
        }
        #region IsVisible handling
        /// <summary>
        /// Only ever set to true here, so after the first hide every later show rebuilds the
        /// browser.
        /// </summary>
        bool _hasBeenHidden = false;
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Nur bei FullPower aktiv werden, ansonsten normal weitermachen.
            if (!FullPower) return;

            // Becoming hidden: stop timed reloads and tell the host it is hidden.
            if (!(bool)e.NewValue)
            {
                _hasBeenHidden = true;
                // Wenn nicht sichtbar sind, dann das Reload Timer Intervall abschalten.
                if (RefreshTimer != null)
                {
                    RefreshTimer.Stop();
                }

                if (BaseControl != null && BaseControl.IsBrowserInitialized)
                {
                    // Wenn ein Browser vorhanden ist, dann muss Wastehide(true) aufgerufen werden, damit das WebView den CPU - Overhead kappt. 
                    BaseControl.GetBrowser()?.GetHost()?.WasHidden(true);
                }
            }
            else
            {
                if (_hasBeenHidden && TemplateApplied)
                {
                    // Wenn der Browser ausgeblendet war, dann muss er wieder angezeigt werden.
                    // Dazu wird der Browser neu gebaut, weil der alte nach einem WasHidden(true) nicht mehr anzeigt wird!
                    BaseControl?.RebuildHwndBrowser();

                    // The timer was stopped on hide; this restarts it only if RefreshTime is
                    // positive and the control is signaled.
                    UpdateRefreshTime(RefreshTime);
                }
            }
        }
        #endregion

        /// <summary>
        /// On a (re)load of the control, navigates again if the browser's address differs from the
        /// requested _url, or defers that navigation while unsignaled.
        /// </summary>
        private void BaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (BaseControl != null && Url != _url)
            {
                if (IsSignaled)
                {
                    NavigateToUrl(_url);
                }
                else
                {
                    _navigationDeferred = true;
                }
            }
        }

        /// <summary>
        /// Exposed to MoonSharp Lua scripts.
        /// </summary>
        [MoonSharpVisible(true)]
        public void Reload()
        {
            // Marshals onto the control's dispatcher because dependency properties and the browser
            // must be used from the UI thread. It reloads the browser's current address, while a
            // deferred navigation later uses _url.
            Dispatcher.Invoke(async () =>
            {
                if (IsSignaled)
                {
                    NavigateToUrl(Url);
                }
                else
                {
                    _navigationDeferred = true;
                }
            });
        }

        private const string DefaultUri = "about:blank";
        /// <summary>
        /// The base call must come first so BaseControl exists. Handlers are attached before the
        /// first navigation so that load triggers the post-load setup. Any exception is logged and
        /// leaves the control partly initialized.
        /// </summary>
        protected override void InitializeTemplate()
        {
            try
            {
                base.InitializeTemplate();

                BaseControl.FullPower = FullPower;
                BaseControl.EnsureBrowserCreated();
                // The native window is shown only while signaled; SignalOverride and
                // SignalEndOverride toggle it later.
                BaseControl.SetHwndVisible(IsSignaled);

                RefreshTimer = new DispatcherTimer();
                RefreshTimer.Tick += OnTimerTick;


                // Eventhandler hinzufügen.
                BaseControl.RequestHandler = new ObdenixWebViewRequestHandler();
                BaseControl.LoadError += OnBaseControlLoadError;
                BaseControl.LoadingStateChanged += OnBaseControlLoadingStateChanged;

                BaseControl.VirtualKeyboardRequested += BaseControl_VirtualKeyboardRequested;

                IsTapEnabled = false;

                if (IsSignaled)
                {
                    NavigateToUrl(_url);
                }
                else
                {
                    _navigationDeferred = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Each visual update reloads the page and re-evaluates whether the refresh timer should
        /// run.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            Reload();
            UpdateRefreshTime(RefreshTime);
        }


        /// <summary>
        /// For example, with refreshTime 30 and the control signaled, the timer ticks every 30 s
        /// and each tick calls Reload. When the value is 0 or the control is unsignaled, the timer
        /// is stopped.
        /// </summary>
        protected virtual void UpdateRefreshTime(int refreshTime)
        {
            if (refreshTime > 0 && IsSignaled)
            {
                // Stelle sicher, dass der Timer existiert.
                if (RefreshTimer != null)
                {
                    RefreshTimer.Interval = TimeSpan.FromSeconds(refreshTime);
                    RefreshTimer.Start();
                }
            }
            else
            {
                if (RefreshTimer != null)
                {
                    RefreshTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Wakes the browser host, restarts timed reloads and performs any navigation that was
        /// deferred while unsignaled.
        /// </summary>
        protected override void SignalOverride()
        {
            // Don't wait for SnapshotsVisible to authorize visibility
            BaseControl?.SetHwndVisible(true);
            if (BaseControl != null && BaseControl.IsBrowserInitialized)
            {
                BaseControl.GetBrowser()?.GetHost()?.WasHidden(false);
            }

            UpdateRefreshTime(RefreshTime);

            if (_navigationDeferred)
            {
                _navigationDeferred = false;
                NavigateToUrl(_url);
            }
        }

        /// <summary>
        /// Mirror of SignalOverride: hides the native window, suspends rendering and stops reloads;
        /// no navigation happens while unsignaled.
        /// </summary>
        protected override void SignalEndOverride()
        {
            BaseControl?.SetHwndVisible(false);
            if (BaseControl != null && BaseControl.IsBrowserInitialized)
            {
                // Wenn ein Browser vorhanden ist, dann muss Wastehide(true) aufgerufen werden, damit das WebView den CPU - Overhead kappt. 
                BaseControl.GetBrowser()?.GetHost()?.WasHidden(true);
            }
            RefreshTimer?.Stop();
        }

        /// <summary>
        /// Detaches load handlers and disposes the browser; any exception during teardown is
        /// swallowed.
        /// </summary>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshTimer?.Stop();
                BaseControl.LoadError -= OnBaseControlLoadError;
                BaseControl.LoadingStateChanged -= OnBaseControlLoadingStateChanged;
                BaseControl?.Dispose();
            }
            catch
            { }
        }

        /// <summary>
        /// Starts the touch keyboard if its executable exists, else the on-screen keyboard; a start
        /// failure is only logged.
        /// </summary>
        private void BaseControl_VirtualKeyboardRequested(object sender, VirtualKeyboardRequestedEventArgs e)
        {
            try
            {
                //System wide virtual keyboard
                string tabtipLocation = @"C:\Program Files\Common Files\Microsoft Shared\Ink\TabTip.exe";
                if (File.Exists(tabtipLocation))
                    Process.Start(new ProcessStartInfo()
                    {
                        FileName = tabtipLocation,
                        UseShellExecute = true
                    });
                else
                    Process.Start(new ProcessStartInfo()
                    {
                        FileName = "osk.exe",
                        UseShellExecute = true
                    });
            }
            catch (Exception exception)
            {
                Log.Error($"Could not start the virtual keyboard:\n{exception}");
            }
        }
        /// <summary>
        /// Each tick reloads the current page through Reload, so it is deferred like any other
        /// navigation when the control is unsignaled.
        /// </summary>
        protected virtual void OnTimerTick(object sender, object e)
        {
            Reload();
        }

        /// <summary>
        /// Aborted loads are not logged; every other failure is logged with its URL, text and code.
        /// </summary>
        protected virtual void OnBaseControlLoadError(object sender, LoadErrorEventArgs e)
        {
            if (e.ErrorText != "ERR_ABORTED")
            {
                Log.Error($"Unable to retrieve URL '{e.FailedUrl}' [Error: {e.ErrorText} ({e.ErrorCode})]");
            }
        }

        protected virtual void OnBaseControlLoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            // Invoked on the dispatcher because the dependency properties read here may only be
            // accessed on the UI thread.
            Dispatcher.Invoke(async () =>
            {
                // Only the first finished load after a navigation applies zoom, scroll and login;
                // zoom 100 and scroll offsets of 0 are skipped as defaults.
                if (!e.IsLoading && !_sourceLoadingFinished)
                {
                    _sourceLoadingFinished = true;

                    if (Zoom != 100)
                    {
                        SetZoom(Zoom);
                    }
                    if (VScroll > 0)
                    {
                        ScrollVertical(VScroll);
                    }
                    if (HScroll > 0)
                    {
                        ScrollHorizontal(HScroll);
                    }

                    // Form login runs only for JsFormAuth when the username, password and all
                    // three element ids are non-empty.
                    if (_authentication != null
                        && _authentication.Type == WebViewAuthenticationType.JsFormAuth
                        && !_authentication.Username.IsNullOrEmpty()
                        && !_authentication.UsernameControlID.IsNullOrEmpty()
                        && !_authentication.Password.IsNullOrEmpty()
                        && !_authentication.PasswordControlID.IsNullOrEmpty()
                        && !_authentication.LoginButtonID.IsNullOrEmpty()
                    )
                    {
                        // Not awaited; Login's delays run while this handler returns.
                        Login();
                    }
                }

                // Runs after every finished load, including timed reloads and any page reached
                // through the login click.
                if (!e.IsLoading && !string.IsNullOrEmpty(InjectionScript))
                {
                    InjectJavaScript();
                }
            });
        }

        /// <summary>
        /// async void, so callers cannot await it; every exception is caught and logged here.
        /// Credentials are refreshed and awaited before the address changes, so the request handler
        /// already holds the new authentication.
        /// </summary>
        protected async void NavigateToUrl(string url)
        {
            try
            {
                if (AuthType == 0)
                {
                    _authentication = new WebViewAuthentication(WebViewAuthenticationType.Unauthorized);
                }
                else
                {
                    _authentication = new WebViewAuthentication((WebViewAuthenticationType)AuthType);
                    _authentication.Username = LoginName;
                    _authentication.Password = LoginPassword;
                    _authentication.UsernameControlID = LoginNameInput;
                    _authentication.PasswordControlID = LoginPasswordInput;
                    _authentication.LoginButtonID = LoginButton;

                    await _authentication.RefreshCredentials();
                }


                // Reset so the next finished load repeats the one-time post-load setup.
                _sourceLoadingFinished = false;
                if (url.IsNullOrEmpty())
                {
                    url = DefaultUri;
                }

                // The handler set in InitializeTemplate receives the current WebMode and
                // authentication before each navigation.
                if (BaseControl.RequestHandler is ObdenixWebViewRequestHandler requestHandler)
                {
                    requestHandler.WebMode = WebMode;
                    requestHandler.Authentication = _authentication;
                }

                // Damit die CEF unnötige Reloads vermeidet, wird nur navigiert wenn sich die Address ändert, sonst wir einmal Reload aufgerufen;
                if (url != BaseControl.Address && !BaseControl.IsDisposed)
                {
                    // Assigning a different address starts the navigation; the same address
                    // instead falls through to a cache-bypassing reload.
                    BaseControl.Address = url;
                }
                else if (BaseControl.IsBrowserInitialized)
                {
                    // Reload(true) forces sending new HTTP/1.1 reuests with no caching whatsoever
                    BaseControl.GetBrowser().Reload(true);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Runs script in the page and returns its task; the callers in this class do not await it.
        /// </summary>
        protected virtual Task SetZoom(int zoom)
        {
            return BaseControl.EvaluateScriptAsync("eval", $"document.body.style.zoom = \"{zoom}%\";");
        }

        protected virtual Task ResetZoom()
        {
            return SetZoom(100);
        }

        /// <summary>
        /// Keeps the current VScroll as the y offset, e.g. HScroll 50 with VScroll 200 gives
        /// window.scrollTo(50, 200).
        /// </summary>
        protected virtual Task ScrollHorizontal(int scroll)
        {
            return BaseControl.EvaluateScriptAsync("eval", $"window.scrollTo({scroll}, {VScroll});");
        }

        /// <summary>
        /// Counterpart of ScrollHorizontal, keeping the current HScroll as the x offset.
        /// </summary>
        protected Task ScrollVertical(int scroll)
        {
            return BaseControl.EvaluateScriptAsync("eval", $"window.scrollTo({HScroll}, {scroll});");
        }

        /// <summary>
        /// Waits 500 ms, fills the name and password fields, waits 1 s more, then clicks the login
        /// button; the element ids come from the current properties.
        /// </summary>
        protected virtual async Task Login()
        {
            try
            {
                await Task.Delay(500);

                // JsonConvert.ToString with a single-quote delimiter emits an escaped JavaScript
                // string literal, e.g. O'Neil becomes 'O\'Neil'.
                var inputLoginameScript = $"document.getElementById({JsonConvert.ToString(LoginNameInput, '\'')}).value = {JsonConvert.ToString(_authentication.Username, '\'')};";
                await BaseControl.EvaluateScriptAsync("eval", inputLoginameScript);

                inputLoginameScript = $"document.getElementById({JsonConvert.ToString(LoginPasswordInput, '\'')}).value = {JsonConvert.ToString(_authentication.Password, '\'')};";
                await BaseControl.EvaluateScriptAsync("eval", inputLoginameScript);

                await Task.Delay(1000);

                var loginScript = "document.getElementById(" + JsonConvert.ToString(LoginButton, '\'') + ").click();";
                await BaseControl.EvaluateScriptAsync("eval", loginScript);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Re-prepares the script only when its text differs from the cached prepared text, then
        /// evaluates it through ScriptHelper and runs the result in the page. ConfigureAwait(true)
        /// keeps the continuations on the UI thread, where BaseControl and the cache are used.
        /// </summary>
        protected virtual async Task InjectJavaScript()
        {
            try
            {
                string script = InjectionScript;
                if (_injectionScriptPerepared == null || !script.Equals(_injectionScriptPerepared.Text))
                {
                    var preparedText = await ScriptHelper.PrepareEvalTextAsync(script, true).ConfigureAwait(true);
                    _injectionScriptPerepared = preparedText;
                }

                if (_injectionScriptPerepared != null)
                {
                    var evaluatedText = await ScriptHelper.EvalPreparedTextAsync(_injectionScriptPerepared).ConfigureAwait(true);
                    script = evaluatedText;
                }

                await BaseControl.EvaluateScriptAsync("eval", script);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
    }
}
