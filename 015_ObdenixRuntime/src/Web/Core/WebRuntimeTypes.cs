/*
 * Provides the web runtime's screenshot manager, its Lua script evaluator and the object behind
 * the Obdenix script global. WebScriptEvaluator builds the global environment: after the base
 * setup it adds the screen, colour, constant-name, runtime, hub, timer and internal userdata
 * objects, several of which share one ScreenStateStore. WebScreenshotManager turns an async
 * capture delegate into blocking calls with a timeout. WebSystemUserData reports box-only members
 * through WebBoxOnlyMembers and returns fixed defaults for them, while letting scripts keep their
 * own values on the global.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.ExtensionKit;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Common.Helpers;
using Obdenix.Common.Logging;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime.Web.Core;

internal sealed class WebScreenshotManager : IScreenshotManager
{
    /// <summary>
    /// Upper bound on how long CreatePngScreenshot blocks waiting for a capture.
    /// </summary>
    private static readonly TimeSpan _captureTimeout = TimeSpan.FromSeconds(15);
    private readonly Func<Task<byte[]?>> _captureAsync;

    public WebScreenshotManager(Func<Task<byte[]?>> captureAsync)
    {
        _captureAsync = captureAsync;
    }

    public MemoryStream CreatePngScreenshot()
    {
        // The capture runs on the thread pool while the caller blocks. After 15 seconds a
        // TimeoutException is thrown, and a null result raises InvalidOperationException.
        var task = Task.Run(_captureAsync);
        if (!task.Wait(_captureTimeout))
        {
            throw new TimeoutException("Taking a picture of the viewer window timed out.");
        }
        var bytes = task.Result ??
                    throw new InvalidOperationException("There is no viewer window to take a screenshot of.");
        // The returned stream wraps the captured array and starts at position 0.
        return new MemoryStream(bytes);
    }

    public void SaveScreenshotAsFile(string filePath, MemoryStream str)
    {
        // File.Create overwrites any existing file, and resetting Position means the whole stream
        // is written even if it was read before.
        using var stream = File.Create(filePath);
        str.Position = 0;
        str.CopyTo(stream);
    }

    public void SaveScreenshotAsFile(string filePath, byte[] bytes)
    {
        // Also overwrites any existing file at filePath.
        File.WriteAllBytes(filePath, bytes);
    }
}

internal sealed class WebScriptEvaluator : ScriptEvaluator
{
    private readonly ScreenStateStore _screenState;
    private readonly WebTimerCollection _timers;
    private readonly Func<FunctionScriptCollection> _functionScripts;

    static WebScriptEvaluator()
    {
        // The static constructor runs once, before the first evaluator is built, so these types
        // are registered with MoonSharp before InitializeInternal exposes VKeys and VKeyModifiers
        // through CreateStatic.
        UserData.RegisterType<VKeys>(InteropAccessMode.Default);
        UserData.RegisterType<VKeyModifiers>(InteropAccessMode.Default);
        UserData.RegisterType<WebNotifierOptions>(InteropAccessMode.Default);
    }

    public WebScriptEvaluator(
        Data data,
        FlowCollection flows,
        ScreenStateStore screenState,
        WebTimerCollection timers,
        Func<FunctionScriptCollection> functionScripts) : base(data, flows)
    {
        _screenState = screenState;
        _timers = timers;
        _functionScripts = functionScripts;
    }

    protected override void InitializeInternal()
    {
        // Base setup runs first, then the web globals are added. Note that "timers" is lower-case
        // while the other global names are Pascal case.
        base.InitializeInternal();
        AddToGlobals("Screens", new WebScreenListUserData(_screenState));
        AddToGlobals("Brushes", new WebBrushesUserData());
        AddToGlobals("Colors", new WebColorsUserData());
        AddToGlobals("Color", new WebColorUserData());
        AddToGlobals("Visibility", new WebVisibilityUserData());
        // Each WebNameConstantsUserData answers names case-insensitively with the spelling in its
        // array, so FontWeights.semibold gives "SemiBold".
        AddToGlobals("FontWeights", new WebNameConstantsUserData(new[] {
            "Black", "Bold", "DemiBold", "ExtraBlack", "ExtraBold", "ExtraLight", "Heavy", "Light", "Medium", "Normal",
            "Regular", "SemiBold", "Thin", "UltraBlack", "UltraBold", "UltraLight" }));
        AddToGlobals("TextAlignment", new WebNameConstantsUserData(new[] { "Center", "Justify", "Left", "Right" }));
        AddToGlobals("EasingMode", new WebNameConstantsUserData(new[] { "EaseIn", "EaseInOut", "EaseOut" }));
        AddToGlobals("OpcUADataTypes", new WebNameConstantsUserData(new[] { "DataValue", "Event" }));
        AddToGlobals("Runtime", new WebRuntimeUserData(_screenState));
        AddToGlobals("NotifierOptions", new WebNotifierOptionsUserData());
        AddToGlobals("ObdenixHub", new WebObdenixHubUserData());
        AddToGlobals("Obdenix", new WebSystemUserData(_screenState));
        AddToGlobals("timers", new WebTimerCollectionUserData(_timers));
        AddToGlobals("VKeys", UserData.CreateStatic(typeof(VKeys)));
        AddToGlobals("VKeyModifiers", UserData.CreateStatic(typeof(VKeyModifiers)));
        AddToGlobals("__internal__", new WebInternalUserData(_functionScripts));
    }
}

internal sealed class WebSystemUserData : DynamicUserData<ScreenStateStore>
{
    /// <summary>
    /// AsyncLocal keeps the hub user per async flow, so concurrent script runs can each see their
    /// own value. GetHubUser returns an empty string when none was set.
    /// </summary>
    internal static readonly AsyncLocal<string?> CurrentHubUser = new();
    private readonly WebBoxOnlyMembers _boxOnly = new();

    /// <summary>
    /// Holds values that scripts assign to members the class does not define, keyed
    /// case-insensitively.
    /// </summary>
    private readonly Dictionary<string, DynValue> _scriptDefined = new(StringComparer.OrdinalIgnoreCase);

    public WebSystemUserData(ScreenStateStore screenState) : base(screenState)
    {
    }

    [MoonSharpVisible(true)]
    public string GetCloudId()
    {
        // The box-only members pass a lower-case "obdenix." key to _boxOnly.Report and return
        // fixed values: an empty string, false, or nothing.
        _boxOnly.Report("obdenix.getcloudid");
        return string.Empty;
    }

    [MoonSharpVisible(true)]
    public string GetHubUser()
    {
        return CurrentHubUser.Value ?? string.Empty;
    }

    [MoonSharpVisible(true)]
    public string RecreateCloudId()
    {
        _boxOnly.Report("obdenix.recreatecloudid");
        return string.Empty;
    }

    [MoonSharpVisible(true)]
    public bool GetCloudState()
    {
        _boxOnly.Report("obdenix.getcloudstate");
        return false;
    }

    [MoonSharpVisible(true)]
    public void SetCloudState(bool state)
    {
        _boxOnly.Report("obdenix.setcloudstate");
    }

    [MoonSharpVisible(true)]
    public void ClearBrowserCookies()
    {
        _boxOnly.Report("obdenix.clearbrowsercookies");
    }

    [MoonSharpVisible(true)]
    public void ClearBrowserCache()
    {
        _boxOnly.Report("obdenix.clearbrowsercache");
    }

    [MoonSharpVisible(true)]
    public void ClearInput()
    {
        // Asks the shared store to clear input.
        this.Value.RequestClearInput();
    }

    [MoonSharpVisible(true)]
    public void Restart(double delaySeconds = 0)
    {
        _boxOnly.Report("obdenix.restart");
    }

    [MoonSharpVisible(true)]
    public void Shutdown(double delaySeconds = 0)
    {
        _boxOnly.Report("obdenix.shutdown");
    }

    [MoonSharpVisible(true)]
    public bool SetProxy(string address, string bypassList, bool skipLocal, bool enabled)
    {
        _boxOnly.Report("obdenix.setproxy");
        return false;
    }

    [MoonSharpVisible(true)]
    public bool GetProxyState()
    {
        _boxOnly.Report("obdenix.getproxystate");
        return false;
    }

    [MoonSharpVisible(true)]
    public string GetProxyAddress()
    {
        _boxOnly.Report("obdenix.getproxyaddress");
        return string.Empty;
    }

    [MoonSharpVisible(true)]
    public string GetProxyBypassList()
    {
        _boxOnly.Report("obdenix.getproxybypasslist");
        return string.Empty;
    }

    [MoonSharpVisible(true)]
    public bool GetProxyBypassLocal()
    {
        _boxOnly.Report("obdenix.getproxybypasslocal");
        return false;
    }

    protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
    {
        // Unknown members act as a property bag on this instance: after Obdenix.Counter = 5,
        // Obdenix.counter reads 5. Names that were never set read as nil.
        return _scriptDefined.GetValueOrDefault(indexName, DynValue.Nil);
    }

    protected override bool TrySetIndexUnknown(Script script, object obj, string indexName, DynValue value)
    {
        _scriptDefined[indexName] = value;
        return true;
    }
}
