/*
 * Holds child control groups. Cloning fills a new collection with a clone of each group, so the
 * copy shares no items with the source.
 */
namespace Obdenix.Designer.DataModels
{
    public class ControlGroupInfoCollection : InfoObjectCollection<ControlGroupInfo>
    {
        protected override object CloneOverride()
        {
            var ret = new ControlGroupInfoCollection();
            foreach (var o in this)
            {
                ret.Add(o.Clone() as ControlGroupInfo);
            }
            return ret;
        }
    }
}
