using System.Xml.Linq;
using Obdenix.Runtime;
using Xunit;

namespace RuntimeCore.Tests;

public class FlowTests
{
    [Fact]
    public async Task List_trigger_runs_the_flow_steps_and_a_false_continuation_stops_on_true()
    {
        var app = TestRuntime.Start();
        var path = TestRuntime.TempFile("parts.csv", "name,amount\nbolt,1\n");
        var parts = CsvListElement.FromXml(XElement.Parse($"""
            <CsvList Name="Parts" FileSource="File" Source="{path}">
              <Delimiter>,</Delimiter>
              <FirstRowContainsColumns>True</FirstRowContainsColumns>
              <Columns><Column Name="Name" ElementName="name" /></Columns>
            </CsvList>
            """))!;
        app.Data.AddOrUpdate(parts);
        app.Data.AddOrUpdate(DataElement.Create("progress", string.Empty));
        app.Data.AddOrUpdate(DataElement.Create("gated", string.Empty));
        // As a host does after loading a project's data: the scripts see the data elements.
        app.ScriptEvaluator = new Obdenix.Runtime.Scripting.ScriptEvaluator(app.Data, TestRuntime.Flows).Initialize();

        await app.ScriptEvaluator.AddScriptAsync("stepOne", "function stepOne() Data.progress = Data.progress .. 'one;' end");
        await app.ScriptEvaluator.AddScriptAsync("stepTwo", "function stepTwo() Data.progress = Data.progress .. 'two:' .. Data.Parts.Count .. ':' .. Data.Parts.First.Name .. ';' end");
        await app.ScriptEvaluator.AddScriptAsync("gate", "function gate() Data.gated = Data.gated .. 'gate;' return true end");
        await app.ScriptEvaluator.AddScriptAsync("never", "function never() Data.gated = Data.gated .. 'never;' end");
        TestRuntime.Flows.Add(Flow.FromXml(XElement.Parse($"""
            <Flow ID="{Guid.NewGuid()}" Name="Gated">
              <Triggers><List Name="Parts" /></Triggers>
              <Steps><RunFunction Name="gate" Continuation="False" /><RunFunction Name="never" /></Steps>
            </Flow>
            """)));
        TestRuntime.Flows.Add(Flow.FromXml(XElement.Parse($"""
            <Flow ID="{Guid.NewGuid()}" Name="OnParts">
              <Triggers><List Name="Parts" /></Triggers>
              <Steps><RunFunction Name="stepOne" /><RunFunction Name="stepTwo" /></Steps>
            </Flow>
            """)));
        // The first load happens at setup, before the flows listen; a later reload that brings
        // other rows starts the flow.
        await parts.Setup();
        for (var wait = DateTime.UtcNow.AddSeconds(10); (parts.Items?.Count ?? 0) != 1 && DateTime.UtcNow < wait;)
        {
            await Task.Delay(20);
        }
        await Task.Delay(200);
        app.FlowManager.Setup();
        app.FlowManager.Activate();

        File.WriteAllText(path, "name,amount\nbolt,1\nnut,2\n");
        await parts.ReloadAsync();

        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (((string)app.Data["progress"].Value != "one;two:2:bolt;" || (string)app.Data["gated"].Value == string.Empty) && DateTime.UtcNow < deadline)
        {
            await Task.Delay(50);
        }
        await Task.Delay(200);
        Assert.Equal("one;two:2:bolt;", app.Data["progress"].Value);
        // The list may raise its trigger more than once per reload; each run stops after the gate.
        Assert.StartsWith("gate;", (string)app.Data["gated"].Value);
        Assert.DoesNotContain("never", (string)app.Data["gated"].Value);
    }
}
