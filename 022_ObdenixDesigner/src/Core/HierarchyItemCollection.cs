/*
 * An ordered list of hierarchy nodes. TryGetGroup checks only the direct items, not nested groups,
 * and returns the first with a matching ID.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace Obdenix.Designer.Core
{
    public class HierarchyItemCollection : Collection<HierarchyItem>
    {
        #region Public Methods and Operators

        public bool TryGetGroup(int id, out HierarchyGroupItem groupItem)
        {
            groupItem = this.Where(i => i.IsGroup(out var group) && group.ID == id).FirstOrDefault() as HierarchyGroupItem;
            return groupItem != null;
        }

        #endregion
    }
}
