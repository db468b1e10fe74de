/*
 * Handles a script reading a flow by name on a FlowCollectionUserData. It looks up the
 * descriptor's name in the collection and returns a FlowUserData wrapper for the match.
 */
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;

namespace Obdenix.Runtime.Scripting;

public class FlowDescriptor : HardwiredMemberDescriptor
{
    public FlowDescriptor(string name)
        : base(typeof(Flow), name, false, MemberDescriptorAccess.CanRead | MemberDescriptorAccess.CanExecute)
    {
    }

    protected FlowUserData? FlowUserData { get; set; }

    protected override object? GetValueImpl(Script script, object obj)
    {
        Flow? value = (obj as FlowCollectionUserData).RunIfNotNull((FlowCollectionUserData p) => p.GetFlow(base.Name));
        if (value != null)
        {
            // The first successful read creates the wrapper. Later reads reuse that same instance
            // and call SetValue with the newly found flow.
            if (FlowUserData == null)
            {
                FlowUserData = (FlowUserData)Activator.CreateInstance(typeof(FlowUserData), value);
            }
            else
            {
                FlowUserData.SetValue(value);
            }

            return FlowUserData;
        }

        // Reached when the lookup produced no flow, so the script gets nil.
        return null;
    }
}
