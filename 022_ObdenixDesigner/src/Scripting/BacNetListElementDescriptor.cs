/*
 * Describes a named script member of BACnet list type; the one-argument constructor passes
 * isReadOnly as false.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting;

internal class BacNetListElementDescriptor : ListElementBaseDescriptor<BacNetListElementInfo, BacNetListElementUserData>
{
	public BacNetListElementDescriptor(string name) : this(name, false)
	{
	}

	public BacNetListElementDescriptor(string name, bool isReadOnly) : base(name, isReadOnly)
	{
	}
}
