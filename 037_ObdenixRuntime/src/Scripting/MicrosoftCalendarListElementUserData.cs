/*
 * Script wrapper for a MicrosoftCalendarList2Element, adding nothing to the shared list wrapper
 * base.
 */
namespace Obdenix.Runtime.Scripting
{
	public class MicrosoftCalendarListElementUserData : ListElementBaseUserData<MicrosoftCalendarList2Element>
	{
		public MicrosoftCalendarListElementUserData(MicrosoftCalendarList2Element value)
			: base(value)
		{
		}
	}
}
