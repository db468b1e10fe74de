/*
 * Binds ListElement values to ListElementUserData through the shared list descriptor base, and the
 * one-argument constructor makes a writable descriptor.
 */
using Obdenix;

namespace Obdenix.Runtime.Scripting
{
	public class ListElementDescriptor : ListElementBaseDescriptor<ListElement, ListElementUserData>
	{
		public ListElementDescriptor(string name)
			: this(name, isReadOnly: false)
		{
		}

		public ListElementDescriptor(string name, bool isReadOnly)
			: base(name, isReadOnly)
		{
		}
	}
}
