/*
 * Hosts a video player that plays web resources, local files or a capture device through a wrapped
 * PBMediaElement (BaseControl), and can take snapshots of its current frame. Dependency properties
 * are pushed into BaseControl at template initialization, on load and on source updates. Playback
 * follows the page signal lifecycle: SignalOverride starts or resumes playback and
 * SignalEndOverride pauses it. Script-visible methods (Start, Pause, Restart and the screenshot
 * senders) do their work through DispatcherHelper.Run. Snapshots go through a temporary PNG that
 * is re-encoded as JPEG, then mailed, stored, uploaded or returned as Base64.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Obdenix.Common.Logging;
using Obdenix.Controls;

namespace Obdenix.Runtime.Controls;

/// <summary>
/// MediaUri sources go through the base resource pipeline; every other SourceType is given to
/// BaseControl directly as a string.
/// </summary>
public class ObdenixVideo : ObdenixResourceControl<PBMediaElement>
{
    #region Mute
    /// <summary>
    /// Defaults to true. The change callback runs only when the value actually changes, so the
    /// default alone is applied through UpdateSource or OnLoaded instead.
    /// </summary>
    public static readonly DependencyProperty MuteProperty =
        DependencyProperty.Register(nameof(Mute), typeof(bool), typeof(ObdenixVideo), new PropertyMetadata(true, OnMutePropertyChanged));
        

    public bool Mute
    {
        get => (bool)GetValue(MuteProperty);
        set => SetValue(MuteProperty, value);
    }

    private static void OnMutePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        d.CastTo<ObdenixVideo>().OnMuteChanged((bool)e.OldValue, (bool)e.NewValue);
    }

    protected virtual void OnMuteChanged(bool oldValue, bool newValue)
    {
        // Before the template is applied there is no BaseControl; the value is applied later, when
        // the source is set or the control loads.
        if (BaseControl != null)
        {
            BaseControl.IsMuted = Mute;
        }
    }
    #endregion

    #region StartAutomatically
    /// <summary>
    /// When false, PlayBaseControlAsync returns without playing. Start sets it to true, so a script
    /// can defer playback until it calls Start.
    /// </summary>
    public static readonly DependencyProperty StartAutomaticallyProperty =
        DependencyProperty.Register(nameof(StartAutomatically), typeof(bool), typeof(ObdenixVideo), new PropertyMetadata(true));

    public bool StartAutomatically
    {
        get => (bool)GetValue(StartAutomaticallyProperty);
        set => SetValue(StartAutomaticallyProperty, value);
    }
    #endregion

    #region SourceType
    /// <summary>
    /// Stored as a string and compared with VideoSourceTypes names through ToString, so it must
    /// match an enum name exactly. OnLoaded parses it with Enum.TryParse.
    /// </summary>
    public static readonly DependencyProperty SourceTypeProperty =
        DependencyProperty.Register(nameof(SourceType), typeof(string), typeof(ObdenixVideo), new PropertyMetadata(VideoSourceTypes.MediaUri.ToString()));

    public string SourceType
    {
        get => (string)GetValue(SourceTypeProperty);
        set => SetValue(SourceTypeProperty, value);
    }
    #endregion

    #region Url
    public static readonly DependencyProperty UrlProperty =
        DependencyProperty.Register(nameof(Url), typeof(string), typeof(ObdenixVideo), new PropertyMetadata(string.Empty, OnUrlPropertyChanged));

    public string Url
    {
        get => (string)GetValue(UrlProperty);
        set => SetValue(UrlProperty, value);
    }

    private static void OnUrlPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        d.CastTo<ObdenixVideo>().OnUrlChanged((string)e.OldValue, (string)e.NewValue);
    }

    private void OnUrlChanged(string oldValue, string newValue)
    {
        // Before the template is applied the change is ignored; OnLoaded copies Url into
        // BaseControl.Source at that point.
        if (TemplateApplied)
        {
            OnSourceChanged(oldValue, newValue);
        }
    }
    #endregion

    #region CameraIndex
    public static readonly DependencyProperty CameraIndexProperty =
        DependencyProperty.Register(nameof(CameraIndex), typeof(string), typeof(ObdenixVideo), new PropertyMetadata(string.Empty));

    public string CameraIndex
    {
        get => (string)GetValue(CameraIndexProperty);
        set => SetValue(CameraIndexProperty, value);
    }
    #endregion

    #region ShowCameraSettings
    public static readonly DependencyProperty ShowCameraSettingsProperty =
        DependencyProperty.Register(nameof(ShowCameraSettings), typeof(bool), typeof(ObdenixVideo), new PropertyMetadata(true));

    public bool ShowCameraSettings
    {
        get => (bool)GetValue(ShowCameraSettingsProperty);
        set => SetValue(ShowCameraSettingsProperty, value);
    }
    #endregion

    #region CameraResolution
    /// <summary>
    /// Holds the name of a VideoSourceResolution value and is passed to BaseControl only for
    /// capture devices in OnLoaded.
    /// </summary>
    public static readonly DependencyProperty CameraResolutionProperty =
        DependencyProperty.Register(nameof(CameraResolution), typeof(string), typeof(ObdenixVideo), new PropertyMetadata(VideoSourceResolution.FullHD_1920x1080.ToString()));

    public string CameraResolution
    {
        get => (string)GetValue(CameraResolutionProperty);
        set => SetValue(CameraResolutionProperty, value);
    }
    #endregion

    #region IsLooping
    public static readonly DependencyProperty IsLoopingProperty =
        DependencyProperty.Register(nameof(IsLooping), typeof(bool), typeof(ObdenixVideo), new PropertyMetadata(true, OnIsLoopingPropertyChanged));

    public bool IsLooping
    {
        get => (bool)GetValue(IsLoopingProperty);
        set => SetValue(IsLoopingProperty, value);
    }

    private static void OnIsLoopingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        d.CastTo<ObdenixVideo>().OnIsLoopingChanged((bool)e.OldValue, (bool)e.NewValue);
    }

    protected virtual void OnIsLoopingChanged(bool oldValue, bool newValue)
    {

    }
    #endregion

    #region Loop
    public static readonly DependencyProperty LoopProperty =
        DependencyProperty.Register(nameof(Loop), typeof(bool), typeof(ObdenixVideo), new PropertyMetadata(true, OnLoopPropertyChanged));

    public bool Loop
    {
        get => (bool)GetValue(LoopProperty);
        set => SetValue(LoopProperty, value);
    }

    private static void OnLoopPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        d.CastTo<ObdenixVideo>().OnLoopChanged((bool)e.OldValue, (bool)e.NewValue);
    }

    protected virtual void OnLoopChanged(bool oldValue, bool newValue)
    {
        // Loop acts as the settable front for IsLooping. Turning it on also restarts playback
        // through Restart; turning it off only stops further repeats after the media ends.
        IsLooping = Loop;
        if (Loop)
        {
            Restart();
        }
    }
    #endregion

    /// <summary>
    /// Copied into BaseControl only in InitializeTemplate, so later changes are not pushed. It also
    /// decides whether the overlay-panel event is subscribed and whether snapshots check for the
    /// VLC part.
    /// </summary>
    public static readonly DependencyProperty FullPowerProperty =
        DependencyProperty.Register(nameof(FullPower), typeof(bool), typeof(ObdenixVideo), new PropertyMetadata(false));

    public bool FullPower
    {
        get => (bool)GetValue(FullPowerProperty);
        set => SetValue(FullPowerProperty, value);
    }

    /// <summary>
    /// Set when SignalEndOverride pauses running media, so that the next SignalOverride resumes it.
    /// Every script-driven action clears it, so a manual pause stays paused.
    /// </summary>
    private bool _stoppedByScreenChange;

    /// <summary>
    /// Becomes true on the first SignalOverride. Until then, loading and resource updates set the
    /// source but do not start playback.
    /// </summary>
    private bool _isSignaled;
    /// <summary>
    /// Set at the end of OnLoaded. SignalOverride does not play before this, because OnLoaded
    /// starts playback itself if a signal has already arrived.
    /// </summary>
    private bool _isloaded;

    /// <summary>
    /// Tells OnBaseControlMediaEnded whether to loop. It is set to true right after playback is
    /// requested, without waiting for it to succeed.
    /// </summary>
    protected virtual bool IsPlaying { get; set; }

    /// <summary>
    /// The two flags combine in ApplyHwndVisibility: the host element shows only when the control
    /// is signaled and no overlay panel is open.
    /// </summary>
    private bool _hwndDesiredVisible;
    private bool _panelOverrideHidden;

    public ObdenixVideo()
    {
        DefaultStyleKey = typeof(ObdenixVideo);

        // The overlay subscription is made in InitializeTemplate when FullPower is set and is
        // removed here.
        Unloaded += OnVideoUnloaded;
    }

    private void OnVideoUnloaded(object sender, RoutedEventArgs e)
    {
        RuntimePage.OverlayPanelVisibilityChanged -= OnOverlayPanelVisibilityChanged;
    }

    /// <summary>
    /// The visibility change is posted to the dispatcher because the event may be raised outside a
    /// moment when the element can be changed directly.
    /// </summary>
    private void OnOverlayPanelVisibilityChanged(bool anyPanelOpen)
    {
        _panelOverrideHidden = anyPanelOpen;
        Dispatcher.BeginInvoke(new Action(ApplyHwndVisibility));
    }

    private void ApplyHwndVisibility()
    {
        var hwndHost = BaseControl?.HwndElement;
        if (hwndHost != null)
        {
            // Example: signaled (desired true) but a panel open (override true) gives false, so
            // the host collapses until the panel closes.
            bool shouldShow = _hwndDesiredVisible && !_panelOverrideHidden;
            hwndHost.Visibility = shouldShow ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
    public void Start()
    {
        DispatcherHelper.Run(() =>
        {
            // A capture device is always restarted through LoopAsync instead of the play path.
            if (SourceType == VideoSourceTypes.CaptureDevice.ToString())
            {
                Restart();
                return;
            }

            _stoppedByScreenChange = false;

            // Records whether auto start was off before forcing it on. If StartAutomatically was
            // false, PlayBaseControlAsync receives true as its sourceUpdated argument; if it was
            // already true, it receives false.
            bool startAutomatically = !StartAutomatically;
            StartAutomatically = true;

            PlayBaseControlAsync(startAutomatically);
        });
    }

    [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
    public void Pause()
    {
        DispatcherHelper.Run(() =>
        {
            _stoppedByScreenChange = false;

            PauseBaseControl();
        });
    }

    [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
    public void Restart()
    {
        DispatcherHelper.Run(() =>
        {
            _stoppedByScreenChange = false;

            LoopBaseControlAsync();
        });
    }

    [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
    public void SendAsMail(string mailTo, string subject, string body, double width, double height, string connectionID)
    {
        DispatcherHelper.Run(async () =>
        {

            // Only capture devices and files can be snapshotted; for other source types the call
            // does nothing.
            if (SourceType == VideoSourceTypes.CaptureDevice.ToString() ||
                SourceType == VideoSourceTypes.File.ToString())
            {
                _stoppedByScreenChange = false;
                try
                {
                    var imageBytes = await CaptureVlcFrameAsJpgBytesAsync(width, height);
                    var data = imageBytes;

                    // With no connection ID the mail goes through the server route; otherwise
                    // through the named connection. The send runs on the thread pool and is not
                    // awaited, so this catch covers only the frame capture.
                    if (connectionID.IsNullOrEmpty())
                    {
                        _ = Task.Run(async () =>
                            Scripting.MailModule.SendMailViaObdenixServerWithScreenshot(mailTo, subject, body, data));
                    }
                    else
                    {
                        _ = Task.Run(async () =>
                            Scripting.MailModule.SendMailWithScreenshot(connectionID, mailTo, subject, body, data));
                    }

                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Unable to send mail.");
                }
            }
        });
    }

    [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
    public void SendAsMailInBody(string mailTo, string subject, string body, double width, double height, string connectionID)
    {
        DispatcherHelper.Run(async () =>
        {
            // Same flow as SendAsMail, except that the screenshot goes into the mail body through
            // the InBody variants.
            if (SourceType == VideoSourceTypes.CaptureDevice.ToString() ||
                SourceType == VideoSourceTypes.File.ToString())
            {
                _stoppedByScreenChange = false;
                try
                {
                    var imageBytes = await CaptureVlcFrameAsJpgBytesAsync(width, height);
                    var data = imageBytes;

                    if (connectionID.IsNullOrEmpty())
                    {
                        _ = Task.Run(async () =>
                            Scripting.MailModule.SendMailViaObdenixServerWithScreenshotInBody(mailTo, subject, body, data));
                    }
                    else
                    {
                        _ = Task.Run(async () =>
                            Scripting.MailModule.SendMailWithScreenshotInBody(connectionID, mailTo, subject, body, data));
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Unable to send mail.");
                }
            }
        });
    }

    [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
    public void StoreInHub(string folder, string name, double width, double height, string username = "")
    {
        DispatcherHelper.Run(async () =>
        {
            if (SourceType == VideoSourceTypes.CaptureDevice.ToString() ||
                SourceType == VideoSourceTypes.File.ToString())
            {
                _stoppedByScreenChange = false;
                try
                {
                    var data = await CaptureVlcFrameAsJpgBytesAsync(width, height);

                    // The snapshot is JPEG, so the name is given a .jpg extension before it is
                    // passed to ObdenixHubHelper.SaveFile.
                    name = FileHelper.EnsureJpgExtension(name);

                    Helpers.ObdenixHubHelper.SaveFile(data, folder, name, username);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Unable to store in Obdenix Hub.");
                }
            }
        });
    }

    [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
    public void SaveScreenshotToOneDrive(string connection, string folder, string filename, double width, double height)
    {
        DispatcherHelper.Run(async () =>
        {
            if (SourceType == VideoSourceTypes.CaptureDevice.ToString() ||
                SourceType == VideoSourceTypes.File.ToString())
            {
                _stoppedByScreenChange = false;
                try
                {
                    var data = await CaptureVlcFrameAsJpgBytesAsync(width, height);

                    filename = FileHelper.EnsureJpgExtension(filename);

                    // The named connection is cast directly to a MicrosoftGraphConnection, so a
                    // connection of another type fails the cast and ends up in the catch below.
                    var graphConnection = (ConnectionManager.MicrosoftGraphConnection)RuntimeApplication.Current.ConnectionCollection[connection];

                    var helper = new Runtime.MicrosoftGraphHelper();

                    bool success = await helper.UploadFileToOneDrive(graphConnection, folder, filename, data);

                    if (success)
                    {
                        Log.Info($"Screenshot uploaded to OneDrive at {folder}/{filename}");
                    }
                    else
                    {
                        Log.Error($"Screenshot upload to OneDrive failed at {folder}/{filename}");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Exception while uploading screenshot to OneDrive at {folder}/{filename}: {ex.Message}", ex);
                }
            }
        });
    }

    [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
    public void SaveScreenshotToSharePoint(string connection, string folder, string filename, double width, double height)
    {
        DispatcherHelper.Run(async () =>
        {
            if (SourceType == VideoSourceTypes.CaptureDevice.ToString() ||
                SourceType == VideoSourceTypes.File.ToString())
            {
                _stoppedByScreenChange = false;
                try
                {
                    // Same flow as SaveScreenshotToOneDrive, but uploads through
                    // UploadFileToSharePoint.
                    var data = await CaptureVlcFrameAsJpgBytesAsync(width, height);

                    filename = FileHelper.EnsureJpgExtension(filename);

                    var graphConnection = (ConnectionManager.MicrosoftGraphConnection)RuntimeApplication.Current.ConnectionCollection[connection];

                    var helper = new Runtime.MicrosoftGraphHelper();

                    bool success = await helper.UploadFileToSharePoint(graphConnection, folder, filename, data);

                    if (success)
                    {
                        Log.Info($"Screenshot uploaded to SharePoint at {folder}/{filename}");
                    }
                    else
                    {
                        Log.Error($"Screenshot upload to SharePoint failed at {folder}/{filename}");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Exception while uploading screenshot to SharePoint: " + ex.Message, ex);
                }
            }
        });
    }

    [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
    public string To64Image(double width, double height)
    {
        // The dispatcher work reports its result through this completion source, which lets the
        // synchronous, script-visible method return a string.
        TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();


        DispatcherHelper.Run(async () =>
        {
            if (SourceType == VideoSourceTypes.CaptureDevice.ToString() ||
                SourceType == VideoSourceTypes.File.ToString())
            {
                _stoppedByScreenChange = false;
                try
                {
                    var imageBytes = await CaptureVlcFrameAsJpgBytesAsync(width, height);


                    tcs.SetResult(Convert.ToBase64String(imageBytes));

                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            }
            else
            {
                // Source types that cannot be snapshotted produce an empty string instead of an
                // error.
                tcs.SetResult(string.Empty);
            }
        });

        // Blocks the caller until the capture finishes. GetResult rethrows a capture failure as
        // the original exception.
        return tcs.Task.GetAwaiter().GetResult();
    }

    protected override void OnSourceChanged(string oldValue, string newValue)
    {
        // No Web(New)

        if (SourceType != VideoSourceTypes.MediaUri.ToString())
        {
            // Non-web sources need no resource lookup, so the new value goes straight to
            // UpdateSource.
            UpdateSource(newValue);
            return;
        }
        
        base.OnSourceChanged(oldValue, newValue);
    }

    protected override void InitializeTemplate()
    {
        // The base call comes first; every line after it uses BaseControl.
        base.InitializeTemplate();

        BaseControl.FullPower = FullPower;

        BaseControl.MediaEnded += OnBaseControlMediaEnded;

        // The overlay-panel handling exists only in FullPower mode, where visibility of the host
        // element is managed here.
        if (FullPower)
        {
            RuntimePage.OverlayPanelVisibilityChanged += OnOverlayPanelVisibilityChanged;
        }

        // In preview the base directory is looked up from the application folder: dirScriptEngine
        // comes from the app base directory and dirRuntime is its parent. A Designer folder under
        // dirRuntime is preferred when it exists; if either parent is null, BaseDirectory is left
        // unset.
        if (App.Preview)
        {
            string dirScriptEngine = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory)?.FullName;
            if (dirScriptEngine != null)
            {
                string dirRuntime = Directory.GetParent(dirScriptEngine)?.FullName;
                if (dirRuntime != null)
                {
                    string dirDesigner = Path.Combine(dirRuntime, "Designer");
                    if (Directory.Exists(dirDesigner))
                    {
                        BaseControl.BaseDirectory = dirDesigner;
                    }
                    else
                    {
                        BaseControl.BaseDirectory = dirRuntime;
                    }
                }
            }
        }
        else
        {
            // Outside preview a fixed directory under ProgramData is used.
            BaseControl.BaseDirectory = "c:\\ProgramData\\Obdenix";
        }

        // Source, source type and camera settings are given to BaseControl in OnLoaded, after it
        // has loaded.
        BaseControl.Loaded += OnLoaded;
    }

    protected override void UpdateSource(string source)
    {
        // No Web(New)
        if (SourceType != VideoSourceTypes.MediaUri.ToString())
        {
            // IsPlaying is cleared while the source is swapped, so a MediaEnded raised in between
            // does not trigger a loop.
            IsPlaying = false;

            BaseControl.Source = source;

            BaseControl.IsMuted = Mute;

            PlayBaseControlAsync();

            IsPlaying = true;

            return;
        } 

        base.UpdateSource(source);
    }

    /// <summary>
    /// Camera settings are set before the source and source type, so they are in place when the
    /// capture device is opened.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Handle Camera
        if (SourceType == VideoSourceTypes.CaptureDevice.ToString())
        {
            BaseControl.CameraIndex = CameraIndex;
            BaseControl.ShowCameraSettings = ShowCameraSettings;
            BaseControl.CameraResolution = CameraResolution;    
        }

        // others
        if (SourceType != VideoSourceTypes.MediaUri.ToString())
        {
            BaseControl.Source = Url;

            // If SourceType is not a valid enum name, only Source is set and nothing is played.
            // The control is still marked as loaded.
            if (Enum.TryParse(SourceType, out VideoSourceTypes sourceType))
            {
                IsPlaying = false;

                BaseControl.SourceType = sourceType;

                BaseControl.IsMuted = Mute;

                // Playback starts here only if a signal came before the load; otherwise the first
                // SignalOverride starts it.
                if (_isSignaled)
                {
                    PlayBaseControlAsync();

                    IsPlaying = true;
                }
            }
        }

        _isloaded = true;
    }

    private void OnBaseControlMediaEnded(object sender, EventArgs e)
    {
        // A repeat happens only while looping is on and playback was requested; IsPlaying stays
        // false during a source swap or before a signal.
        if (IsLooping && IsPlaying)
        {
            LoopBaseControlAsync();
        }
    }

    protected override bool CreateResourceIfNeeded()
    {
        // Web ressource
        if (SourceType == VideoSourceTypes.MediaUri.ToString())
        {
            // Only web media needs a resource; every other source type reports success without
            // creating one.
            return base.CreateResourceIfNeeded();
        }

        return true;
    }

    protected override ResourceCallbackOptions GetResourceCallbackOptions(string resourceId)
    {
        // The resource ID is not used: each resource is copied into the local cache, because
        // UpdateResourceOverrideAsync plays from its local cache URI.
        return new ResourceCallbackOptions { CopyToLocalCache = true };
    }

    protected override Task UpdateResourceOverrideAsync(Resource resource)
    {
        var uri = resource.GetLocalCacheUri();

        IsPlaying = false;

        BaseControl.Source = uri.AbsoluteUri;

        // A resource that arrives before the first signal is only loaded; SignalOverride starts it
        // later.
        if (_isSignaled)
        {
            PlayBaseControlAsync();

            IsPlaying = true;
        }

        return Task.CompletedTask;
    }

    protected override void SignalOverride()
    {
        // Plays on the first signal (not yet signaled) or after a pause caused by
        // SignalEndOverride. It needs both BaseControl and a finished OnLoaded; otherwise OnLoaded
        // does the first play.
        if (_stoppedByScreenChange || !_isSignaled)
        {
            if (BaseControl != null && _isloaded)
            {
                _stoppedByScreenChange = false;

                // Passes true for sourceUpdated on the first signal and false when resuming after
                // a pause.
                PlayBaseControlAsync(!_isSignaled);
            }
        }
        // Set even when nothing could play yet, so OnLoaded and UpdateResourceOverrideAsync start
        // playback once they run.
        _isSignaled = true;

        _hwndDesiredVisible = true;
        ApplyHwndVisibility();
    }

    protected override void SignalEndOverride()
    {
        // Only media that is actually playing is paused and flagged, so media that was already
        // paused or stopped stays that way when the control is signaled again.
        if (BaseControl != null && BaseControl.GetMediaState() == MediaState.Play)
        {
            Pause();

            _stoppedByScreenChange = true;
        }

        _hwndDesiredVisible = false;
        ApplyHwndVisibility();
    }

    private async Task PlayBaseControlAsync(bool sourceUpdated = true)
    {
        // With StartAutomatically false, nothing plays until Start sets it to true.
        if (!StartAutomatically)
        {
            return;
        }

        try
        {
            // Switches the media element to manual loaded behavior before PlayAsync. Callers do
            // not await this method; errors are logged, not thrown.
            BaseControl.SetMediaElementLoadedBehavior(MediaState.Manual);

            await BaseControl.PlayAsync(sourceUpdated).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            Log.Error(e);
        }
    }

    private void PauseBaseControl()
    {
        try
        {
            BaseControl.Pause();
        }
        catch (Exception e)
        {
            Log.Error(e);
        }
    }

    private async Task LoopBaseControlAsync()
    {
        try
        {
            await BaseControl.LoopAsync();
        }
        catch (Exception e)
        {
            Log.Error(e);
        }
    }

    /// <summary>
    /// Returns null for a null control or one with zero size; otherwise returns a JPEG at quality
    /// 80 of the rendered control.
    /// </summary>
    public async Task<byte[]> CaptureControlAsJpgBytesAsync(FrameworkElement control)
    {
        if(control == null)
        {
            return null;
        }
        var bitmap = await CaptureControlBitmapAsync(control);
        if(bitmap == null)
        {
            return null;
        }

        using (var ms = new MemoryStream())
        {
            var encoder = new JpegBitmapEncoder
            {
                QualityLevel = 80
            };
            encoder.Frames.Add(BitmapFrame.Create(bitmap));

            encoder.Save(ms);

            return ms.ToArray();
        }
    }

    private async Task<byte[]> CaptureVlcFrameAsJpgBytesAsync(double width = 0, double height = 0)
    {
        // In FullPower mode the VLC part check is skipped and the snapshot is requested from
        // BaseControl directly.
        if (!FullPower)
        {
            var vlcControl = BaseControl.Template.FindName("PART_VlcControl", BaseControl) as Vlc.DotNet.Wpf.VlcControl;
            if (vlcControl == null)
                throw new InvalidOperationException("VLC control not found.");

            if (vlcControl.SourceProvider?.MediaPlayer == null)
                throw new InvalidOperationException("VLC MediaPlayer not initialized.");
        }

        // A unique temp file name keeps concurrent snapshots from overwriting or deleting each
        // other's files.
        var snapshotPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"vlc_snapshot_{Guid.NewGuid():N}.png");
        // Width and height are cast to uint; the default of 0 passes zero for both to
        // TakeVlcSnapshot.
        BaseControl.TakeVlcSnapshot(snapshotPath, (uint)width, (uint)height);

        // The snapshot file may be written asynchronously, so this polls up to 10 times at 25 ms,
        // about 250 ms in total, before giving up.
        for (int i = 0; i < 10 && !System.IO.File.Exists(snapshotPath); i++)
            await Task.Delay(25);

        if (!System.IO.File.Exists(snapshotPath))
            throw new IOException("VLC snapshot was not created.");

        var pngBytes = await File.ReadAllBytesAsync(snapshotPath);
        // The temp file is deleted once its bytes are in memory. If reading throws, the file is
        // left behind.
        File.Delete(snapshotPath);

        using (var ms = new MemoryStream(pngBytes))
        using (var outputStream = new MemoryStream())
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = ms;
            // OnLoad decodes the whole image during EndInit, so the bitmap stays usable after the
            // memory stream is disposed.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();

            var encoder = new JpegBitmapEncoder { QualityLevel = 80 };
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(outputStream);

            return outputStream.ToArray();
        }
    }

    public async Task<RenderTargetBitmap> CaptureControlBitmapAsync(FrameworkElement control)
    {
        if(control == null)
        {
            return null;
        }

        // Only Collapsed is treated as hidden; a Hidden control keeps its state and is rendered as
        // it is.
        bool wasHidden = control.Visibility == Visibility.Collapsed;
        if (wasHidden)
        {
            control.Visibility = Visibility.Visible;
        }
        control.UpdateLayout();
        // Yields once after the layout pass so the new size is in place before ActualWidth and
        // ActualHeight are read.
        await Task.Delay(1);

        // Sizes are truncated to int; for example, 0.6 becomes 0, which counts as empty below.
        int width = (int)control.ActualWidth;
        int height = (int)control.ActualHeight;

        // Returns null for an empty size, but first puts back a collapsed state.
        if (width == 0 || height == 0)
        {
            if (wasHidden)
            {
                control.Visibility = Visibility.Collapsed;
            }
            return null;
        }

        // Renders at 96 DPI, so the pixel size equals the control's size in device-independent
        // units.
        var rtb = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
        rtb.Render(control);

        if (wasHidden)
        {
            control.Visibility = Visibility.Collapsed;
        }

        return rtb;
    }
}
