/*
 * Plays either a media URI or a DirectShow camera feed, using either WPF's built-in MediaElement
 * or a VLC player. UseVlcPlayer makes the choice from FullPower and SourceType. When FullPower is
 * set, OnApplyTemplate replaces the template's WPF VLC control with a WinForms VLC control inside
 * a WindowsFormsHost, and scales that host by the inverse of any enclosing Viewbox scale.
 * PlayAsync drives playback: it cancels earlier pending work, shows a progress bar, makes the
 * right player visible (loading LibVLC on first use), and then starts the camera or the URI.
 * Visibility changes stop or restart VLC, unloading stops and disposes it off the UI thread, and
 * end of media from either player is raised as MediaEnded on the dispatcher.
 */
using System.Reflection;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using Vlc.DotNet.Wpf;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Forms.Integration;
using System.Collections.Generic;
using AForge.Video.DirectShow;
using Syncfusion.Windows.Shared;
using System;

namespace Obdenix.Controls
{
    // ReSharper disable once CheckNamespace



    [SuppressMessage(@"ReSharper", "UnusedMember.Global")]
    public class PBMediaElement : Control
    {
        /// <summary>
        /// Replaced on every PlayAsync call after the previous source is cancelled and disposed. A
        /// cancelled token keeps that earlier call's Task.Run work from starting if it has not
        /// begun yet.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new();
        private MediaElement? _mediaElement;
        /// <summary>
        /// The WPF VLC control from the template part. It is set to null when FullPower swaps in
        /// the WinForms control, so in that mode every access to it is skipped.
        /// </summary>
        public VlcControl? _vlcControl;
        /// <summary>
        /// Exists only when FullPower is set and the template's VLC control sits in a Grid. After
        /// an unload it is disposed, and the next Loaded event creates a new one.
        /// </summary>
        private Vlc.DotNet.Forms.VlcControl _formsVlcControl;
        private WindowsFormsHost _windowsFormsHost;
        private ProgressBar? _progressBar;
        private ComboBox? _cameraSelector;
        private Button? _flipCameraButton;
        private Button? _screenshotButton;
        private Button? _hideButton;
        private Grid? _upperToolbarGrid;
        /// <summary>
        /// Index into _cameraList. PlayAsync reads it only when exactly two cameras are listed and
        /// the selector gives no visible selection.
        /// </summary>
        private int _currentCameraIndex;
        private List<CameraObject> _cameraList = [];
        private string? _source;
        private string? _cameraIndex;
        private bool _showCameraSettings;
        private string? _cameraResolution;
        /// <summary>
        /// Set at the end of OnApplyTemplate. Until then SetSource, Stop and PlayAsync return at
        /// once, and becoming visible does not restart VLC.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Set by Pause and cleared when PlayAsync finishes. While it is set, a PlayAsync(false)
        /// call resumes the open media instead of starting the source again.
        /// </summary>
        private bool _isPaused;
        /// <summary>
        /// True from a FullPower unload until the next Loaded event. It tells PBMediaElement_Loaded
        /// that the hosted WinForms control was handed off for disposal and needs a replacement.
        /// </summary>
        private bool _formsVlcControlReleased;

        /// <summary>
        /// VLC handles every case except a MediaUri source without FullPower; only that case uses
        /// MediaElement. For example, CaptureDevice always goes to VLC, and MediaUri with FullPower
        /// also goes to VLC.
        /// </summary>
        private bool UseVlcPlayer => FullPower || SourceType != VideoSourceTypes.MediaUri || SourceType == VideoSourceTypes.CaptureDevice;

        public bool FullPower { get; set; }
        private Grid? _lowerToolbarGrid;
        private TextBlock? _cameraResolutionText;
        private TextBlock? _cameraAspectRatioText;
        private TextBlock? _cameraFrameRateText;
        private TextBlock? _cameraNameBlock;

        /// <summary>
        /// The element whose visibility stands for the VLC player. Without FullPower this is the
        /// WPF VlcControl; with FullPower it is the WindowsFormsHost that wraps the WinForms
        /// control.
        /// </summary>
        private UIElement VlcElement
        {
            get
            {
                if (!FullPower) 
                    return _vlcControl!;
                return _windowsFormsHost;
            }
        }

        /// <summary>
        /// Assigned only in FullPower mode when the swap in OnApplyTemplate succeeds; in any other
        /// case it stays null.
        /// </summary>
        public UIElement HwndElement => _windowsFormsHost;

        /// <summary>
        /// With FullPower the snapshot comes from the WinForms control. Otherwise it comes from the
        /// WPF control's media player, video output 0. If any link in the chain is null, nothing is
        /// written.
        /// </summary>
        public void TakeVlcSnapshot(string? path, uint width, uint height)
        {
            if (FullPower)
            {
                _formsVlcControl?.TakeSnapshot(path, width, height);
                return;
            }

            _vlcControl?.SourceProvider?.MediaPlayer?.TakeSnapshot(0, path, width, height);
        }

        public event EventHandler? ScreenshotRequested;

