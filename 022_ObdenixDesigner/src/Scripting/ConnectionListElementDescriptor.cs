/*
 * Generic descriptor for script members whose elements are connection lists, constraining the
 * element to ConnectionListElementInfo and the wrapper to ConnectionListElementUserData of that
 * element; the one-argument constructor passes isReadOnly as false.
 */
using Obdenix.Designer.DataModels;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;

namespace Obdenix.Designer.Scripting;

internal class ConnectionListElementDescriptor<TListElement, TListElementUserData> : ListElementBaseDescriptor<TListElement, TListElementUserData>
	where TListElement : ConnectionListElementInfo
	where TListElementUserData : ConnectionListElementUserData<TListElement>
{
	public ConnectionListElementDescriptor(string name) : this(name, false)
	{
	}

	public ConnectionListElementDescriptor(string name, bool isReadOnly) : base(name, isReadOnly)
	{
	}
}
