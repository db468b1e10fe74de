/*
 * Wraps one Flow for scripts, exposing its ID as a string and its name. Start, Load and Reload all
 * start it through FlowManager.Current, passing null and "script" as the last two arguments.
 */
using MoonSharp.Interpreter.Interop;
using Obdenix;

namespace Obdenix.Runtime.Scripting;

public class FlowUserData : DynamicUserData<Flow>
{
    public FlowUserData(Flow flow)
        : base(flow)
    {
    }

    [MoonSharpVisible(true)]
    public string ID => Value.ID.ToString();

    [MoonSharpVisible(true)]
    public string Name => Value.Name;

    [MoonSharpVisible(true)]
    public void Start()
    {
        Flow? flow = Value;

        if (flow != null)
        {
            FlowManager.Current.StartFlow(flow.ID, null, "script");
        }
        else
        {
            // Scripts see this MessageException when the wrapper holds no flow.
            throw new MessageException("No flow found to start.");
        }
    }

    [MoonSharpVisible(true)]
    public void Load() => Start();

    [MoonSharpVisible(true)]
    public void Reload() => Start();
}
