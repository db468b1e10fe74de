/*
 * Binds MicrosoftCalendarList2Element values to MicrosoftCalendarListElementUserData through the
 * list descriptor base, and the one-argument constructor makes a writable descriptor.
 */
using Obdenix;

namespace Obdenix.Runtime.Scripting
{
	public class MicrosoftCalendarListElementDescriptor : ListElementBaseDescriptor<MicrosoftCalendarList2Element, MicrosoftCalendarListElementUserData>
	{
		public MicrosoftCalendarListElementDescriptor(string name)
			: this(name, isReadOnly: false)
		{
		}

		public MicrosoftCalendarListElementDescriptor(string name, bool isReadOnly)
			: base(name, isReadOnly)
		{
		}
	}
}
