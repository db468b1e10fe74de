/*
 * Starts the runtime process and shuts it down again. A second instance hands its package path to
 * the running one through WM_COPYDATA, brings that window forward and exits; it sets _handedOver,
 * which stops both startup and exit cleanup. Otherwise startup checks third-party libraries and
 * reads the first argument as a package file or a preview request. It then makes sure the data
 * folder is writable, sets up logging, culture and code page encodings, and shows RuntimePage.
 * Unhandled dispatcher exceptions are logged, and repeated crashes trigger a critical error and
 * restart. On exit the app shuts down CefSharp and deletes preview folders and package temp files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using Microsoft.Win32;
using Obdenix.Common;
using Obdenix.Common.Helpers;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Windows.Resources;
using System.Windows.Threading;
using Obdenix.Common.Logging;
using System.Speech.Synthesis;
using Obdenix.Runtime.Helpers.Logging;
using DataRow = System.Data.DataRow;
using DataTable = System.Data.DataTable;
using System.Threading;
using Syncfusion.Licensing;
using System.Globalization;
using Obdenix.Controls;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public sealed partial class App : Application
    {
        /// <summary>
        /// When this is the first argument, it is not taken as a package file or preview parameter.
        /// </summary>
        public const string NoServerArgumentName = "--noserver";

        /// <summary>
        /// Obdenix ID that the current crash history belongs to. It is compared with the viewer
        /// engine's ID on every unhandled exception.
        /// </summary>
        private string _obdenixID;
        /// <summary>
        /// Holds crash timestamps grouped by exception signature. It is reset whenever the current
        /// obdenix ID changes.
        /// </summary>
        private Dictionary<int, List<DateTime>> _exceptionTimestampMap = null;

        /// <summary>
        /// The handlers are attached in the constructor, so they are in place before OnStartup
        /// runs. Each log entry is forwarded through OnLogChanged.
        /// </summary>
        public App()
        {
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            // The Syncfusion license is registered before any window or control is created.
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            Log.OnLogChanged += OnLogChanged;
        }

        /// <summary>
        /// ShowWindow command that maximizes the target window.
        /// </summary>
        const int SW_MAXIMIZE = 3;
        /// <summary>
        /// Windows message ID for WM_COPYDATA, which copies a block of data to a window in another
        /// process.
        /// </summary>
        const int WM_COPYDATA = 74;

        /// <summary>
        /// Mirrors the Win32 COPYDATASTRUCT. Sequential layout and field order must match it for
        /// SendMessage to marshal the struct correctly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct CopyDataStruct
        {
            /// <summary>
            /// Tag for the kind of data. Open-package messages set it to
            /// OpenPackageMessageSignature.
            /// </summary>
            public nint dwData;

            /// <summary>
            /// Number of bytes at lpData.
            /// </summary>
            public int cbData;

            /// <summary>
            /// Unmanaged buffer owned by the sender. It is valid only while SendMessage is running.
            /// </summary>
            public nint lpData;
        }

        /// <summary>
        /// Marker written into dwData of each open-package message sent to another instance.
        /// </summary>
        internal static readonly nint OpenPackageMessageSignature = (nint)1346522456;

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(nint hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(nint hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern nint SendMessage(nint hWnd, int msg, nint wParam, ref CopyDataStruct lParam);
        
        /// <summary>
        /// First argument unless it is --noserver. It is null when there are no arguments.
        /// </summary>
        internal static string Parameter { get; private set; }
        /// <summary>
        /// Raw command-line arguments. The array is empty until OnStartup assigns it.
        /// </summary>
        internal static string[] Arguments { get; private set; } = Array.Empty<string>();
        /// <summary>
        /// True when Parameter is set but no file exists at that path, such as a preview URI.
        /// </summary>
        internal static bool Preview { get; private set; }
        /// <summary>
        /// Null until OnStartup has decided Preview, then true.
        /// </summary>
        internal static bool? PreviewInit { get; private set; }

        /// <summary>
        /// Preview IDs taken from the startup argument. OnExit deletes their folders under
        /// Previews.
        /// </summary>
        private readonly List<string> _previewIDs = new();

        /// <summary>
        /// True once another running instance has taken over. OnStartup then stops, and OnExit
        /// skips temp cleanup so it cannot delete files the other instance uses.
        /// </summary>
        private bool _handedOver;

        protected override void OnStartup(StartupEventArgs e)
        {
            // This may call Shutdown(1), which does not end this method, so the return below is
            // still needed. The handover check runs first so a second instance touches neither the
            // logs nor the temp folders.
            CloseIfAlreadyRunning(e.Args);
            if (_handedOver)
            {
                return;
            }

            try
            {
                // If problems are reported, a dialog lists them. A true dialog result ends the app
                // with exit code 1; any other result continues startup.
                if (ReflectionChecks.CheckThirdPartyLibrariesForUsedHiddenMembers(
                    out var errors) is false)
                {
                    if (errors.Count > 0)
                    {
                        var dialog = new ReflectionChecksDialog(errors);
                        if (dialog.ShowDialog() == true)
                        {
                            Shutdown(1);
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Ignore all errors occurred in checking third-party libraries for hidden members
            }

            Arguments = e.Args;
            // For example, {"C:\p.pbmx"} gives that path, and {"--noserver"} or an empty array
            // gives null.
            Parameter = Arguments?.Length > 0 && Arguments[0] != NoServerArgumentName ? Arguments[0] : null;
            // A parameter that names no existing file is treated as a preview request.
            if (Parameter.IsNotNullOrEmpty() && !File.Exists(Parameter))
            {
                Preview = true;
            }

            PreviewInit = true;

            // This must run before Log.Init, because the log folder lies below the data folder.
            if (!EnsureDataFolderAccessible())
            {
                // Cannot continue without a data folder. A Close button has
                // been shown; shutting down happens once the window closes.
                return;
            }

            Log.Init(Path.Combine(FolderPaths.ObdenixLocalStatePath, "Logs", "Runtime"), 1024, 10, 10, false);

            // Fixing en-US on this thread keeps number and date formatting independent of the
            // machine's regional settings.
            var culture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            // Makes legacy code page encodings available through Encoding.GetEncoding on .NET.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            try
            {
                string? argument = null;
                if (Arguments?.Length > 0 && Arguments[0] != NoServerArgumentName)
                {
                    argument = Arguments[0] ?? string.Empty;
                }

                // For example, "com.obdenix.runtime:Preview?abc,xyz" yields ID "abc". It is stored
                // once and cleaned up at exit.
                if (argument != null && argument.StartsWith("com.obdenix.runtime:Preview?"))
                {
                    var id = argument.Substring("com.obdenix.runtime:Preview?".Length).Split(',')[0];
                    if (id.IsNotNullOrWhiteSpace() && !_previewIDs.Contains(id))
                    {
                        _previewIDs.Add(id);
                    }
                }
            }
            catch {}

            // RuntimePage.Current is used later by the display and exception handlers.
            new RuntimePage().Show();

            // The display-change subscription is made only when the setup config reports running
            // on a box.
            if (SetupConfigHelper.GetRunOnBox())
            {
                SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            }
        }

        /// <summary>
        /// Whether the folder exists says nothing about permissions, so write access is proven by
        /// creating and deleting a probe file. On any failure the error window is shown and false
        /// is returned.
        /// </summary>
        private bool EnsureDataFolderAccessible()
        {
            var path = FolderPaths.ObdenixLocalStatePath;

            try
            {
                Directory.CreateDirectory(path);
                // The GUID in the name keeps the probe from colliding with a leftover probe or a
                // concurrent instance.
                var probeFile = Path.Combine(path, $".accesscheck_{Guid.NewGuid():N}.tmp");
                using (File.Create(probeFile)) { }
                File.Delete(probeFile);
                return true;
            }
            catch (Exception ex)
            {
                ShowDataFolderError(path, ex);
                return false;
            }
        }

        /// <summary>
        /// Shows a simple modal window that stays open until the user
        /// clicks the Close button. The app then shuts down with an
        /// error exit code.
        /// </summary>
        private void ShowDataFolderError(string path, Exception exception)
        {
            try
            {
                // The exception's type and message are included so the cause can be diagnosed
                // without the log, which is not yet initialized.
                var message =
                    "Obdenix cannot access its data folder:" + Environment.NewLine + Environment.NewLine +
                    path + Environment.NewLine + Environment.NewLine +
                    "The folder could not be created, or the current user does not have permission to read and write it." + Environment.NewLine + Environment.NewLine +
                    "Please make sure the folder exists and that this user has full control, then start Obdenix again." + Environment.NewLine + Environment.NewLine +
                    "Details: " + exception.GetType().Name + ": " + exception.Message;

                var messageText = new TextBlock
                {
                    Text = message,
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 560,
                    Foreground = Brushes.Red
                };

                // IsDefault and IsCancel let both Enter and Escape trigger the button.
                var closeButton = new Button
                {
                    Content = "Close",
                    IsDefault = true,
                    IsCancel = true,
                    MinWidth = 96,
                    Padding = new Thickness(12, 4, 12, 4),
                    Margin = new Thickness(0, 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right
                };

                var caption = new TextBlock
                {
                    Text = "Error",
                    FontSize = 18,
                    FontWeight = FontWeights.Bold,
                    Foreground = Brushes.Red,
                    Margin = new Thickness(0, 0, 0, 12)
                };

                var panel = new StackPanel { Margin = new Thickness(24) };
                panel.Children.Add(caption);
                panel.Children.Add(messageText);
                panel.Children.Add(closeButton);

                // Topmost and centered, because no other window of the app exists at this point.
                var window = new Window
                {
                    Title = "Obdenix - data folder not accessible",
                    Content = panel,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ResizeMode = ResizeMode.NoResize,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ShowInTaskbar = true,
                    Topmost = true
                };
                closeButton.Click += (_, _) => window.Close();
                window.Loaded += (_, _) => closeButton.Focus();
                // Shut down the application once the window is closed.
                window.Closed += (_, _) => Shutdown(1);
                // Show returns immediately. The Closed handler ends the app with exit code 1.
                window.Show();
            }
            catch
            {
                // As a last resort, nothing more can be shown.
            }
        }

        private void OnLogChanged(object? sender, Common.Logging.LogEntry e)
        {
            LogRuntimeHelper.AddLogDetails(e);
        }

        private async void SystemEvents_DisplaySettingsChanged(
            object? sender, EventArgs e)
        {
            try
            {
                Log.Info("Screen connected.");
                // Asks the management service to reconfigure displays after any display settings
                // change. Errors are logged rather than propagated out of this async void handler.
                await RuntimePage.Current!.ManagementServiceClient.CallReconfigureDisplays();
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }
    
        protected override void OnExit(ExitEventArgs e)
        {
            // Base exit runs first, then CefSharp is shut down only if it was initialized.
            base.OnExit(e);

            try
            {
                if (CefSharpHelper.IsInitialized)
                {
                    CefSharpHelper.Shutdown();
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc);
            }

            // An instance that handed over skips cleanup, so it does not remove files belonging to
            // the instance that is still running.
            if (!_handedOver)
            {
                CleanTempFolder(_previewIDs);
            }
        }

        /// <summary>
        /// Works in two phases: preview folders by ID, then temp items named like .pbmx packages.
        /// Errors are swallowed at each step, so one locked file does not stop the rest.
        /// </summary>
        private static void CleanTempFolder(List<string> previewIDs)
        {
            try
            {
                // locked / assets cleanup
                var previewsFolder = Path.TrimEndingDirectorySeparator(
                    Path.GetFullPath(
                        Path.Combine(FolderPaths.ObdenixLocalStatePath,
                            "Previews")));
                foreach (var id in previewIDs)
                {
                    try
                    {
                        var directory = Path.GetFullPath(
                            Path.Combine(previewsFolder,
                                id ?? string.Empty));
                        // Containment check. With Previews at C:\S\Previews, the ID "..\Logs"
                        // resolves to C:\S\Logs and is skipped. An empty ID resolves to Previews
                        // itself, which lacks the trailing separator, and is skipped too.
                        if (!directory.StartsWith(
                            previewsFolder + Path.DirectorySeparatorChar,
                            StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        // Deletes the preview folder recursively, then the sibling .db file. If
                        // the folder delete throws, the .db file is left in place.
                        Directory.Delete(directory, true);

                        File.Delete(directory + ".db");
                    }
                    // Ignore errors.
                    catch (Exception exc)
                    {
                        Log.Error(exc);
                    }
                }

                // assets by loaded packages cleanup
                var obdenixPackageTempFolder = System.IO.Path.GetTempPath();

                // Names without extension of each .pbmx in the temp folder; for example,
                // "pkg.pbmx" becomes "pkg".
                HashSet<string> pbmxFiles =
                    Directory.GetFiles(obdenixPackageTempFolder, "*.pbmx")
                        .Select(System.IO.Path.GetFileNameWithoutExtension)
                        .ToHashSet();

                var tempFiles = new List<string>();
                // Collects every temp file whose name without extension matches, including the
                // .pbmx itself; for example, pkg.pbmx and pkg.db.
                foreach (var tempFile in Directory.GetFiles(
                    System.IO.Path.GetTempPath()))
                {
                    try
                    {
                        if (pbmxFiles.Contains(
                            System.IO.Path.GetFileNameWithoutExtension(tempFile)))
                        {
                            tempFiles.Add(tempFile);
                        }
                    }
                    // Ignore all errors.
                    catch { }
                }

                foreach (var tempFile in tempFiles)
                {
                    try
                    {
                        File.Delete(tempFile);
                    }
                    // Ignore all errors.
                    catch { }
                }

                // Folders named like a package, such as %TEMP%\pkg, are deleted recursively.
                foreach (var folder in pbmxFiles)
                {
                    var directory = 
                        System.IO.Path.Combine(obdenixPackageTempFolder, folder);
                    try
                    {
                        if (Directory.Exists(directory))
                        { 
                            Directory.Delete(directory, true);
                        }
                    }
                    // Ignore all errors.
                    catch { }
                }
            }
            // Ignore all errors.
            catch { }
        }

        private void OnDispatcherUnhandledException(
            object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Marking the exception handled keeps the app running. Repeated crashes are then
                // counted per signature.
                e.Handled = true;

                Log.Critical(e.Exception, "Unhandled exception occurred.");

                var obdenixID = RuntimePage.Current.ViewerEngine.ObdenixID;
                if (obdenixID != null)
                { 
                    // A new ID starts a fresh history, so crashes from an earlier ID do not count.
                    if (_obdenixID != obdenixID || _exceptionTimestampMap == null)
                    {
                        _obdenixID = obdenixID;
                        _exceptionTimestampMap = new Dictionary<int, List<DateTime>>();
                    }

                    var timestamp = DateTime.Now;
                    // The signature combines type, inner messages and stack trace. Only its hash
                    // is kept, so different signatures can share a key.
                    var hashCode = 
                        $"{e.Exception.GetType().FullName}/{e.Exception.GetInnerMessagesAsString()}/{e.Exception.StackTrace}"
                            .GetHashCode();

                    if (!_exceptionTimestampMap.TryGetValue(
                        hashCode, out var timestamps))
                    {
                        _exceptionTimestampMap.Add(
                            hashCode, timestamps = new List<DateTime>());
                    }

                    timestamps.Add(timestamp);

                    var timestampsCount = timestamps.Count;
                    if (timestampsCount > 0)
                    {
                        // Timestamps are appended in order, so old ones sit at the front. Example:
                        // with [0s, 10s, 70s] at 70s, 0s is dropped (70 ≥ 60) and 10s is dropped
                        // (60 ≥ 60), leaving [70s].
                        do
                        {
                            var timespan = timestamp - timestamps[0];
                            if (timespan.TotalSeconds >= 60)
                                timestamps.RemoveAt(0);
                            else
                                break;
                        }
                        while (timestamps.Count > 0);
                    }

                    // Five crashes with the same signature inside 60 seconds trigger the restart;
                    // for example, crashes at 0, 5, 12, 30 and 50s. Removing the entry first
                    // restarts counting from zero.
                    if (timestamps.Count >= 5)
                    {
                        if ((timestamp - timestamps[0]).TotalSeconds < 60)
                        {
                            _exceptionTimestampMap.Remove(hashCode);

                            RuntimePage.Current.ShowCriticalErrorAndRestartDeviceAsync(e.Exception);
                        }
                    }
                }
                else
                {
                    // With no obdenix ID, the crash history is thrown away so old counts do not
                    // carry over to the next ID.
                    _exceptionTimestampMap?.Clear();
                    _exceptionTimestampMap = null;
                }
            }
            // no handling of errors in error handling method required
            catch
            {
            }
        }
        

        /// <summary>
        /// Looks for any other process with the same name. If one exists, it forwards an existing
        /// package file (when the target has a main window), maximizes and foregrounds that window,
        /// marks the handover and exits with code 1.
        /// </summary>
        private void CloseIfAlreadyRunning(string[] args)
        {
            var current = Process.GetCurrentProcess();

            var process = Process
                .GetProcessesByName(current.ProcessName)
                .Where(p => p.Id != current.Id)
                .FirstOrDefault();
            if (process != null)
            {
                var packageFile = args?.Length > 0 &&
                    args[0] != NoServerArgumentName &&
                    File.Exists(args[0]) ? args[0] : null;

                if (packageFile != null && process.MainWindowHandle != IntPtr.Zero)
                {
                    SendOpenPackageMessage(process.MainWindowHandle, packageFile);
                }

                // This runs even when no package was sent, so starting the app again just brings
                // the existing window forward.
                ShowWindow(process.MainWindowHandle, SW_MAXIMIZE);
                SetForegroundWindow(process.MainWindowHandle);
                
                _handedOver = true;
                Shutdown(1);
            }
        }

        /// <summary>
        /// SendMessage blocks until the target has processed the message, so the buffer is freed
        /// only after the receiver has read it.
        /// </summary>
        private static void SendOpenPackageMessage(nint windowHandle, string packageFile)
        {
            var stringPointer = nint.Zero;

            try
            {
                // The path is resolved against this process's current directory before sending.
                // The UTF-16 bytes carry no terminator; cbData gives the length, so "C:\a.pbmx" (9
                // chars) gives 18 bytes.
                var byteData = Encoding.Unicode
                    .GetBytes(Path.GetFullPath(packageFile));
                stringPointer = Marshal.AllocHGlobal(byteData.Length);
                Marshal.Copy(byteData, 0, stringPointer, byteData.Length);

                var data = new CopyDataStruct
                {
                    dwData = OpenPackageMessageSignature,
                    cbData = byteData.Length,
                    lpData = stringPointer
                };
                SendMessage(windowHandle, WM_COPYDATA, IntPtr.Zero, ref data);
            }
            catch { } // do not handle errors
            finally
            {
                if (stringPointer != IntPtr.Zero)
                    Marshal.FreeHGlobal(stringPointer);
            }
        }
    }
}
