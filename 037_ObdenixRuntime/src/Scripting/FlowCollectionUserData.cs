/*
 * Exposes a FlowCollection to MoonSharp scripts. The constructor turns each flow present at that
 * point into a named member backed by a FlowDescriptor, and iteration yields the flows in
 * collection order.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix;
using System.Collections;

namespace Obdenix.Runtime.Scripting;

public class FlowCollectionUserData : ComplexElementUserData<FlowCollection>
{
    [MoonSharpVisible(true)]
    public int Count => Value.Count;

    public FlowCollectionUserData(FlowCollection flows)
        : base(flows)
    {
        foreach (Flow item in Value)
        {
            AddMember(item.Name, new FlowDescriptor(item.Name));
        }
    }

    public Flow? GetFlow(string name)
    {
        return Value[name];
    }

    public override IEnumerator Pairs()
    {
        int i = 0;

        foreach (Flow item in Value)
        {
            // Keys are zero-based indices as strings, such as "0" and "1", and each step wraps its
            // flow in a new FlowUserData.
            yield return DynValue.NewTuple(DynValue.NewString(i++.ToString()), UserData.Create(new FlowUserData(item)));
        }
    }
}
