/*
 * Exposes a runtime object to MoonSharp Lua scripts, backed by a shared ScreenStateStore. Screen
 * navigation, sounds, notifications, dialogs and screenshots become requests on that store rather
 * than direct actions. Host name and address queries go to a network helper, and properties are
 * read from WebRuntimeProperties.Values. Most machine-level actions, such as Wi-Fi, printing,
 * window control and time servers, only report themselves through the box-only reporter and return
 * empty values. The helper classes below are the objects handed out for network data, the property
 * collection and print objects.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Logging;
using Obdenix.ExtensionKit;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime.Web.Core;

internal sealed class WebRuntimeUserData : DynamicUserData<ScreenStateStore>
{
    /// <summary>
    /// One network helper per instance; the Host* properties read through it, and TryIndexUnknown
    /// hands this same object out for 'network' and 'networkdata'.
    /// </summary>
    private readonly WebRuntimeNetworkUserData _network = new();
    private readonly WebPropertyCollectionUserData _properties = new();
    private readonly WebBoxOnlyMembers _boxOnly = new();
    /// <summary>
    /// Set by the first OpenUrl call, so the warning is logged once per instance rather than on
    /// every call.
    /// </summary>
    private bool _reportedOpenUrl;

    public WebRuntimeUserData(ScreenStateStore screenState) : base(screenState)
    {
    }

    [MoonSharpVisible(true)]
    public string ObdenixID => RuntimeApplication.Current.ProjectID ?? string.Empty;

    [MoonSharpVisible(true)]
    public string FileName => RuntimeApplication.Current.ProjectID ?? string.Empty;

    [MoonSharpVisible(true)]
    public DateTime CurrentTime => DateTime.Now;

    [MoonSharpVisible(true)]
    public DateTime CurrentUtcTime => DateTime.UtcNow;

    [MoonSharpVisible(true)]
    public int CurrentScreenIndex
    {
        get
        {
            var activeTitle = Value.ActiveScreenTitle;
            if (activeTitle is null)
            {
                return Value.Screens.Count > 0 ? 0 : -1;
            }

            for (var i = 0; i < Value.Screens.Count; i++)
            {
                if (Value.Screens[i].Title.Equals(activeTitle, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }
    }

    [MoonSharpVisible(true)]
    public string CurrentScreenName
    {
        get
        {
            var activeTitle = Value.ActiveScreenTitle;
            if (activeTitle is null)
            {
                return Value.Screens.Count > 0 ? Value.Screens[0].Title : string.Empty;
            }

            return activeTitle;
        }
    }

    [MoonSharpVisible(true)]
    public TimeSpan CurrentScreenDuration => Value.CurrentScreenDuration;

    [MoonSharpVisible(true)]
    public int CurrentScreenRunCount => Value.CurrentScreenRunCount;

    [MoonSharpVisible(true)]
    public int ScreenCount => Value.Screens.Count;

    [MoonSharpVisible(true)]
    public string HostName => _network.HostName;

    [MoonSharpVisible(true)]
    public string HostIpAddress => _network.HostIpAddress;

    [MoonSharpVisible(true)]
    public string HostIpAddressLan => _network.HostIpAddressLan;

    [MoonSharpVisible(true)]
    public string HostIpAddressWlan => _network.HostIpAddressWifi;

    [MoonSharpVisible(true)]
    public string HostMacAddressLan => _network.HostMacAddressLan;

    [MoonSharpVisible(true)]
    public string HostMacAddressWiFi => _network.HostMacAddressWiFi;

    [MoonSharpVisible(true)]
    public void PrintScreenshot()
    {
        // Asks the store to print the active screen; the title passed is null when no screen is
        // active.
        Value.RequestPrint("screen", Value.ActiveScreenTitle, null);
    }

    [MoonSharpVisible(true)]
    public void ShowScreen(int index)
    {
        // An index that GetScreen cannot resolve is ignored without any error.
        if (Value.GetScreen(index) is { } screen)
        {
            Value.ActivateScreen(screen);
        }
    }

    /// <summary>
    /// Same as the index overload but matched by title; an unmatched title does nothing.
    /// </summary>
    [MoonSharpVisible(true)]
    public void ShowScreen(string title)
    {
        if (Value.GetScreen(title) is { } screen)
        {
            Value.ActivateScreen(screen);
        }
    }

    [MoonSharpVisible(true)]
    public void ShowNextScreen()
    {
        var count = Value.Screens.Count;
        // Guards the modulo below against division by zero.
        if (count == 0)
        {
            return;
        }

        for (var offset = 1; offset <= count; offset++)
        {
            var candidate = Value.Screens[(CurrentScreenIndex + offset) % count];
            if (candidate.IsEnabled)
            {
                Value.ActivateScreen(candidate);
                return;
            }
        }
    }

    /// <summary>
    /// Has the same effect as ShowScreen(index); no search for the next enabled screen takes place.
    /// </summary>
    [MoonSharpVisible(true)]
    public void ShowNextScreen(int index)
    {
        ShowScreen(index);
    }

    [MoonSharpVisible(true)]
    public void ShowNextScreen(string title)
    {
        ShowScreen(title);
    }

    /// <summary>
    /// Steps back one screen with wraparound: index 0, or -1 when nothing matches, goes to count-1.
    /// Unlike ShowNextScreen, it does not skip disabled screens.
    /// </summary>
    [MoonSharpVisible(true)]
    public void ShowPreviousScreen()
    {
        var count = Value.Screens.Count;
        if (count == 0)
        {
            return;
        }

        var current = CurrentScreenIndex;
        ShowScreen(current > 0 ? current - 1 : count - 1);
    }

    [MoonSharpVisible(true)]
    public void ShowLastShownScreen()
    {
        // If the popped title no longer names a screen, nothing is activated.
        if (Value.PopLastShownScreenTitle() is { } title &&
            Value.GetScreen(title) is { } screen)
        {
            Value.ActivateScreen(screen);
        }
    }

    [MoonSharpVisible(true)]
    public void PlaySound(string? sound)
    {
        // A null or empty sound name falls back to 'buzzer'.
        Value.RequestSound("sound", string.IsNullOrEmpty(sound) ? "buzzer" : sound);
    }

    [MoonSharpVisible(true)]
    public void PlayAudio(string filepath)
    {
        Value.RequestSound("audio", filepath);
    }

    [MoonSharpVisible(true)]
    public void PlayAudio(string filepath, double seconds)
    {
        Value.RequestSound("audio", filepath);
    }

    [MoonSharpVisible(true)]
    public void ShowNotification(string message)
    {
        // The default close delay is 5000 ms.
        ShowNotification(message, 5000);
    }

    [MoonSharpVisible(true)]
    public void ShowNotification(string message, double closeAfterMilliseconds)
    {
        ShowNotification(message, new WebNotifierOptions
        {
            CloseAfterMilliseconds = closeAfterMilliseconds,
        });
    }

    [MoonSharpVisible(true)]
    public void ShowNotification(string message, WebNotifierOptions? options)
    {
        // Null options become a default WebNotifierOptions, and a null message is sent as empty
        // text.
        options ??= new WebNotifierOptions();
        Value.RequestNotification(new NotificationRequest(
            message ?? string.Empty,
            options.CloseAfterMilliseconds,
            options.PanelBackground,
            options.TextForeground,
            options.TextFontName,
            options.TextFontSize,
            options.TextAlignment));
    }

    [MoonSharpVisible(true)]
    public void HideNotification()
    {
        Value.RequestHideNotification();
    }

    [MoonSharpVisible(true)]
    public void ShowDialog(string title, string content)
    {
        // The default buttons are 'OK' and 'Cancel', neither with a callback.
        ShowDialog(title, content, "OK", "Cancel", null, null);
    }

    [MoonSharpVisible(true)]
    public void ShowDialog(string title, string content, Closure? closure)
    {
        ShowDialog(title, content, "OK", "Cancel", closure, null);
    }

    [MoonSharpVisible(true)]
    public void ShowDialog(string title, string content, string? button1, string? button2, Closure? closure1, Closure? closure2)
    {
        // Pairs each button text with its callback; RequestDialog drops any pair whose text is
        // empty.
        RequestDialog(title, content, new[]
        {
            (button1, closure1),
            (button2, closure2),
        });
    }

    [MoonSharpVisible(true)]
    public void ShowDialog(string title, string content, string? button1, string? button2, string? button3, Closure? closure1, Closure? closure2, Closure? closure3)
    {
        RequestDialog(title, content, new[]
        {
            (button1, closure1),
            (button2, closure2),
            (button3, closure3),
        });
    }

    /// <summary>
    /// Builds two parallel lists so that closures[i] belongs to buttonTexts[i]. Skipping an empty
    /// text also skips its closure, which keeps the lists aligned. Example: texts 'Yes', '' and
    /// 'No' with f1, f2 and f3 give buttons ['Yes', 'No'] and closures [f1, f3].
    /// </summary>
    private void RequestDialog(string title, string content, IEnumerable<(string? Text, Closure? Closure)> buttons)
    {
        var buttonTexts = new List<string>();
        var closures = new List<Closure?>();
        foreach (var button in buttons)
        {
            if (string.IsNullOrEmpty(button.Text))
            {
                continue;
            }

            buttonTexts.Add(button.Text);
            closures.Add(button.Closure);
        }

        // A null title becomes "Obdenix". If every button text was empty, the dialog is requested
        // with no buttons.
        Value.RequestDialog(title ?? "Obdenix", content ?? string.Empty, buttonTexts, closures);
    }

    [MoonSharpVisible(true)]
    public string LastErrorMessage => string.Empty;

    [MoonSharpVisible(true)]
    public bool ErrorHandlingActivated => false;

    /// <summary>
    /// Creates a new wrapper on each read, but every wrapper shares the single _properties object.
    /// </summary>
    [MoonSharpVisible(true)]
    public DynValue Properties => UserData.Create(_properties);

    [MoonSharpVisible(true)]
    public void ShowMessageBox(string title, string content)
    {
        // A single 'OK' button with no callback; the casts give the tuple the element types
        // RequestDialog expects.
        RequestDialog(title, content, new[]
        {
            ("OK" as string, (Closure?)null),
        });
    }

    [MoonSharpVisible(true)]
    public void ShowMessageBox(string title, string content, Closure closure)
    {
        RequestDialog(title, content, new[]
        {
            ("OK" as string, closure),
        });
    }

    [MoonSharpVisible(true)]
    public void OpenUrl(string url)
    {
        // Only the first call logs, and the URLs of later calls are not reported.
        if (_reportedOpenUrl)
        {
            return;
        }

        _reportedOpenUrl = true;
        Log.Warning($"runtime.openurl does not open anything yet. The page was '{url}'.");
    }

    [MoonSharpVisible(true)]
    public string[] GetTimezones()
    {
        // Returns the IDs of the time zones known to the host system, in the order TimeZoneInfo
        // lists them.
        return TimeZoneInfo.GetSystemTimeZones()
            .Select(zone => zone.Id)
            .ToArray();
    }

    [MoonSharpVisible(true)]
    public void ResetLastErrorMessage()
    {
    }

    // These members stay tolerant for existing scripts,
    // while the box-only actions below report themselves instead of pretending to work.
    [MoonSharpVisible(true)]
    public void RefreshNetworkData()
    {
    }

    /// <summary>
    /// Returns false without going through the box-only reporter.
    /// </summary>
    [MoonSharpVisible(true)]
    public bool IsWifiAdapterAvailable()
    {
        return false;
    }

    [MoonSharpVisible(true)]
    public Table GetWifiNetworks(ScriptExecutionContext executionContext)
    {
        // Reports the call but still gives the script an empty table, so iterating over the result
        // works.
        return EmptyTable("getwifinetworks", executionContext);
    }

    [MoonSharpVisible(true)]
    public void ConnectDefaultWifi(string ssid, string password, bool isHidden)
    {
        ReportBoxOnly("connectdefaultwifi");
    }

    [MoonSharpVisible(true)]
    public void ConnectEnterpriseWifi(string ssid, string domain, string user, string password, bool isHidden)
    {
        ReportBoxOnly("connectenterprisewifi");
    }

    [MoonSharpVisible(true)]
    public void DisconnectWifi()
    {
        ReportBoxOnly("disconnectwifi");
    }

    // Printing is not supported here; script operations stay inert.
    [MoonSharpVisible(true)]
    public Table GetPrinters(ScriptExecutionContext executionContext)
    {
        return EmptyTable("getprinters", executionContext);
    }

    [MoonSharpVisible(true)]
    public string GetDefaultPrinter()
    {
        ReportBoxOnly("getdefaultprinter");
        return string.Empty;
    }

    [MoonSharpVisible(true)]
    public void Print(ScriptExecutionContext executionContext, CallbackArguments args)
    {
        ReportBoxOnly("print");
    }

    [MoonSharpVisible(true)]
    public DynValue CreatePrintObject()
    {
        ReportBoxOnly("createprintobject");
        // Returns an inert print object whose properties store values and whose methods do
        // nothing.
        return UserData.Create(new WebPrintObjectUserData());
    }

    // These window and recovery actions belong to the box, not the display runtime.
    [MoonSharpVisible(true)]
    public void Minimize()
    {
        ReportBoxOnly("minimize");
    }

    [MoonSharpVisible(true)]
    public void BringToFront()
    {
        ReportBoxOnly("bringtofront");
    }

    [MoonSharpVisible(true)]
    public void SwitchToWindow()
    {
        ReportBoxOnly("switchtowindow");
    }

    [MoonSharpVisible(true)]
    public void SwitchToFullscreen()
    {
        ReportBoxOnly("switchtofullscreen");
    }

    [MoonSharpVisible(true)]
    public void ShowWaitingUI()
    {
        ReportBoxOnly("showwaitingui");
    }

    [MoonSharpVisible(true)]
    public void StopWaitingUI()
    {
        ReportBoxOnly("stopwaitingui");
    }

    // Box-only system management. This runtime does not own the machine clock.
    [MoonSharpVisible(true)]
    public string CheckTimeserver()
    {
        ReportBoxOnly("checktimeserver");
        return string.Empty;
    }

    [MoonSharpVisible(true)]
    public DynValue ReadTimeserver()
    {
        ReportBoxOnly("readtimeserver");
        return DynValue.Nil;
    }

    [MoonSharpVisible(true)]
    public void SetTimeserver(string url, string? timezoneId = null)
    {
        ReportBoxOnly("settimeserver");
    }

    /// <summary>
    /// Reports the member as box-only, then returns a new empty table bound to the calling script.
    /// </summary>
    private Table EmptyTable(string member, ScriptExecutionContext executionContext)
    {
        ReportBoxOnly(member);
        return new Table(executionContext.GetScript());
    }

    /// <summary>
    /// Adds the 'runtime.' prefix, so that 'print', for example, is reported as 'runtime.print'.
    /// </summary>
    private void ReportBoxOnly(string member)
    {
        _boxOnly.Report($"runtime.{member}");
    }

    /// <summary>
    /// 'network' and 'networkdata', in any case, both return the shared network helper; every other
    /// name gives nil.
    /// </summary>
    protected override DynValue TryIndexUnknown(Script script, object? obj, string indexName)
    {
        if (indexName.Equals("network", StringComparison.OrdinalIgnoreCase) ||
            indexName.Equals("networkdata", StringComparison.OrdinalIgnoreCase))
        {
            return UserData.Create(_network);
        }

        return DynValue.Nil;
    }
}

/// <summary>
/// Reads host network information on each property access with nothing cached, and turns every
/// failure into an empty string instead of letting an exception reach the script.
/// </summary>
internal sealed class WebRuntimeNetworkUserData : DynamicUserData<object>
{
    public WebRuntimeNetworkUserData() : base(new object())
    {
    }

    [MoonSharpVisible(true)]
    public string HostName
    {
        get
        {
            try
            {
                return Dns.GetHostName();
            }
            catch
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Resolves the host's own name through DNS and returns the first IPv4 address in the result. A
    /// result without IPv4, or any exception, gives an empty string.
    /// </summary>
    [MoonSharpVisible(true)]
    public string HostIpAddress
    {
        get
        {
            try
            {
                var addresses = Dns.GetHostAddresses(Dns.GetHostName());
                return addresses.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }
    }

    [MoonSharpVisible(true)]
    public string HostIpAddressLan => GetIpAddress(wireless: false);

    [MoonSharpVisible(true)]
    public string HostIpAddressWifi => GetIpAddress(wireless: true);

    [MoonSharpVisible(true)]
    public string HostMacAddressLan => GetMacAddress(NetworkInterfaceType.Ethernet);

    [MoonSharpVisible(true)]
    public string HostMacAddressWiFi => GetMacAddress(NetworkInterfaceType.Wireless80211);

    /// <summary>
    /// Does nothing, since every property already reads fresh values each time it is accessed.
    /// </summary>
    [MoonSharpVisible(true)]
    public void RefreshNetworkData()
    {
    }

    /// <summary>
    /// Only 'networks' is answered, with a new empty table each time; other names give nil.
    /// </summary>
    protected override DynValue TryIndexUnknown(Script script, object? obj, string indexName)
    {
        if (!indexName.Equals("networks", StringComparison.OrdinalIgnoreCase))
        {
            return DynValue.Nil;
        }

        return DynValue.NewTable(new Table(script));
    }

    /// <summary>
    /// Scans interfaces of the wanted type that are up and returns the first IPv4 unicast address
    /// found. An up interface without IPv4 does not end the search; the next matching interface is
    /// tried. Exceptions during enumeration are swallowed and lead to an empty string.
    /// </summary>
    private static string GetIpAddress(bool wireless)
    {
        try
        {
            var expected = wireless ? NetworkInterfaceType.Wireless80211 : NetworkInterfaceType.Ethernet;
            foreach (var network in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (network.NetworkInterfaceType != expected || network.OperationalStatus != OperationalStatus.Up)
                {
                    continue;
                }

                foreach (var address in network.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return address.Address.ToString();
                    }
                }
            }
        }
        catch
        {
        }

        return string.Empty;
    }

    /// <summary>
    /// Unlike GetIpAddress, this stops at the first up interface of the wanted type without
    /// checking its addresses. PhysicalAddress.ToString gives uppercase hex digits with no
    /// separators.
    /// </summary>
    private static string GetMacAddress(NetworkInterfaceType wantedType)
    {
        try
        {
            foreach (var network in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (network.NetworkInterfaceType == wantedType && network.OperationalStatus == OperationalStatus.Up)
                {
                    return network.GetPhysicalAddress().ToString();
                }
            }
        }
        catch
        {
        }

        return string.Empty;
    }
}

/// <summary>
/// Exposes WebRuntimeProperties.Values to scripts both by key and by position; missing keys and
/// out-of-range positions read as empty strings.
/// </summary>
internal sealed class WebPropertyCollectionUserData : DynamicUserData<object>
{
    public WebPropertyCollectionUserData() : base(new object())
    {
    }

    [MoonSharpVisible(true)]
    public int Count => WebRuntimeProperties.Values.Count;

    protected override DynValue TryIndexUnknown(Script script, object? obj, string indexName)
    {
        return DynValue.NewString(WebRuntimeProperties.Values.GetValueOrDefault(indexName, string.Empty));
    }

    protected override DynValue TryIndexUnknown(Script script, double index)
    {
        // The cast truncates toward zero, so 1.9 reads position 1 and -0.5 reads position 0.
        var position = (int)index;
        var values = WebRuntimeProperties.Values;
        // Positions follow the enumeration order of the collection's Values.
        return DynValue.NewString(position >= 0 && position < values.Count ? values.Values.ElementAt(position) : string.Empty);
    }
}

/// <summary>
/// Holds DocumentXml and Landscape for scripts, but its methods do nothing and PrinterName is
/// always empty.
/// </summary>
internal sealed class WebPrintObjectUserData : DynamicUserData<object>
{
    public WebPrintObjectUserData() : base(new object())
    {
    }

    [MoonSharpVisible(true)]
    public string PrinterName => string.Empty;

    [MoonSharpVisible(true)]
    public string DocumentXml { get; set; } = string.Empty;

    [MoonSharpVisible(true)]
    public bool Landscape { get; set; }

    [MoonSharpVisible(true)]
    public void LoadDocumentXmlFromResource(string resourceName)
    {
    }

    [MoonSharpVisible(true)]
    public void Update(Table data)
    {
    }

    [MoonSharpVisible(true)]
    public void Print()
    {
    }
}
