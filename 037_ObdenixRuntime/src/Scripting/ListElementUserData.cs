/*
 * Script-side wrapper for a ListElement, adding nothing to the shared list wrapper base.
 */
namespace Obdenix.Runtime.Scripting
{
	public class ListElementUserData : ListElementBaseUserData<ListElement>
	{
		public ListElementUserData(ListElement value)
			: base(value)
		{
		}
	}
}
