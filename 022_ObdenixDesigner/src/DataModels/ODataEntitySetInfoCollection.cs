/*
 * A collection of entity sets with lookup by name and a clone that copies each entity set, so no
 * entry is shared.
 */
namespace Obdenix.Designer.DataModels
{
	public class ODataEntitySetInfoCollection : Obdenix.Designer.DataModels.InfoObjectCollection<Obdenix.Designer.DataModels.ODataEntitySetInfo>
	{
		public ODataEntitySetInfo this[string name]
		{
			get { return GetByStringSelector(name, (s) => s.Name, true); }
		}

		protected override object CloneOverride()
		{
			ODataEntitySetInfoCollection result = new ODataEntitySetInfoCollection();

			foreach (ODataEntitySetInfo entitySetInfo in this)
				result.Add(entitySetInfo.Clone() as ODataEntitySetInfo);

			return result;
		}
	}
}
