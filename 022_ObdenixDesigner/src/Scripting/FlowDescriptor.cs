/*
 * Turns a flow-name member on FlowCollectionUserData into a FlowUserData when a script reads it.
 * The descriptor's Name selects the flow through GetFlow.
 */
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    public class FlowDescriptor : HardwiredMemberDescriptor
    {
        protected FlowUserData FlowUserData { get; set; }

        public FlowDescriptor(string name) 
            : base(typeof (FlowInfo), name, false, MemberDescriptorAccess.CanRead | MemberDescriptorAccess.CanExecute)
        {
        }

        protected override object GetValueImpl(Script script, object obj)
        {
            FlowInfo flowObj = (obj as FlowCollectionUserData).RunIfNotNull(p => p.GetFlow(Name));

            // The result is null when obj is not a FlowCollectionUserData, or when no flow comes
            // back for Name.
            if (flowObj == null) return null;

            // Only the first read creates a wrapper. Later reads retarget that same instance
            // through SetValue, so every read through one descriptor returns one shared object.
            if (FlowUserData == null)
            {
                FlowUserData = (FlowUserData) Activator.CreateInstance(typeof(FlowUserData), flowObj);
            }
            else
            {
                FlowUserData.SetValue(flowObj);
            }

            return FlowUserData;
        }
    }
}
