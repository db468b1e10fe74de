/*
 * Binds MailListElement values to MailListElementUserData through the list descriptor base, and
 * the one-argument constructor makes a writable descriptor.
 */
using Obdenix;

namespace Obdenix.Runtime.Scripting
{
	public class MailListElementDescriptor : ListElementBaseDescriptor<MailListElement, MailListElementUserData>
	{
		public MailListElementDescriptor(string name)
			: this(name, isReadOnly: false)
		{
		}

		public MailListElementDescriptor(string name, bool isReadOnly)
			: base(name, isReadOnly)
		{
		}
	}
}