        /// <summary>
        /// Makes WPF look up the default style keyed by this type, whose template supplies the
        /// PART_ elements that OnApplyTemplate fetches.
        /// </summary>
        static PBMediaElement()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PBMediaElement), new FrameworkPropertyMetadata(typeof(PBMediaElement)));
        }

        public PBMediaElement()
        {
            // Hooked in the constructor, so unload cleanup and the visibility stop and restart
            // apply for the control's whole lifetime.
            Unloaded += PBMediaElement_Unloaded;
            IsVisibleChanged += OnIsVisibleChanged;
        }

        /// <summary>
        /// Becoming visible after the template is applied restarts VLC. Becoming hidden, or
        /// becoming visible before initialization, stops it. Neither task is awaited, so the
        /// handler returns at once.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && _initialized)
            {
                RestartVlcPlayerAsync();
            }
            else
            {
                StopVlcPlayerAsync();
            }
        }
        
        /// <summary>
        /// Detaches end-of-media and window-resize handlers first, so no callbacks arrive during
        /// teardown. It then stops VLC and disposes the active player in the background.
        /// </summary>
        private void PBMediaElement_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribe from media ended event
            if (FullPower)
            {
                if (_formsVlcControl != null)
                    _formsVlcControl.EndReached -= FormsVlc_EndReached;
            }
            else
            {
                if (_vlcControl?.SourceProvider?.MediaPlayer != null)
                    _vlcControl.SourceProvider.MediaPlayer.EndReached -= MediaPlayer_EndReached;
            }

            if (_mediaElement != null)
                _mediaElement.MediaEnded -= MediaElement_MediaEnded;

            // Matches the SizeChanged subscription made in OnApplyTemplate for FullPower. If the
            // control is no longer in a window, GetWindow returns null and nothing is detached.
            var wpfWindow = Window.GetWindow(this);
            if (wpfWindow != null)
                wpfWindow.SizeChanged -= OnWindowSizeChangedUpdateVlcScale;

            // The stop runs on a thread-pool thread so the UI thread is not blocked while VLC
            // shuts down. Disposal only starts after the stop has completed; the WinForms control
            // is disposed on its own thread and replaced on the next load.
            var formsVlcControl = _formsVlcControl;
            // Marks the WinForms control as released before the background disposal starts, so a
            // quick reload still creates a fresh control instead of reusing the one being
            // disposed.
            if (FullPower)
                _formsVlcControlReleased = true;
            // The lambda uses the local copy taken above, so the control that was current at
            // unload is the one disposed, even if Loaded has already put a new control into
            // _formsVlcControl.
            Task.Run(async () =>
            {
                await StopVlcPlayerAsync();

                // WinForms controls belong to the thread that created them, so disposal is posted
                // back to the dispatcher rather than done on the pool thread.
                if (FullPower)
                    Dispatcher.BeginInvoke(() => formsVlcControl?.Dispose());
                else
                {
                    // Without FullPower, the media player is disposed before the source provider
                    // that created it.
                    _vlcControl?.SourceProvider?.MediaPlayer?.Dispose();
                    _vlcControl?.SourceProvider?.Dispose();
                }
            });
        }

        /// <summary>
        /// Defaults to true, so playback starts muted unless the property is set to false. Every
        /// change is pushed to the active player through UpdateIsMuted.
        /// </summary>
        public static readonly DependencyProperty IsMutedProperty =
            DependencyProperty.Register(
                "IsMuted",
                typeof(bool),
                typeof(PBMediaElement),
                new PropertyMetadata(true, OnIsMutedChanged));

        private static void OnIsMutedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PBMediaElement)!.UpdateIsMuted();
        }

        public bool IsMuted
        {
            get => (bool)GetValue(IsMutedProperty);
            set => SetValue(IsMutedProperty, value);
        }

        /// <summary>
        /// Setting Source does not start playback. SetSource acts only on null; a non-null value is
        /// stored and used by the next PlayAsync(true).
        /// </summary>
        public string? Source
        {
            get => _source;
            set
            {
                _source = value;
                SetSource();
            }
        }

        /// <summary>
        /// InitializeCameras parses this as an integer to pick the camera selected at start; text
        /// that is not a number leaves index 0.
        /// </summary>
        public string? CameraIndex
        {
            get => _cameraIndex;
            set => _cameraIndex = value;
        }

        public bool ShowCameraSettings
        {
            get => _showCameraSettings;
            set => _showCameraSettings = value;
        }

        /// <summary>
        /// PlayAsync parses this case-insensitively into a VideoSourceResolution. Text that does
        /// not parse falls back to HD_1280x720, and null skips the exact-size match.
        /// </summary>
        public string? CameraResolution
        {
            get => _cameraResolution;
            set => _cameraResolution = value;
        }

        /// <summary>
        /// Defaults to MediaUri, which together with FullPower false is the only combination that
        /// uses MediaElement.
        /// </summary>
        public VideoSourceTypes SourceType { get; set; } = VideoSourceTypes.MediaUri;
        /// <summary>
        /// Root folder searched for libvlc\win-x64. When it is null, the application domain's base
        /// directory is used.
        /// </summary>
        public string? BaseDirectory { get; set; }

        /// <summary>
        /// Only a null source has an effect: it stops VLC without waiting and clears and stops the
        /// MediaElement. This needs the PART_MediaElement template part.
        /// </summary>
        private void SetSource()
        {
            if (!_initialized)
                return; // Don't run this while initializing the video control

            if (Source == null)
            {
                StopVlcPlayerAsync();
                _mediaElement!.Source = null;
                _mediaElement!.Stop();
            }
        }

        /// <summary>
        /// When the built-in player is in use, the state is read from private fields of
        /// MediaElement through reflection, because MediaElement exposes no public current state.
        /// This depends on the internal field names "_helper" and "_currentState". When VLC is in
        /// use, only Play or Stop is reported, based on whether VLC is playing.
        /// </summary>
        public MediaState GetMediaState()
        {
            if (!UseVlcPlayer)
            {
                object? helperObject = typeof(MediaElement).GetField("_helper", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(_mediaElement);
                return (MediaState)helperObject!.GetType()!.GetField("_currentState", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(helperObject)!;
            }

            // VLC state is reduced to two values: Play when the active VLC player reports
            // IsPlaying, otherwise Stop.
            if (FullPower)
            {
                if (_formsVlcControl?.IsPlaying ?? false)
                    return MediaState.Play;
                return MediaState.Stop;
            }
            
            if (_vlcControl?.SourceProvider?.MediaPlayer?.IsPlaying() ?? false)
                return MediaState.Play;
            return MediaState.Stop;
        }

        /// <summary>
        /// Looks up the template parts by name. A missing part leaves its field null, and most
        /// later code skips work on null fields.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _mediaElement = GetTemplateChild("PART_MediaElement") as MediaElement;
            _vlcControl = GetTemplateChild("PART_VlcControl") as VlcControl;
            _progressBar = GetTemplateChild("PART_ProgressBar") as ProgressBar;
            _cameraSelector = GetTemplateChild("PART_CameraSelector") as ComboBox;
            _flipCameraButton = GetTemplateChild("PART_FlipCameraButton") as Button;
            _screenshotButton = GetTemplateChild("PART_ScreenshotButton") as Button;
            _hideButton = GetTemplateChild("PART_HideButton") as Button;
            _upperToolbarGrid = GetTemplateChild("PART_UpperToolbarGrid") as Grid;
            _lowerToolbarGrid = GetTemplateChild("PART_LowerToolbarGrid") as Grid;
            _cameraResolutionText = GetTemplateChild("CameraResolutionText") as TextBlock;
            _cameraAspectRatioText = GetTemplateChild("CameraAspectRatioText") as TextBlock;
            _cameraFrameRateText = GetTemplateChild("CameraFrameRateText") as TextBlock;
            _cameraNameBlock = GetTemplateChild("CameraNameBlock") as TextBlock;

            if (FullPower)
            {
                // The swap happens only when the WPF VLC control's parent is a Grid. The WinForms
                // host takes the same row and row span, so the layout is kept. Otherwise no host
                // is created and _formsVlcControl stays null.
                if (_vlcControl != null && _vlcControl.Parent is Grid parent)
                {
                    int row = Grid.GetRow(_vlcControl);
                    int rowSpan = Grid.GetRowSpan(_vlcControl);

                    parent.Children.Remove(_vlcControl);
                    _vlcControl = null;

                    _formsVlcControl = new Vlc.DotNet.Forms.VlcControl();
                    _windowsFormsHost = new WindowsFormsHost
                    {
                        Child = _formsVlcControl
                    };

                    // The host starts collapsed. It becomes visible only when
                    // UpdatePlayerVisibilityAsync, StopProgressBarAsync or the start of playback
                    // in PlayAsync shows VlcElement.
                    _windowsFormsHost.Visibility = Visibility.Collapsed;
                    
                    Grid.SetRow(_windowsFormsHost, row);
                    Grid.SetRowSpan(_windowsFormsHost, rowSpan);

                    parent.Children.Add(_windowsFormsHost);

                    // Applies the inverse of the enclosing Viewbox scale as a layout transform,
                    // and does so again on every window resize.
                    ApplyInverseViewboxScale(_windowsFormsHost);

                    // GetWindow returns null if the control is not yet in a window, and then no
                    // resize handler is attached.
                    var wpfWindow = Window.GetWindow(this);
                    if (wpfWindow != null)
                        wpfWindow.SizeChanged += OnWindowSizeChangedUpdateVlcScale;
                }
            }

            if (_screenshotButton != null)
            {
                _screenshotButton.Click += ScreenshotButton_Click;
            }

            if (_hideButton != null)
            {
                _hideButton.Click += HideButton_Click;
            }

            if (_mediaElement != null)
                _mediaElement.MediaEnded += MediaElement_MediaEnded;

            if (_vlcControl != null)
            {
                // Clicking the WPF video shows the toolbars again after the hide button collapsed
                // them. In FullPower _vlcControl is null here, so this is not hooked.
                _vlcControl.MouseLeftButtonDown += VlcControl_MouseDown;
            }

            // Loaded is subscribed only after the template is applied, so camera setup and
            // replacing the WinForms control run for loads that follow template application.
            Loaded += PBMediaElement_Loaded;

            _initialized = true;
        }

        /// <summary>
        /// Replaces a WinForms control released at unload, then sets up cameras and toolbars for
        /// the current source type.
        /// </summary>
        private void PBMediaElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (_formsVlcControlReleased && _windowsFormsHost != null)
            {
                // The WinForms control released on unload is replaced by a fresh one.
                _formsVlcControl = new Vlc.DotNet.Forms.VlcControl();
                _windowsFormsHost.Child = _formsVlcControl;
                _formsVlcControlReleased = false;
            }

            // For a camera source, cameras are listed only when the main window's type name equals
            // "RuntimePage". Toolbars follow ShowCameraSettings. Any other source type hides them.
            if (SourceType == VideoSourceTypes.CaptureDevice)
            {
                if (Application.Current.MainWindow != null && Application.Current.MainWindow.GetType().Name.Equals("RuntimePage"))
                {
                    InitializeCameras();
                }

                UpdateToolbarVisibility(ShowCameraSettings ? Visibility.Visible : Visibility.Collapsed);
            }
            else
            {
                UpdateToolbarVisibility(Visibility.Collapsed);
            }
        }


        /// <summary>
        /// Collapses both toolbar grids; clicking the WPF VLC video shows them again.
        /// </summary>
        private void HideButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateToolbarVisibility(Visibility.Collapsed);
        }
        private void VlcControl_MouseDown(object sender, RoutedEventArgs e)
        {
            UpdateToolbarVisibility(Visibility.Visible);
        }

        /// <summary>
        /// The button only raises ScreenshotRequested; subscribers do the capture themselves, for
        /// example through TakeVlcSnapshot.
        /// </summary>
        private void ScreenshotButton_Click(object? sender, RoutedEventArgs e)
        {
            ScreenshotRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Completely stop VLC, not only pause it.
        /// </summary>
        private async Task StopVlcPlayerAsync()
        {
            // The stop runs inside Task.Run, so when a caller does not await it, that caller
            // carries on before VLC has stopped.
            await Task.Run(() =>
            {
                if (FullPower)
                {
                    // In FullPower, Stop is called only when IsPlaying reports true.
                    if (_formsVlcControl != null && _formsVlcControl.IsPlaying)
                        _formsVlcControl.Stop();
                }
                else
                {
                    if (_vlcControl?.SourceProvider?.MediaPlayer == null)
                        return;

                    _vlcControl.SourceProvider.MediaPlayer.Stop();
                }
            });
        }


        /// <summary>
        /// Update visibility of MediaElement/VLC Player based on setting for FullPower VLC and others. 
        /// </summary>
        private async Task UpdatePlayerVisibilityAsync(CancellationToken token)
        {
            // Returns early when the MediaElement part is missing.
            if (_mediaElement == null || VlcElement == null)
                return;

            // For VLC, LibVLC is loaded if needed, then the MediaElement is hidden and its source
            // cleared on the dispatcher. For MediaElement, VLC is stopped without waiting and the
            // VLC element is hidden.
            if (UseVlcPlayer)
            {
                await InitializeVlcControlAsync(token);
                _ = Dispatcher.BeginInvoke(() =>
                {
                    _mediaElement.Visibility = Visibility.Collapsed;
                    VlcElement.Visibility = Visibility.Visible;
                    _mediaElement.Source = null;
                });
            }
            else
            {
                StopVlcPlayerAsync();
                Dispatcher.BeginInvoke(() =>
                {
                    _mediaElement.Visibility = Visibility.Visible;
                    VlcElement.Visibility = Visibility.Collapsed;
                });
            }
        }

        /// <summary>
        /// Load LibVLC when needed
        /// </summary>
        private async Task InitializeVlcControlAsync(CancellationToken token)
        {
            // Returns early once a player exists, so LibVLC is loaded at most once per player
            // instance. A WinForms control recreated after unload loads it again.
            if (FullPower)
            {
                if (_formsVlcControl?.VlcMediaPlayer != null)
                    return;
            }
            else if (_vlcControl.SourceProvider.MediaPlayer != null)
                return;

            // Only the 64-bit folder name is searched.
            string architecture = @"win-x64";

            // For example, with BaseDirectory null, the path is the application base directory
            // followed by libvlc\win-x64.
            string libDirectoryPath = Path.Combine(BaseDirectory ?? AppDomain.CurrentDomain.BaseDirectory, @"libvlc", architecture);
            //if run through nunit test then try to locate the dependency outside   
            if (!Directory.Exists(libDirectoryPath))
            {
                // Searches parent folders for an ExternalAssemblies copy. A null result fails
                // Directory.Exists, so the exception names the first path that was tried.
                string? ret = GetLibVlcPathFromExternalAssemblies(AppDomain.CurrentDomain.BaseDirectory, architecture);
                if (!Directory.Exists(ret))
                    throw new DirectoryNotFoundException(@"The specified VLC library path does not exist: " + libDirectoryPath);
                else
                    libDirectoryPath = ret;
            }
            var libDirectory = new DirectoryInfo(libDirectoryPath);

            if (FullPower)
            {
                // WinForms control setup must run on the UI thread, so the pool task calls into
                // the dispatcher synchronously. The options turn off the media title display and
                // the on-screen display. The handler is removed before it is added, so repeated
                // setups leave a single subscription.
                await Task.Run(() =>
                    {
                        Dispatcher.Invoke(() =>
                        {
                            _formsVlcControl.BeginInit();
                            _formsVlcControl.VlcLibDirectory = (libDirectory);
                            _formsVlcControl.VlcMediaplayerOptions = ["--no-video-title-show", "--no-osd"];
                            _formsVlcControl.EndInit();

                            _formsVlcControl.EndReached -= FormsVlc_EndReached;
                            _formsVlcControl.EndReached += FormsVlc_EndReached;
                        });

                        // Applies the current IsMuted value now that a player exists;
                        // UpdateIsMuted skips VLC until then.
                        Dispatcher.BeginInvoke(UpdateIsMuted);
                    }, token)
                    .ConfigureAwait(false);
            }
            else
            {
                // CreatePlayer loads LibVLC on a pool thread. The token only stops the task if it
                // has not started yet.
                await Task.Run(async () =>
                    {
                        _vlcControl.SourceProvider!.CreatePlayer(libDirectory, "--no-video-title-show", "--no-osd");

                        if (_vlcControl.SourceProvider.MediaPlayer != null)
                        {
                            // Detach from previous handlers to prevent duplicates
                            _vlcControl.SourceProvider.MediaPlayer.EndReached -= MediaPlayer_EndReached;

                            // Reattach handler
                            _vlcControl.SourceProvider.MediaPlayer.EndReached += MediaPlayer_EndReached;
                        }

                        Dispatcher.BeginInvoke(UpdateIsMuted);
                    }, token)
                    .ConfigureAwait(false);

                // Set on the dispatcher after the player is created, since the await above may
                // continue on a pool thread.
                _ = Dispatcher.BeginInvoke(() => { _vlcControl.Background = Brushes.Transparent; });
            }
        }


        private void FormsVlc_EndReached(object sender, Vlc.DotNet.Core.VlcMediaPlayerEndReachedEventArgs e)
        {
            OnMediaEnded();
        }


        /// <summary>
        /// Walks from startDirectory up to the root and returns the first
        /// ExternalAssemblies\libvlc\&lt;arch&gt; folder found, or null. For example, starting in a
        /// test output folder, each ancestor folder is checked in turn.
        /// </summary>
        private string? GetLibVlcPathFromExternalAssemblies(string startDirectory, string arch)
        {
            // Go up the directory tree
            DirectoryInfo? parentDir = new(startDirectory);
            while (parentDir != null)
            {
                string externalAssembliesPath = Path.Combine(parentDir.FullName, "ExternalAssemblies");
                if (Directory.Exists(externalAssembliesPath))
                {
                    string potentialLibVlcPath = Path.Combine(externalAssembliesPath, "libvlc", arch);
                    if (Directory.Exists(potentialLibVlcPath))
                    {
                        return potentialLibVlcPath;
                    }
                }
                parentDir = parentDir.Parent; // Go up to the next level
            }
            return null; // Not found
        }

        private void MediaPlayer_EndReached(object sender, Vlc.DotNet.Core.VlcMediaPlayerEndReachedEventArgs e)
        {
            OnMediaEnded();
        }


        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            OnMediaEnded();
        }

        public event EventHandler? MediaEnded;

        /// <summary>
        /// Posted through BeginInvoke, so MediaEnded subscribers run on the UI thread, whatever
        /// thread VLC or MediaElement raised the end on.
        /// </summary>
        protected virtual void OnMediaEnded()
        {
            Dispatcher.BeginInvoke(() => MediaEnded?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Applies IsMuted to the active player only. Before VLC has a player nothing changes, so
        /// InitializeVlcControlAsync calls this again after creating one.
        /// </summary>
        private void UpdateIsMuted()
        {
            Dispatcher.BeginInvoke(() =>
            {
                if (UseVlcPlayer)
                {
                    if (FullPower)
                    {
                        if (_formsVlcControl?.Audio != null)
                            _formsVlcControl.Audio.IsMute = IsMuted;
                    }
                    else if (_vlcControl?.SourceProvider?.MediaPlayer != null)
                    {
                        _vlcControl.SourceProvider.MediaPlayer.Audio.IsMute = IsMuted;
                    }
                }
                else if (_mediaElement != null)
                {
                    _mediaElement.IsMuted = IsMuted;
                }
            });
        }

        /// <summary>
        /// Plays the current source. With sourceUpdated false and a paused VLC player, it resumes
        /// instead of reopening the source. Returns at once before OnApplyTemplate.
        /// </summary>
        public async Task PlayAsync(bool sourceUpdated)
        {
            // Stays false unless a cancellation exception is caught; the finally block then leaves
            // the progress bar alone.
            bool taskCanceled = false;

            if (!_initialized)
                return;

            try
            {
                // Cancel and dispose of any existing task
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource?.Dispose();
                // A new source for this call. Its token goes to UpdatePlayerVisibilityAsync and to
                // the Task.Run that starts playback.
                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;

                // The non-short-circuit & gives the same result as && for these two bools. The bar
                // appears only when VLC is used and the source is new.
                if (UseVlcPlayer & sourceUpdated)
                {
                    await StartProgressBarAsync().ConfigureAwait(false);
                }

                // The bar is hidden again after the player is set up, then shown again below while
                // a new source starts, and hidden for good in the finally block.
                await UpdatePlayerVisibilityAsync(token).ConfigureAwait(false);

                await StopProgressBarAsync().ConfigureAwait(false);

                UpdateIsMuted();

                if (UseVlcPlayer)
                {
                    // Resume applies only when the player is paused and the source is unchanged. A
                    // Length of -1 means no media is open, so the code falls through. With
                    // sourceUpdated false nothing then starts, but _isPaused is still cleared.
                    if (_isPaused && !sourceUpdated)
                    {

                        if (FullPower)
                        {
                            // A null control gives a null Length, and the comparison is then
                            // false, so nothing resumes.
                            if (_formsVlcControl?.Length > -1)
                            {
                                _formsVlcControl.Play();
                                _isPaused = false;
                                return;
                            }
                        }
                        else if (_vlcControl.SourceProvider?.MediaPlayer?.Length > -1)
                        {
                            _vlcControl.SourceProvider.MediaPlayer.Play();
                            _isPaused = false;
                            return;
                        }
                    }
                    if (sourceUpdated)
                    {
                        await StartProgressBarAsync().ConfigureAwait(false);

                        await Task.Run(async () =>
                        {
                            if (SourceType == VideoSourceTypes.CaptureDevice)
                            {
                                // Run selected device in a capture player
                                CameraObject? selectedCamera = null;
                                // Camera choice runs on the dispatcher, because it reads the
                                // ComboBox and the camera list from the pool thread.
                                await Dispatcher.InvokeAsync(() =>
                                {
                                    if (_cameraSelector?.Visibility == Visibility.Visible)
                                    {
                                        if (_cameraSelector.SelectedItem is CameraObject cameraObject)
                                        {
                                            selectedCamera = cameraObject;
                                            return;
                                        }
                                    }

                                    // Without a visible selection: two cameras use
                                    // _currentCameraIndex, one camera uses index 0. With zero or
                                    // more than two cameras selectedCamera stays null and nothing
                                    // plays.
                                    if (_cameraList.Count == 2)
                                    {
                                        selectedCamera = _cameraList[_currentCameraIndex];
                                    }
                                    else  if (_cameraList.Count == 1)
                                    {
                                        selectedCamera = _cameraList[0];
                                    }
                                });

                                // A blank device name skips playback entirely, since the
                                // DirectShow option needs it.
                                if (selectedCamera != null && !string.IsNullOrWhiteSpace(selectedCamera.Name))
                                {
                                    CameraVideoSettings? settings = null;

                                    // Try to match from saved resolution
                                    if (CameraResolution != null)
                                    {
                                        // Parsing ignores case, so "fullhd_1920x1080" matches
                                        // FullHD_1920x1080. Text that is not an enum name becomes
                                        // 1280x720.
                                        if (!Enum.TryParse(CameraResolution, true, out VideoSourceResolution resolutionEnum))
                                        {
                                            resolutionEnum = VideoSourceResolution.HD_1280x720;
                                        }

                                        // Among modes at 15 fps or more, ordered by frame rate,
                                        // the first with exactly the saved size wins, so that size
                                        // is played at its fastest rate. For example, with
                                        // 1280x720 at 30 and 60 fps, 60 is chosen. An enum value
                                        // without a size maps to 0x0 and matches nothing.
                                        settings = selectedCamera.AllowedVideoSettings
                                            .Where(s => s.FrameRate >= 15)
                                            .OrderByDescending(s => s.FrameRate)
                                            .FirstOrDefault(s =>
                                                s.VideoSize.Width == GetWidth(resolutionEnum) &&
                                                s.VideoSize.Height == GetHeight(resolutionEnum));
                                    }

                                    // Fallback: prefer the largest frame
                                    if (settings == null)
                                    {
                                        // Without a match, the largest frame area at 15 fps or
                                        // more is chosen. For example, 1920x1080 (2,073,600 px)
                                        // beats 1280x720 (921,600 px). Without a mode of 15 fps
                                        // or more, the largest mode at any rate is chosen.
                                        settings = selectedCamera.AllowedVideoSettings
                                            .Where(s => s.FrameRate >= 15)
                                            .OrderByDescending(s => s.VideoSize.Width * s.VideoSize.Height).FirstOrDefault()
                                            ?? selectedCamera.AllowedVideoSettings
                                            .OrderByDescending(s => s.VideoSize.Width * s.VideoSize.Height).FirstOrDefault();
                                    }

                                    // VLC's DirectShow input is given the device name, no audio,
                                    // and, when a mode is known, the chosen size, aspect ratio and
                                    // fps. live-caching=50 keeps latency low.
                                    string[] options = settings == null
                                    ?
                                    [
                                        $":dshow-vdev={selectedCamera.Name}",
                                        ":dshow-adev=none",
                                        ":live-caching=50",
                                        ":no-video-title-show"
                                    ]
                                    :
                                    [
                                        $":dshow-vdev={selectedCamera.Name}",
                                        ":dshow-adev=none",
                                        $":dshow-size={settings.VideoSize.Width}x{settings.VideoSize.Height}",
                                        $":dshow-aspect-ratio={GetAspectRatioLabel(settings.VideoSize)}",
                                        $":dshow-fps={settings.FrameRate}",
                                        ":live-caching=50",
                                        ":no-video-title-show"
                                    ];

                                    // Both branches open the DirectShow input with the options
                                    // built above; without a mode, only the device, no-audio and
                                    // caching options are passed.
                                    if (FullPower)
                                    {
                                        _formsVlcControl.Play("dshow://", options);
                                    }
                                    else
                                    {
                                        _vlcControl.SourceProvider.MediaPlayer.Play("dshow://", options);
                                    }
                                }
                            }
                            else if (!string.IsNullOrEmpty(Source))
                            {
                                if (FullPower)
                                {
                                    // Source must parse as an absolute URI, because the Uri
                                    // constructor throws on anything else.
                                    _formsVlcControl.Play(new Uri(Source), ":no-video-title-show");
                                }
                                else
                                {
                                    _vlcControl.SourceProvider.MediaPlayer.Play(new Uri(Source), ":no-video-title-show");
                                }
                            }
                            // Shows the VLC element once playback has been started, even when no
                            // camera was chosen.
                            _ = Dispatcher.BeginInvoke(new Action(() =>
                            {
                                VlcElement.Visibility = Visibility.Visible;
                            }));
                        }, token).ConfigureAwait(false);
                    }
                }
                else
                {
                    // For MediaElement, a new source is set only when sourceUpdated and Source is
                    // not blank. Play is posted to the dispatcher, so it runs after the source
                    // change.
                    if (sourceUpdated && !Source.IsNullOrWhiteSpace())
                        _mediaElement.Source = new Uri(Source);
                    _ = Dispatcher.BeginInvoke(() =>
                    {
                        _mediaElement?.Play();
                    });
                }

                // The finally block also runs after this return, so a successful call always ends
                // with the progress bar hidden.
                _isPaused = false;
                return;
            }
            catch (TaskCanceledException)
            {
                // On cancellation the progress bar is left as it is, so the newer call that
                // cancelled this one decides what to show.
                taskCanceled = true;
            }
            catch (OperationCanceledException)
            {
                taskCanceled = true;
            }
            finally
            {
                if (!taskCanceled)
                {
                    await StopProgressBarAsync().ConfigureAwait(false);
                }
            }
        }


        /// <summary>
        /// The ratio is rounded to two decimals before lookup. For example, 1920x1080 gives 1.78,
        /// which maps to "16:9". 1280x1024 gives 1.25, which maps to "5:4". 2560x1080 gives 2.37,
        /// which falls through to "2560:1080". A height of zero gives infinity and also falls
        /// through.
        /// </summary>
        private string GetAspectRatioLabel(System.Drawing.Size size)
        {
            int width = size.Width;
            int height = size.Height;
            // Calculate the ratio
            double ratio = Math.Round((double)width / height, 2);
            string aspectRatio = ratio switch
            {
                1.33 => "4:3",
                1.25 => "5:4",
                1.60 => "16:10",
                1.77 => "16:9",
                1.78 => "16:9",
                2.33 => "21:9",
                _ => $"{width}:{height}"
            };
            return aspectRatio;
        }

        /// <summary>
        /// Maps each resolution to its pixel width, with 0 for unlisted values. No camera mode has
        /// width 0, so PlayAsync then uses its largest-frame choice.
        /// </summary>
        private int GetWidth(VideoSourceResolution r)
        {
            return r switch
            {
                VideoSourceResolution.QQVGA_160x120 => 160,
                VideoSourceResolution.QVGA_320x240 => 320,
                VideoSourceResolution.VGA_640x480 => 640,
                VideoSourceResolution.SVGA_800x600 => 800,
                VideoSourceResolution.XGA_1024x768 => 1024,
                VideoSourceResolution.HD_1280x720 => 1280,
                VideoSourceResolution.FullHD_1920x1080 => 1920,
                _ => 0,
            };
        }

        private int GetHeight(VideoSourceResolution r)
        {
            return r switch
            {
                VideoSourceResolution.QQVGA_160x120 => 120,
                VideoSourceResolution.QVGA_320x240 => 240,
                VideoSourceResolution.VGA_640x480 => 480,
                VideoSourceResolution.SVGA_800x600 => 600,
                VideoSourceResolution.XGA_1024x768 => 768,
                VideoSourceResolution.HD_1280x720 => 720,
                VideoSourceResolution.FullHD_1920x1080 => 1080,
                _ => 0,
            };
        }

        /// <summary>
        /// Stops VLC without waiting and clears the MediaElement source. It needs the MediaElement
        /// template part and does nothing before initialization.
        /// </summary>
        public void Stop()
        {
            if (!_initialized)
                return;
            
            StopVlcPlayerAsync();
            _mediaElement!.Source = null;
            _mediaElement.Stop();
        }

        /// <summary>
        /// VLC restarts from the start, reopening the source if it has closed. MediaElement rewinds
        /// to zero and plays again, but only when Source is not blank.
        /// </summary>
        public async Task LoopAsync()
        {
            if (UseVlcPlayer)
            {
                await RestartVlcPlayerAsync();
            }
            else if (!Source.IsNullOrWhiteSpace())
            {
                _mediaElement.Position = TimeSpan.Zero;
                _mediaElement?.Play();
            }
        }

        internal VlcControl? GetWpfVlcControl()
        {
            return _vlcControl;
        }

        /// <summary>
        /// A Length of -1 means no media is open, so PlayAsync(true) reopens the source. Otherwise
        /// a Stop followed by Play restarts the current media from the beginning.
        /// </summary>
        private async Task RestartVlcPlayerAsync()
        {
            await Task.Run(async () =>
            {
                if (FullPower)
                {
                    if (_formsVlcControl == null)
                        return;

                    if (_formsVlcControl.Length == -1) // Status -1 = media is closed.. so we need to create a proper stream
                    {
                        await PlayAsync(true);
                        return;
                    }

                    _formsVlcControl.Stop();
                    _formsVlcControl.Play();
                }
                else
                {
                    if (_vlcControl?.SourceProvider?.MediaPlayer == null)
                        return;

                    if (_vlcControl.SourceProvider?.MediaPlayer?.Length == -1) // Status -1 = media is closed.. so we need to create a proper stream
                        await PlayAsync(true);
                    else
                    {
                        _vlcControl.SourceProvider.MediaPlayer.Stop();
                        _vlcControl.SourceProvider.MediaPlayer.Play();
                    }
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets both LoadedBehavior and UnloadedBehavior to the same value. Manual lets code call
        /// MediaElement's Play, Pause and Stop.
        /// </summary>
        public void SetMediaElementLoadedBehavior(MediaState manual)
        {
            if (_mediaElement != null)
            {
                _mediaElement.LoadedBehavior = manual;
                _mediaElement.UnloadedBehavior = manual;
            }
        }

        /// <summary>
        /// VLC pauses only if it reports IsPlaying. _isPaused is set in every case, so a later
        /// PlayAsync(false) tries to resume.
        /// </summary>
        public void Pause()
        {
            if (UseVlcPlayer)
            {
                if (FullPower)
                {
                    if (_formsVlcControl?.IsPlaying ?? false)
                        _formsVlcControl.Pause();
                }
                else if (_vlcControl?.SourceProvider?.MediaPlayer?.IsPlaying() ?? false)
                    _vlcControl?.SourceProvider?.MediaPlayer?.Pause();
            }
            else
            {
                _mediaElement?.Pause();
            }
            _isPaused = true;
        }


        private async Task StartProgressBarAsync()
        {
            // If the bar is already visible, this returns early, so repeated starts do not queue
            // redundant dispatcher work. The visibility is read on the dispatcher, because callers
            // may continue on a pool thread.
            if (Dispatcher.Invoke(() => _progressBar.Visibility) == Visibility.Visible) return;

            // The active player is hidden while the indeterminate bar shows, and
            // StopProgressBarAsync shows it again.
            await Dispatcher.BeginInvoke(() =>
            {
                _progressBar.IsIndeterminate = true;
                _progressBar.Visibility = Visibility.Visible;

                if (UseVlcPlayer)
                {
                    VlcElement.Visibility = Visibility.Collapsed;
                }
                else
                {
                   _mediaElement.Visibility = Visibility.Collapsed;
                }
            });
        }

        /// <summary>
        /// Mirrors StartProgressBarAsync: if the bar is already collapsed it returns early;
        /// otherwise it hides the bar and shows the active player again.
        /// </summary>
        private async Task StopProgressBarAsync()
        {
            if (_progressBar != null)
            {
                if (Dispatcher.Invoke(() => _progressBar.Visibility) == Visibility.Collapsed) return;
                await Dispatcher.BeginInvoke(() =>
                {
                    _progressBar.IsIndeterminate = false;
                    _progressBar.Visibility = Visibility.Collapsed;
                    if (UseVlcPlayer)
                    {
                        VlcElement.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        _mediaElement.Visibility = Visibility.Visible;
                    }
                });
            }
        }

        /// <summary>
        /// Shows or hides both toolbar grids together, skipping any that the template did not
        /// supply.
        /// </summary>
        private void UpdateToolbarVisibility(Visibility visibility)
        {
            if (_upperToolbarGrid != null)
                _upperToolbarGrid.Visibility = visibility;
            if (_lowerToolbarGrid != null)
                _lowerToolbarGrid.Visibility = visibility;
        }

        /// <summary>
        /// The selection handler is detached while the list and index are set, so the initial
        /// selection does not start a camera through RunCamera. It is attached again afterwards.
        /// With no cameras the selector is left untouched.
        /// </summary>
        private void InitializeCameras()
        {
            _cameraList = GetAvailableCameras();
            if (_cameraList.Any())
            {
                _cameraSelector.SelectionChanged -= CameraSelector_SelectionChanged;
                _cameraSelector.ItemsSource = _cameraList;
                _cameraSelector.DisplayMemberPath = nameof(CameraObject.Name);
                int selectedIndex = 0;

                if (!string.IsNullOrEmpty(CameraIndex) && int.TryParse(CameraIndex, out int index))
                {
                    selectedIndex = index;
                }

                _cameraSelector.SelectedIndex = selectedIndex;
                _cameraSelector.Visibility = Visibility.Visible;

                _cameraSelector.SelectionChanged += CameraSelector_SelectionChanged;
            }
        }

        /// <summary>
        /// Each user selection starts that camera through RunCamera.
        /// </summary>
        private void CameraSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_cameraSelector.SelectedItem is CameraObject selected)
            {
                RunCamera(selected);
            }
        }

        /// <summary>
        /// Stores the camera name as Source and starts PlayAsync(true) without awaiting it. For a
        /// camera source, PlayAsync takes the device from the selector's item, not from Source.
        /// </summary>
        private void RunCamera(CameraObject camera)
        {
            // Update source
            this.Source = camera.Name;

            // Start playing with preferred settings
            this.PlayAsync(true);
        }

        private void OnWindowSizeChangedUpdateVlcScale(object sender, SizeChangedEventArgs e)
        {
            if (_windowsFormsHost != null)
                ApplyInverseViewboxScale(_windowsFormsHost);
        }

        /// <summary>
        /// The old transform is reset and layout updated first, so the Viewbox is measured without
        /// the previous inverse. For example, a Viewbox scale of 1.5 gives a transform of about
        /// 0.667. Scales within 0.001 of 1 leave the identity transform.
        /// </summary>
        private void ApplyInverseViewboxScale(FrameworkElement? element)
        {
            // Reset transform before measurement
            element.LayoutTransform = Transform.Identity;
            element.UpdateLayout();

            double globalScale = GetViewboxScale();
            if (globalScale > 0 && Math.Abs(globalScale - 1.0) > 0.001)
            {
                double inverse = 1 / globalScale;
                element.LayoutTransform = new ScaleTransform(inverse, inverse);
            }
        }

        /// <summary>
        /// Walks up the visual tree to the first Viewbox whose child has a measured width, and
        /// divides the widths. For example, 1200 over 800 gives 1.5. With no such Viewbox it
        /// returns 1.0. Only width is used.
        /// </summary>
        private double GetViewboxScale()
        {
            DependencyObject? parent = this;
            while (parent != null)
            {
                if (parent is Viewbox viewbox && viewbox.Child is FrameworkElement child)
                {
                    if (child.ActualWidth > 0)
                    {
                        return viewbox.ActualWidth / child.ActualWidth;
                    }
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return 1.0;
        }


        /// <summary>
        /// Lists the DirectShow video input devices. Each capability becomes a setting with its
        /// frame size and maximum frame rate.
        /// </summary>
        private static List<CameraObject> GetAvailableCameras()
        {
            List<CameraObject> list = [];
            var videoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            foreach (FilterInfo d in videoDevices)
            {
                // A capture device is created from each moniker only to read its capabilities; it
                // is never started here.
                VideoCaptureDevice currentVideoCaptureDevice = new(d.MonikerString);
                CameraObject cameraObject = new()
                {
                    Name = d.Name
                };
                foreach (VideoCapabilities videoCapabilities in currentVideoCaptureDevice.VideoCapabilities)
                {
                    cameraObject.AllowedVideoSettings.Add(new CameraVideoSettings()
                    {
                        VideoSize = videoCapabilities.FrameSize,
                        FrameRate = videoCapabilities.MaximumFrameRate
                    });
                }
                list.Add(cameraObject);
            }
            return list;
        }
    }
}
