/*
 * Binds MicrosoftSharepointListElement values to their user data type through the list descriptor
 * base. Unlike the sibling descriptors, the one-argument constructor calls the base directly and
 * leaves read-only handling to the base.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using Obdenix;

namespace Obdenix.Runtime.Scripting
{
	public class MicrosoftSharepointListElementDescriptor : ListElementBaseDescriptor<MicrosoftSharepointListElement, MicrosoftSharepointListElementUserData>
	{
		public MicrosoftSharepointListElementDescriptor(string name)
			: base(name)
		{
		}

		public MicrosoftSharepointListElementDescriptor(string name, bool isReadOnly)
			: base(name, isReadOnly)
		{
		}
	}
}
