/*
 * Read-only script member declared on SolidColorBrushMock that returns a newly constructed default
 * SolidColorBrushMock on every read, whatever its name or the object being read.
 */
using Obdenix.Designer.Scripting.Mocks;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;

namespace Obdenix.Designer.Scripting;

internal class BrushesDescriptor : HardwiredMemberDescriptor
{
	public BrushesDescriptor(string name)
		: base(typeof(SolidColorBrushMock), name, false, MemberDescriptorAccess.CanRead)
	{
	}

	protected override object? GetValueImpl(Script script, object obj)
	{
		return new SolidColorBrushMock();
	}
}
