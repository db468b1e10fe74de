/*
 * Script wrapper for a MailListElement, built on the reloadable list wrapper base.
 */
namespace Obdenix.Runtime.Scripting
{
	public class MailListElementUserData : ReloadableListElementUserData<MailListElement>
	{
		public MailListElementUserData(MailListElement value)
			: base(value)
		{
		}
	}
}
