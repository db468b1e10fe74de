using System;
using System.Linq;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Serialization.Json;
using Obdenix.Designer.Scripting.Mocks;

namespace Obdenix.Designer.Scripting;

/// <summary>
/// Runtime object offered to scripts. It exposes fixed environment and screen values, a network
/// sub-object, a shared empty property collection, and a set of UI, audio, time and print calls,
/// most of which have empty bodies. The static values are set once when the type is initialized.
/// Print checks its argument count and argument types, then discards the values.
/// </summary>
internal class RuntimeElementUserData : DynamicUserData
{
    public RuntimeElementUserData() : base(null)
    {
    }

    [MoonSharpVisible(true)]
    public static string ObdenixID { get; } = string.Empty;

    [MoonSharpVisible(true)]
    public static string FileName { get; } = string.Empty;

    /// <summary>
    /// DateTime.Now and DateTime.UtcNow are read once, by the static initializer, so these two
    /// values never advance afterwards.
    /// </summary>
    [MoonSharpVisible(true)]
    public static DateTime CurrentTime { get; } = DateTime.Now;

    [MoonSharpVisible(true)]
    public static DateTime CurrentUtcTime { get; } = DateTime.UtcNow;

    [MoonSharpVisible(true)]
    public static int CurrentScreenIndex { get; } = 0;

    [MoonSharpVisible(true)]
    public static string CurrentScreenName { get; } = string.Empty;

    [MoonSharpVisible(true)]
    public static int ScreenCount { get; } = 0;

    [MoonSharpVisible(true)]
    public static int CurrentScreenRunCount { get; } = 1;

    [MoonSharpVisible(true)]
    public static TimeSpan CurrentScreenDuration { get; } = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Each runtime instance gets its own network object, whose host values are static and
    /// therefore shared.
    /// </summary>
    [MoonSharpVisible(true)]
    public NetworkElementUserData Network { get; } = new();

    /// <summary>
    /// The static field means every runtime instance returns the same collection from Properties.
    /// </summary>
    private static readonly PropertyCollectionPassThroughUserData _propertyUserData = new();
    private static readonly PropertyCollectionPassThroughUserData _packagePropertyUserData = new();

    [MoonSharpVisible(true)]
    public PropertyCollectionPassThroughUserData Properties => _propertyUserData;


    public class NetworkElementUserData
    {
        [MoonSharpVisible(true)]
        public DynValue Networks => new();

        [MoonSharpVisible(true)]
        public static bool IsWifiAdapterAvailable()
        {
            return true;
        }

        [MoonSharpVisible(true)]
        public static async void ConnectDefaultWifi(string ssid, string password, bool isHidden)
        {
        }

        [MoonSharpVisible(true)]
        public static async void ConnectEnterpriseWifi(string ssid, string domain, string user, string password,
            bool isHidden)
        {
        }

        [MoonSharpVisible(true)]
        public static async void DisconnectWifi()
        {
        }

        /// <summary>
        /// The machine name is read once, when the nested type is initialized.
        /// </summary>
        [MoonSharpVisible(true)]
        public static string HostName { get; } = Environment.MachineName ?? string.Empty;

        [MoonSharpVisible(true)]
        public static string HostIpAddress { get; } = "192.168.0.18";

        [MoonSharpVisible(true)]
        public static string HostIpAddressLan { get; } = "192.168.0.18";

        [MoonSharpVisible(true)]
        public static string HostIpAddressWifi { get; } = "192.168.0.23";

        [MoonSharpVisible(true)]
        public static string HostMacAddressLan { get; } = "00:1A:2B:3C:4D:5E";

        [MoonSharpVisible(true)]
        public static string HostMacAddressWiFi { get; } = "B8:27:EB:1F:9A:7C";
    }

    /// <summary>
    /// MoonSharp supplies the ScriptExecutionContext itself, so a script calls this method with no
    /// arguments. It gets back a new empty table bound to the calling script.
    /// </summary>
    [MoonSharpVisible(true)]
    public static Table GetWifiNetworks(ScriptExecutionContext executionContext)
    {
        var result = new Table(executionContext.GetScript());
        return result;
    }

    [MoonSharpVisible(true)]
    public static async void ConnectDefaultWifi(string ssid, string password, bool isHidden)
    {
    }

    [MoonSharpVisible(true)]
    public static async void ConnectEnterpriseWifi(string ssid, string domain, string user, string password,
        bool isHidden)
    {
    }

    [MoonSharpVisible(true)]
    public static async void DisconnectWifi()
    {
    }

    /// <summary>
    /// The three overloads take one, two or three buttons with matching closures. MoonSharp picks
    /// one by the arguments given, and none of them invokes a closure.
    /// </summary>
    [MoonSharpVisible(true)]
    public void ShowDialog(string title, string content, Closure closure)
    {
    }

    [MoonSharpVisible(true)]
    public void ShowDialog(string title, string content, string button1, string button2, Closure closure1,
        Closure closure2)
    {
    }

    [MoonSharpVisible(true)]
    public void ShowDialog(string title, string content, string button1, string button2, string button3,
        Closure closure1, Closure closure2, Closure closure3)
    {
    }

