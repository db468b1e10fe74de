/*
 * Adds lookup of screen styles by their key name.
 */
namespace Obdenix.Runtime
{
	internal class StyleCollection : DataCollection<ScreenStyle>
	{
		public ScreenStyle this[string name]
		{
			get
			{
				return GetByStringSelector(name, c => c.Name);
			}
		}
	}
}
