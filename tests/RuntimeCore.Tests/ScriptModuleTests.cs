using System.Net;
using System.Text;
using Obdenix.Runtime;
using Xunit;

namespace RuntimeCore.Tests;

public class ScriptModuleTests
{
    [Fact]
    public async Task Script_uses_string_json_date_http_and_file_modules()
    {
        var app = TestRuntime.Start();

        using var listener = new HttpListener();
        var port = FreePort();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var serve = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var body = Encoding.UTF8.GetBytes("{\"item\":{\"count\":7}}");
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        });

        var path = TestRuntime.TempFile("in.txt", "abc");
        var resource = new FileResource(path);
        app.ResourceManager.AddResource(resource);

        await app.ScriptEvaluator.AddScriptAsync("modules", $$$"""
            function modules()
              local text = string.gsubph("Hello #[who]#", { who = "Lua" })
              local parsed = json.parseex('{"a":{"b":5}}')
              local d = date.changedateformat("2024-03-01", "yyyy-MM-dd", "dd.MM.yyyy")
              local r = http.get("http://127.0.0.1:{{{port}}}/data")
              local count = json.getvaluefrompath(r.Content, "item.count")
              local b64 = file.readbase64("{{{resource.ID}}}")
              return text .. "|" .. parsed.a.b .. "|" .. d .. "|" .. r.Status .. "|" .. count .. "|" .. b64
            end
            """);

        var result = await app.ScriptEvaluator.EvalFuncAsync("modules", true, typeof(string));
        await serve;

        Assert.Equal("Hello Lua|5|01.03.2024|200|7|" + Convert.ToBase64String(Encoding.UTF8.GetBytes("abc")), result);
    }

    [Fact]
    public async Task Script_error_reaches_the_runtime_error_handler()
    {
        var app = TestRuntime.Start();
        while (TestRuntime.ScriptErrors.TryDequeue(out _)) { }

        await app.ScriptEvaluator.AddScriptAsync("failing", "function failing() error('broken on purpose') end");

        var result = await app.ScriptEvaluator.EvalFuncAsync("failing", true, typeof(string));

        Assert.Null(result);
        var (error, scriptId) = Assert.Single(TestRuntime.ScriptErrors);
        Assert.Equal("failing", scriptId);
        Assert.Contains("broken on purpose", error.Message);
    }

    [Fact]
    public async Task Trycatch_hands_the_error_to_the_script_instead_of_the_runtime()
    {
        var app = TestRuntime.Start();
        while (TestRuntime.ScriptErrors.TryDequeue(out _)) { }

        await app.ScriptEvaluator.AddScriptAsync("guarded", """
            function guarded()
              local ok, err = trycatch(function() error("inner failure") end)
              return tostring(ok) .. "|" .. err.Type .. "|" .. tostring(string.find(err.Message, "inner failure") ~= nil)
            end
            """);

        var result = await app.ScriptEvaluator.EvalFuncAsync("guarded", true, typeof(string));

        Assert.Equal("false|LUA|true", result);
        Assert.Empty(TestRuntime.ScriptErrors);
    }

    [Fact]
    public async Task Shift_duration_subtracts_a_pause_after_midnight()
    {
        var app = TestRuntime.Start();

        await app.ScriptEvaluator.AddScriptAsync("nightshift", """
            function nightshift()
              return date.calculateshiftduration("22:00", "06:00", "01:00", "01:30")
            end
            """);

        var result = await app.ScriptEvaluator.EvalFuncAsync("nightshift", true, typeof(double));

        Assert.Equal(27000d, result);
    }

    [Fact]
    public async Task A_static_string_with_two_event_scripts_runs_its_refreshed_script_once_at_setup()
    {
        var app = TestRuntime.Start();
        app.Data.AddOrUpdate(DataElement.Create("refreshruns", string.Empty));
        app.ScriptEvaluator = new Obdenix.Runtime.Scripting.ScriptEvaluator(app.Data, TestRuntime.Flows).Initialize();
        var element = new StringElement
        {
            Name = "Greeting",
            Events = new EventCollection
            {
                new Event { Name = Event.RefreshedEventName, Script = "Data.refreshruns = Data.refreshruns .. 'r;'" },
                new Event { Name = "Changed", Script = "Data.refreshruns = Data.refreshruns .. 'c;'" },
            },
        };

        await element.Setup();

        Assert.Equal("r;", app.Data["refreshruns"].Value);
    }

    [Fact]
    public void An_analog_edge_list_gives_scripts_its_boxes_by_name_and_position()
    {
        TestRuntime.Start();
        var list = new EdgeListElement { Name = "Boxes", EdgeType = ObdenixEdgeType.EdgeAdc };
        list.Columns.Add(ListElementColumn.Create(EdgeListElement.NameColumn, ListElementColumnDataType.String));
        var row = list.Columns.CreateObjectElement();
        row[EdgeListElement.NameColumn].Value = "adc1";
        list.Items!.Add(row);

        var boxes = new Obdenix.Runtime.Scripting.EdgeListElementUserData(list);
        var script = new MoonSharp.Interpreter.Script();

        Assert.IsType<Obdenix.Runtime.Scripting.EdgeAdcElementUserData>(boxes.Index(script, MoonSharp.Interpreter.DynValue.NewString("adc1"), true).UserData.Object);
        Assert.IsType<Obdenix.Runtime.Scripting.EdgeAdcElementUserData>(boxes.Index(script, MoonSharp.Interpreter.DynValue.NewNumber(0), true).UserData.Object);
    }

    internal static int FreePort()
    {
        var socket = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        var port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        return port;
    }
}
