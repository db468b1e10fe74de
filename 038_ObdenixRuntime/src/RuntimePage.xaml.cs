/*
 * Hosts the runtime's main window, which starts a visualization, switches between its full-window
 * panels and routes touch, mouse and keyboard input to global script events. The constructor wires
 * application callbacks and extension-host settings. OnLoaded then does startup in order:
 * environment, display mode, a package file given on the command line, preview parameters, then
 * the configuration and the default or preview visualization. A second instance can hand over a
 * package file through a WM_COPYDATA window hook, which adds and starts it the same way. Most
 * other methods are called from outside and marshal their work onto the window's Dispatcher,
 * because they touch the screens panel's data context and the resource manager.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Speech.Synthesis;
using System.Speech.Synthesis.TtsEngine;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using Obdenix.Common;
using Obdenix.Common.Helpers;
using Obdenix.Common.Logging;
using Obdenix.ExtensionKit;
using Obdenix.ExtensionKit.Hosting;
using Obdenix.ExtensionKit.Hosting.Core;
using Obdenix.Runtime.Controls;
using Obdenix.Runtime.Dialogs;
using Obdenix.Runtime.Management;
using Obdenix.Runtime.Scripting;

using libplctag.NativeImport;

namespace Obdenix.Runtime
{
	internal partial class RuntimePage : Window, IViewerEngineSupport
	{
		/// <summary>
		/// Set to the most recently constructed window, so a later instance replaces it; dialogs
		/// use it as their owner.
		/// </summary>
		internal static RuntimePage Current { get; private set; }

		/// <summary>
		/// The first comma-separated value of the preview query, used as the folder ID when the
		/// preview manifest is read.
		/// </summary>
		internal string PreviewID { get; set; }

		/// <summary>
		/// Empty unless the second preview value parses as "WIDTHxHEIGHT", e.g. "1280x800" gives
		/// 1280 by 800.
		/// </summary>
		internal Size PreviewScreenSize { get; set; }
		/// <summary>
		/// Screen index from the third preview value; it is passed to the working-area lookup that
		/// also yields the window's left position.
		/// </summary>
		internal int? PreviewScreen { get; set; }

		/// <summary>
		/// Width and height of the working area found during OnLoaded, or Size.Empty when that
		/// lookup throws.
		/// </summary>
		internal Size DisplaySize { get; private set; }

		private RuntimePageViewModel _viewModel;
		/// <summary>
		/// One-shot timer created by StartUnlicensedCheck; OnClosing stops and disposes the last
		/// one stored here.
		/// </summary>
		private System.Timers.Timer unlicensedTimer;
		internal ViewerEngine ViewerEngine { get; private set; }
		internal RuntimeManagementServer ManagementServer { get; private set; }
		internal RuntimeConfiguration RuntimeConfiguration { get; private set; }
		internal RuntimeExtensionManager ExtensionManager { get; }
		internal ManagementServiceClient ManagementServiceClient { get; private set; } = new ManagementServiceClient();
		internal WebServerClient WebServerClient { get; private set; } = new WebServerClient();

		/// <summary>
		/// Receives the remaining preview parameters, so script debugging can be set up from the
		/// same query that names the preview.
		/// </summary>
		private readonly MoonsharpDebuggerProcessor _moonsharpDebuggerProcessor = new MoonsharpDebuggerProcessor();

		/// <summary>
		/// Read and cleared by ShowPreviousPanel to choose between the screens and the welcome
		/// panel.
		/// </summary>
		private FrameworkElement _previousPanel;
		private DispatcherTimer _timer;
		private Notifier _notifier;
		/// <summary>
		/// Pointer position on ScreensPanel at the last press; the release handler compares it with
		/// the release point to classify a swipe.
		/// </summary>
		private Point? _swipeStartPoint;
		/// <summary>
		/// Read once from setup configuration and never changed later; it limits display-resolution
		/// handling and some preview-panel toggles to the box.
		/// </summary>
		private bool _isBox = true;
		/// <summary>
		/// Created on the first valid input key and collected until Return sends it as a KeyInput
		/// event.
		/// </summary>
		private StringBuilder _keyInput;
		private Obdenix.Runtime.Core.Sip.SipManager _sipManager;

		/// <summary>
		/// Raised with true while the debug, log or data debugger panel is visible, and with false
		/// once none of them is.
		/// </summary>
		internal static event Action<bool> OverlayPanelVisibilityChanged;

		/// <summary>
		/// Win32 message and command values used by the window hooks below.
		/// </summary>
		private const int WM_SYSCOMMAND = 0x0112;
		private const int SC_MINIMIZE = 0xF020;
		private const int WM_COPYDATA = 0x004A;

		static RuntimePage() => ERPConnect.LIC.SetLic("YOUR-LICENSE-KEY");
		
		public RuntimePage()
		{
			// Must run first so that named elements such as ScreensPanel and LoadingPanel exist
			// before handlers are attached to them.
			this.InitializeComponent();

			_viewModel = new RuntimePageViewModel();
			DataContext = _viewModel;
			_isBox = SetupConfigHelper.GetRunOnBox();
			// Published before the callbacks below, so code reached through them can already find
			// the window.
			Current = this;

			RuntimeApplication.Current.DispatcherManager = new DispatcherManager();
			RuntimeApplication.Current.ManagementServiceClientCallAddLocalCertificatesAsyncFunc = ManagementServiceClient.CallAddLocalCertificatesAsync;
			RuntimeApplication.Current.ManagementServiceClientCallRemoveLocalCertificatesAsyncFunc = ManagementServiceClient.CallRemoveLocalCertificatesAsync;

			// Flow start and flow step callbacks are set to lambdas with empty bodies.
			RuntimeApplication.Current.LogFlowStartAction = (flow, trigger, triggerType) =>
			{
			};

			RuntimeApplication.Current.LogFlowStepAction = (flow, step, error) =>
			{
			};

			ScreensPanel.PreviewMouseDown += OnScreensPanelPreviewMouseDown;
			ScreensPanel.PreviewMouseUp += OnScreensPanelPreviewMouseUp;

			// The handler is attached to a static event, so OnClosing detaches it under the same
			// _isBox condition.
			if (_isBox)
				SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

			// Turns off press-and-hold right-click emulation, flick gestures and visual touch and
			// tap feedback on the window, so touch input reaches the swipe handling unchanged.
			Stylus.SetIsPressAndHoldEnabled(this, false);
			Stylus.SetIsFlicksEnabled(this, false);
			Stylus.SetIsTouchFeedbackEnabled(this, false);
			Stylus.SetIsTapFeedbackEnabled(this, false);

			LoadingPanel.Version = "Version " + VersionHelper.GetCurrentVersion();
			plctag.ForceExtractLibrary = false;

			// Any exception while reading these settings is caught here, and ExtensionManager is
			// then left unassigned.
			try
			{

				// Parsing uses Enum.TryParse, which is case-sensitive here and also accepts
				// numeric strings; a missing or unknown value falls back to Verbose for the host
				// log sink.
				if (!Enum.TryParse(System.Configuration.ConfigurationManager.AppSettings["Obdenix.ExtensionKit.Host.Logging.MinimalLevel"], out ExtensionLogLevel hostLogLevel))
					hostLogLevel = ExtensionLogLevel.Verbose;
				ExtensionHostApplication.Current.Log = new ExtensionLog()
					.UseHostAppSink((extensionLogLevel, logMessage) =>
					{
						Common.Logging.Log.WriteEntryAsync(new Common.Logging.LogEntry(extensionLogLevel.ToLogLevel(), logMessage));
					}, hostLogLevel);


				// The minimum level for the extension process has its own setting and falls back
				// to Information.
				if (!Enum.TryParse(System.Configuration.ConfigurationManager.AppSettings["Obdenix.ExtensionKit.Process64.Logging.MinimumLevel"], out ExtensionLogLevel hostMinimumLevel))
					hostMinimumLevel = ExtensionLogLevel.Information;
				ExtensionHostApplication.Current.MinimumLevel = hostMinimumLevel;

				// A missing or non-numeric ReadyTimeout falls back to 5000.
				if (!int.TryParse(System.Configuration.ConfigurationManager.AppSettings["Obdenix.ExtensionKit.Process64.ReadyTimeout"], out int readyTimeout))
					readyTimeout = 5000;
				ExtensionHostApplication.Current.ReadyTimeout = readyTimeout;

				if (!bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["Obdenix.ExtensionKit.Process64.ShowConsole"], out bool showConsole))
					showConsole = false;
				ExtensionHostApplication.Current.ShowConsole = showConsole;

				ExtensionHostApplication.Current.PushFunc = ExtensionPushManager.PushData;

				// Created last, after the extension host application has received its log, levels,
				// timeout and push function.
				ExtensionManager = new RuntimeExtensionManager();
			}
			catch (Exception)
			{

			}
		}
		
		/// <summary>
		/// The HwndSource exists only from this point on, so the window hooks can't be attached
		/// earlier.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			(PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource)?.AddHook(OpenPackageHook);
			// The minimize guard uses the GetRunOnObdenixBox setting, which is separate from the
			// GetRunOnBox value stored in _isBox.
			if (SetupConfigHelper.GetRunOnObdenixBox())
			{
				(PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource)?.AddHook(PreventMinimizeHook);
			}
		}

		/// <summary>
		/// Handles only WM_COPYDATA messages that carry the package signature and a non-empty
		/// UTF-16 path, and returns 1 to the sender when it takes the message. Any other message,
		/// or a failure to read the structure, returns zero and leaves handled false.
		/// </summary>
		private nint OpenPackageHook(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
		{
			if (msg != WM_COPYDATA)
				return IntPtr.Zero;

			try
			{
				var copyData = Marshal.PtrToStructure<App.CopyDataStruct>(lParam);
				// The signature check keeps other WM_COPYDATA senders from being treated as
				// package hand-overs.
				if (copyData.dwData != App.OpenPackageMessageSignature || copyData.cbData <= 0)
					return IntPtr.Zero;

				// cbData is the size of the unicode sent string in bytes. We want to have characters, so we divide by 2
				var packageFile = Marshal.PtrToStringUni(copyData.lpData, copyData.cbData / 2);
				if (packageFile.IsNullOrWhiteSpace())
					return IntPtr.Zero;

				// The open is started without awaiting so the message hook returns at once; its
				// errors are caught and logged inside OpenPackageFromFileAsync.
				handled = true;
				_ = OpenPackageFromFileAsync(packageFile);
				return new IntPtr(1);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Unable to process the package file handed over by a second Runtime instance.");
				return IntPtr.Zero;
			}
		}

		/// <summary>
		/// A handed-over package is ignored while previewing or before OnLoaded has created
		/// RuntimeConfiguration and ViewerEngine, so a file sent during startup is logged and
		/// dropped.
		/// </summary>
		private async Task OpenPackageFromFileAsync(string packageFile)
		{
			try
			{
				if (App.Preview)
				{
					Log.Warning("Ignoring package file '{0}' handed over by a second Runtime instance while previewing.", packageFile);
					return;
				}

				// Both objects are assigned during OnLoaded, so a message that arrives before that
				// point can only be logged.
				if (RuntimeConfiguration == null || ViewerEngine == null)
				{
					Log.Warning("Ignoring package file '{0}' handed over by a second Runtime instance - the Runtime is not fully started yet.", packageFile);
					return;
				}

				if (!File.Exists(packageFile))
				{
					Log.Warning("The package file '{0}' handed over by a second Runtime instance does not exist.", packageFile);
					return;
				}

				Log.Info("Opening the package file '{0}' handed over by a second Runtime instance.", packageFile);
				Tuple<ObdenixDescription, bool> result;
				using (var zipStream = File.OpenRead(packageFile))
					result = await RuntimeConfiguration.AddObdenixExtendedAsync(zipStream);

				// The stream is closed before this point; activation, start and the license timer
				// run only when the second item of the result is false.
				if (!result.Item2)
				{
					var newObdenixDescription = await RuntimeConfiguration.ActivateObdenixAsync(result.Item1.ID);
					await StartObdenixAsync(newObdenixDescription);
					StartUnlicensedCheck(newObdenixDescription.License, false);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Unable to open the package file '{0}' handed over by a second Runtime instance.", packageFile);
			}
		}

		/// <summary>
		/// Swallows the minimize system command, whether it comes from the title bar or from a key
		/// combination. The low four bits of wParam are reserved by Windows, so they are masked off
		/// before the comparison.
		/// </summary>
		private nint PreventMinimizeHook(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
		{
			// For example, a wParam of 0xF021 masks to 0xF020 and still counts as a minimize.
			if (msg == WM_SYSCOMMAND && ((int)wParam & 0xFFF0) == SC_MINIMIZE)
			{
				handled = true;
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Catches a minimize that reached the window state by another path. The state is restored
		/// to Normal and base is skipped, so StateChanged listeners never see the minimized state.
		/// </summary>
		protected override void OnStateChanged(EventArgs e)
		{
			// Ignoriere Minimierung
			if (WindowState == WindowState.Minimized && SetupConfigHelper.GetRunOnObdenixBox())
			{
				WindowState = WindowState.Normal;
			}
			else
			{
				base.OnStateChanged(e);
			}
		}

		/// <summary>
		/// On a resolution or monitor change, leaving and re-entering full-screen mode sizes the
		/// window again for the new display.
		/// </summary>
		private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
		{
			if (this.IsFullScreenMode())
			{
				this.ExitFullScreenMode();
				this.TryEnterFullScreenMode();
			}
		}

		/// <summary>
		/// Startup runs in a fixed order: the environment is initialized before its encryption key
		/// is read, and the configuration is loaded before anything reads RuntimeConfiguration.
		/// </summary>
		private async void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Its values are needed before anything else runs, including the encryption key and
			// the display-resolution flag read by EnsureFullHd.
			await EnvironmentService.InitializeAsync(true);
			CryptoBase.UserDefinedKey = EnvironmentService.GetUserDefinedEncryptionKey();

			// Ensure that the display resolution is set to Full HD
			EnsureFullHd();

			// Hand over the pbmx file
			string[] commandLineArgs = Environment.GetCommandLineArgs();
			// Only the first command-line argument is used, and only if it names an existing file.
			if (commandLineArgs?.Length > 1 && File.Exists(commandLineArgs[1]))
			{
				var packageId = GetPackageIdFromZip(commandLineArgs[1]);
				// The ID from the manifest is used as a folder name, so it must name a direct
				// child of the Obdenixs folder; otherwise the package is only logged.
				if (IsPackageIdInsideObdenixsFolder(packageId))
				{
					var isNew = UnzipPbmxToObdenixPath(commandLineArgs[1],packageId);
					SetPackageInConfig(packageId, isNew);
				}
				else
				{
					Log.Warning("The package file '{0}' contains an invalid package ID.", commandLineArgs[1]);
				}
			}
			
			 // Created before any visualization starts, so ShowTNotifiyUI has a notifier as soon
			 // as screens can be shown.
			 _notifier = new Notifier(this, TNotifyPanel, TNotifyTextBox);

			// In preview the default visualization ID is cleared, so ShowWelcomeUIAsync and the
			// fallback in StartObdenixAsync cannot switch to a default visualization.
			if (App.Preview)
			{
				Constants.DefaultVisualizationId = String.Empty;
				var uri = default(Uri);
				var validUri = Uri.TryCreate(App.Parameter, UriKind.Absolute, out uri);
				// App.Parameter must be an absolute URI whose AbsolutePath is "Preview" and whose
				// query is not empty; otherwise a message-only error is thrown.
				if (!validUri || uri.AbsolutePath != "Preview" || uri.Query.IsNullOrWhiteSpace())
				{
					MessageException error = new MessageException("Unable to process preview data of Obdenix.");
					error.ShowMessageOnly = true;
					throw error;
				}

				// The query is split at commas into ID, size and screen index; for example
				// "?abc,1280x800,1" gives PreviewID "abc", a 1280 by 800 screen and screen 1.
				var parameters = uri.Query.TrimStart('?').Split(',');
				PreviewID = parameters.Length > 0 ? parameters[0] : String.Empty;

				PreviewScreenSize = Size.Empty;
				if (parameters.Length > 1)
				{
					var screenSize = parameters[1].Split('x');
					// Both parts of the size are parsed with the invariant culture, so
					// "1280.5x800" keeps its decimal point whatever the system culture is.
					if (screenSize.Length == 2 && Double.TryParse(screenSize[0], NumberStyles.Any, CultureInfo.InvariantCulture, out double width) && Double.TryParse(screenSize[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double height))
					{
						PreviewScreenSize = new Size(width, height);
					}

					if (parameters.Length > 2)
					{
						// int.Parse throws on a non-numeric third value, which ends OnLoaded with
						// that exception.
						PreviewScreen = int.Parse(parameters[2], CultureInfo.InvariantCulture);
					}
					// Set debug info
					_moonsharpDebuggerProcessor.SetDebugInfo(parameters);
				}
			}

			// The ClearCache marker is written by ClearBrowserCache before a restart; its presence
			// here starts the local cache cleanup.
			if (File.Exists(FolderPaths.CefCachePath + @"\ClearCache"))
			{
				FolderHelper.CleanupLocalCacheFolder();
			}

			// x receives the left edge of the chosen working area; the preview branch later uses
			// it to place the window.
			int x = 0;
			try
			{
				var rect = DisplayInformationHelper.GetCurrentWorkingArea(this, PreviewScreen, out x);
				DisplaySize = new Size(rect.Width, rect.Height);
			}
			catch
			{
				DisplaySize = Size.Empty;
			}

			// The normal runtime path creates the hourly timer, the engine, the configuration and,
			// unless suppressed, the management server. The preview path builds its own
			// description from the manifest.
			if (!App.Preview)
			{
				// The hourly tick runs OnTimerTick, which synchronizes folders and trims logs.
				_timer = new DispatcherTimer();
				_timer.Tick += OnTimerTick;
				_timer.Interval = TimeSpan.FromHours(1);
				_timer.Start();

				// The engine exists before the configuration is loaded, so both are ready before
				// any visualization is started below.
				ViewerEngine = new ViewerEngine(this);
				await LoadRuntimeConfigurationAsync();
				await LoadTimeManagementAsync(false);
				await RuntimeConfiguration.LoadDebugBoardAsync();

				// Passing "--noserver" as the first application argument skips starting the
				// management server.
				bool noServer = App.Arguments?.Length > 0 && App.Arguments[0] == "--noserver";
				if (!noServer)
				{
					ManagementServer = new RuntimeManagementServer();
					ManagementServer.Start();
					Log.Verbose("Started runtime management server");
				}

			// With no default visualization configured, the welcome UI, or the built-in default
			// visualization, is shown instead.
			if (RuntimeConfiguration.DefaultObdenix.IsNullOrEmpty())
			{
				await ShowWelcomeUIAsync();
			}
			else
			{
				// DefaultObdenix is set but the indexer may return null; then nothing is started
				// and no panel change happens here.
				var obdeNixDescription = RuntimeConfiguration.Obdenixs[RuntimeConfiguration.DefaultObdenix];
				if (obdeNixDescription != null)
				{
					await StartObdenixAsync(obdeNixDescription);
					StartUnlicensedCheck(obdeNixDescription.License, false);
					Log.Verbose("Started default Obdenix with ID '{0}'", obdeNixDescription.ID);
					}
				}
			}
			else if (!PreviewID.IsNullOrEmpty())
			{
				// The preview panel is shown before the window is moved into full screen and the
				// manifest is read.
				DispatcherHelper.Run(new Action(() =>
				{
					_viewModel.PreviewPanelVisibility = Visibility.Visible;
				}));
				try
				{
					// The window is set to Normal and moved to the left edge of the chosen screen
					// before full screen is tried, so it fills that monitor.
					WindowState = WindowState.Normal;
					Left = x;
					if (this.TryEnterFullScreenMode())
					{
						PreviewPanel.UpdateFullScreenModeButton(true);
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex);
				}

				try
				{
					// The manifest is read from the folder named by PreviewID; the upload time is
					// simply the current local time.
					var obdeNixManifest = Manifest.FromXml(await FolderHelper.ReadObdenixManifestAsync(PreviewID));
					var obdeNixDescription = new ObdenixDescription()
					{
						ID = PreviewID,
						Version = obdeNixManifest.Version,
						Title = obdeNixManifest.Title,
						Description = obdeNixManifest.Description,
						UploadTime = DateTime.Now.ToString(),
						Definition = obdeNixManifest.Definition,
						RequiredRuntimeVersion = obdeNixManifest.RequiredRuntimeVersion,
						CreatedDesignerVersion = obdeNixManifest.CreatedDesignerVersion,
						Resolution = obdeNixManifest.Resolution,
						License = obdeNixManifest.License,
					};

					// In preview the engine is created only here, on the dispatcher, just before
					// the configuration loads.
					DispatcherHelper.Run(new Action(() =>
						{ ViewerEngine = new ViewerEngine(this); }));

					await LoadRuntimeConfigurationAsync();
					await LoadTimeManagementAsync(true);
					await StartObdenixAsync(obdeNixDescription);
					StartUnlicensedCheck(obdeNixDescription.License, true);
					Log.Verbose("Started preview of Obdenix ('{0}')", obdeNixDescription.ID);
				}
				catch (Exception ex)
				{
					Log.Error(ex);
					MessageException error = new MessageException("Unable to load and start preview of Obdenix.");
					error.ShowMessageOnly = true;
					throw error;
				}
			}
		}
		
		/// <summary>
		/// Only on the box and outside preview, and only if the user has not set a resolution, a 4K
		/// primary display is lowered. For example, at 3840x2160 the mode 1920x1080 (or 1080x1920
		/// for portrait) with the highest refresh rate is chosen.
		/// </summary>
		public void EnsureFullHd()
		{
			if (!_isBox || App.Preview) return;

			try
			{
				if (EnvironmentService.GetDisplayResolutionSetByUserFlag())
				{
					return;
				}

				var (width, height, _) = DisplayHelper.GetPrimaryResolution();
				
				// Both landscape and portrait orientations count as 4K; any smaller resolution is
				// left unchanged.
				if ((width >= 3840 && height >= 2160) || (height >= 3840 && width >= 2160))
				{
					var proportionalModes = DisplayHelper.GetProportionalModes();

					// Only exact Full HD modes are taken first, listed from the highest refresh
					// rate down.
					var fallbackResults = proportionalModes
						.Where(m => (m.width == 1080 && m.height == 1920) || (m.width == 1920 && m.height == 1080))
						.OrderByDescending(m => m.refreshRate)
						.ToList();

					if (fallbackResults.Count == 0)
					{
						// Fallback: among the modes that fit inside 1920x1080 in either
						// orientation, the largest area wins, and the refresh rate breaks ties;
						// for example 1680x1050 beats 1600x900.
						fallbackResults = proportionalModes
							.Where(m => m.width <= 1920 && m.height <= 1080 || m.width <= 1080 && m.height <= 1920)
							.OrderByDescending(m => (long)m.width * m.height)
							.ThenByDescending(m => m.refreshRate)
							.ToList();
					}

					if (fallbackResults.Count > 0)
					{
						var (width1, height1, refreshRate) = fallbackResults.First();
						try
						{
							DisplayHelper.ChangeDisplayResolution((int)width1, (int)height1, (int)refreshRate);

							Log.Info($"Display resolution changed to {width1}x{height1} @ {refreshRate}Hz");
						}
						catch (Exception ex)
						{
							Log.Error(ex, "Failed to change resolution: " + ex.Message);
						}
					}
					else
					{
						Log.Error("No suitable Full HD or proportional resolution found.");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Unexpected error while ensuring Full HD resolution.");
			}
		}

		/// <summary>
		/// Reads the first ID element from Manifest.xml in the archive. It returns null when that
		/// entry is missing, and an empty string when no ID element is found.
		/// </summary>
		private static string GetPackageIdFromZip(string packageFile)
		{
			using (var archive=ZipFile.OpenRead(packageFile))
			{
				var manifest=archive.GetEntry("Manifest.xml");
				if (manifest is not null)
				{
					using(var streamReader=new StreamReader(manifest.Open()))
					{
						var xmlContent = streamReader.ReadToEnd();
						// The lazy pattern takes the text up to the first closing tag on the same
						// line; the manifest is not parsed as XML.
						string pattern = @"<ID>(.*?)</ID>";
						Match match = Regex.Match(xmlContent, pattern);
						return match.Groups[1].Value;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The ID is resolved against the Obdenixs folder, and the check passes only when the
		/// resolved folder's parent is that folder, compared case-insensitively.
		/// </summary>
		private static bool IsPackageIdInsideObdenixsFolder(string obdenixID)
		{
			if (string.IsNullOrWhiteSpace(obdenixID))
				return false;

			string baseFolder = Path.GetFullPath(Path.Combine(FolderPaths.ObdenixLocalStatePath, @"Obdenixs"));
			string targetFolder = Path.GetFullPath(Path.Combine(baseFolder, obdenixID));
			// For example, "abc" resolves to ...\Obdenixs\abc and passes, while "..\x" resolves
			// next to Obdenixs and "a\b" has parent ...\Obdenixs\a, so both fail.
			return string.Equals(Path.GetDirectoryName(targetFolder), baseFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
		}

		private static byte[] GetFileHash(HashAlgorithm hashAlgorithm, string filePath)
		{
			using (FileStream stream = File.OpenRead(filePath))
			{
				return hashAlgorithm.ComputeHash(stream);
			}
		}

		/// <summary>
		/// Unpacks the package into the ID's folder and keeps a copy of the file beside it.
		/// Packages whose SHA-256 matches the stored copy are only re-extracted when their manifest
		/// is missing.
		/// </summary>
		private static bool UnzipPbmxToObdenixPath(string sourceFile,string obdenixID)
		{
			if (!IsPackageIdInsideObdenixsFolder(obdenixID))
				throw new InvalidDataException("The package ID is not a valid folder name.");

			
			string targetFile = Path.Combine(FolderPaths.ObdenixLocalStatePath, @"Obdenixs", obdenixID);
			// The package file is kept as a sibling of the unpacked folder, e.g.
			// ...\Obdenixs\<ID>.pbmx beside ...\Obdenixs\<ID>.
			string copyFile =  targetFile + @".pbmx";

			//Check whether zip file already exists and is identical
			bool isSame = false;
			// Without a stored copy, isSame stays false and the package is treated as new.
			if (File.Exists(copyFile))
			{
				using (SHA256 sha256 = SHA256.Create())
				{
					var hashNewFile = GetFileHash(sha256, sourceFile);
			        var hashOldFile = GetFileHash(sha256, copyFile);

			        isSame = hashNewFile.SequenceEqual(hashOldFile);
				}
			}
			// Same hash and a manifest present means the folder is already up to date, so nothing
			// is touched.
			if (isSame && (File.Exists(Path.Combine(targetFile,"Manifest.xml")))){
				return false;
			}
			//Create target folder for unzip
			if (!Directory.Exists(targetFile))
			{
				Directory.CreateDirectory(targetFile);
			}


			//Clean up folder before unzips
			if (!isSame)
			{
				// Files whose names start with the ID plus ".db" are kept, so a changed package
				// does not wipe stored values; for ID "abc", "abc.db" and "abc.db.bak" survive
				// while every other file and all subfolders are removed.
				DirectoryInfo dir = new DirectoryInfo(targetFile);
				var fileStart = obdenixID+ ".db";
				//Check for files
				foreach (FileInfo file in dir.GetFiles())
				{
					//delete all files except if it starts with obdenixID.db
					if (!file.Name.StartsWith(fileStart, StringComparison.OrdinalIgnoreCase))
					{
						file.Delete();
					}
				}

				//Delete all subdirectories/folders
				foreach (DirectoryInfo directory in dir.GetDirectories())
				{
					directory.Delete(true); 
				}
			}
			

			//Unzip pbmx in target folder
			ZipFile.ExtractToDirectory(sourceFile, targetFile, true);

			//if file already existed there is no need to do anything more
			if (isSame)
			{
				// False tells the caller the package was not new, so no new Obdenix element is
				// added to the config.
				return false;
			}

			//remove the read only attribute of an existing pbmx file so it can be overwritten
			if (File.Exists(copyFile))
			{
				var fileAttributes = File.GetAttributes(copyFile);

				if ((fileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					// Remove the ReadOnly attribute
					File.SetAttributes(copyFile, fileAttributes & ~FileAttributes.ReadOnly);
				}
			}
			//Copy file to Obdenixs so we find it after runtimedata is created
			File.Copy(sourceFile,copyFile,true);
			// True only when the package content changed; the caller then adds a new Obdenix
			// element to the config.
			return true;
		}

		/// <summary>
		/// Writes the ID into the DefaultObdenix property of the runtime config. When isNew is true
		/// it also adds an Obdenix element with the current upload time.
		/// </summary>
		public static void SetPackageInConfig(string obdenixID,bool isNew)
		{
			//Open file
			string filePath = Path.Combine(FolderPaths.ObdenixLocalStatePath, @"ObdenixRuntime.config");
			// The config is edited as text: the DefaultObdenix property is replaced by regex, not
			// parsed as XML.
			string xmlContent = File.ReadAllText(filePath);

			//Find existing DefaultPackage so we can just set the ID
			string pattern = @"<Property Name=""DefaultObdenix"">(.*?)</Property>";
			string replacementBefore = $@"<Property Name=""DefaultObdenix"">";
			string replacementAfter = @"</Property>";
			
			// If the property already holds this ID, the method returns before writing, even when
			// isNew is true.
			if (xmlContent.Contains(replacementBefore + obdenixID + replacementAfter))
			{
				return;
			}

			//Replace existing ObdenixID
			string replacement = replacementBefore + obdenixID + replacementAfter;
			// Every DefaultObdenix property on a single line is replaced; if none exists, the
			// default is left unchanged but the file is still rewritten.
			string modifiedContent = Regex.Replace(xmlContent, pattern, replacement);

			if (isNew)
			{
				// New packages get a Obdenix element placed right after the opening Obdenixs
				// tag. This runs on every change in content, so an ID that is already listed can
				// appear twice.
				modifiedContent = Regex.Replace(
				modifiedContent, @"<Obdenixs>",
				match => $"{match.Value}\n    <Obdenix ID=\"{obdenixID}\">\n      <UploadTime>{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")}</UploadTime>\n    </Obdenix>",
				RegexOptions.Multiline);
			}

			//Resave config file
			File.WriteAllText(filePath, modifiedContent);

			
		}

		/// <summary>
		/// Stops the running visualization when the window unloads; any exception from the stop is
		/// swallowed.
		/// </summary>
		private async void OnUnloaded(object sender, RoutedEventArgs e)
		{
			try
			{ 
				await ViewerEngine.StopObdenixAsync();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The press point is taken relative to ScreensPanel, the same element the release handler
		/// measures against.
		/// </summary>
		private void OnScreensPanelPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			this.TryRun(() =>
			{
				_swipeStartPoint = e.GetPosition(sender as IInputElement);
			});
		}

		/// <summary>
		/// Classifies the press and release points as a swipe. A direction acts only when the
		/// running visualization has a script for the matching Swiped event; it then plays that
		/// arrow's "begin" storyboard, runs the event and marks the input handled.
		/// </summary>
		private void OnScreensPanelPreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			this.TryRun(async () =>
			{
				// Releases on a Thumb, which scroll bars and sliders use for dragging, are not
				// treated as swipes.
				if (e.OriginalSource.GetType() == typeof(System.Windows.Controls.Primitives.Thumb))
					return;

				if (_swipeStartPoint.HasValue)
				{
					var upPoint = e.GetPosition(sender as IInputElement);
					// _swipeStartPoint is not reset after use, so the next release is measured
					// from the last recorded press.
					var gestureDirection = SwipeGestureHelper.DetectSwipeGestureByPosition(_swipeStartPoint.Value, upPoint);
					if (gestureDirection == SwipeGestureDirection.Left)
					{
						if (!string.IsNullOrEmpty(ViewerEngine.Obdenix?.Events?["SwipedLeft"]?.Script))
						{
							var storyboard = (Storyboard)ArrowLeft.TryFindResource("begin");
							storyboard.Begin();

							await RuntimeScriptHelper.EvalGlobalEventFuncAsync("SwipedLeft").ConfigureAwait(true);
							e.Handled = true;
							return;
						}

					}
					else if (gestureDirection == SwipeGestureDirection.Right)
					{

						if (!string.IsNullOrEmpty(ViewerEngine.Obdenix?.Events?["SwipedRight"]?.Script))
						{
							var storyboard = (Storyboard)ArrowRight.TryFindResource("begin");
							storyboard.Begin();

							await RuntimeScriptHelper.EvalGlobalEventFuncAsync("SwipedRight").ConfigureAwait(true);
							e.Handled = true;
							return;
						}
					}
					else if (gestureDirection == SwipeGestureDirection.Down)
					{
						// A downward swipe that starts within the top 10 units toggles the preview
						// panel on a non-box device and skips the SwipedDown script.
						if (_swipeStartPoint.Value.Y <= 10 && !_isBox)
						{
							_viewModel.PreviewPanelVisibility = _viewModel.PreviewPanelVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
							return;
						}
						else if (!string.IsNullOrEmpty(ViewerEngine.Obdenix?.Events?["SwipedDown"]?.Script))
						{
							var storyboard = (Storyboard)ArrowBottom.TryFindResource("begin");
							storyboard.Begin();

							await RuntimeScriptHelper.EvalGlobalEventFuncAsync("SwipedDown").ConfigureAwait(true);
							e.Handled = true;
							return;
						}
					}
					else if (gestureDirection == SwipeGestureDirection.Up)
					{

						if (!string.IsNullOrEmpty(ViewerEngine.Obdenix?.Events?["SwipedUp"]?.Script))
						{
							var storyboard = (Storyboard)ArrowTop.TryFindResource("begin");
							storyboard.Begin();

							await RuntimeScriptHelper.EvalGlobalEventFuncAsync("SwipedUp").ConfigureAwait(true);
							e.Handled = true;
							return;
						}
					}
				}
			});
		}

		/// <summary>
		/// Marking the feedback handled stops WPF from shifting the whole window when a touch
		/// scroll reaches its end.
		/// </summary>
		private void ScreensPanel_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Raises ScreenClicked with the release point relative to the window, truncated to whole
		/// units; for example 120.7,45.2 becomes 120,45.
		/// </summary>
		private async void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			var pos = e.GetPosition(this);
			int x = (int)pos.X;
			int y= (int)pos.Y;
			if (e.OriginalSource is DependencyObject originalSource)
			{
				// Clicks inside the preview, logging or data debugger panels don't reach scripts.
				if (PreviewPanel.IsAncestorOf(originalSource) || LoggingPanel.IsAncestorOf(originalSource) ||
					DataDebuggerPanel.IsAncestorOf(originalSource))
					return;
			}

			await RuntimeScriptHelper.EvalGlobalEventFuncAsync("ScreenClicked", new GlobalEventScreenClickedUserData(x, y)).ConfigureAwait(false);
		}

		/// <summary>
		/// The built-in shortcuts run first and don't mark the key handled, so scripts still
		/// receive them as KeyPressed. If a script sets Handled, the text buffer and the later
		/// shortcuts are skipped.
		/// </summary>
		private async void OnPreviewKeyUp(object sender, KeyEventArgs e)
		{
			await this.TryRunAsync(async () =>
			{
				// While Alt is held WPF reports Key.System and puts the real key in SystemKey, so
				// Alt combinations are matched on the real key.
				Key actualKey = e.Key == Key.System ? e.SystemKey : e.Key;
				if (App.Preview)
				{
					if (Keyboard.Modifiers == ModifierKeys.Control && actualKey == Key.F)
					{
						if (this.TryEnterFullScreenMode())
						{
							PreviewPanel.UpdateFullScreenModeButton(true);
						}
					}
					else if (Keyboard.Modifiers == ModifierKeys.None && actualKey == Key.Escape && this.IsFullScreenMode())
					{
						this.ExitFullScreenMode();
						PreviewPanel.UpdateFullScreenModeButton(false);
					}
				}
				else
				{
					// Ctrl+1 to Ctrl+0 work only while the debug panel, opened with Ctrl+I, is
					// visible.
					if (Keyboard.Modifiers == ModifierKeys.Control && actualKey == Key.I)
					{
						ToggleDebugInformation();
					}

					if (_viewModel.DebugPanelVisibility == Visibility.Visible)
					{
						if (Keyboard.Modifiers == ModifierKeys.Control && actualKey == Key.D1)
						{
							RestartDevice();
						}
						if (Keyboard.Modifiers == ModifierKeys.Control && actualKey == Key.D2)
						{
							ShutdownDevice();
						}
						if (Keyboard.Modifiers == ModifierKeys.Control && actualKey == Key.D3)
						{
							ResetDevice();
						}
						if (Keyboard.Modifiers == ModifierKeys.Control && actualKey == Key.D4)
						{
							await ActivateDefaultVisualization();
						}
						if (Keyboard.Modifiers == ModifierKeys.Control && actualKey == Key.D5)
						{
							PreviousScreen();
						}
						if (Keyboard.Modifiers == ModifierKeys.Control && actualKey == Key.D6)
						{
							NextScreen();
						}
						if (Keyboard.Modifiers == ModifierKeys.Control && actualKey == Key.D7)
						{
							await ChangeObdenixBoxUserAsync();
						}
						if (Keyboard.Modifiers == ModifierKeys.Control && actualKey == Key.D8)
						{
							await ChangeTimeserver();
						}
						if (Keyboard.Modifiers == ModifierKeys.Control && actualKey == Key.D9)
						{
							await SwitchVisualization();
						}
						if (Keyboard.Modifiers == ModifierKeys.Control && actualKey == Key.D0)
						{
							await CleanVisualizationDataAsync();
						}
					}
				}
				

				// Keys or modifiers that have no virtual-key equivalent are not sent to scripts.
				if (VirtualKeyHelper.TryGetKey(actualKey, out VKeys virtualKey) && VirtualKeyHelper.TryGetModifier(Keyboard.Modifiers, out VKeyModifiers virtualModifier))
				{
					var data = new GlobalEventKeyPressedUserData(virtualModifier, virtualKey);
					await RuntimeScriptHelper.EvalGlobalEventFuncAsync("KeyPressed", data).ConfigureAwait(true);
					if (data.Handled)
						e.Handled = true;
				}

				if (!e.Handled)
				{
					// Characters collect across key presses until Return, ClearKeyboardInput or a
					// script marking a key handled.
					if (VirtualKeyHelper.IsValidInputKey(actualKey))
					{
						if (_keyInput == null)
							_keyInput = new StringBuilder();
						_keyInput.Append(VirtualKeyHelper.GetCharFromKey(actualKey));
					}

					if (actualKey == Key.Return)
					{
						// Leading carriage returns are trimmed from the buffer; with no buffer
						// yet, an empty string is sent. The buffer is cleared afterwards either
						// way.
						await RuntimeScriptHelper.EvalGlobalEventFuncAsync("KeyInput", new GlobalEventKeyInputUserData(_keyInput?.ToString().TrimStart('\r') ?? string.Empty)).ConfigureAwait(true);
						_keyInput?.Clear();
					}
					// The button handler updates the visibility state and width, then the panel
					// toggle is applied separately.
					if (Keyboard.Modifiers == ModifierKeys.Control && actualKey == Key.L)
					{
						OnShowLogButtonClick(null, null);
						ToggleShowLog();
					}

					// Ctrl+D works only when the data debugger button is visible, which
					// LoadDataDebugger sets for preview or debug mode.
					if (Keyboard.Modifiers == ModifierKeys.Control && actualKey == Key.D && PreviewPanel.ShowDataDebugger.Visibility == Visibility.Visible)
					{
						OnShowDataDebuggerButtonClick(null, null);
						ToggleShowDataDebugger();
					}

					if (Keyboard.Modifiers == ModifierKeys.Control && actualKey == Key.M && App.Preview)
					{
						OpenManagementView();
					}
					// Ctrl+P never toggles the preview panel on the box outside preview.
					if (Keyboard.Modifiers == ModifierKeys.Control && actualKey == Key.P)
					{
						if (!_isBox || App.Preview)
							_viewModel.PreviewPanelVisibility = _viewModel.PreviewPanelVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
					}
				}


			});
		}

		public void ClearBrowserCookies()
		{
			CefSharpHelper.ClearCookies();
		}
		
		public void ClearBrowserCache()
		{
			var cefCacheFolder = FolderPaths.CefCachePath;
			if (!Directory.Exists(cefCacheFolder))
				return;

			try
			{
				// Create info file ClearCache. It indicates to the platform to delete the cache
				// folder of Chrome above.
				File.Create(cefCacheFolder + @"\ClearCache");
			}
			finally
			{
				// The restart runs in finally, so it is requested even when creating the marker
				// file throws.
				RestartDevice();
			}
		}

		public void ToggleShowLog()
		{
			PreviewPanel.ToggleShowLog();
		}

		public void ToggleShowDataDebugger()
		{
			PreviewPanel.ToggleShowDataDebugger();
		}

		public void ClearKeyboardInput()
		{
			_keyInput?.Clear();
		}

		/// <summary>
		/// Opening the log panel restores its stored width, capped by the window. Opening it also
		/// collapses an attached data debugger, so only one side panel is docked at a time.
		/// </summary>
		public async void OnShowLogButtonClick(object sender, TappedRoutedEventArgs e)
		{
			if (_viewModel.LogPanelVisibility == Visibility.Collapsed)
			{
				// Default width is a third of the window; for example, at 1920 wide with no stored
				// width (-1), 640 is stored and saved.
				double maxWidth = ActualWidth / 3;
				double contentWidth = ActualWidth;
				var content = Content as UIElement;
				if (content != null)
					contentWidth = content.RenderSize.Width;
				var maxPossibleWidth = Math.Min(contentWidth, ActualWidth);

				var valueChanged = false;
				// A negative stored width means no width has been saved yet.
				if (RuntimeConfiguration.LoggingPanelWidth < 0)
				{
					// Default value restore column width
					maxWidth = Math.Min(maxPossibleWidth, maxWidth);
					RuntimeConfiguration.LoggingPanelWidth = Math.Round(maxWidth);
					valueChanged = true;
				}
				else
				{
					var oldValue = RuntimeConfiguration.LoggingPanelWidth;
					// Restore column width
					maxWidth = Math.Min(maxPossibleWidth, RuntimeConfiguration.LoggingPanelWidth);
					RuntimeConfiguration.LoggingPanelWidth = Math.Round(maxWidth);
					// A stored width of 900 in a 1920-wide window stays 900 and is not saved
					// again; in an 800-wide window it becomes 800 and is saved.
					if (oldValue != maxWidth)
					{
						valueChanged = true;
					}

				}

				if (valueChanged)
				{
					try
					{
						await RuntimeConfiguration.SaveXmlAsync();
					}
					catch
					{
						Log.Error("Unable to save logging panel width in configuration.");
					}
				}
				LoggingPanel.ColumnWidth = Math.Round(maxWidth);
				_viewModel.LogPanelVisibility = Visibility.Visible;
				// A detached data debugger is left open; only an attached one is collapsed.
				if (DataDebuggerPanel.ViewModel.DataDebuggerPanelVisibility == Visibility.Visible && !DataDebuggerPanel.ViewModel.IsDetached)
				{
					DataDebuggerPanel.ViewModel.DataDebuggerPanelVisibility = Visibility.Collapsed;
					ToggleShowDataDebugger();
				}
			}
			else
			{
				// A detached log panel is reattached before it is hidden.
				if (LoggingPanel.IsDetached)
				{
					LoggingPanel.Attach();
				}
				_viewModel.LogPanelVisibility = Visibility.Collapsed;
			}

			RaiseOverlayPanelVisibilityChanged();
		}

		/// <summary>
		/// Works the same way as the log panel handler, with its own stored width. Opening it
		/// collapses an attached log panel.
		/// </summary>
		public async void OnShowDataDebuggerButtonClick(object sender, TappedRoutedEventArgs e)
		{
			if (DataDebuggerPanel.ViewModel.DataDebuggerPanelVisibility == Visibility.Collapsed)
			{
				double maxWidth = ActualWidth / 3;
				double contentWidth = ActualWidth;
				var content = Content as UIElement;
				if (content != null)
					contentWidth = content.RenderSize.Width;
				var maxPossibleWidth = Math.Min(contentWidth, ActualWidth);

				var valueChanged = false;
				if (RuntimeConfiguration.DataDebuggerPanelWidth < 0)
				{
					// Default value restore column width
					maxWidth = Math.Min(maxPossibleWidth, maxWidth);
					RuntimeConfiguration.DataDebuggerPanelWidth = Math.Round(maxWidth);
					valueChanged = true;
				}
				else
				{
					var oldValue = RuntimeConfiguration.DataDebuggerPanelWidth;
					// Restore column width			
					maxWidth = Math.Min(maxPossibleWidth, RuntimeConfiguration.DataDebuggerPanelWidth);
					RuntimeConfiguration.DataDebuggerPanelWidth = Math.Round(maxWidth);
					if (oldValue != maxWidth)
					{
						valueChanged = true;
					}

				}


				if (valueChanged)
				{
					try
					{
						await RuntimeConfiguration.SaveXmlAsync();
					}
					catch
					{
						Log.Error("Unable to save data debugger panel width in configuration.");
					}
				}
				DataDebuggerPanel.ColumnWidth = Math.Round(maxWidth);
				DataDebuggerPanel.ViewModel.DataDebuggerPanelVisibility = Visibility.Visible;
				if (_viewModel.LogPanelVisibility == Visibility.Visible && !LoggingPanel.IsDetached)
				{
					_viewModel.LogPanelVisibility = Visibility.Collapsed;
					ToggleShowLog();
				}
			}
			else
			{
				if (DataDebuggerPanel.ViewModel.IsDetached)
				{
					DataDebuggerPanel.Attach();
				}
				DataDebuggerPanel.ViewModel.DataDebuggerPanelVisibility = Visibility.Collapsed;
			}

			RaiseOverlayPanelVisibilityChanged();
		}

		private void OnShutdownButtonClick(object sender, RoutedEventArgs e)
		{
			ShutdownDevice();
		}

		private void OnRestartButtonClick(object sender, RoutedEventArgs e)
		{
			RestartDevice();
		}

		private void OnResetButtonClick(object sender, RoutedEventArgs e)
		{
			ResetDevice();
		}

		private async void OnActivateDefaultVisualizationButtonClick(object sender, RoutedEventArgs e)
		{
			await ActivateDefaultVisualization();
		}

		private void OnNextScreenButtonClick(object sender, RoutedEventArgs e)
		{
			NextScreen();
		}

		private void OnPreviousScreenButtonClick(object sender, RoutedEventArgs e)
		{
			PreviousScreen();
		}

		// Periodic folder cleanup
		private void OnTimerTick(object sender, object e)
		{
			// Runs on the hourly timer; an error only logs and leaves the next tick to try again.
			try
			{
				Log.Verbose("Starting folder cleanup");
				
				RuntimeConfiguration.SynchronizeFolder();

				FolderHelper.CleanupLogsFolder(RuntimeConfiguration.MaxLogCount);
				Log.Verbose("Finished folder cleanup");
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Folder cleanup failed.");
			}
		}

		private void OpenManagementView()
		{
			try
			{
				// Opens the local management page with the shell's default handler; a failure is
				// only logged.
				Process.Start(new ProcessStartInfo("https://localhost:40405") { UseShellExecute = true });
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		/// <summary>
		/// Runs on the dispatcher. If starting fails while the configured default is not the
		/// built-in default visualization, that visualization is started instead. The data debugger
		/// is then loaded, and an exception from the fallback start propagates.
		/// </summary>
		public async Task StartObdenixAsync(ObdenixDescription obdeNixDescription)
		{
			await DispatcherExtensions.RunAsync(Dispatcher, async () =>
			{
				var taskError = 0;
				try
				{
					await ViewerEngine.StartObdenixAsync(obdeNixDescription);
				}
				catch
				{
					taskError = 1;
				}

				// The comparison is against the configured default, not the visualization that
				// failed.
				if (taskError == 1 && RuntimeConfiguration.DefaultObdenix != Constants.DefaultVisualizationId)
				{
					var defaultObdenixDescription = RuntimeConfiguration.Obdenixs[Constants.DefaultVisualizationId];
					await ViewerEngine.StartObdenixAsync(defaultObdenixDescription);
				}

				LoadDataDebugger();
			});
		}

		private bool LoadDataDebugger()
		{
			// Only the exact texts "true" or "false", in any letter case, parse; for example
			// "True" enables debug mode and "yes" does not.
			bool getDebugMode = bool.TryParse(EnvironmentService.GetDebugMode(), out var dM) && dM;

			// Preview always shows the data debugger, but IsInDebugMode reflects only the
			// environment flag.
			var debugMode = App.Preview || getDebugMode;
			if (debugMode)
			{
				DataDebuggerPanel.ViewModel.CreateDataExplorerItems();
			}
			PreviewPanel.ShowDataDebugger.Visibility = debugMode ? Visibility.Visible : Visibility.Collapsed;
			LoggingPanel.RunCustomScriptPanel.Visibility = PreviewPanel.ShowDataDebugger.Visibility;
			RuntimeApplication.Current.IsInDebugMode = getDebugMode;
			return debugMode;
		}

		/// <summary>
		/// Each call creates a new one-shot timer that checks the license 30 minutes later. Its
		/// Elapsed handler runs on a thread-pool thread.
		/// </summary>
		public void StartUnlicensedCheck(License projectLic, bool isPreview)
		{
			unlicensedTimer = new System.Timers.Timer(TimeSpan.FromMinutes(30).TotalMilliseconds);
			unlicensedTimer.Elapsed += (sender, e) =>
			{
				ShowUnlicensed(projectLic, isPreview);
			};
			unlicensedTimer.AutoReset = false;
			unlicensedTimer.Start();
		}

		private void ShowUnlicensed(License projectLic, bool isPreview)
		{
			try
			{
				var obdenixValues = EnvironmentService.GetObdenixValues();

				var licenseCode = obdenixValues.ContainsKey("License") ? obdenixValues["License"] : null;
				DateTime? expiration = null;
				// With no "License" value, the license counts as None and the "no valid license"
				// text is shown.
				License license = licenseCode != null ? LicenseHelper.GetLicenseFromLicenseString(licenseCode, out expiration) : License.None;

				// Only the first matching case sets the banner: preview always shows its time
				// limit, then a missing or bad license, then an expired temporary one, then an
				// Enterprise project running under a Professional license. Any other combination
				// leaves the banner unchanged.
				if (isPreview)
				{
					_viewModel.UnlicensedText = "Preview is limited to 30 minutes.";
					_viewModel.UnlicensedBorderVisibility = Visibility.Visible;
				}
				else if (license == License.BadLicense || license == License.None)
				{
					_viewModel.UnlicensedText = "No valid license found.";
					_viewModel.UnlicensedBorderVisibility = Visibility.Visible;
				}
				else if (license == License.Temporary && DateTime.Now > expiration.Value)
				{
					_viewModel.UnlicensedText = "Temporary license has expired.";
					_viewModel.UnlicensedBorderVisibility = Visibility.Visible;
				}
				else if (projectLic == License.Enterprise && license == License.Professional)
				{
					_viewModel.UnlicensedText = "Project requires Enterprise license.";
					_viewModel.UnlicensedBorderVisibility = Visibility.Visible;
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		/// <summary>
		/// Returns false without stopping anything when the ID is not the running one; callers such
		/// as CleanVisualizationDataAsync use the result to decide whether to restart.
		/// </summary>
		public async Task<bool> StopObdenixAsync(string obdeNixId)
		{
			if (!IsObdenixActivated(obdeNixId))
				return false;

			await DispatcherExtensions.RunAsync(Dispatcher, ViewerEngine.StopObdenixAsync);
			return true;
		}

		/// <summary>
		/// Blank IDs never match; the comparison with the engine's current ID ignores case.
		/// </summary>
		public bool IsObdenixActivated(string obdeNixId)
		{
			return !obdeNixId.IsNullOrWhiteSpace() && obdeNixId.Equals(ViewerEngine.ObdenixID, StringComparison.OrdinalIgnoreCase);
		}

		public Data GetScreensDataContext()
		{
			return ScreensPanel.DataContext as Data;
		}

		public Task<Dictionary<string, Tuple<string, DataElement>>> BrowseDataVariablesWithValuesAsync()
		{
			return BrowseDataVariablesWithValuesAsync(true);
		}

		/// <summary>
		/// The walk over the data context runs on the dispatcher; a null result becomes an empty
		/// dictionary, and errors are logged and rethrown.
		/// </summary>
		public async Task<Dictionary<string, Tuple<string, DataElement>>> BrowseDataVariablesWithValuesAsync(bool ignoreLists)
		{
			try
			{
				Dictionary<string, Tuple<string, DataElement>> pushableElements = null;
				await DispatcherExtensions.RunAsync(Dispatcher, () => pushableElements = DataUpdateHelper.BrowseVariablesWithValues(ScreensPanel.DataContext as Data, ignoreLists));
				return pushableElements ?? new Dictionary<string, Tuple<string, DataElement>>();
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				throw;
			}
		}

		public async Task<IList<FileResource>> ReadFileResourceListAsync()
		{
			try
			{
				IList<FileResource> fileResources = null;
				// Only FileResource entries of the resource manager are returned, in their
				// original order.
				await DispatcherExtensions.RunAsync(Dispatcher, () => fileResources = ViewerEngine.ResourceManager.Resources.Where(r => r is FileResource).Cast<FileResource>().ToList());
				return fileResources;
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				throw;
			}
		}

		public async Task<string> ReadResourceListAsJsonAsync(bool forWebAccessValue = false, double lessThanKb = -1.0)
		{
			try
			{
				var json = "{}";
				// Stays "{}" if the helper never assigns a value; exceptions are logged and
				// rethrown to the caller.
				await DispatcherExtensions.RunAsync(Dispatcher, () => json = ResourceUpdateHelper.ReadListAsJson(ViewerEngine.ResourceManager.Resources, forWebAccessValue, lessThanKb));
				return json;
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				throw;
			}
		}

		public async Task<ListElementColumnCollection> GetColumnsForListElementAsync(string name)
		{
			ListElementColumnCollection columns;
			try
			{
				columns = null;
				await DispatcherExtensions.RunAsync(Dispatcher, () => columns = DataUpdateHelper.GetColumnsForListElement(ScreensPanel.DataContext as Data, name));
				return columns;
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				throw;
			}
		}

		public void UpdateScreensDataContext(object data)
		{
			ScreensPanel.DataContext = data;
		}

		/// <summary>
		/// The old screens are always removed; passing null leaves the panel empty.
		/// </summary>
		public void UpdateScreens(List<ScreenView> screens)
		{
			ScreensPanel.Children.Clear();
			if (screens == null)
				return;

			foreach (var screen in screens)
			{
				ScreensPanel.Children.Add(screen);
			}
		}

		/// <summary>
		/// Combines three visibility flags, so closing one panel still reports true while another
		/// is open.
		/// </summary>
		private void RaiseOverlayPanelVisibilityChanged()
		{
			var isVisible = _viewModel.DebugPanelVisibility == Visibility.Visible || _viewModel.LogPanelVisibility == Visibility.Visible || DataDebuggerPanel.ViewModel.DataDebuggerPanelVisibility == Visibility.Visible;
			OverlayPanelVisibilityChanged?.Invoke(isVisible);
		}

		private void ToggleDebugInformation()
		{
			try
			{
				_viewModel.DebugPanelVisibility = _viewModel.DebugPanelVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
				// The debug data load is started without being awaited.
				DebugPanel.LoadDebugDataAsync();
				RaiseOverlayPanelVisibilityChanged();
			}
			catch
			{ }
		}

		/// <summary>
		/// In preview, restart and shutdown requests are ignored; outside preview the client call
		/// is started without awaiting its result.
		/// </summary>
		public void RestartDevice()
		{
			if (!App.Preview)
				ManagementServiceClient.CallRestartDeviceAsync(0);
		}

		public void ShutdownDevice()
		{
			if (!App.Preview)
				ManagementServiceClient.CallShutdownDeviceAsync(0);
		}

		/// <summary>
		/// The reset request is sent only after the password dialog returns true; any exception is
		/// swallowed.
		/// </summary>
		public void ResetDevice()
		{
			if (App.Preview)
				return;

			try
			{
				var dialog = new PasswordDialog("Please enter your windows credentials to reset your Obdenix box", "This will remove all settings and visualizations. This can't be undone.");
				if (dialog.ShowDialog() == true)
				    ManagementServiceClient.CallResetDeviceAsync();

			}
			catch
			{

			}     
		}

		public async Task ChangeObdenixBoxUserAsync()
		{
			if (App.Preview) return;
			try
			{
				var dialog = new PasswordDialog("Please enter your windows credentials.", "This will remove the 'Obdenix' user auto login settings and adds pc into the domain.");
				if (dialog.ShowDialog() == true)
				{
					var domainDialog = new PasswordDialog("Please enter your windows domain credentials.", "This will remove the 'Obdenix' user auto login settings and adds pc into the domain.", true);
					if (domainDialog.ShowDialog() == true)
					{
						// The four domain dialog fields are joined with "|" and sent
						// Base64-encoded from UTF-8; an error response is shown in a message box.
						var json = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{domainDialog.DomainNameTxt.Text}|{domainDialog.UsernameTB.Text}|{domainDialog.PasswordTB.Password}|{domainDialog.DeviceNameTxt.Text}"));
						var response = await ManagementServiceClient.CallChangeObdenixBoxUserAsync(json);
						if (response.HasError)
						{
							MessageBox.Show(response.ErrorMessage, "Failed!", MessageBoxButton.OK, MessageBoxImage.Error);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Failed!", MessageBoxButton.OK, MessageBoxImage.Error);
			}

		}

		public async Task ChangeTimeserver()
		{
			if (App.Preview)
				return;

			try
			{
				// The dialog is owned by Current, so it stays above the runtime window.
				var dialog = new ChangeTimeserverDialog() { Owner = Current };
				var dialogResult = dialog?.ShowDialog();
				if (dialogResult == true)
				{
					await ManagementServiceClient.CallSetTimeServerAsync(dialog.TimeServer, dialog.TimeZone.Id).ConfigureAwait(true);
					DebugPanel.LoadDebugDataAsync();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Failed!", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Shows the welcome panel or starts the built-in default visualization, then refreshes the
		/// debug panel.
		/// </summary>
		public async Task ActivateDefaultVisualization()
		{
			await ShowWelcomeUIAsync();
			DebugPanel.LoadDebugDataAsync();
		}

		public async Task SwitchVisualization()
		{
			if (App.Preview)
				return;

			try
			{
				var dialog = new SwitchVisualizationDialog { Owner = Current };
				if (dialog.ShowDialog() == true)
				{
					var id = dialog.SelectedObdenixId;
					// An ID that fails validation ends the switch silently, with no message.
					if (!RuntimeConfiguration.ValidateObdenixID(id))
						return;

					var descriptor = await RuntimeConfiguration.ActivateObdenixAsync(id);
					await StartObdenixAsync(descriptor).ConfigureAwait(true);
					StartUnlicensedCheck(descriptor.License, false);
					DebugPanel.LoadDebugDataAsync();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Failed!", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// After confirmation, the running visualization is stopped, its database files are
		/// deleted, and it is restarted only if the stop reported that it was running.
		/// </summary>
		public async Task CleanVisualizationDataAsync()
		{
			if (App.Preview)
				return;

			try
			{
				var id = ViewerEngine?.ObdenixID;
				if (id.IsNullOrWhiteSpace() || !RuntimeConfiguration.ValidateObdenixID(id))
					return;

				if (MessageBox.Show("This deletes all stored variable values of the current visualization. Continue?", "Clean project data", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
					return;

				// The stop comes first so the database files are not in use while they are
				// deleted.
				var restart = await StopObdenixAsync(id);
				foreach (var file in DatabaseHelper.GetDatabaseFiles(id).Where(f => f.Exists))
				{
					file.Delete();
				}

				if (restart)
				{
					var descriptor = RuntimeConfiguration.Obdenixs[id];
					await StartObdenixAsync(descriptor).ConfigureAwait(true);
				}
				
				DebugPanel.LoadDebugDataAsync();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Failed!", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		public void PreviousScreen()
		{
			RuntimeElementUserData.ShowPreviousScreen();
		}

		public void NextScreen()
		{
			RuntimeElementUserData.ShowNextScreen();
		}

		/// <summary>
		/// Clearing the data context as well drops the bindings of the removed screens.
		/// </summary>
		public void CleanupScreens()
		{
			ScreensPanel.Children.Clear();
			ScreensPanel.DataContext = null;
		}

		/// <summary>
		/// A MessageException with ShowMessageOnly shows only its text; any other exception gets
		/// the reset notice plus message and details.
		/// </summary>
		public void ShowCriticalError(Exception exception)
		{
			if (exception is MessageException messageException && messageException.ShowMessageOnly)
			{
				ShowError(messageException.Message);
			}
			else
			{
				ShowError("A critical system error occurred during processing. Obdenix box must be reset to start over again.{0}", CreateErrorMessage(exception));
			}
		}
		public async Task ShowCriticalErrorAndRestartDeviceAsync(Exception exception)
		{
			ShowCriticalError(exception);

			// Preview shows the error but never restarts, because RestartDevice does nothing in
			// preview.
			await Task.Delay(60000);
			RestartDevice();
		}

		public void ShowError(Exception exception)
		{
			ShowError("An error occurred during processing.{0}", CreateErrorMessage(exception));
		}

		/// <summary>
		/// After 30 seconds the welcome UI, or the built-in default visualization, replaces the
		/// error.
		/// </summary>
		public async Task ShowErrorAndReturnToWelcomeUIAsync(Exception exception)
		{
			ShowError("An error occurred during processing. Obdenix must be restarted manually.{0}", CreateErrorMessage(exception));

			await Task.Delay(30000);
			await ShowWelcomeUIAsync();
		}

		public void ShowError(string format, params object[] args)
		{
			var message = format.ReplaceWith(args);
			ShowError(message);
		}

		public void ShowError(string message)
		{
			try
			{
				_viewModel.ErrorText = message ?? string.Empty;
				_viewModel.InfoPanelVisibility = Visibility.Collapsed;
				_viewModel.ErrorPanelVisibility = Visibility.Visible;
				// In preview the error panel itself stays collapsed, but the message panel is
				// still brought forward.
				if (App.Preview)
					_viewModel.ErrorPanelVisibility = Visibility.Collapsed;
				ShowMessageUI();
			}
			catch
			{ }
		}

		/// <summary>
		/// The message stays for 30 seconds before the welcome UI or default visualization replaces
		/// it.
		/// </summary>
		public async Task ShowMessageAndReturnToWelcomeUIAsync(string message)
		{
			ShowMessage(message);

			await Task.Delay(30000);
			await ShowWelcomeUIAsync();
		}

		public void ShowMessage(string format, params object[] args)
		{
			var message = format.ReplaceWith(args);
			ShowMessage(message);
		}

		public void ShowMessage(string message)
		{
			try
			{
				_viewModel.InfoText = message ?? string.Empty;
				_viewModel.InfoPanelVisibility = Visibility.Visible;
				_viewModel.ErrorPanelVisibility = Visibility.Collapsed;
				ShowMessageUI();
			}
			catch
			{ }
		}

		/// <summary>
		/// Notifications are dropped unless the screens panel is active and the waiting overlay is
		/// hidden.
		/// </summary>
		public void ShowTNotifiyUI(string message, NotifierOptions options)
		{
			if (GetActivePanel() == ScreensPanel && _viewModel.WaitingPanelVisibility != Visibility.Visible)
			{
				_notifier?.Show(message, options);
			}
		}

		public void HideTNotifiyUI()
			=> _notifier?.Hide();

		public void ShowWelcomeUI()
		{
			ShowPanel(WelcomePanel);
		}

		/// <summary>
		/// Shows the welcome panel in preview or when no default visualization ID exists. Otherwise
		/// it activates and starts that visualization through the engine directly, so the fallback
		/// in StartObdenixAsync does not apply. Exceptions are swallowed.
		/// </summary>
		public async Task ShowWelcomeUIAsync()
		{
			try
			{
				if (App.Preview || Constants.DefaultVisualizationId.IsNullOrEmpty())
				{
					ShowPanel(WelcomePanel);
				}
				else
				{
					var newObdenixDescription = await RuntimeConfiguration.ActivateObdenixAsync(Constants.DefaultVisualizationId);
					if (newObdenixDescription != null)
					{
						// A null description from activation starts nothing and leaves the current
						// panel in place.
						await ViewerEngine.StartObdenixAsync(newObdenixDescription);
						LoadDataDebugger();
					}
				}
			}
			catch
			{ }
		}

		public void ShowMessageUI()
		{
			ShowPanel(MessagePanel);
		}

		public void ShowLoadingUI()
		{
			ShowPanel(LoadingPanel);
		}

		/// <summary>
		/// Both methods show ScreensPanel; they differ only in whether the waiting overlay on top
		/// of it is visible.
		/// </summary>
		public void ShowScreensUI()
		{
			ShowPanel(ScreensPanel);
			_viewModel.WaitingPanelVisibility = Visibility.Collapsed;
		}

		public void ShowWaitingUI()
		{
			ShowPanel(ScreensPanel);
			_viewModel.WaitingPanelVisibility = Visibility.Visible;
		}
		/// <summary>
		/// Only ScreensPanel leads back to the screens; any other stored panel, including null,
		/// leads to the welcome panel.
		/// </summary>
		private void ShowPreviousPanel()
		{
			if (_previousPanel == ScreensPanel)
				ShowScreensUI();
			else
				ShowWelcomeUI();
			_previousPanel = null;
		}

		/// <summary>
		/// Hides only the panel GetActivePanel reports, then shows the requested one. Switching
		/// panels through this method keeps one main panel visible.
		/// </summary>
		private void ShowPanel(FrameworkElement panelToShow)
		{
			var activePanel = GetActivePanel();
			if (activePanel == WelcomePanel)
				_viewModel.WelcomePanelVisibility = Visibility.Collapsed;
			else if (activePanel == MessagePanel)
				_viewModel.MessagePanelVisibility = Visibility.Collapsed;
			else if (activePanel == LoadingPanel)
				_viewModel.LoadingPanelVisibility = Visibility.Collapsed;
			else if (activePanel == ScreensPanel)
				_viewModel.ScreensPanelVisibility = Visibility.Collapsed;
			else if (activePanel == WaitingPanel)
				_viewModel.WaitingPanelVisibility = Visibility.Collapsed;

			if (panelToShow == WelcomePanel)
				_viewModel.WelcomePanelVisibility = Visibility.Visible;
			else if (panelToShow == MessagePanel)
				_viewModel.MessagePanelVisibility = Visibility.Visible;
			else if (panelToShow == LoadingPanel)
				_viewModel.LoadingPanelVisibility = Visibility.Visible;
			else if (panelToShow == ScreensPanel)
				_viewModel.ScreensPanelVisibility = Visibility.Visible;
			else if (panelToShow == WaitingPanel)
				_viewModel.WaitingPanelVisibility = Visibility.Visible;
		}

		/// <summary>
		/// Order decides when several flags are visible: while the waiting overlay sits on
		/// ScreensPanel, ScreensPanel is reported. Null means none is visible.
		/// </summary>
		private FrameworkElement GetActivePanel()
		{
			if (_viewModel.WelcomePanelVisibility == Visibility.Visible)
				return WelcomePanel;
			if (_viewModel.MessagePanelVisibility == Visibility.Visible)
				return MessagePanel;
			if (_viewModel.LoadingPanelVisibility == Visibility.Visible)
				return LoadingPanel;
			if (_viewModel.ScreensPanelVisibility == Visibility.Visible)
				return ScreensPanel;
			if (_viewModel.WaitingPanelVisibility == Visibility.Visible)
				return WaitingPanel;
			return null;
		}

		/// <summary>
		/// A null exception adds nothing. A MessageException adds only its message; any other
		/// exception adds message and details, with the details taken from the inner exception when
		/// there is one.
		/// </summary>
		private string CreateErrorMessage(Exception exception)
		{
			if (exception == null)
				return string.Empty;

			if (exception is MessageException)
				return "\r\n\r\nError:\r\n\r\n{0}".ReplaceWith(exception.Message);
			var exceptionMessage = exception.Message;
			var exceptionText = exception.ToString();
			// The inner exception's text replaces the outer one's in the details, while the
			// message still comes from the outer exception.
			if (exception.InnerException != null)
			{
				exceptionText = exception.InnerException.ToString();
			}
			var errorMessage = "\r\n\r\nError:\r\n\r\n{0}\r\n\r\nDetails:\r\n\r\n{1}".ReplaceWith(exceptionMessage, exceptionText);
			return errorMessage;
		}

		/// <summary>
		/// Replaces the configuration object on each call, so earlier references no longer see
		/// later changes.
		/// </summary>
		private async Task LoadRuntimeConfigurationAsync()
		{
			RuntimeConfiguration = new RuntimeConfiguration();
			await RuntimeConfiguration.CreateOrLoadAsync();
		}

		private async Task LoadTimeManagementAsync(bool preview)
		{
			// Either property may be missing, giving null.
			var timeServer = RuntimeConfiguration.Properties["TimeServerSource"]?.Value;
			var timeZoneID = RuntimeConfiguration.Properties["TimeServerTimeZoneID"]?.Value;
			// Values from the environment are used only when the configured time server is blank;
			// an error while reading them is logged and startup continues.
			if (timeServer.IsNullOrWhiteSpace())
			{
				try
				{
					IReadOnlyDictionary<string, string> obdenixValues = null;
					obdenixValues = EnvironmentService.GetObdenixValues();
					if (obdenixValues != null && obdenixValues.Count > 0)
					{
						if (obdenixValues.ContainsKey("TimeServerSource"))
						{
							timeServer = obdenixValues["TimeServerSource"];
						}
						if (obdenixValues.ContainsKey("TimeServerTimeZoneID"))
						{
							timeZoneID = obdenixValues["TimeServerTimeZoneID"];
						}
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex); // ignore this and continue
				}
			}
		}

		/// <summary>
		/// A blank name throws before any dispatcher work; every failure is logged and rethrown to
		/// the caller.
		/// </summary>
		public async Task UpdateEdgeAsync(string name, Stream stream)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(name))
				{
					throw new InvalidOperationException("Name is not valid.");
				}

				await DispatcherExtensions.RunAsync(Dispatcher, () => DataUpdateHelper.Update(ScreensPanel.DataContext as Data, name, stream));
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				throw;
			}
		}

		/// <summary>
		/// LoadDataDebugger sets IsInDebugMode again from the environment flag, replacing the value
		/// assigned first.
		/// </summary>
		public async void EnableDisableDataDebuggerAsync(bool debugMode)
		{
			RuntimeApplication.Current.IsInDebugMode = debugMode;
			await DispatcherExtensions.RunAsync(Dispatcher, () =>
			{
				var visible = LoadDataDebugger();
				// When debug mode no longer allows the data debugger but it is shown or detached,
				// the button handler and toggle close it the same way Ctrl+D does.
				if (!visible && (DataDebuggerPanel.Visibility == Visibility.Visible || DataDebuggerPanel.ViewModel.IsDetached))
				{
					OnShowDataDebuggerButtonClick(null, null);
					ToggleShowDataDebugger();
				}
			});
		}

		/// <summary>
		/// Stops the hourly timer and the license timer, then detaches the static display-settings
		/// handler, because a static event would otherwise keep the window referenced.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			if (_timer != null)
			{
				_timer.Stop();
				_timer.Tick -= OnTimerTick;
				_timer = null;
			}

			if (unlicensedTimer != null)
			{
				unlicensedTimer.Stop();
				unlicensedTimer.Dispose();
				unlicensedTimer = null;
			}

			if (_isBox)
				SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
		}
		
	} // partial class RuntimePage
}  // namespace Obdenix.Runtime
