using System.Drawing.Printing;
using System.Windows;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.Helpers;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// The script global "Runtime": the running package's identity and screen state, and the
    /// runtime's screen navigation, notification, window, sound, time server and printer calls.
    /// The Designer's preview offers the same members with sample values.
    /// </summary>
    internal class RuntimeElementUserData : ComplexElementUserData<RuntimeElement>
    {
        public RuntimeElementUserData(RuntimeElement value) : base(value)
        {
        }

        private static ViewerEngine Engine => RuntimePage.Current?.ViewerEngine;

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

        #region Time and printers

        /// <summary>Whether the configured time server answers.</summary>
        [MoonSharpVisible(true)]
        public static bool CheckTimeserver() => TimeServerHelper.CheckTimeserverAsync().GetAwaiter().GetResult();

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

        #endregion
    }
}
