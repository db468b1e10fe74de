/*
 * Describes a named script member of custom list type; the one-argument constructor passes
 * isReadOnly as false.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting;

internal class CustomListElementDescriptor : ListElementBaseDescriptor<CustomListElementInfo, CustomListElementUserData>
{
	public CustomListElementDescriptor(string name) : this(name, false)
	{
	}

	public CustomListElementDescriptor(string name, bool isReadOnly) : base(name, isReadOnly)
	{
	}
}
