using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime.Web.Core;

/// <summary>
/// A global timer of the board (Timers section of the definition). Each tick runs the timer script under the
/// key "timer_" plus the name; a once timer stops after its first tick.
/// </summary>
internal sealed class WebTimer : IDisposable
{
    private readonly System.Timers.Timer _timer;
    private readonly Func<string, string, Task> _runScriptAsync;

    public WebTimer(string name, string script, double interval, bool isOnce, bool autoStart, Func<string, string, Task> runScriptAsync)
    {
        Name = name;
        Script = script;
        AutoStart = autoStart;
        _runScriptAsync = runScriptAsync;
        _timer = new System.Timers.Timer(interval) { AutoReset = !isOnce };
        _timer.Elapsed += async (_, _) => await _runScriptAsync("timer_" + Name, Script ?? string.Empty);
    }

    public string Name { get; }

    public string Script { get; }

    public bool AutoStart { get; }

    public bool IsEnabled => _timer.Enabled;

    public void Start() => _timer.Start();

    public void Stop() => _timer.Stop();

    public void Dispose() => _timer.Dispose();
}

/// <summary>
/// The timers of the board, found by name.
/// </summary>
internal sealed class WebTimerCollection : IDisposable
{
    private readonly List<WebTimer> _timers = new();

    public IReadOnlyList<WebTimer> Timers => _timers;

    public void Add(WebTimer timer) => _timers.Add(timer);

    public WebTimer? Get(string name) => _timers.FirstOrDefault(timer => string.Equals(timer.Name, name, StringComparison.OrdinalIgnoreCase));

    public void Dispose()
    {
        foreach (var timer in _timers)
            timer.Dispose();
        _timers.Clear();
    }
}

/// <summary>
/// Script view of the board timers ("timers"), indexable by zero-based position or by name.
/// </summary>
internal sealed class WebTimerCollectionUserData : DynamicUserData<WebTimerCollection>
{
    public WebTimerCollectionUserData(WebTimerCollection timers) : base(timers)
    {
    }

    [MoonSharpVisible(true)]
    public int Count => Value.Timers.Count;

    public override DynValue Index(Script script, DynValue index, bool isDirectIndexing)
    {
        var timer = index?.Type switch
        {
            DataType.String => Value.Get(index.String) ?? throw new ScriptRuntimeException("Timer name is not valid."),
            DataType.Number when index.Number >= 0 && index.Number < Value.Timers.Count => Value.Timers[(int)index.Number],
            DataType.Number => throw new ScriptRuntimeException("Index value is out of range."),
            _ => throw new ScriptRuntimeException("Index value is not valid.")
        };
        return UserData.Create(new WebTimerUserData(timer));
    }

    public override bool SetIndex(Script script, DynValue index, DynValue value, bool isDirectIndexing)
    {
        throw new ScriptRuntimeException("New timers cannot be defined.");
    }
}

/// <summary>
/// Script handle of one board timer.
/// </summary>
internal sealed class WebTimerUserData : DynamicUserData<WebTimer>
{
    public WebTimerUserData(WebTimer timer) : base(timer)
    {
    }

    [MoonSharpVisible(true)]
    public bool IsEnabled => Value.IsEnabled;

    [MoonSharpVisible(true)]
    public void Start() => Value.Start();

    [MoonSharpVisible(true)]
    public void Stop() => Value.Stop();
}
