using System.Diagnostics;
using System.Drawing.Printing;
using System.Windows;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Serialization.Json;
using Obdenix.Runtime.Helpers;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// The script global "Runtime": the running package's identity and screen state, and the
    /// runtime's screen navigation, notification, dialog, window, sound, Wi-Fi, time server and
    /// printer calls. The Designer's preview offers the same members with sample values.
    /// </summary>
    internal class RuntimeElementUserData : ComplexElementUserData<RuntimeElement>
    {
        public RuntimeElementUserData(RuntimeElement value) : base(value)
        {
        }

        private static ViewerEngine Engine => RuntimePage.Current?.ViewerEngine;

        private static ManagementServiceClient ManagementService => RuntimePage.Current?.ManagementServiceClient;

        [MoonSharpVisible(true)]
        public string ObdenixID => Value.ObdenixID;

        [MoonSharpVisible(true)]
        public string FileName => Value.FileName;

        [MoonSharpVisible(true)]
        public static DateTime CurrentTime => DateTime.Now;

        [MoonSharpVisible(true)]
        public static DateTime CurrentUtcTime => DateTime.UtcNow;

        [MoonSharpVisible(true)]
        public int CurrentScreenIndex => Value.CurrentScreenIndex;

        [MoonSharpVisible(true)]
        public string CurrentScreenName => Value.CurrentScreenName;

        [MoonSharpVisible(true)]
        public int ScreenCount => Value.ScreenCount;

        [MoonSharpVisible(true)]
        public int CurrentScreenRunCount => Value.CurrentScreenRunCount;

        [MoonSharpVisible(true)]
        public TimeSpan CurrentScreenDuration => Value.CurrentScreenDuration;

        [MoonSharpVisible(true)]
        public RuntimeElement.NetworkElement Network => Value.NetworkData;

        [MoonSharpVisible(true)]
        public PropertyCollectionPassThroughUserData Properties => new PropertyCollectionPassThroughUserData(Value.Properties);

        [MoonSharpVisible(true)]
        public string LastErrorMessage => Value.LastErrorMessage;

        [MoonSharpVisible(true)]
        public bool ErrorHandlingActivated => Value.ErrorHandlingActivated;

        [MoonSharpVisible(true)]
        public void ResetLastErrorMessage(ScriptExecutionContext executionContext) => Value.LastErrorMessage = string.Empty;

        #region Screens

        [MoonSharpVisible(true)]
        public static void ShowNextScreen() => Engine?.ShowNextScreen();

        [MoonSharpVisible(true)]
        public static void ShowNextScreen(int index) => Engine?.ShowNextScreen(index);

        [MoonSharpVisible(true)]
        public static void ShowNextScreen(string title) => Engine?.ShowNextScreen(title);

        [MoonSharpVisible(true)]
        public static void ShowScreen(string screen) => Engine?.ShowNextScreen(screen);

        [MoonSharpVisible(true)]
        public static void ShowPreviousScreen() => Engine?.ShowPreviousScreen();

        [MoonSharpVisible(true)]
        public static void ShowLastShownScreen() => Engine?.ShowLastShownSScreen();

        [MoonSharpVisible(true)]
        public static void ShowWaitingUI() => Engine?.ShowWaitingUI();

        [MoonSharpVisible(true)]
        public static void StopWaitingUI() => Engine?.StopWaitingUI();

        #endregion

        #region Notifications and dialogs

        [MoonSharpVisible(true)]
        public void ShowNotification(string message) => ShowNotification(message, NotifierOptions.ForMessages());

        [MoonSharpVisible(true)]
        public void ShowNotification(string message, double closeAfterMilliseconds)
        {
            var options = NotifierOptions.ForMessages();
            options.CloseAfterMilliseconds = closeAfterMilliseconds;
            ShowNotification(message, options);
        }

        [MoonSharpVisible(true)]
        public void ShowNotification(string message, NotifierOptions options) =>
            DispatcherHelper.Run(() => Engine?.ShowTNotifiyUI(message, options));

        [MoonSharpVisible(true)]
        public void HideNotification() => DispatcherHelper.Run(() => Engine?.HideTNotifiyUI());

        [MoonSharpVisible(true)]
        public static void PlaySound(string sound) => SoundHelper.PlaySound(sound);

        /// <summary>Plays an audio file of the package's resources (or a URL) to its end.</summary>
        [MoonSharpVisible(true)]
        public void PlayAudio(string filepath) => PlayAudio(filepath, 0);

        /// <summary>Plays an audio file of the package's resources (or a URL), stopping it after the given seconds.</summary>
        [MoonSharpVisible(true)]
        public void PlayAudio(string filepath, double seconds) =>
            SoundHelper.PlayAudio(new Uri(UriSchemeHelper.ConvertPbmxDataSchemeToLocalFolderInUriStyle(
                UriSchemeHelper.CreatePbmxDataSchemeUri(filepath)?.ToString(), Value.ObdenixID)), seconds);

        [MoonSharpVisible(true)]
        public void ShowDialog(string title, string content) => ShowDialog(title, content, "OK", "Cancel", null, null);

        [MoonSharpVisible(true)]
        public void ShowDialog(string title, string content, Closure closure) => ShowDialog(title, content, "OK", "Cancel", closure, null);

        [MoonSharpVisible(true)]
        public void ShowDialog(string title, string content, string button1, string button2, Closure closure1, Closure closure2) =>
            ShowDialog(title, content, button1, button2, null, closure1, closure2, null);

        /// <summary>
        /// The runtime's message dialog with up to three buttons; a button runs its function and closes
        /// the dialog, one without a function only closes it, and one without text is left out.
        /// </summary>
        [MoonSharpVisible(true)]
        public void ShowDialog(string title, string content, string button1, string button2, string button3,
            Closure closure1, Closure closure2, Closure closure3) => DispatcherHelper.Run(() =>
        {
            var dialog = new MessageDialog
            {
                Owner = RuntimePage.Current,
                Title = title ?? "Obdenix",
                Content = content ?? string.Empty,
            };

            foreach (var (text, closure) in new[] { (button1, closure1), (button2, closure2), (button3, closure3) })
            {
                if (text.IsNotNullOrEmpty() && !dialog.ButtonDefinitions.ContainsKey(text))
                    dialog.ButtonDefinitions.Add(text, closure == null ? null : new ClosureCommand(closure));
            }

            dialog.ShowDialog();
        });

        [MoonSharpVisible(true)]
        public void ShowMessageBox(string title, string content) => ShowDialog(title, content, "OK", null, null, null);

        [MoonSharpVisible(true)]
        public void ShowMessageBox(string title, string content, Closure closure) => ShowDialog(title, content, "OK", null, closure, null);

        /// <summary>Opens the page in the box's default browser.</summary>
        [MoonSharpVisible(true)]
        public static void OpenUrl(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

        #endregion

        #region Window

        [MoonSharpVisible(true)]
        public static void BringToFront() => DispatcherHelper.Run(() =>
        {
            var page = RuntimePage.Current;
            if (page.WindowState == WindowState.Minimized)
                page.WindowState = WindowState.Normal;
            page.Activate();
            page.Topmost = true;
            page.Topmost = false;
        });

        [MoonSharpVisible(true)]
        public static void SwitchToWindow() => DispatcherHelper.Run(() => RuntimePage.Current.ExitFullScreenMode());

        [MoonSharpVisible(true)]
        public static void SwitchToFullscreen() => DispatcherHelper.Run(() => RuntimePage.Current.TryEnterFullScreenMode());

        [MoonSharpVisible(true)]
        public static void Minimize() => DispatcherHelper.Run(() => RuntimePage.Current.WindowState = WindowState.Minimized);

        #endregion

        #region Wi-Fi

        [MoonSharpVisible(true)]
        public static bool IsWifiAdapterAvailable()
        {
            try
            {
                return WifiHelper.GetWifiAdapterAsync().GetAwaiter().GetResult() != null;
            }
            catch
            {
                // No access to Wi-Fi or no WLAN interface.
                return false;
            }
        }

        /// <summary>The networks the management service finds: SSID, Signal, Security, Encryption, KHz, Connected.</summary>
        [MoonSharpVisible(true)]
        public static Table GetWifiNetworks(ScriptExecutionContext executionContext)
        {
            var json = ManagementService?.CallGetWlanNetworksAsync().GetAwaiter().GetResult();
            return json.IsNullOrWhiteSpace()
                ? new Table(executionContext.GetScript())
                : JsonTableConverter.ParseString(json, executionContext.GetScript()).Table.Get("AvailableNetworks").Table;
        }

        [MoonSharpVisible(true)]
        public static void ConnectDefaultWifi(string ssid, string password, bool isHidden) =>
            ManagementService?.CallDefaultWlanConnectAsync(ssid, password, isHidden).GetAwaiter().GetResult();

        [MoonSharpVisible(true)]
        public static void ConnectEnterpriseWifi(string ssid, string domain, string user, string password, bool isHidden) =>
            ManagementService?.CallEnterpriseWlanConnectAsync(ssid, domain, user, password, isHidden).GetAwaiter().GetResult();

        [MoonSharpVisible(true)]
        public static void DisconnectWifi() => ManagementService?.CallWlanDisconnectAsync().GetAwaiter().GetResult();

        #endregion

        #region Time and printers

        /// <summary>The box's date and time after its time server sync, as "yyyy-MM-dd HH:mm:ss".</summary>
        [MoonSharpVisible(true)]
        public static string CheckTimeserver() => ManagementService?.CallCheckTimeAsync().GetAwaiter().GetResult();

        /// <summary>The time server settings: Timeserver, Timezone, State (whether it answers) and LocalTime.</summary>
        [MoonSharpVisible(true)]
        public static DynValue ReadTimeserver(ScriptExecutionContext executionContext)
        {
            var json = ManagementService?.CallGetTimeServerStatusAsync().GetAwaiter().GetResult();
            return json.IsNullOrWhiteSpace()
                ? DynValue.Nil
                : JsonTableConverter.ParseString(json, executionContext.GetScript());
        }

        [MoonSharpVisible(true)]
        public static void SetTimeserver(string url, string timezoneId = null) =>
            ManagementService?.CallSetTimeServerAsync(url, timezoneId).GetAwaiter().GetResult();

        [MoonSharpVisible(true)]
        public static string[] GetTimezones() => TimeZoneInfo.GetSystemTimeZones().Select(tz => tz.Id).ToArray();

        [MoonSharpVisible(true)]
        public static Table GetPrinters(ScriptExecutionContext executionContext)
        {
            var result = new Table(executionContext.GetScript());
            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                result.Append(DynValue.NewString(printer));
            }
            return result;
        }

        [MoonSharpVisible(true)]
        public string GetDefaultPrinter() => new PrinterSettings().PrinterName;

        [MoonSharpVisible(true)]
        public PrintObjectUserData CreatePrintObject() => new PrintObjectUserData(GetDefaultPrinter());

        [MoonSharpVisible(true)]
        public void PrintScreenshot() => DispatcherHelper.Run(() => PrinterHelper.Print(new ScreenshotManager().CreatePngScreenshot()));

        /// <summary>
        /// Prints a document resource in one call, as a print object does: print(resource, values,
        /// landscape, printer); all optional, the printer defaulting to the default printer.
        /// </summary>
        [MoonSharpVisible(true)]
        public void Print(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count > 4)
                throw new ScriptRuntimeException("Wrong number of arguments to [print].");

            var printObject = new PrintObjectUserData(args.Count > 3 ? args.AsType(3, "print", DataType.String, false).String : GetDefaultPrinter());
            if (args.Count > 0)
                printObject.LoadDocumentXmlFromResource(args.AsType(0, "print", DataType.String, false).String);
            if (args.Count > 1)
                printObject.Update(args.AsType(1, "print", DataType.Table, false).Table);
            if (args.Count > 2)
                printObject.Landscape = args.AsType(2, "print", DataType.Boolean, false).Boolean;
            printObject.Print();
        }

        #endregion
    }
}
