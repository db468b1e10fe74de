using System.Collections.Concurrent;
using Obdenix.Runtime.Scripting;
using Xunit;

namespace Obdenix.Runtime.Tests;

/// <summary>
/// The Lua modules the WPF runtime adds to every interpreter (ViewerEngine makes RuntimeInterpreter
/// the interpreter type): obdenix (the box's system calls) and timer.
/// </summary>
public class ScriptModuleTests
{
    private static readonly ConcurrentQueue<Exception> ScriptErrors = new();

    private static ScriptEvaluator Evaluator()
    {
        InterpreterManager.InterpreterTypeToCreate = typeof(RuntimeInterpreter);
        var app = RuntimeApplication.Current;
        app.Data ??= new Data();
        app.HandleScriptErrorAction = (error, _) => ScriptErrors.Enqueue(error);
        app.ScriptEvaluator = new ScriptEvaluator(app.Data, new FlowCollection()).Initialize();
        return app.ScriptEvaluator;
    }

    [Fact]
    public async Task Hub_user_of_a_management_call_is_what_the_script_reads()
    {
        var evaluator = Evaluator();
        await evaluator.AddScriptAsync("whoami", "function whoami() return '[' .. obdenix.gethubuser() .. ']' end");

        // RuntimeManagementServer sets the user for one function call and clears it after.
        SystemModule.CurrentHubUser.Value = "operator";
        Assert.Equal("[operator]", await evaluator.EvalFuncAsync("whoami", true, typeof(string)));
        SystemModule.CurrentHubUser.Value = null;
        Assert.Equal("[]", await evaluator.EvalFuncAsync("whoami", true, typeof(string)));
    }

    [Fact]
    public async Task Timer_module_creates_a_stopped_timer_and_rejects_a_missing_callback()
    {
        var evaluator = Evaluator();
        await evaluator.AddScriptAsync("maketimer", """
            function maketimer(interval)
              local t = timer.create(interval, function() end)
              return tostring(t.Interval) .. '|' .. tostring(t.IsStarted)
            end
            """);
        await evaluator.AddScriptAsync("badtimer", "function badtimer() return timer.create(1000) end");

        // Intervals under 500 ms are raised to 500.
        Assert.Equal("500|false", await evaluator.EvalFuncAsync("maketimer", true, typeof(string), false, 100));
        Assert.Equal("2000|false", await evaluator.EvalFuncAsync("maketimer", true, typeof(string), false, 2000));

        ScriptErrors.Clear();
        Assert.Null(await evaluator.EvalFuncAsync("badtimer", true, typeof(string)));
        Assert.Contains(ScriptErrors, e => e.Message.Contains("wrong number of arguments to 'create'"));
    }

    [Fact]
    public async Task With_finally_returns_the_body_result_and_runs_the_second_function_also_when_the_body_fails()
    {
        // FunctionScript writes a function that a flow's trigger names in this form.
        var evaluator = Evaluator();
        await evaluator.AddScriptAsync("wrapped", """
            function wrapped(fail)
              return __internal__.__with_finally__(function()
                if fail then error('boom') end
                return 'body'
              end, function() Finallies = (Finallies or '') .. 'f' end)
            end
            """);
        await evaluator.AddScriptAsync("finallies", "function finallies() return Finallies end");

        Assert.Equal("body", await evaluator.EvalFuncAsync("wrapped", true, typeof(string), false, false));
        ScriptErrors.Clear();
        Assert.Null(await evaluator.EvalFuncAsync("wrapped", true, typeof(string), false, true));
        Assert.Contains(ScriptErrors, e => e.Message.Contains("boom"));
        Assert.Equal("ff", await evaluator.EvalFuncAsync("finallies", true, typeof(string)));
    }
}
