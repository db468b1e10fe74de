/*
 * Hub script evaluator. Its static constructor runs once, before the first instance is built, and
 * points the RuntimeApplication.Current conversion hooks at DataDescriptorHelper and at the
 * lowercase-dispatching descriptor. Each instance then adds a Runtime global during
 * initialization.
 */
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using Obdenix.HUB.RuntimeWrapper.Helpers;
using Obdenix.Runtime;
using Obdenix.Runtime.Scripting;

namespace Obdenix.HUB.RuntimeWrapper.Scripting;

internal class HubScriptEvaluator : ScriptEvaluator
{
    static HubScriptEvaluator()
    {
        RuntimeApplication.Current.CreateLowercaseDispatchingUserDataDescriptorFunc = descriptor =>
            new LowercaseDispatchingUserDataDescriptor(descriptor);
        RuntimeApplication.Current.ToDynValueFunc =
            DataDescriptorHelper.ToDynValue;
        RuntimeApplication.Current.ToMemberDescriptorFunc =
            DataDescriptorHelper.ToMemberDescriptor;
        RuntimeApplication.Current.ToListUserDataFunc =
            DataDescriptorHelper.ToListUserData;
        RuntimeApplication.Current.ToListMemberDescriptorFunc =
            DataDescriptorHelper.ToListMemberDescriptor;
    }

    public HubScriptEvaluator(Obdenix.Runtime.Data? data, FlowCollection? flows)
        : base(data, flows)
    {
    }

    protected override void InitializeInternal()
    {
        base.InitializeInternal();

        // This runs after the base initialization; Runtime is bound to a fresh data model wrapped
        // in RuntimeUserData.
        AddToGlobals("Runtime",
            new RuntimeUserData(new RuntimeApplicationDataModel()));
    }
}