    [MoonSharpVisible(true)]
    public static void BringToFront()
    {
    }

    [MoonSharpVisible(true)]
    public static void SwitchToWindow()
    {
    }

    [MoonSharpVisible(true)]
    public static void SwitchToFullscreen()
    {
    }

    [MoonSharpVisible(true)]
    public static void Minimize()
    {
    }

    [MoonSharpVisible(true)]
    public static void ShowWaitingUI()
    {
    }

    [MoonSharpVisible(true)]
    public static void StopWaitingUI()
    {
    }

    [MoonSharpVisible(true)]
    public static void ShowNextScreen()
    {
    }

    [MoonSharpVisible(true)]
    public static void ShowScreen(string screen)
    {
    }

    [MoonSharpVisible(true)]
    public static void ShowLastShownScreen()
    {
    }

    [MoonSharpVisible(true)]
    public static void ShowNextScreen(int index)
    {
    }

    [MoonSharpVisible(true)]
    public static void ShowNextScreen(string title)
    {
    }

    [MoonSharpVisible(true)]
    public void ShowNotification(string message)
    {
    }

    [MoonSharpVisible(true)]
    public void ShowNotification(string message, double closeAfterMilliseconds)
    {
    }

    [MoonSharpVisible(true)]
    public void ShowNotification(string message, NotifierOptionsMock options)
    {
    }

    [MoonSharpVisible(true)]
    public void HideNotification()
    {
    }

    [MoonSharpVisible(true)]
    public void PlayAudio(string filepath)
    {
    }

    [MoonSharpVisible(true)]
    public void PlayAudio(string filepath, int seconds)
    {
    }

    [MoonSharpVisible(true)]
    public static void PlaySound(string sound)
    {
    }

    /// <summary>
    /// Returns a date-time format pattern, not a time.
    /// </summary>
    [MoonSharpVisible(true)]
    public static string CheckTimeserver()
    {
        return "yyyy-MM-dd HH:mm:ss";
    }

    /// <summary>
    /// Parses the JSON literal again on every call, so each caller gets a fresh table with the keys
    /// Timeserver, Timezone and State.
    /// </summary>
    [MoonSharpVisible(true)]
    public static DynValue ReadTimeserver()
    {
        var timeServerTable =
            JsonTableConverter.ParseString(
                "{ 'Timeserver': 'time.windows.com', 'Timezone': 'W. Europe Standard Time', 'State': true}", null).Table;
        return DynValue.NewTable(timeServerTable);
    }

    [MoonSharpVisible(true)]
    public static void SetTimeserver(string url, string timezoneId = null)
    {
    }

    /// <summary>
    /// Lists the Id of every time zone known to the host system, so the result depends on the
    /// machine the script runs on.
    /// </summary>
    [MoonSharpVisible(true)]
    public static string[] GetTimezones()
    {
        return TimeZoneInfo.GetSystemTimeZones().Select(tz => tz.Id).ToArray();
    }

    [MoonSharpVisible(true)]
    public static Table GetPrinters(ScriptExecutionContext executionContext)
    {
        var result = new Table(executionContext.GetScript());
        return result;
    }

    [MoonSharpVisible(true)] public string GetDefaultPrinter() => "Printer1";

    [MoonSharpVisible(true)]
    public PrintObjectUserData CreatePrintObject()
    {
        // The object is created with the same fixed name that GetDefaultPrinter returns.
        return new PrintObjectUserData(GetDefaultPrinter());
    }

    [MoonSharpVisible(true)]
    public void PrintScreenshot()
    {
    }

    /// <summary>
    /// MoonSharp injects the context and the raw arguments, so scripts may pass zero to four
    /// values. Each value that is present must have the expected type: a string, then a table, a
    /// boolean and a string. AsType throws a ScriptRuntimeException on a wrong type or a nil. The
    /// checked values are not used afterwards.
    /// </summary>
    [MoonSharpVisible(true)]
    public void Print(ScriptExecutionContext executionContext, CallbackArguments args)
    {
        // The lower bound always holds, so only more than four arguments is rejected; a call with
        // five arguments reaches the throw below.
        if ((args.Count >= 0) && (args.Count <= 4))
        {
            if ((args.Count > 0))
            {
                string value1 = args.AsType(0, "print", DataType.String, false).String;
            }

            if ((args.Count > 1))
            {
                Table value = args.AsType(1, "print", DataType.Table, false).Table;
            }

            if ((args.Count > 2))
            {
                bool value1 = args.AsType(2, "print", DataType.Boolean, false).Boolean;
            }

            if ((args.Count > 3))
            {
                string value1 = args.AsType(3, "print", DataType.String, false).String;
            }
        }
        else
        {
            throw new ScriptRuntimeException("Wrong number of arguments to [print].");
        }
    }


    /// <summary>
    /// The error members form a fixed state: resetting does nothing, the message is always empty,
    /// and error handling reports false.
    /// </summary>
    [MoonSharpVisible(true)]
    public void ResetLastErrorMessage(ScriptExecutionContext executionContext)
    {
    }

    [MoonSharpVisible(true)]
    public string LastErrorMessage => string.Empty;

    [MoonSharpVisible(true)]
    public bool ErrorHandlingActivated => false;
}
