/*
 * Read-only script member that resolves to a UI control mock. A read asks the indexed object, when
 * it is an IControlProvider, for the control under the member name and returns it if it is a
 * FrameworkElementMock, else nil. Assignment throws NotSupportedException.
 */
using Obdenix.Designer.Scripting.Mocks;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;
using System;

namespace Obdenix.Designer.Scripting;

internal class ControlDescriptor : HardwiredMemberDescriptor
{
    public ControlDescriptor(string name, Type type) : base(type, name, false, MemberDescriptorAccess.CanRead)
    {
    }

    protected override object? GetValueImpl(Script script, object obj)
    {
        return (obj as IControlProvider)?.RunIfNotNull((IControlProvider p) => p.GetControl(base.Name)) as FrameworkElementMock;
    }

    protected override void SetValueImpl(Script script, object obj, object value)
    {
        throw new NotSupportedException("Unable to assign value.");
    }
}
