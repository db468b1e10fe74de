/*
 * Hosts author-supplied HTML in an embedded Chromium browser: it wraps the HTML in a full page and
 * loads it, can reload it on a timer, can fill in and submit a login form, and can run an
 * injection script after loads. InitializeTemplate configures the browser, loads the HTML once and
 * starts the timer. Changes to HTMLCode, timer ticks and the script-visible Reload all lead into
 * SetHtml. SetHtml rebuilds the authentication object from the Login* and AuthType properties,
 * evaluates the HTML through ScriptHelper and sets the browser address. The loading-state handler
 * logs in on the first finished load only, and it runs InjectionScript after every finished load.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CefSharp;
using Newtonsoft.Json;

namespace Obdenix.Runtime.Controls;

/// <summary>
/// Widget control whose template part is an ObdenixChromiumWebBrowser, reached through BaseControl.
/// </summary>
public class ObdenixWebWidget : BrowserBasedObdenixControl<ObdenixChromiumWebBrowser>
{
    /// <summary>
    /// When no HTML is given, the page shows this heading.
    /// </summary>
    public static readonly DependencyProperty HTMLCodeProperty = DependencyProperty.Register(
        "HTMLCode", typeof(string), typeof(ObdenixWebWidget),
        new PropertyMetadata("<h1>No Widget Code provided!</h1>", OnHTMLCodePropertyChanged));
    /// <summary>
    /// Reload interval in seconds. The default 10 reloads every ten seconds, and 0 disables the
    /// timer in InitializeTemplate.
    /// </summary>
    public static readonly DependencyProperty RefreshTimeProperty = DependencyProperty.Register("RefreshTime", typeof(uint), typeof(ObdenixWebWidget), new PropertyMetadata((uint)10));
    public static readonly DependencyProperty LoginNameProperty = DependencyProperty.Register("LoginName", typeof(string), typeof(ObdenixWebWidget), new PropertyMetadata(string.Empty));
    public static readonly DependencyProperty LoginNameInputProperty = DependencyProperty.Register("LoginNameInput", typeof(string), typeof(ObdenixWebWidget), new PropertyMetadata(string.Empty));
    public static readonly DependencyProperty LoginPasswordProperty = DependencyProperty.Register("LoginPassword", typeof(string), typeof(ObdenixWebWidget), new PropertyMetadata(string.Empty));
    public static readonly DependencyProperty LoginPasswordInputProperty = DependencyProperty.Register("LoginPasswordInput", typeof(string), typeof(ObdenixWebWidget), new PropertyMetadata(string.Empty));
    public static readonly DependencyProperty LoginButtonProperty = DependencyProperty.Register("LoginButton", typeof(string), typeof(ObdenixWebWidget), new PropertyMetadata(string.Empty));
    /// <summary>
    /// A value of 0 means no authentication. Any other value is cast directly to
    /// WebViewAuthenticationType in SetHtml.
    /// </summary>
    public static readonly DependencyProperty AuthTypeProperty = DependencyProperty.Register("AuthType", typeof(int), typeof(ObdenixWebWidget), new PropertyMetadata(0));
    public static readonly DependencyProperty InjectionScriptProperty = DependencyProperty.Register("InjectionScript", typeof(string), typeof(ObdenixWebWidget), new PropertyMetadata(string.Empty));
    /// <summary>
    /// Copied to the browser only in InitializeTemplate. No change callback is registered, so later
    /// changes have no effect.
    /// </summary>
    public static readonly DependencyProperty FullPowerProperty = DependencyProperty.Register("FullPower", typeof(bool), typeof(ObdenixWebWidget), new PropertyMetadata(true));

    public string HTMLCode
    {
        get => (string)GetValue(HTMLCodeProperty);
        set => SetValue(HTMLCodeProperty, value);
    }

    private static void OnHTMLCodePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixWebWidget)d).OnHTMLCodeChanged((string)e.OldValue, (string)e.NewValue);
    }

    /// <summary>
    /// Before the template is applied there is no browser to load into. InitializeTemplate later
    /// loads HTMLCode itself, so an early value is still shown.
    /// </summary>
    protected virtual void OnHTMLCodeChanged(string oldValue, string newValue)
    {
        if (TemplateApplied)
        {
            SetHtml(newValue);
        }
    }

    /// <summary>
    /// Cached ScriptHelper preparations, keyed by the source text they were prepared from.
    /// </summary>
    private PreparedText _injectionScriptPerepared;
    private PreparedText _htmlCodePerepared;

    public uint RefreshTime
    {
        get => (uint)GetValue(RefreshTimeProperty);
        set => SetValue(RefreshTimeProperty, value);
    }

    public string LoginName
    {
        get => (string)GetValue(LoginNameProperty);
        set => SetValue(LoginNameProperty, value);
    }

    public string LoginNameInput
    {
        get => (string)GetValue(LoginNameInputProperty);
        set => SetValue(LoginNameInputProperty, value);
    }

    public string LoginPassword
    {
        get => (string)GetValue(LoginPasswordProperty);
        set => SetValue(LoginPasswordProperty, value);
    }

    public string LoginPasswordInput
    {
        get => (string)GetValue(LoginPasswordInputProperty);
        set => SetValue(LoginPasswordInputProperty, value);
    }

    public string LoginButton
    {
        get => (string)GetValue(LoginButtonProperty);
        set => SetValue(LoginButtonProperty, value);
    }

    public int AuthType
    {
        get => (int)GetValue(AuthTypeProperty);
        set => SetValue(AuthTypeProperty, value);
    }

    public string InjectionScript
    {
        get => (string)GetValue(InjectionScriptProperty);
        set => SetValue(InjectionScriptProperty, value);
    }

    public bool FullPower
    {
        get => (bool)GetValue(FullPowerProperty);
        set => SetValue(FullPowerProperty, value);
    }

    private WebViewAuthentication _authentication;
    /// <summary>
    /// Set on the first finished load and never reset, so the form login runs once per widget
    /// instance, even across timer reloads.
    /// </summary>
    private bool _sourceLoadingFinished;
    private DispatcherTimer _timer;
    private string _html;

    public ObdenixWebWidget()
    {
        _authentication = new WebViewAuthentication();

        DefaultStyleKey = typeof(ObdenixWebWidget);

        Unloaded += OnUnloaded;
    }

    /// <summary>
    /// Exposed to MoonSharp Lua scripts so they can trigger a refresh.
    /// </summary>
    [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
    public void Reload()
    {
        // Marshals onto the UI thread. SetHtml is async void, so Reload(false) runs as soon as
        // SetHtml reaches its first await.
        Dispatcher.Invoke(async () =>
        {
            SetHtml(HTMLCode);
            BaseControl.Reload(false);
        });
    }

    protected override void InitializeTemplate()
    {
        try
        {
            base.InitializeTemplate();

            BaseControl.FullPower = FullPower;
            BaseControl.EnsureBrowserCreated();
            // Shows the native browser window only while the control is signaled. SignalOverride
            // and SignalEndOverride toggle it later.
            BaseControl.SetHwndVisible(IsSignaled);

            SetHtml(HTMLCode);

            if (RefreshTime > 0)
            {
                _timer = new DispatcherTimer();
                _timer.Tick += OnTimerTick;
                // Whole seconds, so RefreshTime 10 gives a 10-second interval. A value above
                // int.MaxValue makes Convert.ToInt32 throw; the exception is logged here, and the
                // steps after it are not run.
                _timer.Interval = new TimeSpan(0, 0, Convert.ToInt32(RefreshTime));
                _timer.Start();
            }

            BaseControl.RequestHandler = new ObdenixWebViewRequestHandler();
            BaseControl.LoadingStateChanged += OnBaseControlLoadingStateChanged;
        }
        catch (Exception ex)
        {
            Common.Logging.Log.Error(ex);
        }
    }

    private async void SetHtml(string html)
    {
        try
        {
            // After OnUnloaded has disposed the browser, late timer ticks or property changes stop
            // here.
            if (BaseControl.IsDisposed)
            {
                return;
            }

            // The authentication is rebuilt on every call, so edited Login* properties take effect
            // on the next load.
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

            // The authentication is handed over only when the request handler is an
            // ObdenixWebViewRequestHandler; otherwise this step is skipped.
            if (BaseControl.RequestHandler is ObdenixWebViewRequestHandler webViewRequestHandler)
            {
                webViewRequestHandler.Authentication = _authentication;
            }

            // evaluate script inside text
            try
            {
                // Preparation is redone only when the HTML text differs from the cached one.
                // Evaluation runs on every call, so script results can change between reloads.
                if (_htmlCodePerepared == null || !html.Equals(_htmlCodePerepared.Text))
                {
                    var ht = await ScriptHelper.PrepareEvalTextAsync(html, true).ConfigureAwait(true);
                    _htmlCodePerepared = ht;
                }
                if (_htmlCodePerepared != null)
                {
                    html = await ScriptHelper.EvalPreparedTextAsync(_htmlCodePerepared).ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                Common.Logging.Log.Error(ex);
            }
            // A failed evaluation is logged above, and the unevaluated HTML is then used in its
            // place.
            _html = "<!DOCTYPE html><html lang = \"en\">";

            _html += "<head><meta charset = \"utf-8\"/><title></title></head><body>\r\n\r\n";

            _html += html;
            
            _html += "\r\n\r\n</body></html>";

            // The whole document is set as the browser address, so no file or server is involved.
            ChromiumHelper.SetAddressWithDataUriString(BaseControl, _html);
        }
        catch (Exception ex)
        {
            Common.Logging.Log.Error(ex);
        }
    }

    private void OnTimerTick(object sender, object e)
    {
        try
        {
            Reload();
        }
        catch (Exception ex)
        {
            Common.Logging.Log.Error(ex);
        }
    }

    protected virtual void OnBaseControlLoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
    {
        // CefSharp raises this event off the UI thread. Invoke moves the work onto the control's
        // dispatcher.
        Dispatcher.Invoke(async () =>
        {
            if (!e.IsLoading && !_sourceLoadingFinished)
            {
                _sourceLoadingFinished = true;

                // The login runs only for JsFormAuth when all five strings are non-empty. A
                // missing field skips it silently.
                if (_authentication is 
                    {
                        Type: WebViewAuthenticationType.JsFormAuth,
                    } and
                    {
                        Username: not null and not "",
                        UsernameControlID: not null and not "",
                        Password: not null and not "",
                        PasswordControlID: not null and not "",
                        LoginButtonID: not null and not ""
                    })
                {
                    Login();
                }
            }

            // Unlike the login, this runs after every finished load, including each timer reload.
            if (!e.IsLoading && !string.IsNullOrEmpty(InjectionScript))
            {
                InjectJavaScript();
            }
        });
    }

    protected virtual async Task Login()
    {
        try
        {
            // avoid invocation target problems
            await Task.Delay(500);

            // JsonConvert.ToString produces quoted, escaped JSON string literals, so ids and
            // credentials are embedded as JavaScript strings. The element ids come from the
            // current properties, while the values come from _authentication.
            string js = $"document.getElementById({JsonConvert.ToString(LoginNameInput)}).value = {JsonConvert.ToString(_authentication.Username)};";
            // CefSharp builds a call to the page's eval function with js as its only argument.
            await BaseControl.EvaluateScriptAsync("eval", js);

            js = $"document.getElementById({JsonConvert.ToString(LoginPasswordInput)}).value = {JsonConvert.ToString(_authentication.Password)};";
            await BaseControl.EvaluateScriptAsync("eval", js);

            // Waits a second after filling both fields before clicking the button.
            await Task.Delay(1000);

            js = $"document.getElementById({JsonConvert.ToString(LoginButton)}).click();";
            await BaseControl.EvaluateScriptAsync("eval", js);
        }
        catch (Exception ex)
        {
            Common.Logging.Log.Error(ex);
        }
    }
    
    protected virtual async Task InjectJavaScript()
    {
        try
        {
            // Preparation is cached on the script text and redone only when the script changes.
            string script = InjectionScript;
            if (_injectionScriptPerepared == null || !script.Equals(_injectionScriptPerepared.Text))
            {
                var ht = await ScriptHelper.PrepareEvalTextAsync(script, true).ConfigureAwait(true);
                _injectionScriptPerepared = ht;
            }
            if (_injectionScriptPerepared != null)
            {
                var result = await ScriptHelper.EvalPreparedTextAsync(_injectionScriptPerepared).ConfigureAwait(true);
                // The evaluated result is run; the InjectionScript property keeps its source text.
                script = result;
            }

            // When preparation yields null, the raw InjectionScript text is run unchanged.
            await BaseControl.EvaluateScriptAsync("eval", script);
        }
        catch (Exception ex)
        {
            Common.Logging.Log.Error(ex);
        }
    }

    protected override void SignalOverride()
    {
        BaseControl?.SetHwndVisible(true);
    }

    protected override void SignalEndOverride()
    {
        BaseControl?.SetHwndVisible(false);
    }

    /// <summary>
    /// Stops and detaches the timer so ticks cannot reach a disposed browser, then unhooks the
    /// browser events and disposes it. The empty catch discards any failure during this teardown.
    /// </summary>
    protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
    {
        try
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= OnTimerTick;
                _timer = null;
                
            }

            BaseControl.LoadError -= OnBaseControlLoadError;
            BaseControl.LoadingStateChanged -= OnBaseControlLoadingStateChanged;
            BaseControl?.Dispose();
        }
        catch { }
    }

    protected virtual void OnBaseControlLoadError(object sender, LoadErrorEventArgs e)
    {
        // Aborted loads are not logged. Every other load error is logged with its URL, text and
        // code.
        if (e.ErrorText != "ERR_ABORTED")
        {
            Common.Logging.Log.Error($"Unable to retrieve URL '{e.FailedUrl}' [Error: {e.ErrorText} ({e.ErrorCode})]");
        }
    }
}
