/*
 * Presents a flow collection to scripts as an object whose members are the flows themselves,
 * looked up by flow name, plus a visible Count. Each flow gets its own FlowDescriptor, and Pairs
 * walks the collection in order.
 */
using System.Collections;
using System.Collections.Generic;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    public class FlowCollectionUserData : ComplexElementUserData<FlowInfoCollection>
    {
        [MoonSharpVisible(true)]
        public int Count => Value.Count;

        public FlowCollectionUserData(FlowInfoCollection flows) : base(flows)
        {
            foreach (var flow in Value)
            {
                // The base constructor has already registered Count. A flow named "Count"
                // therefore collides with it in AddMemberTo, which throws ArgumentException.
                AddMember(flow.Name, new FlowDescriptor(flow.Name));
            }
        }

        /// <summary>
        /// Internal method to get flow by name.
        /// </summary>
        public FlowInfo GetFlow(string name)
        {
            return Value[name];
        }

        public override IEnumerator Pairs()
        {
            // Keys are strings, so the first three flows appear under "0", "1" and "2". Each pass
            // creates a new FlowUserData.
            int i = 0;
            foreach (FlowInfo flow in Value)
            {
                yield return DynValue.NewTuple(
                    DynValue.NewString($"{i++}"),
                    UserData.Create(new FlowUserData(flow))
                );
            }
        }
    }
}
